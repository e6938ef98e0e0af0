/*
 * Builds a comparison-results view for two delimited files from three inputs: the XML comparison
 * result, two optional dataset-definition JSON files and one matching-definition JSON file. The
 * constructor first turns recorded differences into lookup tables keyed by path and by row. It
 * then reads separators, header and footer counts, column data types, key, compare and show
 * columns, column order and field mappings from the JSON files. Next it loads line mappings and
 * record-ID sets from the XML. Separators must be final before the two DelimitedParser instances
 * are built, so that step comes last, followed by the per-record mismatch indexing and the
 * check-out timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using static RegressionTool.MismatchesProfileParser;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.View;
using RegressionTool.Components.ViewModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using TaskDialogInterop;
using System.Windows.Media.Animation;
using System.Threading;
using Button = System.Windows.Controls.Button;
using Image = System.Windows.Controls.Image;
using RegressionTool.Components.ComparisonDialogs;



namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for DelimitedComparisonMultiRowDialog.xaml
    /// </summary>
    public partial class DelimitedComparisonMultiRowDialog : UserControl, IMultiComparisonResultsDialog
    {
        #region Variable Declaration
        /// <summary>
        /// Differences keyed by path, filled from the comparison result in the constructor.
        /// </summary>
        System.Collections.Generic.Dictionary<string, Utils.DifferenceDescription> diffsByPath = new System.Collections.Generic.Dictionary<string, Utils.DifferenceDescription>();
        /// <summary>
        /// Differences reported as missing, keyed as "row:column"; missesByRow regroups them by row
        /// number.
        /// </summary>
        System.Collections.Generic.Dictionary<string, Utils.DifferenceDescription> missingMismatches = new System.Collections.Generic.Dictionary<string, Utils.DifferenceDescription>();
        /// <summary>
        /// Row number to the list of (column, difference) pairs for that row; a row appears only if
        /// at least one missing mismatch names it.
        /// </summary>
        System.Collections.Generic.Dictionary<int, List<System.Collections.Generic.KeyValuePair<string, Utils.DifferenceDescription>>> missesByRow = new System.Collections.Generic.Dictionary<int, List<System.Collections.Generic.KeyValuePair<string, Utils.DifferenceDescription>>>();
        System.Collections.Generic.HashSet<string> pathsToDifferencesWithinTolerance = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// The column separators default to a comma, are replaced by the XML delimiter element, and
        /// are then replaced again by each dataset definition when all three definition paths are
        /// given.
        /// </summary>
        private string leftColumnSeparator = ",";
        private string rightColumnSeparator = ",";

        /// <summary>
        /// The record separators stay as a newline unless a dataset definition supplies
        /// "rSeparator".
        /// </summary>
        private string leftRecordSeparator = "\n";
        private string rightRecordSeparator = "\n";

        /// <summary>
        /// Column header to the data type and optional format details declared in that side's
        /// dataset definition.
        /// </summary>
        private Dictionary<String, Utils.Data> leftDataTypes = new Dictionary<string, Utils.Data>();
        private Dictionary<String, Utils.Data> rightDataTypes = new Dictionary<string, Utils.Data>();

        /// <summary>
        /// Header and footer counts stay 0 unless the matching check flag in the dataset definition
        /// is the string "true".
        /// </summary>
        private int leftHeaderRowsCount = 0;
        private int rightHeaderRowsCount = 0;
        private int leftHeaderAt = 0;
        private int rightHeaderAt = 0;
        private int leftFooterRowsCount = 0;
        private int rightFooterRowsCount = 0;
        /// <summary>
        /// Number of records shown per page.
        /// </summary>
        private int RECORDS_PER_PAGE = 1000;

        /// <summary>
        /// Column names read from "leftKeys" in the matching definition; compareTags and showTags
        /// are filled only when both "toCompare" and "toShow" exist.
        /// </summary>
        private HashSet<string> keyTags = new HashSet<string>();
        private HashSet<string> compareTags = new HashSet<string>();
        private HashSet<string> showTags = new HashSet<string>();

        /// <summary>
        /// Column name to position; both maps stay null unless the matching definition has both
        /// order arrays, so callers must null-check them.
        /// </summary>
        private Dictionary<string, int> leftElementsOrder = null;
        private Dictionary<string, int> rightElementsOrder = null;

        /// <summary>
        /// Built together from "elementsMapping" so either side's field can be looked up from the
        /// other.
        /// </summary>
        private Dictionary<string, string> leftToRightMappings = new Dictionary<string, string>();
        private Dictionary<string, string> rightToLeftMappings = new Dictionary<string, string>();

        private HashSet<string> rightMappedElements = new HashSet<string>();

        /// <summary>
        /// Pairs of record numbers parsed from the XML "lineMappings" text; lineMappingPresents
        /// records that the element existed.
        /// </summary>
        private Dictionary<int, int> lineMappings = new Dictionary<int, int>();

        /// <summary>
        /// Record-ID sets parsed from comma-separated XML lists; each stays empty when its element
        /// or its text is absent.
        /// </summary>
        private ISet<int> leftDuplicateRecordsIDs = new HashSet<int>();
        private ISet<int> rightDuplicateRecordsIDs = new HashSet<int>();
        private ISet<int> leftNonUniqueJoins = new HashSet<int>();
        private ISet<int> rightNonUniqueJoins = new HashSet<int>();
        private ISet<int> unmatchedRecordsIDs = new HashSet<int>();
        private ISet<int> matchedWithinToleranceRecordsIDs = new HashSet<int>();
        private ISet<int> mappedLeftRecordIDs = new HashSet<int>();

        /// <summary>
        /// Sorted, so iteration yields record IDs in ascending order.
        /// </summary>
        SortedSet<int> leftOnlyRecordsIDs = new SortedSet<int>();
        SortedSet<int> rightOnlyRecordsIDs = new SortedSet<int>();
        private SortedSet<int> filteredLeftOnlyRecordIDs = new SortedSet<int>();
        private SortedSet<int> filteredRightRecordIDs = new SortedSet<int>();

        private List<int> filteredLeftOnlyRecordIDsList = new List<int>();
        private List<int> filteredRightRecordIDsList = new List<int>();

        private bool lineMappingPresents = false;
        private bool isLeftHeaderSpecified = false;
        private bool isRightHeaderSpecified = false;
        private bool isCompareAndShowPresent = false;
        private bool isMappingPresents = false;
        private bool isOutdated = false;
        private bool isDirty = false;
        private bool columnOnlyWithMismatch = false;

        //to determine how comparison status will be calculated in dialog
        private bool calculateStatusInOldWay = true;
        /// <summary>
        /// Start-up options; startWithMismatchesOnly is overwritten by the constructor argument.
        /// </summary>
        private Boolean checkBoxStateTaken = true;
        private Boolean startWithMismatchesOnly = false;

        private MultiColumnFilter FilterAcrossAllPages = new MultiColumnFilter();
        private HashSet<HeaderItem> visibleColumns = new HashSet<HeaderItem>();
        /// <summary>
        /// Keyed first by a long and then by an int, each leading to a HeaderItem.
        /// </summary>
        private Dictionary<long, Dictionary<int, HeaderItem>> commentsMappings = new Dictionary<long, Dictionary<int, HeaderItem>>();
        private Dictionary<int, int> mappingOfDisplayIndexes = new Dictionary<int, int>();
        /// <summary>
        /// Filled by getDiffsAmdMissedMismachesToResordIds at the end of the constructor from
        /// diffsByPath and missesByRow.
        /// </summary>
        private Dictionary<String, SortedSet<int>> diffsMismatchesToRecordIds = new Dictionary<string, SortedSet<int>>();
        private Dictionary<String, SortedSet<int>> missedMismatchesToResordIds = new Dictionary<string, SortedSet<int>>();
        private Dictionary<HeaderItem, SortedSet<int>> mismatchesToRecordIds = new Dictionary<HeaderItem, SortedSet<int>>();
        Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> userCheckedOutRecords { get; set; } = new Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord>();
        Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> otherUsersCheckedOutRecords { get; set; } = new Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord>();
        Forms.Expression expression = new Forms.Expression();
        /// <summary>
        /// These stay null until another part of the class fills them.
        /// </summary>
        List<Tuple<string, HeaderItem, int?, int?>> allComments = null;
        Dictionary<int, string> allApprovalStatusRecords = null;
        Dictionary<int, string> allExceptionStatusRecords = null;

        private BackgroundWorker asyncWorker = new BackgroundWorker();

        #endregion

        /// <summary>
        /// Apart from reading the three JSON files, the constructor works from the in-memory XML
        /// element and parses no record data. Malformed definition JSON, unknown type names or
        /// non-numeric IDs throw here.
        /// </summary>
        public DelimitedComparisonMultiRowDialog(string runCorrelationID, string testCaseId, string comparisonID, string leftFilePath, string rightFilePath, string summaryPath,
                                                 string leftDatasetDefinitionPath, string rightDatasetDefinitionPath, string matchingDefinitionPath,
                                                 XmlElement comparisonResult, MismatchesProfile currentProfile, MismatchesProfile newMismatchesProfile, Boolean startWithMismatchesOnly, Boolean canUserApprove)
        {
            InitializeComponent();
            // Attached right after InitializeComponent, once paramsDataGrid exists.
            FillHandleAdorner.IncludeAdorner(paramsDataGrid);
            // The "as" cast leaves dc null when the DataContext is not an RTViewModel.
            dc=this.DataContext as RTViewModel;
            System.GC.Collect();
            this.runCorrelationID = runCorrelationID;
            this.testCaseId = testCaseId;
            this.comparisonID = comparisonID;
            this.currentProfile = currentProfile;
            this.newMismatchesProfile = newMismatchesProfile;
            this.summaryPath = summaryPath;
            // Only the file names are kept for display; FileInfo here reads no file content.
            this.leftFileName = new FileInfo(leftFilePath).Name;
            this.rightFileName = new FileInfo(rightFilePath).Name;
            this.startWithMismatchesOnly = startWithMismatchesOnly;
            paramsDataGrid.canUserApprove = canUserApprove;

            // The same call also returns, through out parameters, the missing mismatches and the
            // paths found within tolerance.
            diffsByPath = Utils.getDifferencesFromTestElement(comparisonResult, out missingMismatches, out pathsToDifferencesWithinTolerance, true);

            foreach (KeyValuePair<string, Utils.DifferenceDescription> missingMismatch in missingMismatches)
            {
                // Only keys in "row:column" form are regrouped. For example "12:Amount" gives row
                // 12 and column "Amount". Because the split is at the last colon, everything
                // before it must parse as an int, or int.Parse throws.
                if (!missingMismatch.Key.Contains(':')) continue;
                string path = missingMismatch.Key;
                string column = path.Substring(path.LastIndexOf(":") + 1);
                path = path.Substring(0,path.LastIndexOf(":"));
                int row = int.Parse(path);
                List<KeyValuePair<string, Utils.DifferenceDescription>> missedInfo = new List<KeyValuePair<string, Utils.DifferenceDescription>>();

                // The first miss for a row stores the new list. Later misses reuse the stored
                // list, so the Add below appends to whichever list is registered for that row.
                if (!missesByRow.ContainsKey(row))
                {
                    missesByRow.Add(row, missedInfo);
                }
                else
                {
                    missedInfo = missesByRow[row];
                }

                missedInfo.Add(new KeyValuePair<string, Utils.DifferenceDescription>(column,missingMismatch.Value));
            }

            // Each list is read only through its first element; a missing element leaves the
            // matching default or empty set unchanged.
            XmlNodeList delimiterNodes = comparisonResult.GetElementsByTagName("delimiter");
            XmlNodeList lineMappingNodes = comparisonResult.GetElementsByTagName("lineMappings");
            XmlNodeList lefDuplicateIDsNodes = comparisonResult.GetElementsByTagName("leftDuplicateRecords");
            XmlNodeList rightDuplicateIDsNodes = comparisonResult.GetElementsByTagName("rightDuplicateRecords");
            XmlNodeList leftNonUniqueJoinsNodes = comparisonResult.GetElementsByTagName("leftNonUniqueJoins");
            XmlNodeList rightNonUniqueJoinsNodes = comparisonResult.GetElementsByTagName("rightNonUniqueJoins");
            XmlNodeList unmatchedRecordIDsNodes = comparisonResult.GetElementsByTagName("unmatchedRecords");
            XmlNodeList matchedWithinToleranceRecordIDsNodes = comparisonResult.GetElementsByTagName("matchedWithinToleranceRecords");
            if (delimiterNodes.Count > 0)
            {
                // The delimiter text must be the element's first child and a CDATA section;
                // otherwise the "as" cast yields null and reading Data throws.
                leftColumnSeparator = ((delimiterNodes[0] as XmlElement).FirstChild as XmlCDataSection).Data;
                rightColumnSeparator = leftColumnSeparator;
            }

            // All three definition paths must be non-empty. With any one missing, no JSON is read
            // and the separators, counts, tags and mappings keep their defaults or XML values.
            if (!string.IsNullOrEmpty(leftDatasetDefinitionPath)&&!string.IsNullOrEmpty(rightDatasetDefinitionPath)&&!string.IsNullOrEmpty(matchingDefinitionPath))
            {
                JObject leftDatasetDefinition = JObject.Parse(System.IO.File.ReadAllText(leftDatasetDefinitionPath));
                JObject leftFormatProperties = (JObject)leftDatasetDefinition["formatProperties"];

                // The header count is read only when "headerCheck" is the string "true".
                // isLeftHeaderSpecified uses a separate flag that decides whether "headerRowsNum"
                // is read into leftHeaderAt.
                leftHeaderRowsCount = ((string)leftFormatProperties["headerCheck"] == "true") ? (int)leftFormatProperties["headerNum"] : leftHeaderRowsCount;
                isLeftHeaderSpecified = ((string)leftFormatProperties["headerRowsCheck"] == "true");
                leftHeaderAt = isLeftHeaderSpecified ? (int)leftFormatProperties["headerRowsNum"] : leftHeaderAt;
                leftFooterRowsCount = ((string)leftFormatProperties["footerCheck"] == "true") ? (int)leftFormatProperties["footerNum"] : leftFooterRowsCount;

                // Escape text from the JSON becomes a control character. For example a definition
                // value of backslash followed by "t" turns into a real tab, and backslash followed
                // by "r" then "n" gives a carriage return and line feed.
                leftRecordSeparator = ((string)leftFormatProperties["rSeparator"])
                .Replace("\\n", "\n")
                .Replace("\\r", "\r")
                .Replace("\\t", "\t")
                .Replace("\\v", "\x0B")
                .Replace("\\b", "\x08")
                .Replace("\\f", "\x0C");

                leftColumnSeparator = ((string)leftFormatProperties["cSeparator"])
                .Replace("\\n", "\n")
                .Replace("\\r", "\r")
                .Replace("\\t", "\t")
                .Replace("\\v", "\x0B")
                .Replace("\\b", "\x08")
                .Replace("\\f", "\x0C");

                // "dataTypes" holds a JSON array stored as a string, so it is parsed a second
                // time. Type names are upper-cased before Enum.Parse, and an unknown name throws.
                // A header listed twice keeps its last entry.
                JArray leftDataTypesJArray = JArray.Parse((string)leftFormatProperties["dataTypes"]);
                for (int index = 0, length = leftDataTypesJArray.Count; index < length; index++)
                {
                    JObject leftDataType = (JObject)leftDataTypesJArray[index];
                    string header = (string)leftDataType["header"];
                    Utils.DataType dataType = (Utils.DataType)Enum.Parse(typeof(Utils.DataType), ((string)leftDataType["type"]).ToUpper());
                    string extraTypeInfo = null;
                    // formatDetails is optional; without it the type carries null extra
                    // information.
                    if (leftDataType["formatDetails"] != null)
                    {
                        extraTypeInfo = (string)leftDataType["formatDetails"];
                    }
                    leftDataTypes[header] = new Utils.Data(dataType, extraTypeInfo);
                }

                // The right side repeats the left-side steps on its own definition file, so the
                // two sides can use different separators, header layouts and types.
                JObject rightDatasetDefinition = JObject.Parse(System.IO.File.ReadAllText(rightDatasetDefinitionPath));
                JObject rightFormatProperties = (JObject)rightDatasetDefinition["formatProperties"];

                rightHeaderRowsCount = ((string)rightFormatProperties["headerCheck"] == "true") ? (int)rightFormatProperties["headerNum"] : rightHeaderRowsCount;
                isRightHeaderSpecified = ((string)rightFormatProperties["headerRowsCheck"] == "true");
                rightHeaderAt = isRightHeaderSpecified ? (int)rightFormatProperties["headerRowsNum"] : rightHeaderAt;
                rightFooterRowsCount = ((string)rightFormatProperties["footerCheck"] == "true") ? (int)rightFormatProperties["footerNum"] : rightFooterRowsCount;

                rightRecordSeparator = ((string)rightFormatProperties["rSeparator"]).Replace("\\n", "\n")
                .Replace("\\r", "\r")
                .Replace("\\t", "\t")
                .Replace("\\v", "\x0B")
                .Replace("\\b", "\x08")
                .Replace("\\f", "\x0C");


                rightColumnSeparator = ((string)rightFormatProperties["cSeparator"])
                .Replace("\\n", "\n")
                .Replace("\\r", "\r")
                .Replace("\\t", "\t")
                .Replace("\\v", "\x0B")
                .Replace("\\b", "\x08")
                .Replace("\\f", "\x0C");

                JArray rightDataTypesJArray = JArray.Parse((string)rightFormatProperties["dataTypes"]);
                for (int index = 0, length = rightDataTypesJArray.Count; index < length; index++)
                {
                    JObject rightDataType = (JObject)rightDataTypesJArray[index];
                    string header = (string)rightDataType["header"];
                    Utils.DataType dataType = (Utils.DataType)Enum.Parse(typeof(Utils.DataType), ((string)rightDataType["type"]).ToUpper());
                    string extraTypeInfo = null;
                    if (rightDataType["formatDetails"] != null)
                    {
                        extraTypeInfo = (string)rightDataType["formatDetails"];
                    }
                    rightDataTypes[header] = new Utils.Data(dataType, extraTypeInfo);
                }

                JObject matchingDefinition = JObject.Parse(System.IO.File.ReadAllText(matchingDefinitionPath));
                // Only the left-side key list is read from the matching definition.
                JArray keyTagsJArray = (JArray)matchingDefinition["leftKeys"];

                for (int index = 0, length = keyTagsJArray.Count; index < length; index++)
                {
                    keyTags.Add((string)keyTagsJArray[index]);
                }

                // Compare and show lists are taken only as a pair; if either is missing, both tag
                // sets stay empty.
                isCompareAndShowPresent = ((matchingDefinition["toCompare"] != null) && (matchingDefinition["toShow"] != null));
                if (isCompareAndShowPresent)
                {
                    JArray compareTagsJArray = (JArray)matchingDefinition["toCompare"];
                    for (int index = 0, length = compareTagsJArray.Count; index < length; index++)
                    {
                        compareTags.Add((string)compareTagsJArray[index]);
                    }

                    JArray showTagsJArray = (JArray)matchingDefinition["toShow"];
                    for (int index = 0, length = showTagsJArray.Count; index < length; index++)
                    {
                        showTags.Add((string)showTagsJArray[index]);
                    }
                }

                if (matchingDefinition["leftElementsOrder"] != null &&
                    matchingDefinition["rightElementsOrder"] != null)
                {
                    leftElementsOrder = new Dictionary<string, int>();
                    rightElementsOrder = new Dictionary<string, int>();

                    JArray leftElementsOrderJArray = (JArray)matchingDefinition["leftElementsOrder"];
                    for (int index = 0, length = leftElementsOrderJArray.Count; index < length; index++)
                    {
                        // Each column name maps to its array index, for example ["Id","Name"]
                        // gives Id=0 and Name=1. A repeated name keeps its later index.
                        leftElementsOrder[(string)leftElementsOrderJArray[index]] = index;
                    }

                    JArray rightElementsOrderJArray = (JArray)matchingDefinition["rightElementsOrder"];
                    for (int index = 0, length = rightElementsOrderJArray.Count; index < length; index++)
                    {
                        rightElementsOrder[(string)rightElementsOrderJArray[index]] = index;
                    }
                }
                if (matchingDefinition["elementsMapping"] != null)
                {
                    // The flag is set as soon as "elementsMapping" exists, even if the array is
                    // empty.
                    isMappingPresents = true;
                    JArray elementsMappingsJArray = (JArray)matchingDefinition["elementsMapping"];
                    for (int index = 0, length = elementsMappingsJArray.Count; index < length; index++)
                    {
                        JObject elementMapping = (JObject)elementsMappingsJArray[index];
                        string leftField = (string)elementMapping["leftField"];
                        string rightField = (string)elementMapping["rightField"];

                        // A repeated left or right field overwrites the earlier mapping in that
                        // direction only.
                        leftToRightMappings[leftField] = rightField;
                        rightToLeftMappings[rightField] = leftField;

                        rightMappedElements.Add(rightField);
                    }
                }
            }

            if (lineMappingNodes.Count > 0)
            {
                // The text is a semicolon-separated list of "left:right" pairs. For example
                // "1:4;2:5" gives 1→4 and 2→5, and an empty element gives no pairs.
                string[] lineMappingStringArray = (lineMappingNodes[0].FirstChild != null) ? lineMappingNodes[0].FirstChild.InnerText.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries) : new String[] { };

                foreach (string lineMappingString in lineMappingStringArray)
                {
                    string[] parts = lineMappingString.Split(new char[] { ':' });
                    int leftKey = int.Parse(parts[0]);
                    int rightKey = int.Parse(parts[1]);
                    // Dictionary.Add throws if the same left number appears twice. The second
                    // number of each pair is also added to mappedLeftRecordIDs.
                    lineMappings.Add(leftKey, rightKey);
                    mappedLeftRecordIDs.Add(rightKey);
                }
                // Set whenever the element exists, even with no pairs.
                lineMappingPresents=true;
            }

            if (lefDuplicateIDsNodes.Count > 0)
            {
                // RemoveEmptyEntries skips blank items, so "3,,7" yields 3 and 7; any other
                // non-numeric item makes int.Parse throw.
                string[] tmp = (lefDuplicateIDsNodes[0].FirstChild != null) ? lefDuplicateIDsNodes[0].FirstChild.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new String[] { };

                foreach (string t in tmp)
                {
                    leftDuplicateRecordsIDs.Add(int.Parse(t));
                }
            }

            if (rightDuplicateIDsNodes.Count > 0)
            {
                string[] tmp = (rightDuplicateIDsNodes[0].FirstChild != null) ? rightDuplicateIDsNodes[0].FirstChild.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new String[] { };

                foreach (string t in tmp)
                {
                    rightDuplicateRecordsIDs.Add(int.Parse(t));
                }
            }

            if (leftNonUniqueJoinsNodes.Count > 0)
            {
                string[] tmp = (leftNonUniqueJoinsNodes[0].FirstChild != null) ? leftNonUniqueJoinsNodes[0].FirstChild.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new String[] { };

                foreach (string t in tmp)
                {
                    leftNonUniqueJoins.Add(int.Parse(t));
                }
            }

            if (rightNonUniqueJoinsNodes.Count > 0)
            {
                string[] tmp = (rightNonUniqueJoinsNodes[0].FirstChild != null) ? rightNonUniqueJoinsNodes[0].FirstChild.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new String[] { };

                foreach (string t in tmp)
                {
                    rightNonUniqueJoins.Add(int.Parse(t));
                }
            }
            // The check is on the element's presence, so an empty "unmatchedRecords" element also
            // turns off the old status calculation.
            if (unmatchedRecordIDsNodes.Count > 0)
            {
                //if unmatchedDataList isn't empty - we know, that records was generated by the new comparison engine
                calculateStatusInOldWay = false;

                string[] t = (unmatchedRecordIDsNodes[0].FirstChild != null) ? unmatchedRecordIDsNodes[0].FirstChild.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new String[] { };

                foreach (string tt in t)
                {
                    unmatchedRecordsIDs.Add(int.Parse(tt));
                }

            }
            // IDs of records matched within tolerance are kept apart from unmatched ones, in their
            // own set.
            if (matchedWithinToleranceRecordIDsNodes.Count > 0)
            {
                string[] t = (matchedWithinToleranceRecordIDsNodes[0].FirstChild != null) ? matchedWithinToleranceRecordIDsNodes[0].FirstChild.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new String[] { };

                foreach (string tt in t)
                {
                    matchedWithinToleranceRecordsIDs.Add(int.Parse(tt));
                }

            }

            // The parsers are built only after every override above, so they use the final
            // separators for each side.
            leftParser = new DelimitedParser(leftFilePath, leftRecordSeparator, leftColumnSeparator);
            rightParser = new DelimitedParser(rightFilePath, rightRecordSeparator, rightColumnSeparator);

            // Called last, once diffsByPath and missesByRow are complete. It receives both target
            // dictionaries to fill per record ID.
            getDiffsAmdMissedMismachesToResordIds(diffsByPath, missesByRow, diffsMismatchesToRecordIds, missedMismatchesToResordIds);
            // Only the Elapsed handler is attached here; the timer is neither given an interval
            // nor started in this constructor.
            checkOutTimer = new System.Timers.Timer();
            checkOutTimer.Elapsed += OnTimedEvent;
        }
    }
}
