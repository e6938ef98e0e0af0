/*
 * Draws a spreadsheet-like grid as a WPF control and turns mouse and keyboard input into focus
 * moves, selections, edit requests, sorting and checkbox toggles. Cell contents live in one
 * CellsMatrix; per-column, per-row and per-cell settings such as sizes, hidden flags, edit locks,
 * checkboxes and backgrounds live in MetricCols, MetricRows and MetricCells. Cell writes made
 * through AddToMatrix and RemoveFromMatrix raise the value-change events and keep _matrixMaxCell
 * current; several row, column and native-code helpers write the matrix directly. Navigation goes
 * through the FocusPoint setter, which skips hidden lines, clamps to limits, scrolls ViewportPoint
 * and updates the Shift selection. OnRender measures the visible window from ViewportPoint, writes
 * ViewportSize (which raises OnViewportChange) and then paints grid, cells, selection, focus frame
 * and headers. Editing is only requested through events that carry the focus rectangle, and JSON
 * or XML text moves whole columns in and out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using XSpreadSheet.Tests;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XSpreadSheet.Styles;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Security;

namespace XSpreadSheet.Grid {
	public partial class SpreadSheetCanvas : Control {

		/* CheckBox in cell*/
		public static readonly DependencyProperty FPSProperty = DependencyProperty.Register("FPS", typeof(String), typeof(SpreadSheetCanvas), new UIPropertyMetadata("fps:"));
		public static readonly String CheckboxInCellCheckedDefaultValue = "Y";
		public static readonly String CheckboxInCellUnCheckedDefaultValue = "";

		/* Events Hadlers */
		public event ViewportChangeHandler OnViewportChange;

		public event FocusPointChangeHandler OnFocusPointChange;

		public event CellValueChangeHandler BeforeCellValueChange;
		public event CellValueChangeHandler OnCellValueChange;
		public event DblClickHandler OnDblClick;
		public event ClickHandler OnClick;
		public event RightMouseDownHandler OnCellRightMouseDown;
		// Before Cell Edition Start.
		// Consumer cans stop processing marking event as Handled.
		public event CellEditHandler BeforeCellEditStart {
			add { AddHandler(BeforeCellEditStartEvent, value); }
			remove { RemoveHandler(BeforeCellEditStartEvent, value); }
		}
		/// <summary>
		/// Raised with RaiseEvent from the double-click and typed-character paths just before
		/// OnCellEditStart; a handler that sets Handled makes those paths return, so no edit starts
		/// and, on double-click, OnDblClick is not raised either. StartCellEdit does not raise it.
		/// </summary>
		static readonly RoutedEvent BeforeCellEditStartEvent = EventManager.RegisterRoutedEvent("BeforeCellEditStart", RoutingStrategy.Bubble, typeof(CellEditHandler), typeof(SpreadSheetCanvas));

		public event CellEditHandler OnCellEditStart;
		/// <summary>
		/// These three are public delegate fields rather than events, so outside code may assign,
		/// replace or invoke them directly; DestroyEventHandlers overwrites them like the events.
		/// </summary>
		public CellEditHandler BeforeCellEditFinish;
		public CellEditHandler OnCellEditFinish;
		public CellEditHandler AfterCellEditFinish;
		public event MouseEventHandler RowRightButtonDownListener = null;
		public event MouseEventHandler RowLeftButtonUpListener = null;
		public event MouseEventHandler ColumnLeftButtonUpListener = null;
		public event RoutedEventHandler SettingsButtonMouseDownListener = null;
		public event CellKeyEventHandler CellKeyDownEventListener = null;
		public event CellKeyEventHandler CellKeyUpEventListener = null;
		public event SortHandler BeforeSort = null;
		public event SortHandler AfterSort = null;
		/// <summary>
		/// Chooses the text format CopyColumnToBuffer writes; the paste path does not read it and
		/// instead detects the format from the first character of the clipboard text.
		/// </summary>
		public enum ClipboardFormats : int { XML = 0, JSON = 1 };
		public ClipboardFormats ClipboardFormat = ClipboardFormats.XML;
		public event CellEditHandler OnRowRemoved = null;
		public event CellEditHandler OnRowInserted = null;
		public event CellValueChangeHandler OnCellValueDelete;
		/// <summary>
		/// Header context menus are built lazily on the first right-click and reused afterwards;
		/// the clicked index travels in the menu's Tag.
		/// </summary>
		ContextMenu _column_header_ctx_menu;
		ContextMenu _row_header_ctx_menu;

		/// <summary>
		/// Each handler is replaced by an empty lambda instead of null, so the null checks
		/// elsewhere still pass and raising any event becomes a no-op. The handler OnInitialized
		/// adds to BeforeSort is dropped as well. OnCellValueDelete and the routed
		/// BeforeCellEditStart event are not touched.
		/// </summary>
		public void DestroyEventHandlers(Type handlerType = null) {
			OnViewportChange = new ViewportChangeHandler((a, e) => { });
			OnFocusPointChange = new FocusPointChangeHandler((a, e) => { });
			BeforeCellValueChange = new CellValueChangeHandler((a, e) => { });
			OnCellValueChange = new CellValueChangeHandler((a, e) => { });
			OnDblClick = new DblClickHandler((a, e) => { });
			OnClick = new ClickHandler((a, e) => { });
			OnCellRightMouseDown = new RightMouseDownHandler((a, e) => { });
			OnCellEditStart = new CellEditHandler((a, e) => { });
			BeforeCellEditFinish = new CellEditHandler((a, e) => { });
			OnCellEditFinish = new CellEditHandler((a, e) => { });
			AfterCellEditFinish = new CellEditHandler((a, e) => { });
			RowRightButtonDownListener = new MouseEventHandler((a, e) => { });
			RowLeftButtonUpListener = new MouseEventHandler((a, e) => { });
			ColumnLeftButtonUpListener = new MouseEventHandler((a, e) => { });
			SettingsButtonMouseDownListener = new RoutedEventHandler((a, e) => { });
			CellKeyDownEventListener = new CellKeyEventHandler((a, e) => { });
			CellKeyUpEventListener = new CellKeyEventHandler((a, e) => { });
			BeforeSort = new SortHandler((a, e) => { });
			AfterSort = new SortHandler((a, e) => { });
			OnRowRemoved = new CellEditHandler((a, e) => { });
			OnRowInserted = new CellEditHandler((a, e) => { });

			// Menus already built keep their items but lose the click handler, so their entries do
			// nothing afterwards.
			if (_column_header_ctx_menu != null && HeaderContextMenuHandler != null) _column_header_ctx_menu.RemoveHandler(MenuItem.ClickEvent, HeaderContextMenuHandler);
			if (_row_header_ctx_menu != null && HeaderContextMenuHandler != null) _row_header_ctx_menu.RemoveHandler(MenuItem.ClickEvent, HeaderContextMenuHandler);
			HeaderContextMenuHandler = null;
		}

		/* Attributes */
		public SpreadSheetOrientation RowNumbersOrientation = SpreadSheetOrientation.Left;
		protected double _rowsTitlesWidth = 28d;
		protected double _colsTitlesHeight = 21d;

		public double RowsTitlesWidth {
			get {
				// Return the private field
				return _rowsTitlesWidth;
			}
			set {
				_rowsTitlesWidth = value;
			}
		}
		public double ColsTitlesHeight {
			get {
				// Return the private field
				return _colsTitlesHeight;
			}
			set {
				_colsTitlesHeight = value;
			}
		}

		/// <summary>
		/// Only one side reports the header width, picked by RowNumbersOrientation, so layout code
		/// that subtracts RowsTitlesWidthLeft plus RowsTitlesWidthRight always removes exactly one
		/// header width. Both setters write the same shared width.
		/// </summary>
		protected double RowsTitlesWidthLeft {
			get { return (RowNumbersOrientation == SpreadSheetOrientation.Left) ? RowsTitlesWidth : 0; }
			set { RowsTitlesWidth = value; }
		}

		protected double RowsTitlesWidthRight {
			get { return (RowNumbersOrientation == SpreadSheetOrientation.Right) ? RowsTitlesWidth : 0; }
			set { RowsTitlesWidth = value; }
		}

		/// <summary>
		/// Pixel sizes used as the fallback in every GetWidth and GetHeight call, for lines that
		/// have no defined length of their own.
		/// </summary>
		public readonly double DefaultMetricRow = 21;
		public readonly double DefaultMetricCol = 64;

		public RowMetrics MetricRows = new RowMetrics();
		public ColumnMetrics MetricCols = new ColumnMetrics();
		public CellMetrics MetricCells = new CellMetrics();
		/// <summary>
		/// The only store of cell contents. FetchSpreadSheet, ClearMatrix and SetMatrixFromJSON
		/// replace or empty it, so references to it must not be kept across those calls.
		/// </summary>
		CellsMatrix<CellInfo> matrix = new CellsMatrix<CellInfo>();
		/// <summary>
		/// Highest column and row written so far. AddToMatrix only grows it; removals and
		/// structural changes recompute it from matrix.GetMax().
		/// </summary>
		protected SPoint _matrixMaxCell = new SPoint(0, 0);

		/// <summary>
		/// The used extent: the larger of the data extent and the focus cell, after which any
		/// non-zero Limit replaces the value outright. Example: data max (3,10), focus (5,2),
		/// column Limit 8 and no row limit give (8,10). A Limit is a count, so with a limit the
		/// result is one past the last focusable index.
		/// </summary>
		public SPoint MaxCell {
			get {
				SPoint max = _matrixMaxCell;
				if (_focusPoint.column > max.column) max.column = _focusPoint.column;
				if (_focusPoint.row > max.row) max.row = _focusPoint.row;

				if (MetricCols.Limit != 0) max.column = MetricCols.Limit;
				if (MetricRows.Limit != 0) max.row = MetricRows.Limit;

				return max;
			}
		}

		/// <summary>
		/// Dependency-property mirrors of the viewport values so XAML can bind to them; only the
		/// ViewportPoint and ViewportSize setters write them, and the mouse wheel reads
		/// MaxViewportPoint back.
		/// </summary>
		public static readonly DependencyProperty ViewportPointProperty = DependencyProperty.Register("ViewportPoint", typeof(object), typeof(SpreadSheetCanvas));
		public static readonly DependencyProperty MaxViewportPointProperty = DependencyProperty.Register("MaxViewportPoint", typeof(object), typeof(SpreadSheetCanvas));
		public static readonly DependencyProperty ViewportAbsoluteSizeProperty = DependencyProperty.Register("ViewportAbsoluteSize", typeof(object), typeof(SpreadSheetCanvas));
		public static readonly DependencyProperty ViewportSizeProperty = DependencyProperty.Register("ViewportSize", typeof(object), typeof(SpreadSheetCanvas));

		/// <summary>
		/// Top-left visible cell in cell indexes. The setter neither clamps nor redraws, so callers
		/// invalidate themselves.
		/// </summary>
		protected SPoint _viewportPivotPoint = new SPoint(0, 0);
		public SPoint ViewportPoint {
			get { return _viewportPivotPoint; }
			set {
				_viewportPivotPoint = value;
				SetValue(ViewportPointProperty, value);
			}
		}

		/// <summary>
		/// OnRender assigns this on every pass, so the setter's work, including OnViewportChange,
		/// runs once per render.
		/// </summary>
		protected SPoint _viewportSize = new SPoint(1, 1);
		public SPoint ViewportSize {
			get { return _viewportSize; }
			set {
				_viewportSize = value;
				SetValue(ViewportSizeProperty, value);

				// Finds the farthest top-left cell from which the last used cell is still fully
				// visible, by walking back from MaxCell and summing widths until the next one
				// would fill the data area. Example: 200 px wide, 64 px columns, MaxCell column
				// 10: w starts at 64, becomes 128 then 192 while the column steps to 9 and then 8,
				// and the next step would reach 256, so the column stays 8.
				SPoint maxCell = MaxCell;

				// Data area in pixels: control size minus the row-header width on either side and
				// minus the column-header band.
				double mx = this.ActualWidth - RowsTitlesWidthRight - RowsTitlesWidthLeft;
				double my = this.ActualHeight - ColsTitlesHeight;

				double w = MetricCols.GetWidth(maxCell.column, DefaultMetricCol);
				while ((mx - w >= 0) && (maxCell.column >= 0)) {
					double wtmp = MetricCols.GetWidth(maxCell.column, DefaultMetricCol);
					if (w + wtmp >= mx) {
						break;
					}

					w = w + wtmp;
					maxCell.column--;
				}

				// Same walk for rows, except each row also counts one extra pixel for its grid
				// line.
				double h = MetricRows.GetHeight(maxCell.row, DefaultMetricRow);
				while ((my - h >= 0) && (maxCell.row >= 0)) {
					double htmp = MetricRows.GetHeight(maxCell.row, DefaultMetricRow);
					if (h + htmp + 1 >= my) {
						break;
					}

					h = h + htmp + 1;
					maxCell.row--;
				}

				// The maximum is never allowed below the current position, so a viewport already
				// scrolled past the computed bound stays valid.
				if (ViewportPoint.column > maxCell.column) maxCell.column = ViewportPoint.column;
				if (ViewportPoint.row > maxCell.row) maxCell.row = ViewportPoint.row;

				SetValue(MaxViewportPointProperty, maxCell);

				// Rough capacity in default-size cells, at least 1. Example: a 300 px data area
				// gives ceil(300/64) = 5 columns.
				double absSize_x = Math.Ceiling(mx / DefaultMetricCol); if (absSize_x < 1) absSize_x = 1;
				double absSize_y = Math.Ceiling(my / DefaultMetricRow); if (absSize_y < 1) absSize_y = 1;
				SetValue(ViewportAbsoluteSizeProperty, new SPoint((int)absSize_x, (int)absSize_y));
                
				// Offsets map every index from ViewportPoint through ViewportPoint plus size,
				// inclusive, to its left or top pixel. Example: viewport column 2, size 2, left
				// header 28, 64 px columns give {2:28, 3:92, 4:156}. VerticalOffsetPx is the
				// absolute offset of the first visible row, independent of scrolling.
				if (OnViewportChange != null) {
					Dictionary<int, double> cols_offsets = new Dictionary<int, double>(_viewportSize.column + 1);
					Dictionary<int, double> rows_offsets = new Dictionary<int, double>(_viewportSize.row + 1);
					double currentPosition = RowsTitlesWidthLeft;
					cols_offsets.Add(ViewportPoint.column, currentPosition);
					for (int i = ViewportPoint.column + 1; i <= ViewportPoint.column + _viewportSize.column; i++) { 
						currentPosition += MetricCols.GetWidth(i - 1, DefaultMetricCol);
						cols_offsets.Add(i, currentPosition);
					}
					currentPosition = ColsTitlesHeight;
					rows_offsets.Add(ViewportPoint.row, currentPosition);
					for (int i = ViewportPoint.row + 1; i <= ViewportPoint.row + _viewportSize.row; i++) {
						currentPosition += MetricRows.GetHeight(i - 1, DefaultMetricRow);
						rows_offsets.Add(i, currentPosition);
					}

					OnViewportChange(this, new ViewportChangeEventArgs { 
						ViewportPoint = this.ViewportPoint,
						ViewportSize = this._viewportSize,
						ColumnOffsets = cols_offsets,
						RowsOffsets = rows_offsets,
						VerticalOffsetPx = this.GetRowVerticalOffsetPx(this.ViewportPoint.row)
					});
				}
			}
		}

		/// <summary>
		/// Raw cell access with no events, no bounds handling and no _matrixMaxCell update;
		/// AddToMatrix is the path that notifies listeners.
		/// </summary>
		public CellInfo this[int column, int row] {
			get {
				return matrix[column, row];
			}
			set {
				matrix[column, row] = value;
			}
		}

		/// <summary>
		/// The name is matched against captions of columns that have a defined metric; columns
		/// without one cannot be reached by name, and First throws InvalidOperationException when
		/// nothing matches. With duplicate captions the first one GetDefinedMetrics enumerates
		/// wins.
		/// </summary>
		public CellInfo this[String column, int row] {
			get {
				var coll = MetricCols.GetDefinedMetrics().First(m => m.Value.caption == column);
				return matrix[coll.Key, row];
			}
			set {
				var coll = MetricCols.GetDefinedMetrics().First(m => m.Value.caption == column);
				matrix[coll.Key, row] = value;
			}
		}

		public CellInfo this[int column, String row] {
			get {
				var rr = MetricRows.GetDefinedMetrics().First(m => m.Value.caption == row);
				return matrix[column, rr.Key];
			}
			set {
				var rr = MetricRows.GetDefinedMetrics().First(m => m.Value.caption == row);
				matrix[column, rr.Key] = value;
			}
		}

		public CellInfo this[String column, String row] {
			get {
				var rr = MetricRows.GetDefinedMetrics().First(m => m.Value.caption == row);
				var coll = MetricCols.GetDefinedMetrics().First(m => m.Value.caption == column);
				return matrix[coll.Key, rr.Key];
			}
			set {
				var rr = MetricRows.GetDefinedMetrics().First(m => m.Value.caption == row);
				var coll = MetricCols.GetDefinedMetrics().First(m => m.Value.caption == column);
				matrix[coll.Key, rr.Key] = value;
			}
		}


		/// <summary>
		/// Left x of a column in control pixels, summed from the first visible column. For a column
		/// left of the viewport the loop does not run and the left header width comes back.
		/// Example: viewport column 3, column 5, 64 px columns, 28 px header give 28 + 128 = 156.
		/// </summary>
		public double GetColumnHorizontalPositioPx(int column) {
			double result = RowsTitlesWidthLeft;

			for (int col = ViewportPoint.column; col < column; col++)
				result += MetricCols.GetWidth(col, DefaultMetricCol);

			return result;
		}

		/// <summary>
		/// Absolute offset of a row's top from row 0, ignoring scrolling and the header band. Rows
		/// with a defined metric count their own length (0 when hidden, the default when length is
		/// 0); every other row counts the default.
		/// </summary>
		public double GetRowVerticalOffsetPx(int row) {
			double result = 0;
			var definedMetrics = MetricRows.GetDefinedMetrics();
			if (definedMetrics.Any()) {
				// Example: default 21, row 10, a defined row 2 of length 40 and a hidden row 5
				// give 21 * (10 - 2) + 40 + 0 = 208.
				var customDefinedSummMetrics = MetricRows.GetDefinedMetrics().Where(x => x.Key < row).Select(x => x.Value.isHidden ? 0 : (x.Value.length != 0 ? x.Value.length : DefaultMetricRow)).ToArray();
				var customSumHeights = customDefinedSummMetrics.Sum();
				result = DefaultMetricRow * (row - customDefinedSummMetrics.Length) + customSumHeights;
			} else {
				result = DefaultMetricRow * row;
			}
			return result;
		}

		/// <summary>
		/// Top y of a row in control pixels, including the column-header band and summed from the
		/// first visible row.
		/// </summary>
		public double GetRowVerticalPositionPx(int row) {
			double result = ColsTitlesHeight;

			for (int r = ViewportPoint.row; r < row; r++)
				result += MetricRows.GetHeight(r, DefaultMetricRow);

			return result;
		}

		/// <summary>
		/// Searches only indexes below MetricCols.Limit, so with no limit (0) it always returns -1.
		/// Captions default to the index as a string, so "3" finds column 3 unless that column has
		/// a caption of its own.
		/// </summary>
		public int GetColIdxByName(String name) {
			int result = -1;
			for (int i = 0; i < MetricCols.Limit; i++) {
				if (MetricCols.GetCaption(i, i.ToString()) == name) {
					result = i;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Visible window in cells, from ViewportPoint to ViewportPoint plus ViewportSize; the
		/// FocusPoint setter uses it to decide when to scroll.
		/// </summary>
		protected SPointPair RederedArea { get { return new SPointPair(ViewportPoint, new SPoint(ViewportPoint.column + ViewportSize.column, ViewportPoint.row + ViewportSize.row)); } }

		/// <summary>
		/// None turns off Shift selection and Ctrl+A; Rows and Columns stretch a selection to the
		/// full width or height.
		/// </summary>
		public enum MultiSelectionModeEnum : int { None = 0, Area, Rows, Columns };
		public MultiSelectionModeEnum MultiSelectionMode = MultiSelectionModeEnum.None;

		/// <summary>
		/// Anchor corner of the current selection, (-1,-1) when there is none; Shift navigation
		/// seeds it from the previous focus cell.
		/// </summary>
		protected SPoint _multiSelectionRectPivot = new SPoint(-1, -1);

		public SPoint MultiSelectedAreaPivot { get { return _multiSelectionRectPivot; } }

		/// <summary>
		/// Cell indexes kept in a WPF Rect, column as X and row as Y. Right and Bottom are the last
		/// selected column and row, not one past, which is why loops over it use &lt;=.
		/// </summary>
		protected Rect _multiSelectionRect = Rect.Empty;

		/// <summary>
		/// Getter returns a pair of (-1,-1) points when nothing is selected.
		/// </summary>
		public SPointPair MultiSelectedArea {
			get {
				if (_multiSelectionRect.Equals(Rect.Empty)) return new SPointPair(new SPoint(-1, -1), new SPoint(-1, -1));
				return new SPointPair(new SPoint((int)_multiSelectionRect.Left, (int)_multiSelectionRect.Top), new SPoint((int)_multiSelectionRect.Right, (int)_multiSelectionRect.Bottom));
			}
			set {
				// The anchor becomes whichever corner is not the focus cell, so later Shift moves
				// grow or shrink from the far corner; when the focus is neither corner, the first
				// corner is used.
				if (_focusPoint.Equals(value.from)) _multiSelectionRectPivot = value.to;
				else if (_focusPoint.Equals(value.to)) _multiSelectionRectPivot = value.from;
				else {
					_multiSelectionRectPivot = value.from;
				}

				// Building a Rect from two points normalises them, so the corners may be passed in
				// either order.
				_multiSelectionRect = new Rect(new Point(value.from.column, value.from.row), new Point(value.to.column, value.to.row));

				// In Rows mode the rectangle spans column 0 through Limit-1, or through the data's
				// last column when there is no limit. Example: Limit 5 and rows 2..4 give
				// (0,2)-(4,4). Columns mode does the same vertically.
				if (MultiSelectionMode == MultiSelectionModeEnum.Rows) {
					_multiSelectionRect.X = 0;
					_multiSelectionRect.Width = MetricCols.Limit > 0 ? MetricCols.Limit - 1 : matrix.GetMax().column;
				} else if (MultiSelectionMode == MultiSelectionModeEnum.Columns) {
					_multiSelectionRect.Y = 0;
					_multiSelectionRect.Height = MetricRows.Limit > 0 ? MetricRows.Limit - 1 : matrix.GetMax().row;
				}
			}
		}

		/// <summary>
		/// Rect.Empty has infinite coordinates, so the empty state is detected by comparison rather
		/// than by size.
		/// </summary>
		public bool MultiSelectedAreaIsActive { get { return _multiSelectionRect != Rect.Empty; } }

		/// <summary>
		/// Clears both the rectangle and its anchor and schedules a repaint.
		/// </summary>
		public void MultiSelectedAreaReset() {
			_multiSelectionRect = Rect.Empty;
			_multiSelectionRectPivot = new SPoint(-1, -1);
			this.InvalidateVisual();
		}

		/// <summary>
		/// Pixel frame of the focus cell, rebuilt on each OnRender and left zero-sized when the
		/// focus is off screen; edit-start events hand a copy of it to the editor.
		/// </summary>
		protected Rect _focusPointRectangle = new Rect(new Size(0, 0));
		/// <summary>
		/// (-1,-1) means no focus. Mouse-up code also treats a -1 in just one coordinate as a
		/// header being focused.
		/// </summary>
		protected SPoint _focusPoint = new SPoint(-1, -1);
		/// <summary>
		/// Order matters in the setter: adjust the target cell, scroll, update the Shift selection,
		/// raise OnFocusPointChange and then invalidate. It runs on every assignment, even with an
		/// unchanged value, so FocusPoint = FocusPoint re-scrolls, resets a non-Shift selection and
		/// raises the event again.
		/// </summary>
		public SPoint FocusPoint {
			get {
				return _focusPoint;
			}
			set {
				SPoint old_point = _focusPoint;

				// A negative coordinate is stored as given and skips hidden-line skipping,
				// clamping and scrolling; this is how focus is cleared.
				int x = value.column, y = value.row;
				if (x < 0 || y < 0) {
					_focusPoint = new SPoint(x, y);
				} else {
					// Hidden lines are skipped in the direction of travel: moving up or left keeps
					// stepping back, any other move steps forward. Example: moving from row 5 to
					// row 4 while row 4 is hidden lands on row 3.
					if (_focusPoint.row > value.row) { while (MetricRows.IsHidden(y)) y--; } else { while (MetricRows.IsHidden(y)) y++; }
					if (_focusPoint.column > value.column) { while (MetricCols.IsHidden(x)) x--; } else { while (MetricCols.IsHidden(x)) x++; }
					// If skipping ran past index 0, the search restarts at 0 and moves forward to
					// the first visible line.
					if (x < 0) { x = 0; while (MetricCols.IsHidden(x)) x++; }
					if (y < 0) { y = 0; while (MetricRows.IsHidden(y)) y++; }
					// With a limit, an overshoot lands on Limit-1 and then steps back over hidden
					// lines, so Right on the last column stays put.
					if (MetricCols.Limit != 0 && x >= MetricCols.Limit) { x = MetricCols.Limit - 1; while (MetricCols.IsHidden(x)) x--; };
					if (MetricRows.Limit != 0 && y >= MetricRows.Limit) { y = MetricRows.Limit - 1; while (MetricRows.IsHidden(y)) y--; };

					_focusPoint = new SPoint(x, y);
					// First pass keeps a margin: when the focus is on or past the last two
					// rendered columns, the viewport slides right. Example: viewport column 0 and
					// width 10 give to = 10; focus 8 gives 10-1-8 = 1 and a shift of 0, focus 9
					// shifts by 1. Focus left of the window moves the viewport's left edge onto
					// the focus.
					if (_focusPoint.column >= 0 && _focusPoint.row >= 0) {
						/* Try to move viewport if focus goes outside*/
						if (RederedArea.to.column - 1 - _focusPoint.column < 2)
							ViewportPoint = new SPoint(ViewportPoint.column - ((RederedArea.to.column - 1 - _focusPoint.column) - 1), ViewportPoint.row);
						else if (_focusPoint.column - RederedArea.from.column < 0)
							ViewportPoint = new SPoint(ViewportPoint.column + (_focusPoint.column - RederedArea.from.column), ViewportPoint.row);

						// RederedArea is re-read from the updated ViewportPoint, so the row check
						// sees the column shift already applied.
						if (RederedArea.to.row - 1 - _focusPoint.row < 2)
							ViewportPoint = new SPoint(ViewportPoint.column, ViewportPoint.row - ((RederedArea.to.row - 1 - _focusPoint.row) - 1));
						else if (_focusPoint.row - RederedArea.from.row < 0)
							ViewportPoint = new SPoint(ViewportPoint.column, ViewportPoint.row + (_focusPoint.row - RederedArea.from.row));

						/* Try to move viewport to back if focus goes inside*/
						Point lastCellPoint_xy;
						// Second pass measures which cells really fit at their pixel sizes and
						// steps the viewport one line at a time until the focus lies inside,
						// stopping at the start of the sheet or when the window reaches a limit.
						SPointPair drawArea = CalculateDrawArea(ViewportPoint, out lastCellPoint_xy);
						// CalculateDrawArea returns as its far corner the first column and row
						// that do not fully fit, so a focus outside that area is at best partly
						// visible.
						if (!IsCellInArea(_focusPoint, drawArea)) {
							if (_focusPoint.column < drawArea.from.column) {
								while (drawArea.from.column >= 0) {
									ViewportPoint = new SPoint(drawArea.from.column - 1, ViewportPoint.row);
									drawArea = CalculateDrawArea(ViewportPoint, out lastCellPoint_xy);
									if (IsCellInArea(_focusPoint, drawArea)) { break; }
								}
							} else if (_focusPoint.column > drawArea.to.column) {
								while (_focusPoint.column > drawArea.to.column) {
									ViewportPoint = new SPoint(drawArea.from.column + 1, ViewportPoint.row);
									drawArea = CalculateDrawArea(ViewportPoint, out lastCellPoint_xy);
									if (IsCellInArea(_focusPoint, drawArea)) { break; }
									if (MetricCols.Limit != 0 && drawArea.to.column >= MetricCols.Limit) { break; }
								}
							}

							if (_focusPoint.row < drawArea.from.row) {
								while (drawArea.from.row >= 0) {
									ViewportPoint = new SPoint(ViewportPoint.column, drawArea.from.row - 1);
									drawArea = CalculateDrawArea(ViewportPoint, out lastCellPoint_xy);
									if (IsCellInArea(_focusPoint, drawArea)) { break; }
								}
							} else if (_focusPoint.row > drawArea.to.row) {
								while (_focusPoint.row > drawArea.to.row) {
									ViewportPoint = new SPoint(ViewportPoint.column, drawArea.from.row + 1);
									drawArea = CalculateDrawArea(ViewportPoint, out lastCellPoint_xy);
									if (IsCellInArea(_focusPoint, drawArea)) { break; }
									if (MetricRows.Limit != 0 && drawArea.to.row >= MetricRows.Limit) { break; }
								}
							}
						} else {
							// A focus sitting on that first non-fitting column, whose right edge
							// runs past the drawable width, makes the viewport jump so the focus
							// becomes the first visible column. lastCellPoint_xy holds that
							// column's left pixel.
							if (_focusPoint.column == drawArea.to.column)
								if (MetricCols.GetWidth(_focusPoint.column, DefaultMetricCol) + lastCellPoint_xy.X > this.ActualWidth - RowsTitlesWidthRight)
									ViewportPoint = new SPoint(_focusPoint.column, ViewportPoint.row);

							// Same jump for a partly visible last row, comparing against the
							// height below the column-header band.
							if (_focusPoint.row == drawArea.to.row)
								if (MetricRows.GetHeight(_focusPoint.row, DefaultMetricRow) + lastCellPoint_xy.Y > this.ActualHeight - ColsTitlesHeight)
									ViewportPoint = new SPoint(ViewportPoint.column, _focusPoint.row);

						}
					}
				}

				//Перерисовываем фокус только если выделение не было добавлено шифтом
				if (MultiSelectionMode != MultiSelectionModeEnum.None && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))) {
					//Отследиваем начало выделения
					if (_multiSelectionRectPivot.Equals(new SPoint(-1, -1)))
						_multiSelectionRectPivot = old_point;

					//Устанавливаем выделение
					if (!_multiSelectionRectPivot.Equals(new SPoint(-1, -1)))
						MultiSelectedArea = new SPointPair(_multiSelectionRectPivot, _focusPoint);

					// Shift selection example: focus (2,3), Shift+Down sets the anchor to (2,3)
					// and selects (2,3)-(2,4); Shift+Up back to (2,3) equals the anchor, so the
					// selection collapses.
					if (_multiSelectionRectPivot.Equals(_focusPoint)) MultiSelectedAreaReset();
				} else {
					// Any focus change without Shift, or with MultiSelectionMode None, drops the
					// selection, including changes made from code.
					MultiSelectedAreaReset();
				}

				// Raised on every assignment, so handlers can see OldPoint equal to NewPoint.
				if (OnFocusPointChange != null) {
					OnFocusPointChange(this, new FocusPointChangeEventArgs { OldPoint = old_point, NewPoint = _focusPoint });
				}

				this.InvalidateVisual();
			}
		}

		/// <summary>
		/// These flags only enable or disable the row-header menu items; InsertRow and RemoveRow
		/// themselves do not check them.
		/// </summary>
		public bool AllowInsertRow = true;
		public bool AllowDeleteRow = true;

		/// <summary>
		/// A column index of 0 or more means a column border drag is under way, and a row index
		/// marks a row border grab. OnMouseMove resizes columns only; mouse-up uses the flag to
		/// keep a finished drag from also sorting.
		/// </summary>
		protected SPoint _isResizeInProgress = new SPoint(-1, -1);

		/// <summary>
		/// Grid-wide edit switch, checked first by IsCellEditEnabled and again on the
		/// typed-character path.
		/// </summary>
		private bool isEditEnabled = true;
		public void DisableEdit() {
			isEditEnabled = false;
		}
		public void EnableEdit() {
			isEditEnabled = true;
		}
		public bool IsEditEnabled() {
			return isEditEnabled;
		}

		/// <summary>
		/// Precedence: the global switch off or a cell marked Disabled gives false; a cell marked
		/// Enabled overrides locked lines; otherwise both the column and the row must allow
		/// editing. Note the row-then-column parameter order.
		/// </summary>
		public bool IsCellEditEnabled(int row, int column) {
			if (isEditEnabled)
				if (MetricCells.GetEditDisabled(row, column) != CellMetric.EditDisabledValues.Disabled)
					if ((MetricCols.IsEditEnabled(column) && MetricRows.IsEditEnabled(row)) || MetricCells.GetEditDisabled(row, column) == CellMetric.EditDisabledValues.Enabled)
						return true;
			return false;
		}

		/// <summary>
		/// Edit start from code for the focus cell; unlike the double-click and typed-character
		/// paths it does not raise the routed BeforeCellEditStart.
		/// </summary>
		public void StartCellEdit() {
			if (IsCellEditEnabled(FocusPoint.row, FocusPoint.column)) {
				CellInfo info = matrix[FocusPoint.column, FocusPoint.row];
				Rect tmp = _focusPointRectangle;
				// The editor frame is widened to the text width plus 5 px so content wider than
				// the cell is not clipped.
				tmp.Width = Math.Max(_focusPointRectangle.Width, info.ActualWidth + 5);

				if (OnCellEditStart != null)
					OnCellEditStart(this, new CellEditEventArgs { Point = FocusPoint, oldValue = info.Text, rect = tmp });
			}
		}

		/// <summary>
		/// On a checkbox cell a double-click toggles the text between the merged checked and
		/// unchecked values; any text other than the checked value, empty included, becomes
		/// checked.
		/// </summary>
		protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e) {
			if (e.LeftButton == MouseButtonState.Pressed) {
				Point mousePosition_XY = e.GetPosition(this);
				SPoint p = GetCellByXY(mousePosition_XY.X, mousePosition_XY.Y);
				// Only data cells are handled here; a hit on the column-header band with a column
				// found is handled below as a border auto-fit.
				if (p.column >= 0 && p.row >= 0) {
					if (IsCheckBoxEnabledForCell(p.row, p.column)) { // CheckBox подставляем значение, если флаг не установлен - устанавливаем. Иначе - отменяем.
						e.Handled = true;
						CellInfo cell = matrix[p.column, p.row];
						if (cell != null) {
							if (cell.Text == GetCheckBoxCheckedValue_Merged(p.row, p.column)) {
								cell.Text = GetCheckBoxUnCheckedValue_Merged(p.row, p.column);
							} else {
								cell.Text = GetCheckBoxCheckedValue_Merged(p.row, p.column);
							}
							matrix[p.column, p.row] = cell;
						}
						InvalidateVisual();
					} else {
						// Marked handled before the edit check, so a double-click on a data cell
						// is consumed even when editing is off.
						e.Handled = true;
						if (IsCellEditEnabled(p.row, p.column)) {
							// Reads the focus cell, not the clicked one; this relies on the
							// preceding mouse-down having already moved the focus to the clicked
							// cell.
							CellInfo info = matrix[FocusPoint.column, FocusPoint.row];
							Rect tmp = _focusPointRectangle;
							tmp.Width = Math.Max(_focusPointRectangle.Width, info.ActualWidth + 5);

							var eventArg = new CellEditEventArgs { Point = FocusPoint, oldValue = info.Text, rect = tmp, RoutedEvent = BeforeCellEditStartEvent };
							this.RaiseEvent(eventArg);
							// Returning here skips both OnCellEditStart and OnDblClick.
							if (eventArg.Handled) return;

							if (OnCellEditStart != null)
								OnCellEditStart(this, new CellEditEventArgs { Point = FocusPoint, oldValue = info.Text, rect = tmp });
						}


						// OnDblClick is raised even when the cell cannot be edited.
						if (OnDblClick != null) OnDblClick(this, new DblClickEventArgs { Point = p });
					}
				} else if (p.column >= 0 && p.row == -1) {
					int column_boarder = Mouse_IsOnCrossVertical(mousePosition_XY.X, mousePosition_XY.Y);
					if (column_boarder > -1) {
						var column = matrix.GetColumn(column_boarder);
						double max_width = DefaultMetricCol;
						foreach (var cell in column)
							max_width = Math.Max(max_width, cell.Value.ActualWidth);
						MetricCols.SetWidth(column_boarder, max_width);
						InvalidateVisual();
					}
				}
			}
			// The base is called on every path, including after Handled was set.
			base.OnPreviewMouseDoubleClick(e);
		}

		/// <summary>
		/// Any pending border drag is dropped and keyboard focus is taken so the key handlers
		/// receive later keystrokes.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
			_isResizeInProgress = new SPoint(-1, -1);
			Keyboard.Focus(this);

			Point p = e.GetPosition(this);
			SPoint fp = GetCellByXY(p.X, p.Y);
			// A click on a checkbox cell both toggles its text and moves the focus there.
			if (fp.column >= 0 && fp.row >= 0) {
				if (IsCheckBoxEnabledForCell(fp.row, fp.column)) { // CheckBox подставляем значение, если флаг не установлен - устанавливаем. Иначе - отменяем.
					e.Handled = true;
					CellInfo cell = matrix[fp.column, fp.row];
					if (cell != null) {
						if (cell.Text == GetCheckBoxCheckedValue_Merged(fp.row, fp.column)) {
							cell.Text = GetCheckBoxUnCheckedValue_Merged(fp.row, fp.column);
						} else {
							cell.Text = GetCheckBoxCheckedValue_Merged(fp.row, fp.column);
						}
						matrix[fp.column, fp.row] = cell;
					}

					// When the clicked checkbox is already focused, the focus setter will not run,
					// so this explicit repaint is the only one that shows the new state.
					if (fp == FocusPoint)
						InvalidateVisual();
				}

				e.Handled = true;
				// Assigning only on change avoids re-raising OnFocusPointChange and re-scrolling
				// on repeated clicks on one cell.
				if (fp != FocusPoint) {
					FocusPoint = fp;
					InvalidateVisual();
				}
			} else if (fp.column >= 0 && fp.row == -1) {
				int column_boarder = Mouse_IsOnCrossVertical(p.X, p.Y);
				if (column_boarder > -1)
					_isResizeInProgress = new SPoint(column_boarder, -1);
			} else if (fp.row >= 0 && fp.column == -1) {
				int row_boarder = Mouse_IsOnCrossHorizonal(p.X, p.Y);
				if (row_boarder > -1)
					_isResizeInProgress = new SPoint(-1, row_boarder);
			}

			base.OnMouseLeftButtonUp(e);
		}

		/// <summary>
		/// Lets an outside control forward its settings-button press; the return value tells the
		/// caller whether a listener handled it.
		/// </summary>
		public Boolean FireSettingsButtonMouseDownListener(object o, RoutedEventArgs e) {
			if (SettingsButtonMouseDownListener != null) { // CellEditor
				SettingsButtonMouseDownListener(o, e);
			}

			return e.Handled;
		}

		/// <summary>
		/// The branch is picked from the current FocusPoint, not from where the button was
		/// released. Mouse-down here only focuses data cells, so the header branches run only when
		/// other code has put a -1 into FocusPoint.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
			var resize_was_handled = false;
			// The drag flag is captured before it is reset so that releasing after a border drag
			// does not also sort the column.
			if (_isResizeInProgress != new SPoint(-1, -1)) resize_was_handled = true;
			_isResizeInProgress = new SPoint(-1, -1);

			Point xy = e.GetPosition(this);

			SPoint fp = FocusPoint;
			if (fp.column < 0 && fp.row >= 0) {
				if (RowLeftButtonUpListener != null) {
					RowLeftButtonUpListener(fp.row, e);
					if (e.Handled) { base.OnPreviewMouseLeftButtonUp(e); return; }
				}

			} else if (fp.column >= 0 && fp.row < 0) { //Это сортировка по колонке?
				if (ColumnLeftButtonUpListener != null) {
					ColumnLeftButtonUpListener(fp.column, e);
					if (e.Handled) { base.OnPreviewMouseLeftButtonUp(e); return; }
				}
				// A listener that sets Handled prevents the built-in sort; otherwise the column
				// cycles its sort state.
				if (!resize_was_handled) SortColumn_evCall(fp.column, e);
				e.Handled = true;
			} else if (fp.column >= 0 && fp.row >= 0) {
				// The click event reuses DblClickEventArgs and also carries the mouse position.
				if (OnClick != null) OnClick(this, new DblClickEventArgs { Point = fp, MousePoint = xy });
				e.Handled = true;
			}
			base.OnPreviewMouseLeftButtonUp(e);
		}

		/*==================================================================================*/

		/* CTX-MENU==========================================================================*/

		protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e) {
			// Keyboard focus is taken first so keys pressed while a menu is open still reach this
			// control.
			Keyboard.Focus(this);

			Point mousePoint = e.GetPosition(this);

			SPoint p = GetCellByXY(mousePoint.X, mousePoint.Y);
			// Row header: a listener gets the row index as sender. The built-in row menu opens
			// only when the listener sets Handled; if it leaves Handled false, the method returns
			// after the base call and no menu appears.
			if (p.column < 0 && p.row >= 0) {
				if (RowRightButtonDownListener != null) {
					RowRightButtonDownListener(p.row, e);
					if (!e.Handled) { base.OnPreviewMouseRightButtonDown(e); return; }
				}
				ShowRowCtxMenu(p.row, e);
				e.Handled = true;

			} else if (p.column >= 0 && p.row < 0) {
				// Column header right-click always opens the built-in copy and paste menu.
				ShowColumnCtxMenu(p.column, e);
				e.Handled = true;

			} else if (p.column >= 0 && p.row >= 0) {
				e.Handled = true;

				// A right-click on a data cell reports its text and settings but does not move the
				// focus.
				CellInfo content = matrix[p.column, p.row];
				if (OnCellRightMouseDown != null) OnCellRightMouseDown(this, new CellEditEventArgs { Point = p, oldValue = content.Text, cellSettings = content.Settings });
			}

			base.OnPreviewMouseRightButtonDown(e);
		}

		/// <summary>
		/// Scrolls the viewport by whole rows and marks the event handled even when no row changes.
		/// </summary>
		protected override void OnPreviewMouseWheel(MouseWheelEventArgs e) {
			double h = 0;
			int i = ViewportPoint.row;

			int scrollSpeedBooster = 3;
			// e.Delta / 112 is integer division. Example: one notch (Delta 120) gives 1, times 21
			// is 21, times 3 is 63 px; two notches give 126 px. A Delta smaller than 112 in size
			// gives 0 and no scroll.
			int diff = (int)Math.Round(e.Delta / 112 * this.DefaultMetricRow) * scrollSpeedBooster;

			// Scrolling up sums row heights from the current top row upwards, its own height
			// included, until the pixel distance is covered. Example: 63 px with 21 px rows moves
			// up three rows, then the result is clamped at 0.
			if (diff > 0) {
				while (true) {
					h += MetricRows.GetHeight(i, DefaultMetricRow);
					i--;
					if (h >= diff) break;
				}
				if (i < 0) i = 0;
				ViewportPoint = new SPoint(ViewportPoint.column, i);
				InvalidateVisual();
			} else if (diff < 0) {
				while (true) {
					h += MetricRows.GetHeight(i, DefaultMetricRow);
					i++;
					if (h >= Math.Abs(diff)) break;
				}
				// Scrolling down is clamped to MaxViewportPoint only when a row limit exists;
				// without one the viewport can move past the data.
				if (MetricRows.Limit != 0) {
					SPoint maxViewportPoint = (SPoint)GetValue(MaxViewportPointProperty);
					if (i > maxViewportPoint.row) i = maxViewportPoint.row;
				}

				ViewportPoint = new SPoint(ViewportPoint.column, i);
				InvalidateVisual();
			}

			e.Handled = true;
			base.OnPreviewMouseWheel(e);
		}

		/// <summary>
		/// A column drag survives leaving the control while the button is still down, so the
		/// pointer can come back and keep resizing; anything else clears the drag state.
		/// </summary>
		protected override void OnMouseLeave(MouseEventArgs e) {
			if (e.LeftButton != MouseButtonState.Pressed || _isResizeInProgress.column <= -1)
				_isResizeInProgress = new SPoint(-1, -1);

			base.OnMouseLeave(e);
		}

		/// <summary>
		/// Cursor starts null so it falls back to the default whenever neither a drag nor a header
		/// border applies.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			Point xy = e.GetPosition(this);

			Cursor c = null;

			// Live resize: new width is the pointer x minus the column's left edge, never below 10
			// px.
			if (e.LeftButton == MouseButtonState.Pressed && _isResizeInProgress.column > -1) {
				double min_width = 10;
				double x = GetColumnHorizontalPositioPx(_isResizeInProgress.column);
				double new_width = Math.Max(xy.X - x, min_width);
				MetricCols.SetWidth(_isResizeInProgress.column, new_width);
				InvalidateVisual();
				c = Cursors.SizeWE;
				e.Handled = true;
			}

			// Hovering a column border inside the header band shows the resize cursor before any
			// press.
			if (xy.Y > 0 && xy.Y < ColsTitlesHeight) {
				if (Mouse_IsOnCrossVertical(xy.X, xy.Y) >= 0) c = Cursors.SizeWE;
			}

			// TOOLTIP Рисуем всплывающий текст
			if (ToolTip is ToolTip) {
				// The warning tooltip follows the cell under the pointer: a cell with its warning
				// flag set gets its tooltip text and an open tooltip, any other cell closes and
				// clears it.
				SPoint cell = GetCellByXY(xy.X, xy.Y);
				if (matrix[cell.column, cell.row].Settings.Warning_show) {
					String Warning_tooltip = matrix[cell.column, cell.row].Settings.Warning_tooltip;
					(ToolTip as ToolTip).Content = Warning_tooltip;

					if (string.IsNullOrEmpty(Warning_tooltip)) {
						(ToolTip as ToolTip).IsOpen = false;
						(ToolTip as ToolTip).Visibility = Visibility.Hidden;
					}

					if (!(ToolTip as ToolTip).IsOpen || string.IsNullOrEmpty(Warning_tooltip)) {
						(ToolTip as ToolTip).IsOpen = true;
						(ToolTip as ToolTip).Visibility = Visibility.Visible;
					}
				} else {
					(ToolTip as ToolTip).IsOpen = false;
					(ToolTip as ToolTip).Visibility = Visibility.Hidden;
					(ToolTip as ToolTip).Content = null;
				}
			}


			Cursor = c;
			base.OnMouseMove(e);
		}

		/// <summary>
		/// Walks the right edges of visible columns from the viewport's first column and returns
		/// the column whose right edge lies within 4 px of x. Example: 28 px header and 64 px
		/// columns put edges at 92, 156 and so on; x = 94 is 2 px from 92, so the first visible
		/// column is returned. y is not used.
		/// </summary>
		protected int Mouse_IsOnCrossVertical(double mx, double my) {
			int col_boarder_epsilon = 4;
			double l = RowsTitlesWidthLeft;
			int j = 0;
			while (l <= mx + col_boarder_epsilon) {
				l += MetricCols.GetWidth(ViewportPoint.column + j, DefaultMetricCol);
				if (Math.Abs(l - mx) <= col_boarder_epsilon) return ViewportPoint.column + j;

				j++;
			}

			return -1;
		}

		/// <summary>
		/// Same border test for rows along y, starting below the column-header band; x is not used.
		/// </summary>
		protected int Mouse_IsOnCrossHorizonal(double mx, double my) {
			int row_boarder_epsilon = 4;

			double m = ColsTitlesHeight;
			int j = 0;
			while (m <= my + row_boarder_epsilon) {
				m += MetricRows.GetHeight(ViewportPoint.row + j, DefaultMetricRow);
				if (Math.Abs(m - my) <= row_boarder_epsilon) return ViewportPoint.row + j;

				j++;
			}

			return -1;
		}

		/// <summary>
		/// Maps a pixel to a cell by counting columns whose left edge is at or left of x. Example:
		/// x = 100, 28 px header, 64 px columns: the edge 28 passes (w becomes 92), 92 passes (w
		/// becomes 156), so the column is the viewport's first plus 1.
		/// </summary>
		protected SPoint GetCellByXY(double mx, double my) {
			SPoint sp = new SPoint(-1, -1);

			double w = RowsTitlesWidthLeft;

			int i = 0;
			while (w <= mx) {
				w += MetricCols.GetWidth(ViewportPoint.column + i, DefaultMetricCol);
				i++;
			}

			// A point left of the first column never enters the loop and keeps column -1, which
			// callers treat as the row header.
			if (i > 0) sp.column = ViewportPoint.column + i - 1;
			// Points in the right-hand row header also give column -1; points in the column-header
			// band give row -1.
			if (mx > this.ActualWidth - RowsTitlesWidthRight) sp.column = -1;

			double h = ColsTitlesHeight;
			i = 0;
			while (h <= my) {
				h += MetricRows.GetHeight(ViewportPoint.row + i, DefaultMetricRow);
				i++;
			}

			if (i > 0) sp.row = ViewportPoint.row + i - 1;
			return sp;
		}

		/// <summary>
		/// Both ends are inclusive.
		/// </summary>
		protected Boolean IsCellInArea(SPoint p, SPointPair area) {
			if (p.column >= area.from.column && p.column <= area.to.column)
				if (p.row >= area.from.row && p.row <= area.to.row)
					return true;
			return false;
		}

		/// <summary>
		/// Counts the columns and rows, starting at fromPoint, that fit completely in the control.
		/// The returned far corner is the first line that does not fit, or the limit, and
		/// lastCellPosition is that line's left and top pixel.
		/// </summary>
		protected SPointPair CalculateDrawArea(SPoint fromPoint, out Point lastCellPosition) {
			double mx_max = this.ActualWidth - RowsTitlesWidthRight;
			double my_max = this.ActualHeight;

			SPoint toPoint = fromPoint;

			double w = RowsTitlesWidthLeft;

			double col_width;
			// Example: width 300, 28 px header, 64 px columns from column 0: w goes 28, 92, 156,
			// 220, 284; 284 + 64 would reach 300, so the far column is 4 and lastCellPosition.X is
			// 284.
			while (w < mx_max) {
				// Stops once the far column reaches Limit, so the area never extends past the last
				// allowed column.
				if (MetricCols.Limit != 0 && toPoint.column + 1 >= MetricCols.Limit + 1) { break; }

				col_width = MetricCols.GetWidth(toPoint.column, DefaultMetricCol);
				if (w + col_width >= mx_max) {
					break;
				}
				w = w + col_width;
				toPoint.column++;
			}

			double h = ColsTitlesHeight;

			double row_height;
			while (h < my_max) {
				if (MetricRows.Limit != 0 && toPoint.row + 1 >= MetricRows.Limit + 1) { break; }
				row_height = MetricRows.GetHeight(toPoint.row, DefaultMetricRow);
				if (h + row_height >= my_max) {
					break;
				}
				h = h + row_height;
				toPoint.row++;
			}

			lastCellPosition = new Point(w, h);
			return new SPointPair(fromPoint, toPoint);
		}

		internal Rect GetFocusPointRect() {
			return _focusPointRectangle;
		}

		/// <summary>
		/// A key-down listener runs first with the focus cell and can swallow the key by setting
		/// Handled.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e) {
			if (CellKeyDownEventListener != null) {

				var row = FocusPoint.row;
				var col = FocusPoint.column;

				var cle = new CellKeyEventArgs(e, row, col);
				CellKeyDownEventListener(this, cle);
				if (cle.Handled) return;

			}
			//Выдленяем всю сетку 
			if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
				// Ctrl+A selects from (0,0) to the last allowed, or last used, column and row and
				// clears the anchor, so a following Shift move starts a fresh selection.
				if (e.Key == Key.A && MultiSelectionMode != MultiSelectionModeEnum.None) {
					_multiSelectionRectPivot = new SPoint(-1, -1);
					_multiSelectionRect = new Rect(new Point(0.0, 0.0), new Point(MetricCols.Limit != 0 ? MetricCols.Limit - 1 : matrix.GetMax().column, MetricRows.Limit != 0 ? MetricRows.Limit - 1 : matrix.GetMax().row));
					e.Handled = true;
					this.InvalidateVisual();
					return;
				}
			}

			// Without a focused cell the key is left unhandled so it can reach other controls.
			if (FocusPoint.column == -1 || FocusPoint.row == -1) return;

			// From here every key is consumed, including Tab, which then moves down a row instead
			// of leaving the control.
			e.Handled = true;
			KeyConverter cnv = new KeyConverter();
			// Key names from KeyConverter are used for typing; three punctuation keys are mapped
			// to fixed characters and flagged so the letter-or-digit test below lets them through.
			String inputCharacter = cnv.ConvertToString(e.Key);
			Boolean is_special_character = false;
			if (inputCharacter != null && inputCharacter.IndexOf("Quot") > -1) {
				inputCharacter = "'";
				is_special_character = true;
			}
			if (inputCharacter != null && inputCharacter.IndexOf("Oem1") > -1) {
				inputCharacter = ":";
				is_special_character = true;
			}
			if (inputCharacter != null && inputCharacter.IndexOf("Oem5") > -1) {
				inputCharacter = "|";
				is_special_character = true;
			}

			// Down, Tab and Enter all move one row down. Right has no bound here; the focus setter
			// clamps it to a column limit.
			if (e.Key == Key.Down || e.Key == Key.Tab || e.Key == Key.Return) {
				FocusPoint = new SPoint(FocusPoint.column, FocusPoint.row + 1);
			} else if (e.Key == Key.Up) {
				if (FocusPoint.row == 0) return;
				FocusPoint = new SPoint(FocusPoint.column, FocusPoint.row - 1);
			} else if (e.Key == Key.Right) {
				FocusPoint = new SPoint(FocusPoint.column + 1, FocusPoint.row);
			} else if (e.Key == Key.Left) {
				if (FocusPoint.column == 0) return;
				FocusPoint = new SPoint(FocusPoint.column - 1, FocusPoint.row);
			} else if (e.Key == Key.PageDown) {
				// One page is the visible row count minus 1, so the last row of the old page stays
				// visible. Example: 20 visible rows step 19.
				int paceSize = ViewportSize.row - 1;

				SPoint v = new SPoint(ViewportPoint.column, ViewportPoint.row + paceSize);
				FocusPoint = new SPoint(FocusPoint.column, FocusPoint.row + paceSize);

				// The viewport follows by the same step only if the new focus lies in the shifted
				// window; otherwise the scrolling done by the focus setter stands.
				if (IsCellInArea(FocusPoint, new SPointPair(v, new SPoint(v.column + ViewportSize.column, v.row + ViewportSize.row))))
					ViewportPoint = v;

				InvalidateVisual();
			} else if (e.Key == Key.PageUp) {
				// PageUp clamps both the viewport and the focus at row 0 instead of going
				// negative.
				int paceSize = ViewportSize.row - 1;

				SPoint v;
				if (ViewportPoint.row >= paceSize) v = new SPoint(ViewportPoint.column, ViewportPoint.row - paceSize);
				else v = new SPoint(ViewportPoint.column, 0);

				if (FocusPoint.row >= paceSize)
					FocusPoint = new SPoint(FocusPoint.column, FocusPoint.row - paceSize);
				else
					FocusPoint = new SPoint(FocusPoint.column, 0);

				if (IsCellInArea(FocusPoint, new SPointPair(v, new SPoint(v.column + ViewportSize.column, v.row + ViewportSize.row))))
					ViewportPoint = v;

				InvalidateVisual();
			} else if (e.Key == Key.Home) {
				FocusPoint = new SPoint(FocusPoint.column, 0);

			} else if (e.Key == Key.End) {
				// End goes to the last used row of the focus column, as reported by the matrix.
				FocusPoint = new SPoint(FocusPoint.column, matrix.LastRow(FocusPoint.column));
			} else if (e.Key == Key.Delete) {
				if (FocusPoint.column >= 0 && FocusPoint.row >= 0) {

					// Delete targets every cell of the selection, corners included, or just the
					// focus cell.
					List<SPoint> cells_to_del = new List<SPoint>();
					if (MultiSelectedAreaIsActive) {
						for (int r = (int)_multiSelectionRect.Top; r <= (int)_multiSelectionRect.Bottom; r++) {
							for (int c = (int)_multiSelectionRect.Left; c <= (int)_multiSelectionRect.Right; c++)
								if (r >= 0 && c >= 0)
									cells_to_del.Add(new SPoint(c, r));
						}
					} else cells_to_del.Add(FocusPoint);

					// A cell marked Disabled is skipped unless column 0 of its row starts with
					// "[NativeCode", the marker InsertRowForNative writes.
					foreach (var cell in cells_to_del) {
						if (MetricCells.GetEditDisabled(cell.row, cell.column) == CellMetric.EditDisabledValues.Disabled && !matrix[0, cell.row].Text.StartsWith("[NativeCode")) continue;
						// The line locks are checked separately and apply even to native-code
						// rows; a cell marked Enabled bypasses them.
						if (!(MetricCols.IsEditEnabled(cell.column) && MetricRows.IsEditEnabled(cell.row)) && MetricCells.GetEditDisabled(cell.row, cell.column) != CellMetric.EditDisabledValues.Enabled) continue;

						// Read before removal because RemoveFromMatrix drops the cell with its
						// settings; cells with Lookup_show get an empty placeholder keeping only
						// that flag.
						Boolean do_show = matrix[cell.column, cell.row].Settings.Lookup_show;

						// Removal raises the value-change events with an empty new value;
						// OnCellValueDelete follows afterwards.
						RemoveFromMatrix(cell.column, cell.row);

						if (do_show)
							matrix[cell.column, cell.row] = new CellInfo { Settings = new CellDisplaySettings { Lookup_show = true } };

						if (OnCellValueDelete != null) OnCellValueDelete(this, new CellValueChangeEventArgs { Cell = new SPoint(cell.column, cell.row) });
						// Native-code rows get back the same background InsertRowForNative gives
						// them.
						if (matrix[0, cell.row].Text.StartsWith("[NativeCode")) MetricRows.SetBackground(cell.row, new SolidColorBrush(Color.FromRgb(248, 243, 43)));

						if (!MultiSelectedAreaIsActive)
							FocusPoint = new SPoint(FocusPoint.column, FocusPoint.row + 1);
					}
					InvalidateVisual();
				}
			} else if (e.Key == Key.Space && IsCheckBoxEnabledForCell(FocusPoint.row, FocusPoint.column)) { // CheckBox подставляем значение, если флаг не установлен - устанавливаем. Иначе - отменяем.
				// Space on a checkbox cell toggles exactly as a click does.
				CellInfo cell = matrix[FocusPoint.column, FocusPoint.row];
				if (cell != null) {
					if (cell.Text == GetCheckBoxCheckedValue_Merged(FocusPoint.row, FocusPoint.column)) {
						cell.Text = GetCheckBoxUnCheckedValue_Merged(FocusPoint.row, FocusPoint.column);
					} else {
						cell.Text = GetCheckBoxCheckedValue_Merged(FocusPoint.row, FocusPoint.column);
					}
					matrix[FocusPoint.column, FocusPoint.row] = cell;
					InvalidateVisual();
				}
			} else if ((inputCharacter != null && inputCharacter.Length == 1) && (char.IsLetterOrDigit(inputCharacter[0]) || is_special_character)) {
				// CheckForOrdinaryRedactor
				if (MetricCells.GetEditDisabled(FocusPoint.row, FocusPoint.column) == CellMetric.EditDisabledValues.Disabled) {
					// do nothing
				} else {
					// Same Disabled and Enabled precedence as IsCellEditEnabled, without the
					// grid-wide switch, which is checked just below.
					if ((MetricCols.IsEditEnabled(FocusPoint.column) && MetricRows.IsEditEnabled(FocusPoint.row)) || MetricCells.GetEditDisabled(FocusPoint.row, FocusPoint.column) == CellMetric.EditDisabledValues.Enabled) {
						// write new data
						FocusPoint = FocusPoint;
						CellInfo info = matrix[FocusPoint.column, FocusPoint.row];
						Rect tmp = _focusPointRectangle;
						tmp.Width = Math.Max(_focusPointRectangle.Width, info.ActualWidth);

						// Letters are lowered when CapsLock and Shift are both on or both off.
						// Example: Shift alone keeps an upper-case letter, Shift with CapsLock
						// lowers it.
						if (Console.CapsLock == ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift))
							inputCharacter = inputCharacter.ToLower();

						// The typed character goes out as newValue so the editor can open already
						// holding it; the routed event can still cancel the start.
						if (isEditEnabled) {
							var eventArg = new CellEditEventArgs { Point = FocusPoint, newValue = inputCharacter, oldValue = info.Text, rect = tmp, RoutedEvent = BeforeCellEditStartEvent };
							this.RaiseEvent(eventArg);
							if (eventArg.Handled) return;

							if (OnCellEditStart != null)
								OnCellEditStart(this, new CellEditEventArgs { Point = FocusPoint, newValue = inputCharacter, oldValue = info.Text, rect = tmp });
						}
					}
				}
			}
		}


		/// <summary>
		/// A key-up listener may swallow the key, in which case base handling is skipped.
		/// </summary>
		protected override void OnPreviewKeyUp(KeyEventArgs e) {
			if (CellKeyUpEventListener != null) {
				CellKeyEventArgs args = new CellKeyEventArgs(e, FocusPoint.row, FocusPoint.column);
				CellKeyUpEventListener(this, args);
				if (args.Handled) return;
			}

			base.OnPreviewKeyUp(e);
		}

		/// <summary>
		/// Negative targets are ignored; there is no upper bound, so scrolling past the data is
		/// possible.
		/// </summary>
		public void ScrollToColumn(int value) {
			if (value < 0)
				return;

			ViewportPoint = new SPoint(value, ViewportPoint.row);
			this.InvalidateVisual();
		}

		public void ScrollToRow(int value) {
			if (value < 0)
				return;

			ViewportPoint = new SPoint(ViewportPoint.column, value);
			this.InvalidateVisual();
		}

		/// <summary>
		/// While set, OnRender draws nothing beyond the base, so bulk updates do not paint in
		/// between. Calls do not nest: one VisualRelease ends any number of VisualSuspend calls.
		/// </summary>
		protected Boolean isIvalidateVisualSuspended = false;

		public void VisualSuspend() {
			isIvalidateVisualSuspended = true;
		}

		public void VisualRelease() {
			isIvalidateVisualSuspended = false;
			this.InvalidateVisual();
		}

		/// <summary>
		/// The minimum size keeps the header bands visible; the ToolTip created here is the one
		/// OnMouseMove drives.
		/// </summary>
		protected override void OnInitialized(EventArgs e) {
			this.MinHeight = ColsTitlesHeight;
			this.MinWidth = RowsTitlesWidthLeft + RowsTitlesWidthRight;

			this.ToolTip = new ToolTip();

			base.OnInitialized(e);

			// Before any sort, each cell up to MaxCell.row in the sorted column whose text is
			// empty is written back through AddToMatrix, so it is stored at its position and
			// value-change events fire. MaxCell honours a row limit, so with one the loop runs to
			// the limit. DestroyEventHandlers removes this handler.
			this.BeforeSort += delegate (object sortSender, SortEventArgs sortArgs) {
				for (int j = 0; j <= MaxCell.row; j++) {
					if (GetCellFromMatrix(sortArgs.col, j).Text == "") {
						CellInfo cell_del = GetCellFromMatrix(sortArgs.col, j);
						AddToMatrix(sortArgs.col, j, cell_del);
					}
				}
			};
		}


		// read data file into matrix - used by tests data fill-out
		public event EventHandler SpreadSheetFetched;
		/// <summary>
		/// Replaces the whole matrix. Row and column metrics are kept; only cells with text get
		/// intellisense and decoration settings.
		/// </summary>
		public void FetchSpreadSheet(List<List<DataCell>> lst, int columnCount = -1, int rowCount = -1) {
			// Omitted counts come from the data; an empty list with no column count throws,
			// because Max has nothing to take.
			if (rowCount == -1) rowCount = lst.Count;
			if (columnCount == -1) columnCount = lst.Max(row => row.Count);

			// Cells are filled column by column, so value-change events arrive in that order.
			matrix = new CellsMatrix<CellInfo>(columnCount, rowCount);
			for (int cn = 0; cn < columnCount; cn++) {
				for (int rn = 0; rn < rowCount; rn++) {
					if (lst[rn].Count <= cn) continue; //Safty net for col count mismatch

					DataCell cell = lst[rn][cn];
					// Cells with empty text are skipped entirely, including their per-cell
					// settings.
					if (!String.IsNullOrEmpty(cell.Text)) {
						CellDisplaySettings col_settings = new CellDisplaySettings();
						// A complex cell opens a section.
						if (cell.IsComplex) { col_settings.XML_complex = true; col_settings.XML_sectionStart = true; } // здесь начинается сложный объект
						if (cell.IsParameter) col_settings.XML_isparameter = true;
						if (cell.Deep > 0) {
							col_settings.XML_deep = cell.Deep;
							int next_deep = 0;
							// A section end is set where the next row in the same column is
							// shallower. The end count is the number of levels closed; the last
							// row counts as closing to depth 0. Example: depth 3 followed by depth
							// 1 gives sectionEndCount = 2. A next row too short to reach this
							// column counts as depth 0.
							if (rn + 1 == rowCount || lst[rn + 1].Count <= cn) next_deep = 0; else next_deep = lst[rn + 1][cn].Deep;
							if (next_deep < cell.Deep) {
								col_settings.XML_sectionEnd = true;
								col_settings.XML_sectionEndCount = cell.Deep - next_deep;
							} // здесь заканчивается сложный объект
						}

						// When no schema element was attached, one is built from the flat xsd
						// fields, provided a type is set.
						if (cell.xsd_element == null && cell.xsdType != NodeElement.NodeType.xUndef) {
							cell.xsd_element = new NodeElement {
								Type = cell.xsdType,
								Min = cell.xsdMin, Max = cell.xsdMax,
								Used = cell.xsdUsed,
								ElementSchema = cell.xsdElementSchema,
								Path = cell.xsdPath
							};
						}
						col_settings.XSD_settings = cell.xsd_element;

						AddToMatrix(cn, rn, new CellInfo(cell.Text, col_settings));


						// Per-cell settings go to MetricCells by (row, column).
						if (cell.IsIntellisenseEnabled != null) MetricCells.SetIntellisenseEnabled(rn, cn, cell.IsIntellisenseEnabled);
						if (cell.DecorationScheme != null) MetricCells.SetDecorationScheme(rn, cn, cell.DecorationScheme);
					}
				}
			}



			InvalidateVisual();
			if (SpreadSheetFetched != null) SpreadSheetFetched(this, new EventArgs());
		}
		/// <summary>
		/// Plain-text variant: no settings are created, and both counts must be given; ragged rows
		/// are skipped, but a rowCount larger than the list throws.
		/// </summary>
		public void FetchSpreadSheet(List<List<String>> lst, int columnCount, int rowCount) {
			matrix = new CellsMatrix<CellInfo>(columnCount, rowCount);
			for (int cn = 0; cn < columnCount; cn++) {
				for (int rn = 0; rn < rowCount; rn++) {
					if (lst[rn].Count <= cn) continue;

					DataCell cell = new DataCell { Text = lst[rn][cn] };
					if (!String.IsNullOrEmpty(cell.Text)) {
						CellDisplaySettings col_settings = new CellDisplaySettings();
						AddToMatrix(cn, rn, new CellInfo(cell.Text, col_settings));
					}
				}
			}
			InvalidateVisual();
			if (SpreadSheetFetched != null) SpreadSheetFetched(this, new EventArgs());
		}
		/// <summary>
		/// The old text is read only when a change handler is attached; a missing cell counts as
		/// "". A null value is stored as given and reported as "".
		/// </summary>
		public void AddToMatrix(int column, int row, CellInfo value) {
			String oldValue = null;
			// BeforeCellValueChange is only a notification: nothing checks a result, so it cannot
			// veto the write.
			if (BeforeCellValueChange != null || OnCellValueChange != null) {
				CellInfo oldInfo = matrix[column, row];
				oldValue = oldInfo != null ? oldInfo.Text : "";
			}

			if (BeforeCellValueChange != null) {
				BeforeCellValueChange(this, new CellValueChangeEventArgs { Cell = new SPoint(column, row), oldValue = oldValue, newValue = value != null ? value.Text : "" });
			}

			matrix[column, row] = value;

			// Only grows the extent; shrinking needs RemoveFromMatrix or a GetMax recount.
			if (column > _matrixMaxCell.column) _matrixMaxCell.column = column;
			if (row > _matrixMaxCell.row) _matrixMaxCell.row = row;

			if (OnCellValueChange != null) {
				OnCellValueChange(this, new CellValueChangeEventArgs { Cell = new SPoint(column, row), oldValue = oldValue, newValue = value != null ? value.Text : "" });
			}
		}

		/// <summary>
		/// Events mirror AddToMatrix with newValue "". The extent is recounted on every call, so
		/// loops that remove many cells pay that cost per cell.
		/// </summary>
		public void RemoveFromMatrix(int column, int row) {
			String oldValue = null;

			if (BeforeCellValueChange != null || OnCellValueChange != null) {
				CellInfo oldInfo = matrix[column, row];
				oldValue = oldInfo != null ? oldInfo.Text : "";
			}

			if (BeforeCellValueChange != null) {
				BeforeCellValueChange(this, new CellValueChangeEventArgs { Cell = new SPoint(column, row), oldValue = oldValue, newValue = "" });
			}

			matrix.RemoveAt(column, row);
			_matrixMaxCell = matrix.GetMax();

			if (OnCellValueChange != null) {
				OnCellValueChange(this, new CellValueChangeEventArgs { Cell = new SPoint(column, row), oldValue = oldValue, newValue = "" });
			}
		}

		public CellInfo GetCellFromMatrix(int column, int row) {
			return matrix[column, row];
		}

		/// <summary>
		/// Returns a text-only snapshot keyed by column and sorted, leaving out null or empty
		/// cells; changes to it do not reach the grid.
		/// </summary>
		public SortedDictionary<int, String> GetRowFromMatrix(int row) {
			SortedDictionary<int, String> sortedDictionary = new SortedDictionary<int, String>();
			Dictionary<int, CellInfo> value = matrix.GetRow(row);
			foreach (KeyValuePair<int, CellInfo> obj in value) {
				if (obj.Value != null && !String.IsNullOrEmpty(obj.Value.Text))
					sortedDictionary.Add(obj.Key, obj.Value.Text);
			}
			return sortedDictionary;
		}

		public SortedDictionary<int, String> GetColumnFromMatrix(int column) {
			SortedDictionary<int, String> sortedDictionary = new SortedDictionary<int, String>();
			Dictionary<int, CellInfo> value = matrix.GetColumn(column);
			foreach (KeyValuePair<int, CellInfo> obj in value) {
				if (obj.Value != null && !String.IsNullOrEmpty(obj.Value.Text))
					sortedDictionary.Add(obj.Key, obj.Value.Text);
			}
			return sortedDictionary;
		}

		/// <summary>
		/// Reduced form of the fetch conversion: no section-end marks and no schema element built
		/// from flat fields. Null or empty cells are skipped.
		/// </summary>
		protected void TST_AddDataCell(DataCell s, int col, int row) {
			if (s == null || String.IsNullOrEmpty(s.Text)) return;
			CellDisplaySettings col_settings = new CellDisplaySettings();
			if (s.IsComplex) {
				col_settings.XML_complex = true;
				col_settings.XML_sectionStart = true;
			} // здесь начинается сложный объект
			if (s.IsParameter) {
				col_settings.XML_isparameter = true;
			}
			if (s.Deep > 0) col_settings.XML_deep = s.Deep;

			col_settings.XSD_settings = s.xsd_element;

			AddToMatrix(col, row, new CellInfo(s.Text, col_settings));
		}

		/// <summary>
		/// This shifts matrix rows and row metrics together, so per-row heights, hidden flags and
		/// backgrounds stay with their data. The hidden cache must be rebuilt after the shift.
		/// do_silent skips both the redraw and the OnRowInserted events. Without autoTranslate only
		/// the texts of the dataset go in, not the cell settings built from its cells; disabled rows
		/// cannot be edited.
		/// </summary>
		public void InsertRow(int indexOfNewRow, List<DataCell> dataset = null, int howMany = 1, bool do_silent = false, bool autoTranslate = true, bool disabled = false) {
			// Matrix and row metrics shift together so per-row settings stay with their data.
			matrix.InsertRow(indexOfNewRow, howMany);
			MetricRows.InsertItem(indexOfNewRow, howMany);
			if (dataset != null) {
				// Item i of the dataset goes to column i, and the same dataset is written into
				// every inserted row when howMany is more than 1.
				for (int j = 0; j < howMany; j++) for (int i = 0; i < dataset.Count; i++)
						if (autoTranslate) TST_AddDataCell(dataset[i], i, indexOfNewRow + j);
						else if (dataset[i] != null && !String.IsNullOrEmpty(dataset[i].Text)) AddToMatrix(i, indexOfNewRow + j, new CellInfo(dataset[i].Text, null));
			}
			if (disabled)
				for (int j = 0; j < howMany; j++) MetricRows.DisableEdit(indexOfNewRow + j);
			MetricRows.RefreshHiddenList();

			_matrixMaxCell = matrix.GetMax();

			if (!do_silent) {
				this.InvalidateVisual();

				if (OnRowInserted != null)
					for (int i = 0; i < howMany; i++) OnRowInserted(this, new CellEditEventArgs { Point = new SPoint(-1, indexOfNewRow + i) });
			}
		}

		/// <summary>
		/// The requested index may be moved by SetSettingsForInsertCell before the row is actually
		/// inserted; the row gets a fixed background and a native-code marker in column 0.
		/// </summary>
		public void InsertRowForNative(int indexOfNewRow, bool isOutside = false, bool offsetDeep = false, bool insideForEach = false) {
			//Settings cell
			CellDisplaySettings settings = new CellDisplaySettings();

			//Setting offset
			int newPosition = indexOfNewRow;
			// newPosition is the index the settings were taken from and is passed on to
			// CreateNativeElement.
			SetSettingsForInsertCell(ref indexOfNewRow, ref newPosition, ref settings, isOutside, offsetDeep);

			matrix.InsertRow(indexOfNewRow, 1);
			MetricRows.InsertItem(indexOfNewRow, 1);

			// Устнавливаем фон.
			MetricRows.SetBackground(indexOfNewRow, new SolidColorBrush(Color.FromRgb(248, 243, 43)));

			//Create native code
			CreateNativeElement(indexOfNewRow, newPosition, settings, insideForEach);
			// Focus is reset directly on the field, bypassing the setter, so no scrolling,
			// selection reset or OnFocusPointChange happens.
			_focusPoint = new SPoint();
			//Возникла проблема с RemoveRow => так как вставка происходит не в конец, то нужно найти максимальное кол-во строк
			if (String.IsNullOrEmpty(matrix[0, matrix.GetMax().row].Text)) RemoveRow(matrix.GetMax().row);

			// If the last data row has an empty column 0 it is removed, which raises OnRowRemoved.
			MetricRows.RefreshHiddenList();
			_matrixMaxCell = matrix.GetMax();
			this.InvalidateVisual();
		}

		/// <summary>
		/// Chooses depth, schema settings and final position for a native-code row. At the end of
		/// the data, or on a row without settings, only the previous row's depth is copied, so the
		/// index must be at least 1.
		/// </summary>
		private void SetSettingsForInsertCell(ref int indexOfNewRow, ref int newPosition, ref CellDisplaySettings settings, Boolean isOutside, Boolean autoOffsetDeep) {
			//Если в конце - то только deep
			if (indexOfNewRow >= matrix.GetMax().row || matrix[0, indexOfNewRow].Settings == null) {
				settings.XML_deep = matrix[0, indexOfNewRow - 1].Settings.XML_deep;
				settings.XSD_settings = new NodeElement();
			} else { //Если нет, то есть еще выбор
				// Outside placement sets depth 0 and moves the row after the last data row, or
				// onto it when its column 0 is empty.
				if (isOutside) {
					int row;

					row = matrix.GetMax().row;
					if (!String.IsNullOrEmpty(matrix[0, row].Text)) row += 1;


					settings.XML_deep = 0;
					settings.XSD_settings = new NodeElement();
					indexOfNewRow = row;
				} else {
					// Inside placement copies depth and the schema path, name, scope, expression
					// and schema from column 0 of the current row into a new NodeElement, so later
					// edits do not touch the original.
					settings.XML_deep = matrix[0, indexOfNewRow].Settings.XML_deep;
					settings.XSD_settings = new NodeElement();
					settings.XSD_settings.Path = matrix[0, indexOfNewRow].Settings.XSD_settings.Path;
					settings.XSD_settings.Name = matrix[0, indexOfNewRow].Settings.XSD_settings.Name;
					settings.XSD_settings.Scope = matrix[0, indexOfNewRow].Settings.XSD_settings.Scope;
					settings.XSD_settings.Expression = matrix[0, indexOfNewRow].Settings.XSD_settings.Expression;
					settings.XSD_settings.ElementSchema = matrix[0, indexOfNewRow].Settings.XSD_settings.ElementSchema;
				}
			}

			// Walks up from the last row to the first with depth at least the target's and places
			// the new row just after it. Example: depths [0,1,2,2,1,0] and target 2 (depth 2):
			// rows 5 and 4 are shallower, row 3 matches and has text, so the new row goes to 4
			// with depth 2.
			if (autoOffsetDeep) {
				int i = matrix.GetMax().row;
				int maxDeep = matrix[0, i].Settings.XML_deep;
				int end = matrix[0, indexOfNewRow].Settings.XML_deep;
				while (maxDeep < end) {
					i--;
					maxDeep = matrix[0, i].Settings.XML_deep;
				}
				if (!String.IsNullOrEmpty(matrix[0, i].Text)) i += 1;
				settings.XML_deep = end;
				indexOfNewRow = i;
			}
		}

		/// <summary>
		/// Writes column 0 and column 4 directly into the matrix, so no value-change events fire
		/// and the extent is not updated here.
		/// </summary>
		private void CreateNativeElement(int row, int posIsSettings, CellDisplaySettings settings = null, Boolean insideForEach = false) {
			String nameOfNativeCode = insideForEach ? "NativeCodeInside" : "NativeCode";

			// The suffix is the count of existing markers: none gives "[NativeCode]", one gives
			// "[NativeCode1]". The prefix test also counts the "Inside" form, and the new row's
			// empty column 0 is not counted.
			String indexNativeCode = GetIndexForNativeCode();

			//new line
			matrix[4, row] = new CellInfo("Native code" + (insideForEach ? " will be genereted inside ForEach" : ""), null);
			// When settings are passed, that same object is attached to the cell, not a copy.
			matrix[0, row] = new CellInfo("[" + nameOfNativeCode + indexNativeCode + "]", settings != null ? settings : matrix[0, posIsSettings].Settings);

			//XSD_Setting
			if (matrix[0, row].Settings.XSD_settings == null) matrix[0, row].Settings.XSD_settings = new NodeElement();
			matrix[0, row].Settings.XSD_settings.Expression = "";
			matrix[0, row].Settings.XSD_settings.Name = "[" + nameOfNativeCode + indexNativeCode + "]";
			string path = matrix[0, row].Settings.XSD_settings.Path;
			// The path keeps everything up to its last "/" and gets the marker name plus "[1]".
			// Example: "a/b/c" with suffix 1 becomes "a/b/NativeCode1[1]".
			if (!string.IsNullOrEmpty(path)) {
				matrix[0, row].Settings.XSD_settings.Path = path.Substring(0, path.LastIndexOf("/") + 1) + nameOfNativeCode + indexNativeCode + "[1]";
			}
			// Every native-code cell gets its own "nativeElement" XML element.
			matrix[0, row].Settings.XSD_settings.xmlElement = new XElement("nativeElement");
		}

		/// <summary>
		/// Returns true when column 0 of the row carries the native-code marker.
		/// </summary>
		public Boolean CheckToOnNativeElement(int row) {
			if (matrix[0, row].Text.StartsWith("[NativeCode")) return true;
			return false;
		}

		/// <summary>
		/// Counts marker rows from 0 to the last used row; a count of 0 gives "", so the first
		/// marker has no number.
		/// </summary>
		public String GetIndexForNativeCode() {
			String result = "";

			int totalNatCode = 0;

			//count how many
			for (int i = 0; i < matrix.GetMax().row + 1; i++) {
				if (matrix[0, i].Text.StartsWith("[NativeCode")) totalNatCode += 1;
			}

			if (totalNatCode != 0) result = Convert.ToString(totalNatCode);

			return result;
		}

		/// <summary>
		/// Indexes equal to Limit pass the bounds check because it uses &gt;.
		/// </summary>
		public void SwapRows(int firstRow, int secondRow) {
			if (firstRow < 0 || (MetricRows.Limit > 0 && firstRow > MetricRows.Limit)) return;
			if (secondRow < 0 || (MetricRows.Limit > 0 && secondRow > MetricRows.Limit)) return;

			// A row with no defined metric receives a fresh LineMetric, so swapping with a default
			// row resets the other row to defaults.
			LineMetric firstMetric;
			if (MetricRows.GetDefinedMetrics().ContainsKey(firstRow)) firstMetric = MetricRows.GetDefinedMetrics()[firstRow];
			else firstMetric = new LineMetric();

			LineMetric secondMetric;
			if (MetricRows.GetDefinedMetrics().ContainsKey(secondRow)) secondMetric = MetricRows.GetDefinedMetrics()[secondRow];
			else secondMetric = new LineMetric();


			MetricRows.SetDefinedMetric(firstRow, secondMetric);
			MetricRows.SetDefinedMetric(secondRow, firstMetric);


			// Both rows are copied into new dictionaries before either SetRow call, so the second
			// write does not see the first. No value-change events are raised.
			var firstRowList = matrix.GetRow(firstRow).Select(x => x).ToDictionary(x => x.Key, x => x.Value);
			var secondRowLIst = matrix.GetRow(secondRow).Select(x => x).ToDictionary(x => x.Key, x => x.Value);

			matrix.SetRow(secondRow, firstRowList);
			matrix.SetRow(firstRow, secondRowLIst);

			this.InvalidateVisual();
		}

		/// <summary>
		/// Dataset item i goes to row i of the new column through TST_AddDataCell, which raises the
		/// value-change events.
		/// </summary>
		public void InsertColumn(int indexOfNewColumn, List<DataCell> dataset = null) {
			matrix.InsertColumn(indexOfNewColumn, 1);
			MetricCols.InsertItem(indexOfNewColumn, 1);
			this.InvalidateVisual();
			if (dataset != null) {
				for (int i = 0; i < dataset.Count; i++)
					TST_AddDataCell(dataset[i], indexOfNewColumn, i);
			}
			MetricCols.RefreshHiddenList();

			_matrixMaxCell = matrix.GetMax();
			this.InvalidateVisual();
		}

		/// <summary>
		/// Later rows shift up by one; OnRowRemoved reports the removed index with column -1.
		/// </summary>
		public void RemoveRow(int rowIdx) {
			matrix.RemoveRow(rowIdx);
			MetricRows.RemoveItem(rowIdx);
			_matrixMaxCell = matrix.GetMax();

			MetricRows.RefreshHiddenList();
			this.InvalidateVisual();

			if (OnRowRemoved != null) OnRowRemoved(this, new CellEditEventArgs { Point = new SPoint(-1, rowIdx) });
		}

		public void RemoveColumn(int columnIdx) {
			matrix.RemoveColumn(columnIdx);
			MetricCols.RemoveItem(columnIdx);
			_matrixMaxCell = matrix.GetMax();

			MetricCols.RefreshHiddenList();
			this.InvalidateVisual();
		}

		/// <summary>
		/// Each cell goes through RemoveFromMatrix, so each raises the before and after
		/// value-change events.
		/// </summary>
		public void ClearRow(int rowIdx) {
			for (int c = 0; c <= _matrixMaxCell.column; c++) {
				RemoveFromMatrix(c, rowIdx);
			}

			_matrixMaxCell = matrix.GetMax();
			this.InvalidateVisual();
		}

		public void ClearColumn(int colIdx) {
			for (int r = 0; r <= _matrixMaxCell.row; r++) {
				RemoveFromMatrix(colIdx, r);
			}

			_matrixMaxCell = matrix.GetMax();
			this.InvalidateVisual();
		}

		/// <summary>
		/// Cells are removed one by one first so listeners see every deletion, then a fresh empty
		/// matrix replaces the old one. Metrics are kept.
		/// </summary>
		public void ClearMatrix() {
			for (int c = 0; c <= _matrixMaxCell.column; c++) {
				ClearColumn(c);
			}

			matrix = new CellsMatrix<CellInfo>();
			_matrixMaxCell = matrix.GetMax();
			this.InvalidateVisual();
		}

		public void ClearAllMetrics() {
			MetricCells.Clear();
			MetricRows.Clear();
			MetricCols.Clear();
			InvalidateVisual();
		}

		/// <summary>
		/// Clears row and column metrics but not MetricCells; the focus is cleared through the
		/// setter, so OnFocusPointChange fires.
		/// </summary>
		public void Clear() {
			MetricRows.Clear();
			MetricCols.Clear();

			ClearMatrix();
			FocusPoint = new SPoint(-1, -1);

			InvalidateVisual();
		}

		/// <summary>
		/// Goes through the setter, so the selection is cleared and OnFocusPointChange fires.
		/// </summary>
		public void ClearGridSelection() {
			FocusPoint = new SPoint(-1, -1);
			InvalidateVisual();
		}

		/// <summary>
		/// Writes the field directly: no event, and any selection stays.
		/// </summary>
		public void ClearGridSelectionSilently() {
			_focusPoint = new SPoint(-1, -1);
			InvalidateVisual();
		}
		private void ResetMetricsVisibilityCache() {
			MetricRows.HiddenList.Clear();
			MetricCols.HiddenList.Clear();
		}

		/// <summary>
		/// Precedence for checkbox values: the cell, then the column, then the row. The first
		/// explicit True returns that level's value and the first explicit False returns null; an
		/// undefined level falls through.
		/// </summary>
		public String GetCheckBoxCheckedValue_Merged(int row, int col) {
			if (MetricCells != null) {
				CellMetric.CheckBoxEnabledValues_Cell isCheckBoxEnabledToCell = MetricCells.IsCheckBoxEnableToCell(row, col);
				if (isCheckBoxEnabledToCell == CellMetric.CheckBoxEnabledValues_Cell.True) {
					// Cell-level value getters take (column, row), unlike IsCheckBoxEnableToCell,
					// which takes (row, column).
					return MetricCells.GetCheckBoxCheckedValue(col, row);
				} else if (isCheckBoxEnabledToCell == CellMetric.CheckBoxEnabledValues_Cell.False) {
					return null;
				}
			}

			if (MetricCols != null) {
				LineMetric.CheckBoxEnabledValues_Line isCheckboxEnabled1 = MetricCols.IsCheckboxEnable(col);
				if (isCheckboxEnabled1 == LineMetric.CheckBoxEnabledValues_Line.True) {
					return MetricCols.GetCheckBoxCheckedValue(col);
				} else if (isCheckboxEnabled1 == LineMetric.CheckBoxEnabledValues_Line.False) {
					return null;
				}
			}

			if (MetricRows != null) {
				LineMetric.CheckBoxEnabledValues_Line isCheckboxEnabled1 = MetricRows.IsCheckboxEnable(row);
				if (isCheckboxEnabled1 == LineMetric.CheckBoxEnabledValues_Line.True) {
					return MetricRows.GetCheckBoxCheckedValue(row);
				} else if (isCheckboxEnabled1 == LineMetric.CheckBoxEnabledValues_Line.False) {
					return null;
				}
			}

			return null;
		}
		public String GetCheckBoxUnCheckedValue_Merged(int row, int col) {
			if (MetricCells != null) {
				CellMetric.CheckBoxEnabledValues_Cell isCheckBoxEnabledToCell = MetricCells.IsCheckBoxEnableToCell(row, col);
				if (isCheckBoxEnabledToCell == CellMetric.CheckBoxEnabledValues_Cell.True) {
					return MetricCells.GetCheckBoxUnCheckedValue(col, row);
				} else if (isCheckBoxEnabledToCell == CellMetric.CheckBoxEnabledValues_Cell.False) {
					return null;
				}
			}

			if (MetricCols != null) {
				LineMetric.CheckBoxEnabledValues_Line isCheckboxEnabled1 = MetricCols.IsCheckboxEnable(col);
				if (isCheckboxEnabled1 == LineMetric.CheckBoxEnabledValues_Line.True) {
					return MetricCols.GetCheckBoxUnCheckedValue(col);
				} else if (isCheckboxEnabled1 == LineMetric.CheckBoxEnabledValues_Line.False) {
					return null;
				}
			}

			if (MetricRows != null) {
				LineMetric.CheckBoxEnabledValues_Line isCheckboxEnabled1 = MetricRows.IsCheckboxEnable(row);
				if (isCheckboxEnabled1 == LineMetric.CheckBoxEnabledValues_Line.True) {
					return MetricRows.GetCheckBoxUnCheckedValue(row);
				} else if (isCheckboxEnabled1 == LineMetric.CheckBoxEnabledValues_Line.False) {
					return null;
				}
			}

			return null;
		}
		/// <summary>
		/// Same precedence as the value getters. Example: cell undefined, column True, row False
		/// gives true, because the column is asked first.
		/// </summary>
		public Boolean IsCheckBoxEnabledForCell(int row, int col) {
			if (MetricCells != null) {
				CellMetric.CheckBoxEnabledValues_Cell isCheckBoxEnabledToCell = MetricCells.IsCheckBoxEnableToCell(row, col);
				if (isCheckBoxEnabledToCell == CellMetric.CheckBoxEnabledValues_Cell.True) {
					return true;
				} else if (isCheckBoxEnabledToCell == CellMetric.CheckBoxEnabledValues_Cell.False) {
					return false;
				}
			}

			if (MetricCols != null) {
				LineMetric.CheckBoxEnabledValues_Line isCheckboxEnabled1 = MetricCols.IsCheckboxEnable(col);
				if (isCheckboxEnabled1 == LineMetric.CheckBoxEnabledValues_Line.True) {
					return true;
				} else if (isCheckboxEnabled1 == LineMetric.CheckBoxEnabledValues_Line.False) {
					return false;
				}
			}

			if (MetricRows != null) {
				LineMetric.CheckBoxEnabledValues_Line isCheckboxEnabled1 = MetricRows.IsCheckboxEnable(row);
				if (isCheckboxEnabled1 == LineMetric.CheckBoxEnabledValues_Line.True) {
					return true;
				} else if (isCheckboxEnabled1 == LineMetric.CheckBoxEnabledValues_Line.False) {
					return false;
				}
			}

			return false;
		}

		/// <summary>
		/// Same cell, column, row precedence as the checkbox test, applied to the enum-box flags.
		/// </summary>
		public Boolean IsEnumBoxEnabledForCell(int row, int col) {
			if (MetricCells != null) {
				CellMetric.EnumBoxEnabledValues_Cell isCheckBoxEnabledToCell = MetricCells.IsEnumBoxEnableToCell(row, col);
				if (isCheckBoxEnabledToCell == CellMetric.EnumBoxEnabledValues_Cell.True) {
					return true;
				} else if (isCheckBoxEnabledToCell == CellMetric.EnumBoxEnabledValues_Cell.False) {
					return false;
				}
			}

			if (MetricCols != null) {
				LineMetric.EnumBoxEnabledValues_Line isCheckboxEnabled1 = MetricCols.IsEnumBoxEnable(col);
				if (isCheckboxEnabled1 == LineMetric.EnumBoxEnabledValues_Line.True) {
					return true;
				} else if (isCheckboxEnabled1 == LineMetric.EnumBoxEnabledValues_Line.False) {
					return false;
				}
			}

			if (MetricRows != null) {
				LineMetric.EnumBoxEnabledValues_Line isCheckboxEnabled1 = MetricRows.IsEnumBoxEnable(row);
				if (isCheckboxEnabled1 == LineMetric.EnumBoxEnabledValues_Line.True) {
					return true;
				} else if (isCheckboxEnabled1 == LineMetric.EnumBoxEnabledValues_Line.False) {
					return false;
				}
			}

			return false;
		}

		/// <summary>
		/// The pass measures the window, updates ViewportSize, prepares cells, then paints grid,
		/// backgrounds, checkboxes, text, selection, focus frame and headers into one DrawingVisual
		/// that is clipped and frozen.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext) {
			base.OnRender(drawingContext);

			// While suspended, only the base render runs.
			if (isIvalidateVisualSuspended) return;

			double mx_max = this.ActualWidth - RowsTitlesWidthRight;
			double my_max = this.ActualHeight;

			Boolean isShort = false;

			SPoint fromPoint = ViewportPoint;
			SPoint toPoint = fromPoint;

			// Holds the left x of each column started before the right edge, so the last one may
			// be partly visible. When a limit stops the loop it also holds the right edge of the
			// last column.
			List<double> colLefts_x = new List<double>();

			// создаем и размещаем заголовки столбцов
			double w = RowsTitlesWidthLeft;
			while (w < mx_max) {
				colLefts_x.Add(w);
				// At the limit the right edge of the last column becomes the new right bound, so
				// grid lines stop there.
				if (MetricCols.Limit != 0 && toPoint.column + 1 >= MetricCols.Limit + 1) { mx_max = w; isShort = true; break; }
				w += MetricCols.GetWidth(toPoint.column, DefaultMetricCol);
				toPoint.column++;
			}



			List<double> rowTops_y = new List<double>();

			// создаем и размещаем заголовки строк
			double h = ColsTitlesHeight;
			while (h < my_max) {
				rowTops_y.Add(h);
				if (MetricRows.Limit != 0 && toPoint.row + 1 >= MetricRows.Limit + 1) { my_max = h; isShort = true; break; }
				h += MetricRows.GetHeight(toPoint.row, DefaultMetricRow);
				toPoint.row++;
			}

			// With a limit, ViewportSize is measured as if no limit existed, so the reported size
			// and MaxViewportPoint reflect the full control area.
			if (isShort) {
				double max_mx = this.ActualWidth - RowsTitlesWidthRight;
				double max_my = this.ActualHeight;
				SPoint last_viewport_AbsSize = fromPoint;

				double w_c1 = RowsTitlesWidthLeft;
				while (w_c1 < max_mx) {
					w_c1 += MetricCols.GetWidth(last_viewport_AbsSize.column, DefaultMetricCol);
					last_viewport_AbsSize.column = last_viewport_AbsSize.column + 1;
				}

				double h_c1 = ColsTitlesHeight;
				while (h_c1 < max_my) {
					h_c1 += MetricRows.GetHeight(last_viewport_AbsSize.row, DefaultMetricRow);
					last_viewport_AbsSize.row = last_viewport_AbsSize.row + 1;
				}
				int c_ = last_viewport_AbsSize.column - fromPoint.column;
				int r_ = last_viewport_AbsSize.row - fromPoint.row;

				ViewportSize = new SPoint(c_, r_);
			} else {
				ViewportSize = new SPoint(toPoint.column - fromPoint.column, toPoint.row - fromPoint.row);
			}



			/*Для установки данных грида*/
			List<CellInfo> cellsToDraw = new List<CellInfo>((toPoint.row - fromPoint.row + 1) * (toPoint.column - fromPoint.column + 1));
			// Only the visible range is scanned; rows or columns with no data and hidden lines are
			// skipped before any cell is read.
			for (int row = fromPoint.row; row < toPoint.row; row++) {
				if (!matrix.IsRowNotEmpty(row)) continue;
				if (MetricRows.IsHidden(row)) continue;
				for (int column = fromPoint.column; column < toPoint.column; column++) {
					if (!matrix.IsColumnNotEmpty(column)) continue;
					if (MetricCols.IsHidden(column)) continue;

					CellInfo cell = matrix[column, row];
					if (cell != null) {

						cell.IsXMLEnabled = MetricCols.IsXMLModeEnabled(column);

						double my = MetricRows.GetHeight(row, DefaultMetricRow);
						double mx = MetricCols.GetWidth(column, DefaultMetricCol);
						int j = 1;
						// Text wider than its cell spills into following columns while they are
						// empty. It stops at a column with text or at the column right of the
						// focus, and NeedMask is set when it spilled.
						while (cell.ActualWidth > mx - 4) {
							if (matrix.Contains(column + j, row) && !(String.IsNullOrEmpty(matrix[column + j, row].Text)) || FocusPoint.row == row && FocusPoint.column == column + 1) break;
							mx += MetricCols.GetWidth(column + j, DefaultMetricCol);
							j++;
						}
						if (j > 1) cell.NeedMask = true;

						// Checkbox cells drop their formatted text and use the grid background
						// colour, so the value is not painted visibly under the box.
						if (IsCheckBoxEnabledForCell(row, column)) {
							cell._formattedText = null; // 1)  подставляем значение
							cell.Settings.Forecolor = GridStyle._brush_grid_bg; // 2) и устанавливаем цвет стандартным образом
						}

						if (cell.Settings.With_Error) {
							cell.Settings.Forecolor = Brushes.Crimson;
						}

						// Text box: 3 px in from the left line, 1 px down, widened by any spill,
						// with 4 px and 5 px trimmed from width and height.
						cell.rectangle = new Rect(new Point(colLefts_x[column - fromPoint.column] + 3, rowTops_y[row - fromPoint.row] + 1), new Size(mx - 4, my - 5));


						//XSD_PATCH.
						cell.Settings.IsSetRepeat = MetricCells.GetIsRepeat(row, column);


						cellsToDraw.Add(cell);
					}
				}
			}

			// Display formatting with ClearType for the grid text.
			DrawingVisual dv = new DrawingVisual();
			TextOptions.SetTextFormattingMode(dv, TextFormattingMode.Display);
			TextOptions.SetTextRenderingMode(dv, TextRenderingMode.ClearType);
			using (DrawingContext dc = dv.RenderOpen()) {
				/* Рисуем линии сетки */
				for (int i = 1; i < rowTops_y.Count; i++) {
					// Each row's own background fills the row before its bottom grid line is
					// drawn; a zero-height (hidden) row draws nothing.
					if (rowTops_y[i] > rowTops_y[i - 1]) {

						/* Заливка фона */
						Brush background_brush = MetricRows.GetBackground(fromPoint.row + i - 1, Brushes.Transparent);
						if (background_brush != Brushes.Transparent) {
							dc.DrawRectangle(background_brush, GridStyle._pen_transaprent, new Rect(new Point(RowsTitlesWidthLeft + 1, rowTops_y[i - 1] + 1), new Point(mx_max, rowTops_y[i])));
						}

						dc.DrawLine(GridStyle._pen_grid_line, new Point(0.5, rowTops_y[i] + 0.5), new Point(mx_max + 0.5, rowTops_y[i] + 0.5));

						if (i == rowTops_y.Count - 1) {

							/* Заливка фона xsd_row_expression */
							background_brush = MetricRows.GetBackground(fromPoint.row + i, Brushes.Transparent);
							if (background_brush != Brushes.Transparent) {
								dc.DrawRectangle(background_brush, GridStyle._pen_transaprent, new Rect(new Point(RowsTitlesWidthLeft + 1, rowTops_y[i] + 1), new Point(mx_max, rowTops_y[i] + MetricRows.GetHeight(toPoint.row - 1, RowsTitlesWidthLeft))));
							}
						}
					}


				}
				// Vertical grid lines run the full height, skipping hidden, zero-width columns.
				for (int i = 1; i < colLefts_x.Count; i++) {
					if (colLefts_x[i] > colLefts_x[i - 1])
						dc.DrawLine(GridStyle._pen_grid_line, new Point(colLefts_x[i] + 0.5, 0.5), new Point(colLefts_x[i] + 0.5, my_max + 0.5));
				}



				// Collects the per-cell metrics of visible cells once so backgrounds and
				// checkboxes are drawn per defined cell rather than per screen cell.
				Dictionary<Tuple<int, int>, CellMetric> showed_xsd_cells = new Dictionary<Tuple<int, int>, CellMetric>();
				for (int row = fromPoint.row; row < toPoint.row; row++) {
					for (int column = fromPoint.column; column < toPoint.column; column++) {
						CellMetric d;
						if (MetricCells.GetDefinedMetrics().TryGetValue(CellMetrics.ToCellIndex(row, column), out d)) {
							showed_xsd_cells.Add(new Tuple<int, int>(row, column), d);
						}
					}
				}

				foreach (var key_val in showed_xsd_cells) {
					Tuple<int, int> index = key_val.Key;
					int row = index.Item1, column = index.Item2;

					Brush background_brush = (key_val.Value.background == null) ? Brushes.Transparent : key_val.Value.background;
					if (background_brush != Brushes.Transparent) {
						if (rowTops_y.Count > (row - fromPoint.row) && (row - 1 - fromPoint.row) >= 0)
							if (colLefts_x.Count > (column - fromPoint.column) && (column - 1 - fromPoint.column) >= 0) {
								dc.DrawRectangle(background_brush, GridStyle._pen_transaprent, new Rect(new Point(colLefts_x[column - 1 - fromPoint.column] + 0.5, rowTops_y[row - 1 - fromPoint.row] + 1), new Point(colLefts_x[column - fromPoint.column] + 0.5, rowTops_y[row - fromPoint.row])));

							}
					}

					// DrawCheckBox takes 1-based indexes, hence column+1 and row+1.
					if (!MetricRows.IsHidden(row)) {
						/* Устанавливаем чек-боксы для строк */
						if (IsCheckBoxEnabledForCell(row, column)) {
							CellInfo cell = GetCellFromMatrix(column, row);

							// Устанавливаем Галочку - ставим флаг checked = true; Иначе - отменяем - ставим флаг checked = false;
							if (cell != null && cell.Text == GetCheckBoxCheckedValue_Merged(row, column)) {
								DrawCheckBox(dc, column + 1, row + 1, true, colLefts_x, rowTops_y, fromPoint);
							} else {
								DrawCheckBox(dc, column + 1, row + 1, false, colLefts_x, rowTops_y, fromPoint);
							}
						}
					}
				}

				// Glyphs are built in parallel since each touches only its own cell; drawing stays
				// on this thread because a DrawingContext is not thread-safe.
				System.Threading.Tasks.Parallel.For(0, cellsToDraw.Count, i => {
					cellsToDraw[i].MakeGlyph();
				});
				// Only cells flagged NeedCrop are painted here, using their prepared clipped
				// drawing.
				for (int i = 0; i < cellsToDraw.Count; i++) {
					if (cellsToDraw[i].NeedCrop) {
						/* Рисуем обрезанное содержимое, если требуется */
						dc.DrawDrawing(cellsToDraw[i].CellCrop);
					}
				}

				//Выделяем мультивыделение
				if (_multiSelectionRect != Rect.Empty) {
					// Selection and window are intersected in cell units, then converted to
					// pixels.
					Rect visibleRect = _multiSelectionRect;
					Rect viewPortRect = new Rect(new Point(fromPoint.column, fromPoint.row), new Point(toPoint.column, toPoint.row));

					Rect intersectRect = Rect.Intersect(visibleRect, viewPortRect);

					if (intersectRect != Rect.Empty) {
						// Heights and widths of non-hidden lines are summed, inclusive of Bottom
						// and Right. Example: rows 3..5 and columns 1..2 at 21 px and 64 px give a
						// 128 by 63 rectangle.
						double hi = 0;
						for (int i = (int)intersectRect.Top; i <= (int)intersectRect.Bottom; i++) if (!MetricRows.IsHidden(i))
								hi += MetricRows.GetHeight(i, DefaultMetricRow);

						double wi = 0;
						for (int j = (int)intersectRect.Left; j <= (int)intersectRect.Right; j++) if (!MetricCols.IsHidden(j))
								wi += MetricCols.GetWidth(j, DefaultMetricCol);

						Rect multiSelectionArea = new Rect(new Point(colLefts_x[(int)intersectRect.Left - fromPoint.column] + 0.5, rowTops_y[(int)intersectRect.Top - fromPoint.row] + 0.5), new Size(wi, hi));

						dc.DrawRectangle(GridStyle._brush_multiselected_bg, GridStyle._pen_multiselected, multiSelectionArea);
					}
				}

				/* Устанавливаем фокусную ячейку */
				_focusPointRectangle = new Rect(new Size(0, 0));
				// When the focus is the last listed line, its far edge comes from the last line's
				// size because no next left or top edge was stored.
				if (IsCellInArea(FocusPoint, new SPointPair(fromPoint, toPoint))) {
					int fp_col = FocusPoint.column - fromPoint.column;
					int fp_row = FocusPoint.row - fromPoint.row;
					if (fp_col < colLefts_x.Count && fp_row < rowTops_y.Count) {
						double col_x_1;
						if (fp_col + 1 < colLefts_x.Count) col_x_1 = colLefts_x[fp_col + 1];
						else col_x_1 = colLefts_x[fp_col] + MetricCols.GetWidth(toPoint.column - 1, DefaultMetricCol);

						double row_y_1;
						if (fp_row + 1 < rowTops_y.Count) row_y_1 = rowTops_y[fp_row + 1];
						else row_y_1 = rowTops_y[fp_row] + MetricRows.GetHeight(toPoint.row -1, DefaultMetricRow);

						_focusPointRectangle = new Rect(new Point(colLefts_x[fp_col] + 0.5, rowTops_y[fp_row] + 0.5), new Point(col_x_1 + 0.5, row_y_1 + 0.5));
						dc.DrawRectangle(Brushes.Transparent, GridStyle._pen_cell_selected, _focusPointRectangle);
					}
				}
				/* Устанавливаем фокусную ячейку */

				//Рисуем шапку по столбцам
				if (RowsTitlesWidthLeft > 0) dc.DrawRectangle(GridStyle._brush_rowheader_bg, GridStyle._pen_headers_stroke, new Rect(new Point(0.5, 0.0 + ColsTitlesHeight + 0.5), new Size(RowsTitlesWidthLeft, this.ActualHeight - ColsTitlesHeight)));
				if (RowsTitlesWidthRight > 0) dc.DrawRectangle(GridStyle._brush_rowheader_bg, GridStyle._pen_headers_stroke, new Rect(new Point(this.ActualWidth - RowsTitlesWidthRight + 0.5, 0.0 + ColsTitlesHeight + 0.5), new Size(RowsTitlesWidthRight - 1, this.ActualHeight - ColsTitlesHeight)));
				if (rowTops_y.Count == 1) {
					if (RowsTitlesWidthLeft > 0) {
						var rectangle = new Rect(new Point(0, ColsTitlesHeight), new Size(RowsTitlesWidthLeft, MetricRows.GetHeight(toPoint.row - 1, DefaultMetricRow)));
						DrawHeaderRow(dc, toPoint.row - 1, rectangle, FocusPoint, _multiSelectionRect);
					}
					if (RowsTitlesWidthRight > 0) {
						var rectangle = new Rect(new Point(this.ActualWidth - RowsTitlesWidthRight, ColsTitlesHeight), new Size(RowsTitlesWidthRight - 1, MetricRows.GetHeight(toPoint.row - 1, DefaultMetricRow)));
						DrawHeaderRow(dc, toPoint.row - 1, rectangle, FocusPoint, _multiSelectionRect);
					}
				}

				// Columns whose whole line is a checkbox column are found once, then drawn per
				// visible row.
				List<KeyValuePair<int, LineMetric>> checkBox_lst_fromTo_col = MetricCols.GetDefinedMetrics().Where(x => x.Key >= fromPoint.column && x.Key < toPoint.column).Where(y => !y.Value.isHidden && y.Value.IsCheckBoxEnabled == LineMetric.CheckBoxEnabledValues_Line.True).ToList();
				//рисовак отдельных линий столбцов
				for (int i = 1; i < rowTops_y.Count; i++) {
					if (rowTops_y[i] > rowTops_y[i - 1]) {
						if (RowsTitlesWidthLeft > 0) {
							dc.DrawLine(GridStyle._pen_headers_stroke, new Point(0.5, rowTops_y[i] + 0.5), new Point(RowsTitlesWidthLeft + 0.5, rowTops_y[i] + 0.5));
							Rect rectangle = new Rect(new Point(0, rowTops_y[i - 1]), new Point(RowsTitlesWidthLeft, rowTops_y[i]));
							DrawHeaderRow(dc, fromPoint.row + i - 1, rectangle, FocusPoint, _multiSelectionRect);
						}
						if (RowsTitlesWidthRight > 0) {
							dc.DrawLine(GridStyle._pen_headers_stroke, new Point(this.ActualWidth - RowsTitlesWidthRight + 0.5, rowTops_y[i] + 0.5), new Point(this.ActualWidth + 0.5, rowTops_y[i] + 0.5));
							Rect rectangle = new Rect(new Point(this.ActualWidth - RowsTitlesWidthRight, rowTops_y[i - 1]), new Point(this.ActualWidth - 1, rowTops_y[i]));
							DrawHeaderRow(dc, fromPoint.row + i - 1, rectangle, FocusPoint, _multiSelectionRect);
						}
						/* Устанавливаем чек-боксы для столбцов */
						foreach (var xx_col in checkBox_lst_fromTo_col) {
							int row_position = i + fromPoint.row - 1;

							int col_position = xx_col.Key;

							CellInfo cell = GetCellFromMatrix(col_position, row_position);

							// Устанавливаем Галочку - ставим флаг checked = true; Иначе - отменяем - ставим флаг checked = false;
							if (cell != null && cell.Text == GetCheckBoxCheckedValue_Merged(row_position, col_position)) {
								DrawCheckBox(dc, col_position + 1, row_position + 1, true, colLefts_x, rowTops_y, fromPoint);
							} else {
								DrawCheckBox(dc, col_position + 1, row_position + 1, false, colLefts_x, rowTops_y, fromPoint);
							}
						}
					}

					// The header for the partly visible last row is drawn separately, unless it
					// lies beyond the row limit.
					if (i == rowTops_y.Count - 1) { //последняя строка
						int rt = fromPoint.row + i + 1;
						if (MetricRows.Limit == 0 || rt <= MetricRows.Limit) {
							if (RowsTitlesWidthLeft > 0) {
								Rect rectangle = new Rect(new Point(0, rowTops_y[i]), new Point(RowsTitlesWidthLeft, rowTops_y[i] + MetricRows.GetHeight(toPoint.row - 1, RowsTitlesWidthLeft)));
								DrawHeaderRow(dc, rt - 1, rectangle, FocusPoint, _multiSelectionRect);
							}
							if (RowsTitlesWidthRight > 0) {
								Rect rectangle = new Rect(new Point(this.ActualWidth - RowsTitlesWidthRight, rowTops_y[i]), new Point(this.ActualWidth - 1, rowTops_y[i] + MetricRows.GetHeight(toPoint.row - 1, RowsTitlesWidthRight)));
								DrawHeaderRow(dc, rt - 1, rectangle, FocusPoint, _multiSelectionRect);
							}
						}
					}
				}
				//Рисуем шапку по строкам
				dc.DrawRectangle(GridStyle._brush_columnheader_bg, GridStyle._pen_headers_stroke, new Rect(new Point(0.0 + RowsTitlesWidthLeft + 0.5, 0.5), new Size(this.ActualWidth - RowsTitlesWidthLeft - RowsTitlesWidthRight, ColsTitlesHeight)));
				// With a single listed column, the header is drawn from that column's width alone.
				if (colLefts_x.Count == 1) {
					var rectangle = new Rect(new Point(RowsTitlesWidthLeft, 0), new Point(MetricCols.GetWidth(toPoint.column - 1, DefaultMetricCol) + RowsTitlesWidthRight, ColsTitlesHeight));
					DrawHeaderCol(dc, toPoint.column - 1, rectangle, MetricCols, FocusPoint, _multiSelectionRect, GetSortStateOfColumn(toPoint.column - 1));
				}

				//рисовак отдельных линий строк
				List<KeyValuePair<int, LineMetric>> checkBox_lst_fromTo_row = MetricRows.GetDefinedMetrics().Where(x => x.Key >= fromPoint.row && x.Key < toPoint.row).Where(y => !y.Value.isHidden && y.Value.IsCheckBoxEnabled == LineMetric.CheckBoxEnabledValues_Line.True).ToList();
				for (int i = 1; i < colLefts_x.Count; i++) {
					if (colLefts_x[i] > colLefts_x[i - 1]) {
						dc.DrawLine(GridStyle._pen_headers_stroke, new Point(colLefts_x[i] + 0.5, 0.5), new Point(colLefts_x[i] + 0.5, ColsTitlesHeight + 0.5));
						Rect rectangle = new Rect(new Point(colLefts_x[i - 1], 0), new Point(colLefts_x[i], ColsTitlesHeight));
						DrawHeaderCol(dc, fromPoint.column + i - 1, rectangle, MetricCols, FocusPoint, _multiSelectionRect, GetSortStateOfColumn(fromPoint.column + i - 1));

						/* Устанавливаем чек-боксы для столбцов */
						foreach (var xx_row in checkBox_lst_fromTo_row) {
							int row_position = xx_row.Key;
							int col_position = i + fromPoint.column - 1;

							CellInfo cell = GetCellFromMatrix(col_position, row_position);

							// Устанавливаем Галочку - ставим флаг checked = true; Иначе - отменяем - ставим флаг checked = false;
							if (cell != null && cell.Text == GetCheckBoxCheckedValue_Merged(row_position, col_position)) {
								DrawCheckBox(dc, col_position + 1, row_position + 1, true, colLefts_x, rowTops_y, fromPoint);
							} else {
								DrawCheckBox(dc, col_position + 1, row_position + 1, false, colLefts_x, rowTops_y, fromPoint);
							}
						}
					}
					// Likewise the partly visible last column header, skipped past the column
					// limit.
					if (i == colLefts_x.Count - 1) { //последний столбец 
						int ct = fromPoint.column + i + 1;
						if (MetricCols.Limit == 0 || ct <= MetricCols.Limit) {

							Rect rectangle = new Rect(new Point(colLefts_x[i], 0), new Point(colLefts_x[i] + MetricCols.GetWidth(toPoint.column - 1, DefaultMetricCol), ColsTitlesHeight));
							DrawHeaderCol(dc, ct - 1, rectangle, MetricCols, FocusPoint, _multiSelectionRect, GetSortStateOfColumn(ct - 1));
						}
					}
				}

				if (RowsTitlesWidthLeft > 0) dc.DrawRectangle(GridStyle._brush_rowheader_bg, GridStyle._pen_headers_stroke, new Rect(new Point(0.5, 0.5), new Size(RowsTitlesWidthLeft, ColsTitlesHeight)));
				if (RowsTitlesWidthRight > 0) dc.DrawRectangle(GridStyle._brush_rowheader_bg, GridStyle._pen_headers_stroke, new Rect(new Point(this.ActualWidth - RowsTitlesWidthRight + 0.5, 0.5), new Size(RowsTitlesWidthRight - 1, ColsTitlesHeight)));
				//Рисуем шапку по строкам


				dc.Close();
			}

			// Clipping to the control bounds keeps partial cells and spilled text from drawing
			// outside.
			DrawingGroup dga = new DrawingGroup();

			dga.Children.Add(dv.Drawing);
			dga.ClipGeometry = new RectangleGeometry(new Rect(new Point(0, 0), new Size(this.ActualWidth, this.ActualHeight)));
			dga.Freeze();

			drawingContext.DrawRectangle(GridStyle._brush_grid_bg, GridStyle._pen_headers_stroke, new Rect(new Point(0.5, 0.5), new Size(this.ActualWidth - 0.5, this.ActualHeight - 0.5)));
			drawingContext.DrawDrawing(dga);
		}

		/// <summary>
		/// -1 (no sorted column) maps to Undefined without asking the matrix.
		/// </summary>
		public SortColumnState GetSortStateOfColumn(int colIdx) {
			if (colIdx == -1) return SortColumnState.Undefined;
			return matrix.GetSortStateOfColumn(colIdx);
		}

		/// <summary>
		/// Indexes are 1-based: colInx-1 and colInx pick the left and right edges of the cell. If
		/// either edge is missing from the lists, nothing is drawn.
		/// </summary>
		private static void DrawCheckBox(DrawingContext dc, int colInx, int rowInx, bool isChecked, List<double> cols_widths, List<double> rows_heights, SPoint fromPoint) {
			if (colInx-fromPoint.column > -1 && colInx - fromPoint.column < cols_widths.Count && colInx-1 - fromPoint.column > -1 && colInx-1 - fromPoint.column < cols_widths.Count)
			if (rowInx - fromPoint.row > -1 && rowInx - fromPoint.row < rows_heights.Count && rowInx-1 - fromPoint.row > -1 && rowInx-1 - fromPoint.row < rows_heights.Count) {
				var diff_col_w = cols_widths[colInx - fromPoint.column] - cols_widths[colInx - 1 - fromPoint.column];
				var  checkBox_Width = 12;
				var diff_row_h = rows_heights[rowInx - fromPoint.row] - rows_heights[rowInx-1 - fromPoint.row];
				var checkBox_Height = 12;

				// Centres a 12 px box. Example: a column from 28 with width 64 gives x = 28 + 0.5
				// + (32 - 6) = 54.5; a row top of 21 and height 21 give y = 20 + (10 - 6) + 2.5 =
				// 26.5.
				double checkBox_X = cols_widths[colInx-1 - fromPoint.column] + .5 + (diff_col_w / 2 - (double)checkBox_Width / 2);
				double checkBox_Y = rows_heights[rowInx-1 - fromPoint.row] -1 + ((diff_row_h -1) / 2 - (double)checkBox_Height / 2)+2 +.5;
				DrawCheckBox_OnlyFigure(dc, isChecked, checkBox_X, checkBox_Y, checkBox_Width, checkBox_Height);
			}
		}

		/// <summary>
		/// White box with a border; a checked box adds a two-stroke tick.
		/// </summary>
		private static void DrawCheckBox_OnlyFigure(DrawingContext dc, bool isChecked, double checkBox_X, double checkBox_Y, double checkBox_Width, double checkBox_Height) {
			dc.DrawRectangle(Brushes.White, GridStyle._pen_cell_check_box_border, new Rect(checkBox_X, checkBox_Y, checkBox_Width, checkBox_Height));

			if (isChecked) {
				dc.DrawLine(GridStyle._pen_cell_check_box_flag, new Point(checkBox_X + 3, checkBox_Y + 6), new Point(checkBox_X + 5, checkBox_Y + 10));
				dc.DrawLine(GridStyle._pen_cell_check_box_flag, new Point(checkBox_X + 5, checkBox_Y + 10), new Point(checkBox_X + 9, checkBox_Y + 2));
			}
		}

		/// <summary>
		/// Vertical shaft with two 4 px strokes meeting at the bottom; the up arrow meets at the
		/// top.
		/// </summary>
		private static void DrawArrowDown(DrawingContext dc, double X, double Y, double Width, double Height) {
			dc.DrawLine(GridStyle._pen_cell_selected, new Point(X, Y), new Point(X, Y + Height));
			dc.DrawLine(GridStyle._pen_cell_selected, new Point(X - 4, Y + Height - 4), new Point(X, Y + Height));
			dc.DrawLine(GridStyle._pen_cell_selected, new Point(X + 4, Y + Height - 4), new Point(X, Y + Height));
		}

		private static void DrawArrowUp(DrawingContext dc, double X, double Y, double Width, double Height) {
			dc.DrawLine(GridStyle._pen_cell_selected, new Point(X, Y), new Point(X, Y + Height));
			dc.DrawLine(GridStyle._pen_cell_selected, new Point(X-4, Y + 4), new Point(X, Y));
			dc.DrawLine(GridStyle._pen_cell_selected, new Point(X + 4, Y + 4), new Point(X, Y));
		}

		/// <summary>
		/// Caption defaults to the 1-based number. Rect.Empty has an infinite Left and Right, so
		/// the range test is false when nothing is selected.
		/// </summary>
		private static void DrawHeaderCol(DrawingContext dc, int col, Rect cell_rect, ColumnMetrics _MetricCols, SPoint __focusPoint, Rect __multiSelectionRect, SortColumnState colSortState = SortColumnState.Initial) {
			String text = _MetricCols.GetCaption(col, (col + 1).ToString());
			if (__focusPoint.column == col || (col >= __multiSelectionRect.Left && col <= (__multiSelectionRect.Right))) {
				Rect temp_rect = new Rect(new Point(cell_rect.Left + 1, cell_rect.Top + 1), cell_rect.BottomRight);
				dc.DrawRectangle(GridStyle._brush_columnheader_selected_bg, GridStyle._pen_transaprent, temp_rect);
			}

			DrawingGroup tmpcell = TitleDrawHelper.MakeTitle(text, cell_rect);
			if (tmpcell != null)
				dc.DrawDrawing(tmpcell);
			// A sorted column shows a ticked box plus a down arrow for ASC or an up arrow for
			// DESC.
			if (colSortState == SortColumnState.ASC) {
				DrawCheckBox_OnlyFigure(dc, true, cell_rect.X + 6, cell_rect.Y + 6, 12, 12);
				DrawArrowDown(dc, cell_rect.X + 26, cell_rect.Y + 6, 12, 12);
			} else if (colSortState == SortColumnState.DESC) {
				DrawCheckBox_OnlyFigure(dc, true, cell_rect.X + 6, cell_rect.Y + 6, 12, 12);
				DrawArrowUp(dc, cell_rect.X + 26, cell_rect.Y + 6, 12, 12);
			}
		}

		/// <summary>
		/// Row headers always show the 1-based row number, highlighted for the focus row or a
		/// selected row.
		/// </summary>
		private static void DrawHeaderRow(DrawingContext dc, int row, Rect cell_rect, SPoint __focusPoint, Rect __multiSelectionRect) {
			String text = (row + 1).ToString();
			if (__focusPoint.row == row || row >= __multiSelectionRect.Top && row <= __multiSelectionRect.Bottom) {
				Rect temp_rect = new Rect(new Point(cell_rect.Left + 1, cell_rect.Top + 1), cell_rect.BottomRight);
				dc.DrawRectangle(GridStyle._brush_columnheader_selected_bg, GridStyle._pen_transaprent, temp_rect);
			}

			DrawingGroup tmpcell = TitleDrawHelper.MakeTitle(text, cell_rect);
			if (tmpcell != null)
				dc.DrawDrawing(tmpcell);
		}

		/// <summary>
		/// Searches row by row from the cell after the focus to the last used cell, skipping hidden
		/// lines, with a case-insensitive substring match. Then it wraps from row 0 and checks the
		/// start cell last. Example: focus (2,5) searches (3,5) onward, then rows 0..5 up to (2,5).
		/// No match returns (-1,-1).
		/// </summary>
		internal SPoint FindNext(String text) {
			SPoint startPoint = FocusPoint;

			for (int j = startPoint.row; j <= _matrixMaxCell.row; j++) {
				SortedDictionary<int, String> xs = GetRowFromMatrix(j);
				int tmpi = j == startPoint.row ? startPoint.column + 1 : 0;
				for (int i = tmpi; i <= _matrixMaxCell.column; i++) {
					if (xs.ContainsKey(i) && xs[i] != null) {
						if (!MetricRows.IsHidden(j) && !MetricCols.IsHidden(i)) {
							if (xs[i].IndexOf(text, StringComparison.CurrentCultureIgnoreCase) > -1)
								return new SPoint(i, j);
						}
					}
				}
			}

			// The wrap stops at the start cell, which is tested last so a lone match can return
			// the current focus.
			for (int j = 0; j <= startPoint.row; j++) {
				SortedDictionary<int, String> xs = GetRowFromMatrix(j);

				for (int i = 0; i <= _matrixMaxCell.column; i++) {
					if (startPoint == new SPoint(i, j)) {
						if (xs.ContainsKey(i) && xs[i] != null) {
							if (!MetricRows.IsHidden(j) && !MetricCols.IsHidden(i))
								if (xs[i].IndexOf(text, StringComparison.CurrentCultureIgnoreCase) > -1)
									return startPoint;
						}
						return new SPoint(-1, -1);
					}

					if (xs.ContainsKey(i) && xs[i] != null) {
						if (!MetricRows.IsHidden(j) && !MetricCols.IsHidden(i)) {
							if (xs[i].IndexOf(text, StringComparison.CurrentCultureIgnoreCase) > -1)
								return new SPoint(i, j);
						}
					}
				}
			}

			return new SPoint(-1, -1);
		}

		/// <summary>
		/// Mirror of FindNext: backwards from the cell before the focus, then wrapping down from
		/// the last used cell to the start cell.
		/// </summary>
		internal SPoint FindPrevious(String text) {
			SPoint startPoint = FocusPoint;

			for (int j = startPoint.row; j >= 0; j--) {
				SortedDictionary<int, String> xs = GetRowFromMatrix(j);
				int tmpi = j == startPoint.row ? startPoint.column - 1 : _matrixMaxCell.column;
				for (int i = tmpi; i >= 0; i--) {
					if (xs.ContainsKey(i) && xs[i] != null) {
						if (!MetricRows.IsHidden(j) && !MetricCols.IsHidden(i)) {
							if (xs[i].IndexOf(text, StringComparison.CurrentCultureIgnoreCase) > -1)
								return new SPoint(i, j);
						}
					}
				}
			}

			for (int j = _matrixMaxCell.row; j >= startPoint.row; j--) {
				SortedDictionary<int, String> xs = GetRowFromMatrix(j);

				for (int i = _matrixMaxCell.column; i >= 0; i--) {
					if (startPoint == new SPoint(i, j)) {
						if (xs.ContainsKey(i) && xs[i] != null) {
							if (!MetricRows.IsHidden(j) && !MetricCols.IsHidden(i))
								if (xs[i].IndexOf(text, StringComparison.CurrentCultureIgnoreCase) > -1)
									return startPoint;
						}
						return new SPoint(-1, -1);
					}

					if (xs.ContainsKey(i) && xs[i] != null) {
						if (!MetricRows.IsHidden(j) && !MetricCols.IsHidden(i)) {
							if (xs[i].IndexOf(text, StringComparison.CurrentCultureIgnoreCase) > -1)
								return new SPoint(i, j);
						}
					}
				}
			}

			return new SPoint(-1, -1);
		}

		/// <summary>
		/// Exports rows 0 to the last used row with every column from 0 to the larger of the
		/// requested count and the used extent; gaps become empty DataCells, so every row has the
		/// same length.
		/// </summary>
		internal List<List<DataCell>> getCells(int columns = 0) {
			SPoint max = matrix.GetMax();
			int toCol = Math.Max(columns, max.column);


			List<List<DataCell>> data = new List<List<DataCell>>();
			for (int row_num = 0; row_num <= max.row; row_num++) {
				Dictionary<int, CellInfo> row = matrix.GetRow(row_num);
				List<DataCell> dataRow = new List<DataCell>();
				for (int i = 0; i <= toCol; i++) {
					if (row.ContainsKey(i) && row[i] != null) {
						DataCell cellData = new DataCell {
							Text = row[i].Text,
							IsComplex = row[i].Settings.XML_complex,
							IsParameter = row[i].Settings.XML_isparameter,
							Deep = row[i].Settings.XML_deep,
							Tag = (row[i] as XSpreadSheet.Controls.CellXSDItem)?.Tag,
							IsKeyField = (row[i] as XSpreadSheet.Controls.CellXSDItem)?.IsKeyField == true
						};

						if (row[i].Settings.XSD_settings != null) {

							String currPath = row[i].Settings.XSD_settings.Path;

							// Native-code paths are renamed by the cell text: when the text lacks
							// the marker, the last segment becomes the text. Example:
							// "a/NativeCode1[1]" with text "x" becomes "a/x".
							if (!String.IsNullOrEmpty(currPath) && currPath.Contains("/NativeCode") && cellData.Text != null)
								if (!cellData.Text.Contains("NativeCode")) {
									currPath = currPath.Substring(0, currPath.LastIndexOf("/") + 1);
									currPath = currPath + cellData.Text;
								}

							cellData.xsd_element = row[i].Settings.XSD_settings;
							cellData.xsdMin = row[i].Settings.XSD_settings.Min; cellData.xsdMax = row[i].Settings.XSD_settings.Max;
							cellData.xsdUsed = row[i].Settings.XSD_settings.Used;
							cellData.xsdType = row[i].Settings.XSD_settings.Type;
							cellData.xsdPath = currPath;
							cellData.xsdElementSchema = row[i].Settings.XSD_settings.ElementSchema;
						} else cellData.xsdType = NodeElement.NodeType.xUndef;

						// Tag and IsKeyField are filled only for CellXSDItem cells; a cell without
						// schema settings gets type xUndef.
						dataRow.Add(cellData);
					} else dataRow.Add(new DataCell());
				}
				data.Add(dataRow);
			}

			return data;
		}


		// Sorting methods
		private bool isSortingLocked = false;

		/// <summary>
		/// The lock blocks both SortColumn and ResetSort, including header clicks.
		/// </summary>
		public void LockAllSort() {
			isSortingLocked = true;
		}

		public void UnlockAllSort() {
			isSortingLocked = false;
		}

		public Boolean IsSortingEnabled(int colIdx) {
			return matrix.IsSortingEnabled(colIdx);
		}

		public void EnableSort(int colIdx) {
			matrix.EnableSort(colIdx);
		}

		public void DisableSort(int colIdx) {
			matrix.DisableSort(colIdx);
		}

		public void ResetSort() {
			// BeforeSort can cancel through Handled; AfterSort receives the state before and
			// after.
			if (isSortingLocked) return;

			int sortedColIndex = GetSortedColumn();
			SortColumnState prevColSortState = GetSortStateOfColumn(sortedColIndex);
			SortEventArgs sortArgs = new SortEventArgs { col = sortedColIndex, Handled = false, PreviouslyState = prevColSortState };
			if (BeforeSort != null) BeforeSort(this, sortArgs);
			if (sortArgs.Handled) return;

			matrix.ResetSort();

			this.InvalidateVisual();

			var newColSortState = GetSortStateOfColumn(sortedColIndex);
			SortEventArgs resultArgs = new SortEventArgs { col = sortedColIndex, Handled = false, PreviouslyState = prevColSortState, NewState = newColSortState };
			if (AfterSort != null) AfterSort(this, resultArgs);
		}
		public int GetSortedColumn() {
			return matrix.GetSortedColumn();
		}

		/// <summary>
		/// Sorting is per column and opt-in; a disabled column returns without raising any event.
		/// </summary>
		public void SortColumn(int col, SortColumnState state = SortColumnState.Undefined) {
			if (isSortingLocked) return;
			if (!matrix.IsSortingEnabled(col)) return;

			SortColumnState prevColSortState = GetSortStateOfColumn(col);
			SortEventArgs sortArgs = new SortEventArgs { col = col, Handled = false, PreviouslyState = prevColSortState };
			if (BeforeSort != null) BeforeSort(this, sortArgs);
			if (sortArgs.Handled) return;

			// Undefined leaves the next state to the matrix, which is what header clicks pass.
			matrix.SortColumn(col, state);

			this.InvalidateVisual();

			var newColSortState = GetSortStateOfColumn(col);
			SortEventArgs resultArgs = new SortEventArgs { col = col, Handled = false, PreviouslyState = prevColSortState, NewState = newColSortState };
			if (AfterSort != null) AfterSort(this, resultArgs);
		}

		internal void SortColumn_evCall(int col, MouseButtonEventArgs e) {
			SortColumn(col, SortColumnState.Undefined);
		}


		/// <summary>
		/// Created once in the constructor so the same instance can be added to and removed from
		/// both menus.
		/// </summary>
		RoutedEventHandler HeaderContextMenuHandler;

		public SpreadSheetCanvas() {
			HeaderContextMenuHandler = new RoutedEventHandler(HeaderCtxMenu_Click);
		}

		/// <summary>
		/// The menu is built once; each opening only changes the column stored in its Tag.
		/// </summary>
		internal void ShowColumnCtxMenu(int col, MouseButtonEventArgs e) {
			if (_column_header_ctx_menu == null) {
				_column_header_ctx_menu = new ContextMenu();
				_column_header_ctx_menu.Items.Add(new MenuItem { Header = "Copy column to clipboard", Tag = "COPY_COL_NONEMPTY" });
				_column_header_ctx_menu.Items.Add(new MenuItem { Header = "Paste clipboard data to column", Tag = "PASTE_COL" });
				_column_header_ctx_menu.AddHandler(MenuItem.ClickEvent, HeaderContextMenuHandler);
			}

			_column_header_ctx_menu.Tag = col;

			_column_header_ctx_menu.IsOpen = true;
		}

		/// <summary>
		/// Shared by both header menus; the index comes from the menu's Tag and the action from the
		/// clicked item's Tag.
		/// </summary>
		protected void HeaderCtxMenu_Click(object sender, RoutedEventArgs e) {
			int row_or_col = (int)(sender as ContextMenu).Tag;



			if (e.Source is MenuItem) {
				if ((e.Source as MenuItem).Tag.ToString() == "COPY_COL_NONEMPTY") {
					// In JSON mode the flag becomes false, so every row up to the last is written
					// without indexes; the XML branch does not use it.
					CopyColumnToBuffer(row_or_col, ClipboardFormat == ClipboardFormats.XML);

				} else if ((e.Source as MenuItem).Tag.ToString() == "PASTE_COL") {
					SetColumnFromBuffer(row_or_col);

				} else if ((e.Source as MenuItem).Tag.ToString() == "ROW_INSERT_BEFORE") {
					InsertRow(row_or_col);

				} else if ((e.Source as MenuItem).Tag.ToString() == "ROW_REMOVE") {
					RemoveRow(row_or_col);
				} else if ((e.Source as MenuItem).Tag.ToString() == "ROW_REMOVE_SELECTED") {
					// Rows go bottom-up so removing one does not shift the indexes still to be
					// removed. Example: rows 3..5 remove 5, 4, 3.
					for (int row = (int)_multiSelectionRect.Bottom; row >= (int)_multiSelectionRect.Top; row--) RemoveRow(row);
					MultiSelectedAreaReset();
				}
			}
		}

		/// <summary>
		/// Item states are refreshed on every opening from AllowInsertRow, AllowDeleteRow and
		/// whether a selection exists.
		/// </summary>
		internal void ShowRowCtxMenu(int row, MouseButtonEventArgs e) {
			if (_row_header_ctx_menu == null) {
				_row_header_ctx_menu = new ContextMenu();
				_row_header_ctx_menu.AddHandler(MenuItem.ClickEvent, HeaderContextMenuHandler);
				_row_header_ctx_menu.Items.Add(new MenuItem { Header = "Insert Row", Tag = "ROW_INSERT_BEFORE" });
				_row_header_ctx_menu.Items.Add(new MenuItem { Header = "Delete Row", Tag = "ROW_REMOVE" });
				_row_header_ctx_menu.Items.Add(new MenuItem { Header = "Delete Selected Rows", Tag = "ROW_REMOVE_SELECTED" });
			}

			var insertItem = _row_header_ctx_menu.Items.OfType<MenuItem>().Where(item => item.Tag.ToString() == "ROW_INSERT_BEFORE").FirstOrDefault();
			if (insertItem != null) insertItem.IsEnabled = AllowInsertRow;
			var removeItem = _row_header_ctx_menu.Items.OfType<MenuItem>().Where(item => item.Tag.ToString() == "ROW_REMOVE").FirstOrDefault();
			if (removeItem != null) {
				removeItem.IsEnabled = AllowDeleteRow;
				// Single-row delete is hidden while a selection exists, and the selected-rows
				// delete is shown only then.
				removeItem.Visibility = MultiSelectedAreaIsActive ? Visibility.Collapsed : Visibility.Visible;
			}

			var removeSelectedItem = _row_header_ctx_menu.Items.OfType<MenuItem>().Where(item => item.Tag.ToString() == "ROW_REMOVE_SELECTED").FirstOrDefault();
			if (removeSelectedItem != null) {
				removeSelectedItem.IsEnabled = AllowDeleteRow;
				removeSelectedItem.Visibility = MultiSelectedAreaIsActive ? Visibility.Visible : Visibility.Collapsed;
			}

			_row_header_ctx_menu.Tag = row;

			_row_header_ctx_menu.IsOpen = true;
		}

		/// <summary>
		/// JSON output drops the column name and index so a paste lands on whatever column it is
		/// dropped on; an empty column becomes "{}".
		/// </summary>
		private void CopyColumnToBuffer(int col, bool nonemptyonly = true) {
			if (ClipboardFormat == ClipboardFormats.JSON) {
				String matrixJSON = CopyColumnToJSON(col, nonemptyonly);
				if (String.IsNullOrEmpty(matrixJSON)) matrixJSON = "{}";
				JObject row2cell = (JObject)JsonConvert.DeserializeObject(matrixJSON);
				JEnumerable<JProperty> allNodes = row2cell.Children<JProperty>();
				JProperty colName = allNodes.FirstOrDefault(x => x.Name == "n");
				if (colName != null) {
					colName.Remove();
				}

				JProperty colOrder = allNodes.FirstOrDefault(x => x.Name == "i");
				if (colOrder != null) {
					colOrder.Remove();
				}

				Clipboard.SetData(DataFormats.Text, row2cell.ToString());
			} else {
				// XML form: <c> with one <r idx="row"> per stored cell, text escaped with
				// SecurityElement.Escape.
				Dictionary<int, CellInfo> column = matrix.GetColumn(col);

				StringBuilder txt = new StringBuilder();
				txt.AppendLine(@"<c>");
				foreach (KeyValuePair<int, CellInfo> cell in column)
					txt.AppendLine(@"<r idx=""" + cell.Key + @""">" + SecurityElement.Escape(cell.Value.Text) + @"</r>");
				txt.AppendLine(@"</c>");
				Clipboard.SetData(DataFormats.Text, txt.ToString());

			}
		}

		/* Clipboard staff*/
		public void SetColumnFromBuffer(int col, int startWithRow = 0) {
			// Only text on the clipboard counts; the format is detected by the first character,
			// and anything else does nothing.
			String clipboardText = Clipboard.GetData(DataFormats.Text) as String;
			if (clipboardText == null) return;

			if (clipboardText.StartsWith("<")) {
				XDocument doc;

				try {
					// DTDs are prohibited and no resolver is set, so pasted XML cannot pull in
					// external content; malformed XML is dropped silently.
					XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
					using (XmlReader reader = XmlReader.Create(new StringReader(clipboardText), readerSettings))
						doc = XDocument.Load(reader);
				} catch {
					return;
				}

				XElement colXml = doc.Element("c");
				if (colXml == null) return;

				foreach (XElement cell in colXml.Elements("r")) {
					XAttribute cellIdxAttr = cell.Attribute("idx");
					String cellValue = cell.Value;
					if (cellIdxAttr != null && !String.IsNullOrEmpty(cellValue)) {
						// Parsing sits outside the try, so a non-numeric idx throws
						// FormatException.
						int cellIdx = int.Parse(cellIdxAttr.Value);
						// The existing cell is cloned so its settings survive and only the text
						// changes. XML paste does not clear the column first, unlike JSON paste.
						CellInfo cInfo = (CellInfo)GetCellFromMatrix(col, cellIdx + startWithRow).Clone();
						cInfo.Text = cellValue;



						AddToMatrix(col, cellIdx + startWithRow, cInfo);
					}
				}
			} else if (clipboardText.StartsWith("{")) {
				// Suspended so the per-cell writes do not each repaint; the finally releases even
				// if the JSON is invalid.
				VisualSuspend();
				try {
				JObject col_data = (JObject)JsonConvert.DeserializeObject(clipboardText);
				JEnumerable<JProperty> allNodes = col_data.Children<JProperty>();
				// The name is removed because SetColumnFromJSON prefers a caption match over the
				// index, which would redirect the paste.
				JProperty colName = allNodes.FirstOrDefault(x => x.Name == "n");
				if (colName != null) {
					colName.Remove();
				}
				JProperty colOrder = allNodes.FirstOrDefault(x => x.Name == "i");
				if (colOrder != null) {
					colOrder.Remove();
				}

				// The target column replaces whatever index was copied.
				col_data.Add(new JProperty("i", col));

				HashSet<Tuple<int, int>> updated_cells = new HashSet<Tuple<int, int>>();
				SetColumnFromJSON(col_data, ref updated_cells);

				} finally {
					VisualRelease();
				}
			}

			this.InvalidateVisual();
		}

		public void SetMatrixFromBuffer() {

		}

		/// <summary>
		/// Iterates up to MaxCell.column, which includes a column limit. With nonemptyonly, empty
		/// columns are left out and commas go only between the columns included.
		/// </summary>
		public String CopyMatrixToJSON(Boolean nonemptyonly = true) {
			StringBuilder sb = new StringBuilder();
			sb.Append("[");

			int json_created_columns_counter = 0;
			for (int col = 0; col <= this.MaxCell.column; col++) {
				String json_string = CopyColumnToJSON(col, nonemptyonly);
				if (!String.IsNullOrEmpty(json_string)) {
					if (json_created_columns_counter != 0) sb.Append(",");
					sb.Append(json_string);
					json_created_columns_counter++;
				}
			}

			sb.Append("]");

			return sb.ToString();
		}

		/// <summary>
		/// This builds the JSON by hand: {"i":col,"n":caption,"r":[...]}. With nonemptyonly, rows
		/// carry explicit "i" indices. Otherwise every row from 0 to the last is written in order
		/// without indices, and the reader rebuilds them by counting. Values are JSON-escaped,
		/// and the caption is written as it is.
		/// </summary>
		public String CopyColumnToJSON(int col, Boolean nonemptyonly = true) {
			// Formats are built by string concatenation, with "{" passed as argument 0 so literal
			// braces stay out of the format string.
			Dictionary<int, CellInfo> column = matrix.GetColumn(col);
			String columnName = MetricCols.GetCaption(col, "");
			StringBuilder txt = new StringBuilder();
			txt.Append(String.Format("{0}\"i\":{1},\"n\":\"{2}\",\"r\":[", "{", col.ToString(), columnName));
			// Holds the {1} placeholder for the row index; in the dense branch it is emptied so
			// the index argument is ignored.
			String fk = "\"i\":{1},";
			if (column.Any()) {
				if (nonemptyonly) {
					foreach (KeyValuePair<int, CellInfo> cell in column)
						txt.Append(String.Format("{0}" + fk + "\"v\":\"{2}\"{3}{4}{5}{6}{7},",
							"{", cell.Key, JsonEscape(cell.Value.Text),
							cell.Value.Settings.XML_complex ? ",\"isComplex\":true" : String.Empty,
							cell.Value.Settings.XML_isparameter ? ",\"isParameter\":true" : String.Empty,
							cell.Value.Settings.XML_deep > 0 ? ",\"deep\":" + cell.Value.Settings.XML_deep : String.Empty,
							cell.Value.Settings.XSD_settings != null ? "," + cell.Value.Settings.XSD_settings.ToJSON() : String.Empty,
							"}"
							));
				} else {
					// Dense form example: rows 0 "a" and 2 "b" give
					// [{"v":"a"},{"v":""},{"v":"b"}], while sparse form gives
					// [{"i":0,"v":"a"},{"i":2,"v":"b"}].
					fk = "";
					int max = column.Keys.Max();
					for (int row = 0; row <= max; row++) {
						CellInfo cell;
						if (column.TryGetValue(row, out cell)) {
							txt.Append(String.Format("{0}" + fk + "\"v\":\"{2}\"{3}{4}{5}{6}{7},",
								"{", "", JsonEscape(cell.Text),
								cell.Settings.XML_complex ? ",\"isComplex\":true" : String.Empty,
								cell.Settings.XML_isparameter ? ",\"isParameter\":true" : String.Empty,
								cell.Settings.XML_deep > 0 ? ",\"deep\":" + cell.Settings.XML_deep : String.Empty,
								cell.Settings.XSD_settings != null ? "," + cell.Settings.XSD_settings.ToJSON() : String.Empty,
								"}"
								));
						} else txt.Append(String.Format("{0}" + fk + "\"v\":\"{2}\"{3},",
							"{", row, String.Empty, "}"));
					}
				}
			} else if (nonemptyonly) return String.Empty;
			// The last item's comma is trimmed before the array and object are closed.
			String fullTextCell = txt.ToString().TrimEnd(',');

			return String.Join("", fullTextCell, "]}");
		}

		/// <summary>
		/// JsonConvert.ToString returns a quoted JSON literal; the outer quotes are cut off,
		/// leaving the escaped body. null is treated as "".
		/// </summary>
		private static String JsonEscape(String s) {
			String quoted = JsonConvert.ToString(s ?? String.Empty);
			return quoted.Substring(1, quoted.Length - 2);
		}


		/// <summary>
		/// Only a top-level array is applied; any other JSON is ignored, and invalid JSON throws
		/// from DeserializeObject.
		/// </summary>
		public void SetMatrixFromJSON(String json) {
			dynamic jsonObj = JsonConvert.DeserializeObject(json);
			if (jsonObj is JArray) {
				HashSet<Tuple<int, int>> updated_cells = new HashSet<Tuple<int, int>>();
				SetMatrixFromJSON(jsonObj as JArray, ref updated_cells);
			}
		}
		/// <summary>
		/// The whole matrix is cleared before columns are applied, so columns missing from the
		/// array end up empty.
		/// </summary>
		public void SetMatrixFromJSON(JArray matrxi_array, ref HashSet<Tuple<int, int>> updated_cells) {
			VisualSuspend();
			ClearMatrix();
			foreach (JToken col_JSON in matrxi_array.Children())
				SetColumnFromJSON(col_JSON as JObject, ref updated_cells);
			VisualRelease();
		}

		public void SetColumnFromJSON(String json) {
			dynamic jsonObj = JsonConvert.DeserializeObject(json);
			if (jsonObj is JObject) {
				HashSet<Tuple<int, int>> updated_cells = new HashSet<Tuple<int, int>>();
				SetColumnFromJSON(jsonObj as JObject, ref updated_cells);
			}
		}

		/// <summary>
		/// Target column: first a caption match on "n" among defined column metrics, then an
		/// integer "i"; with neither the object is ignored.
		/// </summary>
		public void SetColumnFromJSON(JObject json_column_obj, ref HashSet<Tuple<int, int>> updated_cells) {

			JEnumerable<JProperty> col_props = json_column_obj.Children<JProperty>();
			int col_index = -1;
			JProperty col_name_node = col_props.FirstOrDefault(x => x.Name == "n");
			if (col_name_node != null && !String.IsNullOrEmpty(col_name_node.Value.ToString())) {
				var cols = MetricCols.GetDefinedMetrics().Where(x => x.Value.caption == col_name_node.Value.ToString());
				if (cols.Any()) col_index = cols.Select(x => x.Key).First();
			}
			if (col_index == -1) {
				JProperty col_order_node = col_props.FirstOrDefault(x => x.Name == "i");
				if (col_order_node != null && col_order_node.Value.Type == JTokenType.Integer) col_index = (int)col_order_node.Value;
			}

			if (col_index == -1) return;

			// The target column is emptied first, so the JSON fully replaces it.
			ClearColumn(col_index);

			int row_idx_counter = -1;
			JProperty row_array_node = col_props.FirstOrDefault(x => x.Name == "r");
			if (row_array_node != null && row_array_node.Value.Type == JTokenType.Array) {
				foreach (JToken row_object_node in row_array_node.Value.Children()) {
					JEnumerable<JProperty> cell_props = row_object_node.Children<JProperty>();
					JProperty cell_idx_node = cell_props.FirstOrDefault(x => x.Name == "i");

					int cell_row_idx = -1;
					// An explicit "i" also resets the running counter, so following rows without
					// one continue from it. Example: [{"i":5,"v":"a"},{"v":"b"}] fills rows 5 and
					// 6.
					if (cell_idx_node != null && cell_idx_node.Value.Type == JTokenType.Integer) {
						cell_row_idx = (int)cell_idx_node.Value;
						row_idx_counter = cell_row_idx;
					} else {
						row_idx_counter += 1;
						cell_row_idx = row_idx_counter;
					}

					JProperty cell_value_node = cell_props.FirstOrDefault(x => x.Name == "v");


					// Any of these keys means the cell's settings are rebuilt from the JSON.
					Boolean caseXSDProperties = cell_props.Where(x => x.Name == "isComplex" || x.Name == "isParameter" || x.Name == "deep" || x.Name == "xsd_settings").Any();

					// A row with neither a value nor settings is skipped but still advances the
					// row counter.
					if (cell_value_node == null) {
						if (!caseXSDProperties) continue;
					}

					// The existing cell at the target is cloned, so unspecified parts come from
					// whatever the matrix holds there.
					CellInfo cellInfo = (CellInfo)GetCellFromMatrix(col_index, cell_row_idx).Clone();

					// A fresh CellDisplaySettings replaces the old settings; earlier flags are not
					// merged in. A true isComplex also marks a section start.
					if (caseXSDProperties) {
						CellDisplaySettings cds = new CellDisplaySettings();
						JProperty has_isComplex_prop = cell_props.FirstOrDefault(x => x.Name == "isComplex");
						if (has_isComplex_prop != null && has_isComplex_prop.Value.Type == JTokenType.Boolean) {
							cds.XML_complex = (bool)has_isComplex_prop.Value;
							if (cds.XML_complex) cds.XML_sectionStart = true;
						}
						JProperty has_isParameter_prop = cell_props.FirstOrDefault(x => x.Name == "isParameter");
						if (has_isParameter_prop != null && has_isParameter_prop.Value.Type == JTokenType.Boolean) cds.XML_isparameter = (bool)has_isParameter_prop.Value;

						JProperty has_deep_prop = cell_props.FirstOrDefault(x => x.Name == "deep");
						if (has_deep_prop != null && has_deep_prop.Value.Type == JTokenType.Integer) {
							cds.XML_deep = (int)has_deep_prop.Value;
						}

						JProperty has_xsdsettings_prop = cell_props.FirstOrDefault(x => x.Name == "xsd_settings");
						if (has_xsdsettings_prop != null) cds.XSD_settings = NodeElement.FromJSON(has_xsdsettings_prop.Value as JObject);

						cellInfo.CreateSetting(cds);
					}
					// The token is stored as its string form, so numbers and booleans arrive as
					// their text.
					if (cell_value_node != null)
						cellInfo.Text = cell_value_node.Value.ToString();

					AddToMatrix(col_index, cell_row_idx, cellInfo);

					// Written cells are recorded so the caller can see which positions changed.
					updated_cells.Add(new Tuple<int, int>(col_index, cell_row_idx));

				}
			}
		}
	}
}
