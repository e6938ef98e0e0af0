/*
 * Shows regression test results as a tree of test case, workflow step and comparison rows in a WPF
 * tree list, and exports the same tree to an Excel sheet. updateStatus feeds results in: on the
 * first result for a test case it creates a route row through getRouteRow, fills one step row by
 * index, and appends comparison rows under the Comparison step. finalizeStatuses then rolls step
 * statuses up to each test case and snapshots the top-level rows that filterByStatus and
 * clearFilterByStatus rebuild the view from. assignToTable must run before the others because they
 * refresh or read the table it stores. Header clicks re-sort the tree, and addTableAsSheet walks
 * rowByRouteName to write the sheet plus linked HTML or text files into a folder.
 */
using MonitoringControls;
using OfficeOpenXml;
using OfficeOpenXml.Style.XmlAccess;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using static RegressionTool.Utils;

namespace RegressionTool
{
    internal class TestcaseBasedTreeGridWriter : TableWriter
    {
        /// <summary>
        /// Invisible root whose ChildRows are the route rows shown in the tree; assignToTable sets
        /// it as the tree list's Model, so changing its ChildRows changes what is displayed.
        /// </summary>
        TableRow rootRow = new TableRow(0);
        /// <summary>
        /// Last column sorted by a header click, together with its direction, so that a second
        /// click on the same column reverses the order while a click on a new column starts with
        /// isAscendingSorting set to true.
        /// </summary>
        string lastSortedColumnName = null;
        bool isLastSortAscending = true;
        /// <summary>
        /// Maps each route name to its route row so that repeated updateStatus and setJIRALink
        /// calls reuse one row instead of creating duplicates; addTableAsSheet and finalizeStatuses
        /// iterate this map rather than the displayed rows, so filtering does not affect them.
        /// </summary>
        Dictionary<string, TableRow> rowByRouteName = new Dictionary<string, TableRow>();
        Dictionary<string, TableRow> rowByTestFileName = new Dictionary<string, TableRow>();
        /// <summary>
        /// Per test case, maps a result file name to the name of its comparison details file;
        /// addTableAsSheet looks up the XML to merge here and falls back to a default name when
        /// there is no entry.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> testCaseToComparisonDetailsName = new Dictionary<string, Dictionary<string, string>>();
        Dictionary<string, Dictionary<string, string>> leftDatasetDefinitionName = new Dictionary<string, Dictionary<string, string>>();
        Dictionary<string, Dictionary<string, string>> rightDatasetDefinitionName = new Dictionary<string, Dictionary<string, string>>();
        Dictionary<string, Dictionary<string, string>> matchingDefinitionName = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Filled by setMismatchesProfilePath; the first non-empty path registered for a test case
        /// is kept.
        /// </summary>
        Dictionary<string, string> testCaseToMismatchesProfilePath = new Dictionary<string, string>();
        Dictionary<string, MismatchesProfileParser.MismatchesProfile> mismatchesProfiles = new Dictionary<string, MismatchesProfileParser.MismatchesProfile>();
        Dictionary<string, MismatchesProfileParser.MismatchesProfile> newMismatchesProfiles = new Dictionary<string, MismatchesProfileParser.MismatchesProfile>();

        /// <summary>
        /// Each of these overrides returns the field itself and not a copy, so callers read and
        /// change the writer's live maps and settings.
        /// </summary>
        public override Dictionary<string, Dictionary<string, string>> TestCaseToComparisonDetailsName
        {
            get { return testCaseToComparisonDetailsName; }
        }

        public override bool IsForLiveMonitoring
        {
            get { return isForLiveMonitoring; }
        }
        public override bool CanUserApprove
        {
            get { return canUserApprove; }
        }

        public override Dictionary<string, Dictionary<string, string>> LeftDatasetDefinitionName
        {
            get { return leftDatasetDefinitionName; }
        }

        public override Dictionary<string, Dictionary<string, string>> RightDatasetDefinitionName
        {
            get { return rightDatasetDefinitionName; }
        }

        public override Dictionary<string, Dictionary<string, string>> MatchingDefinitionName
        {
            get { return matchingDefinitionName; }
        }

        public override Configs Configs
        {
            get { return configs; }
        }

        public override TabControl TabControl
        {
            get { return tabControl; }
        }

        public override string RemoteFolderName
        {
            get { return remoteFolderName; }
        }

        public override string CorrelationId
        {
            get { return correlationId; }
        }

        public override string RunCorrelationId
        {
            get { return runCorrelationId; }
        }

        public override Dictionary<string, MismatchesProfileParser.MismatchesProfile> MismatchesProfiles
        {
            get { return mismatchesProfiles; }
        }

        public override Dictionary<string, MismatchesProfileParser.MismatchesProfile> NewMismatchesProfiles
        {
            get { return newMismatchesProfiles; }
        }

        public override Dictionary<string, string> TestCaseToMismatchesProfilePath
        {
            get { return testCaseToMismatchesProfilePath; }
        }

        /// <summary>
        /// Suffix of this folder name after its last underscore is parsed as a run timestamp by the
        /// Open Monitoring command in updateStatus, and in live monitoring the folder is also part
        /// of the download address built by addTableAsSheet.
        /// </summary>
        private string remoteFolderName = null;
        private string correlationId = null;
        private string runCorrelationId = null;
        private bool isForLiveMonitoring = false;
        private bool isGridView = false;
        /// <summary>
        /// Stays null until assignToTable runs; updateStatus, getRouteRow, the filter methods and
        /// sorting all call into it.
        /// </summary>
        private Aga.Controls.Tree.TreeList table = null;
        /// <summary>
        /// Snapshot of the route rows taken at the end of finalizeStatuses; the filter methods
        /// rebuild rootRow from it, so they only see test cases that existed when that snapshot was
        /// taken.
        /// </summary>
        private ObservableCollection<TableRow> testCasesRows = new ObservableCollection<TableRow>();

        Configs configs;
        bool canUserApprove;
        TabControl tabControl;

        Utils.ObjectType format;

        /// <summary>
        /// Only stores its arguments; the tree control is attached separately through
        /// assignToTable.
        /// </summary>
        public TestcaseBasedTreeGridWriter(TabControl tabControl, bool isForLiveMonitoring, bool canUserApprove, Configs configs)
        {
            this.tabControl = tabControl;
            this.isForLiveMonitoring = isForLiveMonitoring;
            this.canUserApprove = canUserApprove;
            this.configs = configs;
        }

        /// <summary>
        /// Replaces any earlier profile for the test case and pairs it with a new profile built
        /// only from its current and prior comment libraries, which is what NewMismatchesProfiles
        /// then returns for that case.
        /// </summary>
        public override void setMismatchesProfile(string testCaseName, MismatchesProfileParser.MismatchesProfile mismatchesProfile)
        {
            mismatchesProfiles[testCaseName] = mismatchesProfile;
            newMismatchesProfiles[testCaseName] = new MismatchesProfileParser.MismatchesProfile(mismatchesProfile.CurrentCommentsLibrary, mismatchesProfile.PriorCommentsLibrary);
        }

        /// <summary>
        /// Returns null, rather than throwing, when no profile was set for the test case.
        /// </summary>
        public override MismatchesProfileParser.MismatchesProfile getMismatchesProfile(string testCaseName)
        {
            MismatchesProfileParser.MismatchesProfile result;
            return mismatchesProfiles.TryGetValue(testCaseName, out result) ? result : null;
        }

        public override void setComparisonResultsData(string comparisonResultPath, XmlDocument additionalComparisonDoc = null)
        {
        }

        public override void setRemoteFolder(string remoteFolderName)
        {
            this.remoteFolderName = remoteFolderName;
        }

        public override void setCorrId(string correlationId)
        {
            this.correlationId = correlationId;
        }

        public override void setRunCorrId(string correlationId)
        {
            runCorrelationId = correlationId;
        }

        /// <summary>
        /// Sorts the tree when a column header is clicked. The column name comes from the header's
        /// text content. A header with no text or with the text "Test Case" is accepted only when
        /// it is at index 0 among the presenter's columns, and is then treated as "First Column".
        /// Clicks on other headers without text, and on headers with no matching comparison, change
        /// nothing, including the remembered sort state.
        /// </summary>
        private void ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            bool isAscendingSorting;
            GridViewColumnHeader currentHeaderClicked = sender as GridViewColumnHeader;
            if (currentHeaderClicked == null)
                return;

            bool isFirstColumn = false;
            String columnName = currentHeaderClicked.Content as string;
            if (String.IsNullOrEmpty(columnName) || columnName.Equals("Test Case"))
            {
                GridViewHeaderRowPresenter headerRowPresenter = currentHeaderClicked.Parent as GridViewHeaderRowPresenter;
                if (headerRowPresenter == null)
                    return;

                isFirstColumn = headerRowPresenter.Columns.IndexOf(currentHeaderClicked.Column) == 0;
                if (!isFirstColumn)
                {
                    return;
                }
                columnName = "First Column";
            }

            // A second click on the same column flips the stored direction; a click on any other
            // column resets it to true.
            isAscendingSorting = columnName == lastSortedColumnName ? !isLastSortAscending : true;

            Comparison<TableRow> comparison = null;

            // Each branch compares one string property with String.CompareTo and chooses the
            // operand order from isAscendingSorting. "Workflow Status" and "Status" share a
            // comparison, as do "Comparison Details" and "Status Details".
            if (columnName.Equals("File Names"))
            {
                comparison = (row1, row2) =>
                {
                    return !isAscendingSorting ? row1.ComparisonID.CompareTo(row2.ComparisonID) :
                        row2.ComparisonID.CompareTo(row1.ComparisonID);
                };
            }
            else if (columnName.Equals("Test Object Type"))
            {
                comparison = (row1, row2) =>
                {
                    return !isAscendingSorting ? row1.TestObjectType.CompareTo(row2.TestObjectType) :
                        row2.TestObjectType.CompareTo(row1.TestObjectType);
                };
            }
            else if (columnName.Equals("Workflow Status") || columnName.Equals("Status"))
            {
                comparison = (row1, row2) =>
                {
                    return !isAscendingSorting ? row1.WorkflowStatus.CompareTo(row2.WorkflowStatus) :
                        row2.WorkflowStatus.CompareTo(row1.WorkflowStatus);
                };
            }
            else if (columnName.Equals("Error Message"))
            {
                comparison = (row1, row2) =>
                {
                    return !isAscendingSorting ? row1.ErrorMessage.CompareTo(row2.ErrorMessage) :
                        row2.ErrorMessage.CompareTo(row1.ErrorMessage);
                };
            }
            else if (columnName.Equals("Comparison Details") || columnName.Equals("Status Details"))
            {
                comparison = (row1, row2) =>
                {
                    return !isAscendingSorting ? row1.ComparisonDetails.CompareTo(row2.ComparisonDetails) :
                        row2.ComparisonDetails.CompareTo(row1.ComparisonDetails);
                };
            }
            else if (columnName.Equals("Comment"))
            {
                comparison = (row1, row2) =>
                {
                    return !isAscendingSorting ? row1.CommentText.CompareTo(row2.CommentText) :
                        row2.CommentText.CompareTo(row1.CommentText);
                };
            }
            else if (columnName.Equals("Duration"))
            {
                comparison = (row1, row2) =>
                {
                    return !isAscendingSorting ? row1.Duration.CompareTo(row2.Duration) :
                        row2.Duration.CompareTo(row1.Duration);
                };
            }
            else if (isFirstColumn)
            {
                comparison = (row1, row2) =>
                {
                    return !isAscendingSorting ? row1.ExpandText.CompareTo(row2.ExpandText) :
                        row2.ExpandText.CompareTo(row1.ExpandText);
                };
            }

            if (comparison == null)
            {
                return;
            }

            // Sort state is recorded only once a comparison exists, so ignored clicks leave the
            // toggle where it was.
            lastSortedColumnName = columnName;
            isLastSortAscending = isAscendingSorting;

            // The first column and Duration reorder the route rows under the root. Every other
            // column reorders only the comparison rows held under each route's fifth child, the
            // Comparison step built by getRouteRow, so the step rows themselves never move.
            if (isFirstColumn || columnName.Equals("Duration"))
            {
                // Rows are copied to a list, sorted there, and put back in order, because the
                // ObservableCollection cannot be sorted in place.
                List<TableRow> sortedList = rootRow.ChildRows.ToList();
                sortedList.Sort(comparison);
                rootRow.ChildRows.Clear();
                foreach (TableRow child in sortedList)
                {
                    rootRow.ChildRows.Add(child);
                }
            }
            else
            {
                foreach (TableRow routeRow in rootRow.ChildRows)
                {
                    List<TableRow> sortedList = routeRow.ChildRows[4].ChildRows.ToList();
                    sortedList.Sort(comparison);
                    routeRow.ChildRows[4].ChildRows.Clear();
                    foreach (TableRow child in sortedList)
                    {
                        routeRow.ChildRows[4].ChildRows.Add(child);
                    }
                }
            }

            table.UpdateTreeList();
        }

        /// <summary>
        /// Rebuilds the visible route list from the snapshot in testCasesRows. A route is kept when
        /// its status text contains the given status. The special value "IGNORE" instead keeps
        /// routes whose status contains "SUCCESS" and whose last step row, the Comparison step, has
        /// a comparison row with "ignore" in its details. Because &amp;&amp; binds tighter than ||,
        /// these are two separate alternatives, and the Count check keeps Last() from running on a
        /// route with no steps.
        /// </summary>
        public override void filterByStatus(string status)
        {
            rootRow.ChildRows.Clear();
            foreach (TableRow routeRow in testCasesRows)
            {
                if (routeRow.WorkflowStatus.Contains(status) && status != "IGNORE" ||
                    status == "IGNORE" && routeRow.WorkflowStatus.Contains("SUCCESS")
                    && routeRow.ChildRows.Count() > 0
                    && routeRow.ChildRows.Last().ChildRows.Where(x => x.ComparisonDetails.Contains("ignore")).Any())
                {
                    rootRow.ChildRows.Add(routeRow);
                }
            }
            table.UpdateTreeList();
        }

        /// <summary>
        /// Restores every route from the finalizeStatuses snapshot in its stored order, so any
        /// reordering from sorting is lost.
        /// </summary>
        public override void clearFilterByStatus()
        {
            rootRow.ChildRows.Clear();
            foreach (TableRow routeRow in testCasesRows)
            {
                rootRow.ChildRows.Add(routeRow);
            }
            table.UpdateTreeList();
        }

        /// <summary>
        /// Attaches the tree list and, on the UI thread, makes rootRow its model. It then adds a
        /// Click handler to the "treeListColumnHeaderStyle" resource and uses that style for the
        /// GridView headers, which is how ColumnHeaderClick gets wired up. Any exception, such as a
        /// control that is not a TreeList or a missing resource, is swallowed.
        /// </summary>
        public override void assignToTable(Control Table)
        {
            table = Table as Aga.Controls.Tree.TreeList;
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    table.Model = rootRow;

                    Style GridViewColumnHeaderStyle = (Style)table.Resources["treeListColumnHeaderStyle"];
                    GridViewColumnHeaderStyle.Setters.Add(new EventSetter(Button.ClickEvent, new RoutedEventHandler(ColumnHeaderClick)));
                    (table.View as GridView).ColumnHeaderContainerStyle = GridViewColumnHeaderStyle;
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes one block per route to a new worksheet: a merged route-name row, a header row,
        /// then one row per step followed by that route's comparison rows. For comparison rows that
        /// carry a link it also writes a file into folder and points an Excel HYPERLINK formula at
        /// it. When addStyles is true the named styles used below are created first. They are
        /// created per package, so later calls on the same package pass false.
        /// </summary>
        public override void addTableAsSheet(ExcelPackage pkg, string sheetName, string folder, ExportStrategy exportStrategy, bool addStyles = false)
        {
            if (addStyles)
            {
                ExcelNamedStyleXml hyperlinkStyle = pkg.Workbook.Styles.CreateNamedStyle("hyperlinkStyle");
                hyperlinkStyle.Style.Font.UnderLine = true;
                hyperlinkStyle.Style.Font.Color.SetColor(System.Drawing.Color.Blue);

                ExcelNamedStyleXml errorStyle = pkg.Workbook.Styles.CreateNamedStyle("errorStyle");
                errorStyle.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                errorStyle.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.Red);

                ExcelNamedStyleXml warningStyle = pkg.Workbook.Styles.CreateNamedStyle("warningStyle");
                warningStyle.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                warningStyle.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.Yellow);

                ExcelNamedStyleXml notReviwedErrorStyle = pkg.Workbook.Styles.CreateNamedStyle("notReviwedErrorStyle");
                notReviwedErrorStyle.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                notReviwedErrorStyle.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.Firebrick);

                ExcelNamedStyleXml successStyle = pkg.Workbook.Styles.CreateNamedStyle("successStyle");
                successStyle.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                successStyle.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.Green);

                ExcelNamedStyleXml detailsSuccessStyle = pkg.Workbook.Styles.CreateNamedStyle("detailsSuccessStyle");
                detailsSuccessStyle.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                detailsSuccessStyle.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.LimeGreen);

                ExcelNamedStyleXml headerStyle = pkg.Workbook.Styles.CreateNamedStyle("headerStyle");
                headerStyle.Style.Font.Bold = true;
                headerStyle.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;

                ExcelNamedStyleXml stepnameStyle = pkg.Workbook.Styles.CreateNamedStyle("stepnameStyle");
                stepnameStyle.Style.Font.Bold = true;
                stepnameStyle.Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            }

            // This local shadows the field of the same name. When it is true the "Comparison
            // results" link column is left out, so every column after Status Details moves one
            // place to the left: for example, Comment lands in column 4 instead of 5.
            bool isGridView = (this.format == Utils.ObjectType.File && !this.isGridView) || this.format == Utils.ObjectType.JSON;

            ExcelWorksheet worksheet = pkg.Workbook.Worksheets.Add(sheetName);
            worksheet.Column(3).Width = 49.29;
            worksheet.Column(isGridView ? 6 : 7).Width = 49.29;

            // Layout per route, with rowIndex starting at 0: the route name goes in row 1, merged
            // across eight columns, and the headers in row 2. After rowIndex++ the first step row
            // is written at rowIndex + 2 = 3, in line with the "Acquire" label. The five steps
            // then fill rows 3 to 7, and comparison rows follow from row 8.
            int rowIndex = 0;
            foreach (String routeName in rowByRouteName.Keys)
            {
                worksheet.Cells[rowIndex + 1, 1].StyleName = "headerStyle";
                worksheet.Cells[rowIndex + 1, 1].Value = routeName;
                worksheet.Cells[rowIndex + 1, 1, (rowIndex + 1), 8].Merge = true;

                worksheet.Cells[rowIndex + 2, 2].StyleName = "headerStyle";
                worksheet.Cells[rowIndex + 2, 2].Value = "Status";

                worksheet.Cells[rowIndex + 2, 3].StyleName = "headerStyle";
                worksheet.Cells[rowIndex + 2, 3].Value = "Status Details";

                worksheet.Cells[rowIndex + 2, isGridView ? 4 : 5].StyleName = "headerStyle";
                worksheet.Cells[rowIndex + 2, isGridView ? 4 : 5].Value = "Comment";

                worksheet.Cells[rowIndex + 2, isGridView ? 5 : 6].StyleName = "headerStyle";
                worksheet.Cells[rowIndex + 2, isGridView ? 5 : 6].Value = "Description";

                worksheet.Cells[rowIndex + 2, isGridView ? 6 : 7].StyleName = "headerStyle";
                worksheet.Cells[rowIndex + 2, isGridView ? 6 : 7].Value = "File Names";

                worksheet.Cells[rowIndex + 2, isGridView ? 7 : 8].StyleName = "headerStyle";
                worksheet.Cells[rowIndex + 2, isGridView ? 7 : 8].Value = "Duration";

                worksheet.Cells[rowIndex + 3, 1].StyleName = "stepnameStyle";
                worksheet.Cells[rowIndex + 3, 1].Value = "Acquire";

                worksheet.Cells[rowIndex + 4, 1].StyleName = "stepnameStyle";
                worksheet.Cells[rowIndex + 4, 1].Value = "Pre-processing";

                worksheet.Cells[rowIndex + 5, 1].StyleName = "stepnameStyle";
                worksheet.Cells[rowIndex + 5, 1].Value = "Processing";

                worksheet.Cells[rowIndex + 6, 1].StyleName = "stepnameStyle";
                worksheet.Cells[rowIndex + 6, 1].Value = "Reporting";

                worksheet.Cells[rowIndex + 7, 1].StyleName = "stepnameStyle";
                worksheet.Cells[rowIndex + 7, 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Top;
                worksheet.Cells[rowIndex + 7, 1].Value = "Comparison";

                // Assumes every key still maps to a route row built by getRouteRow, so the first
                // list holds the five step rows in label order.
                TableRow routeRow = rowByRouteName[routeName];

                ObservableCollection<TableRow> list = routeRow.ChildRows;
                rowIndex++;
                for (int i = 0; i < list.Count; i++)
                {
                    List<StatusItem> statusItems = new List<StatusItem>();
                    // Each StatusItem becomes one cell, and its position j sets the column, j + 1.
                    // The order here must match the header columns written above for both layouts.
                    statusItems.Add(new StatusItem(list[i].ExpandText, new SolidColorBrush(Colors.Transparent), false, null));
                    statusItems.Add(new StatusItem(list[i].WorkflowStatus, list[i].WorkflowStatusColor, false, null));
                    statusItems.Add(new StatusItem(list[i].ComparisonDetails, list[i].ComparisonDetailsColor, false, null));
                    if (!isGridView)
                    {
                        statusItems.Add(new StatusItem(
                            !string.IsNullOrEmpty(list[i].LinkAddress) && string.IsNullOrEmpty(list[i].DescriptionText) ?
                            "Comparison results" : list[i].DescriptionText,
                            list[i].DescriptionColor,
                            !String.IsNullOrEmpty(list[i].LinkAddress), list[i].LinkAddress));
                    }
                    statusItems.Add(new StatusItem(list[i].CommentText, list[i].CommentColor, false, null));
                    statusItems.Add(new StatusItem(list[i].DescriptionText, new SolidColorBrush(Colors.Transparent), false, null));
                    statusItems.Add(new StatusItem(list[i].ComparisonID, list[i].FileNameColor, false, null));
                    statusItems.Add(new StatusItem(list[i].Duration, new SolidColorBrush(Colors.Transparent), false, null));

                    for (int j = 0, count = statusItems.Count; j < count; ++j)
                    {
                        StatusItem item = statusItems[j];


                        // A cell's fill style is chosen from the row's brush colour. Colours with
                        // no matching named style keep the default look.
                        if (Color.Equals(item.color, Colors.Yellow))
                        {
                            worksheet.Cells[rowIndex + 2, j + 1].StyleName = "warningStyle";
                        }
                        else if (Color.Equals(item.color, Colors.Red))
                        {
                            worksheet.Cells[rowIndex + 2, j + 1].StyleName = "errorStyle";
                        }
                        else if (Color.Equals(item.color, Colors.LimeGreen))
                        {
                            worksheet.Cells[rowIndex + 2, j + 1].StyleName = "detailsSuccessStyle";
                        }
                        else if (Color.Equals(item.color, Colors.Green))
                        {
                            worksheet.Cells[rowIndex + 2, j + 1].StyleName = "successStyle";
                        }
                        else if (Color.Equals(item.color, Colors.Firebrick))
                        {
                            worksheet.Cells[rowIndex + 2, j + 1].StyleName = "notReviwedErrorStyle";
                        }

                        // Columns at positions 2 and 6 wrap text, position 1 (status) is centred
                        // both ways, and everything else is aligned to the top.
                        switch (j)
                        {
                            case 2:
                            case 6:
                                worksheet.Cells[rowIndex + 2, j + 1].Style.WrapText = true;
                                worksheet.Cells[rowIndex + 2, j + 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Top;
                                break;
                            case 1:
                                worksheet.Cells[rowIndex + 2, j + 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                                worksheet.Cells[rowIndex + 2, j + 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
                                break;
                            default:
                                worksheet.Cells[rowIndex + 2, j + 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Top;
                                break;
                        }

                        worksheet.Cells[rowIndex + 2, j + 1].Value = item.value;

                        // Only the optional link column in the non-grid layout can be a link. Its
                        // address is unescaped, '+' becomes a space, and the result is turned into
                        // a local file path through Uri.LocalPath.
                        if (item.isLink)
                        {
                            String fileName = "";
                            String linkAddress = Uri.UnescapeDataString(item.linkAddress);
                            linkAddress = linkAddress.Replace('+', ' ');
                            linkAddress = new Uri(linkAddress).LocalPath;

                            // A .txt link is copied into the export folder under the same name,
                            // and the hyperlink points at that copy by its escaped name. If the
                            // copy throws, for example because the file is already present,
                            // fileName stays empty.
                            if (item.linkAddress.EndsWith(".txt"))
                            {
                                try
                                {
                                    var originalFile = new FileInfo(linkAddress);
                                    FileInfo newCopiedFile = originalFile.CopyTo(new DirectoryInfo(folder).FullName + Path.DirectorySeparatorChar + originalFile.Name);
                                    fileName = Uri.EscapeDataString(originalFile.Name);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Other links are treated as result XML files. Their
                                    // comparison results file sits in the same directory and is
                                    // named "I-to-O_results.xml" unless setComparisonDetails
                                    // registered a name for this route and this file name.
                                    FileInfo originalFile = new FileInfo(linkAddress);
                                    String extractName = "I-to-O_results.xml";
                                    if (testCaseToComparisonDetailsName.ContainsKey(routeName))
                                    {
                                        Dictionary<string, string> comparisonDetailsByFileName = testCaseToComparisonDetailsName[routeName];
                                        if (comparisonDetailsByFileName.ContainsKey(originalFile.Name))
                                        {
                                            extractName = comparisonDetailsByFileName[originalFile.Name];
                                        }
                                    }
                                    FileInfo comparisonResult = new FileInfo(Path.Combine(originalFile.DirectoryName, extractName));

                                    Dictionary<string, string> foldersByFiles = new Dictionary<string, string>();
                                    // In live monitoring, a comparison results file that is
                                    // missing or does not contain this test case's results, and a
                                    // missing result file, are collected by file name with their
                                    // local target paths for download.
                                    if ((!comparisonResult.Exists ||
                                        !isComparisonResultPresentsForTestCase(routeName, comparisonResult.FullName)) &&
                                        isForLiveMonitoring)
                                    {
                                        foldersByFiles.Add(extractName, comparisonResult.FullName);
                                    }
                                    if (!originalFile.Exists && isForLiveMonitoring)
                                    {
                                        foldersByFiles.Add(originalFile.Name, originalFile.FullName);
                                    }
                                    if (foldersByFiles.Count > 0)
                                    {
                                        // Files are fetched through the run correlation id when
                                        // the configured version supports the file operations API.
                                        // Otherwise they are downloaded from the results storage
                                        // location joined with remoteFolderName.
                                        if (configs.IsVersionSupportsFileOperationsAPI())
                                        {
                                            GetFilesForRunByListAndSaveBackground(this.runCorrelationId, foldersByFiles, true, out _, out _, out _);
                                        }
                                        else
                                        {
                                            DownloadAndSaveFiles(configs.resultsStorageLocation + remoteFolderName + "/", foldersByFiles);
                                        }
                                    }

                                    // The comparison results are merged into the extract XML and
                                    // rendered to HTML. Any failure in download, load or transform
                                    // is swallowed, and fileName then stays empty.
                                    XmlDocument additionalDoc = new XmlDocument();
                                    additionalDoc.LoadXml(File.ReadAllText(comparisonResult.FullName));
                                    XmlDocument extractDoc = applyComparisonResultsToExtract(list[i].TestFileName,
                                        File.ReadAllText(new FileInfo(linkAddress).FullName), additionalDoc);

                                    // The HTML name comes from the extract name. Example:
                                    // "EXTRACT-orders.xml.xml" loses its 8-character prefix to
                                    // give "orders.xml.xml", then its trailing ".xml" to give
                                    // "orders.xml", then its dots become underscores and ".html"
                                    // is added, giving "orders_xml.html".
                                    String extractFileName = originalFile.Name;
                                    if (extractFileName.StartsWith("EXTRACT-"))
                                    {
                                        extractFileName = extractFileName.Substring(8);
                                    }
                                    if (extractFileName.EndsWith(".xml.xml"))
                                    {
                                        extractFileName = extractFileName.Substring(0, extractFileName.Length - 4);
                                    }
                                    extractFileName = extractFileName.Replace('.', '_') + ".html";
                                    File.WriteAllText(new DirectoryInfo(folder).FullName + Path.DirectorySeparatorChar + extractFileName,
                                        transformXMLToHTML(extractDoc, "Comparison results"));
                                    fileName = Uri.EscapeDataString(extractFileName);
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // The formula uses a relative file name, so the link resolves only
                            // when the workbook is kept next to the files written into folder. The
                            // cell value is embedded unescaped as the link label.
                            worksheet.Cells[rowIndex + 2, j + 1].Formula = "HYPERLINK(\"" + fileName + "\", \"" + item.value + "\")";

                            worksheet.Cells[rowIndex + 2, j + 1].StyleName = "hyperlinkStyle";
                            worksheet.Cells[rowIndex + 2, j + 1].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                            // The link cell's fill defaults to white and follows yellow or red row
                            // colours. Lime green maps to the darker green.
                            System.Drawing.Color textColor = System.Drawing.Color.White;
                            if (Color.Equals(item.color, Colors.Yellow))
                            {
                                textColor = System.Drawing.Color.Yellow;
                            }
                            else if (Color.Equals(item.color, Colors.Red))
                            {
                                textColor = System.Drawing.Color.Red;
                            }
                            else if (Color.Equals(item.color, Colors.LimeGreen))
                            {
                                textColor = System.Drawing.Color.Green;
                            }
                            worksheet.Cells[rowIndex + 2, j + 1].Style.Fill.BackgroundColor.SetColor(textColor);
                        }
                    }
                    rowIndex++;

                    // Of the rows getRouteRow creates, only the Comparison step, the last one,
                    // gets children. When the walk reaches a row with children it switches list to
                    // those children and sets i to -1, so the loop's ++ restarts at 0 and the
                    // comparison rows are written right after the Comparison step row.
                    if (list[i].ChildRows.Count > 0)
                    {
                        list = list[i].ChildRows;
                        i = -1;
                    }
                }

                // Adds one blank row between route blocks. For example, with two comparison rows
                // the last one is written at row 9, rowIndex ends at 8 and becomes 10, and the
                // next route name lands in row 11.
                rowIndex = rowIndex + 2;
            }

            worksheet.Column(1).AutoFit();
            worksheet.Column(2).AutoFit();
            worksheet.Column(4).AutoFit();
            worksheet.Column(5).AutoFit();
            worksheet.Column(isGridView ? 7 : 8).AutoFit();
            worksheet.Column(isGridView ? 8 : 9).AutoFit();
        }

        /// <summary>
        /// Synchronized takes a lock on this writer for the whole call, so concurrent result
        /// updates are applied one at a time. The work itself runs synchronously on the UI thread
        /// through the dispatcher, and every exception is swallowed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public override void updateStatus(string routeName, int rowStepNum, string correlationId,
            string testCaseDescription, TimeSpan duration,
            string[] status, Color[] colors,
            List<string[]> comparisonStatusesList = null, List<Color[]> comparisonColorsList = null,
            string statusDetails = null)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // status[0] is the file part and status[1] the workflow text. A transparent
                    // colour is shown as black.
                    String generalFilePart = status[0];
                    SolidColorBrush genericColor = new SolidColorBrush(colors[0] == Colors.Transparent ?
                        Colors.Black : colors[0]);

                    String workflow = status[1];
                    // "FAILED" is shown as "NOT COMPLETED". For example, "FAILED:timeout" becomes
                    // "NOT COMPLETED:timeout", which the code below splits into the status "NOT
                    // COMPLETED" and the error message "timeout".
                    if (workflow.StartsWith("FAILED"))
                    {
                        workflow = "NOT COMPLETED" + workflow.Substring(6);
                    }
                    SolidColorBrush workflowColor = new SolidColorBrush(colors[1] == Colors.Transparent ?
                        Colors.Black : colors[1]);

                    TableRow routeRow;
                    if (!rowByRouteName.TryGetValue(routeName, out routeRow))
                    {
                        routeRow = getRouteRow(routeName, testCaseDescription);
                    }

                    // rowStepNum indexes the five step rows created by getRouteRow, so it must be
                    // between 0 and 4, where 4 is the Comparison step.
                    routeRow.ChildRows[rowStepNum].TestFileName = generalFilePart;
                    routeRow.ChildRows[rowStepNum].FileNameColor = genericColor;
                    routeRow.ChildRows[rowStepNum].ComparisonID = generalFilePart;
                    routeRow.ChildRows[rowStepNum].ComparisonIDColor = genericColor;
                    routeRow.ChildRows[rowStepNum].WorkflowStatus = workflow != null && workflow.IndexOf(':') != -1 ? workflow.Substring(0, workflow.IndexOf(':')) : workflow;
                    routeRow.ChildRows[rowStepNum].WorkflowStatusColor = workflowColor;
                    String errorMessage = workflow != null && workflow.IndexOf(':') != -1 ? workflow.Substring(workflow.IndexOf(':') + 1) : "";
                    if (!String.IsNullOrEmpty(errorMessage))
                    {
                        routeRow.ChildRows[rowStepNum].ErrorMessage = errorMessage;
                        routeRow.ChildRows[rowStepNum].ErrorMessageColor = workflowColor;
                    }
                    // A not-completed step shows its error message as details. Other steps whose
                    // status is in Statuses show statusDetails, which may be null.
                    if (workflow.StartsWith("NOT COMPLETED"))
                    {
                        routeRow.ChildRows[rowStepNum].ComparisonDetails = errorMessage;
                        routeRow.ChildRows[rowStepNum].ComparisonDetailsColor = workflowColor;
                    }
                    else if (Statuses.Contains(routeRow.ChildRows[rowStepNum].WorkflowStatus))
                    {
                        routeRow.ChildRows[rowStepNum].ComparisonDetails = statusDetails;
                        routeRow.ChildRows[rowStepNum].ComparisonDetailsColor = workflowColor;
                    }

                    // With a correlation id the step gets an Open Monitoring button and a button
                    // that copies the id. Both handlers capture this call's correlationId, and the
                    // monitoring handler reads remoteFolderName when it is clicked.
                    if (correlationId != null)
                    {
                        routeRow.ChildRows[rowStepNum].OpenMonitoringText = "Open Monitoring";
                        routeRow.ChildRows[rowStepNum].OpenMonitoringCommand =
                    new Command(new Command.ButtonOnClickHandler(delegate (object sender, RoutedEventArgs e)
                    {
                        String[] parts = remoteFolderName.Split('_');
                        DateTime startTimestamp;
                        DateTime endTimestamp;

                        // The last underscore-separated part of remoteFolderName is read first as
                        // a full timestamp, giving a window from one hour before to two hours
                        // after it. If that fails it is read as a date only, giving that whole day
                        // up to 23:59:59.
                        try
                        {
                            DateTime dateOnly = DateTime.ParseExact(
                            parts[parts.Length - 1],
                            "yyyy-MM-dd-HH-mm-ss",
                            System.Globalization.CultureInfo.InvariantCulture);
                            startTimestamp = dateOnly.AddHours(-1);
                            endTimestamp = dateOnly.AddHours(2);
                        }
                        catch (Exception)
                        {
                            DateTime dateOnly = DateTime.ParseExact(
                            parts[parts.Length - 1],
                            "yyyy-MM-dd",
                            System.Globalization.CultureInfo.InvariantCulture);
                            startTimestamp = dateOnly;
                            DateTime endOfDay = dateOnly.AddHours(23);
                            endOfDay = endOfDay.AddMinutes(59);
                            endTimestamp = endOfDay.AddSeconds(59);
                        }

                        (GlobalConfigs.mainWindow as EMLRegressionMainWindow).openMonitoring(correlationId, startTimestamp, endTimestamp, 1);
                    }));
                        routeRow.ChildRows[rowStepNum].CopyCorrelationIDCommand =
                    new Command(new Command.ButtonOnClickHandler(delegate (object sender, RoutedEventArgs e)
                    {
                        Clipboard.SetData(DataFormats.Text, correlationId);
                    }));
                    }


                    // A zero duration is treated as "not reported" and leaves any earlier duration
                    // text in place.
                    if (duration.Ticks != 0)
                    {
                        routeRow.ChildRows[rowStepNum].Duration = duration.ToString();
                    }

                    // Add the comparison result.
                    if (comparisonStatusesList != null)
                    {
                        // Each call appends rows under the Comparison node and never clears it, so
                        // results for the same route sent twice appear twice.
                        TableRow comparisonResultNode = routeRow.ChildRows[4];
                        // If the comparison step completed successfully, then the status is the lower of the comparison results
                        String overallStep = routeRow.ChildRows[rowStepNum].WorkflowStatus;
                        SolidColorBrush overallStepColor = routeRow.ChildRows[rowStepNum].WorkflowStatusColor;
                        // comparisonColorsList must run in step with comparisonStatusesList, and
                        // each entry needs at least eight values. Index 3 is the comparison type
                        // and has no colour of its own.
                        for (int i = 0, count = comparisonStatusesList.Count; i < count; ++i)
                        {
                            String[] statusValues = comparisonStatusesList[i];
                            Color[] statusColors = comparisonColorsList[i];

                            String comparisonID = statusValues[0];
                            bool comparisonIDPresents = comparisonID != null;
                            SolidColorBrush comparisonIDColor = new SolidColorBrush(statusColors[0] == Colors.Transparent ?
                                Colors.Black : statusColors[0]);

                            String leftFileID = statusValues[1];
                            // A row without a comparison id is labelled with its left file id, and
                            // comparisonIDPresents records which case applied for
                            // ConfigureComparison.
                            if (comparisonID == null)
                            {
                                comparisonID = leftFileID;
                            }
                            SolidColorBrush leftFileIDColor = new SolidColorBrush(statusColors[1] == Colors.Transparent ?
                                Colors.Black : statusColors[1]);

                            String testObjectType = statusValues[2];
                            SolidColorBrush testObjectTypeColor = new SolidColorBrush(statusColors[2] == Colors.Transparent ?
                                Colors.Black : statusColors[2]);

                            String comparisonType = statusValues[3];

                            String comparisonStatus = statusValues[4];
                            SolidColorBrush statusColor = new SolidColorBrush(statusColors[4] == Colors.Transparent ?
                                Colors.Black : statusColors[4]);

                            // ERROR always replaces the running status, and WARNING replaces it
                            // unless it is already ERROR. For example, a SUCCESS step with results
                            // WARNING, ERROR, WARNING ends as ERROR.
                            if (comparisonStatus.Equals("ERROR") || (comparisonStatus.Equals("WARNING") && !overallStep.Equals("ERROR")))
                            {
                                overallStep = comparisonStatus;
                                overallStepColor = statusColor;
                            }

                            String comparisonDetails = statusValues[5];
                            SolidColorBrush comparisonDetailsColor = new SolidColorBrush(statusColors[5] == Colors.Transparent ?
                                Colors.Black : statusColors[5]);

                            String commentText = statusValues[7];
                            SolidColorBrush commentColor = new SolidColorBrush(statusColors[7] == Colors.Transparent ?
                                Colors.Black : statusColors[7]);

                            String descriptionText = statusValues[6];
                            SolidColorBrush descriptionColor = new SolidColorBrush(statusColors[6] == Colors.Transparent ?
                                Colors.Black : statusColors[6]);

                            TableRow comparisonChildRow = new TableRow(2);
                            comparisonChildRow.ComparisonID = comparisonID;
                            comparisonChildRow.ExpandText = comparisonID;
                            comparisonChildRow.ComparisonIDColor = comparisonIDColor;
                            comparisonChildRow.TestFileName = leftFileID;
                            comparisonChildRow.FileNameColor = leftFileIDColor;
                            comparisonChildRow.TestObjectType = testObjectType;
                            comparisonChildRow.ComparisonType = comparisonType;
                            comparisonChildRow.ObjectTypeColor = testObjectTypeColor;
                            comparisonChildRow.WorkflowStatus = comparisonStatus;
                            comparisonChildRow.WorkflowStatusColor = statusColor;
                            comparisonChildRow.ComparisonDetails = comparisonDetails;
                            comparisonChildRow.ComparisonDetailsColor = comparisonDetailsColor;
                            comparisonChildRow.CommentText = commentText;
                            comparisonChildRow.CommentColor = commentColor;
                            comparisonChildRow.DescriptionColor = descriptionColor;
                            // When the description holds an anchor, the href value is taken as the
                            // link: the start is 9 characters after `<a href="`, and the end is
                            // the next `">`. The row then shows a Configure Comparison button
                            // instead of description text.
                            if (descriptionText.Contains("<a href=\""))
                            {
                                int linkStart = descriptionText.IndexOf("<a href=\"") + 9;
                                int linkEnd = descriptionText.IndexOf("\">", linkStart);
                                comparisonChildRow.LinkAddress = descriptionText.Substring(linkStart, linkEnd - linkStart);

                                Command buttonCommand =
                                new Command(new Command.ButtonOnClickHandler(delegate (object sender, RoutedEventArgs e)
                                {
                                    ConfigureComparison(comparisonChildRow.LinkAddress, routeName, comparisonChildRow.ComparisonID,
                                    leftFileID, comparisonChildRow.ComparisonType, comparisonIDPresents);
                                }));

                                comparisonChildRow.ButtonVisibility = Visibility.Visible;
                                comparisonChildRow.ButtonText = "Configure Comparison";
                                comparisonChildRow.ButtonCommand = buttonCommand;
                            }
                            else
                            {
                                comparisonChildRow.DescriptionText = descriptionText;
                            }
                            comparisonResultNode.ChildRows.Add(comparisonChildRow);
                        }

                        // The rolled-up status overwrites the step's own status only when
                        // comparison results were passed in.
                        routeRow.ChildRows[rowStepNum].WorkflowStatus = overallStep;
                        routeRow.ChildRows[rowStepNum].WorkflowStatusColor = overallStepColor;

                        table.UpdateTreeList();
                    }
                    // For every column except File Names, Error Message and Comment, the width is
                    // first fixed to the rendered width and then set back to NaN. Setting NaN
                    // makes the GridView auto-size that column again to the updated content. A
                    // column already on NaN is given its ActualWidth first so that the second
                    // assignment counts as a change.
                    try
                    {
                        foreach (GridViewColumn column in (table.View as GridView).Columns)
                        {
                            string headerName = column.Header as string;
                            if (headerName == null ||
                                !(headerName == "File Names" || headerName == "Error Message" || headerName == "Comment"))
                            {
                                if (double.IsNaN(column.Width))
                                {
                                    column.Width = column.ActualWidth;
                                }
                                column.Width = double.NaN;
                            }
                        }
                    }
                    catch { }
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates the route row with its five step rows in fixed order: Acquire, Pre-processing,
        /// Processing, Reporting and Comparison. Other code depends on these indices, above all 4
        /// for Comparison. The row is registered in rootRow and rowByRouteName. Because
        /// Dictionary.Add throws on a duplicate name, callers check rowByRouteName first.
        /// </summary>
        private TableRow getRouteRow(string routeName, string testCaseDescription)
        {
            TableRow routeRow = null;
            Application.Current.Dispatcher.Invoke(() =>
            {
                routeRow = new TableRow(0);
                TableRow parseNode = new TableRow(1);
                parseNode.ExpandText = "Acquire";
                TableRow preProcessingNode = new TableRow(1);
                preProcessingNode.ExpandText = "Pre-processing";
                TableRow PrintChoiceNode = new TableRow(1);
                PrintChoiceNode.ExpandText = "Processing";
                TableRow encodeExtractFilterNode = new TableRow(1);
                encodeExtractFilterNode.ExpandText = "Reporting";
                TableRow comparisonResultNode = new TableRow(1);
                comparisonResultNode.ExpandText = "Comparison";

                routeRow.ChildRows.Add(parseNode);
                routeRow.ChildRows.Add(preProcessingNode);
                routeRow.ChildRows.Add(PrintChoiceNode);
                routeRow.ChildRows.Add(encodeExtractFilterNode);
                routeRow.ChildRows.Add(comparisonResultNode);

                routeRow.ExpandText = routeName;
                routeRow.TestCaseDescription = testCaseDescription;

                rootRow.ChildRows.Add(routeRow);
                rowByRouteName.Add(routeName, routeRow);

                table.UpdateTreeList();
            });

            return routeRow;
        }

        /// <summary>
        /// Rolls each route's step statuses and durations up to the route row and expands routes
        /// that did not succeed. It then snapshots the route rows into testCasesRows, which the
        /// filter methods rely on. Run it after all updateStatus calls, because routes added later
        /// are missing from the snapshot.
        /// </summary>
        public override void finalizeStatuses()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (String key in rowByRouteName.Keys)
                    {
                        String testcaseStatus = "";
                        SolidColorBrush testcaseStatusColor = new SolidColorBrush(Colors.Black);
                        TableRow routeRow = rowByRouteName[key];
                        TimeSpan childColorsSum = new TimeSpan();

                        Action<String, SolidColorBrush> adjustFinalValues = delegate (String currentStepStatus, SolidColorBrush workflowStatusColor)
                        {
                            testcaseStatus = currentStepStatus;
                            testcaseStatusColor = workflowStatusColor;
                        };

                        foreach (TableRow next in routeRow.ChildRows)
                        {
                            String currentStepStatus = next.WorkflowStatus;
                            // Only the text before the first newline is compared.
                            currentStepStatus = currentStepStatus.Contains('\n') ? currentStepStatus.Substring(0, currentStepStatus.IndexOf('\n')) : currentStepStatus;

                            // Durations are the TimeSpan strings written by updateStatus, and they
                            // are summed across steps.
                            if (!String.IsNullOrEmpty(next.Duration))
                            {
                                childColorsSum = childColorsSum.Add(TimeSpan.Parse(next.Duration));
                            }

                            // SUCCESS is taken only while nothing is set yet. WARNING and NO_DATA
                            // replace anything except ERROR, and ERROR always replaces.
                            if (currentStepStatus.Equals("SUCCESS") && String.IsNullOrEmpty(testcaseStatus))
                            {
                                adjustFinalValues(currentStepStatus, next.WorkflowStatusColor);
                            }
                            else if ((currentStepStatus.Equals("WARNING") || currentStepStatus.Equals("NO_DATA")) && !testcaseStatus.Equals("ERROR"))
                            {
                                adjustFinalValues(currentStepStatus, next.WorkflowStatusColor);
                            }
                            else if (currentStepStatus.Equals("ERROR"))
                            {
                                adjustFinalValues(currentStepStatus, next.WorkflowStatusColor);
                            }

                            // A step status found in Statuses also replaces the running one when
                            // the running one is empty, SUCCESS, WARNING or NO_DATA, or sits later
                            // in Statuses. So among those non-error values, the last step listed
                            // in Statuses wins.
                            if (Statuses.Contains(currentStepStatus) &&
                                (Statuses.IndexOf(testcaseStatus) > Statuses.IndexOf(currentStepStatus)
                                || String.IsNullOrEmpty(testcaseStatus) ||
                                testcaseStatus.Equals("SUCCESS") || testcaseStatus.Equals("WARNING") || testcaseStatus.Equals("NO_DATA")))
                            {
                                adjustFinalValues(currentStepStatus, next.WorkflowStatusColor);
                            }
                        }

                        routeRow.WorkflowStatus = testcaseStatus;
                        routeRow.WorkflowStatusColor = testcaseStatusColor;
                        if (childColorsSum.Ticks != 0)
                        {
                            routeRow.Duration = childColorsSum.ToString();
                        }

                        // Routes whose status is empty or SUCCESS stay collapsed. Others are
                        // expanded, and so is their Comparison node when its own status is set, is
                        // not SUCCESS, and it has comparison rows.
                        if (!String.IsNullOrEmpty(testcaseStatus) && !testcaseStatus.Equals("SUCCESS"))
                        {
                            table.ExpandNodeByContent(routeRow);
                            TableRow comparisonTabRow = routeRow.ChildRows[4];
                            String caseResult = comparisonTabRow.WorkflowStatus;
                            if (!String.IsNullOrEmpty(caseResult) && !caseResult.Equals("SUCCESS") && comparisonTabRow.ChildRows.Count > 0)
                            {
                                table.ExpandNodeByContent(comparisonTabRow);
                            }
                        }
                    }

                    testCasesRows = new ObservableCollection<TableRow>(rootRow.ChildRows);
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For each of the four maps, only the first registration for a test case is kept. Later
        /// calls for the same test case leave the existing entry untouched.
        /// </summary>
        public override void setComparisonDetails(string testCaseName, Dictionary<string, string> comparisonDetailFilesByFileName,
            Dictionary<string, string> leftDatasetDefinitionsByFileName, Dictionary<string, string> rightDatasetDefinitionsByFileName,
            Dictionary<string, string> matchingDefinitionsByFileName)
        {
            if (!testCaseToComparisonDetailsName.ContainsKey(testCaseName))
            {
                testCaseToComparisonDetailsName.Add(testCaseName, comparisonDetailFilesByFileName);
            }
            if (!leftDatasetDefinitionName.ContainsKey(testCaseName))
            {
                leftDatasetDefinitionName.Add(testCaseName, leftDatasetDefinitionsByFileName);
            }
            if (!rightDatasetDefinitionName.ContainsKey(testCaseName))
            {
                rightDatasetDefinitionName.Add(testCaseName, rightDatasetDefinitionsByFileName);
            }
            if (!matchingDefinitionName.ContainsKey(testCaseName))
            {
                matchingDefinitionName.Add(testCaseName, matchingDefinitionsByFileName);
            }
        }

        public override void setMismatchesProfilePath(string testCaseName, string mismatchesProfilePath)
        {
            if (!String.IsNullOrEmpty(mismatchesProfilePath) && !testCaseToMismatchesProfilePath.ContainsKey(testCaseName))
            {
                testCaseToMismatchesProfilePath.Add(testCaseName, mismatchesProfilePath);
            }
        }

        /// <summary>
        /// Creates the route row when the link arrives before any status, so the table must already
        /// be assigned.
        /// </summary>
        public override void setJIRALink(string routeName, JiraLink jiraLink, string testCaseDescription)
        {
            TableRow routeRow;
            if (!rowByRouteName.TryGetValue(routeName, out routeRow))
            {
                routeRow = getRouteRow(routeName, testCaseDescription);
            }
            routeRow.JiraLink = jiraLink;
        }
    }
}
