/*
 * Displays regression test results as a three-level tree in a TreeList and exports that tree to
 * spreadsheet sheets. updateStatus is called once per test with phase strings and colours indexed
 * by ColumnIndex. It finds or creates the row for the file name and refreshes the row's children
 * on the UI dispatcher. A row whose comparison message holds an anchor gets a link command, and,
 * for .html or .xml targets, a button that opens a comparison tab. setComparisonResultsData only
 * marks the shared results XmlDocument for reparsing; the button and addTableAsSheet load it
 * lazily. Mismatches profiles live in two dictionaries keyed by test file name: the loaded profile
 * and a companion that is merged and uploaded, or saved, when a dialog's apply fires.
 * assignToTable must run before updateStatus or header sorting, since both use the table field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using Aga.Controls.Tree;
using static RegressionTool.MismatchesProfileParser;
using System.Xml;
using OfficeOpenXml;
using static RegressionTool.Components.DelimitedComparisonMultiRowDialog;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace RegressionTool
{
    /// <summary>
    /// Each top-level row under rootRow stands for one test file and always has two children: a
    /// "Pre-comparison" row, whose three children hold the delete, load and extract phases, and
    /// then the comparison row. Both addTableAsSheet and the update code reach these rows by fixed
    /// index, so the shape built in updateStatus must not change.
    /// </summary>
    class FileBasedTreeGridWriter : TableWriter
    {
        /// <summary>
        /// The TreeList model; its ChildRows are the test-file rows in display order, and sorting
        /// rewrites this collection in place.
        /// </summary>
        private TableRow rootRow = new TableRow(0);
        private TabControl tabControl = null;
        /// <summary>
        /// Together with isLastSortAscending, records the last header click. A second click on the
        /// same header flips the flag, and a click on a different header starts again from true.
        /// </summary>
        private string lastSortedColumnName = null;
        private bool isLastSortAscending = true;
        /// <summary>
        /// Maps the file name taken from status[ROUTE_NAME] to its top-level row, so later
        /// updateStatus calls for that file change the existing row instead of adding another.
        /// Nothing in this class removes entries.
        /// </summary>
        private Dictionary<string, TableRow> rowByTestFileName = new Dictionary<string, TableRow>();
        /// <summary>
        /// Loaded profile per test file name. The dialogs receive it together with the companion in
        /// newMismatchesProfiles, which setMismatchesProfile always writes under the same key.
        /// </summary>
        private Dictionary<string, MismatchesProfile> mismatchesProfiles = new Dictionary<string, MismatchesProfile>();
        private Dictionary<string, MismatchesProfile> newMismatchesProfiles = new Dictionary<string, MismatchesProfile>();
        
        private string comparisonResultPath = null;
        private string remoteFolderName = null;
        private string correlationId = null;
        private string runCorrelationId = null;
        /// <summary>
        /// Parsed from comparisonResultPath on first need and then shared by exports and every
        /// comparison button until needToReparse is set again.
        /// </summary>
        XmlDocument comparisonResultsDoc = null;
        XmlDocument additionalComparisonDoc = null;
        /// <summary>
        /// Set by setComparisonResultsData and cleared right after comparisonResultsDoc is
        /// reloaded, so a new path is picked up on the next use rather than immediately.
        /// </summary>
        private bool needToReparse = false;
        private bool isForLiveMonitoring = false;
        private TreeList table = null;
        /// <summary>
        /// Supplies resultsStorageLocation, the approval flag passed to the delimited dialog, and
        /// the check that decides which download routine fetches missing files.
        /// </summary>
        private Configs configs;

        /// <summary>
        /// Always null here, since setComparisonDetails keeps nothing.
        /// </summary>
        public override Dictionary<string, Dictionary<string, string>> TestCaseToComparisonDetailsName => null;

        public override bool IsForLiveMonitoring => isForLiveMonitoring;

        public override bool CanUserApprove { get; }

        public override Dictionary<string, Dictionary<string, string>> LeftDatasetDefinitionName { get; }

        public override Dictionary<string, Dictionary<string, string>> RightDatasetDefinitionName { get; }

        public override Dictionary<string, Dictionary<string, string>> MatchingDefinitionName { get; }

        public override Configs Configs => configs;

        public override TabControl TabControl => tabControl;

        public override string RemoteFolderName => remoteFolderName;

        public override string CorrelationId => correlationId;

        public override string RunCorrelationId => runCorrelationId;

        public override Dictionary<string, MismatchesProfile> MismatchesProfiles => mismatchesProfiles;

        public override Dictionary<string, MismatchesProfile> NewMismatchesProfiles => newMismatchesProfiles;

        public override Dictionary<string, string> TestCaseToMismatchesProfilePath { get; }

        public FileBasedTreeGridWriter(TabControl tabControl, bool isForLiveMonitoring, Configs configs)
        {
            this.tabControl = tabControl;
            this.isForLiveMonitoring = isForLiveMonitoring;
            this.configs = configs;
        }

        /// <summary>
        /// Replaces any earlier entry for the name in both maps. The companion is rebuilt from only
        /// the given profile's current and prior comment libraries, so calling this again discards
        /// whatever the previous companion had collected.
        /// </summary>
        public override void setMismatchesProfile(string testCaseName, MismatchesProfile mismatchesProfile)
        {
            mismatchesProfiles[testCaseName] = mismatchesProfile;
            newMismatchesProfiles[testCaseName] = new MismatchesProfile(mismatchesProfile.CurrentCommentsLibrary, mismatchesProfile.PriorCommentsLibrary);
        }

        /// <summary>
        /// Returns null instead of throwing when no profile was set for the name.
        /// </summary>
        public override MismatchesProfile getMismatchesProfile(string testCaseName)
        {
            MismatchesProfile currentProfile;
            return mismatchesProfiles.TryGetValue(testCaseName, out currentProfile) ? currentProfile : null;
        }

        /// <summary>
        /// Stores the path without reading it; the file is parsed the next time an export or a
        /// comparison button needs comparisonResultsDoc.
        /// </summary>
        public override void setComparisonResultsData(string comparisonResultPath, XmlDocument additionalComparisonDoc = null)
        {
            this.comparisonResultPath = comparisonResultPath;
            this.additionalComparisonDoc = additionalComparisonDoc;
            needToReparse = true;
        }

        public override void setRemoteFolder(string remoteFolderName)
        {
            this.remoteFolderName = remoteFolderName;
        }

        public override void setCorrId(string correlationId)
        {
            this.correlationId = correlationId;
        }

        /// <summary>
        /// runCorrelationId, not correlationId, is what the download and profile calls below pass
        /// along.
        /// </summary>
        public override void setRunCorrId(string correlationId)
        {
            this.runCorrelationId = correlationId;
        }

        /// <summary>
        /// Wired to every column header button by assignToTable. Only the top-level test-file rows
        /// are reordered; phase and comparison rows keep their order under each parent. For
        /// example, a first click on "Comment" sets the flag to true, a second click on "Comment"
        /// sets it to false, and a following click on "Error Message" goes back to true.
        /// </summary>
        private void ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            // If not a column header, do nothing
            var columnHeader = sender as GridViewColumnHeader;
            if (columnHeader == null)
                return;
            // If do not find the header name - do nothing
            string columnName = columnHeader.Content as string;
            if (string.IsNullOrEmpty(columnName))
                return;

            bool isAscendingSorting = columnName == lastSortedColumnName ? !isLastSortAscending : true;

            Comparison<TableRow> comparison = null;
            if (columnName.Equals("File Names"))
            {
                // When isAscendingSorting is true, this comparer puts row2 before row1, so the
                // visible direction is the reverse of what the flag name suggests. The same holds
                // for every column below. A null value sorts before any non-null value.
                comparison = (row1, row2) => 
                    isAscendingSorting ? string.Compare(row2.TestFileName, row1.TestFileName) : string.Compare(row1.TestFileName, row2.TestFileName);
            }
            else if (columnName.Equals("Test Object Type"))
            {
                comparison = (row1, row2) =>
                    isAscendingSorting ? string.Compare(row2.TestObjectType, row1.TestObjectType) : string.Compare(row1.TestObjectType, row2.TestObjectType);
            }
            else if (columnName.Equals("Workflow Status"))
            {
                comparison = (row1, row2) =>
                    isAscendingSorting ? string.Compare(row2.WorkflowStatus, row1.WorkflowStatus) : string.Compare(row1.WorkflowStatus, row2.WorkflowStatus);
            }
            else if (columnName.Equals("Error Message"))
            {
                comparison = (row1, row2) =>
                    isAscendingSorting ? string.Compare(row2.ErrorMessage, row1.ErrorMessage) : string.Compare(row1.ErrorMessage, row2.ErrorMessage);
            }
            else if (columnName.Equals("Comparison Details"))
            {
                comparison = (row1, row2) =>
                    isAscendingSorting ? string.Compare(row2.ComparisonDetails, row1.ComparisonDetails) : string.Compare(row1.ComparisonDetails, row2.ComparisonDetails);
            }
            else if (columnName.Equals("Comment"))
            {
                comparison = (row1, row2) =>
                    isAscendingSorting ? string.Compare(row2.CommentText, row1.CommentText) : string.Compare(row1.CommentText, row2.CommentText);
            }

            // Headers not listed above leave the remembered column and direction unchanged.
            if (comparison == null)
                return;

            // Save the column name that we sorted by
            lastSortedColumnName = columnName;
            isLastSortAscending = isAscendingSorting;
            // List of test file rows to sort
            List<TableRow> list = rootRow.ChildRows.ToList();
            // Perform the sorting
            list.Sort(comparison);

            // Reorder rows according to the performed sorting
            rootRow.ChildRows.Clear();
            foreach (TableRow row in list)
            {
                rootRow.ChildRows.Add(row);
            }
            // Runs on the UI thread, because this is a routed event handler; table must already be
            // set by assignToTable.
            table.UpdateTreeList();
        }

        public override void filterByStatus(string status)
        {
        }

        public override void clearFilterByStatus()
        {
        }

        /// <summary> Assign the given tree view as the table. </summary>
        /// <param name="Table"> Tree view that we initialize </param>
        public override void assignToTable(Control Table)
        {
            // A control that is not a TreeList yields null here; the lambda below then throws, the
            // exception is swallowed, and the writer has no table.
            table = Table as TreeList;
            try
            {
                // Invoke runs the lambda synchronously on the UI thread, which owns the tree model
                // and the styles.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    table.Model = rootRow;
                    // The header style comes from the table's own resources by key. The click
                    // handler is added to that style before it is applied, so every header button
                    // raises ColumnHeaderClick.
                    var style = (Style)table.Resources["treeListColumnHeaderStyle"];
                    style.Setters.Add(new EventSetter(ButtonBase.ClickEvent, new RoutedEventHandler(ColumnHeaderClick)));
                    (table.View as GridView).ColumnHeaderContainerStyle = style;
                });
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Writes headers in row 1 and one row per test-file row from row 2 on, in current display
        /// order, so a prior header sort carries over. SIMPLE gives 6 columns, MEDIUM 7, and any
        /// other strategy 10. The StyleName assignments rely on named styles that exist only if
        /// some call on this package passed addStyles true, so the first sheet written needs it.
        /// </summary>
        public override void addTableAsSheet(ExcelPackage pkg, string sheetName, string folder, ExportStrategy exportStrategy, bool addStyles = false)
        {
            if (addStyles)
            {
                var namedStyle = pkg.Workbook.Styles.CreateNamedStyle("hyperlinkStyle");
                namedStyle.Style.Font.UnderLine = true;
                namedStyle.Style.Font.Color.SetColor(System.Drawing.Color.Blue);

                var errorStyle = pkg.Workbook.Styles.CreateNamedStyle("errorStyle");
                errorStyle.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                errorStyle.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.Red);

                var warningStyle = pkg.Workbook.Styles.CreateNamedStyle("warningStyle");
                warningStyle.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                warningStyle.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.Yellow);

                var successStyle = pkg.Workbook.Styles.CreateNamedStyle("successStyle");
                successStyle.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                successStyle.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.Green);

                var headerStyle = pkg.Workbook.Styles.CreateNamedStyle("headerStyle");
                headerStyle.Style.Font.Bold = true;
            }

            ExcelWorksheet worksheet = pkg.Workbook.Worksheets.Add(sheetName);
            worksheet.Cells[1, 1].StyleName = "headerStyle";
            worksheet.Cells[1, 1].Value = "Test number";
            worksheet.Cells[1, 2].StyleName = "headerStyle";
            worksheet.Cells[1, 2].Value = "Test file name";
            worksheet.Cells[1, 3].StyleName = "headerStyle";
            worksheet.Cells[1, 3].Value = "Test Object Type";

            // The data loop below must add cells in the same order as these headers. FULL inserts
            // the three phase cells after the object type, and MEDIUM and FULL append the comment
            // as the last cell.
            if (exportStrategy == ExportStrategy.SIMPLE)
            {
                worksheet.Cells[1, 4].StyleName = "headerStyle";
                worksheet.Cells[1, 4].Value = "COMPARISON Status";
                worksheet.Cells[1, 5].StyleName = "headerStyle";
                worksheet.Cells[1, 5].Value = "New differences";
                worksheet.Cells[1, 6].StyleName = "headerStyle";
                worksheet.Cells[1, 6].Value = "Description";
            }
            else if (exportStrategy == ExportStrategy.MEDIUM)
            {
                worksheet.Cells[1, 4].StyleName = "headerStyle";
                worksheet.Cells[1, 4].Value = "COMPARISON Status";
                worksheet.Cells[1, 5].StyleName = "headerStyle";
                worksheet.Cells[1, 5].Value = "Comparison Details";
                worksheet.Cells[1, 6].StyleName = "headerStyle";
                worksheet.Cells[1, 6].Value = "Description";
                worksheet.Cells[1, 7].StyleName = "headerStyle";
                worksheet.Cells[1, 7].Value = "Comment";
            }
            else
            {
                worksheet.Cells[1, 4].StyleName = "headerStyle";
                worksheet.Cells[1, 4].Value = "DELETE Status";
                worksheet.Cells[1, 5].StyleName = "headerStyle";
                worksheet.Cells[1, 5].Value = "LOAD Status";
                worksheet.Cells[1, 6].StyleName = "headerStyle";
                worksheet.Cells[1, 6].Value = "EXTRACT Status";
                worksheet.Cells[1, 7].StyleName = "headerStyle";
                worksheet.Cells[1, 7].Value = "COMPARISON Status";
                worksheet.Cells[1, 8].StyleName = "headerStyle";
                worksheet.Cells[1, 8].Value = "Comparison Details";
                worksheet.Cells[1, 9].StyleName = "headerStyle";
                worksheet.Cells[1, 9].Value = "Description";
                worksheet.Cells[1, 10].StyleName = "headerStyle";
                worksheet.Cells[1, 10].Value = "Comment";
            }

            int rowIndex = 0;
            foreach (var testFileRow in rootRow.ChildRows)
            {
                ObservableCollection<TableRow> testCaseExecutionRows = testFileRow.ChildRows;
                // Fixed positions from the layout updateStatus builds: child 0 is the
                // pre-comparison row, child 1 the comparison row, and the three phase rows sit
                // under child 0.
                TableRow runExecutionsRow = testCaseExecutionRows[0];
                TableRow comparisonStatusRow = testCaseExecutionRows[1];

                ObservableCollection<TableRow> individualExecutionRows = runExecutionsRow.ChildRows;
                TableRow deleteRow = individualExecutionRows[0];
                TableRow loadRow = individualExecutionRows[1];
                TableRow extractRow = individualExecutionRows[2];

                List<StatusItem> rowElements = new List<StatusItem>();

                rowElements.Add(new StatusItem(testFileRow.TestNumber, testFileRow.NumColor, false));
                rowElements.Add(new StatusItem(testFileRow.TestFileName, testFileRow.FileNameColor, false));
                rowElements.Add(new StatusItem(testFileRow.TestObjectType, testFileRow.ObjectTypeColor, false));
                if (exportStrategy == ExportStrategy.FULL)
                {
                    // A phase cell shows its error message when there is one, otherwise its
                    // status. For example, a delete row with status "FAILED" and error "timeout"
                    // exports "timeout" in the red or yellow of its status.
                    rowElements.Add(new StatusItem(string.IsNullOrEmpty(deleteRow.ErrorMessage) ? deleteRow.WorkflowStatus : deleteRow.ErrorMessage, deleteRow.WorkflowStatusColor, false));
                    rowElements.Add(new StatusItem(string.IsNullOrEmpty(loadRow.ErrorMessage) ? loadRow.WorkflowStatus : loadRow.ErrorMessage, loadRow.WorkflowStatusColor, false));
                    rowElements.Add(new StatusItem(string.IsNullOrEmpty(extractRow.ErrorMessage) ? extractRow.WorkflowStatus : extractRow.ErrorMessage, extractRow.WorkflowStatusColor, false));
                }
                rowElements.Add(new StatusItem(comparisonStatusRow.WorkflowStatus, comparisonStatusRow.WorkflowStatusColor, false));
                rowElements.Add(new StatusItem(comparisonStatusRow.ComparisonDetails, comparisonStatusRow.ComparisonDetailsColor, false));
                // Linked rows usually have no DescriptionText, because updateStatus sets it only
                // for messages without an anchor, so they export with the label "Comparison
                // results". Any non-empty LinkAddress marks the cell as a link.
                rowElements.Add(new StatusItem(
                    !string.IsNullOrEmpty(comparisonStatusRow.LinkAddress) && string.IsNullOrEmpty(comparisonStatusRow.DescriptionText) ? "Comparison results" : comparisonStatusRow.DescriptionText,
                    comparisonStatusRow.DescriptionColor, !string.IsNullOrEmpty(comparisonStatusRow.LinkAddress), comparisonStatusRow.LinkAddress));
                if (exportStrategy == ExportStrategy.MEDIUM || exportStrategy == ExportStrategy.FULL)
                {
                    rowElements.Add(new StatusItem(comparisonStatusRow.CommentText, comparisonStatusRow.CommentColor, false));
                }

                // cellNum is zero-based and the sheet is one-based with a header row. For example,
                // the fourth element of the third test file (rowIndex 2) goes to cell row 4,
                // column 4.
                for (int cellNum = 0, count = rowElements.Count; cellNum < count; cellNum++)
                {
                    StatusItem rowElement = rowElements[cellNum];
                    // Only Yellow, Red and LimeGreen are mapped to a fill style, with LimeGreen
                    // becoming the green success style; any other colour leaves the cell without a
                    // fill.
                    if (Color.Equals(rowElement.color, Colors.Yellow))
                    {
                        worksheet.Cells[rowIndex + 2, cellNum + 1].StyleName = "warningStyle";
                    }
                    else if (Color.Equals(rowElement.color, Colors.Red))
                    {
                        worksheet.Cells[rowIndex + 2, cellNum + 1].StyleName = "errorStyle";
                    }
                    else if (Color.Equals(rowElement.color, Colors.LimeGreen))
                    {
                        worksheet.Cells[rowIndex + 2, cellNum + 1].StyleName = "successStyle";
                    }
                    worksheet.Cells[rowIndex + 2, cellNum + 1].Value = rowElement.value;
                    if (rowElement.isLink)
                    {
                        // Stays empty when copying or transforming fails, since those errors are
                        // swallowed per cell, and the HYPERLINK formula is then written with an
                        // empty target.
                        var newFileName = "";
                        // The address is unescaped and '+' turned into spaces, as in the row
                        // commands, and then read as a file URI. This conversion sits outside the
                        // try blocks, so an address that is not an absolute URI makes the whole
                        // export throw.
                        var uri = Uri.UnescapeDataString(rowElement.linkAddress);
                        uri = uri.Replace('+', ' ');
                        uri = new Uri(uri).LocalPath;
                        // Text results are copied next to the workbook under their own name.
                        // CopyTo does not overwrite, so an existing file of that name throws, the
                        // error is swallowed, and the link target stays empty.
                        if (rowElement.linkAddress.EndsWith(".txt"))
                        {
                            try
                            {
                                var fileInfo = new FileInfo(uri);
                                fileInfo.CopyTo(new DirectoryInfo(folder).FullName + Path.DirectorySeparatorChar + fileInfo.Name);
                                newFileName = Uri.EscapeDataString(fileInfo.Name);
                            }
                            catch { }
                        }
                        else
                        {
                            try
                            {
                                // Same lazy parse as in the comparison button, so both share one
                                // parsed document per path.
                                if (comparisonResultsDoc == null || needToReparse)
                                {
                                    comparisonResultsDoc = new XmlDocument();
                                    comparisonResultsDoc.LoadXml(File.ReadAllText(comparisonResultPath));
                                    needToReparse = false;
                                }
                                var fileInfo = new FileInfo(uri);
                                // In live monitoring a missing result file is fetched to its local
                                // path first. Outside live monitoring a missing file makes
                                // ReadAllText throw, and this cell gets an empty link target.
                                if (!fileInfo.Exists && isForLiveMonitoring)
                                {
                                    var filesToDownload = new Dictionary<string, string>();
                                    filesToDownload.Add(fileInfo.Name, fileInfo.FullName);
                                    if (configs.IsVersionSupportsFileOperationsAPI())
                                    {
                                        Utils.GetFilesForRunByListAndSaveBackground(runCorrelationId, filesToDownload, true,
                                            out _, out _, out _);
                                    }
                                    else
                                    {
                                        Utils.DownloadAndSaveFiles(configs.resultsStorageLocation + remoteFolderName + "/", filesToDownload, false);
                                    }
                                }
                                // The extract is merged with the comparison results for this test
                                // file and rendered as an HTML page under a name derived from the
                                // sheet.
                                var doc = Utils.applyComparisonResultsToExtract(testFileRow.TestFileName, File.ReadAllText(fileInfo.FullName), comparisonResultsDoc);
                                string newName = fileInfo.Name;
                                // Example: "EXTRACT-orders.xml.xml" on sheet "Run1" loses its
                                // first 8 characters to give "orders.xml.xml", loses its last 4 to
                                // give "orders.xml", becomes "Run1_orders.xml", and finally
                                // "Run1_orders_xml.html".
                                if (newName.StartsWith("EXTRACT-"))
                                {
                                    newName = newName.Substring(8);
                                }
                                if (newName.EndsWith(".xml.xml"))
                                {
                                    newName = newName.Substring(0, newName.Length - 4);
                                }
                                newName = sheetName + "_" + newName;
                                newName = newName.Replace('.', '_') + ".html";
                                File.WriteAllText(new DirectoryInfo(folder).FullName + Path.DirectorySeparatorChar + newName,
                                    Utils.transformXMLToHTML(doc, "Comparison results"));
                                // Escaped because it becomes the relative target of the HYPERLINK
                                // formula.
                                newFileName = Uri.EscapeDataString(newName);
                            }
                            catch { }
                        }
                        // The target is relative, so the link resolves only while the copied or
                        // generated file stays in the folder next to the workbook.
                        worksheet.Cells[rowIndex + 2, cellNum + 1].Formula = "HYPERLINK(\"" + newFileName + "\", \"" + rowElement.value + "\")";
                        worksheet.Cells[rowIndex + 2, cellNum + 1].StyleName = "hyperlinkStyle";
                        // The hyperlink style replaces the colour style chosen above, so the
                        // status fill is set again directly on the cell, with white for colours
                        // outside the three mapped ones.
                        worksheet.Cells[rowIndex + 2, cellNum + 1].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        System.Drawing.Color backgroundColor = System.Drawing.Color.White;
                        if (Color.Equals(rowElement.color, Colors.Yellow))
                        {
                            backgroundColor = System.Drawing.Color.Yellow;
                        }
                        else if (Color.Equals(rowElement.color, Colors.Red))
                        {
                            backgroundColor = System.Drawing.Color.Red;
                        }
                        else if (Color.Equals(rowElement.color, Colors.LimeGreen))
                        {
                            backgroundColor = System.Drawing.Color.Green;
                        }
                        worksheet.Cells[rowIndex + 2, cellNum + 1].Style.Fill.BackgroundColor.SetColor(backgroundColor);
                    }
                }
                rowIndex++;
            }
            // Autofit is applied once after all rows are written, so widths match the longest
            // value in each column.
            worksheet.Cells.AutoFitColumns();
        }

        
        /// <summary>
        /// Builds the summary shown on the test-file row. The loop scans the phase entries in
        /// ColumnIndex order, and the last entry that is not empty or "-" wins. Every index in the
        /// range other than the three named ones is labelled COMPARISON. For example,
        /// status[PROCESSING] = "FAILED:timeout" with later phases at "-" gives "PROCESSING:
        /// FAILED", message "timeout", and colors[PROCESSING].
        /// </summary>
        private void getTestStatus(string[] status, Color[] colors, out string[] testStatus, out Color[] testColors)
        {
            string testStatusText = "";
            string statusMessage = "";
            Color testStatusColor = Colors.Transparent;
            for (int i = (int)ColumnIndex.PREPROCESSING; i <= (int)ColumnIndex.WAIT_FOR_COMPARISON; i++)
            {
                if (!string.IsNullOrEmpty(status[i]) && !status[i].Equals("-"))
                {
                    string phaseName;
                    switch (i)
                    {
                        case (int)ColumnIndex.PREPROCESSING:
                            phaseName = "PREPROCESSING";
                            break;
                        case (int)ColumnIndex.PROCESSING:
                            phaseName = "PROCESSING";
                            break;
                        case (int)ColumnIndex.REPORTING:
                            phaseName = "REPORTING";
                            break;
                        default:
                            phaseName = "COMPARISON";
                            break;
                    }
                    // The text before the first colon is the status word and the text after it is
                    // the message; a value with no colon gives the whole string as status and an
                    // empty message.
                    testStatusText = phaseName + ": " + (status[i].IndexOf(':') != -1 ? status[i].Substring(0, status[i].IndexOf(':')) : status[i]);
                    testStatusColor = colors[i];
                    statusMessage = status[i].IndexOf(':') != -1 ? status[i].Substring(status[i].IndexOf(':') + 1) : "";
                }
            }
            // Only messages over 300 characters are cut, and then to 250 characters plus a hint. A
            // 400-character message becomes 250 characters and the note, while a 280-character
            // message is kept whole.
            if (statusMessage.Length > 300)
            {
                statusMessage = statusMessage.Substring(0, 250) + "...\nExpand the pre-comparison node to see complete error message";
            }
            // An empty message gets a transparent colour, so the error cell stays uncoloured.
            var statusMessageColor = string.IsNullOrEmpty(statusMessage) ? Colors.Transparent : testStatusColor;
            // Both outputs are two-element arrays: index 0 is the phase status and index 1 the
            // message.
            testStatus = new string[] { testStatusText, statusMessage };
            testColors = new Color[] { testStatusColor, statusMessageColor };
        }


        /// <summary>
        /// Update the status of a given test.
        /// Synchronized when multithreaded. 
        /// </summary>
        /// <param name="routeName"> Name of the test file </param>
        /// <param name="testNum"> Test case number </param>
        /// <param name="correlationId"> Correlation ID of the execution </param>
        /// <param name="testCaseDescription"> Description of the test case </param>
        /// <param name="duration"> The TimeSpan of the execution </param>
        /// <param name="status"> The test phase statuses </param>
        /// <param name="colors"> The colors that go along with the status </param>
        /// <param name="comparisonStatuses"> Statuses of individual comparisons </param>
        /// <param name="comparisonColors"> Colors along with comparison statuses </param>
        /// <param name="statusDetails"> null </param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void updateStatus(string routeName, int testNum, string correlationId, string testCaseDescription, TimeSpan duration,
            string[] status, Color[] colors, List<string[]> comparisonStatuses = null, List<Color[]> comparisonColors = null, string statusDetails = null)
        {
            // The Synchronized attribute locks the instance for the whole call, and
            // Dispatcher.Invoke waits for the UI thread, so updates from worker threads are
            // applied one at a time. Any exception, including one from a status or colour array
            // too short for a ColumnIndex, is swallowed and that update is simply lost. The row
            // key comes from status[ROUTE_NAME]; the routeName parameter is used only by the
            // comparison button.
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
               {
                   string testNumber = status[(int)ColumnIndex.TEST_ID], fileName = status[(int)ColumnIndex.ROUTE_NAME], objectType = status[(int)ColumnIndex.OBJECT_TYPE],
                        deleteStatus = status[(int)ColumnIndex.DELETION], loadStatus = status[(int)ColumnIndex.LOAD],
                        extractStatus = status[(int)ColumnIndex.EXTRACT], comparisonStatus = status[(int)ColumnIndex.WAIT_FOR_COMPARISON],
                        comparisonDetails = status[(int)ColumnIndex.COMPARISON_DETAILS], comparisonMessage = status[(int)ColumnIndex.COMPARISON],
                        comment = status[(int)ColumnIndex.COMMENT];
                   SolidColorBrush testCaseNumberColor = new SolidColorBrush(colors[(int)ColumnIndex.TEST_ID]), fileNameColor = new SolidColorBrush(colors[(int)ColumnIndex.ROUTE_NAME]),
                        objectTypeColor = new SolidColorBrush(colors[(int)ColumnIndex.OBJECT_TYPE]),
                        deleteStatusColor = new SolidColorBrush(colors[(int)ColumnIndex.DELETION]), loadStatusColor = new SolidColorBrush(colors[(int)ColumnIndex.LOAD]),
                        extractStatusColor = new SolidColorBrush(colors[(int)ColumnIndex.EXTRACT]), comparisonStatusColor = new SolidColorBrush(colors[(int)ColumnIndex.WAIT_FOR_COMPARISON]),
                        comparisonDetailsColor = new SolidColorBrush(colors[(int)ColumnIndex.COMPARISON_DETAILS]), comparisonMessageColor = new SolidColorBrush(colors[(int)ColumnIndex.COMPARISON]),
                        commentColor = new SolidColorBrush(colors[(int)ColumnIndex.COMMENT]);

                   TableRow testFileRow;
                   // A new file name gets the fixed child layout: "Pre-comparison" with phase
                   // rows, then the comparison row, at levels 0, 1 and 2. Test number, file name
                   // and object type are set only here, so later updates for the same file do not
                   // change them.
                   if (!rowByTestFileName.TryGetValue(fileName, out testFileRow))
                   {
                       testFileRow = new TableRow(0);
                       testFileRow.TestNumber = testNumber;
                       testFileRow.ComparisonID = fileName;
                       testFileRow.TestFileName = fileName;
                       testFileRow.TestObjectType = objectType;
                       TableRow executionRow = new TableRow(1);
                       executionRow.ExpandText = "Pre-comparison";
                       TableRow newComparisonStatusRow = new TableRow(1);
                       testFileRow.ChildRows.Add(executionRow);
                       testFileRow.ChildRows.Add(newComparisonStatusRow);
                       // The code below reads exactly children 0 to 2 of the pre-comparison row as
                       // delete, load and extract, so this loop must leave at least three rows.
                       for (int i = (int)ColumnIndex.DELETION; i <= (int)ColumnIndex.EXTRACT; i++)
                       {
                           executionRow.ChildRows.Add(new TableRow(2));
                       }
                       rootRow.ChildRows.Add(testFileRow);
                       rowByTestFileName.Add(fileName, testFileRow);
                   }

                   string[] testStatusText;
                   Color[] testColors;
                   getTestStatus(status, colors, out testStatusText, out testColors);
                   testFileRow.WorkflowStatus = testStatusText[0];
                   testFileRow.WorkflowStatusColor = new SolidColorBrush(testColors[0]);
                   testFileRow.ErrorMessage = testStatusText[1];
                   testFileRow.ErrorMessageColor = new SolidColorBrush(testColors[1]);
                   testFileRow.DescriptionColor = comparisonMessageColor;
                   testFileRow.ComparisonDetails = comparisonDetails;
                   testFileRow.ComparisonDetailsColor = comparisonDetailsColor;
                   testFileRow.CommentText = comment;
                   testFileRow.CommentColor = commentColor;

                   var testCaseExecutionRows = testFileRow.GetChildren(testFileRow) as ObservableCollection<TableRow>;
                   var runExecutionsRow = testCaseExecutionRows[0];
                   var individualExecutionRows = runExecutionsRow.GetChildren(runExecutionsRow) as ObservableCollection<TableRow>;
                   var deleteRow = individualExecutionRows[0];
                   var loadRow = individualExecutionRows[1];
                   var extractRow = individualExecutionRows[2];
                   var comparisonStatusRow = testCaseExecutionRows[1];

                   deleteRow.ExpandText = "Preprocessing";
                   // Each phase string is split at the first colon. For example, "FAILED:Row 12
                   // rejected" gives status "FAILED" and error "Row 12 rejected". A string with no
                   // colon becomes the status as is and leaves the stored error untouched, and
                   // null stays null.
                   deleteRow.WorkflowStatus = deleteStatus != null && deleteStatus.IndexOf(':') != -1 ? deleteStatus.Substring(0, deleteStatus.IndexOf(':')) : deleteStatus;
                   deleteRow.WorkflowStatusColor = deleteStatusColor;
                   var errorMessage = deleteStatus != null && deleteStatus.IndexOf(':') != -1 ? deleteStatus.Substring(deleteStatus.IndexOf(':') + 1) : "";
                   if (!string.IsNullOrEmpty(errorMessage))
                   {
                       deleteRow.ErrorMessage = errorMessage;
                       deleteRow.ErrorMessageColor = deleteStatusColor;
                   }

                   loadRow.ExpandText = "Processing";
                   loadRow.WorkflowStatus = loadStatus != null && loadStatus.IndexOf(':') != -1 ? loadStatus.Substring(0, loadStatus.IndexOf(':')) : loadStatus;
                   loadRow.WorkflowStatusColor = loadStatusColor;
                   errorMessage = loadStatus != null && loadStatus.IndexOf(':') != -1 ? loadStatus.Substring(loadStatus.IndexOf(':') + 1) : "";
                   if (!string.IsNullOrEmpty(errorMessage))
                   {
                       loadRow.ErrorMessage = errorMessage;
                       loadRow.ErrorMessageColor = loadStatusColor;
                   }
                   extractRow.ExpandText = "Reporting";
                   extractRow.WorkflowStatus = extractStatus != null && extractStatus.IndexOf(':') != -1 ? extractStatus.Substring(0, extractStatus.IndexOf(':')) : extractStatus;
                   extractRow.WorkflowStatusColor = extractStatusColor;
                   errorMessage = extractStatus != null && extractStatus.IndexOf(':') != -1 ? extractStatus.Substring(extractStatus.IndexOf(':') + 1) : "";
                   if (!string.IsNullOrEmpty(errorMessage))
                   {
                       extractRow.ErrorMessage = errorMessage;
                       extractRow.ErrorMessageColor = extractStatusColor;
                   }
                   comparisonStatusRow.ExpandText = "Comparison";
                   comparisonStatusRow.WorkflowStatus = comparisonStatus != null && comparisonStatus.IndexOf(':') != -1 ? comparisonStatus.Substring(0, comparisonStatus.IndexOf(':')) : comparisonStatus;
                   comparisonStatusRow.WorkflowStatusColor = comparisonStatusColor;
                   errorMessage = comparisonStatus != null && comparisonStatus.IndexOf(':') != -1 ? comparisonStatus.Substring(comparisonStatus.IndexOf(':') + 1) : "";
                   if (!string.IsNullOrEmpty(errorMessage))
                   {
                       comparisonStatusRow.ErrorMessage = errorMessage;
                       comparisonStatusRow.ErrorMessageColor = comparisonStatusColor;
                   }
                   comparisonStatusRow.ComparisonDetails = comparisonDetails;
                   comparisonStatusRow.ComparisonDetailsColor = comparisonDetailsColor;
                   if (comparisonMessage.Contains("<a href=\""))
                   {
                       int comparisonLinkStart = comparisonMessage.IndexOf("<a href=\"") + 9, comparisonLinkEnd = comparisonMessage.IndexOf("\">", comparisonLinkStart);
                       comparisonStatusRow.LinkAddress = comparisonMessage.Substring(comparisonLinkStart, comparisonLinkEnd - comparisonLinkStart);
                       var comparisonLinkTextEnd = comparisonMessage.IndexOf("</a>");
                       comparisonStatusRow.LinkText = comparisonMessage.Substring(comparisonLinkEnd + 2, comparisonLinkTextEnd - comparisonLinkEnd - 2);
                       // Opens the unescaped address through Process.Start; any failure is ignored
                       // and nothing is shown to the user.
                       comparisonStatusRow.HyperlinkCommand = new Command((object sender, RoutedEventArgs e) =>
                       {
                           try
                           {
                               var uri = Uri.UnescapeDataString(comparisonStatusRow.LinkAddress);
                               uri = uri.Replace('+', ' ');
                               Process.Start(uri);
                           }
                           catch (Exception ex) { }
                       });

                       // Only .html and .xml targets get the "Configure Comparison" button. A new
                       // command is built on every update and replaces the previous one, capturing
                       // this call's routeName.
                       if (comparisonStatusRow.LinkAddress.EndsWith(".html") || comparisonStatusRow.LinkAddress.EndsWith(".xml"))
                       {
                           Command buttonCommand = new Command((object sender, RoutedEventArgs e) =>
                           {
                               try
                               {
                                   var uri = Uri.UnescapeDataString(comparisonStatusRow.LinkAddress);
                                   uri = uri.Replace('+', ' ');
                                   // Same unescaping as the link command, then the local path of
                                   // the file URI.
                                   var fileInfo = new FileInfo(new Uri(uri).LocalPath);
                                   ComparisonResultsDialog comparisonDialog = null;
                                   var resultsObjectType = Utils.ObjectType.XML;
                                   if (comparisonResultsDoc == null || needToReparse)
                                   {
                                       comparisonResultsDoc = new XmlDocument();
                                       comparisonResultsDoc.LoadXml(File.ReadAllText(comparisonResultPath));
                                       needToReparse = false;
                                   }
                                   // resultsObjectType is still XML at this point, so a missing
                                   // file is fetched when the toolbar's mismatches-only mode
                                   // is off or when live monitoring.
                                   if (!fileInfo.Exists && (!(resultsObjectType == Utils.ObjectType.XML || resultsObjectType == Utils.ObjectType.XMLDBAPI) || !GlobalConfigs.toolbarInfo.IsMismatchesOnly || isForLiveMonitoring))
                                   {
                                       // The directory is created before any download so the save
                                       // path exists; Create does nothing when the directory is
                                       // already there.
                                       fileInfo.Directory.Create();
                                       if (isForLiveMonitoring)
                                       {
                                           var filesToDownload = new Dictionary<string, string>();
                                           filesToDownload.Add(fileInfo.Name, fileInfo.FullName);
                                           if (configs.IsVersionSupportsFileOperationsAPI())
                                           {
                                               Utils.GetFilesForRunByListAndSaveBackground(runCorrelationId, filesToDownload, true,
                                                   out _, out _, out _);
                                           }
                                           else
                                           {
                                               Utils.DownloadAndSaveFiles(configs.resultsStorageLocation + remoteFolderName + "/", filesToDownload, false);
                                           }
                                       }
                                   }
                                   // Read after any download; a file that is still missing throws
                                   // here, and the outer catch reports the error.
                                   var comparisonResults = File.ReadAllText(fileInfo.FullName);
                                   // A single "format" element chooses the type, and an unknown
                                   // value keeps XML. With zero or several such elements, the root
                                   // element name of the result file is checked instead. With no
                                   // status element the type stays XML. TAGVALUE reaches the
                                   // unsupported branch below and is reported as an error.
                                   XmlElement comparisonStatusElement = Utils.getComparisonStatusForComparisonID(null, testFileRow.TestFileName, comparisonResultsDoc);
                                   if (comparisonStatusElement != null)
                                   {
                                       var formatXMLNode = comparisonStatusElement.GetElementsByTagName("format");
                                       if (formatXMLNode.Count == 1)
                                       {
                                           string format = formatXMLNode[0].InnerText.ToLower();
                                           if (format.Equals("tagvalue"))
                                           {
                                               resultsObjectType = Utils.ObjectType.TAGVALUE;
                                           }
                                           else if (format.Equals("delimited"))
                                           {
                                               resultsObjectType = Utils.ObjectType.DELIMITED;
                                           }
                                           else if (format.Equals("xml"))
                                           {
                                               resultsObjectType = Utils.ObjectType.XML;
                                           }
                                           else if (format.Equals("xmldbapi"))
                                           {
                                               resultsObjectType = Utils.ObjectType.XMLDBAPI;
                                           }
                                       }
                                       else
                                       {
                                           using (var inputFileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                           using (var xmlReader = System.Xml.XmlReader.Create(inputFileStream))
                                           {
                                               if (xmlReader.IsStartElement())
                                               {
                                                   if (xmlReader.Name.Equals("LOT_EGL_GEN_INTERFACE") || xmlReader.Name.Equals("POS_EGL_GEN_INTERFACE"))
                                                   {
                                                       resultsObjectType = Utils.ObjectType.XMLDBAPI;
                                                   }
                                               }
                                           }
                                       }
                                   }

                                   // The file's mismatches profile is read from the test plan's
                                   // profile its results name, before its first comparison opens.
                                   string profileFileName = testFileRow.TestFileName;
                                   // Each file's profile is built once. Without a path registered
                                   // by setMismatchesProfilePath it starts empty; otherwise
                                   // ApplyLatestProfile supplies it. setMismatchesProfile also
                                   // creates the companion that the dialogs below look up by the
                                   // same key.
                                   if (!mismatchesProfiles.ContainsKey(profileFileName))
                                   {
                                       setMismatchesProfile(profileFileName, !testFileToMismatchesProfilePath.ContainsKey(profileFileName) ? new MismatchesProfile() :
                                           Utils.ApplyLatestProfile(new MismatchesProfile(), new MismatchesProfile(), "EXPR#GetDirRoot()", testFileToMismatchesProfilePath[profileFileName], runCorrelationId, routeName, profileFileName, false, false));
                                   }

                                   if (resultsObjectType == Utils.ObjectType.XML || resultsObjectType == Utils.ObjectType.XMLDBAPI)
                                   {
                                       XmlDocument results = null;
                                       string reportingFilePath = new Uri(uri).LocalPath;
                                       // An .html link is turned back into XML: the page's escaped
                                       // angle brackets are restored before parsing, and the
                                       // result is saved beside the page with ".xml" appended. For
                                       // example, C:\r\a.html becomes C:\r\a.html.xml, and that
                                       // path is what the dialog opens.
                                       if (comparisonStatusRow.LinkAddress.EndsWith(".html"))
                                       {
                                           comparisonResults = comparisonResults.Replace("&lt;", "<");
                                           comparisonResults = comparisonResults.Replace("&gt;", ">");
                                           var comparisonDoc = new XmlDocument();
                                           comparisonDoc.LoadXml(comparisonResults);
                                           results = Utils.transformHTMLToXML(comparisonDoc);
                                           // The dialog reads the extract read back from the page,
                                           // kept beside it: without the page's diff comments and
                                           // the missing elements after theirs, as it adds those.
                                           foreach (XmlComment comment in results.SelectNodes("//comment()").Cast<XmlComment>().Where(c => System.Text.RegularExpressions.Regex.IsMatch(c.Value, "^(Node is different|Appeared|Missed|Ignored|Triage)")).ToList())
                                           {
                                               if (System.Text.RegularExpressions.Regex.IsMatch(comment.Value, "^(Missed|Ignored missing|Triage missing)") && comment.NextSibling != null)
                                                   comment.ParentNode.RemoveChild(comment.NextSibling);
                                               comment.ParentNode.RemoveChild(comment);
                                           }
                                           results.Save(reportingFilePath += ".xml");
                                       }
                                       else
                                       {
                                           results = Utils.applyComparisonResultsToExtract(testFileRow.TestFileName, comparisonResults, comparisonResultsDoc);
                                       }
                                       comparisonDialog = new RegressionTool.Components.TwoSidedXmlComparisonDialog(testFileRow.TestFileName, reportingFilePath, comparisonResultsDoc, mismatchesProfiles[profileFileName], newMismatchesProfiles[profileFileName],
                                           true, GlobalConfigs.toolbarInfo.IsMismatchesOnly, resultsObjectType);
                                   }
                                   else if (resultsObjectType == Utils.ObjectType.DELIMITED)
                                   {
                                       string originalFileName = null;
                                       string comparisonType = null;
                                       // The original file name and comparison type come from the
                                       // status element. "file_to_file" maps to "baseline", "itoo"
                                       // maps to "dataset", and other types pass through
                                       // lowercased. The baseline file is expected at <link
                                       // folder>/<type>/<routeName>/<name>.
                                       var fileXMLNode = comparisonStatusElement.GetElementsByTagName("name");
                                       if (fileXMLNode.Count == 1)
                                       {
                                           originalFileName = fileXMLNode[0].InnerText;
                                       }   
                                       fileXMLNode = comparisonStatusElement.GetElementsByTagName("comparisonType");
                                       if (fileXMLNode.Count == 1)
                                       {
                                           comparisonType = fileXMLNode[0].InnerText.ToLower();
                                           comparisonType = comparisonType == "file_to_file" ? "baseline" : (comparisonType == "itoo" ? "dataset" : comparisonType);
                                       }
                                       var comparisonFileInfo = new FileInfo(Path.Combine(fileInfo.DirectoryName, comparisonType, routeName, originalFileName));
                                       if (!comparisonFileInfo.Exists && isForLiveMonitoring)
                                       {
                                           comparisonFileInfo.Directory.Create();
                                           var filesToDownload = new Dictionary<string, string>();
                                           filesToDownload.Add(comparisonFileInfo.Name, comparisonFileInfo.FullName);
                                           if (configs.IsVersionSupportsFileOperationsAPI())
                                           {
                                               Utils.GetFilesForRunByListAndSaveBackground(runCorrelationId,
                                                   filesToDownload.ToDictionary((fileToDownload) =>
                                                   {
                                                       // The remote key mirrors the local layout. For
                                                       // example, type "baseline", route "R1" and name
                                                       // "a.csv" give "baseline/R1/a.csv". Without a type,
                                                       // the folder part of the original name is used as
                                                       // the prefix instead.
                                                       return (!string.IsNullOrEmpty(comparisonType) ? comparisonType + "/" + routeName + "/" : ((originalFileName.Contains('/') ?
                                                           originalFileName.Substring(0, originalFileName.LastIndexOf('/') + 1) : string.Empty))) + fileToDownload.Key;
                                                   }, (fileToDownload) => fileToDownload.Value), true, out _, out _, out _);
                                           }
                                           else
                                           {
                                               Utils.DownloadAndSaveFiles(configs.resultsStorageLocation + remoteFolderName + "/" + comparisonType + "/" + routeName + "/", filesToDownload, false);
                                           }
                                       }
                                       // The run summary JSON is expected in the same folder as
                                       // the linked result file.
                                       comparisonDialog = new RegressionTool.Components.DelimitedComparisonMultiRowDialog(runCorrelationId, routeName, testFileRow.TestFileName, comparisonFileInfo.FullName, fileInfo.FullName,
                                           System.IO.Path.Combine(Path.GetDirectoryName(fileInfo.FullName), "testplan-results-summary.json"), null, null, null,
                                           comparisonStatusElement, mismatchesProfiles[profileFileName], newMismatchesProfiles[profileFileName],
                                           GlobalConfigs.toolbarInfo.IsMismatchesOnly, configs.canUserApprove);
                                   }
                                   else
                                   {
                                       // Thrown inside the try, so the user sees it through the
                                       // error report at the end of the handler.
                                       throw new Exception("Displaying of comparison results for format '" + resultsObjectType + "' is not supported");
                                   }
                                   // On apply, the test file name is taken from the link file
                                   // using the same stripping as the export. If a profile path is
                                   // registered under it, the companion profile is merged and
                                   // uploaded and the entry for targetFileID is then removed from
                                   // it. Otherwise the user is asked where to save the companion
                                   // as a .cfg file.
                                   comparisonDialog.onApplyPressed += (targetFileID, reportSuccess) =>
                                   {
                                       var testFileName = fileInfo.Name;
                                       if (testFileName.StartsWith("EXTRACT-"))
                                       {
                                           testFileName = testFileName.Substring(8);
                                       }
                                       if (testFileName.EndsWith(".xml.xml"))
                                       {
                                           testFileName = testFileName.Substring(0, testFileName.Length - 4);
                                       }
                                       if (testFileToMismatchesProfilePath.ContainsKey(testFileName))
                                       {
                                           var testPlanMismatchesProfilePath = testFileToMismatchesProfilePath[testFileName];

                                           var testFilesProfile = newMismatchesProfiles[profileFileName];
                                           Utils.MergeAndUploadProfile(testFilesProfile, "EXPR#GetDirRoot()", testPlanMismatchesProfilePath, null, null, null, false, reportSuccess);
                                           testFilesProfile.Delete(targetFileID);
                                       }
                                       else
                                       {
                                           var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                                           saveFileDialog.Title = "Save Profile";
                                           // Forward slashes are turned into backslashes so the
                                           // initial folder is a plain Windows path under local
                                           // application data.
                                           saveFileDialog.InitialDirectory = (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\eis\regression_tool" + '/').Replace('/', '\\');
                                           saveFileDialog.CheckPathExists = true;
                                           saveFileDialog.Filter = "Profile file (*.cfg)|*.cfg";
                                           bool result = false;
                                           // Invoke makes the save dialog run on the UI thread
                                           // whatever thread raises the apply event; a cancelled
                                           // dialog yields false and nothing is written.
                                           Application.Current.Dispatcher.Invoke(() => result = saveFileDialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow) ?? false);
                                           if (result)
                                           {
                                               try
                                               {
                                                   File.WriteAllText(saveFileDialog.FileName, newMismatchesProfiles[profileFileName].ToString());
                                               }
                                               catch (Exception ex)
                                               {
                                                   {
                                                       TaskDialogInterop.TaskDialogOptions options = new TaskDialogInterop.TaskDialogOptions
                                                       {
                                                           CustomButtons = new string[] { "&OK" },
                                                           Content = "Error occurred while saving profile. Reason: " + ex.Message,
                                                           Owner = SolmeNex.Core.Utils.ActiveWindow,
                                                           Title = "Error Saving Profile",
                                                           MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Error
                                                       };
                                                       try
                                                       {
                                                           Application.Current.Dispatcher.Invoke(() => TaskDialogInterop.TaskDialog.Show(options));
                                                       }
                                                       catch (Exception expt) { }
                                                   }
                                               }
                                           }
                                       }
                                   };
                                   if (comparisonDialog is IMultiComparisonResultsDialog)
                                   {
                                       IMultiComparisonResultsDialog dlg = comparisonDialog as IMultiComparisonResultsDialog;
                                       // Dialogs supporting several comparisons can ask for the
                                       // latest profile. The request is keyed by routeName, not by
                                       // test file name, and the ref profile is replaced only when
                                       // a path is registered for that route; otherwise it is left
                                       // as is.
                                       dlg.onApplyLatestProfile += (string targetFileID, ref MismatchesProfile currentProfile) =>
                                       {
                                           if (testFileToMismatchesProfilePath.ContainsKey(routeName))
                                           {
                                               var testPlanMismatchesProfilePath = testFileToMismatchesProfilePath[routeName];
                                               currentProfile = Utils.ApplyLatestProfile(
                                                    currentProfile, newMismatchesProfiles[routeName], "EXPR#GetDirRoot()", testPlanMismatchesProfilePath,
                                                    runCorrelationId, routeName, targetFileID, true, false);
                                           }
                                       };
                                    }
                                   // A tab whose string header matches the name is selected again,
                                   // and the dialog just built is dropped without loading. Tabs
                                   // with TextBlock headers are skipped. Only a new tab gets
                                   // loadResults, after it has been added and selected.
                                   Application.Current.Dispatcher.Invoke(() =>
                                   {
                                       string tabName = "Comparison Results for " + testFileRow.TestFileName;
                                       bool tabAlreadyExists = false;
                                       foreach (TabItem tabItem in tabControl.Items)
                                       {
                                           if (tabItem.Header is TextBlock)
                                           {
                                               // In this case we are looking for Header with text
                                               continue;
                                           }
                                           else if (((string)tabItem.Header).Equals(tabName))
                                           {
                                               tabControl.SelectedItem = tabItem;
                                               tabAlreadyExists = true;
                                               break;
                                           }
                                       }
                                       if (!tabAlreadyExists)
                                       {
                                           TabItem comparisonDetailsTabItem = new TabItem { Header = tabName, Content = comparisonDialog, HeaderTemplate = tabControl.FindResource("TabHeader") as DataTemplate };
                                           tabControl.Items.Add(comparisonDetailsTabItem);
                                           tabControl.SelectedItem = comparisonDetailsTabItem;
                                           comparisonDialog.loadResults();
                                       }
                                   });
                               } catch (Exception ex)
                               {
                                    // Any failure while opening results is shown through the
                                    // dialog service on the UI thread; a failure in that report is
                                    // itself ignored.
                                    try
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            Components.Helpers.DialogService.ReportException("Failed to open comparison results", ex);
                                        });
                                    } catch { }
                               }
                           });
                           // The file row and its comparison row share one command, so the button
                           // on either opens the same results.
                           comparisonStatusRow.ButtonVisibility = Visibility.Visible;
                           testFileRow.ButtonVisibility = Visibility.Visible;
                           comparisonStatusRow.ButtonText = "Configure Comparison";
                           testFileRow.ButtonText = "Configure Comparison";
                           comparisonStatusRow.ButtonCommand = buttonCommand;
                           testFileRow.ButtonCommand = buttonCommand;
                       }
                   }
                   else
                   {
                       // Without an anchor the whole message becomes the description; link fields
                       // and buttons set by an earlier update stay in place.
                       comparisonStatusRow.DescriptionText = comparisonMessage;
                   }
                   comparisonStatusRow.DescriptionColor = comparisonMessageColor;
                   comparisonStatusRow.CommentText = comment;
                   comparisonStatusRow.CommentColor = commentColor;

                   // After the refresh, each column's width is pinned to its current size and then
                   // set back to automatic, which makes the GridView measure it again against the
                   // new content. "File Names" and "Error Message" keep their widths.
                   table.UpdateTreeList();

                   try
                   {
                       foreach (GridViewColumn col in (table.View as GridView).Columns)
                       {
                           string headerString = col.Header as string;
                           if (headerString != null)
                           {
                               if (headerString.Equals("File Names") || headerString.Equals("Error Message"))
                               {
                                   continue;
                               }

                           }
                           if (double.IsNaN(col.Width))
                               col.Width = col.ActualWidth;
                           col.Width = double.NaN;
                       }
                   }
                   catch (Exception ex) { }
               });
            }
            catch (Exception ex) { }
        }

        /// <summary> Empty method - left blank intentionally </summary>
        public override void finalizeStatuses()
        {
        }

        /// <summary> Empty method - left blank intentionally </summary>
        public override void setComparisonDetails(string testCaseName, Dictionary<string, string> comparisonDetailFilesByFileName, Dictionary<string, string> leftDatasetDefinitionsByFileName,
            Dictionary<string, string> rightDatasetDefinitionsByFileName, Dictionary<string, string> matchingDefinitionsByFileName)
        {
        }

        /// <summary>
        /// Test file name to the path of its mismatches profile; the first registration for a name
        /// wins.
        /// </summary>
        private Dictionary<string, string> testFileToMismatchesProfilePath = new Dictionary<string, string>();

        /// <summary> Set path to mismatches profile critical mapping for the given test file </summary>
        public override void setMismatchesProfilePath(string testFileName, string mismatchesProfilePath)
        {
            // Empty paths are ignored and an existing name is never overwritten. For example,
            // registering "a.xml" with "p1" and then with "p2" keeps "p1".
            if (!string.IsNullOrEmpty(mismatchesProfilePath) && !testFileToMismatchesProfilePath.ContainsKey(testFileName))
            {
                testFileToMismatchesProfilePath.Add(testFileName, mismatchesProfilePath);
            }
        }

        /// <summary> Does nothing for file base implementation </summary>
        public override void setJIRALink(string testCaseName, RegressionTool.Components.Helpers.JiraLink jiraLink, string testCaseDescription)
        {
        }
    }
}
