/*
 * Hosts a spreadsheet canvas inside a templated WPF control, keeps its scroll bars in step with
 * the canvas viewport, and lays an in-place editor over the focused cell. Editing starts either
 * from the canvas's OnCellEditStart event or from this control's keyboard shortcuts, and both
 * routes go through StartCellEdit. StartCellEdit records the cell, its initial text and its size
 * in shared properties, then shows one editor: a combo box, a plug-in editor or the text box. Tab,
 * Return, Escape, focus loss, scrolling and the mouse wheel end the edit through ApplyChanges or
 * FinishCellEdit. Those write the text back into the canvas matrix and raise the canvas's
 * BeforeCellEditFinish and OnCellEditFinish callbacks. Template parts are looked up by name on
 * every access, so most wiring happens in OnApplyTemplate, and Destroy detaches it again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using XSpreadSheet.Controls;
using XSpreadSheet.Grid;
using XSpreadSheet.Tests;
using XSpreadSheet.Toolbar;

using CodeBoxControl.Decorations;


namespace XSpreadSheet
{
    /// <summary>
    /// All edit state lives in single fields shared by StartCellEdit, CancelCellEdit and
    /// FinishCellEdit: CellEdit_cell, CellEdit_initial_value, Linked_Cell_width, Linked_Cell_height
    /// and IsEditProgress. So only one cell can be in edit at a time, and a new StartCellEdit
    /// overwrites the record of the previous one.
    /// </summary>
    public class XSpreadSheetControl : ContentControl, IXSpreadSheetCtrl
    {
        #region Constants

        /// <summary>
        /// The default of 15 is the scroll bar thickness. The grid column and row that hold a
        /// scroll bar are sized one pixel larger, so the default gives 16.
        /// </summary>
        public static readonly DependencyProperty ScrollerWidthProperty = DependencyProperty.Register("ScrollerWidth", typeof(double), typeof(XSpreadSheetControl), new UIPropertyMetadata(15.0));
        /// <summary>
        /// No property-changed callback is registered. The toolbar row resizing in the CLR wrapper
        /// therefore runs only when the value is set through that wrapper, not when a binding or
        /// style sets the property.
        /// </summary>
        public static readonly DependencyProperty ToolBarVisiblityProperty = DependencyProperty
            .Register("ToolBarVisiblity", typeof(Visibility), typeof(XSpreadSheetControl), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty TabPanelVisiblityProperty = DependencyProperty
            .Register("TabPanelVisiblity", typeof(Visibility), typeof(XSpreadSheetControl), new UIPropertyMetadata(Visibility.Visible));
        /// <summary>
        /// OnApplyTemplate binds this value one-way to the tab panel's IsEnabled, so turning it off
        /// disables the whole tab panel.
        /// </summary>
        public static readonly DependencyProperty EnableFiltersProperty = DependencyProperty
            .Register("EnableFilters", typeof(bool), typeof(XSpreadSheetControl), new UIPropertyMetadata(true));

        #endregion


        #region Public Properties

        /// <summary>
        /// The canvas is created once in the constructor and lives as long as this control.
        /// OnApplyTemplate places it in the template's placeholder border.
        /// </summary>
        private SpreadSheetCanvas _spreadSheetCanvas;
        public SpreadSheetCanvas SpreadSheet { get { return _spreadSheetCanvas; } }

        /// <summary>
        /// Right is the default. Until a template is applied, the setter can only store the value;
        /// OnApplyTemplate assigns it again so that the grid columns get sized.
        /// </summary>
        private SpreadSheetOrientation _orientation = SpreadSheetOrientation.Right;
        public SpreadSheetOrientation Orientation    // Scroll bars orientation, left or right
        {
            get
            {
                return _orientation;
            }
            set
            {
                // MainGrid is null before the template is applied. In that case only the field is
                // updated and the column layout waits for OnApplyTemplate.
                if (MainGrid != null)
                {
                    if (value == SpreadSheetOrientation.Right)
                    {
                        // Column 0 holds the left vertical scroll bar and column 2 the right one.
                        // With Right and the default width of 15, column 0 becomes 0 px and column
                        // 2 becomes 16 px, which hides the left bar.
                        MainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                        MainGrid.ColumnDefinitions[2].Width = new GridLength(ScrollerWidth + 1);
                    }
                    else if (value == SpreadSheetOrientation.Left)
                    {
                        MainGrid.ColumnDefinitions[0].Width = new GridLength(ScrollerWidth + 1);
                        MainGrid.ColumnDefinitions[2].Width = new GridLength(0);
                    }
                }

                // The value is stored even when MainGrid is missing, so that OnApplyTemplate can
                // apply it later.
                _orientation = value;
            }
        }

        /// <summary>
        /// Sizes only the side column chosen by Orientation, plus row 3, which holds the horizontal
        /// bar, to value + 1. The bars' own thickness is bound to ScrollerWidth in
        /// ScrollerSetUpBindings. Example: a value of 20 with Left orientation gives column 0 and
        /// row 3 a size of 21 px each.
        /// </summary>
        public double ScrollerWidth { get { return (double)GetValue(ScrollerWidthProperty); } set { SetValue(ScrollerWidthProperty, value); if (MainGrid != null) { if (Orientation == SpreadSheetOrientation.Left) MainGrid.ColumnDefinitions[0].Width = new GridLength(value + 1); else if (Orientation == SpreadSheetOrientation.Right) MainGrid.ColumnDefinitions[2].Width = new GridLength(value + 1); MainGrid.RowDefinitions[3].Height = new GridLength(value + 1); } } }

        /// <summary>
        /// Visible gives toolbar row 0 a fixed 30 px. Both Hidden and Collapsed give it 0 px, so
        /// the row never reserves space for a hidden toolbar.
        /// </summary>
        public Visibility ToolBarVisiblity { get { return (Visibility)GetValue(ToolBarVisiblityProperty); } set { SetValue(ToolBarVisiblityProperty, value); if (MainGrid != null) { if ((Visibility)GetValue(ToolBarVisiblityProperty) == Visibility.Visible) MainGrid.RowDefinitions[0].Height = new GridLength(30); else MainGrid.RowDefinitions[0].Height = new GridLength(0); } } }
        /// <summary>
        /// Reads the rendered height, so it returns 0 before layout has run or when no template has
        /// been applied.
        /// </summary>
        public double ToolBarHeight { get { return MainGrid != null ? MainGrid.RowDefinitions[0].ActualHeight : 0.0d; } }

        /// <summary>
        /// OnApplyTemplate binds this one-way to the tab panel grid's Visibility; the setter does
        /// no layout work of its own.
        /// </summary>
        public Visibility TabPanelVisiblity { get { return (Visibility)GetValue(TabPanelVisiblityProperty); } set { SetValue(TabPanelVisiblityProperty, value); } }

        public bool EnableFilters { get { return (bool)GetValue(EnableFiltersProperty); } set { SetValue(EnableFiltersProperty, value); } }

        /// <summary>
        /// Returns null until the template provides an element named "tabPanel".
        /// </summary>
        public GridTabPanel GridTabPanel { get { return TabPanel; }  }

        /// <summary>
        /// Set by StartCellEdit, by the text box gaining focus and by an intellisense tooltip
        /// selection. Cleared by CancelCellEdit and by FinishCellEdit, except for check-box cells,
        /// and by FinishCustomCellEdit. ApplyChanges, the scroll handlers and the wheel handler
        /// commit only while it is set, so several focus-loss events in a row commit once.
        /// </summary>
        protected bool _isEditProgress = false; // cell (or multiple) edit/edits in progress flag
        public bool IsEditProgress { get { return _isEditProgress; } set { _isEditProgress = value; } }

        #endregion


        #region Public Constructors, Destructors

        /// <summary>
        /// Handlers on the control itself and on the canvas are attached here. Handlers on template
        /// parts are attached in OnApplyTemplate, because those parts do not exist yet.
        /// </summary>
        public XSpreadSheetControl()
        {
            Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/XSpreadSheet;component/Styles/GeneralStyles.xaml") });
            _spreadSheetCanvas = new SpreadSheetCanvas();
            // The canvas follows this control's IsEnabled one-way, so disabling the control also
            // disables the grid.
            BindingOperations.SetBinding(_spreadSheetCanvas, IsEnabledProperty, new Binding() { Path = new PropertyPath(IsEnabledProperty), Source = this, Mode = BindingMode.OneWay });
            // PreviewKeyDown tunnels from this control down to the canvas and the editors, so the
            // shortcuts in SpreadSheet_PreviewKeyDown run before any child sees the key.
            this.PreviewKeyDown += new KeyEventHandler(SpreadSheet_PreviewKeyDown);
            this.PreviewMouseWheel += new MouseWheelEventHandler(SpreadSheet_MouseWheel);
            // The canvas's own edit request and the F2, Ctrl+V and Ctrl+D shortcuts all go through
            // StartCellEdit.
            SpreadSheet.OnCellEditStart += StartCellEdit;
            this.CellsResized += CellEnumBox_Resize;
        }

        /// <summary>
        /// Detaches everything that the constructor and OnApplyTemplate attached. Call it only
        /// after a template is applied: MainGrid returns null without one, while the other template
        /// properties return throwaway instances.
        /// </summary>
        public void Destroy()
        {
            SpreadSheet.DestroyEventHandlers(null);
            SpreadSheet.Clear();
            // Removing a newly created delegate works because delegates compare equal when their
            // target and method match.
            this.PreviewKeyDown -= new KeyEventHandler(SpreadSheet_PreviewKeyDown);
            this.PreviewMouseWheel -= new MouseWheelEventHandler(SpreadSheet_MouseWheel);
            SpreadSheet.OnCellEditStart -= StartCellEdit;
            this.CellsResized -= CellEnumBox_Resize;
            CellEditComboBox.PreviewKeyDown -= CellEditComboBox_PreviewKeyDown;
            CellEditComboBox.PreviewLostKeyboardFocus -= CellEditComboBox_PreviewLostKeyboardFocus;
            CellEditBox.TextChanged -= CellEditBox_TextChanged;
            CellEditBox.PreviewKeyDown -= CellEditBox_PreviewKeyDown;
            CellEditBox.PreviewLostKeyboardFocus -= CellEditBox_PreviewLostKeyboardFocus;
            CellEditBox.ItemWasSelectedInToolTip -= CellEditBox_ItemWasSelectedInToolTip;
            CellEditBox.LostKeyboardFocus -= CellEditBox_LostKeyboardFocus;
            CellEditBox.GotKeyboardFocus -= CellEditBox_GotKeyboardFocus;
            ResizeEditorButton.PreviewMouseLeftButtonDown -= resizeEditorButton_PreviewMouseLeftButtonDown;
            MainGrid.PreviewMouseLeftButtonUp -= resizeEditorButton_PreviewMouseLeftButtonUp;
            MainGrid.MouseMove -= SpreadSheet_MouseMove;
        }

        #endregion


        #region WPF elements references

        /// <summary>
        /// Nothing is cached: each access calls FindName on the template. MainGrid and TabPanel
        /// return null when the part is missing.
        /// </summary>
        private System.Windows.Controls.Grid MainGrid { get { if (Template != null) { object tmp = Template.FindName("mainGrid", this); if (tmp is System.Windows.Controls.Grid) return tmp as System.Windows.Controls.Grid; } return null; } }

        private GridTabPanel TabPanel { get { if (Template != null) { object tmp = Template.FindName("tabPanel", this); if (tmp is GridTabPanel) return tmp as GridTabPanel; } return null; } }

        /// <summary>
        /// The parts from here down return a new, detached element instead of null when the part is
        /// missing. Writes to such an element change nothing on screen, and reads return defaults,
        /// such as an ActualHeight of 0.
        /// </summary>
        private System.Windows.Controls.Grid TabPanelGrid { get { if (Template != null) { object tmp = Template.FindName("tabPanelGrid", this); if (tmp is System.Windows.Controls.Grid) return tmp as System.Windows.Controls.Grid; } return new System.Windows.Controls.Grid(); } }

        private SheetToolBar ToolBar { get { if (Template != null) { object tmp = Template.FindName("toolBar", this); if (tmp is SheetToolBar) return tmp as SheetToolBar; } return new SheetToolBar(); } }

        private ScrollBar ScrollerHorizonal { get { if (Template != null) { object tmp = Template.FindName("ScrollerHorizonal", this); if (tmp is ScrollBar) return tmp as ScrollBar; } return new ScrollBar(); } }
        private ScrollBar ScrollerVertical { get { if (Template != null) { object tmp = Template.FindName("ScrollerVertical", this); if (tmp is ScrollBar) return tmp as ScrollBar; } return new ScrollBar(); } }
        private ScrollBar ScrollerVertical_Left { get { if (Template != null) { object tmp = Template.FindName("ScrollerVertical_Left", this); if (tmp is ScrollBar) return tmp as ScrollBar; } return new ScrollBar(); } }

        /// <summary>
        /// A rectangle shown only while the plug-in editor is being drag-resized. It previews the
        /// new size until the mouse button is released.
        /// </summary>
        private Rectangle customEditorResizer { get { if (Template != null) { object tmp = Template.FindName("customEditorResizer", this); if (tmp is Rectangle) return tmp as Rectangle; } return new Rectangle(); } }

        /// <summary>
        /// The template must name this element exactly "CellEditCombobox", in that letter case,
        /// because the lookup uses that string.
        /// </summary>
        private CellComboBox CellEditComboBox { get { if (Template != null) { object tmp = Template.FindName("CellEditCombobox", this); if (tmp is CellComboBox) return tmp as CellComboBox; } return new CellComboBox(); } }
        private CellTextBox CellEditBox { get { if (Template != null) { object tmp = Template.FindName("CellEditBox", this); if (tmp is CellTextBox) return tmp as CellTextBox; } return new CellTextBox(); } }

        /// <summary>
        /// Pressing the left button on this polygon starts the drag-resize of the plug-in editor
        /// box.
        /// </summary>
        public Polygon ResizeEditorButton { get { if (Template != null) { object tmp = Template.FindName("ResizeEditorButton", this); if (tmp is Polygon) return tmp as Polygon; } return new Polygon(); } }
        /// <summary>
        /// The plug-in editor is placed inside CustomEditorBoxContent. FinishCellEdit treats a
        /// Visible CustomEditorBox as the sign that a plug-in edit is open.
        /// </summary>
        private System.Windows.Controls.Grid CustomEditorBox { get { if (Template != null) { object tmp = Template.FindName("CustomEditorBox", this); if (tmp is System.Windows.Controls.Grid) return tmp as System.Windows.Controls.Grid; } return new System.Windows.Controls.Grid(); } }
        private Border CustomEditorBoxContent { get { if (Template != null) { object tmp = Template.FindName("CustomEditorBoxContent", this); if (tmp is Border) return tmp as Border; } return new Border(); } }

        #endregion


        #region Init, scrollers and value bindings
        /// <summary>
        /// Order matters. First the canvas is placed, then the scroll bars are bound, then
        /// Orientation and ScrollerWidth are reassigned so their setters finally size the grid. The
        /// toolbar and tab panel bindings follow, and the editor and resize handlers come last,
        /// once the parts can be found.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (Template == null) return;

            // A UIElement can have only one visual parent, so the canvas becomes the placeholder
            // border's single child.
            object tmp = Template.FindName("spreadSheetCanvasPlaceholder", this);
            if (tmp is Border) (tmp as Border).Child = SpreadSheet;

            // The horizontal bar follows columns. Both vertical bars follow rows and stay in step,
            // and Orientation decides which one gets a non-zero column.
            ScrollerSetUpBindings(ScrollerHorizonal, SPointInfo.column);
            ScrollerSetUpBindings(ScrollerVertical, SPointInfo.row);
            ScrollerSetUpBindings(ScrollerVertical_Left, SPointInfo.row);
            // The value bindings are one-way from the canvas. These Scroll handlers are the only
            // route by which a user's drag or click moves the canvas.
            ScrollerHorizonal.Scroll += new ScrollEventHandler(ScrollerHorizontal_Scroll);
            ScrollerVertical.Scroll += new ScrollEventHandler(ScrollerVertical_Scroll);
            ScrollerVertical_Left.Scroll += new ScrollEventHandler(ScrollerVertical_Scroll);
            
            // SpreadSheet canvas
            tmp = Template.FindName("spreadSheetCanvasPlaceholder", this);
            if (tmp is Border) (tmp as Border).Child = SpreadSheet;
            
            // Reassigning the stored values runs the setters now that MainGrid exists.
            Orientation = _orientation;
            ScrollerWidth = (double)GetValue(ScrollerWidthProperty);
            
            // Toolbar
            tmp = Template.FindName("toolBar", this);
            if (tmp is SheetToolBar) 
            {
                BindingOperations.SetBinding(tmp as SheetToolBar, VisibilityProperty, new Binding() { Path = new PropertyPath(ToolBarVisiblityProperty), Source = this, Mode = BindingMode.OneWay });
                // Setting the property through its CLR wrapper sizes row 0; the binding on the
                // line above only sets the toolbar's Visibility.
                ToolBarVisiblity = (Visibility)GetValue(ToolBarVisiblityProperty); 
                (tmp as SheetToolBar).SpreadSheet = this;
            }

            // Tab panel
            tmp = Template.FindName("tabPanelGrid", this);
            if (tmp is System.Windows.Controls.Grid) 
            {
                BindingOperations.SetBinding(tmp as System.Windows.Controls.Grid, VisibilityProperty, new Binding() { Path = new PropertyPath(TabPanelVisiblityProperty), Source = this, Mode = BindingMode.OneWay });
            }
            // The tab panel is enabled only while EnableFilters is true.
            if (TabPanel != null)
            {
                BindingOperations.SetBinding(TabPanel, IsEnabledProperty, new Binding() { Path = new PropertyPath(EnableFiltersProperty), Source = this, Mode = BindingMode.OneWay });
            }



            // Each editor commits when it is about to lose keyboard focus, and handles Tab, Return
            // and Escape itself.
            CellEditComboBox.PreviewKeyDown += CellEditComboBox_PreviewKeyDown;
            CellEditComboBox.PreviewLostKeyboardFocus += CellEditComboBox_PreviewLostKeyboardFocus;

            CellEditBox.TextChanged += CellEditBox_TextChanged;
            CellEditBox.PreviewKeyDown += CellEditBox_PreviewKeyDown;
            CellEditBox.PreviewLostKeyboardFocus += CellEditBox_PreviewLostKeyboardFocus;
            CellEditBox.ItemWasSelectedInToolTip += CellEditBox_ItemWasSelectedInToolTip;
            CellEditBox.LostKeyboardFocus += CellEditBox_LostKeyboardFocus;
            CellEditBox.GotKeyboardFocus += CellEditBox_GotKeyboardFocus;
            
            // The press is caught on the small button, but release and movement are caught on
            // MainGrid. A drag therefore keeps working after the pointer leaves the button.
            ResizeEditorButton.PreviewMouseLeftButtonDown += resizeEditorButton_PreviewMouseLeftButtonDown;
            
            MainGrid.PreviewMouseLeftButtonUp += resizeEditorButton_PreviewMouseLeftButtonUp;
            MainGrid.MouseMove += SpreadSheet_MouseMove;
        }

        /// <summary>
        /// Maps four canvas SPoint properties onto one scroll bar. ViewportSize feeds LargeChange
        /// (a page click), ViewportAbsoluteSize feeds the thumb length, MaxViewportPoint feeds
        /// Maximum and ViewportPoint feeds Value. Each binding passes param to
        /// SingleValueFromSPointConverter, so one canvas property serves the horizontal bar with
        /// column and the vertical bars with row.
        /// </summary>
        private void ScrollerSetUpBindings(ScrollBar obj, SPointInfo param)
        {
            BindingOperations.SetBinding(obj, RangeBase.LargeChangeProperty, new Binding() { Path = new PropertyPath(SpreadSheetCanvas.ViewportSizeProperty), Source = SpreadSheet, Converter = new SingleValueFromSPointConverter(), ConverterParameter = param, Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(obj, ScrollBar.ViewportSizeProperty, new Binding() { Path = new PropertyPath(SpreadSheetCanvas.ViewportAbsoluteSizeProperty), Source = SpreadSheet, Converter = new SingleValueFromSPointConverter(), ConverterParameter = param, Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(obj, RangeBase.MaximumProperty, new Binding() { Path = new PropertyPath(SpreadSheetCanvas.MaxViewportPointProperty), Source = SpreadSheet, Converter = new SingleValueFromSPointConverter(), ConverterParameter = param, Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(obj, RangeBase.ValueProperty, new Binding() { Path = new PropertyPath(SpreadSheetCanvas.ViewportPointProperty), Source = SpreadSheet, Converter = new SingleValueFromSPointConverter(), ConverterParameter = param, Mode = BindingMode.OneWay });

            // The horizontal bar's Height and the vertical bars' Width follow ScrollerWidth,
            // matching the grid row and columns sized to ScrollerWidth + 1.
            if (param == SPointInfo.column)
            {
                BindingOperations.SetBinding(obj, FrameworkElement.HeightProperty, new Binding() { Path = new PropertyPath(ScrollerWidthProperty), Source = this, Mode = BindingMode.OneWay });
            }
            else
            {
                BindingOperations.SetBinding(obj, FrameworkElement.WidthProperty, new Binding() { Path = new PropertyPath(ScrollerWidthProperty), Source = this, Mode = BindingMode.OneWay });
            }
        }

        /// <summary>
        /// Called after every Scroll event. It drops and recreates the Value bindings so each bar's
        /// position again comes from the canvas ViewportPoint. The string path "ViewportPoint" must
        /// match the canvas property name.
        /// </summary>
        private void UpdateScrollerBindings()
        {
            BindingOperations.ClearBinding(ScrollerVertical, RangeBase.ValueProperty);
            BindingOperations.ClearBinding(ScrollerVertical_Left, RangeBase.ValueProperty);
            BindingOperations.ClearBinding(ScrollerHorizonal, RangeBase.ValueProperty);

            ScrollerVertical.SetBinding(RangeBase.ValueProperty, new Binding("ViewportPoint") { Source = SpreadSheet, Converter = new SingleValueFromSPointConverter(), ConverterParameter = SPointInfo.row, Mode = BindingMode.OneWay });
            ScrollerVertical_Left.SetBinding(RangeBase.ValueProperty, new Binding("ViewportPoint") { Source = SpreadSheet, Converter = new SingleValueFromSPointConverter(), ConverterParameter = SPointInfo.row, Mode = BindingMode.OneWay });
            ScrollerHorizonal.SetBinding(RangeBase.ValueProperty, new Binding("ViewportPoint") { Source = SpreadSheet, Converter = new SingleValueFromSPointConverter(), ConverterParameter = SPointInfo.column, Mode = BindingMode.OneWay });
        }
        #endregion


        #region Custom Combobox event handlers

        /// <summary>
        /// Choosing an item from the intellisense tooltip marks an edit as in progress without
        /// going through StartCellEdit.
        /// </summary>
        void CellEditBox_ItemWasSelectedInToolTip(object sender, CodeBoxControl.CodeBox.RoutedEventArgsForSelItemInToolTip e)
        {
            IsEditProgress = true;  // do not change or remove this line, and do not use CellEditStart event handler for statring the editing of a cell
        }

        /// <summary>
        /// Commits whenever focus is about to leave the text box, for example on a click on another
        /// cell or when a key handler calls Keyboard.Focus on the canvas.
        /// </summary>
        void CellEditBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ApplyChanges();
        }

        /// <summary>
        /// The box grows while the user types. Width and height are both measured from the current
        /// text against the size recorded in Linked_Cell_width and Linked_Cell_height.
        /// </summary>
        void CellEditBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateWidthByEnteredText(sender, (sender as TextBox).Text);
            UpdateHeightByEnteredText(sender, (sender as TextBox).Text);
        }

        /// <summary>
        /// Ctrl+Return inserts a line break. A plain Tab or Return moves focus to the canvas, which
        /// fires PreviewLostKeyboardFocus and commits through ApplyChanges. The key is then
        /// re-raised on the canvas so its own navigation runs. Escape restores the initial text and
        /// finishes the edit as cancelled.
        /// </summary>
        void CellEditBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.Return)
                {
                    // The text is split at the caret and Environment.NewLine is put between the
                    // two halves.
                    int caretIndex = (sender as TextBox).CaretIndex;
                    string newTxt = (sender as TextBox).Text;
                    string newTxt_prefix = newTxt.Substring(0, caretIndex);
                    string newTxt_suffix = newTxt.Substring(caretIndex);
                    (sender as TextBox).Text = newTxt_prefix + Environment.NewLine + newTxt_suffix;
                    (sender as TextBox).CaretIndex = caretIndex + 1;
                    // A space is appended for measuring, and UpdateHeightByEnteredText turns it
                    // into "-". Example: "abc" with the caret at the end becomes "abc" + NewLine,
                    // is measured as "abc" + NewLine + "-", and so counts two lines.
                    UpdateHeightByEnteredText(sender, (sender as TextBox).Text + " ");
                }
                else
                {
                    // Marking the key handled keeps the text box from acting on Tab or Return
                    // itself.
                    e.Handled = true;
                    Keyboard.Focus(SpreadSheet);
                    // A new PreviewKeyDown is built for the canvas's presentation source with
                    // timestamp 0. Raising it there runs the canvas key handling after focus has
                    // moved and the edit has been committed.
                    SpreadSheet.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(SpreadSheet), 0, e.Key) { RoutedEvent = Keyboard.PreviewKeyDownEvent });
                }
            }
            else if (e.Key == Key.Escape)
            { 
                // CancelCellEdit puts the initial text back into the editor and clears
                // IsEditProgress. FinishCellEdit(true) then writes that text into the cell and
                // reports Cancelled. Because the flag is already false, the later focus change
                // does not commit a second time.
                e.Handled = true;

                CancelCellEdit(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column);
                FinishCellEdit(true);
                
                Keyboard.Focus(SpreadSheet);
            }
        }

        void CellEditComboBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ApplyChanges();
        }

        /// <summary>
        /// Same Tab, Return and Escape handling as the text box, but with no Ctrl+Return line
        /// break.
        /// </summary>
        void CellEditComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                e.Handled = true;
                Keyboard.Focus(SpreadSheet);
                SpreadSheet.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(SpreadSheet), 0, e.Key) { RoutedEvent = Keyboard.PreviewKeyDownEvent });
            }
            else if (e.Key == Key.Escape)
            { 
                e.Handled = true;

                CancelCellEdit(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column);
                FinishCellEdit(true);
                
                Keyboard.Focus(SpreadSheet);
            }
        }

        void CellEnumBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ApplyChanges();
        }
                
        /// <summary>
        /// Public entry point for committing. It does nothing when no edit is in progress, so
        /// repeated calls commit at most once.
        /// </summary>
        public void ApplyChanges()
        {
            if (IsEditProgress) FinishCellEdit();
        }

        #endregion


        #region Filters

        /// <summary>
        /// Null or empty text is ignored. A result with -1 in either coordinate counts as not found
        /// and shows a modal message; otherwise the match becomes the focus cell.
        /// </summary>
        public void searchNext(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            SPoint p = SpreadSheet.FindNext(text);
            if (p.column != -1 && p.row != -1) SpreadSheet.FocusPoint = p;
            else MessageBox.Show("String not found.");
        }

        /// <summary>
        /// Mirrors searchNext, using the canvas FindPrevious.
        /// </summary>
        public void searchPrevious(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            SPoint p = SpreadSheet.FindPrevious(text);
            if (p.column != -1 && p.row != -1) SpreadSheet.FocusPoint = p;
            else MessageBox.Show("String not found.");
        }

        public void filter(string text) { }

        #endregion

        #region Tool Bar

        /// <summary>
        /// The values start at 1, so a default of 0 matches none of the actions.
        /// </summary>
        public enum ToolBarAction { FindNext = 1, FindPrevious = 2, Filter = 3 }

        public delegate void ToolBarActionEventHandler(object sender, ToolBarEventArgs e);
        /// <summary>
        /// Event is being called when one of the tools has being used
        /// </summary>
        public event ToolBarActionEventHandler ToolBarActionExecuted;

        /// <summary>
        /// Carries the action and the text it used in public fields that the constructor sets.
        /// </summary>
        public class ToolBarEventArgs : EventArgs
        {
            public ToolBarAction action;
            public string value;

            public ToolBarEventArgs(ToolBarAction action, string value)
            {
                this.action = action;
                this.value = value;
            }
        }

        /// <summary>
        /// Passes the sender and arguments straight to the canvas method of the same name.
        /// </summary>
        public void FireSettingsButtonMouseDownListener(object o, RoutedEventArgs e)
        {
            SpreadSheet.FireSettingsButtonMouseDownListener(o, e);
        }

        #endregion


        #region Plugins

        /// <summary>
        /// Without a template this returns a new detached combo box, not the displayed one.
        /// </summary>
        public CellComboBox GetCellComboBox()
        {
            return CellEditComboBox;
        }

        public TextBox GetCellTextBox()
        {
            return CellEditBox;
        }

        /// <summary>
        /// Keyboard shortcuts. Ctrl+F focuses the toolbar search box and F3 finds the next match.
        /// Ctrl+C copies the focused cell's text. F2, Ctrl+V and Ctrl+D open the editor with,
        /// respectively, the current text, the clipboard text and the text of the cell above. The
        /// three editing shortcuts share one permission check.
        /// </summary>
        private void SpreadSheet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                ToolBar.searchText.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.F2)
            {
                // Only acts while the canvas itself has focus, so F2 pressed inside an open editor
                // does nothing here.
                if (!SpreadSheet.IsFocused) return;

                // Edit permission: a cell marked Disabled always blocks. A disabled column or row
                // blocks unless the cell is explicitly Enabled. Finally the canvas-wide
                // IsEditEnabled must be true. Example: column disabled and cell Enabled gives an
                // edit; column enabled and cell Disabled gives none.
                if (SpreadSheet.MetricCells.GetEditDisabled(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column) == CellMetric.EditDisabledValues.Disabled) return;

                if ((!SpreadSheet.MetricCols.IsEditEnabled(SpreadSheet.FocusPoint.column) || !SpreadSheet.MetricRows.IsEditEnabled(SpreadSheet.FocusPoint.row)) &&
                   !(SpreadSheet.MetricCells.GetEditDisabled(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column) == CellMetric.EditDisabledValues.Enabled)) return;
                if (!SpreadSheet.IsEditEnabled()) return;

                CellInfo cell = SpreadSheet.GetCellFromMatrix(SpreadSheet.FocusPoint.column, SpreadSheet.FocusPoint.row);
                Rect rc = SpreadSheet.GetFocusPointRect();
                // The editor is at least as wide as the cell content plus 5. Example: a 60 px
                // focus rectangle with content 80 px wide becomes 85 px wide. A width of 0 would
                // make StartCellEdit return without editing.
                rc.Width = Math.Max(rc.Width, cell.ActualWidth + 5);
                // The current text is passed as both old and new value, so the editor opens on the
                // existing text with the caret at the end. F2 is not marked handled.
                StartCellEdit(SpreadSheet, new CellEditEventArgs() { Point = SpreadSheet.FocusPoint, newValue = cell.Text, oldValue = cell.Text, rect = rc });
            }
            else if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (!SpreadSheet.IsFocused) return;
                // Copies only the focused cell's text; multi-cell selections are not read here.
                Clipboard.SetText(SpreadSheet.GetCellFromMatrix(SpreadSheet.FocusPoint.column, SpreadSheet.FocusPoint.row).Text);
                e.Handled = true;
            }
            else if (e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // Paste does not write to the cell directly. It opens the editor pre-filled with
                // the clipboard text and keeps the current text as oldValue, so Escape still
                // restores it and Tab, Return or focus loss commits it.
                if (!SpreadSheet.IsFocused || string.IsNullOrEmpty(Clipboard.GetText())) return;

                if (SpreadSheet.MetricCells.GetEditDisabled(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column) == CellMetric.EditDisabledValues.Disabled) return;

                if ((!SpreadSheet.MetricCols.IsEditEnabled(SpreadSheet.FocusPoint.column) || !SpreadSheet.MetricRows.IsEditEnabled(SpreadSheet.FocusPoint.row)) &&
                   !(SpreadSheet.MetricCells.GetEditDisabled(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column) == CellMetric.EditDisabledValues.Enabled)) return;
                if (!SpreadSheet.IsEditEnabled()) return;

                CellInfo cell = SpreadSheet.GetCellFromMatrix(SpreadSheet.FocusPoint.column, SpreadSheet.FocusPoint.row);
                Rect rc = SpreadSheet.GetFocusPointRect();
                rc.Width = Math.Max(rc.Width, cell.ActualWidth + 5);
                StartCellEdit(SpreadSheet, new CellEditEventArgs() { Point = SpreadSheet.FocusPoint, newValue = Clipboard.GetText(), oldValue = cell.Text, rect = rc });
                e.Handled = true;
            }
            else if (e.Key == Key.D && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // Row 0 has no cell above it, so Ctrl+D does nothing there.
                if (SpreadSheet.FocusPoint.row < 1) return;

                if (!SpreadSheet.IsFocused) return;

                if (SpreadSheet.MetricCells.GetEditDisabled(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column) == CellMetric.EditDisabledValues.Disabled) return;

                if ((!SpreadSheet.MetricCols.IsEditEnabled(SpreadSheet.FocusPoint.column) || !SpreadSheet.MetricRows.IsEditEnabled(SpreadSheet.FocusPoint.row)) &&
                   !(SpreadSheet.MetricCells.GetEditDisabled(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column) == CellMetric.EditDisabledValues.Enabled)) return;
                if (!SpreadSheet.IsEditEnabled()) return;

                CellInfo cell_up = SpreadSheet.GetCellFromMatrix(SpreadSheet.FocusPoint.column, SpreadSheet.FocusPoint.row - 1);
                CellInfo cell = SpreadSheet.GetCellFromMatrix(SpreadSheet.FocusPoint.column, SpreadSheet.FocusPoint.row);
                // An empty cell above leaves the focused cell untouched instead of clearing it.
                if (string.IsNullOrEmpty(cell_up.Text)) return;

                Rect rc = SpreadSheet.GetFocusPointRect();
                rc.Width = Math.Max(rc.Width, cell.ActualWidth + 5);
                StartCellEdit(SpreadSheet, new CellEditEventArgs() { Point = SpreadSheet.FocusPoint, newValue = cell_up.Text, oldValue = cell.Text, rect = rc });
                e.Handled = true;

            }
            else if (e.Key == Key.F3)
            {
                // Uses whatever text is in the toolbar search box; an empty box makes searchNext
                // return at once.
                searchNext(ToolBar.searchText.Text);
                e.Handled = true;
            }
            
        }

        #endregion



        /// <summary>
        /// Precedence is cell, then column, then row, and the first explicit True or False decides.
        /// Any other value falls through to the next level, and the default is false. Example: cell
        /// unset, column False and row True gives false, because the column is checked before the
        /// row. IsCheckBoxEnabledForCell and IsEnumBoxEnabledForCell resolve in the same way.
        /// </summary>
        public bool IsComboBoxEnabledForCell(int row, int col)
        {
            if (SpreadSheet.MetricCells != null)
            {
                CellMetric.ComboBoxEnabledValues_Cell valFrCell = SpreadSheet.MetricCells.IsComboBoxEnableToCell(row, col);
                if (valFrCell == CellMetric.ComboBoxEnabledValues_Cell.True)
                    return true;
                else if (valFrCell == CellMetric.ComboBoxEnabledValues_Cell.False)
                    return false;
            }

            if (SpreadSheet.MetricCols != null)
            {
                LineMetric.ComboBoxEnabledValues_Line valFrCol = SpreadSheet.MetricCols.IsComboBoxEnable(col);
                if (valFrCol == LineMetric.ComboBoxEnabledValues_Line.True)
                    return true;
                else if (valFrCol == LineMetric.ComboBoxEnabledValues_Line.False)
                    return false;
            }

            if (SpreadSheet.MetricRows != null)
            {
                LineMetric.ComboBoxEnabledValues_Line valFrRow = SpreadSheet.MetricRows.IsComboBoxEnable(row);
                if (valFrRow == LineMetric.ComboBoxEnabledValues_Line.True)
                    return true;
                else if (valFrRow == LineMetric.ComboBoxEnabledValues_Line.False)
                    return false;
            }


            return false;
        }
        
        
        #region Plugins


        /// <summary>
        /// The setter gives the plug-in a reference to this control; a null value is stored without
        /// that step.
        /// </summary>
        private CellEditorBase _cellEditorPlugin = null;
        public CellEditorBase CellEditorPlugin
        {
            get
            {
                return _cellEditorPlugin;
            }
            set
            {
                _cellEditorPlugin = value;
                if (_cellEditorPlugin != null)
                    _cellEditorPlugin.SpreadSheet = this;
            }
        }


        /// <summary>
        /// Looks for an editor name on the cell, then the column, then the row, moving on only
        /// while the result is null. An empty string therefore stops the search and yields null.
        /// Example: cell "" and column "date" gives null, because the column is never consulted.
        /// Without a plug-in the result is always null.
        /// </summary>
        public string getCellEditorName(int row, int col)
        {
            if (CellEditorPlugin == null) return null;

            string plEditName = null;

            if (SpreadSheet.MetricCells != null)
            {
                plEditName = SpreadSheet.MetricCells.GetCellEditor(row, col);
            }

            if (plEditName == null && SpreadSheet.MetricCols != null)
            {
                plEditName = SpreadSheet.MetricCols.GetColumnEditor(col);
            }

            if (plEditName == null && SpreadSheet.MetricRows != null)
            {
                plEditName = SpreadSheet.MetricRows.GetRowEditor(row);
            }

            if (string.IsNullOrEmpty(plEditName)) return null;


            return plEditName;
        }

        /// <summary>
        /// Resolves the name with getCellEditorName and asks the plug-in for the matching element.
        /// Null means StartCellEdit falls back to the plain text box.
        /// </summary>
        public UIElement getCellEditor(int row, int col)
        {
            if (CellEditorPlugin == null) return null;

            string plEditName = getCellEditorName(row, col);
            if (string.IsNullOrEmpty(plEditName)) return null;

            return CellEditorPlugin.getEditor(plEditName);
        }

        /// <summary>
        /// The first non-null scheme from cell, column or row wins; null means the text box keeps
        /// its current scheme.
        /// </summary>
        public CodeBoxControl.Decorations.DecorationScheme getCustomCellDecorationScheme(int row, int col)
        {
            return SpreadSheet.MetricCells.GetDecorationScheme(row, col) ??
            SpreadSheet.MetricCols.GetDecorationScheme(col) ?? SpreadSheet.MetricRows.GetDecorationScheme(row);
        }

        #endregion

        /// <summary>
        /// Same cell, column, row precedence as IsComboBoxEnabledForCell. A check-box cell gets no
        /// editor: StartCellEdit returns early and FinishCellEdit skips the write-back.
        /// </summary>
        public bool IsCheckBoxEnabledForCell(int row, int col)
        {
            if (SpreadSheet.MetricCells != null)
            {
                CellMetric.CheckBoxEnabledValues_Cell valFrCell = SpreadSheet.MetricCells.IsCheckBoxEnableToCell(row, col);
                if (valFrCell == CellMetric.CheckBoxEnabledValues_Cell.True)
                    return true;
                else if (valFrCell == CellMetric.CheckBoxEnabledValues_Cell.False)
                    return false;
            }

            if (SpreadSheet.MetricCols != null)
            {
                LineMetric.CheckBoxEnabledValues_Line valFrCol = SpreadSheet.MetricCols.IsCheckboxEnable(col);
                if (valFrCol == LineMetric.CheckBoxEnabledValues_Line.True)
                    return true;
                else if (valFrCol == LineMetric.CheckBoxEnabledValues_Line.False)
                    return false;
            }

            if (SpreadSheet.MetricRows != null)
            {
                LineMetric.CheckBoxEnabledValues_Line valFrRow = SpreadSheet.MetricRows.IsCheckboxEnable(row);
                if (valFrRow == LineMetric.CheckBoxEnabledValues_Line.True)
                    return true;
                else if (valFrRow == LineMetric.CheckBoxEnabledValues_Line.False)
                    return false;
            }

            return false;
        }
        
        /// <summary>
        /// Same precedence and default as the other two Is...EnabledForCell methods.
        /// </summary>
        public bool IsEnumBoxEnabledForCell(int row, int col)
        {
            if (SpreadSheet.MetricCells != null)
            {
                CellMetric.EnumBoxEnabledValues_Cell valFrCell = SpreadSheet.MetricCells.IsEnumBoxEnableToCell(row, col);
                if (valFrCell == CellMetric.EnumBoxEnabledValues_Cell.True)
                    return true;
                else if (valFrCell == CellMetric.EnumBoxEnabledValues_Cell.False)
                    return false;
            }

            if (SpreadSheet.MetricCols != null)
            {
                LineMetric.EnumBoxEnabledValues_Line valFrCol = SpreadSheet.MetricCols.IsEnumBoxEnable(col);
                if (valFrCol == LineMetric.EnumBoxEnabledValues_Line.True)
                    return true;
                else if (valFrCol == LineMetric.EnumBoxEnabledValues_Line.False)
                    return false;
            }

            if (SpreadSheet.MetricRows != null)
            {
                LineMetric.EnumBoxEnabledValues_Line valFrRow = SpreadSheet.MetricRows.IsEnumBoxEnable(row);
                if (valFrRow == LineMetric.EnumBoxEnabledValues_Line.True)
                    return true;
                else if (valFrRow == LineMetric.EnumBoxEnabledValues_Line.False)
                    return false;
            }

            return false;
        }

        /// <summary>
        /// The cell text at the start of the edit. CancelCellEdit restores it, and it is reported
        /// as oldValue in the finish events.
        /// </summary>
        public string CellEdit_initial_value
        {
            get;
            set;
        }
        /// <summary>
        /// Width and height of the edited cell's rectangle. The auto-size methods never shrink the
        /// text box below these plus 1.
        /// </summary>
        public double Linked_Cell_width
        {
            get;
            set;
        }
        public double Linked_Cell_height
        {
            get;
            set;
        }
        /// <summary>
        /// Holds -1, -1 until the first edit. The finish events build it back as new SPoint(column,
        /// row), so the constructor takes the column first.
        /// </summary>
        private SPoint _cellEdit_cell = new SPoint(-1, -1);
        public SPoint CellEdit_cell
        {
            get
            {
                return _cellEdit_cell;
            }
            set
            {
                _cellEdit_cell = value;
            }
        }

        /// <summary>
        /// The last offsets sent to the canvas by the scroll handlers. They skip ScrollToRow and
        /// ScrollToColumn calls when a Scroll event does not change the position.
        /// </summary>
        protected int lastVerticalOffset = 0;
        protected int lastHorizontalOffset = 0;

        /// <summary>
        /// Drag-resize state: whether a drag is active, the pointer position at the press in this
        /// control's coordinates, and the plug-in editor's size when editing began, which acts as
        /// the minimum size.
        /// </summary>
        private bool _isEditorResizing = false;
        private Point _editorResizerInitPosition = new Point(0,0);
        private Size _initCellSize = new Size(0,0);

        /// <summary>
        /// specify the event for when an edit control is resized
        /// </summary>
        private EventHandler CellsResized = null;

        /// <summary>
        /// A rectangle width of 0 aborts before any state changes. Otherwise the cell, initial text
        /// and size are recorded first, then exactly one editor is chosen. A check-box cell returns
        /// with no editor and IsEditProgress unchanged. A combo-box cell shows the combo box. A
        /// cell with a plug-in editor name shows that editor, and any other cell shows the text
        /// box.
        /// </summary>
        private void StartCellEdit(object sender, CellEditEventArgs e)
        {
            if (e.rect.Width == 0) return;
            
            CellEdit_initial_value = e.oldValue;
            CellEdit_cell = e.Point;
            Linked_Cell_width = e.rect.Width;
            Linked_Cell_height = e.rect.Height;
            if (IsCheckBoxEnabledForCell(CellEdit_cell.row, CellEdit_cell.column))
            {
                return;
            }
            else if (IsComboBoxEnabledForCell(CellEdit_cell.row, CellEdit_cell.column))
            {
                // The initial text is set with undo turned off, so undo cannot step back past it.
                // A non-empty newValue (paste or fill-down) is then set with undo on. Example: old
                // value "7" and paste "42" opens on "42", and undo returns to "7".
                if (CellEditComboBox.IsEditable)
                {
                    CellEditComboBox.editableTextBox.IsUndoEnabled = false;
                    CellEditComboBox.editableTextBox.Text = e.oldValue;
                    CellEditComboBox.editableTextBox.IsUndoEnabled = true;
                    if (!string.IsNullOrEmpty(e.newValue))
                        CellEditComboBox.editableTextBox.Text = e.newValue;
                    CellEditComboBox.editableTextBox.CaretIndex = CellEditComboBox.editableTextBox.Text.Length;
                    CellEditComboBox.Visibility = Visibility.Visible;
                    Keyboard.Focus(CellEditComboBox.editableTextBox);
                }
                else
                {
                    CellEditComboBox.Text = e.oldValue;
                    if (!string.IsNullOrEmpty(e.newValue))
                        CellEditComboBox.Text = e.newValue;

                    CellEditComboBox.Visibility = Visibility.Visible;
                    Keyboard.Focus(CellEditComboBox);
                }

                // With auto width the editor takes the passed rectangle width + 1, which may
                // already be widened. Otherwise it takes the focus rectangle width + 1. The -1
                // margin shifts the editor up and left by one pixel.
                CellEditComboBox.Width = CellEditComboBox.IsAutoWidthByContentEnabled ? e.rect.Width + 1 : Math.Max(SpreadSheet.GetFocusPointRect().Size.Width + 1, 0.0d);
                CellEditComboBox.Height = e.rect.Height + 1.0d;
                CellEditComboBox.Margin = new Thickness(e.rect.X - 1.0d, e.rect.Y - 1.0d, 0.0d, 0.0d);
                // The cell is removed from the matrix while the combo box is open. FinishCellEdit
                // adds a cell back with the chosen text, or removes it again when the text is
                // empty.
                SpreadSheet.RemoveFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
                SpreadSheet.InvalidateVisual();
            }
            else
            {
                UIElement cellSpecEdit = getCellEditor(CellEdit_cell.row, CellEdit_cell.column);
                if (cellSpecEdit != null && CellEditorPlugin != null)
                {
                    // The plug-in refreshes the editor from the edit arguments. The box is placed
                    // at the rectangle's position truncated to whole pixels.
                    CellEditorPlugin.UpdateEditor(cellSpecEdit, e);
                    CustomEditorBox.Width = e.rect.Width;
                    CustomEditorBox.Height = e.rect.Height;
                    CustomEditorBox.Margin = new Thickness((int)e.rect.X,(int)e.rect.Y,0,0);

                    CustomEditorBoxContent.Child = cellSpecEdit;
                    CustomEditorBox.Visibility = Visibility.Visible;
                    // Saved as the minimum size for the drag-resize in SpreadSheet_MouseMove.
                    _initCellSize = new Size(CustomEditorBox.Width, CustomEditorBox.Height);

                    Keyboard.Focus(cellSpecEdit);

                }
                else
                {
                    // A custom decoration scheme applies only to this edit. A one-shot
                    // FocusPointChange handler puts the previous scheme back and removes itself.
                    // The variable is declared first so the delegate can refer to itself when
                    // unsubscribing.
                    DecorationScheme improvisedCodeBoxStyle = getCustomCellDecorationScheme(e.Point.row, e.Point.column);
                    if (improvisedCodeBoxStyle != null)
                    {
                        DecorationScheme prevDs = CellEditBox.DecorationScheme;
                        CellEditBox.DecorationScheme = improvisedCodeBoxStyle;
                        FocusPointChangeHandler focusPointChangeHandler = null;
                        SpreadSheet.OnFocusPointChange += focusPointChangeHandler = delegate(object vc_s, FocusPointChangeEventArgs vc_e) 
                        { 
                            SpreadSheet.OnFocusPointChange -= focusPointChangeHandler;
                            CellEditBox.DecorationScheme = prevDs;
                        };
                    }

                    // Same undo handling as the editable combo box: the old value is set with undo
                    // off, and a non-empty newValue is then typed over it with undo on.
                    CellEditBox.IsUndoEnabled = false;
                    CellEditBox.Width = (CellEditBox.IsAutoWidthByContentEnabled) ? e.rect.Width + 1 : Math.Max(SpreadSheet.GetFocusPointRect().Size.Width + 1, 0.0d);
                    CellEditBox.Height = e.rect.Height;
                    CellEditBox.Margin = new Thickness(e.rect.X - 1.0d, e.rect.Y - 1.0d, 0.0d, 0.0d);
                    CellEditBox.Text = e.oldValue;
                    CellEditBox.IsUndoEnabled = true;

                    if (!string.IsNullOrEmpty(e.newValue))
                    {
                        CellEditBox.Text = e.newValue;
                    }

                    CellEditBox.CaretIndex = CellEditBox.Text.Length;
                    CellEditBox.Visibility = Visibility.Visible;
                    // Sizes the box to the starting text right away, before any TextChanged event
                    // fires.
                    UpdateHeightByEnteredText(CellEditBox, CellEditBox.Text);
                    UpdateWidthByEnteredText(CellEditBox, CellEditBox.Text);
                    // The canvas cell is blanked while the box covers it. FinishCellEdit writes
                    // the final text back; after Escape that is the initial text restored by
                    // CancelCellEdit.
                    SpreadSheet.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row).Text = "";            // make original cell text invisible as the textbox is on
                    SpreadSheet.InvalidateVisual();
                    Keyboard.Focus(CellEditBox);
                    // Intellisense rule: the cell setting wins when it is true or false. When the
                    // cell setting is null, the feature is on if either the row or the column
                    // enables it. Example: cell null, row false and column true turns it on.
                    bool? isIntelliEnableForCell = SpreadSheet.MetricCells.GetIntellisenseEnabled(CellEdit_cell.row, CellEdit_cell.column);
                    if (
                        isIntelliEnableForCell == true
                        ||
                        (isIntelliEnableForCell == null && SpreadSheet.MetricRows.GetIntellisenseEnabled(CellEdit_cell.row) && isIntelliEnableForCell != false)
                        ||
                        (isIntelliEnableForCell == null && SpreadSheet.MetricCols.GetIntellisenseEnabled(CellEdit_cell.column) && isIntelliEnableForCell != false)
                       )
                    {
                        CellEditBox.IsIntellisenseEnable = true;
                        CellEditBox.ShowIntellisense(showOnZeroRequests: false, fireGotFocus:true);
                    }
                    else
                    {
                        CellEditBox.IsIntellisenseEnable = false;
                    }
                }
            }
            // Reached for the combo-box, plug-in and text-box paths; the check-box path returned
            // earlier.
            IsEditProgress = true;  // do not change or remove this line, and do not use CellEditStart event handler for statring the editing of a cell
        }

        /// <summary>
        /// Only puts the initial text back into the editor and clears IsEditProgress. It neither
        /// hides the editor nor touches the matrix, so callers follow it with FinishCellEdit, as
        /// the Escape handlers do. The check-box test uses CellEdit_cell, while the combo-box test
        /// uses the arguments.
        /// </summary>
        public void CancelCellEdit(int row, int col)
        {
            if (IsCheckBoxEnabledForCell(CellEdit_cell.row, CellEdit_cell.column))
            {
                return;
            }
            else if (IsComboBoxEnabledForCell(row, col))
            {
                if (CellEditComboBox.IsEditable)
                    CellEditComboBox.editableTextBox.Text = CellEdit_initial_value;
                else
                    CellEditComboBox.Text = CellEdit_initial_value;
            }
            else
            {
                CellEditBox.Text = CellEdit_initial_value;
            }
            IsEditProgress = false;
        }

        /// <summary>
        /// fireCancelEvent only changes the reported result; the editor text is written back either
        /// way. BeforeCellEditFinish is raised before the matrix changes, so handlers see the old
        /// cell. Empty text removes the cell. Otherwise a clone of the current cell gets the new
        /// text and is added back, so its other settings carry over. A check-box cell skips all of
        /// this and only gets OnCellEditFinish.
        /// </summary>
        public void FinishCellEdit(bool fireCancelEvent = false)
        {
            string newValue = "";
            if (!IsCheckBoxEnabledForCell(CellEdit_cell.row, CellEdit_cell.column))
            {
                if (IsComboBoxEnabledForCell(CellEdit_cell.row, CellEdit_cell.column))
                {
                    if (CellEditComboBox.IsEditable)
                    {
                        if (CellEditComboBox.editableTextBox == null) return;
                        if (SpreadSheet.BeforeCellEditFinish != null) SpreadSheet.BeforeCellEditFinish(this, new CellEditEventArgs() { Point = new SPoint(CellEdit_cell.column, CellEdit_cell.row), oldValue = CellEdit_initial_value, newValue = CellEditComboBox.Text, result = fireCancelEvent ? CellEditResult.Cancelled : CellEditResult.Confirmed});
                        if (string.IsNullOrEmpty(CellEditComboBox.Text))
                        {
                            SpreadSheet.RemoveFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
                        }
                        else
                        {
                            CellInfo cell = (CellInfo)SpreadSheet.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row).Clone();
                            cell.Text = CellEditComboBox.editableTextBox.Text;
                            SpreadSheet.AddToMatrix(CellEdit_cell.column, CellEdit_cell.row, cell);
                        }
                        CellEditComboBox.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        if (SpreadSheet.BeforeCellEditFinish != null) SpreadSheet.BeforeCellEditFinish(this, new CellEditEventArgs() { Point = new SPoint(CellEdit_cell.column, CellEdit_cell.row), oldValue = CellEdit_initial_value, newValue = CellEditComboBox.Text, result = fireCancelEvent ? CellEditResult.Cancelled : CellEditResult.Confirmed});
                        if (string.IsNullOrEmpty(CellEditComboBox.Text))
                        {
                            SpreadSheet.RemoveFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
                        }
                        else
                        {
                            CellInfo cell = (CellInfo)SpreadSheet.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row).Clone();
                            cell.Text = CellEditComboBox.Text;
                            SpreadSheet.AddToMatrix(CellEdit_cell.column, CellEdit_cell.row, cell);
                        }
                        CellEditComboBox.Visibility = Visibility.Hidden;
                    }
                }
                else if (CustomEditorBox.Visibility == Visibility.Visible)
                {
                    // Plug-in editor: the cell keeps its value; the editor is closed and reset.
                    CustomEditorBox.Visibility = Visibility.Hidden;
                    if (CellEditorPlugin != null && CustomEditorBoxContent.Child != null) CellEditorPlugin.resetEditor(CustomEditorBoxContent.Child);
                }
                else
                {
                    if (SpreadSheet.BeforeCellEditFinish != null) SpreadSheet.BeforeCellEditFinish(this, new CellEditEventArgs() { Point = new SPoint(CellEdit_cell.column, CellEdit_cell.row), oldValue = CellEdit_initial_value, newValue = CellEditBox.Text, result = fireCancelEvent ? CellEditResult.Cancelled : CellEditResult.Confirmed});
                    if (string.IsNullOrEmpty(CellEditBox.Text))
                    {
                        // A cell with Lookup_show set keeps its entry with empty text instead of
                        // being removed.
                        if (SpreadSheet.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row).Settings.Lookup_show)
                            SpreadSheet.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row).Text = "";
                        else
                            SpreadSheet.RemoveFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
                    }
                    else
                    {
                        // newValue is filled only on this path. The OnCellEditFinish raised below
                        // therefore reports an empty newValue for combo-box, plug-in, check-box
                        // and cleared-text finishes.
                        CellInfo cell = (CellInfo)SpreadSheet.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row).Clone();
                        newValue = CellEditBox.Text;
                        cell.Text = newValue;
                        SpreadSheet.AddToMatrix(CellEdit_cell.column, CellEdit_cell.row, cell);
                    }
                    CellEditBox.Visibility = Visibility.Hidden;
                }

                IsEditProgress = false;
                SpreadSheet.InvalidateVisual(); // this rewrites the cell with the new value
            }

            // Raised on every path, including check-box cells and plug-in edits closed without a
            // value.
            if (SpreadSheet.OnCellEditFinish != null) SpreadSheet.OnCellEditFinish(this, new CellEditEventArgs()
            {
                Point = new SPoint(CellEdit_cell.column, CellEdit_cell.row),
                oldValue = CellEdit_initial_value,
                newValue = newValue,
                result = fireCancelEvent ? CellEditResult.Cancelled : CellEditResult.Confirmed
            });
        }

        /// <summary>
        /// Only moves focus to the canvas. The plug-in editor box stays as it is and IsEditProgress
        /// stays set.
        /// </summary>
        public void CancelCustomCellEdit()
        {
            Keyboard.Focus(SpreadSheet);
        }
        /// <summary>
        /// Commit path for the plug-in editor. The text is written like in FinishCellEdit and
        /// always reported as Confirmed, then the box is hidden and the editor reset. The final
        /// event carries only the cell position.
        /// </summary>
        public void FinishCustomCellEdit(string text)
        {
            if (SpreadSheet.BeforeCellEditFinish != null) SpreadSheet.BeforeCellEditFinish(this, new CellEditEventArgs() { Point = new SPoint(CellEdit_cell.column, CellEdit_cell.row), oldValue = CellEdit_initial_value, newValue = text, result = CellEditResult.Confirmed});
            if (string.IsNullOrEmpty(text))
            {
                SpreadSheet.RemoveFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
            }
            else
            {
                CellInfo cell = (CellInfo)SpreadSheet.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row).Clone();
                cell.Text = text;
                SpreadSheet.AddToMatrix(CellEdit_cell.column, CellEdit_cell.row, cell);
            }

            CustomEditorBox.Visibility = Visibility.Hidden;
            if (CellEditorPlugin != null && CustomEditorBoxContent.Child != null) CellEditorPlugin.resetEditor(CustomEditorBoxContent.Child);
            IsEditProgress = false;
            SpreadSheet.InvalidateVisual();

            if (SpreadSheet.OnCellEditFinish != null) SpreadSheet.OnCellEditFinish(this, new CellEditEventArgs() { Point = new SPoint(CellEdit_cell.column, CellEdit_cell.row) });
        }

        /// <summary>
        /// Returns without change when the editor has auto width turned off. The text is measured
        /// in the default CellDisplaySettings font, not the cell's own font.
        /// </summary>
        private void UpdateWidthByEnteredText(object sender, string sizeBasedTxt)
        {
            if (sender is ICellEditor && !((ICellEditor)sender).IsAutoWidthByContentEnabled) return;

            if (sizeBasedTxt == null) sizeBasedTxt = "";
            // FormattedText.Width ignores trailing whitespace, so a trailing space is measured as
            // "-" to make the box grow as the space is typed.
            if (sizeBasedTxt.Length > 0 && sizeBasedTxt.LastIndexOf(" ") == sizeBasedTxt.Length - 1) sizeBasedTxt = sizeBasedTxt.Substring(0, sizeBasedTxt.Length - 1) + "-";

            #region font properties
            CellDisplaySettings brush = new CellDisplaySettings();
            #endregion
            FormattedText text = new FormattedText(sizeBasedTxt,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(brush.FontFamily, brush.FontStyle, brush.FontWeight, brush.FontStretch),
                brush.FontSize,
                Brushes.Black);


            // The box is the text width + 8 when that exceeds the cell, and otherwise the cell
            // width + 1. Example: a 100 px cell with 120 px of text gives 128; with 50 px of text
            // it gives 101.
            if (text.Width + 8 > Linked_Cell_width)
            {
                (sender as TextBox).Width = text.Width + 8;
            }
            else
            {
                (sender as TextBox).Width = Linked_Cell_width + 1;
            }
        }

        /// <summary>
        /// Grows the box height for multi-line text, using the same default font and the same 8 px
        /// padding as the width.
        /// </summary>
        private void UpdateHeightByEnteredText(object sender, string sizeBasedTxt)
        {
            if (sizeBasedTxt == null) sizeBasedTxt = "";
            // A trailing NewLine gets a placeholder, which the next line turns into "-", so the
            // empty last line counts toward the height.
            if (sizeBasedTxt.Length > 0 && sizeBasedTxt.LastIndexOf(Environment.NewLine) == sizeBasedTxt.Length - Environment.NewLine.Length) sizeBasedTxt += " ";
            if (sizeBasedTxt.Length > 0 && sizeBasedTxt.LastIndexOf(" ") == sizeBasedTxt.Length - 1) sizeBasedTxt = sizeBasedTxt.Substring(0, sizeBasedTxt.Length - 1) + "-";

            #region font properties
            CellDisplaySettings brush = new CellDisplaySettings();
            #endregion
            FormattedText text = new FormattedText(sizeBasedTxt,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(brush.FontFamily, brush.FontStyle, brush.FontWeight, brush.FontStretch),
                brush.FontSize,
                Brushes.Black);


            // The limit is the cell height less the box's top and bottom borders. Example: a 20 px
            // cell with 1 px borders has an 18 px limit. Text 32 px tall exceeds it and gives 40;
            // text 16 px tall gives 21.
            if (text.Height > (Linked_Cell_height - (sender as TextBox).BorderThickness.Top - (sender as TextBox).BorderThickness.Bottom))
            {
                (sender as TextBox).Height = text.Height + 8;
            }
            else
            {
                (sender as TextBox).Height = Linked_Cell_height + 1;
            }
        }

        
        

        /// <summary>
        /// Focusing the text box by any means, including a mouse click, marks an edit as in
        /// progress.
        /// </summary>
        private void CellEditBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsEditProgress = true;  // do not change or remove this line, and do not use CellEditStart event handler for statring the editing of a cell
        }

        private void CellEditBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        
        #region Mouse and Keyboard Events

        /// <summary>
        /// Arrow clicks skip hidden rows in the scroll direction, stopping at MaxCell.row or below
        /// 0. Example: at row 4 with rows 5 and 6 hidden, a down-arrow click gives NewValue 5,
        /// which steps to 7. Page and thumb moves go to NewValue as it is.
        /// </summary>
        void ScrollerVertical_Scroll(object sender, ScrollEventArgs e)
        {
            int newOffset = (int)Math.Round(e.NewValue);
            if (e.ScrollEventType == ScrollEventType.SmallIncrement || e.ScrollEventType == ScrollEventType.SmallDecrement)
                while (SpreadSheet.MetricRows.IsHidden(newOffset) && newOffset <= SpreadSheet.MaxCell.row && newOffset >= 0)
                {
                    if (e.ScrollEventType == ScrollEventType.SmallIncrement)
                        newOffset++;
                    if (e.ScrollEventType == ScrollEventType.SmallDecrement)
                        newOffset--;
                }

            // The editor's position was fixed from the cell rectangle when editing began. Any open
            // edit is therefore committed before the rows move.
            if (newOffset != lastVerticalOffset)
            {
                Keyboard.Focus(SpreadSheet);
                if (IsEditProgress) FinishCellEdit();

                lastVerticalOffset = newOffset;
                SpreadSheet.ScrollToRow(newOffset);
            }

            e.Handled = true;

            UpdateScrollerBindings();
        }

        /// <summary>
        /// Same as the vertical handler but with no hidden-column skipping.
        /// </summary>
        void ScrollerHorizontal_Scroll(object sender, ScrollEventArgs e)
        {
            int newOffset = (int)Math.Round(e.NewValue);

            if (newOffset != lastHorizontalOffset)
            {
                Keyboard.Focus(SpreadSheet);
                if (IsEditProgress) FinishCellEdit();

                lastHorizontalOffset = newOffset;
                SpreadSheet.ScrollToColumn(newOffset);
            }

            e.Handled = true;

            UpdateScrollerBindings();
        }

        /// <summary>
        /// During a drag the new size is the editor's size plus the pointer movement since the
        /// press, truncated to whole pixels and never below _initCellSize. Example: a 100x20 box,
        /// press at (300, 200) and pointer at (340, 190) give 140x10, clamped to 140x20. Only the
        /// preview rectangle changes until release.
        /// </summary>
        void SpreadSheet_MouseMove(object sender, MouseEventArgs e)
        {
            double x = e.GetPosition(this).X;
            double y = e.GetPosition(this).Y;

            if (_isEditorResizing)
            {
                double newWidth = (CustomEditorBox.Width + (int)x - (int)_editorResizerInitPosition.X);
                double newHeight = (CustomEditorBox.Height + (int)y - (int)_editorResizerInitPosition.Y);

                if (newHeight < _initCellSize.Height)
                    newHeight = _initCellSize.Height;
                if (newWidth < _initCellSize.Width)
                    newWidth = _initCellSize.Width;

                customEditorResizer.Width = newWidth;
                customEditorResizer.Height = newHeight;
            }
            
        }


        void CellEnumBox_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Any left-button release on MainGrid ends the drag. The preview size is applied to the
        /// editor box, and CellsResized is raised on every release, even without a drag.
        /// </summary>
        void resizeEditorButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isEditorResizing)
            {
                
                CustomEditorBox.Width  = customEditorResizer.Width;
                CustomEditorBox.Height = customEditorResizer.Height;
                customEditorResizer.Visibility = Visibility.Hidden;
                
            }
            _isEditorResizing = false;

            if (this.CellsResized != null)
                this.CellsResized(sender, new EventArgs());
        }

        /// <summary>
        /// A double-click is left unhandled and passes through. A single press is handled so the
        /// editor does not react, ends any drag still open, records the start point and shows the
        /// preview.
        /// </summary>
        void resizeEditorButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bool isDblClick = (e.ClickCount > 1);
            if (!isDblClick)
            {
                e.Handled = true;
                
                if (_isEditorResizing)
                {
                    resizeEditorButton_PreviewMouseLeftButtonUp(sender, e);
                }

                _editorResizerInitPosition.X = e.GetPosition(this).X;
                _editorResizerInitPosition.Y = e.GetPosition(this).Y;

                customEditor_OnResize();
            }
        }

        /// <summary>
        /// The preview rectangle starts exactly over the editor box.
        /// </summary>
        private void customEditor_OnResize()
        {
            _isEditorResizing = true;
            customEditorResizer.Margin = CustomEditorBox.Margin;
            customEditorResizer.Height = CustomEditorBox.Height;
            customEditorResizer.Width = CustomEditorBox.Width;
            customEditorResizer.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Commits any open edit but leaves the wheel event unhandled, so the wheel still scrolls.
        /// </summary>
        void SpreadSheet_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (IsEditProgress) FinishCellEdit();
        }

        #endregion


        /// <summary>
        /// Adds the tab panel grid's rendered height to the canvas's position for the row. Without
        /// a template the fallback grid adds 0.
        /// </summary>
        public double GetRowVerticalPositionPx(int row)
        {
            return TabPanelGrid.ActualHeight + SpreadSheet.GetRowVerticalPositionPx(row);
        }

        /// <summary>
        /// Passes the column count to the canvas unchanged, including the default of 0.
        /// </summary>
        public List<List<DataCell>> GetCellsMatrix(int columns = 0)
        {
            return SpreadSheet.getCells(columns);
        }
    }
}
