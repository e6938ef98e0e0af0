/*
 * Shows the result of comparing two delimited files as a paged, multi-row grid with a summary tab
 * and comment and approval metrics. The constructor reads the comparison details into record-ID
 * sets and per-column mismatch indexes, parses the left, right and matching definition JSON, and
 * creates one parser per file without reading any records. loadResults must run after it: on the
 * UI dispatcher it marks up records, adds unmapped left records to the left-only set, resolves
 * headers and applies the starting filter, then starts loadDashboardMetrics on a background
 * worker. BuildViewForPage rebuilds items and columns for one page. The context-menu handlers
 * share columnOnlyWithMismatch and checkBoxStateTaken to keep the "mismatches only" column setting
 * across menu openings.
 */
using Newtonsoft.Json.Linq;

using RegressionTool.Components.ComparisonDialogs;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using ListItem = RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper.ListItem;

namespace RegressionTool.Components
{
   public partial class DelimitedComparisonMultiRowDialog : System.Windows.Controls.UserControl, IMultiComparisonResultsDialog
   {

      /// <summary>
      /// Fills state only: it stores the IDs and profiles, loads the comparison details, groups
      /// missed mismatches by row, reads the definitions when all three paths are given, and builds
      /// both parsers. No record is read here, so loadResults must be called before any page is
      /// built.
      /// </summary>
      public DelimitedComparisonMultiRowDialog(string runCorrelationID, string testCaseId, string comparisonID, string leftFilePath, string rightFilePath, string summaryPath, string leftDatasetDefinitionPath, string rightDatasetDefinitionPath, string matchingDefinitionPath, string comparisonDetailsFilePath, MismatchesProfileParser.MismatchesProfile currentProfile, MismatchesProfileParser.MismatchesProfile newMismatchesProfile, bool startWithMismatchesOnly, bool canUserApprove)
      {
         InitializeComponent();
         calculateStatusInOldWay = false;
         FillHandleAdorner.IncludeAdorner(paramsDataGrid);
         // dc is null when the DataContext is not an RTViewModel, and BuildViewForPage and
         // loadResults use it without a check.
         dc = this.DataContext as RTViewModel;
         GC.Collect();
         
         this.testCaseId = testCaseId;
         this.comparisonID = comparisonID;
         this.currentProfile = currentProfile;
         this.newMismatchesProfile = newMismatchesProfile;
         this.summaryPath = summaryPath;
         // Only the bare file names are kept; they are what getComparisonResultsDetails receives
         // together with the test case and comparison IDs.
         this.leftFileName = new FileInfo(leftFilePath).Name;
         this.rightFileName = new FileInfo(rightFilePath).Name;
         this.runCorrelationID = runCorrelationID;
         this.startWithMismatchesOnly = startWithMismatchesOnly;
         this.paramsDataGrid.canUserApprove = canUserApprove;

         FileInfo deltasFile = new FileInfo(comparisonDetailsFilePath);
         
         // Every record-ID collection filled here is an instance field used by later filtering and
         // paging; leftOnlyRecordsIDs is extended again in loadResults.
         Utils.getComparisonResultsDetails(comparisonDetailsFilePath, testCaseId, comparisonID, leftFileName, rightFileName, false, out this.lineMappings, out _, out this.diffsByPath, out this.missingMismatches, out this.unmatchedRecordsIDs, out this.matchedWithinToleranceRecordsIDs, out this.pathsToDifferencesWithinTolerance, out this.leftOnlyRecordsIDs, out this.rightOnlyRecordsIDs, out this.leftDuplicateRecordsIDs, out this.rightDuplicateRecordsIDs, out this.leftNonUniqueJoins, out this.rightNonUniqueJoins, out _, out _);
      
         // The values of lineMappings are taken as left record IDs; in loadResults any left data
         // record missing from this set is added to leftOnlyRecordsIDs.
         foreach (KeyValuePair<int, int> mapping in this.lineMappings)
         {
            mappedLeftRecordIDs.Add(mapping.Value);
         }


         // Missed mismatches keyed as "row:column" are grouped per row; keys without a colon are
         // skipped.
         foreach (KeyValuePair<string, Utils.DifferenceDescription> item in this.missingMismatches)
         {

            if (item.Key.Contains(':'))
            {
               var key = item.Key;
               // The split is at the last colon, e.g. "12:Amount" gives column "Amount" and row
               // 12; the row part must parse as an int or int.Parse throws FormatException.
               string columnName = key.Substring(key.LastIndexOf(':') + 1);
               key = key.Substring(0, key.LastIndexOf(':'));
               int row = int.Parse(key);
               // A fresh list is only stored when the row is seen for the first time; otherwise
               // the stored list is reused, so all columns of one row end up together.
               List<KeyValuePair<string, Utils.DifferenceDescription>> list = new List<KeyValuePair<string, Utils.DifferenceDescription>>();
               if (!missesByRow.ContainsKey(row))
               {
                  missesByRow.Add(row, list);
               }
               else
               {
                  list = missesByRow[row];
               }

               list.Add(new KeyValuePair<string, Utils.DifferenceDescription>(columnName, item.Value));

            }

         }

         // When any of the three paths is empty, the separators, data types, keys, order and
         // mappings keep whatever values their fields already hold, and the parsers are built with
         // those separators.
         if (!string.IsNullOrEmpty(leftDatasetDefinitionPath) && !string.IsNullOrEmpty(rightDatasetDefinitionPath) && !string.IsNullOrEmpty(matchingDefinitionPath))
         { 
            // left dataset definition parse
            {
               JObject jsonObject = JObject.Parse(System.IO.File.ReadAllText(leftDatasetDefinitionPath));

               JObject definition = (JObject)jsonObject["formatProperties"];

               // Header and footer counts stay zero unless their flag is the string "true"; e.g.
               // headerCheck "true" with headerNum 2 makes loadResults skip records 0 and 1 when
               // looking for left-only records.
               leftHeaderRowsCount = (string)definition["headerCheck"] == "true" ? (int)definition["headerNum"] : 0;
               isLeftHeaderSpecified = (string)definition["headerRowsCheck"] == "true";
               // headerRowsNum is one-based: loadResults reads record leftHeaderAt - 1 as the
               // header, so 1 means the first record.
               leftHeaderAt = isLeftHeaderSpecified ? (int)definition["headerRowsNum"] : 0; // Header row num 
               leftFooterRowsCount = (string)definition["footerCheck"] == "true" ? (int)definition["footerNum"] : 0; // Footer rows count
               // Separators arrive as escaped text, so a backslash followed by t becomes a real
               // tab character, and likewise for the other five escapes.
               leftRecordSeparator = ((string)definition["rSeparator"]).Replace("\\n", "\n")
                                                               .Replace("\\r", "\r")
                                                               .Replace("\\t", "\t")
                                                               .Replace("\\v", "\v")
                                                               .Replace("\\b", "\b")
                                                               .Replace("\\f", "\f"); // Record Separator
               leftColumnSeparator = ((string)definition["cSeparator"]).Replace("\\n", "\n")
                                                             .Replace("\\r", "\r")
                                                             .Replace("\\t", "\t")
                                                             .Replace("\\v", "\v")
                                                             .Replace("\\b", "\b")
                                                             .Replace("\\f", "\f"); // Column Separator


               // dataTypes holds a JSON array stored as a string, so it is parsed a second time.
               // Each type name is upper-cased and must name a Utils.DataType member or Enum.Parse
               // throws; a repeated header overwrites the earlier entry.
               JArray dataTypes = JArray.Parse((string)definition["dataTypes"]);

               for (int i = 0; i < dataTypes.Count; i++)
               {
                  JObject nameType = (JObject)dataTypes[i];
                  string key = (string)nameType["header"];
                  Utils.DataType type = (Utils.DataType)Enum.Parse(typeof(Utils.DataType), ((string)nameType["type"]).ToUpper());
                  string format = null;
                  if (nameType["formatDetails"] != null)
                     format = (string)nameType["formatDetails"];
                  leftDataTypes[key] = new Utils.Data(type, format);
               }

            }

            // right dataset definition parse
            {
               // Same steps as the left block, filling the right-side fields from the right
               // dataset definition.
               JObject jsonObject = JObject.Parse(System.IO.File.ReadAllText(rightDatasetDefinitionPath));

               JObject definition = (JObject)jsonObject["formatProperties"];

               rightHeaderRowsCount = (string)definition["headerCheck"] == "true" ? (int)definition["headerNum"] : 0;
               isRightHeaderSpecified = (string)definition["headerRowsCheck"] == "true";
               rightHeaderAt = isRightHeaderSpecified ? (int)definition["headerRowsNum"] : 0; // Header row num 
               rightFooterRowsCount = (string)definition["footerCheck"] == "true" ? (int)definition["footerNum"] : 0; // Footer rows count
               rightRecordSeparator = ((string)definition["rSeparator"]).Replace("\\n", "\n")
                                                               .Replace("\\r", "\r")
                                                               .Replace("\\t", "\t")
                                                               .Replace("\\v", "\v")
                                                               .Replace("\\b", "\b")
                                                               .Replace("\\f", "\f"); // Record Separator
               rightColumnSeparator = ((string)definition["cSeparator"]).Replace("\\n", "\n")
                                                             .Replace("\\r", "\r")
                                                             .Replace("\\t", "\t")
                                                             .Replace("\\v", "\v")
                                                             .Replace("\\b", "\b")
                                                             .Replace("\\f", "\f"); // Column Separator


               JArray dataTypes = JArray.Parse((string)definition["dataTypes"]);

               for (int i = 0; i < dataTypes.Count; i++)
               {
                  JObject nameType = (JObject)dataTypes[i];
                  string key = (string)nameType["header"];
                  Utils.DataType type = (Utils.DataType)Enum.Parse(typeof(Utils.DataType), ((string)nameType["type"]).ToUpper());
                  string format = null;
                  if (nameType["formatDetails"] != null)
                     format = (string)nameType["formatDetails"];
                  rightDataTypes[key] = new Utils.Data(type, format);
               }
            }

            // matching definition parse
            {
               // The matching definition has no formatProperties wrapper; its keys sit on the
               // top-level object.
               JObject definition = JObject.Parse(System.IO.File.ReadAllText(matchingDefinitionPath));

               // Only leftKeys is read, so keyTags holds key names as they appear on the left
               // side.
               JArray keys = (JArray)definition["leftKeys"]; // keys

               for (int i = 0; i < keys.Count; i++)
               {
                  keyTags.Add((string)keys[i]);
               }

               // toCompare and toShow are read only when both exist; when either is missing,
               // compareTags and showTags stay unchanged.
               isCompareAndShowPresent = definition["toCompare"] != null && definition["toShow"] != null; // to compare and to show marked
               if (isCompareAndShowPresent)
               {
                  JArray toCompare = (JArray)definition["toCompare"];

                  for (int i = 0; i < toCompare.Count; i++)
                  {
                     compareTags.Add((string)toCompare[i]);
                  }

                  JArray toShow = (JArray)definition["toShow"];

                  for (int i = 0; i < toShow.Count; i++)
                  {
                     showTags.Add((string)toShow[i]);
                  }

               }

               // Each order maps a header name to its position, e.g. ["id","amount"] gives id to 0
               // and amount to 1; a repeated name keeps its last index. BuildViewForPage passes
               // these to GetColumnsAsView, and they stay null unless both arrays are present.
               if (definition["leftElementsOrder"] != null && definition["rightElementsOrder"] != null) // elements order
               {
                  leftElementsOrder = new Dictionary<string, int>();
                  rightElementsOrder = new Dictionary<string, int>();

                  JArray leftOrder = (JArray)definition["leftElementsOrder"];

                  for (int i = 0; i < leftOrder.Count; i++)
                  {
                     leftElementsOrder[(string)leftOrder[i]] = i;
                  }

                  JArray rightOrder = (JArray)definition["rightElementsOrder"];

                  for (int i = 0; i < rightOrder.Count; i++)
                  {
                     rightElementsOrder[(string)rightOrder[i]] = i;
                  }
               }

               // Mappings are stored both ways; if two left fields map to one right field,
               // rightToLeftMappings keeps the later left field.
               if (definition["elementsMapping"] != null) // mappings
               {
                  isMappingPresents = true;
                  JArray mapping = (JArray)definition["elementsMapping"];

                  for (int i = 0; i < mapping.Count; i++)
                  {
                     JObject mappingPair = (JObject)mapping[i];
                     string fromLeft = (string)mappingPair["leftField"];
                     string toRight = (string)mappingPair["rightField"];
                     leftToRightMappings[fromLeft] = toRight;
                     rightToLeftMappings[toRight] = fromLeft;
                     rightMappedElements.Add(toRight);
                  }
               }
            }
         }

         lineMappingPresents = true;

         // The parsers only receive paths and separators here; loadResults calls
         // CreateRecordsMarkup before RecordCount or GetRecord is used.
         leftParser = new DelimitedParser(leftFilePath, leftRecordSeparator, leftColumnSeparator);
         rightParser = new DelimitedParser(rightFilePath, rightRecordSeparator, rightColumnSeparator);

         // Builds per-column indexes from column name to the sorted record IDs that have a
         // difference or a missed mismatch there.
         getDiffsAmdMissedMismachesToResordIds(diffsByPath, missesByRow, diffsMismatchesToRecordIds, missedMismatchesToResordIds);
         // The timer gets its handler here but is neither started nor given an interval in this
         // constructor.
         this.checkOutTimer = new System.Timers.Timer();
         this.checkOutTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimedEvent);
      }

      /// <summary>
      /// Inverts both inputs into column-name to record-ID maps, adding to any entries already in
      /// the output dictionaries. Diff keys are split on every colon; the first part is the record
      /// and the second the column, so "7:Price" adds 7 under "Price" and any later parts are
      /// ignored. Keys whose first part is not an integer are skipped. SortedSet keeps each
      /// column's IDs ascending and without duplicates.
      /// </summary>
      internal static void getDiffsAmdMissedMismachesToResordIds(Dictionary<string, Utils.DifferenceDescription> diffsByPath, Dictionary<int, List<KeyValuePair<string, Utils.DifferenceDescription>>> missesByRow, Dictionary<string, SortedSet<int>> diffsMismatchesToRecordIds, Dictionary<string, SortedSet<int>> missedMismatchesToResordIds)
      {
         foreach (var diff in diffsByPath)
         {
            if (diff.Key.Contains(":"))
            {
               var keys = diff.Key.Split(':');
               int recordId;
               bool isInt = Int32.TryParse(keys[0], out recordId);
               if (!isInt)
               {
                  continue;
               }

               if (!diffsMismatchesToRecordIds.ContainsKey(keys[1]))
               {
                  diffsMismatchesToRecordIds.Add(keys[1], new SortedSet<int>() { recordId });
               }
               else
               {
                  diffsMismatchesToRecordIds[keys[1]].Add(recordId);
               }
            }
         }

         foreach (var row in missesByRow)
         {
            foreach (var missedMismatch in row.Value)
            {
               if (!missedMismatchesToResordIds.ContainsKey(missedMismatch.Key))
               {
                  missedMismatchesToResordIds.Add(missedMismatch.Key, new SortedSet<int>() { row.Key });
               }
               else
               {
                  missedMismatchesToResordIds[missedMismatch.Key].Add(row.Key);
               }
            }
         }

      }


      #region UI_Events

      /// <summary>
      /// Walks up the visual tree from the OK button to the ContextMenu hosting it, reads the
      /// "mismatches only" checkbox from the columns sub-menu template, hides columns when it is
      /// checked, and closes the menu, which raises the Closed handler.
      /// </summary>
      private void paramsDataGrid_DG_PART_OkButton_main_Click(object sender, RoutedEventArgs e)
      {
         // Clearing checkBoxStateTaken makes the next menu close take the checkbox state as the new setting.
         checkBoxStateTaken = false;
         var btn = sender as Button;
         if (btn == null) return;

         System.Windows.DependencyObject target = btn;

         // The walk stops at a ContextMenu or at the tree root; when no ContextMenu is found, the
         // click does nothing.
         while (target != null && VisualTreeHelper.GetParent(target) != null && !(target is ContextMenu))
         {
            target = VisualTreeHelper.GetParent(target);
         }

         ContextMenu itemsPresenter = target as ContextMenu;
         if (itemsPresenter == null) return;
         MenuItem partColumnsMenuItem = itemsPresenter.Template.FindName("PART_columns_menu_item", itemsPresenter) as MenuItem;
         MenuItem columnsMenu = partColumnsMenuItem.Items[0] as MenuItem;
         if (columnsMenu == null) return;
         CheckBox mismatchesOnly = columnsMenu.Template.FindName("PART_ContainMismatch", columnsMenu) as CheckBox;
         if (mismatchesOnly == null) return;

         if (mismatchesOnly.IsChecked.Value)
            hideFullyMatchedColumns();

         itemsPresenter.IsOpen = false;
      }

      /// <summary>
      /// Only LEFT, RIGHT, DIFF and Comment columns are filtered: each stays visible when its
      /// HeaderItem tag is in visibleColumns. Every other column, such as a key column, is forced
      /// visible, so a column hidden earlier comes back.
      /// </summary>
      private void hideFullyMatchedColumns()
      {
         foreach (var item in paramsDataGrid.parametersDataGrid.Columns)
         {
            var header = item.Header.ToString();
            if (header.StartsWith("LEFT") || header.StartsWith("RIGHT") || header.StartsWith("DIFF") || header.StartsWith("Comment"))
            {
               var tag = item.GetValue(DataGridHelper.Tag) as HeaderItem;
               item.Visibility = visibleColumns.Contains(tag) ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
               item.Visibility = Visibility.Visible;
            }
         }

      }

      /// <summary>
      /// Checking applies the hiding at once; unchecking makes every column visible, including
      /// those outside the four filtered prefixes.
      /// </summary>
      private void paramsDataGrid_DG_MenuItem_OnlyMismatches_Changed(object sender, RoutedEventArgs e)
      {
         checkBoxStateTaken = false;
         CheckBox partColumnsMenuItem = sender as CheckBox;
         if (partColumnsMenuItem == null) return;
         else if (partColumnsMenuItem.IsChecked.Value)
         {
            hideFullyMatchedColumns();
         }
         else
         {
            foreach (var item in paramsDataGrid.parametersDataGrid.Columns)
            {
               item.Visibility = Visibility.Visible;
            }
         }
      }

      /// <summary>
      /// Right after a checkbox change or OK click, the next close stores the checkbox state as the
      /// setting and sets checkBoxStateTaken. Later closes can only turn the setting off. E.g.
      /// check and press OK: the close stores true; reopen, leave it checked and close: it stays
      /// true.
      /// </summary>
      private void paramsDataGrid_DG_RootContextMenu_Closed(object sender, RoutedEventArgs e)
      {
         var itemsPresenter = sender as System.Windows.Controls.ContextMenu;
         if (itemsPresenter == null) return;
         MenuItem partColumnsMenuItem = itemsPresenter.Template.FindName("PART_columns_menu_item", itemsPresenter) as MenuItem;
         MenuItem columnsMenu = partColumnsMenuItem.Items[0] as MenuItem;
         if (columnsMenu == null) return;
         CheckBox mismatchesOnly = columnsMenu.Template.FindName("PART_ContainMismatch", columnsMenu) as CheckBox;
         if (mismatchesOnly == null) return;

         if (!checkBoxStateTaken)
         {
            this.columnOnlyWithMismatch = mismatchesOnly.IsChecked.Value;
            checkBoxStateTaken = true;
         }
         else
         {
            if (!mismatchesOnly.IsChecked.Value)
               this.columnOnlyWithMismatch = false;
         }
             
      }

      /// <summary>
      /// Restores the stored setting into the checkbox each time the menu opens, so the checkbox
      /// shows the setting last taken on close rather than an unapplied change.
      /// </summary>
      private void paramsDataGrid_DG_RootContextMenu_Opened(object sender, RoutedEventArgs e)
      {
         var rootmenu = sender as MenuItem;
         if (rootmenu == null) return;
         MenuItem partColumnsMenuItem = rootmenu.Items[0] as MenuItem;
         if (partColumnsMenuItem == null) return;
         CheckBox mismatchesOnly = partColumnsMenuItem.Template.FindName("PART_ContainMismatch", partColumnsMenuItem) as CheckBox;
         if (mismatchesOnly == null) return;

         mismatchesOnly.IsChecked = this.columnOnlyWithMismatch;
      }


      /// <summary>
      /// Comment links in grid cells are handled by the shared PagedGrid logic against this
      /// dialog's grid.
      /// </summary>
      private void Hyperlink_Click(object sender, RoutedEventArgs e) => PagedGrid.CommentLinkClick(sender, paramsDataGrid);
      #endregion


      #region UI_methods

      /// <summary>
      /// Rebuilds the grid for one page. Columns are cleared, items built from both parsers, and
      /// columns derived from those items with the data types and element order; the items go to
      /// the grid and the view model. The page label is one-based over both sides' pages, e.g. page
      /// 0 with 3 left and 2 right pages shows "Page: 1 / 5".
      /// </summary>
      private void BuildViewForPage(int pageNumber)
      {
         curPageNumber = pageNumber;
         dc.DataGridMultiRowModel.Columns.Clear();

         ObservableCollection<ListItem> view = this.BuildItems(leftParser, rightParser, pageNumber);
         bool? isFoundPKColumn;
         ObservableCollection<DataGridColumn> dataGridColumns;

         GetColumnsAsView(view, this.Resources, this.leftDataTypes, this.rightDataTypes, out isFoundPKColumn, out dataGridColumns, leftElementsOrder, rightElementsOrder);

         this.paramsDataGrid.parametersDataGrid.ItemsSource = view;

         this.dc.DataGridMultiRowModel.ListItems = view;
         this.dc.DataGridMultiRowModel.Columns = dataGridColumns;
         this.IsContainsPKColumns = isFoundPKColumn;

         LabelPageNumber.Content = "Page: " + (pageNumber + 1) + " / " + (leftPagesCount + rightPagesCount);

         // Columns were rebuilt, so the "mismatches only" hiding has to be applied again for each
         // page.
         if (this.columnOnlyWithMismatch)
         {
            this.hideFullyMatchedColumns();
         }

         this.paramsDataGrid.parametersDataGrid.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayIndex", System.ComponentModel.ListSortDirection.Ascending));

         // Check-out marks are applied only when primary-key columns are not known to be missing;
         // a null result counts as present.
         if (GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet && IsContainsPKColumns != false)
         {
            if (otherUsersCheckedOutRecords.Count > 0)
            {
               this.paramsDataGrid.CheckOutRecordsByOtherUsersInCurrPage(otherUsersCheckedOutRecords);
            }
            if (userCheckedOutRecords.Count > 0)
            {
               this.paramsDataGrid.CheckOutRecordsInCurrPage(userCheckedOutRecords);
            }
            GlobalConfigs.toolbarInfo.IsLiveWorksheetEnabled = true;
         }

         this.paramsDataGrid.FitToCharacterLength();

         if (curHeaderNameWithFilter != null)
         {
            DataGridColumn filterColumn = this.paramsDataGrid.parametersDataGrid.Columns.Where(x => x.Header.ToString().Equals(curHeaderNameWithFilter) && x.GetValue(DataGridHelper.Tag) as HeaderItem == curHeaderWithFilter).FirstOrDefault();
         }

         this.paramsDataGrid.UpdateColumnsIcons();

         // A pending edit marks the comment metrics as outdated and shows the warning once;
         // isDirty is then reset so the next page does not repeat it.
         if (isDirty)
         {
            isOutdated = true;
            dpCommentStatusWarning.Visibility = Visibility.Visible;
            isDirty = false;
         }

      }

      /// <summary>
      /// Dispatcher.Invoke waits for the delegate to finish, so the grid, headers and filters are
      /// set up before loadDashboardMetrics starts its worker. The delegate throws when a file has
      /// fewer records than its header row count.
      /// </summary>
      public void loadResults()
      {
         Application.Current.Dispatcher.Invoke(delegate 
         {
            // The profile is passed by ref, so a subscriber can replace currentProfile before any
            // filtering uses it.
            onApplyLatestProfile?.Invoke(comparisonID, ref currentProfile);

            // Handle the comparison result summary if exists in tab 1 of the dialog
            var metrics = File.ReadAllText(summaryPath);
            // The summary tab is chosen only when the summary file text contains
            // "dashboardMetrics"; otherwise the results tab is chosen and the first grid row gets
            // zero height.
            if (metrics.Contains("dashboardMetrics"))
            {
               GetSummaryView(metrics);
               this.ComparisonSummary.IsChecked = true;
            }
            else
            {
               this.ComparisonResult.IsChecked = true;
               this.grid_Main.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);   
            }

            BindingOperations.SetBinding(this.paramsDataGrid.parametersDataGrid, DataGrid.ItemsSourceProperty, new Binding()
            {
               Path = new PropertyPath("ListItems"),
               Source = this.dc.DataGridMultiRowModel
            });

            // Record markup has to come first: the loop below, the paging and the header lookups
            // all depend on RecordCount and GetRecord.
            leftParser.CreateRecordsMarkup();
            rightParser.CreateRecordsMarkup();

            // Only data records between header and footer are checked, e.g. 1 header row, 1 footer
            // row and 10 records check indices 1 to 8; unmapped ones become left-only.
            for (int i = leftHeaderRowsCount; i < leftParser.RecordCount - leftFooterRowsCount; i++)
            {
               if (!mappedLeftRecordIDs.Contains(i))
               {
                  leftOnlyRecordsIDs.Add(i);
               }
            }

            // Filtered records and page counts are computed from the record sets complete at this
            // point, including the left-only records just added.
            this.ResetFilteredRecords();
            this.CalculateNumberOfPages();

            if (leftHeaderRowsCount > leftParser.RecordCount)
            {
               throw new Exception("Left file records number is less than " + leftHeaderRowsCount + " of header rows");
            }

            // A specified header comes from the file at the one-based position; without one, a
            // header is generated from the parser, the header and footer counts and the column
            // separator.
            leftHeaders = isLeftHeaderSpecified ? leftParser.GetRecord(leftHeaderAt - 1) : null;

            if (leftHeaders == null)
            {
               leftHeaders = Utils.generateDelimitedHeader(leftParser, leftHeaderRowsCount, leftFooterRowsCount, leftColumnSeparator);
            }

            // A set of left header names is kept for lookups; no matching set is built for the
            // right side here.
            leftHeadersSet = new HashSet<string>();
            foreach (var item in leftHeaders)
            {
               leftHeadersSet.Add(item);
            }

            if (rightHeaderRowsCount > rightParser.RecordCount)
            {
               throw new Exception("Right file records number is less than " + rightHeaderRowsCount + " of header rows");
            }
            rightHeaders = isRightHeaderSpecified ? rightParser.GetRecord(rightHeaderAt - 1) : null;

            if (rightHeaders == null)
            {
               rightHeaders = Utils.generateDelimitedHeader(rightParser, rightHeaderRowsCount, rightFooterRowsCount, rightColumnSeparator);
            }

            // The startup flag decides whether the dialog opens with the default mismatch filter
            // or with no filters at all.
            if (startWithMismatchesOnly == true)
            {
               SetDefaultFilter();
            }
            else
            {
               ClearFilters();
            }

            // The exception, approval and comment status tables begin with empty metrics views.
            this.parametersExceptionStatus.ItemsSource = Utils.GetEmptyExcStatusMetricsView();
            this.parametersApprovalStatus.ItemsSource = Utils.GetEmptyAprStatusMetricsView();
            this.parametersCommentsStatus.ItemsSource = Utils.GetEmptyCommentsStatusView();

            // Editing is locked on every grid item when primary-key columns are known to be
            // missing; a null value leaves items editable.
            if (this.IsContainsPKColumns == false)
            {
               foreach(ListItem item in this.paramsDataGrid.parametersDataGrid.Items)
               {
                  item.setLockRecordForEditing(true);
               }
            }

         },System.Windows.Threading.DispatcherPriority.Background);
         this.loadDashboardMetrics();
      }

      /// <summary>
      /// Each call creates a fresh BackgroundWorker. The DoWork handler removes itself first, so it
      /// runs only once, and refreshCommentMetrics(true) runs on the worker thread. Completion
      /// re-enables both refresh buttons.
      /// </summary>
      public void loadDashboardMetrics()
      {
         asyncWorker = new BackgroundWorker
         {
            WorkerReportsProgress = true,
            WorkerSupportsCancellation = true
         };

         DoWorkEventHandler workHandler = null;
         workHandler = new DoWorkEventHandler((sender, args) =>
         {
            asyncWorker.DoWork -= workHandler;
            refreshCommentMetrics(true);
         });
         asyncWorker.DoWork += workHandler;

         asyncWorker.RunWorkerCompleted += delegate
         {
            this.BtnRefreshMetrics.IsEnabled = true;
            this.BtnRefreshCommentMetrics.IsEnabled = true;
         };

         asyncWorker.RunWorkerAsync();

      }


      /// <summary>
      /// CancelAsync only sets CancellationPending on the worker. The refresh buttons are
      /// re-enabled and both warnings shown right away, and isOutdated marks the metrics as stale.
      /// </summary>
      private void cancelLoadingDashboardMetrics()
      {
         asyncWorker.CancelAsync();
         this.BtnRefreshCommentMetrics.IsEnabled = true;
         this.BtnRefreshMetrics.IsEnabled = true;
         this.dpExcAprStatusWarning.Visibility = Visibility.Visible;
         this.dpCommentStatusWarning.Visibility = Visibility.Visible;
         isOutdated = true;
      }
      #endregion

   }
}
