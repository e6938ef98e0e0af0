/*
 * Stacks an invisible, non-focusable combo box under a text box and uses only the combo's
 * drop-down as a suggestion list. Typing copies the text into the Text dependency property and,
 * while the text box has keyboard focus, refills the drop-down with the ItemsSource entries that
 * contain the text, ignoring case. Picking a suggestion writes it into the text box, which updates
 * Text again. Text set from outside reaches the text box only when it differs, so the two never
 * keep setting each other.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Controls
{
    /// <summary>
    /// A text box whose drop-down offers the items of ItemsSource that contain the typed text;
    /// picking one puts it into the box.
    /// </summary>
    public class AutoCompleteTextBox : Grid
    {
        /// <summary>
        /// Binds two-way by default, so a binding on Text gets every keystroke; the change callback
        /// forwards outside changes to the inner text box.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteTextBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((AutoCompleteTextBox)d).OnTextChanged((string)e.NewValue)));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoCompleteTextBox));

        public readonly TextBox textBox = new TextBox();
        /// <summary>
        /// With zero opacity and no hit testing the combo box itself is neither seen nor clicked;
        /// it serves only to hold the suggestions and open its drop-down.
        /// </summary>
        public readonly ComboBox comboBox = new ComboBox { IsTabStop = false, Focusable = false, IsHitTestVisible = false, Opacity = 0 };

        public event EventHandler DropDownClosed;

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        /// <summary>The text typed or picked.</summary>
        public string SearchedText { get { return textBox.Text; } set { textBox.Text = value; } }

        public AutoCompleteTextBox()
        {
            // Added first so the text box, added after it in the same grid cell, is drawn on top.
            Children.Add(comboBox);
            Children.Add(textBox);
            // A context menu set on this control is bound into the inner text box, so it opens on
            // a right-click in the box.
            textBox.SetBinding(ContextMenuProperty, new System.Windows.Data.Binding("ContextMenu") { Source = this });
            textBox.TextChanged += (s, e) =>
            {
                Text = textBox.Text;
                // The focus check keeps text set by code, for example through the Text binding,
                // from opening the drop-down.
                if (textBox.IsKeyboardFocused)
                    ShowSuggestions();
            };
            comboBox.SelectionChanged += (s, e) =>
            {
                if (comboBox.SelectedItem is ComboBoxItem item)
                {
                    textBox.Text = item.Content.ToString();
                    // The caret goes to the end so typing continues after the picked text.
                    textBox.CaretIndex = textBox.Text.Length;
                }
            };
            comboBox.DropDownClosed += (s, e) => DropDownClosed?.Invoke(this, e);
        }

        private void OnTextChanged(string text)
        {
            // Null from outside becomes an empty string in the box.
            if (textBox.Text != text)
                textBox.Text = text ?? string.Empty;
        }

        private void ShowSuggestions()
        {
            comboBox.Items.Clear();
            string text = textBox.Text;
            // Null items and items equal to the text are left out; the equality test is
            // case-sensitive while the match is not, so typing "ab" lists "Abc", "xAB" and "AB"
            // but not "ab". A null ItemsSource gives no suggestions.
            foreach (var item in (ItemsSource ?? new object[0]).Cast<object>().Select(x => x?.ToString()).Where(x => x != null && x != text && x.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                comboBox.Items.Add(new ComboBoxItem { Content = item });
            // The drop-down closes when nothing matches.
            comboBox.IsDropDownOpen = comboBox.Items.Count > 0;
        }
    }
}
