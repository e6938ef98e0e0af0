/*
 * Multi-value editor that pairs a text box holding a comma-separated, optionally single-quoted
 * list with a toggle button. The button opens a popup DataGrid of checkbox/value rows. gridPairs
 * is the state shared by both views. Opening the popup reorders the rows from the current text,
 * with enabled values first. Ticking a checkbox, dragging a row or closing the popup rewrites the
 * text from the enabled rows in row order. While the popup is open it follows moves of its owner
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Windows.Input;

namespace XSpreadSheet.Controls {
    public class CellEnumBox : UserControl, ICellEditor {
        /// <summary>
        /// Only stored here; this class never reads it.
        /// </summary>
        public bool IsAutoWidthByContentEnabled {
            get {
                return _IsAutoWidthEnabled;
            }
            set {
                _IsAutoWidthEnabled = value;
            }
        }

        /// <summary>
        /// When true, UpdateRaw wraps the joined list in single quotes. ParseEnumValues strips
        /// outer quotes either way.
        /// </summary>
        public bool UseQuotes = true;

        private bool _IsAutoWidthEnabled = false;

        public TextBox editableTextBox;
        
        private Popup popup;
        private DataGrid enumDataGrid;
        private ToggleButton btn;
        private ScrollViewer viewer;
        
        /// <summary>
        /// Default view over gridPairs, used as the DataGrid's ItemsSource.
        /// </summary>
        ICollectionView GridPairs;

        ObservableCollection<GridPair> gridPairs = new ObservableCollection<GridPair>();

        /// <summary>
        /// Matches the GetPosition methods of mouse and drag event args, so one row hit-test serves
        /// both mouse-down and drop.
        /// </summary>
        public delegate Point GetPosition(IInputElement element);

        /// <summary>
        /// Row item that raises PropertyChanged so the two-way checkbox binding and the value
        /// column refresh when code changes a row.
        /// </summary>
        public class GridPair : INotifyPropertyChanged {
            private bool _isEnabled;
            private string _value;

            public bool IsEnabled {
                get {
                    return _isEnabled;
                }
                set {
                    _isEnabled = value;
                    NotifyPropertyChanged("IsEnabled");     
                }
            }

            public string Value {
                get {
                    return _value;
                }
                set {
                    _value = value;
                    NotifyPropertyChanged("Value");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            private void NotifyPropertyChanged(string propertyName) {               
                if (PropertyChanged != null) {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        public CellEnumBox() {
            Init();
            // Init must run first, since this reads editableTextBox.
            SetEnum(editableTextBox.Text);
        }

        /// <summary>
        /// Builds the tree: a text box and toggle button side by side, plus a popup placed below
        /// this control. The popup holds a drop shadow, a border, a scroll viewer and the grid.
        /// Named styles come from the editor resource dictionary.
        /// </summary>
        private void Init() {
            ResourceDictionary newRes = new ResourceDictionary {
                Source = new Uri("/XSpreadSheet;component/Styles/CellEditorsStyles.xaml",
                  UriKind.RelativeOrAbsolute)
            };

            editableTextBox = new TextBox() {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                FontFamily = new FontFamily("Courier New,Lucida Sans,Lucida Grande,Arial,Helvetica,sans-serif"),
                BorderThickness = new Thickness(2,2,1,2),
                BorderBrush = Brushes.Black,
                SnapsToDevicePixels = true
            };

            // A style is applied only when its key exists in the dictionary, so a missing key
            // leaves the default look.
            if (newRes.Contains("TextBoxStyle")) editableTextBox.Style = (Style)newRes["TextBoxStyle"];

            MakeGrid();

            viewer = new ScrollViewer() {
                Content = enumDataGrid,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Focusable=false
            };
            // Scrolls by the raw wheel delta in pixels: Delta 120 lowers the offset by 120.
            // Handling the event stops it reaching outer scrollers.
            viewer.PreviewMouseWheel += (sender, e) => {
                (sender as ScrollViewer).ScrollToVerticalOffset((sender as ScrollViewer).VerticalOffset - e.Delta);
                e.Handled = true;
            };
            // Forces the template to load so PART_VerticalScrollBar can be found by the
            // SizeChanged handler.
            viewer.ApplyTemplate();

            Border popupBorder = new Border() {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1),
                Child = viewer,
                SnapsToDevicePixels=true,
                Focusable=false
            };

            popup = new Popup() {
                AllowsTransparency = true,
                Placement = PlacementMode.Bottom,
                PlacementTarget = this,
                PopupAnimation = SystemParameters.ComboBoxPopupAnimation,
                IsOpen = false,
                Child = new Microsoft.Windows.Themes.SystemDropShadowChrome() {
                    Child = popupBorder,
                    Margin = new Thickness(0,0,3,3)
                }
            };

            // This solves the problem when the popup looses its position when the owner window is moved.
            EventHandler LocationChangedHandler = null;
            // Each of these handlers detaches itself when it runs. The window subscription is made
            // on the first open and removed on the first close.
            EventHandler openedHandler = null;
            Window w = null;
            openedHandler = (a, e) => {
                popup.Opened -= openedHandler;
                w = Window.GetWindow(popup.PlacementTarget);
                if (w != null) {
                    // A simple change of the offset leads to a repositioning.
                    LocationChangedHandler = (lcs, lce) => {
                        // Shifting by one and back leaves the offset unchanged but makes the popup
                        // recompute its position.
                        popup.HorizontalOffset += 1;
                        popup.HorizontalOffset -= 1;
                    };
                    w.LocationChanged += LocationChangedHandler;
                }
            };
            popup.Opened += openedHandler;
            // Removing the handler if it is closed.
            EventHandler closedHandler = null;
            closedHandler = (a, e) => {
                popup.Closed -= closedHandler;
                // The window is subscribed only if it was found on open, so both are checked
                // before unsubscribing.
                if (w != null && LocationChangedHandler != null) {
                    w.LocationChanged -= LocationChangedHandler;
                    w = null;
                }
            };
            popup.Closed += closedHandler;

            btn = new ToggleButton() {
                BorderThickness = new Thickness(0,2,2,2),
                Padding=new Thickness(0,0,2,0),
                BorderBrush=Brushes.Black,
                IsChecked=false
            };
            if (newRes.Contains("ExpandCollapseToggleButtonStyle")) btn.Style = (Style)newRes["ExpandCollapseToggleButtonStyle"];
            // Rows are reordered from the current text first. UpdateRaw then rewrites the text
            // from those rows before the popup shows.
            btn.Checked += (sender,e) => {
                UpdateGridPairsState();
                UpdateRaw();
                popup.IsOpen = true;
            };
            // Closing rebuilds the text from the row states once more before hiding the popup.
            btn.Unchecked += (sender, e)=> {
                UpdateRaw();
                popup.IsOpen = false;
            };

            // Two columns: the text box fills the star column and the button takes its natural
            // width. A Popup occupies no layout space in its parent.
            System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid() {
                HorizontalAlignment=HorizontalAlignment.Stretch
            };
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            System.Windows.Controls.Grid.SetRow(editableTextBox, 0);
            System.Windows.Controls.Grid.SetColumn(editableTextBox, 0);
            System.Windows.Controls.Grid.SetRow(btn, 0);
            System.Windows.Controls.Grid.SetColumn(btn, 1);
            
            System.Windows.Controls.Grid.SetColumnSpan(popup, 2);
            grid.Children.Add(editableTextBox);
            grid.Children.Add(btn);
            grid.Children.Add(popup);

            Content = grid;

            // Any visibility change unchecks the button. If it was checked, Unchecked closes the
            // popup and rewrites the text.
            IsVisibleChanged += (sender, e) => {
                    btn.IsChecked=false;
            };
        }

        private void MakeGrid() {
            // Empties gridPairs before binding the grid to it.
            gridPairs.Clear();
            List<List<FrameworkElement>> elements = new List<List<FrameworkElement>>();

            GridPairs = System.Windows.Data.CollectionViewSource.GetDefaultView(gridPairs);

            enumDataGrid = new DataGrid() {
                HeadersVisibility = DataGridHeadersVisibility.None,//don't show headers
                HorizontalAlignment=HorizontalAlignment.Stretch,
                VerticalContentAlignment= VerticalAlignment.Center,
                AutoGenerateColumns = false,
                ItemsSource = this.GridPairs,
                CanUserAddRows = false,//hide last empty row
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                HorizontalGridLinesBrush = System.Windows.Media.Brushes.Gray,
                BorderThickness = new Thickness(0),
                Focusable=false,
                AllowDrop = true
            };

            // Cells can neither take focus nor be tab stops, so keyboard focus stays in the text
            // box while the list is used.
            Style cellStyle = new Style{ TargetType=typeof(DataGridCell) };
            var setter1 = new Setter(DataGridCell.FocusableProperty, false);
            var setter2 = new Setter(DataGridCell.IsTabStopProperty, false);
            cellStyle.Setters.Add(setter1);
            cellStyle.Setters.Add(setter2);
            
            DataGridTextColumn valueCol = new CustomDataGridTextColumn() {
                Header = "Value",
                Binding = new Binding("Value") {
                    Mode = BindingMode.OneWay
                },
                FontSize = 9,
                IsReadOnly = true,
                CellStyle = cellStyle,
                Owner = this
            };

            // A fixed 20-pixel column; the value column's width is computed from it in the
            // SizeChanged handler.
            CustomDataGridCheckBoxColumn isEnabledCol = new CustomDataGridCheckBoxColumn() {
                Header = "Enabled",
                Binding = new Binding("IsEnabled") {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                },
                Width = new DataGridLength(20),
                CellStyle = cellStyle,
                Owner = this
            };

            // Copies the clicked checkbox state onto the selected row and rebuilds the text.
            // Nothing happens when no GridPair is selected.
            isEnabledCol.HandleClick += (object sender, RoutedEventArgs e) => {
                if (enumDataGrid.SelectedItem is GridPair) {
                    GridPair pair = enumDataGrid.SelectedItem as GridPair;
                    pair.IsEnabled = (sender as CheckBox).IsChecked == true;
                    UpdateRaw();
                }
            };

            this.SizeChanged += (sender, e) => {
                try {
                    // Value width is the control width minus the checkbox column, minus the
                    // scrollbar when shown, minus 2. For example, 200 − 20 − 17 − 2 = 161. Any
                    // exception from the template lookup or width assignment is discarded, keeping
                    // the old width.
                    valueCol.Width = e.NewSize.Width - isEnabledCol.ActualWidth
                        - ((viewer.ComputedVerticalScrollBarVisibility != Visibility.Visible) ? 0
                        : (viewer.Template.FindName("PART_VerticalScrollBar", viewer) as ScrollBar).ActualWidth)
                        - 2;
                }
                catch { }
            };

            // Checkbox column first, value column second.
            enumDataGrid.Columns.Add(isEnabledCol);
            enumDataGrid.Columns.Add(valueCol);
            
            enumDataGrid.PreviewMouseLeftButtonDown += dataGrid_PreviewMouseLeftButtonDown;
            enumDataGrid.Drop += dataGrid_Drop;
        }

        /// <summary>
        /// Trims whitespace, then every leading and trailing single quote, splits on commas and
        /// drops blank items. " 'A, B,,C' " becomes "A, B,,C", then ["A","B","C"]. values must not
        /// be null.
        /// </summary>
        private static List<String> ParseEnumValues(string values) {
            List<String> result = new List<string>();
            values = values.Trim().Trim(new char[]{'\''});
            
            string []splitted = values.Split(',');
            foreach (string value in splitted) {
                if (!String.IsNullOrWhiteSpace(value)) result.Add(value.Trim());
            }
            return result;
        }

        /// <summary>
        /// Joins enabled, non-empty values in row order, each followed by a comma. Enabled A and C
        /// give "A,C,", or "'A,C,'" with quotes. With none enabled the text becomes empty.
        /// </summary>
        private void UpdateRaw() {
            StringBuilder result = new StringBuilder("");
            foreach (GridPair pair in gridPairs) {
                if (pair.IsEnabled && pair.Value != null && !String.IsNullOrEmpty(pair.Value)) {
                    result.AppendFormat("{0},", pair.Value);
                }
            }
            if (result.ToString() == "")
                editableTextBox.Text = "";
            else
                editableTextBox.Text = UseQuotes ? "'" + result.ToString() + "'" : result.ToString();
        }

        private void UpdateGridPairsState() {
            // Matching ignores surrounding spaces and case. A row found in the text is replaced by
            // a new enabled pair using the text's spelling, placed in text order. Unmatched rows
            // follow, disabled. With rows A,B,C and text "'c,A'", the result is c(on), A(on),
            // B(off). Text values matching no row are dropped.
            List<String> enumValues = ParseEnumValues(editableTextBox.Text);
            
            for (int i = 0; i < gridPairs.Count(); i++) gridPairs[i].IsEnabled = false;

            ObservableCollection<GridPair> newPairsArray = new ObservableCollection<GridPair>();

            for (int i = 0; i < enumValues.Count(); i++) { //move selected values
                for (int j = 0; j < gridPairs.Count(); j++) {
                    if (enumValues[i].Trim().ToUpper() == gridPairs[j].Value.Trim().ToUpper()) { 
                        GridPair newPair = new GridPair() { IsEnabled = true, Value = enumValues[i] };
                        newPairsArray.Add(newPair);
                        gridPairs.Remove(gridPairs[j]);
                    }
                }
            }

            for (int j = 0; j < gridPairs.Count(); j++) newPairsArray.Add(gridPairs[j]);//now add all others pairs

            // Refilling in place keeps the same collection, so the bound view and grid stay
            // attached.
            gridPairs.Clear();//clear old observable collection and add there new ordered (with selected elements at first position) array
            foreach (GridPair pair in newPairsArray) gridPairs.Add(pair);
            
        }

        /// <summary>
        /// Loads the given values as rows, then enables only those present in the current text.
        /// SetEnum("X,Y,Z") with text "'Y'" gives Y on, X off, Z off.
        /// </summary>
        public void SetEnum(string values) {
            gridPairs.Clear();
            List<String> valuesList = ParseEnumValues(values);
            foreach (string value in valuesList)
                gridPairs.Add(new GridPair() { IsEnabled = true, Value = value });
            UpdateGridPairsState();
        }

        /// <summary>
        /// Index of the row where the current drag began, or -1. The Drop handler reads it.
        /// </summary>
        private int rowIdx = -1;

        private void dataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Only presses on text, i.e. the value cells, start a drag, so checkbox clicks are
            // left alone.
            if (!(e.OriginalSource is TextBlock)) return;
            rowIdx = GetCurrentRowIndex(new GetPosition(e.GetPosition));
            if (rowIdx < 0) return;
            enumDataGrid.SelectedIndex = rowIdx;
            GridPair droppedElement = enumDataGrid.Items[rowIdx] as GridPair;
            if (droppedElement == null) return;

            DragDropEffects de = DragDropEffects.Move;

            // DoDragDrop blocks until the drop ends, so dataGrid_Drop has already run when it
            // returns. A non-None result reselects the moved item.
            if (DragDrop.DoDragDrop(enumDataGrid, droppedElement, de) != DragDropEffects.None) {
                enumDataGrid.SelectedItem = droppedElement;
            }
        }

        private void dataGrid_Drop(object sender, DragEventArgs e) {
            if (rowIdx < 0)
                return;
            int newIndex = GetCurrentRowIndex(new GetPosition(e.GetPosition));
            // A missing target, the same row or the last row ends the drop without a change.
            if (!(newIndex >= 0 && newIndex != rowIdx) || newIndex == enumDataGrid.Items.Count - 1)
                return;
            // With rows A,B,C,D, dragging row 0 onto row 2 gives B,C,A,D, and the text is rebuilt
            // in that order.
            GridPair pair = gridPairs[rowIdx];
            gridPairs.RemoveAt(rowIdx);
            gridPairs.Insert(newIndex, pair);
            UpdateRaw();
        }

        private bool GetMouseTargetRow(Visual theTarget, GetPosition position) {
            // Compares the pointer, taken relative to the row, with the bounds of everything the
            // row draws.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(theTarget);
            Point mousePos = position((IInputElement)theTarget);
            return bounds.Contains(mousePos);
        }

        private DataGridRow GetRowItem(int index) {
            // Gives null until containers are generated, or when the row at index has no
            // container.
            if (enumDataGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;
            return enumDataGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }

        /// <summary>
        /// Returns the first row under the pointer, or -1 when no generated row contains it.
        /// </summary>
        private int GetCurrentRowIndex(GetPosition pos) {
            int curIndex = -1;
            for (int i = 0; i < enumDataGrid.Items.Count; i++) {
                DataGridRow row = GetRowItem(i);
                if (row != null && GetMouseTargetRow(row, pos)) {
                    curIndex = i;
                    break;
                }
            }
            return curIndex;
        }
    }
}
