/*
 * Hosts the spreadsheet canvas in a user control and connects scroll bars, keyboard shortcuts and
 * toolbar search and filter actions to it, and it runs in-place cell editing. An edit starts in
 * StartCellEdit, which the canvas raises and which F2, Ctrl+V and Ctrl+D also call. It picks a
 * combo box, enum box, plug-in editor or text box from cell, then column, then row metrics, stores
 * the cell and its original text, and sets IsEditProgress. FinishCellEdit repeats the metric
 * checks, raises BeforeCellEditFinish, writes the text back into the canvas matrix, hides the
 * editor and raises OnCellEditFinish. Focus loss, Tab, Return, Escape, scrolling and the mouse
 * wheel all end an edit through FinishCellEdit. Destroy clears the scroll bindings, detaches the
 * canvas, unhooks editor handlers and empties the main grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

using XSpreadSheet.Tests;
using Newtonsoft.Json;
using XSpreadSheet.Controls;
using CodeBoxControl;
using CodeBoxControl.Decorations;
using XSpreadSheet.Grid;
using XSpreadSheet.Toolbar;

namespace XSpreadSheet
{
    /// <summary>
    /// Interaction logic for XSpreadSheetCtrl.xaml
    /// </summary>
    public partial class XSpreadSheetCtrl : UserControl
    {
        /// <summary>
        /// The order matters here: SpreadSheet must point at the XAML canvas before
        /// UpdateScrollerBindings uses it as the binding source and before OnCellEditStart is
        /// subscribed on it.
        /// </summary>
        public XSpreadSheetCtrl()
        {
            InitializeComponent();
            SpreadSheet = spreadSheetCanvas;
            // Gives the toolbar a back-reference to this control. Destroy sets it back to null.
            toolBar.SpreadSheet = this;

            // Handling keys at the control level in the preview phase lets the shortcuts in
            // SpreadSheet_PreviewKeyDown run before child elements see the key.
            PreviewKeyDown += SpreadSheet_PreviewKeyDown;
            ScrollerHorizonal.Scroll += ScrollerHorizontal_Scroll;
            ScrollerVertical.Scroll += ScrollerVertical_Scroll;
            // Both vertical bars share one handler, so either bar scrolls the rows. Which bar
            // takes up space depends on the column widths that Orientation sets.
            ScrollerVertical_Left.Scroll += ScrollerVertical_Scroll;
            UpdateScrollerBindings();

            PreviewMouseWheel += SpreadSheet_MouseWheel;

            // Besides the canvas raising this event, F2, Ctrl+V and Ctrl+D call the same
            // StartCellEdit handler directly with a CellEditEventArgs they build themselves.
            SpreadSheet.OnCellEditStart += StartCellEdit;

            // CellsResized is raised on every left-button release over the main grid. This handler
            // then re-fits the enum box width to the focused cell.
            CellsResized += CellEnumBox_Resize;

            //INREG CELL EDIT BOX
            CellEditComboBox.PreviewKeyDown += CellEditComboBox_PreviewKeyDown;
            // When focus is about to leave the combo box, the edit is committed through
            // ApplyChanges.
            CellEditComboBox.PreviewLostKeyboardFocus += CellEditComboBox_PreviewLostKeyboardFocus;
            // The enum box shares the combo box key handler, so Tab, Return and Escape behave the
            // same in both editors.
            CellEnumBox.PreviewKeyDown += CellEditComboBox_PreviewKeyDown;

            // The enum box commits when its inner text box loses focus, not on the preview event
            // that the other two editors use.
            CellEnumBox.editableTextBox.LostKeyboardFocus += CellEnumBox_LostKeyboardFocus;

            CellEditBox.TextChanged += CellEditBox_TextChanged;
            CellEditBox.PreviewKeyDown += CellEditBox_PreviewKeyDown;
            CellEditBox.PreviewLostKeyboardFocus += CellEditBox_PreviewLostKeyboardFocus;
            CellEditBox.ItemWasSelectedInToolTip += CellEditBox_ItemWasSelectedInToolTip;
            CellEditBox.LostKeyboardFocus += CellEditBox_LostKeyboardFocus;
            // Gaining focus marks an edit as in progress, so a later focus loss commits it through
            // ApplyChanges.
            CellEditBox.GotKeyboardFocus += CellEditBox_GotKeyboardFocus;

            //INREG AUTO SIZE FOR CELL EDITOR
            resizeEditorButton.PreviewMouseLeftButtonDown += resizeEditorButton_PreviewMouseLeftButtonDown;
            // The button-up and move events are hooked on the whole main grid, not on the resize
            // button, so a drag can be tracked and ended anywhere over the grid.
            mainGrid.PreviewMouseLeftButtonUp += resizeEditorButton_PreviewMouseLeftButtonUp;
            mainGrid.MouseMove += SpreadSheet_MouseMove;


        }

        /// <summary>
        /// Afterwards SpreadSheet is null, so search, shortcut and edit methods that read it must
        /// not be called on this instance.
        /// </summary>
        public void Destroy()
        {
            _cellEditorPlugin = null;
            // Bindings
            BindingOperations.ClearBinding(ScrollerVertical, RangeBase.ValueProperty);
            BindingOperations.ClearBinding(ScrollerVertical_Left, RangeBase.ValueProperty);
            BindingOperations.ClearBinding(ScrollerHorizonal, RangeBase.ValueProperty);

            // GUI stuff
            mainGrid.Children.Remove(spreadSheetCanvas);
            // The canvas releases its own handlers before this control drops its reference to it.
            spreadSheetCanvas.DestroyEventHandlers();
            SpreadSheet = null;
            toolBar.SpreadSheet = null;

            CellEditComboBox.PreviewKeyDown -= CellEditComboBox_PreviewKeyDown;
            CellEditComboBox.PreviewLostKeyboardFocus -= CellEditComboBox_PreviewLostKeyboardFocus;
          
            CellEditBox.TextChanged -= CellEditBox_TextChanged;
            CellEditBox.PreviewKeyDown -= CellEditBox_PreviewKeyDown;
            CellEditBox.PreviewLostKeyboardFocus -= CellEditBox_PreviewLostKeyboardFocus;
            CellEditBox.ItemWasSelectedInToolTip -= CellEditBox_ItemWasSelectedInToolTip;
            CellEditBox.LostKeyboardFocus -= CellEditBox_LostKeyboardFocus;
            CellEditBox.GotKeyboardFocus -= CellEditBox_GotKeyboardFocus;

            //INREG AUTO SIZE FOR CELL EDITOR
            ResizeEditorButton.PreviewMouseLeftButtonDown -= resizeEditorButton_PreviewMouseLeftButtonDown;
            mainGrid.PreviewMouseLeftButtonUp -= resizeEditorButton_PreviewMouseLeftButtonUp;
            mainGrid.MouseMove -= SpreadSheet_MouseMove;
            // Removes every element still left in the main grid after the canvas was taken out.
            mainGrid.Children.Clear();
        }

        
        /// <summary>
        /// Action codes passed to ToolBarActionExecuted subscribers. FindNext, FindPrevious and
        /// Filter come from the search methods below; the Filter_* values come from the filter bar
        /// toggle buttons, mapped by their Tag.
        /// </summary>
        public enum ToolBarAction
        {
            FindNext = 1,
            FindPrevious = 2,
            Filter = 3,

            Filter_All = 4,
            Filter_Simple = 5,
            Filter_Mapped = 6,
            Filter_Notmapped = 7,
            Filter_Errors = 8,
            Filter_Search = 9,
            /// <summary>
            /// Another name of Filter: keep the rows holding the words of the value.
            /// </summary>
            FilterByWords = Filter,
        };
        /// <summary>
        /// Pairs an action with its text. The text is the search string for find and filter actions
        /// and string.Empty for filter bar buttons.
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
        };
        public delegate void ToolBarActionEventHandler(object sender, ToolBarEventArgs e);
        /// <summary>
        /// Raised only for non-empty text. For searches it fires after the find has run but before
        /// focus moves or the not-found message shows, and it fires whether or not a match was
        /// found.
        /// </summary>
        public event ToolBarActionEventHandler ToolBarActionExecuted;
        /// <summary>
        /// Null or empty text returns at once, with no search and no event. Otherwise the canvas
        /// search runs first, subscribers are notified, and then focus moves to the match or a
        /// message box reports it missing.
        /// </summary>
        public void searchNext(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            
            var sp = SpreadSheet.FindNext(text);

            if (ToolBarActionExecuted != null)
            ToolBarActionExecuted(this, new ToolBarEventArgs(ToolBarAction.FindNext, text));

            // A -1 in either coordinate of the returned point means no match. For example, (-1,
            // -1) shows the message and leaves the focus point where it was.
            if (sp.column != -1 && sp.row != -1 )
                SpreadSheet.FocusPoint = sp;
            else
                MessageBox.Show("String not found.");
        }
        /// <summary>
        /// Mirrors searchNext, but uses the canvas backward search and reports FindPrevious.
        /// </summary>
        public void searchPrevious(string text)
        {
            if (string.IsNullOrEmpty(text)) return;

            var sp = SpreadSheet.FindPrevious(text);
            
            if (ToolBarActionExecuted != null)
            ToolBarActionExecuted(this, new ToolBarEventArgs(ToolBarAction.FindPrevious, text));

            if (sp.column != -1 && sp.row != -1 )
                SpreadSheet.FocusPoint = sp;
            else
                MessageBox.Show("String not found.");
        }
        /// <summary>
        /// Does not filter anything itself: it only tells ToolBarActionExecuted subscribers the
        /// filter text, and does nothing for null or empty text.
        /// </summary>
        public void filter(string text) {

            if (string.IsNullOrEmpty(text)) return;

            if (ToolBarActionExecuted != null)
            ToolBarActionExecuted(this, new ToolBarEventArgs(ToolBarAction.Filter, text));
        }

        /// <summary>
        /// Shared edit flag read by the scroll, wheel and ApplyChanges paths. The focus and tooltip
        /// handlers set this field directly instead of going through IsEditProgress.
        /// </summary>
        protected Boolean _isEditProgress = false;

        #region Resize Editor

        /// <summary>
        /// True from a single click on the resize button until the next left-button release over
        /// the main grid.
        /// </summary>
        Boolean _isEditorResizing = false;
        /// <summary>
        /// Mouse position relative to this control when the resize drag began. Move deltas are
        /// measured from it.
        /// </summary>
        Point _editorResizerInitPosition = new Point(0, 0);
        /// <summary>
        /// Size of the plug-in editor box when StartCellEdit opened it. A resize drag cannot shrink
        /// the editor below this size.
        /// </summary>
        Size _initCellSize = new Size(0, 0);

        /// <summary>
        /// Private event raised by the button-up handler after every release, whether or not a
        /// resize drag took place.
        /// </summary>
        EventHandler CellsResized = null;

        /// <summary>
        /// During a drag only the customEditorResizer outline follows the mouse; the real editor
        /// keeps its size until release. New size equals editor size plus the whole-pixel mouse
        /// delta, clamped at the initial cell size. For example, with the editor 100 wide, a start
        /// X of 50 and the mouse at 80.7, the width becomes 100 + 80 − 50 = 130; moving back to X
        /// 10 gives 60, which is raised to 100.
        /// </summary>
        void SpreadSheet_MouseMove(object sender, MouseEventArgs e)
        {
            Point mousePosition = e.GetPosition(this);
            Double currPosX = mousePosition.X;
            Double currPosY = mousePosition.Y;
            if (_isEditorResizing)
            {
                Double width = CustomEditorBox.Width + (Int32)currPosX - (Int32)_editorResizerInitPosition.X;
                Double height = CustomEditorBox.Height + (Int32)currPosY - (Int32)_editorResizerInitPosition.Y;
                if (height < _initCellSize.Height) height = _initCellSize.Height;
                if (width < _initCellSize.Width) width = _initCellSize.Width;
                customEditorResizer.Width = width;
                customEditorResizer.Height = height;
            }
        }

        /// <summary>
        /// On release the outline's size is copied to the plug-in editor and the outline is hidden,
        /// but only if a drag was active. CellsResized still fires on every release.
        /// </summary>
        void resizeEditorButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isEditorResizing)
            {
                CustomEditorBox.Width = customEditorResizer.Width;
                CustomEditorBox.Height = customEditorResizer.Height;
                customEditorResizer.Visibility = Visibility.Hidden;
            }
            _isEditorResizing = false;

            //fire an event 
            if (CellsResized != null) CellsResized(sender, new EventArgs());
        }

        /// <summary>
        /// A double click is left unhandled and starts nothing. A single click is marked handled so
        /// it goes no further, commits any drag still marked active, records the start point and
        /// shows the outline.
        /// </summary>
        void resizeEditorButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Boolean isDoubleClick = e.ClickCount > 1;
            if (!isDoubleClick)
            {
                e.Handled = true;
                if (_isEditorResizing) resizeEditorButton_PreviewMouseLeftButtonUp(sender, e);

                _editorResizerInitPosition.X = e.GetPosition(this).X;
                _editorResizerInitPosition.Y = e.GetPosition(this).Y;

                customEditor_OnResize();
            }
        }

        /// <summary>
        /// The outline starts exactly on top of the editor, with the same margin, width and height,
        /// so the first mouse move grows or shrinks it from the editor's current bounds.
        /// </summary>
        void customEditor_OnResize()
        {
            _isEditorResizing = true;

            customEditorResizer.Margin = CustomEditorBox.Margin;
            customEditorResizer.Height = CustomEditorBox.Height;
            customEditorResizer.Width = CustomEditorBox.Width;

            customEditorResizer.Visibility = Visibility.Visible;
        }

        #endregion

        /// <summary>
        /// Each scroll bar takes one axis of the canvas's viewport values, as XSpreadSheetControl
        /// binds its bars.
        /// </summary>
        void UpdateScrollerBindings()
        {
            // Each bar is paired with the SPoint axis that the converter uses to pick one
            // coordinate from the canvas's point-valued properties: column for the horizontal bar,
            // row for both vertical bars.
            var bars = new[] { Tuple.Create(ScrollerHorizonal, SPointInfo.column), Tuple.Create(ScrollerVertical, SPointInfo.row), Tuple.Create(ScrollerVertical_Left, SPointInfo.row) };
            // Four bar properties map to four canvas properties: LargeChange to ViewportSize,
            // ViewportSize to ViewportAbsoluteSize, Maximum to MaxViewportPoint and Value to
            // ViewportPoint. Three bars times four properties gives twelve bindings.
            var sources = new[] { Tuple.Create(RangeBase.LargeChangeProperty, SpreadSheetCanvas.ViewportSizeProperty), Tuple.Create(ScrollBar.ViewportSizeProperty, SpreadSheetCanvas.ViewportAbsoluteSizeProperty),
                Tuple.Create(RangeBase.MaximumProperty, SpreadSheetCanvas.MaxViewportPointProperty), Tuple.Create(RangeBase.ValueProperty, SpreadSheetCanvas.ViewportPointProperty) };
            // The bindings are one-way, so moving a bar never writes to the canvas; the scroll
            // handlers call ScrollToRow or ScrollToColumn instead. The handlers call this method
            // again after every scroll, and SetBinding replaces the binding already on each
            // property.
            foreach (var bar in bars)
                foreach (var source in sources)
                    BindingOperations.SetBinding(bar.Item1, source.Item1, new Binding() { Path = new PropertyPath(source.Item2), Source = SpreadSheet, Converter = new SingleValueFromSPointConverter(), ConverterParameter = bar.Item2, Mode = BindingMode.OneWay });
        }



        /// <summary>
        /// Last row and column handed to the canvas. A scroll event that rounds to the same value
        /// only re-binds and does not scroll again.
        /// </summary>
        protected Int32 lastVerticalOffset = 0;
        protected Int32 lastHorizontalOffset = 0;

        /// <summary>
        /// The new bar value is rounded to a whole row. For arrow-step scrolling, hidden rows are
        /// skipped in the direction of travel. For example, stepping down from row 4 to 5 while
        /// rows 5 and 6 are hidden lands on row 7. Only a real change of row ends any open edit and
        /// scrolls the canvas.
        /// </summary>
        void ScrollerVertical_Scroll(Object sender, ScrollEventArgs e)
        {
            Int32 CurrVerticalPosition = (Int32)Math.Round(e.NewValue);
            if (e.ScrollEventType == ScrollEventType.SmallIncrement || e.ScrollEventType == ScrollEventType.SmallDecrement) {
                // The walk goes on while the row is hidden and still within 0 to MaxCell.row.
                // Large and thumb scrolling keep the rounded value as it is.
                while (SpreadSheet.MetricRows.IsHidden(CurrVerticalPosition) && CurrVerticalPosition <= SpreadSheet.MaxCell.row && CurrVerticalPosition >= 0)
                {
                    if (e.ScrollEventType == ScrollEventType.SmallIncrement) CurrVerticalPosition++;
                    if (e.ScrollEventType == ScrollEventType.SmallDecrement) CurrVerticalPosition--;
                }

            }

            if (CurrVerticalPosition != lastVerticalOffset)
            {
                // Moving focus to the canvas takes it from an open editor, and the editor's
                // preview focus-loss handler commits through ApplyChanges. The explicit
                // FinishCellEdit runs only if the edit is still marked in progress after that.
                Keyboard.Focus(spreadSheetCanvas);
                if (_isEditProgress) FinishCellEdit();

                lastVerticalOffset = CurrVerticalPosition;
                spreadSheetCanvas.ScrollToRow(CurrVerticalPosition);
            }
            e.Handled = true;

            UpdateScrollerBindings();
        }


        /// <summary>
        /// Same flow as vertical scrolling, but without skipping hidden columns.
        /// </summary>
        private void ScrollerHorizontal_Scroll(Object sender, ScrollEventArgs e)
        {
            Int32 CurrHorizontalPosition = (Int32)Math.Round(e.NewValue);




            if (CurrHorizontalPosition != lastHorizontalOffset)
            {

                Keyboard.Focus(spreadSheetCanvas);
                if (_isEditProgress) FinishCellEdit();

                lastHorizontalOffset = CurrHorizontalPosition;
                spreadSheetCanvas.ScrollToColumn(CurrHorizontalPosition);
            }
            e.Handled = true;

            UpdateScrollerBindings();
        }

        /// <summary>
        /// Any wheel turn commits an open edit unless the pointer is over the enum box, so wheeling
        /// over that box keeps the edit open.
        /// </summary>
        private void SpreadSheet_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            if (!CellEnumBox.IsMouseOver)
                if (_isEditProgress) FinishCellEdit();
        }


        /// <summary>
        /// Adds the tab panel grid's actual height, which is 0 while it is collapsed, to the
        /// canvas's own row position.
        /// </summary>
        public Double GetRowVerticalPositionPx(Int32 row)
        {
            Double pos = tabPanelGrid.ActualHeight + SpreadSheet.GetRowVerticalPositionPx(row);
            
            return pos;
        }
        public List<List<XSpreadSheet.Tests.DataCell>> GetCellsMatrix(int columns = 0) 
        {
            return  SpreadSheet.getCells(columns);
        }
        /// <summary>
        /// Ctrl+F focuses the toolbar search box and F3 searches forward with its current text. F2,
        /// Ctrl+V and Ctrl+D open an editor on the focused cell. Ctrl+C copies the focused cell's
        /// text. The editing shortcuts do nothing unless the canvas has focus and the edit checks
        /// below pass.
        /// </summary>
        void SpreadSheet_PreviewKeyDown(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F && ( Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control ) {
                toolBar.searchText.Focus();
                e.Handled = true;
            } else if (e.Key == Key.F2)
            {
                if (!SpreadSheet.IsFocused) return;

                // Edit permission, checked in this order: a cell marked Disabled always blocks; a
                // column or row that disallows editing blocks unless the cell is explicitly
                // Enabled; and the canvas-wide IsEditEnabled must be true.
                if (SpreadSheet.MetricCells.GetEditDisabled(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column) == CellMetric.EditDisabledValues.Disabled) return;
                // For example, a column with editing off and a cell set to Enabled passes this
                // check. The same column with the cell left unset returns here.
                if ((!(SpreadSheet.MetricCols.IsEditEnabled(SpreadSheet.FocusPoint.column)) || !(SpreadSheet.MetricRows.IsEditEnabled(SpreadSheet.FocusPoint.row))) && !(SpreadSheet.MetricCells.GetEditDisabled(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column) == CellMetric.EditDisabledValues.Enabled)) return;
                if (!SpreadSheet.IsEditEnabled()) return;

                CellInfo cell = SpreadSheet.GetCellFromMatrix(SpreadSheet.FocusPoint.column, SpreadSheet.FocusPoint.row);
                Rect fr = SpreadSheet.GetFocusPointRect();
                // The editor is at least as wide as the cell's rendered text plus 5. For example,
                // a focus rect 60 wide and a cell 80 wide give 85.
                fr.Width = Math.Max(fr.Width, cell.ActualWidth + 5);
                // F2 passes the current text as both old and new value, so the editor opens
                // holding what the cell shows.
                StartCellEdit(SpreadSheet, new CellEditEventArgs()
                {
                    Point = SpreadSheet.FocusPoint,
                    newValue = cell.Text,
                    oldValue = cell.Text,
                    rect = fr
                });
            }
            //ctrl +C copy on key down
            else if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (!SpreadSheet.IsFocused) return;

                // Copies only the focused cell's text, not a range.
                Clipboard.SetText(SpreadSheet.GetCellFromMatrix(SpreadSheet.FocusPoint.column, SpreadSheet.FocusPoint.row).Text);
                e.Handled = true;
            }
            //ctrl +V paste on key down
            else if (e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // Paste does nothing when the clipboard holds no text.
                if (!SpreadSheet.IsFocused || String.IsNullOrEmpty(Clipboard.GetText())) return;

                if (SpreadSheet.MetricCells.GetEditDisabled(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column) == CellMetric.EditDisabledValues.Disabled) return;
                if ((!(SpreadSheet.MetricCols.IsEditEnabled(SpreadSheet.FocusPoint.column)) || !(SpreadSheet.MetricRows.IsEditEnabled(SpreadSheet.FocusPoint.row))) && !(SpreadSheet.MetricCells.GetEditDisabled(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column) == CellMetric.EditDisabledValues.Enabled)) return;
                if (!SpreadSheet.IsEditEnabled()) return;

                CellInfo cell = SpreadSheet.GetCellFromMatrix(SpreadSheet.FocusPoint.column, SpreadSheet.FocusPoint.row);
                Rect fr = SpreadSheet.GetFocusPointRect();
                fr.Width = Math.Max(fr.Width, cell.ActualWidth + 5);
                // Paste does not write the cell directly. It opens the editor with the clipboard
                // text as the new value and the cell's text as the old one, so Escape restores the
                // old text and Return or Tab commits.
                StartCellEdit(SpreadSheet, new CellEditEventArgs()
                {
                    Point = SpreadSheet.FocusPoint,
                    newValue = Clipboard.GetText(),
                    oldValue = cell.Text,
                    rect = fr,
                });
                e.Handled = true;
            }
            //ctrl +D copy from up on key down
            else if (e.Key == Key.D && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // Row 0 has no row above it to copy from.
                if (SpreadSheet.FocusPoint.row < 1) return;
                if (!SpreadSheet.IsFocused) return;
                if (SpreadSheet.MetricCells.GetEditDisabled(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column) == CellMetric.EditDisabledValues.Disabled) return;
                if ((!(SpreadSheet.MetricCols.IsEditEnabled(SpreadSheet.FocusPoint.column)) || !(SpreadSheet.MetricRows.IsEditEnabled(SpreadSheet.FocusPoint.row))) && !(SpreadSheet.MetricCells.GetEditDisabled(SpreadSheet.FocusPoint.row, SpreadSheet.FocusPoint.column) == CellMetric.EditDisabledValues.Enabled)) return;
                if (!SpreadSheet.IsEditEnabled()) return;

                CellInfo cellFromUp = SpreadSheet.GetCellFromMatrix(SpreadSheet.FocusPoint.column, SpreadSheet.FocusPoint.row - 1);
                CellInfo cell = SpreadSheet.GetCellFromMatrix(SpreadSheet.FocusPoint.column, SpreadSheet.FocusPoint.row);
                // Nothing happens when the cell above is empty. Otherwise an editor opens
                // pre-filled with that text, as paste does.
                if (String.IsNullOrEmpty(cellFromUp.Text)) return;
                Rect fr = SpreadSheet.GetFocusPointRect();
                fr.Width = Math.Max(fr.Width, cell.ActualWidth + 5);
                StartCellEdit(SpreadSheet, new CellEditEventArgs()
                {
                    Point = SpreadSheet.FocusPoint,
                    newValue = cellFromUp.Text,
                    oldValue = cell.Text,
                    rect = fr
                });
                e.Handled = true;
            }
            else if (e.Key == Key.F3)
            {
                 // Uses whatever is in the search box; an empty box makes searchNext return
                 // without searching.
                 searchNext(toolBar.searchText.Text);
                e.Handled = true;
            }

        }

        /// <summary>
        /// Forwards the toolbar's settings-button click to the canvas.
        /// </summary>
        public void FireSettingsButtonMouseDownListener(object o, RoutedEventArgs e)
        {
            SpreadSheet.FireSettingsButtonMouseDownListener(o, e);
        }

        #region Properties



        /// <summary>
        /// Right collapses grid column 0 and gives column 2 the scroller width plus 1; Left does
        /// the reverse. With the default width of 15, the visible column becomes 16 pixels. Any
        /// other value is only stored.
        /// </summary>
        public SpreadSheetOrientation Orientation
        {
            get { return _orientation; }
            set
            {
                if (value == SpreadSheetOrientation.Right)
                {
                    mainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                    mainGrid.ColumnDefinitions[2].Width = new GridLength(_scrollerWidth + 1);
                }
                else if (value == SpreadSheetOrientation.Left)
                {
                    mainGrid.ColumnDefinitions[0].Width = new GridLength(_scrollerWidth + 1);
                    mainGrid.ColumnDefinitions[2].Width = new GridLength(0);
                }
                _orientation = value;
            }
        }
        /// <summary>
        /// Sets the horizontal bar's height and both vertical bars' widths. Only the grid column
        /// for the current orientation is resized, along with grid row 3, each to the value plus 1.
        /// </summary>
        public Double ScrollerWidth
        {
            get { return _scrollerWidth; }
            set
            {
                _scrollerWidth = value;
                ScrollerHorizonal.Height = value;
                ScrollerVertical.Width = value;
                ScrollerVertical_Left.Width = value;
                if (Orientation == SpreadSheetOrientation.Left)
                    mainGrid.ColumnDefinitions[0].Width = new GridLength(value + 1);
                else if (Orientation == SpreadSheetOrientation.Right)
                    mainGrid.ColumnDefinitions[2].Width = new GridLength(value + 1);

                mainGrid.RowDefinitions[3].Height = new GridLength(value + 1);
            }
        }
        /// <summary>
        /// The toolbar row gets 30 pixels only for Visible; Hidden and Collapsed both shrink it to
        /// 0.
        /// </summary>
        public Visibility ToolBarVisiblity
        {
            get { return _toolBarVisiblity; }
            set
            {
                _toolBarVisiblity = value;
                if (_toolBarVisiblity == Visibility.Visible)
                    mainGrid.RowDefinitions[0].Height = new GridLength(30);
                else
                    mainGrid.RowDefinitions[0].Height = new GridLength(0);
                toolBar.Visibility = value;
            }
        }
        /// <summary>
        /// This is the laid-out height, so it reads 0 before the first layout pass or while the
        /// toolbar row is shrunk to 0.
        /// </summary>
        public Double ToolBarHeight
        {
            get { return mainGrid.RowDefinitions[0].ActualHeight; }
        }
        /// <summary>
        /// A constant 30 that matches the row height ToolBarVisiblity gives a visible toolbar,
        /// whatever the toolbar's current visibility.
        /// </summary>
        public Double ToolbarTotalHeight
        {
            get { return 30d; }
        }
        public Visibility TabPanelVisiblity
        {
            get { return _tabPanelVisiblity; }
            set
            {
                _tabPanelVisiblity = value;
                tabPanelGrid.Visibility = value;
            }
        }
        /// <summary>
        /// Enables or disables the tab panel, which carries the filter controls.
        /// </summary>
        public Boolean EnableFilters
        {
            get { return _enableFilters; }
            set
            {
                tabPanel.IsEnabled = value;
                _enableFilters = value;
            }
        }
        public Visibility FilterBtnVisibility
        {
            get { return _filterBtnVisibility; }
            set
            {
            }
        }

        /// <summary>
        /// Default field values. The grid column and row sizes are only changed when the matching
        /// setters run.
        /// </summary>
        private SpreadSheetOrientation _orientation = SpreadSheetOrientation.Right;
        private Double _scrollerWidth = 15;
        private Visibility _toolBarVisiblity = Visibility.Visible;
        private Visibility _tabPanelVisiblity = Visibility.Collapsed;
        private Boolean _enableFilters = true;
        private Visibility _filterBtnVisibility = Visibility.Collapsed;

        // GUI
        public GridTabPanel GridTabPanel { get { return tabPanel; } }
        /// <summary>
        /// Set to the XAML canvas in the constructor and set to null by Destroy.
        /// </summary>
        public SpreadSheetCanvas SpreadSheet { get; set; }
       
        #region IsEditInProgress

        /// <summary>
        /// Public view of the shared edit flag. FinishCellEdit, CancelCellEdit and StartCellEdit
        /// set it through this property.
        /// </summary>
        public Boolean IsEditProgress
        {
            get { return _isEditProgress; }
            set
            {
                _isEditProgress = value;
            }
        }

        #endregion

        #region IsEnabled

        /// <summary>
        /// Hides the inherited IsEnabled with a property of this class. Changes are copied only to
        /// the canvas; the control's own inherited IsEnabled is left as it was.
        /// </summary>
        public new Boolean IsEnabled
        {
            get { return (Boolean)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>
        /// Registered on this class with a default of true, so the canvas stays enabled until the
        /// property is changed.
        /// </summary>
        public static new readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(Boolean), typeof(XSpreadSheetCtrl), new PropertyMetadata(true, OnIsEnabledChanged));

        public static void OnIsEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            XSpreadSheetCtrl ctrl = sender as XSpreadSheetCtrl;
            // The cast guards against the callback being raised for an object of another type.
            if (ctrl != null) ctrl.spreadSheetCanvas.IsEnabled = ctrl.IsEnabled;
        }

        #endregion

        #region Cell Edit

        #region GET CELL TEXTBOX

        /// <summary>
        /// Accessors that give hosts and plug-ins the three built-in editor controls.
        /// </summary>
        public CellComboBox GetCellComboBox() {
            return this.CellEditComboBox;
        }
        public CellEnumBox GetCellEnumBox() {
            return this.CellEnumBox;
        }
        public TextBox GetCellTextBox() {
            return this.CellEditBox;
        }
        #endregion

        /// <summary>
        /// Resolves a three-level setting: the cell's answer wins, then the column's, then the
        /// row's. At each level a value other than True or False defers to the next level, and null
        /// metric sets are skipped. For example, a cell left unset, a column set to False and a row
        /// set to True give false; if no level decides, the answer is false.
        /// </summary>
        public Boolean IsComboBoxEnabledForCell(Int32 row, Int32 col)
        {
            if (SpreadSheet.MetricCells != null)
            {
                CellMetric.ComboBoxEnabledValues_Cell result_cell = SpreadSheet.MetricCells.IsComboBoxEnableToCell(row, col);
                if (result_cell == CellMetric.ComboBoxEnabledValues_Cell.True) {
                    return true;
                }else if (result_cell == CellMetric.ComboBoxEnabledValues_Cell.False) {
                    return false;
                };
            }
            if (SpreadSheet.MetricCols != null)
            {
                LineMetric.ComboBoxEnabledValues_Line result_Line_cols = SpreadSheet.MetricCols.IsComboBoxEnable(col);
                if (result_Line_cols == LineMetric.ComboBoxEnabledValues_Line.True) {
                    return true;
                }else if (result_Line_cols == LineMetric.ComboBoxEnabledValues_Line.False) {
                    return false;
                } ;
            }
            if (SpreadSheet.MetricRows != null)
            {
                LineMetric.ComboBoxEnabledValues_Line result_Line_rows = SpreadSheet.MetricRows.IsComboBoxEnable(row);
                if (result_Line_rows == LineMetric.ComboBoxEnabledValues_Line.True) {
                    return true;
                }else if (result_Line_rows == LineMetric.ComboBoxEnabledValues_Line.False) {
                    return false;
                };
            }

            return false;
        }

        #region Editors
        /// <summary>
        /// Optional provider of named custom editors. Without it, no plug-in editor is ever chosen.
        /// </summary>
        CellEditorBase _cellEditorPlugin = null;

        public CellEditorBase CellEditorPlugin
        {
            get {return _cellEditorPlugin;}
            // A new plug-in gets a back-reference to this control. Setting null only drops this
            // control's reference.
            set { _cellEditorPlugin = value; if (_cellEditorPlugin != null) _cellEditorPlugin.SpreadSheet = this; }
        }

        /// <summary>
        /// Returns null when no plug-in is set. The name is looked up on the cell, then the column,
        /// then the row, stopping at the first non-null value. For example, a cell that returns an
        /// empty string stops the lookup, so the column is never asked and the result is null.
        /// </summary>
        public String getCellEditorName(Int32 row, Int32 col)
        {
            if (CellEditorPlugin == null) return null;
            String name = null;
            if (SpreadSheet.MetricCells != null)
            {
                name = SpreadSheet.MetricCells.GetCellEditor(row, col);
            }
            if (name == null && SpreadSheet.MetricCols != null)
            {
                name = SpreadSheet.MetricCols.GetColumnEditor(col);
            }
            if (name == null && SpreadSheet.MetricRows != null)
            {
                name = SpreadSheet.MetricRows.GetRowEditor(row);
            }
            if (String.IsNullOrEmpty(name)) return null;

            return name;
        }

        /// <summary>
        /// Turns the resolved editor name into an element through the plug-in. Null means the
        /// caller falls back to the built-in text box.
        /// </summary>
        public UIElement getCellEditor(Int32 row, Int32 col)
        {
            if (CellEditorPlugin == null) return null;
            String name = getCellEditorName(row, col);

            if (String.IsNullOrEmpty(name)) return null;
            return CellEditorPlugin.getEditor(name);

        }
        #endregion

        /// <summary>
        /// Uses the same cell, column, row order, taking the first non-null scheme. Unlike the
        /// other lookups, it reads all three metric sets without null checks, so they must exist
        /// when it is called.
        /// </summary>
        public DecorationScheme getCustomCellDecorationScheme(Int32 row, Int32 col)
        {
            DecorationScheme res = SpreadSheet.MetricCells.GetDecorationScheme(row, col);
            if (res == null) res = SpreadSheet.MetricCols.GetDecorationScheme(col);
            if (res == null) res = SpreadSheet.MetricRows.GetDecorationScheme(row);

            return res;
        }

        /// <summary>
        /// Same three-level rule as IsComboBoxEnabledForCell, applied to the checkbox setting. A
        /// checkbox cell opens no editor in StartCellEdit, and FinishCellEdit skips its commit
        /// steps.
        /// </summary>
        public Boolean IsCheckBoxEnabledForCell(Int32 row, Int32 col)
        {
            if (SpreadSheet.MetricCells != null)
            {
                CellMetric.CheckBoxEnabledValues_Cell result_cell = SpreadSheet.MetricCells.IsCheckBoxEnableToCell(row, col);
                if (result_cell == CellMetric.CheckBoxEnabledValues_Cell.True) {
                    return true;
                }else if (result_cell == CellMetric.CheckBoxEnabledValues_Cell.False) {
                    return false;
                };
            }
            if (SpreadSheet.MetricCols != null)
            {
                LineMetric.CheckBoxEnabledValues_Line result_Line_cols = SpreadSheet.MetricCols.IsCheckboxEnable(col);
                if (result_Line_cols == LineMetric.CheckBoxEnabledValues_Line.True) {
                    return true;
                }else if (result_Line_cols == LineMetric.CheckBoxEnabledValues_Line.False) {
                    return false;
                } ;
            }
            if (SpreadSheet.MetricRows != null)
            {
                LineMetric.CheckBoxEnabledValues_Line result_Line_rows = SpreadSheet.MetricRows.IsCheckboxEnable(row);
                if (result_Line_rows == LineMetric.CheckBoxEnabledValues_Line.True) {
                    return true;
                }else if (result_Line_rows == LineMetric.CheckBoxEnabledValues_Line.False) {
                    return false;
                };
            }

            return false;
        }
        /// <summary>
        /// Same three-level rule, applied to the enum box setting. It is asked only after the
        /// checkbox and combo box checks have both said no.
        /// </summary>
        public Boolean IsEnumBoxEnabledForCell(Int32 row, Int32 col)
        {
            if (SpreadSheet.MetricCells != null)
            {
                CellMetric.EnumBoxEnabledValues_Cell result_cell = SpreadSheet.MetricCells.IsEnumBoxEnableToCell(row, col);
                if (result_cell == CellMetric.EnumBoxEnabledValues_Cell.True)
                {
                    return true;
                }
                else if (result_cell == CellMetric.EnumBoxEnabledValues_Cell.False)
                {
                    return false;
                };
            }
            if (SpreadSheet.MetricCols != null)
            {
                LineMetric.EnumBoxEnabledValues_Line result_Line_cols = SpreadSheet.MetricCols.IsEnumBoxEnable(col);
                if (result_Line_cols == LineMetric.EnumBoxEnabledValues_Line.True)
                {
                    return true;
                }
                else if (result_Line_cols == LineMetric.EnumBoxEnabledValues_Line.False)
                {
                    return false;
                };
            }
            if (SpreadSheet.MetricRows != null)
            {
                LineMetric.EnumBoxEnabledValues_Line result_Line_rows = SpreadSheet.MetricRows.IsEnumBoxEnable(row);
                if (result_Line_rows == LineMetric.EnumBoxEnabledValues_Line.True)
                {
                    return true;
                }
                else if (result_Line_rows == LineMetric.EnumBoxEnabledValues_Line.False)
                {
                    return false;
                };
            }

            return false;
        }
        public Polygon ResizeEditorButton { get { return resizeEditorButton; } }

        /// <summary>
        /// The cell's text when the edit began. CancelCellEdit restores it, and the finish events
        /// report it as oldValue.
        /// </summary>
        public String CellEdit_initial_value { get; set; }
        /// <summary>
        /// Size of the edited cell's rect. UpdateWidthByEnteredText and UpdateHeightByEnteredText
        /// never size the text box below it.
        /// </summary>
        public Double Linked_Cell_width { get; set; }
        public Double Linked_Cell_height { get; set; }

        /// <summary>
        /// Stays (-1, -1) until the first edit starts. SPoint is built with the column first and
        /// the row second.
        /// </summary>
        protected SPoint _cellEdit_cell = new SPoint(-1, -1);

        public SPoint CellEdit_cell { get {return _cellEdit_cell;} set { _cellEdit_cell = value; } }

        /// <summary>
        /// A rect of zero width opens nothing. The editor is chosen in this order: checkbox (no
        /// editor), combo box, enum box, plug-in editor, text box. Each editor is placed over the
        /// cell and given keyboard focus, and every path except checkbox sets IsEditProgress.
        /// </summary>
        private void StartCellEdit(Object sender, CellEditEventArgs e)
        {
            if (e.rect.Width == 0) return;

            CellEdit_initial_value = e.oldValue;
            CellEdit_cell = e.Point;
            Linked_Cell_width = e.rect.Width;
            Linked_Cell_height = e.rect.Height;

            if (IsCheckBoxEnabledForCell(CellEdit_cell.row, CellEdit_cell.column))
            {
            }
            else
            {
                if (IsComboBoxEnabledForCell(CellEdit_cell.row, CellEdit_cell.column)){

                // Turning undo off while the old text is loaded clears the undo history. Once undo
                // is back on, the new value is written as an undoable change, so Ctrl+Z returns to
                // the cell's original text.
                if (CellEditComboBox.IsEditable == true){
                    CellEditComboBox.editableTextBox.IsUndoEnabled = false;
                    CellEditComboBox.editableTextBox.Text = e.oldValue;
                    CellEditComboBox.editableTextBox.IsUndoEnabled = true;
                    // An empty new value keeps the old text. The enum box path below checks only
                    // for null, so there an empty new value replaces the old text.
                    if (!String.IsNullOrEmpty(e.newValue)) CellEditComboBox.editableTextBox.Text = e.newValue;
                    CellEditComboBox.editableTextBox.CaretIndex = CellEditComboBox.editableTextBox.Text.Length;

                    CellEditComboBox.Visibility = Visibility.Visible;
                    Keyboard.Focus(CellEditComboBox.editableTextBox);
                }else{

                    CellEditComboBox.Text = e.oldValue;
                    if (!String.IsNullOrEmpty(e.newValue)) CellEditComboBox.Text = e.newValue;
                    CellEditComboBox.Visibility = Visibility.Visible;
                    Keyboard.Focus(CellEditComboBox);

                }

                    // With auto width the box takes the rect width plus 1; otherwise it takes the
                    // focus rect width plus 1, never below 0. Together with the margin of X − 1
                    // and Y − 1, the editor overlaps the cell border by one pixel on each side.
                    CellEditComboBox.Width = CellEditComboBox.IsAutoWidthByContentEnabled ?
                      e.rect.Width + 1 : Math.Max(spreadSheetCanvas.GetFocusPointRect().Size.Width + 1, 0);
                    CellEditComboBox.Height = e.rect.Height + 1;

                    CellEditComboBox.Margin = new Thickness(e.rect.X - 1, e.rect.Y - 1, 0, 0);

                    // Taking the cell out of the matrix stops the canvas from drawing its text
                    // under the open editor. FinishCellEdit adds it back, or leaves it out when
                    // the edited text is empty.
                    spreadSheetCanvas.RemoveFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
                    spreadSheetCanvas.InvalidateVisual();

                }
                else if (IsEnumBoxEnabledForCell(CellEdit_cell.row, CellEdit_cell.column))
                {

                    // Same width rule as the combo box. Here the height is set on the inner text
                    // box from the focus rect rather than on the box itself.
                    CellEnumBox.Width = CellEnumBox.IsAutoWidthByContentEnabled ? e.rect.Width + 1 : Math.Max(spreadSheetCanvas.GetFocusPointRect().Size.Width + 1, 0);
                    CellEnumBox.Margin = new Thickness(e.rect.X - 1, e.rect.Y - 1, 0, 0);

                    CellEnumBox.editableTextBox.Height = Math.Max(spreadSheetCanvas.GetFocusPointRect().Size.Height + 1, 0);

                    CellEnumBox.editableTextBox.Text = e.oldValue;
                    CellEnumBox.editableTextBox.IsUndoEnabled = true;
                    if (e.newValue != null) CellEnumBox.editableTextBox.Text = e.newValue;
                    CellEnumBox.editableTextBox.CaretIndex = CellEnumBox.editableTextBox.Text.Length;

                    spreadSheetCanvas.RemoveFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
                    spreadSheetCanvas.InvalidateVisual();

                    CellEnumBox.Visibility = Visibility.Visible;
                    Keyboard.Focus(CellEnumBox.editableTextBox);

                }
                else
                {
                    // Plugin_editor start..
                    UIElement customCellEditor = getCellEditor(CellEdit_cell.row, CellEdit_cell.column);
                    // The plug-in fills its editor from the event args. The box sits at the rect's
                    // truncated position with no one-pixel overlap, and its starting size is kept
                    // as the lower bound for a resize drag.
                    if (customCellEditor != null && CellEditorPlugin != null)
                    {
                        CellEditorPlugin.UpdateEditor(customCellEditor, e);

                        CustomEditorBox.Width = e.rect.Width;
                        CustomEditorBox.Height = e.rect.Height;
                        CustomEditorBox.Margin = new Thickness((Int32)e.rect.X, (Int32)e.rect.Y, 0, 0);

                        CustomEditorBoxContent.Child = customCellEditor;
                        CustomEditorBox.Visibility = Visibility.Visible;
                        _initCellSize = new Size(CustomEditorBox.Width, CustomEditorBox.Height);
                        Keyboard.Focus(customCellEditor);
                    }
                    else
                    {
                        // A cell-, column- or row-specific decoration scheme replaces the text
                        // box's scheme for this edit. The previous scheme comes back on the next
                        // focus point change.
                        DecorationScheme cellDecorationScheme = getCustomCellDecorationScheme(e.Point.row,e.Point.column);
                        if (cellDecorationScheme != null)
                        {
                            DecorationScheme prevDs = CellEditBox.DecorationScheme;
                            CellEditBox.DecorationScheme = cellDecorationScheme;
                            FocusPointChangeHandler focusPointChangeHandler = null;
                            // The variable is declared first so the lambda can refer to itself. It
                            // unsubscribes on its first call, so it restores the scheme only once.
                            SpreadSheet.OnFocusPointChange += focusPointChangeHandler = (vc_s, vc_e) =>
                            {
                                SpreadSheet.OnFocusPointChange -= focusPointChangeHandler;
                                this.CellEditBox.DecorationScheme = prevDs;
                            };
                        }

                        // Same undo handling as the editable combo box: the old text becomes the
                        // undo baseline and the new value is undoable.
                        CellEditBox.IsUndoEnabled = false;
                        CellEditBox.Width = CellEditBox.IsAutoWidthByContentEnabled ?
                          e.rect.Width + 1 : Math.Max(spreadSheetCanvas.GetFocusPointRect().Size.Width +1 , 0);
                        CellEditBox.Height = e.rect.Height;

                        CellEditBox.Margin = new Thickness(e.rect.X - 1, e.rect.Y - 1, 0, 0);

                        CellEditBox.Text = e.oldValue;
                        CellEditBox.IsUndoEnabled = true;
                        if (!String.IsNullOrEmpty(e.newValue))
                        {
                            CellEditBox.Text = e.newValue;
                        }
                        CellEditBox.CaretIndex = CellEditBox.Text.Length;
                        CellEditBox.Visibility = Visibility.Visible;

                        // Sizes the box from the loaded text so multi-line or long content is
                        // fully visible when the edit opens.
                        UpdateHeightByEnteredText(CellEditBox, CellEditBox.Text);
                        UpdateWidthByEnteredText(CellEditBox, CellEditBox.Text);

                        // Unlike the combo and enum paths, this path blanks the cell's text rather
                        // than removing it from the matrix, so the cell entry stays in place while
                        // the text box covers it.
                        spreadSheetCanvas.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row).Text = "";
                        spreadSheetCanvas.InvalidateVisual();
                        Keyboard.Focus(CellEditBox);

                        #region INTELISENSE START
                        // Tri-state rule: a cell set to true turns IntelliSense on and a cell set
                        // to false turns it off. A cell left null defers to the row or the column,
                        // either of which can turn it on. For example, a null cell, a row set to
                        // false and a column set to true give IntelliSense.
                        Boolean? allow_in_row = SpreadSheet.MetricCells.GetIntellisenseEnabled(CellEdit_cell.row, CellEdit_cell.column);

                        if (allow_in_row == true ||
                             (SpreadSheet.MetricRows.GetIntellisenseEnabled(CellEdit_cell.row) && allow_in_row != false) ||
                              (SpreadSheet.MetricCols.GetIntellisenseEnabled(CellEdit_cell.column) && allow_in_row != false))
                        {
                            CellEditBox.IsIntellisenseEnable = true;
                            CellEditBox.ShowIntellisense(false, true);

                        }
                        else
                        {
                            CellEditBox.IsIntellisenseEnable = false;
                        }
                        #endregion

                    }
                }
                // Set for every non-checkbox path, including the plug-in editor, so the scroll,
                // wheel and focus paths will commit it.
                IsEditProgress = true;
            }
        }

        /// <summary>
        /// Restores the initial text into the matching editor only; it neither hides the editor nor
        /// writes the cell. The Escape handlers then call FinishCellEdit(true), which writes the
        /// restored text back. The checkbox test reads CellEdit_cell, while the editor choice uses
        /// the row and column passed in.
        /// </summary>
        public void CancelCellEdit(Int32 row, Int32 col)
        {
            if (IsCheckBoxEnabledForCell(CellEdit_cell.row, CellEdit_cell.column))
            {
            }
            else
            {
                if (IsComboBoxEnabledForCell(row, col))
                {
                    if (CellEditComboBox.IsEditable == true) CellEditComboBox.editableTextBox.Text = CellEdit_initial_value;
                    else CellEditComboBox.Text = CellEdit_initial_value;
                }
                else if (IsEnumBoxEnabledForCell(row, col))
                {
                    CellEnumBox.editableTextBox.Text = CellEdit_initial_value;
                }
                else
                {
                    CellEditBox.Text = CellEdit_initial_value;
                }


                // FinishCellEdit does not read this flag, so the FinishCellEdit(true) that follows
                // still commits and hides the editor.
                IsEditProgress = false;
            }    
        }

        /// <summary>
        /// fireCancelEvent only sets the result field to Cancelled or Confirmed; the commit steps
        /// are the same either way. For each built-in editor, BeforeCellEditFinish is raised, empty
        /// text removes the cell and other text is stored, and the editor is hidden. uistring is
        /// filled only on the enum and text-box paths, so OnCellEditFinish reports an empty
        /// newValue for combo, plug-in and checkbox cells.
        /// </summary>
        public void FinishCellEdit(Boolean fireCancelEvent = false)
        {
            string uistring = "";
            if (IsCheckBoxEnabledForCell(CellEdit_cell.row, CellEdit_cell.column))
            {
            }
            else
            {
                if (IsComboBoxEnabledForCell(CellEdit_cell.row, CellEdit_cell.column))
                {
                    if (CellEditComboBox.IsEditable == true) {
                        // lookupEditable
                        if (CellEditComboBox.editableTextBox == null) return;

                        // The event's newValue comes from the combo box Text, while the cell
                        // receives the inner editable text box's text.
                        if (spreadSheetCanvas.BeforeCellEditFinish != null)
                            spreadSheetCanvas.BeforeCellEditFinish(this, new CellEditEventArgs()
                            {
                                Point = new SPoint(CellEdit_cell.column, CellEdit_cell.row),
                                oldValue = CellEdit_initial_value,
                                newValue = CellEditComboBox.Text,
                                result = fireCancelEvent ? CellEditResult.Cancelled : CellEditResult.Confirmed
                            });

                        // Empty text leaves the cell out of the matrix. Otherwise the cell is
                        // fetched, given the new text and added back, since StartCellEdit removed
                        // it.
                        if (String.IsNullOrEmpty(CellEditComboBox.Text)) spreadSheetCanvas.RemoveFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
                        else
                        {
                            CellInfo cell = spreadSheetCanvas.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
                            cell.Text = CellEditComboBox.editableTextBox.Text;
                            spreadSheetCanvas.AddToMatrix(CellEdit_cell.column, CellEdit_cell.row, cell);
                        }

                        CellEditComboBox.Visibility = Visibility.Hidden;


                    } else {
                        // Lookup

                        
                        if (spreadSheetCanvas.BeforeCellEditFinish != null)
                            spreadSheetCanvas.BeforeCellEditFinish(this, new CellEditEventArgs()
                            {
                                Point = new SPoint(CellEdit_cell.column, CellEdit_cell.row),
                                oldValue = CellEdit_initial_value,
                                newValue = CellEditComboBox.Text,
                                result = fireCancelEvent ? CellEditResult.Cancelled : CellEditResult.Confirmed
                            });

                        // The non-editable combo box follows the same rule, but reads and stores
                        // its own Text.
                        if (String.IsNullOrEmpty(CellEditComboBox.Text)) spreadSheetCanvas.RemoveFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
                        else
                        {
                            CellInfo cell = spreadSheetCanvas.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
                            cell.Text = CellEditComboBox.Text;
                            spreadSheetCanvas.AddToMatrix(CellEdit_cell.column, CellEdit_cell.row, cell);
                        }

                        CellEditComboBox.Visibility = Visibility.Hidden;
                    }
                }
                else if(IsEnumBoxEnabledForCell(CellEdit_cell.row, CellEdit_cell.column))
                {
                    if (spreadSheetCanvas.BeforeCellEditFinish != null)
                        spreadSheetCanvas.BeforeCellEditFinish(this, new CellEditEventArgs()
                        {
                            Point = new SPoint(CellEdit_cell.column, CellEdit_cell.row),
                            oldValue = CellEdit_initial_value,
                            newValue = CellEnumBox.editableTextBox.Text,
                            result = fireCancelEvent ? CellEditResult.Cancelled : CellEditResult.Confirmed
                        });

                    // Same empty-versus-store rule for the enum box. The stored text also becomes
                    // the newValue of OnCellEditFinish.
                    if (String.IsNullOrEmpty(CellEnumBox.editableTextBox.Text)) spreadSheetCanvas.RemoveFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
                    else
                    {
                        CellInfo cell_e = spreadSheetCanvas.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
                        uistring = CellEnumBox.editableTextBox.Text;
                        cell_e.Text = uistring;
                        spreadSheetCanvas.AddToMatrix(CellEdit_cell.column, CellEdit_cell.row, cell_e);
                    }

                    CellEnumBox.Visibility = Visibility.Hidden;
                }
                else if (CustomEditorBox.Visibility == Visibility.Visible)
                {
                    // Plug-in editor: the cell keeps its value; the editor is closed and reset.
                    CustomEditorBox.Visibility = Visibility.Hidden;
                    // The plug-in resets its editor element so that it is ready for the next cell.
                    if (CellEditorPlugin != null && CustomEditorBoxContent.Child != null) CellEditorPlugin.resetEditor(CustomEditorBoxContent.Child);
                }
                else
                {
                    if (spreadSheetCanvas.BeforeCellEditFinish != null)
                        spreadSheetCanvas.BeforeCellEditFinish(this, new CellEditEventArgs()
                        {
                            Point = new SPoint(CellEdit_cell.column, CellEdit_cell.row), 
                            oldValue = CellEdit_initial_value, 
                            newValue = CellEditBox.Text,
                            result = fireCancelEvent? CellEditResult.Cancelled : CellEditResult.Confirmed
                        });

                    if (String.IsNullOrEmpty(CellEditBox.Text)) {
                        
                        // When the text is empty, a cell whose settings have Lookup_show keeps its
                        // matrix entry with blank text; any other cell is removed.
                        if (spreadSheetCanvas.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row).Settings.Lookup_show)
                            spreadSheetCanvas.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row).Text = "";
                        else
                            spreadSheetCanvas.RemoveFromMatrix(CellEdit_cell.column, CellEdit_cell.row);

                    } else
                    {
                        CellInfo cell = spreadSheetCanvas.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row);

                        // The committed text is also kept for OnCellEditFinish's newValue.
                        uistring = CellEditBox.Text;

                        cell.Text = uistring;
                        spreadSheetCanvas.AddToMatrix(CellEdit_cell.column, CellEdit_cell.row, cell);
                    }
                    CellEditBox.Visibility = Visibility.Hidden;
                }

                IsEditProgress = false;

                // Redraws the canvas so the committed text, or the cell's absence, shows at once.
                spreadSheetCanvas.InvalidateVisual();
            }
            // Raised on every call that gets this far, including checkbox cells and the plug-in
            // path, with the final result and the text recorded above.
            if (spreadSheetCanvas.OnCellEditFinish != null)
                spreadSheetCanvas.OnCellEditFinish(this, 
                    new CellEditEventArgs()
                    {
                        Point = new SPoint(CellEdit_cell.column, CellEdit_cell.row),
                        oldValue = CellEdit_initial_value,
                        newValue = uistring,
                        result = fireCancelEvent ? CellEditResult.Cancelled : CellEditResult.Confirmed
                    });
        }

        /// <summary>
        /// Only returns focus to the canvas. The plug-in editor stays visible and IsEditProgress is
        /// left as it is.
        /// </summary>
        public void CancelCustomCellEdit() {
            Keyboard.Focus(spreadSheetCanvas);
        }

        /// <summary>
        /// Entry point for a plug-in editor to commit its text. The result is always Confirmed.
        /// Empty text removes the cell, other text is stored, and the editor is hidden and reset.
        /// OnCellEditFinish carries only the cell point.
        /// </summary>
        public void FinishCustomCellEdit(String text)
        {
            if (spreadSheetCanvas.BeforeCellEditFinish != null)
                spreadSheetCanvas.BeforeCellEditFinish(this, new CellEditEventArgs()
                {
                    Point = new SPoint(CellEdit_cell.column, CellEdit_cell.row),
                    oldValue = CellEdit_initial_value,
                    newValue = text,
                    result = CellEditResult.Confirmed
                });

            if (String.IsNullOrEmpty(text))
            {
                spreadSheetCanvas.RemoveFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
            }
            else
            {
                CellInfo cell = spreadSheetCanvas.GetCellFromMatrix(CellEdit_cell.column, CellEdit_cell.row);
                cell.Text = text;
                spreadSheetCanvas.AddToMatrix(CellEdit_cell.column, CellEdit_cell.row, cell);
            }

            CustomEditorBox.Visibility = Visibility.Hidden;
            if (CellEditorPlugin != null && CustomEditorBoxContent.Child != null) CellEditorPlugin.resetEditor(CustomEditorBoxContent.Child); 

            IsEditProgress = false;

            spreadSheetCanvas.InvalidateVisual();
            if (spreadSheetCanvas.OnCellEditFinish != null) spreadSheetCanvas.OnCellEditFinish(this, new CellEditEventArgs() { Point = new SPoint(CellEdit_cell.column, CellEdit_cell.row) });
        }



        /// <summary>
        /// Skipped for editors with auto width turned off. The text is measured in the default
        /// CellDisplaySettings font, not the cell's own. The width becomes the text width plus 8
        /// when that exceeds the cell width, and otherwise the cell width plus 1. For example, with
        /// a 60-pixel cell, text 70 wide gives 78 and text 40 wide gives 61. The sender must be a
        /// TextBox.
        /// </summary>
        private void UpdateWidthByEnteredText(Object sender, String sizeBasedTxt)
        {
            if ((sender is ICellEditor) && !((ICellEditor)sender).IsAutoWidthByContentEnabled) return;
            if (sizeBasedTxt == null) sizeBasedTxt = "";
            // FormattedText.Width leaves out trailing whitespace, so a trailing space is measured
            // as a hyphen. For example, "ab " is measured as "ab-" and the box does not shrink
            // while the user types a space.
            if (sizeBasedTxt.Length > 0 && sizeBasedTxt.LastIndexOf(" ") == sizeBasedTxt.Length - 1) sizeBasedTxt = sizeBasedTxt.Substring(0, sizeBasedTxt.Length - 1) + "-"; //to prevent shrinkage
            CellDisplaySettings displaySettings = new CellDisplaySettings();
            FormattedText ft = new FormattedText(sizeBasedTxt, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(displaySettings.FontFamily, displaySettings.FontStyle, displaySettings.FontWeight, displaySettings.FontStretch), displaySettings.FontSize, Brushes.Black);
            if (ft.Width + 8 > Linked_Cell_width)
            {
                (sender as TextBox).Width = ft.Width + 8;
            }
            else
            {
                (sender as TextBox).Width = Linked_Cell_width + 1;
            }
        }
        /// <summary>
        /// The measured text height is compared with the cell height minus the box's top and bottom
        /// border. For example, with a 20-pixel cell and borders of 1 each, the limit is 18: two
        /// lines measuring 32 give 40, and one line measuring 16 gives 21.
        /// </summary>
        private void UpdateHeightByEnteredText(Object sender, String sizeBasedTxt)
        {
            if (sizeBasedTxt == null) sizeBasedTxt = "";
            // A trailing line break gets a space appended, which the next step turns into a
            // hyphen. For example, "a" followed by a newline is measured as two lines, so the new
            // empty line is counted.
            if (sizeBasedTxt.Length > 0
                && sizeBasedTxt.LastIndexOf(System.Environment.NewLine) == sizeBasedTxt.Length - System.Environment.NewLine.Length
                ) sizeBasedTxt += " ";
            if (sizeBasedTxt.Length > 0 && sizeBasedTxt.LastIndexOf(" ") == sizeBasedTxt.Length - 1) sizeBasedTxt = sizeBasedTxt.Substring(0, sizeBasedTxt.Length - 1) + "-"; //to prevent shrinkage
            CellDisplaySettings displaySettings = new CellDisplaySettings();
            FormattedText ft = new FormattedText(sizeBasedTxt, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(displaySettings.FontFamily, displaySettings.FontStyle, displaySettings.FontWeight, displaySettings.FontStretch), displaySettings.FontSize, Brushes.Black);
            if (ft.Height > Linked_Cell_height - ((sender as TextBox).BorderThickness.Top + (sender as TextBox).BorderThickness.Bottom))
            {
                (sender as TextBox).Height = ft.Height + 8;
            }
            else
            {
                (sender as TextBox).Height = Linked_Cell_height + 1;
            }
        }

        /// <summary>
        /// Gaining focus marks the edit as in progress directly on the field, so the next focus
        /// loss commits it.
        /// </summary>
        private void CellEditBox_GotKeyboardFocus(Object sender, KeyboardFocusChangedEventArgs e)
        {
            _isEditProgress = true;
        }
	
        
        private void CellEditBox_LostKeyboardFocus(Object sender, KeyboardFocusChangedEventArgs e)
        {
        }
        /// <summary>
        /// Picking an item from the IntelliSense tooltip keeps the edit marked as in progress.
        /// </summary>
        private void CellEditBox_ItemWasSelectedInToolTip(Object sender, CodeBox.RoutedEventArgsForSelItemInToolTip e)
        {
            _isEditProgress = true;
        }
        /// <summary>
        /// Any focus loss from the text box commits the edit, provided it is still marked in
        /// progress.
        /// </summary>
        private void CellEditBox_PreviewLostKeyboardFocus(Object sender, KeyboardFocusChangedEventArgs e)
        {
            ApplyChanges();
        }
        /// <summary>
        /// Re-fits the box on every keystroke so it grows with the text but never shrinks below the
        /// cell.
        /// </summary>
        private void CellEditBox_TextChanged(Object sender, TextChangedEventArgs e)
        {
            UpdateWidthByEnteredText(sender, (sender as TextBox).Text);
            UpdateHeightByEnteredText(sender, (sender as TextBox).Text);
        }
        /// <summary>
        /// Tab or Return moves focus to the canvas, which commits the edit through the focus-loss
        /// handler. The same key is then raised as a PreviewKeyDown on the canvas so the canvas's
        /// key handling receives it. Ctrl+Return instead inserts a line break at the caret and
        /// keeps editing. Escape cancels.
        /// </summary>
        private void CellEditBox_PreviewKeyDown(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab ||  e.Key == Key.Return)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.Return)
                {   
                    //Insert CrLf
                    int caretIndex = (sender as TextBox).CaretIndex;
                    String currText = (sender as TextBox).Text;
                    String toCaretText = currText.Substring(0, caretIndex);
                    String fromCaretText = currText.Substring(caretIndex);
                    (sender as TextBox).Text = toCaretText + System.Environment.NewLine + fromCaretText;
                    (sender as TextBox).CaretIndex = caretIndex + System.Environment.NewLine.Length;
                    // Appending a space makes the height measurement count the line just added.
                    UpdateHeightByEnteredText(sender, (sender as TextBox).Text + " "); //fix going below the row

                }
                else
                {
                    e.Handled = true;
                    Keyboard.Focus(spreadSheetCanvas);
                    spreadSheetCanvas.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(spreadSheetCanvas), 0, e.Key) { RoutedEvent = Keyboard.PreviewKeyDownEvent });
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape restores the initial text, commits it with a Cancelled result, and
                // returns focus to the canvas.
                e.Handled = true;

                CancelCellEdit(spreadSheetCanvas.FocusPoint.row, spreadSheetCanvas.FocusPoint.column);
                FinishCellEdit(true);
                Keyboard.Focus(spreadSheetCanvas);
            }
        }

        /// <summary>
        /// When focus is about to leave the combo box, the edit is committed.
        /// </summary>
        private void CellEditComboBox_PreviewLostKeyboardFocus(Object sender, KeyboardFocusChangedEventArgs e)
        {
            ApplyChanges();
        }
        /// <summary>
        /// Same Tab, Return and Escape handling as the text box, without the Ctrl+Return line
        /// break. The enum box uses this handler too.
        /// </summary>
        private void CellEditComboBox_PreviewKeyDown(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                e.Handled = true;
                Keyboard.Focus(spreadSheetCanvas);
                spreadSheetCanvas.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(spreadSheetCanvas), 0, e.Key) { RoutedEvent = Keyboard.PreviewKeyDownEvent });
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;

                CancelCellEdit(spreadSheetCanvas.FocusPoint.row, spreadSheetCanvas.FocusPoint.column);
                FinishCellEdit(true);
                Keyboard.Focus(spreadSheetCanvas);
            }
        }

        private void CellEnumBox_LostKeyboardFocus (Object sender, KeyboardFocusChangedEventArgs e)
        {
            ApplyChanges();
        }

        /// <summary>
        /// The flag check stops a second commit: FinishCellEdit clears the flag, so later
        /// focus-loss events after a commit do nothing.
        /// </summary>
        public void ApplyChanges()
        {
            if(IsEditProgress) FinishCellEdit();
        }

        /// <summary>
        /// Runs after every left-button release over the main grid. It resets the enum box to the
        /// focused cell's width plus 1, whatever its auto-width setting.
        /// </summary>
        private void CellEnumBox_Resize(Object sender, EventArgs e)
        {
            CellEnumBox.Width = Math.Max(spreadSheetCanvas.GetFocusPointRect().Size.Width + 1 , 0);
        }

        #endregion

        #endregion
    }
}
