/*
 * A search field with autocompletion, built from three visuals stacked in one Canvas: a ComboBox
 * whose dropdown shows the matches, a TextBox laid over it, and a search button at the right edge.
 * Typing restarts a timer, and when it elapses TextChanged runs on the UI thread. TextChanged
 * filters the entries added through AddItem into ComboBox items, using wildcard rules, and opens
 * or closes the dropdown. Picking a dropdown item writes its text back into the TextBox. The
 * shared insertText flag stops that write-back, or any text set through the Text property, from
 * starting a fresh search.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SolmeNex.Controls
{
    /// <summary>
    /// Interaction logic for LookUpTextBox.xaml
    /// </summary>
    public partial class LookUpTextBox : Canvas
    {
        #region Private Data Members
        /// <summary>
        /// Children are added in the order combo box, text box, button. GetVisualChild indexes into
        /// this collection, so later children are drawn on top and the text box hides the combo box
        /// body, leaving only its dropdown visible.
        /// </summary>
        VisualCollection controls;
        public TextBox textBox;
        Image image;
        Button button;
        ComboBox comboBox;
        /// <summary>
        /// When true, the next TextChanged event of the text box clears the flag and skips
        /// filtering. While it is true, TextChanged also closes the dropdown instead of opening it.
        /// </summary>
        public bool insertText;
        /// <summary>
        /// This is the source list that is searched. ComboBox items are rebuilt from it on every
        /// filter or button click.
        /// </summary>
        ObservableCollection<AutoCompleteEntry> autoCompletionList;
        /// <summary>
        /// Delay in milliseconds. A value above zero debounces keystrokes through the timer, while
        /// zero or less filters on every change synchronously.
        /// </summary>
        int delayTime;
        int searchThreshold;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why OnTimedEvent
        /// marshals the work back through the Dispatcher.
        /// </summary>
        private Timer keypressTimer;
        #endregion

        #region Construction
        /// <summary>
        /// Constructs a new instance of the LookUpTextBox with default values.
        /// </summary>
        public LookUpTextBox()
        {
            // Parenting the collection to this control makes each control added to it a visual
            // child of the canvas.
            controls = new VisualCollection(this);
            InitializeComponent();

            autoCompletionList = new ObservableCollection<AutoCompleteEntry>();
            searchThreshold = 1;
            keypressTimer = new Timer();
            keypressTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);


            comboBox = new ComboBox();
            comboBox.IsSynchronizedWithCurrentItem = true;
            // Keeps Tab from landing on the hidden combo box.
            comboBox.IsTabStop = false;
            comboBox.SelectionChanged += new SelectionChangedEventHandler(comboBox_SelectionChanged);
            comboBox.PreviewKeyDown += new KeyEventHandler(comboBox_KeyDown);

            textBox = new TextBox();
            textBox.TextChanged += new TextChangedEventHandler(textBox_TextChanged);
            textBox.VerticalContentAlignment = VerticalAlignment.Center;
            textBox.PreviewKeyDown += new KeyEventHandler(textBox_KeyDown);
            textBox.FontSize = 10;
            textBox.BorderThickness = new Thickness(1);

            image = new Image();
            // The icon is loaded from a pack resource in the SolmeNex assembly when the control is
            // constructed.
            image.Source = new BitmapImage(new Uri("pack://application:,,,/SolmeNex;component/Icons/Search_24.png", UriKind.RelativeOrAbsolute));
            image.Width = 14;
            image.Height = 12;

            button = new Button();
            // The button's Click event is routed to the handler that lists every entry, regardless
            // of the typed text.
            button.Click += new RoutedEventHandler(image_PreviewMouseLeftButtonDown);
            button.Content = image;
            button.Style = null;
            button.Background = Brushes.Transparent;
            button.BorderThickness = new Thickness(1, 1, 1, 1);

            BrushConverter converter = new BrushConverter();
            // One brush is shared by the button and text box borders, so the two read as a single
            // field.
            var brush = (Brush)converter.ConvertFromString("#FF96AAC8");
            button.BorderBrush = brush;
            textBox.BorderBrush = brush;

            //default delay time in milliseconds
            DelayTime = 100;
            controls.Add(comboBox);
            controls.Add(textBox);
            controls.Add(button);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or Sets the Text to display in the text box.
        /// </summary>
        public string Text
        {
            get
            {
                return textBox.Text;
            }
            // The flag is raised before assigning, so the TextChanged event fired by this
            // assignment is consumed without starting a search.
            set
            {
                insertText = true;
                textBox.Text = value;
            }
        }

        /// <summary>
        /// Gets or Sets the time delay before the auto complete action. (in milliseconds)
        /// </summary>
        public int DelayTime
        {
            get
            {
                return delayTime;
            }
            set
            {
                // This value is only stored here. It is applied to the timer interval at the next
                // keystroke.
                delayTime = value;
            }
        }

        /// <summary>
        /// Gets or Sets the number of characters must be entered to activate autocompletion.
        /// </summary>
        public int Threshold
        {
            get
            {
                return searchThreshold;
            }
            set
            {
                // This is the minimum text length needed for matching. With the default of 1, an
                // empty box closes the dropdown.
                searchThreshold = value;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds the specified entry to the list of autocompletion entries.
        /// </summary>
        /// <param name="entry">The entry to be added to the auto completion list.</param>
        public void AddItem(AutoCompleteEntry entry)
        {
            // Only the source list changes here. The displayed items update at the next filter run
            // or button click.
            autoCompletionList.Add(entry);
        }

        public void ClearItems()
        {
            autoCompletionList.Clear();
        }

        /// <summary>
        /// Searches the currently displayed ComboBox items, not the full entry list, so the result
        /// depends on the last filter run. The comparison is case-sensitive.
        /// </summary>
        public bool ContainsItem(string entryName)
        {

            foreach (ComboBoxItem entry in comboBox.Items)
            {
                if (entry.Content.ToString().Equals(entryName))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Updates the Text Property whenever the SelectionChanged event occurs.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items.Clear in TextChanged also fires this event with no selection, and that case is
            // ignored here.
            if (comboBox.SelectedItem != null)
            {
                // The first raise lets the textBox_TextChanged handler swallow this assignment;
                // that handler resets the flag, which is why it is raised again below.
                insertText = true;
                ComboBoxItem item = (ComboBoxItem)comboBox.SelectedItem;
                textBox.Text = item.Content.ToString();
                //so that popped-up listbox closes after setting Text
                insertText = true;
                // The filter runs immediately with the chosen text. Its Items.Clear re-enters this
                // handler with a null selection, which does nothing.
                TextChanged();
                insertText = false;
            }
        }

        /// <summary>
        /// Up and Down are swallowed while the dropdown is closed, so arrow keys cannot change the
        /// hidden selection and, through it, the text. While the dropdown is open they navigate the
        /// list.
        /// </summary>
        private void comboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (!comboBox.IsDropDownOpen)
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (e.Key == Key.Up)
            {
                if (!comboBox.IsDropDownOpen)
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// This is the delegate type Dispatcher.BeginInvoke needs to queue TextChanged.
        /// </summary>
        private delegate void TextChangedCallback();
        /// <summary>
        /// Matching lowercases both sides, tests the entry's DisplayName, and shows
        /// entry.ToString(). With exactly two asterisks, the text minus asterisks must appear
        /// anywhere: "*ab*" splits into three parts and matches "cabd". A leading asterisk means
        /// ends-with, so "*ab" matches "xab". A trailing asterisk means starts-with, so "ab*"
        /// splits into two parts and matches "abc". A lone middle asterisk, as in "a*b", fits
        /// neither rule and lists nothing.
        /// </summary>
        public void TextChanged()
        {
            // Any exception is swallowed, leaving the items added before it and the current
            // dropdown state in place.
            try
            {
                comboBox.Items.Clear();
                if (textBox.Text.Length >= searchThreshold)
                {
                    foreach (AutoCompleteEntry entry in autoCompletionList)
                    {
                        if (textBox.Text.Contains("*"))
                        {
                            if (textBox.Text.Split('*').Count() == 3)
                            {
                                if (entry.DisplayName.ToLower().Contains(textBox.Text.ToLower().Replace("*", "")))
                                {
                                    ComboBoxItem item = new ComboBoxItem();
                                    item.Content = entry.ToString();
                                    comboBox.Items.Add(item);
                                }
                            }
                            else
                            {
                                if (textBox.Text.StartsWith("*"))
                                {
                                    if (entry.DisplayName.ToLower().EndsWith(textBox.Text.ToLower().Replace("*", "")))
                                    {
                                        ComboBoxItem item = new ComboBoxItem();
                                        item.Content = entry.ToString();
                                        comboBox.Items.Add(item);
                                    }
                                }
                                if (textBox.Text.EndsWith("*"))
                                {
                                    if (entry.DisplayName.ToLower().StartsWith(textBox.Text.ToLower().Replace("*", "")))
                                    {
                                        ComboBoxItem item = new ComboBoxItem();
                                        item.Content = entry.ToString();
                                        comboBox.Items.Add(item);
                                    }
                                }
                            }
                        }
                        else if (entry.DisplayName.ToLower().Contains(textBox.Text.ToLower()))
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = entry.ToString();
                            comboBox.Items.Add(item);
                        }
                    }
                    // this is required because if we insert text in textbox from combobox, it will fire text change event

                    if (!insertText)
                    {
                        // Typing opens the dropdown only when at least one entry matched.
                        comboBox.IsDropDownOpen = comboBox.HasItems;
                    }
                    else
                    {
                        comboBox.IsDropDownOpen = false;
                    }
                }
                else
                {
                    comboBox.IsDropDownOpen = false;
                }
            }
            catch
            {
            }
            

        }

        // This code runs after the timer has reached the specified time.  
        // It calls Dispatcher.BeginInvoke, which runs on the user interface (UI) thread to make updates to the UI
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Stopping first keeps the auto-resetting timer from firing again. The queued call
            // reads the text as it is when it runs on the UI thread.
            keypressTimer.Stop();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new TextChangedCallback(this.TextChanged));
        }

        /// <summary>Raised on every change of the text.</summary>
        public event Action TextBoxChanged;

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Raised for every change, including changes made programmatically, before the
            // insertText check.
            TextBoxChanged?.Invoke();
            if (insertText)
            {
                insertText = false;
                return;
            }

            if (delayTime > 0)
            {
                // Setting Interval on a running timer restarts its countdown, so the search runs
                // delayTime milliseconds after the last keystroke.
                keypressTimer.Interval = delayTime;
                keypressTimer.Start();
            }
            else
            {
                TextChanged();
            }
        }

        /// <summary>
        /// Down moves focus to the first item only while the dropdown is open, which the filter
        /// allows only when items exist. Return copies the selected item's text without setting
        /// insertText, so it goes through the normal delayed filtering. Up is swallowed so the
        /// caret does not move.
        /// </summary>
        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                e.Handled = true;
                if (comboBox.IsDropDownOpen)
                {
                    Keyboard.Focus(comboBox.Items[0] as ComboBoxItem);
                }
            }
            else if (e.Key == Key.Return)
            {
                e.Handled = true;
                if (comboBox.SelectedItem != null)
                {
                    ComboBoxItem item = comboBox.SelectedItem as ComboBoxItem;
                    if (item != null)
                        textBox.Text = item.Content.ToString();
                }
            }
            else if (e.Key == Key.Up)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lists every entry, ignoring the typed text and the threshold, and opens the dropdown
        /// when the list is not empty.
        /// </summary>
        private void image_PreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            comboBox.Items.Clear();
            foreach (AutoCompleteEntry entry in autoCompletionList)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = entry.ToString();
                comboBox.Items.Add(item);
            }
            comboBox.IsDropDownOpen = comboBox.HasItems;
        }

        #endregion
        #region Layout Methods
        /// <summary>
        /// The text box and combo box both fill the full area and overlap. The button is a square
        /// as tall as the control, set against the right edge: at 200×24 it sits at x=176 with a
        /// size of 24×24.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            textBox.Arrange(new Rect(arrangeSize));
            comboBox.Arrange(new Rect(arrangeSize));
            button.Arrange(new Rect(arrangeSize.Width - arrangeSize.Height, 0, arrangeSize.Height, arrangeSize.Height));
            return base.ArrangeOverride(arrangeSize);
        }

        /// <summary>
        /// Visual children come from controls rather than from the Canvas's own children, so
        /// rendering and hit-testing see the three built controls.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return controls[index];
        }

        protected override int VisualChildrenCount
        {
            get { return controls.Count; }
        }
        #endregion
    }
}
