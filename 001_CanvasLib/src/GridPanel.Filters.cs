/*
 * Filters the spreadsheet rows shown in a grid panel by hiding and unhiding rows, not by removing
 * them, so switching filters only changes visibility. Each tab stands for a filter: Simple, All,
 * Mapped, Unmapped, or a text mask. UpdateFiltersState maps the selected tab's Uid to one of these
 * methods. SetFilterTabs wires the tab, menu, sort and toolbar events that drive this, and
 * IsFilterSet blocks filtering until that wiring is done. Overlay worksheets instead show Main and
 * Overlay tabs and put the filter name in the tab header. ColumnSettings serializes per-column
 * options by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using SolmeNex.Core;
using SolmeNex.Interfaces; 
using System.Security.Cryptography;
using XSpreadSheet;
using XSpreadSheet.Controls;
using XSpreadSheet.Grid;
using XSpreadSheet.Tests;
using Newtonsoft.Json;

namespace CanvasLib
{
	public partial class GridPanel : UserControl, IFixedDrawObject
	{
        /// <summary>
        /// Set the name filter.
        /// </summary>
        /// <param name="nameFilter">nameFilter</param>
        private void SetFilterByName(string nameFilter)
        {
            // SetMatrix gets an empty string before any filter runs. The header is then rebuilt
            // from Loc and the filter name, so the main grid filtered by "Mapped" reads "Main
            // (Mapped)".
            SetMatrix("");
            // Loc is "Main" only when the selected tab's Uid equals _MainXSLT; every other tab
            // yields "Overlay".
            var Loc = ((Content as XSpreadSheetCtrl).GridTabPanel.SelectedItem.Uid == _MainXSLT) ? "Main" : "Overlay";

            // Four fixed names pick the built-in filters. Any other string is used as a mask, so a
            // mask spelled exactly "All" runs FilterReset, not a text match.
            switch (nameFilter)
            {
                case "Simple":
                    (Content as XSpreadSheetCtrl).GridTabPanel.SelectedItem.Header = Loc + " (Simple)";
                    FilterSimple();
                    break;
                case "All":
                    (Content as XSpreadSheetCtrl).GridTabPanel.SelectedItem.Header = Loc + " (All)";
                    FilterReset();
                    break;
                case "Mapped":
                    (Content as XSpreadSheetCtrl).GridTabPanel.SelectedItem.Header = Loc + " (Mapped)";
                    FilterMapped();
                    break;
                case "Unmapped":
                    (Content as XSpreadSheetCtrl).GridTabPanel.SelectedItem.Header = Loc + " (Unmapped)";
                    // Unmapped is FilterMapped with inverse set, which shows the rows the Mapped
                    // filter would hide.
                    FilterMapped(true);
                    break;
                default:
                    (Content as XSpreadSheetCtrl).GridTabPanel.SelectedItem.Header = Loc + " (" + nameFilter + ")";
                    FilterByMask(nameFilter);
                    break;
            }
            SetAndUpdateMatrix(true);
            // SetAndUpdateMatrix fetches the grid anew, which drops sort locks, so they are set after it.
            if (GetTypeWorkSheet() == WorkSheetRestriction.OVERLAY)
            {
                for (int c = 0; c < GetCurrentMatrix()[0].Count; c++) (Content as XSpreadSheetCtrl).SpreadSheet.DisableSort(c);
            }
        }
		/// <summary>
		/// IsFilterSet stays false while the handlers are attached, so UpdateFiltersState does
		/// nothing until the last line sets it to true.
		/// </summary>
		private void SetFilterTabs()
        {
            IsFilterSet = false;
            // After each compose, the selected tab's filter is applied again and the scroll is
            // reset.
            OnCompose += (c, d) =>
            {
                UpdateFiltersState();
                ResetScroll();
            };
            (Content as XSpreadSheetCtrl).GridTabPanel.TabSelected += (s, e) =>
			{
                if (GetTypeWorkSheet() == WorkSheetRestriction.OVERLAY)
                {
                    // When the overlay tab is chosen, SetMatrix gets _MainXSLT and
                    // SelectOverlayTab gets _Overlay. Any other tab gets the reverse pair. Both
                    // paths load the grid with SetAndUpdateMatrix(false).
                    if (e.newTab.Uid == _Overlay)
                    {
                        SetMatrix(_MainXSLT);
                        SetAndUpdateMatrix(false);
                        SelectOverlayTab(_Overlay);
                    }
                    else
                    {
                        SetMatrix(_Overlay);
                        SetAndUpdateMatrix(false);
                        SelectOverlayTab(_MainXSLT);
                    }
                    if (ParentShape.type == EShapeTypes.SubType.xXSLTReceiver)
                    {
                        // Receiver overlays reset to Simple for WelriLor content and to All
                        // otherwise, so no mask filter carries over when switching grids.
                        if (IsWelriLor || IsWelriLorExt) SetFilterByName("Simple");
                        else SetFilterByName("All");
                    }
                }
                else
                {
                    // Pending edits are applied only when the selection moves to a different tab.
                    if (e.newTab != e.oldTab) (Content as XSpreadSheetCtrl).ApplyChanges();
                    var sortColumnIdx = (Content as XSpreadSheetCtrl).SpreadSheet.GetSortedColumn();
                    var sortState = (Content as XSpreadSheetCtrl).SpreadSheet.GetSortStateOfColumn(sortColumnIdx);
                    // A state equal to zero counts as unsorted too. With an active sort, the sort
                    // is cleared, the filter runs, and the same column and state are sorted again.
                    if (sortState != SortColumnState.NotSorted && sortState != 0)
                    {
                        (Content as XSpreadSheetCtrl).SpreadSheet.ResetSort();
                        UpdateFiltersState();
                        (Content as XSpreadSheetCtrl).SpreadSheet.SortColumn(sortColumnIdx, sortState);
                    }
                    else UpdateFiltersState();
                }
            };
            (Content as XSpreadSheetCtrl).GridTabPanel.OnTabRemoved += (sender, e) =>
            {
                // After a tab is removed, the selection falls back to Simple when that tab exists,
                // and to All otherwise.
                if ((Content as XSpreadSheetCtrl).GridTabPanel.ContainsUid(_SimpleTabUid)) (Content as XSpreadSheetCtrl).GridTabPanel.SelectByUid(_SimpleTabUid);
                else (Content as XSpreadSheetCtrl).GridTabPanel.SelectByUid(_AllTabUid);
            };
            (Content as XSpreadSheetCtrl).GridTabPanel.PreviewMouseRightButtonDown += (sender, e) =>
            {
                // The menu is built anew on each right press, and only for xXSLTReceiver shapes.
                // It opens at the mouse point. Simple and Mapped are enabled only for WelriLor
                // content, and there is no Unmapped entry.
                if (ParentShape.type == EShapeTypes.SubType.xXSLTReceiver)
                {
                    ContextMenu menu = new ContextMenu();
                    menu.IsOpen = false;
                    menu.PlacementTarget = this; 
                    menu.Placement = PlacementMode.MousePoint;
                    MenuItem Item1 = new MenuItem();
                    Item1.Header = "Simple elements";
                    Item1.IsEnabled = IsWelriLor || IsWelriLorExt;
                    Item1.Click += (obj, ee) =>
                    {
                        SetFilterByName("Simple");
                    };
                    MenuItem Item2 = new MenuItem();
                    Item2.Header = "All elements";
                    Item2.Click += (obj, ee) =>
                    {
                        SetFilterByName("All");
                    };
                    MenuItem Item3 = new MenuItem();
                    Item3.Header = "Mapped elements";
                    Item3.IsEnabled = IsWelriLor || IsWelriLorExt;					
                    Item3.Click += (obj, ee) =>
                    {
                        SetFilterByName("Mapped");
                    };										
                    menu.Items.Add(Item1);
                    menu.Items.Add(Item2);
                    menu.Items.Add(Item3);
                    menu.IsOpen = true;
                }
            };
            // Shared by the BeforeSort and AfterSort handlers below. It maps a row key to whether
            // that row was visible, so each row keeps its visibility after the sort moves it.
            var rowVisibilityCache = new Dictionary<string, bool>();
            (Content as XSpreadSheetCtrl).SpreadSheet.BeforeSort += (sender, e) =>
            {
                if (GetTypeWorkSheet() == WorkSheetRestriction.OVERLAY) return;
                // The cache is rebuilt on every non-overlay sort, so entries from an earlier sort
                // never carry over.
                rowVisibilityCache.Clear();
                var matrix = (Content as XSpreadSheetCtrl).GetCellsMatrix();
                for (int row = 0; row < matrix.Count; row++)
                {
                    // The key is the first cell's xsdPath. The else pairs with the inner if, so
                    // Text becomes the key when the path is empty or already cached. The first
                    // occurrence of a key wins, so later duplicates keep the topmost row's
                    // visibility.
                    if (matrix[row].Count > 0)
                        if (!string.IsNullOrEmpty(matrix[row][0].xsdPath) && !rowVisibilityCache.ContainsKey(matrix[row][0].xsdPath))
                            rowVisibilityCache.Add(matrix[row][0].xsdPath, !((Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.IsHidden(row)));
                        else if (!string.IsNullOrEmpty(matrix[row][0].Text) && !rowVisibilityCache.ContainsKey(matrix[row][0].Text))
                            rowVisibilityCache.Add(matrix[row][0].Text, !((Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.IsHidden(row)));
                }
            };
            (Content as XSpreadSheetCtrl).SpreadSheet.AfterSort += (sender, e) =>
            {
                if (GetTypeWorkSheet() == WorkSheetRestriction.OVERLAY) return;
                // All rows are unhidden first. A row is then hidden if either its path key or its
                // text key maps to false. Keys missing from the cache default to visible. Example:
                // a row whose path was cached as hidden moves from row 3 to row 7, so row 7 gets
                // hidden.
                FilterReset();
                var matrix = (Content as XSpreadSheetCtrl).GetCellsMatrix();
                for (int row = 0; row < matrix.Count; row++)
                {
                    if (matrix[row].Count > 0)
                        if ((!string.IsNullOrEmpty(matrix[row][0].xsdPath) && !rowVisibilityCache.GetDefaultedValue(matrix[row][0].xsdPath, true)) || ((!string.IsNullOrEmpty(matrix[row][0].Text) && !rowVisibilityCache.GetDefaultedValue(matrix[row][0].Text, true))))
                            (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.Hide(row);
                }
            };
            (Content as XSpreadSheetCtrl).ToolBarActionExecuted += (sender, e) =>
            {
                // A word filter from the toolbar becomes a mask filter, and every other toolbar
                // action is ignored here.
                if (e.action == XSpreadSheetCtrl.ToolBarAction.FilterByWords)
                {
                    AddMaskFilter(e.value);
                }
            };
            IsFilterSet = true;
        }
		private void SetDefaultTabItems(bool isWelriLor = false)
		{
			// Every existing tab is cleared before the default set is added, so calling this again
			// does not duplicate tabs.
			var Tab = (Content as XSpreadSheetCtrl).GridTabPanel;
			Tab.Children.Clear();
			if (GetTypeWorkSheet() != WorkSheetRestriction.OVERLAY)
			{
				// The Simple tab exists only for WelriLor content and is then selected by default.
				// Receivers get Mapped, and sources get Mapped and Unmapped.
				if (isWelriLor) Tab.AddTab("Simple", _SimpleTabUid, false, "Hide header");
				Tab.AddTab("All", _AllTabUid, false, "Show full message");
				if (ParentShape.type == EShapeTypes.SubType.xReceiver || ParentShape.type == EShapeTypes.SubType.xXSLTReceiver)
					Tab.AddTab("Mapped", _MappedTabUid, false, "Show mapped only");
				else if (ParentShape.type == EShapeTypes.SubType.xSource || ParentShape.type == EShapeTypes.SubType.xXSLTSource)
				{
					Tab.AddTab("Mapped", _MappedTabUid, false, "Show mapped only");
					Tab.AddTab("Unmapped", _UnmappedTabUid, false, "Show unmapped only");
				}

				if (isWelriLor) Tab.SelectByUid(_SimpleTabUid);
				else Tab.SelectByUid(_AllTabUid);
			}
			else
			{
				// Overlay tabs get an "(All)" suffix except on xXSLTSource shapes. This matches
				// the header format that SetFilterByName writes later.
				var MainX = ParentShape.type == EShapeTypes.SubType.xXSLTSource ? "Main" : "Main (All)";
				var OverlX = ParentShape.type == EShapeTypes.SubType.xXSLTSource ? "Overlay" : "Overlay (All)";
				Tab.AddTab(MainX, _MainXSLT, false, "This is main XSLT grid");
				// The tooltip embeds the result of GetOverlayName when the tab is created; it is
				// not refreshed afterwards.
				Tab.AddTab(OverlX, _Overlay, false, "This is Overlay (" + GetOverlayName() + ") grid");
				Tab.SelectByUid(_MainXSLT);
			}
		}

		public void UpdateFiltersState()
		{
            // Calls made before SetFilterTabs finishes do nothing.
            if (!IsFilterSet) return;
            var selectedTab = (Content as XSpreadSheetCtrl).GridTabPanel.SelectedItem;
            if (selectedTab != null)
            {
                switch (selectedTab.Uid)
                {
                    case _SimpleTabUid:
                        FilterSimple();
                        break;

                    case _AllTabUid:
                        FilterReset();
                        break;

                    case _MappedTabUid:
                        FilterMapped();
                        break;

                    case _UnmappedTabUid:
                        FilterMapped(true);
                        break;
                    default:
                        // Mask tabs are recognised by their Uid prefix and pass their Tag as the
                        // mask. A tab whose Uid matches nothing changes no rows, but the refresh
                        // below still runs.
                        if (selectedTab.Uid.StartsWith(_FilterByMaskTabUidPrefix)) FilterByMask(selectedTab.Tag as string);
                        break;
                }
                // The refresh steps run after every filter on a selected tab, including All, in
                // this fixed order. The final step invalidates the spreadsheet so it redraws.
                RefreshConnectionsByExpression();
                ParentShape.AlignSlots();
                RefreshCellsColoringInGrid();
                ((ParentShape.ctx as IDrawingCanvas)).Refresh();
                (Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();
            }
        }

        private void FilterReset()
        {
            // The bound is inclusive, so the row at MaxCell.row is unhidden too.
            for (int row = 0; row <= (Content as XSpreadSheetCtrl).SpreadSheet.MaxCell.row; row++)
                (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.UnHide(row);
        }

		/// <summary>
		/// Filter method for SIMPLE filter (used in Receiver and Source)
		/// </summary>
		private void FilterSimple()
		{
			// Both markers start at -1, meaning not found.
			int startRow = -1;
			int finalRow = -1;
            var matrix = (Content as XSpreadSheetCtrl).GetCellsMatrix();
			// The scan runs bottom up. finalRow ends at the lowest row, among those scanned, whose
			// path contains customElements. The scan stops at the first row whose next row ends
			// with objectType, so startRow sits just above the last objectType row.
			for (int row = matrix.Count - 1; row >= 0; row--)
			{
				if (matrix.Count > row && matrix[row][0].xsdPath != null && matrix[row][0].xsdPath.Contains("/customElements[1]")) finalRow = row;
				if (startRow == -1 && matrix.Count > (row + 1) && matrix[row + 1][0].xsdPath != null && matrix[row + 1][0].xsdPath.EndsWith("/objectType[1]"))
				{
					startRow = row;
					break;
				}
			}
			// Example: objectType at row 10 and customElements at rows 20 and 25. Then startRow is
			// 9, finalRow is 20 and maximalRow is 20. Rows up to 20 are hidden except row 9 and
			// the kept rows below, and rows from 21 on are shown. If neither marker is found,
			// maximalRow is -1 and every row is shown.
			var maximalRow = Math.Max(startRow, finalRow);
			for (int row = 0; row < matrix.Count; row++)
			{
				if (row == startRow)
				{
					(Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.UnHide(row);
					continue;
				}
				// Batch and sub-batch keys are kept only when the cached panel type is
				// warehouseTransaction.
				if (_cachedPanelType == "warehouseTransaction")
				{
					if ((matrix[row][0].xsdPath != null && matrix[row][0].xsdPath.EndsWith("/batchKey[1]")) || (matrix[row][0].xsdPath != null && matrix[row][0].xsdPath.EndsWith("/subBatchKey[1]")))
					{
						(Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.UnHide(row);
						continue;
					}
				}
				if (matrix[row][0].xsdPath != null && matrix[row][0].xsdPath.EndsWith("/header[1]/action[1]"))
				{
					(Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.UnHide(row);
					continue;
				}
				// Attribute rows are always kept visible, wherever they are.
				if (matrix[row][0].xsdType == NodeElement.NodeType.xAttribute)
				{
					(Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.UnHide(row);
					continue;
				}
				// The four transaction element rows stay visible so their section heads remain
				// shown.
				if (matrix[row][0].xsdPath != null && (
					matrix[row][0].xsdPath.EndsWith("/entityTransaction[1]") ||
					matrix[row][0].xsdPath.EndsWith("/referenceTransaction[1]") ||
					matrix[row][0].xsdPath.EndsWith("/warehouseTransaction[1]") ||
					matrix[row][0].xsdPath.EndsWith("/userAdministrationTransaction[1]")
					))
				{
					(Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.UnHide(row);
					continue;
				}
				if (row > maximalRow)
					(Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.UnHide(row);
				else
					(Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.Hide(row);
			}
		}

		/// <summary>
		/// Filter method for Mapped filter (used in Receiver and Source)
		/// </summary>
		private void FilterMapped(bool inverse = false)
		{
            // The base data is fetched again, collapsed cells are cleared and all rows are
            // unhidden. The spreadsheet is then refilled with the full matrix, so hiding starts
            // from every row present and visible.
            var matrix = GetBaseData(-1, false, true);
            collapsedCells.Clear();

			// remove hidden rows
			FilterReset();

            // calculate fake matrix limit
            var limit = (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.Limit;
			(Content as XSpreadSheetCtrl).SpreadSheet.FetchSpreadSheet(matrix, limit, matrix.Count);

			// mappedDeep is the depth of the last row kept visible. Scanning bottom up, any
			// shallower row is an ancestor and stays shown. Because it starts at 0, a depth-0 row
			// is shown only when it matches itself.
			int mappedDeep = 0;
			int firstColIdx = 1;

            if (direction == ShapeGrid.x_content_direction.OUT)
            {
                // This lists the row indices that out slots start from. It is a lazy query, so it
                // is enumerated again on each Contains call.
                var outDrawsIndices = ParentShape.outSlots.Select(x => x.fromIDX);
                // go to last row
                for (int row = matrix.Count - 1; row >= 0; row--)
                {
                    // ^ binds tighter than ||, so a row shows when (inverse XOR mapped) is true,
                    // or when it is shallower than mappedDeep. Example: rows at depths 0, 1, 2
                    // with only row 2 mapped. Row 2 shows and mappedDeep becomes 2. Row 1 at depth
                    // 1 shows, and so does row 0. A sibling at depth 1 above row 1 stays hidden.
                    if (inverse ^ (matrix[row].Count > 0 && outDrawsIndices.Contains(row)) || matrix[row][0].Deep < mappedDeep)
                    {
                        (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.UnHide(row);
                        mappedDeep = matrix[row][0].Deep;
                    }
                    else (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.Hide(row);
                }
            }
            else if (direction == ShapeGrid.x_content_direction.IN)
            {
                for (int row = matrix.Count - 1; row >= 0; row--)
                {
                    // An inbound row counts as mapped when column 1 holds non-whitespace text. The
                    // final && !IsParameter applies to the whole test, so parameter rows are
                    // hidden even when they are ancestors.
                    if (((matrix[row].Count > firstColIdx) && (inverse ^ !string.IsNullOrWhiteSpace(matrix[row][firstColIdx].Text)) || matrix[row][0].Deep < mappedDeep) && !matrix[row][0].IsParameter)
                    {
                        (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.UnHide(row);
                        mappedDeep = matrix[row][0].Deep;
                    }
                    else (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.Hide(row);
                }
            }

            // Overlay grids have sorting disabled on every column counted in the first row of the
            // current matrix.
            if (GetTypeWorkSheet() == WorkSheetRestriction.OVERLAY)
            {
                for (int c = 0; c < GetCurrentMatrix()[0].Count; c++) (Content as XSpreadSheetCtrl).SpreadSheet.DisableSort(c);
            }
        }

        private void AddMaskFilter(string mask)
        {
			// Empty or whitespace masks are ignored.
			if(string.IsNullOrWhiteSpace(mask)) return;
            if (GetTypeWorkSheet() == WorkSheetRestriction.OVERLAY)
			{
				// In overlay grids the header is set here, and then SetFilterByName rewrites it
				// with its own Loc and format.
				var Loc = (Content as XSpreadSheetCtrl).GridTabPanel.SelectedItem.Uid == _Overlay ? "Overlay" : "Main";
				(Content as XSpreadSheetCtrl).GridTabPanel.SelectedItem.Header = Loc + " (*" + mask + "*)";
				SetFilterByName(mask);
			}
			else
			{
				var tab = (Content as XSpreadSheetCtrl).GridTabPanel;
				// The Uid uses the lower-cased mask, so masks that differ only in case share one
				// tab. The tab keeps the caption it was first created with.
				var maskUid = _FilterByMaskTabUidPrefix + mask.ToLower();
				if (!tab.ContainsUid(maskUid)) tab.AddTab(mask, maskUid, true, "Match \"" + mask.ToLower() + "\"");
				tab.SelectByUid(maskUid);
			}
		}

        /// <summary>
        /// Filter method for Mask filter (used in Receiver and Source)
        /// </summary>
        public void FilterByMask(string mask)
        {
            // The same reload as in FilterMapped runs first, so the mask is tested against every
            // row.
            var matrix = GetBaseData(-1, false, true);
            collapsedCells.Clear();

            // calculate fake matrix limit
            var limit = (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.Limit;
            (Content as XSpreadSheetCtrl).SpreadSheet.FetchSpreadSheet(matrix, limit, matrix.Count);

            // Only columns 0 and 5 are searched.
            List<int> allowedCols = new List<int>() { 0, 5 }; //path, name

            int mappedDeep = 0;
            // go to last row
            for (int row = matrix.Count - 1; row >= 0; row--)
            {
                bool toHide = true;
                if (matrix[row] != null)
                {
                    foreach (var col in allowedCols)
                    {
                        // Each column is tested in turn. A row shows when that column contains the
                        // mask, ignoring case, or when the row is shallower than mappedDeep.
                        // Example: mask "qty" matches "OrderQty" in column 5, so the row and its
                        // ancestors stay visible.
                        if ((matrix[row].Count > col && (matrix[row][col] != null && !string.IsNullOrEmpty(matrix[row][col].Text) && matrix[row][col].Text.IndexOf(mask, StringComparison.OrdinalIgnoreCase) != -1)) || (matrix[row][0] != null && matrix[row][0].Deep < mappedDeep))
                        {
                            (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.UnHide(row);
                            mappedDeep = matrix[row][0].Deep;
                            toHide = false;
                        }
                    }
                }
                // The row is hidden only if no searched column kept it.
                if (toHide)  (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.Hide(row);
            }

            if (GetTypeWorkSheet() == WorkSheetRestriction.OVERLAY)
            {
                for (int c = 0; c < GetCurrentMatrix()[0].Count; c++) (Content as XSpreadSheetCtrl).SpreadSheet.DisableSort(c);
            }
        }

		#region ColumnSettings helper
		/// <summary>
		/// Serializable holder for one column's caption, width and editing options. The fields have
		/// defaults that apply whenever an entry is absent.
		/// </summary>
		[Serializable]
		public class ColumnSettings : ISerializable
		{
			public string Caption = "";
			public double Width = -1;
			public bool IsVisible = true;
			public bool IsEditable = true;
			public bool IsIntellisenseEnabled = false;
			public bool IsComboBoxEnabled = false;
			public bool IsExpression = true;

			public ColumnSettings() { }

			public ColumnSettings(SerializationInfo info, StreamingContext ctxt)
			{
				// The stored entries are walked, and only the seven known names are read. Unknown
				// names are skipped, and fields with no entry keep their default values.
				SerializationInfoEnumerator enumerator = info.GetEnumerator();
				while (enumerator.MoveNext())
				{
					SerializationEntry entry = enumerator.Current;
					switch (entry.Name)
					{
						case "Caption":
							Caption = (string)info.GetValue("Caption", typeof(string));
							break;
						case "Width":
							Width = (double)info.GetValue("Width", typeof(double));
							break;
						case "IsVisible":
							IsVisible = (bool)info.GetValue("IsVisible", typeof(bool));
							break;
						case "IsEditable":
							IsEditable = (bool)info.GetValue("IsEditable", typeof(bool));
							break;
						case "IsIntellisenseEnabled":
							IsIntellisenseEnabled = (bool)info.GetValue("IsIntellisenseEnabled", typeof(bool));
							break;
						case "IsComboBoxEnabled":
							IsComboBoxEnabled = (bool)info.GetValue("IsComboBoxEnabled", typeof(bool));
							break;
						case "IsExpression":
							IsExpression = (bool)info.GetValue("IsExpression", typeof(bool));
							break;
					}
				}
			}
			/// <summary>
			/// All seven fields are written under the same names the constructor reads back.
			/// </summary>
			public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
			{
				info.AddValue("Caption", Caption);
				info.AddValue("Width", Width);
				info.AddValue("IsVisible", IsVisible);
				info.AddValue("IsEditable", IsEditable);
				info.AddValue("IsIntellisenseEnabled", IsIntellisenseEnabled);
				info.AddValue("IsComboBoxEnabled", IsComboBoxEnabled);
				info.AddValue("IsExpression", IsExpression);
			}
		}
		#endregion
	}
}
