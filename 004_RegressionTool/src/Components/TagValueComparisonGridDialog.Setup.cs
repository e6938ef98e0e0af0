/*
 * Builds the setup state for a tag/value comparison grid from a stored comparison result. The
 * constructor reads the difference and missing-value maps from the result XML and groups the
 * missing values by row number. It then parses the delimited ID lists and line mappings in the
 * same XML, loads separators, data types, key/compare/show tags and field mappings from three JSON
 * definition files, and only after that creates the left and right TagvalueParser instances with
 * the separators just read. Most of the fields below start as empty collections or defaults and
 * are filled only by this constructor path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Timers;
using System.Xml.Schema;
using System.Windows.Input;
using static RegressionTool.Utils;
using System.Collections.ObjectModel;
using static RegressionTool.MismatchesProfileParser;
using RegressionTool.Components.Helpers;
using static RegressionTool.Components.ViewModel.RTViewModel;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;
using static RegressionTool.Components.DelimitedComparisonMultiRowDialog;
using RegressionTool.Components.Parsers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms;
using System.Windows.Threading;
using RegressionTool.Components.View;
using RegressionTool.Components.ViewModel;

namespace RegressionTool.Components
{
    public partial class TagValueComparisonGridDialog : UserControl, IMultiComparisonResultsDialog
    {
        #region Fields

        /// <summary>
        /// Mappings of indexesSE table (that is containing columns) to indexes VS table (that is under FilterManager)
        /// vs table containing columns that are filtered (in this table each FilterItem is located in separate column, 
        /// because it's bound to data grid)
        /// se table is only for putting "sources" together with "columns" in 1 place.
        /// </summary>
        private Dictionary<int, int> mappingOfDisplayIndexes = new Dictionary<int, int>();

        /// <summary>
        /// This maps mismatches to the list of record IDs. Once record is checked (or profile is changed), this is changed,
        /// because mismatches that are recognized/not recognized depend of profile and checked status.
        /// </summary>
        private Dictionary<string, SortedSet<int>> diffsMismatchesToRecordIds = new Dictionary<string, SortedSet<int>>();
        /// <summary>
        /// Paired with diffsMismatchesToRecordIds; the constructor passes both to
        /// getDiffsAmdMissedMismachesToResordIds after the parsers exist.
        /// </summary>
        private Dictionary<string, SortedSet<int>> missedMismatchesToResordIds = new Dictionary<string, SortedSet<int>>();

        /// <summary>
        /// Same kind of mismatch-to-record-ID index as the two above, but keyed by HeaderItem
        /// instead of a string.
        /// </summary>
        private Dictionary<HeaderItem, SortedSet<int>> mismatchesToResordIds = new Dictionary<HeaderItem, SortedSet<int>>();

        private Forms.Expression expression = new Forms.Expression();

        /// <summary>
        /// In this list, for each comment I store comment string, source header and line. 
        /// I use it to generate sheet comment in native excel, when file is exported.
        /// </summary>
        private List<Tuple<string, HeaderItem, int?, int?>> allComments = null;

        /// <summary>
        /// A dictionary that keeps all the Approval statuses for records per Line Number
        /// </summary>
        private Dictionary<int, string> allApprovalStatusRecords = null;

        /// <summary>
        /// Key - is a record that is on My Machine
        /// Value - is a record that was checked out and has changes
        /// </summary>
        private Dictionary<DataRecord, DataRecord> userCheckedOutRecords { get; set; } = new Dictionary<DataRecord, DataRecord>();
        /// <summary>
        /// Key - is a record that is on My Machine
        /// Value - is a record that was checked out by Other Users and has changes
        /// </summary>
        private Dictionary<DataRecord, DataRecord> otherUsersCheckedOutRecords { get; set; } = new Dictionary<DataRecord, DataRecord>();

        /// <summary>
        /// A dictionary that keeps all the Exception statuses for records per Line Number
        /// </summary>
        private Dictionary<int, string> allExceptionStatusRecords = null;

        /// <summary>
        /// left, right dictionaries that contains information about elements positionings
        /// </summary>
        private Dictionary<string, int> leftElementsOrder = null;
        /// <summary>
        /// Stays null unless the matching definition holds both leftElementsOrder and
        /// rightElementsOrder; each value is the element's zero-based position in that array, and a
        /// repeated name keeps its last position.
        /// </summary>
        private Dictionary<string, int> rightElementsOrder = null;
        /// <summary>
        /// Filled from the matching definition's elementsMapping entries in both directions, so a
        /// later entry with the same field name overwrites an earlier one.
        /// </summary>
        private Dictionary<string, string> leftToRightMappings = new Dictionary<string, string>();
        private Dictionary<string, string> rightToLeftMappings = new Dictionary<string, string>();
        /// <summary>
        /// Holds every rightField named in elementsMapping, whether or not it was later overwritten
        /// in rightToLeftMappings.
        /// </summary>
        private HashSet<string> rightMappedElements = new HashSet<string>();

        /// <summary>
        /// Left, right record and column separator
        /// </summary>
        string leftColumnSeparator = ":";
        /// <summary>
        /// These defaults stay in effect when any of the three definition paths is null or empty,
        /// because readDefinitions then reads nothing.
        /// </summary>
        string rightColumnSeparator = ":";
        string leftRecordSeparator = "\n";
        string rightRecordSeparator = "\n";
        string leftTagvalueSeparator = "=";
        string rightTagvalueSeparator = "=";
        /// <summary>
        /// Keyed by header name from the definition's dataTypes array; a header listed twice keeps
        /// its last type.
        /// </summary>
        private Dictionary<string, Data> leftDataTypes = new Dictionary<string, Data>();
        private Dictionary<string, Data> rightDataTypes = new Dictionary<string, Data>();

        /// <summary>
        /// Mappings (which file key belongs to which lines (left and right))
        /// </summary>
        private Dictionary<int, int> lineMappings = new Dictionary<int, int>();
        /// <summary>
        /// Each ID set is filled from one comma-separated text element of the comparison result;
        /// empty entries are dropped, so "3,7,,9" gives 3, 7 and 9.
        /// </summary>
        private ISet<int> leftDuplicateRecordsIDs = new HashSet<int>();
        private ISet<int> rightDuplicateRecordsIDs = new HashSet<int>();
        private ISet<int> leftNonUniqueJoins = new HashSet<int>();
        private ISet<int> rightNonUniqueJoins = new HashSet<int>();
        private ISet<int> unmatchedRecordsIDs = new HashSet<int>();
        private ISet<int> matchedWithinToleranceRecordsIDs = new HashSet<int>();
        /// <summary>
        /// Receives the second number of each lineMappings pair, not the key used in lineMappings.
        /// </summary>
        private ISet<int> mappedLeftRecordIDs = new HashSet<int>();

        /// <summary>
        /// Header, footer and key informations
        /// </summary>
        private int leftHeaderRowsCount = 0;
        /// <summary>
        /// Header and footer counts stay 0 unless the matching check flag in the dataset definition
        /// is the exact string "true".
        /// </summary>
        private int rightHeaderRowsCount = 0;
        private int leftHeaderAt = 0;
        private int rightHeaderAt = 0;
        private int leftFooterRowsCount = 0;
        private int rightFooterRowsCount = 0;

        private BackgroundWorker asyncWorker = new BackgroundWorker();
        /// <summary>
        /// Dictionary that maps row number to missing values in this row
        /// </summary>
        private Dictionary<int, List<KeyValuePair<string, DifferenceDescription>>> missesByRow = new Dictionary<int, List<KeyValuePair<string, DifferenceDescription>>>();

        /// <summary>
        /// Replaced in the constructor by the map returned from
        /// Utils.getDifferencesFromTestElement.
        /// </summary>
        private Dictionary<string, DifferenceDescription> diffsByPath = new Dictionary<string, DifferenceDescription>();

        /// <summary>
        /// Replaced through an out argument in the constructor; only keys of the form "row:header"
        /// are copied into missesByRow.
        /// </summary>
        private Dictionary<string, DifferenceDescription> missingMismatches = new Dictionary<string, DifferenceDescription>();

        /// <summary> 
        ///  Paths to mismatched values that are within tolerance.
        /// </summary>
        private HashSet<string> pathsToDifferencesWithinTolerance = new HashSet<string>();

        /// <summary> 
        /// Key tags/fields to be used for row comparison. 
        /// </summary>
        HashSet<string> keyTags = new HashSet<string>();

        /// <summary> 
        /// Table view tags/fields to be compared.
        /// </summary>
        private HashSet<string> compareTags = new HashSet<string>();
        
        /// <summary> 
        /// Table view tags/fields to be displayed.
        /// </summary>
        private HashSet<string> showTags = new HashSet<string>();

        // statistics windows
        private ObservableCollection<SumParameter> sumItems = new ObservableCollection<SumParameter>();
        private ObservableCollection<SumColumnsParameter> sumColumnList = new ObservableCollection<SumColumnsParameter>();
        /// <summary>
        /// keeps comments in dictionary: Accumulated filter, Display index, Comments per row (int)
        /// </summary>
        private Dictionary<long, Dictionary<int, HeaderItem>> commentsMappings = new Dictionary<long, Dictionary<int, HeaderItem>>();

        private MultiColumnFilter FilterAcrossAllPages = new MultiColumnFilter();

        private int RECORDS_PER_PAGE = 1000;

        /// <summary>
        /// Becomes true whenever a lineMappings element exists, even if its text is empty and no
        /// mapping was added.
        /// </summary>
        bool lineMappingPresents = false;
        bool isLeftHeaderSpecified = false;
        bool isRightHeaderSpecified = false;
        /// <summary>
        /// True only when the matching definition has both toCompare and toShow; either one alone
        /// is ignored.
        /// </summary>
        bool isCompareAndShowPresent = false;
        /// <summary>
        /// Set as soon as elementsMapping is present, even if its array is empty.
        /// </summary>
        bool isMappingPresents = false;
        SortedSet<int> leftOnlyRecordsIDs = new SortedSet<int>();
        SortedSet<int> rightOnlyRecordsIDs = new SortedSet<int>();
        SortedSet<int> filteredLeftOnlyRecordIDs = new SortedSet<int>();
        SortedSet<int> filteredRightRecordIDs = new SortedSet<int>();

        List<int> filteredLeftOnlyRecordIDsList = new List<int>();
        List<int> filteredRightRecordIDsList = new List<int>();

        bool isOutdated = false;
        bool isDirty = false;

        HashSet<HeaderItem> visibleColumns = new HashSet<HeaderItem>();

        bool columnOnlyWithMismatch = false;
        /// <summary>
        /// Copied from the constructor argument of the same name.
        /// </summary>
        bool startWithMismatchesOnly = false;
        #endregion

        private bool checkBoxStateTaken = true;
        /// <summary>
        /// Stays true unless the comparison result contains an unmatchedRecords element; the
        /// element's presence alone turns it off, even when its list is empty.
        /// </summary>
        private bool calculateStatusInOldWay = true;
        /// <summary>
        /// Loads every comparison input up front. comparisonResult is searched by tag name, and
        /// only the first element of each tag is read. Any non-numeric ID or line number makes
        /// int.Parse throw, which stops construction.
        /// </summary>
        public TagValueComparisonGridDialog(string runCorrelationID, string testCaseId, string comparisonID,
            string leftFilePath, string rightFilePath, string summaryPath,
            string leftDatasetDefinitionPath, string rightDatasetDefinitionPath, 
            string matchingDefinitionPath,
            XmlElement comparisonResult,
            MismatchesProfile currentProfile, MismatchesProfile newMismatchesProfile,
            bool startWithMismatchesOnly, bool canUserApprove)
        {
            InitializeComponent();
            FillHandleAdorner.IncludeAdorner(paramsDataGrid);
            // The cast yields null when the DataContext is not an RTViewModel.
            dc = this.DataContext as ViewModel.RTViewModel;
            this.startWithMismatchesOnly = startWithMismatchesOnly;

            // Forces a full garbage collection before the result maps and parsers are built.
            GC.Collect();

            this.testCaseId = testCaseId;
            this.comparisonID = comparisonID;

            this.currentProfile = currentProfile;
            this.newMismatchesProfile = newMismatchesProfile;

            this.summaryPath = summaryPath;
            
            // Only the file names are kept here; the full paths go to the parsers further down.
            leftFileName = new FileInfo(leftFilePath).Name;
            rightFileName = new FileInfo(rightFilePath).Name;
            this.runCorrelationID = runCorrelationID;

            this.paramsDataGrid.canUserApprove = canUserApprove;

            // Fills three things at once: the differences by path, the missing values through an
            // out argument, and the paths whose differences are within tolerance.
            diffsByPath = Utils.getDifferencesFromTestElement(comparisonResult, out missingMismatches, 
                                                          out pathsToDifferencesWithinTolerance, true);

            // Groups missing values by row number. For a key "12:Price", the header is "Price" and
            // the row is 12.
            foreach (KeyValuePair<String, Utils.DifferenceDescription> entry in missingMismatches) {
                // Keys without a colon carry no row number and are left out of missesByRow.
                if (!entry.Key.Contains(':')) {
                    continue;
                }

                string path = entry.Key;
                // LastIndexOf splits at the final colon, so "3:a:b" leaves "3:a" as the row part;
                // int.Parse then throws a FormatException.
                string header = path.Substring(path.LastIndexOf(':') + 1);
                path = path.Substring(0, path.LastIndexOf(':'));
                int rowNumber = int.Parse(path);

                List<KeyValuePair<string, Utils.DifferenceDescription>> missesOnThisRow = new List<KeyValuePair<string, Utils.DifferenceDescription>>();

                // The first miss for a row stores the new list; later misses on that row append to
                // the stored list, and the freshly made list is dropped.
                if (!this.missesByRow.ContainsKey(rowNumber)) {
                    this.missesByRow.Add(rowNumber, missesOnThisRow);
                } else {
                    missesOnThisRow = this.missesByRow[rowNumber];
                }
                missesOnThisRow.Add(new KeyValuePair<string, Utils.DifferenceDescription>(header, entry.Value));
            }
            XmlNodeList delimiter = comparisonResult.GetElementsByTagName("delimiter");
            XmlNodeList lineMappingsXmlList = comparisonResult.GetElementsByTagName("lineMappings");
            XmlNodeList leftDuplicateRecords = comparisonResult.GetElementsByTagName("leftDuplicateRecords");
            XmlNodeList rightDuplicateRecords = comparisonResult.GetElementsByTagName("rightDuplicateRecords");
            XmlNodeList leftNonUniqueJoins = comparisonResult.GetElementsByTagName("leftNonUniqueJoins");
            XmlNodeList rightNonUniqueJoins = comparisonResult.GetElementsByTagName("rightNonUniqueJoins");
            XmlNodeList unmatchedRecords = comparisonResult.GetElementsByTagName("unmatchedRecords");
            XmlNodeList matchedWithinToleranceRecords = comparisonResult.GetElementsByTagName("matchedWithinToleranceRecords");

            // Must run before the parsers are created, because it replaces the default separators
            // that the parsers receive.
            readDefinitions(leftDatasetDefinitionPath, rightDatasetDefinitionPath, matchingDefinitionPath);

            if(lineMappingsXmlList.Count > 0)
            {
                // A lineMappings element with no child node is read as an empty string, which
                // yields no mappings.
                string lineMappingsAsString = lineMappingsXmlList[0].FirstChild != null ? lineMappingsXmlList[0].FirstChild.InnerText : string.Empty;

                // Pairs are separated by ';' and each pair is "first:second". For "1:5;2:7",
                // lineMappings gets 1→5 and 2→7, and mappedLeftRecordIDs gets 5 and 7.
                string[] mappings = lineMappingsAsString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string mapping in mappings)
                {
                    string[] mapp = mapping.Split(new char[] { ':' });

                    int lineNum1 = int.Parse(mapp[0]);
                    int lineNum2 = int.Parse(mapp[1]);

                    // Dictionary.Add throws if the same first number appears twice in the list.
                    lineMappings.Add(lineNum1, lineNum2);
                    mappedLeftRecordIDs.Add(lineNum2);
                }
                lineMappingPresents = true;
            }
            if(leftDuplicateRecords.Count > 0)
            {
                // All five ID lists below follow the same rule: a missing child gives an empty
                // string, and no IDs are added.
                string records = leftDuplicateRecords[0].FirstChild != null ? leftDuplicateRecords[0].FirstChild.InnerText : string.Empty;
                string[] recs = records.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string number in recs)
                {
                    int num = int.Parse(number);
                    leftDuplicateRecordsIDs.Add(num);
                }
            }
            if(rightDuplicateRecords.Count > 0)
            {
                string records = rightDuplicateRecords[0].FirstChild != null ? rightDuplicateRecords[0].FirstChild.InnerText : string.Empty;
                string[] recs = records.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string number in recs)
                {
                    int num = int.Parse(number);
                    rightDuplicateRecordsIDs.Add(num);
                }
            }
            if(leftNonUniqueJoins.Count > 0)
            {
                string records = leftNonUniqueJoins[0].FirstChild != null ? leftNonUniqueJoins[0].FirstChild.InnerText : string.Empty;
                string[] recs = records.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string number in recs)
                {
                    int num = int.Parse(number);
                    // The local XmlNodeList variables share these field names, so "this." is
                    // needed to reach the sets.
                    this.leftNonUniqueJoins.Add(num);
                }
            }
            if(rightNonUniqueJoins.Count > 0)
            {
                string records = rightNonUniqueJoins[0].FirstChild != null ? rightNonUniqueJoins[0].FirstChild.InnerText : string.Empty;
                string[] recs = records.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string number in recs)
                {
                    int num = int.Parse(number);
                    this.rightNonUniqueJoins.Add(num);
                }
            }
            if (unmatchedRecords.Count > 0)
            {
                // Cleared before the list is parsed, so it is off even if the list turns out
                // empty.
                calculateStatusInOldWay = false;
                string records = unmatchedRecords[0].FirstChild != null ? unmatchedRecords[0].FirstChild.InnerText : string.Empty;
                string[] recs = records.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string number in recs)
                {
                    int num = int.Parse(number);
                    this.unmatchedRecordsIDs.Add(num);
                }
            }
            if (matchedWithinToleranceRecords.Count > 0)
            {
                string records = matchedWithinToleranceRecords[0].FirstChild != null ? matchedWithinToleranceRecords[0].FirstChild.InnerText : string.Empty;
                string[] recs = records.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string number in recs)
                {
                    int num = int.Parse(number);
                    this.matchedWithinToleranceRecordsIDs.Add(num);
                }
            }

            // Built with the separators left by readDefinitions, or with the ":" / "\n" / "="
            // defaults.
            leftParser = new TagvalueParser(leftFilePath, leftRecordSeparator, leftColumnSeparator, leftTagvalueSeparator);
            rightParser = new TagvalueParser(rightFilePath, rightRecordSeparator, rightColumnSeparator, rightTagvalueSeparator);

            // Runs after all result maps are ready; it receives the differences, the per-row
            // misses and the two target dictionaries.
            getDiffsAmdMissedMismachesToResordIds(diffsByPath, missesByRow, diffsMismatchesToRecordIds, missedMismatchesToResordIds);

            // The timer is created and its Elapsed handler attached here; nothing in this
            // constructor starts it.
            checkOutTimer = new Timer();
            checkOutTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
        }

        /// <summary>
        /// Reads the two dataset definitions and the matching definition as JSON. It does nothing
        /// at all unless all three paths are non-empty. A missing property used in a cast, such as
        /// formatProperties or leftKeys, makes it throw.
        /// </summary>
        private void readDefinitions(string leftDatasetDefinitionPath, string rightDatasetDefinitionPath, string matchingDefinitionPath)
        {
            if (!string.IsNullOrEmpty(leftDatasetDefinitionPath) && !string.IsNullOrEmpty(rightDatasetDefinitionPath) && 
                    !string.IsNullOrEmpty(matchingDefinitionPath)) {
                #region Left file parameters
                JObject leftd = JObject.Parse(File.ReadAllText(leftDatasetDefinitionPath));
                JObject leftFormatProperties = (JObject)leftd["formatProperties"];
                
                // headerNum is used only when headerCheck is exactly the string "true"; otherwise
                // the count is 0.
                leftHeaderRowsCount = (string)leftFormatProperties["headerCheck"] == "true" ? (int)leftFormatProperties["headerNum"] : 0;
                isLeftHeaderSpecified = (string)leftFormatProperties["headerRowsCheck"] == "true";
                // headerRowsNum is read only when headerRowsCheck is "true", and that flag is also
                // kept in isLeftHeaderSpecified.
                leftHeaderAt = isLeftHeaderSpecified ? (int)leftFormatProperties["headerRowsNum"] : 0;
                leftFooterRowsCount = (string)leftFormatProperties["footerCheck"] == "true" ? (int)leftFormatProperties["footerNum"] : 0;

                // Turns written-out escapes into control characters, so the six characters
                // backslash, 'n' become a single newline; \r, \t, \v, \b and \f are handled the
                // same way.
                leftRecordSeparator = ((string)leftFormatProperties["rSeparator"]).Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t").Replace("\\v", "\v").Replace("\\b", "\b").Replace("\\f", "\f");
                leftColumnSeparator = ((string)leftFormatProperties["cSeparator"]).Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t").Replace("\\v", "\v").Replace("\\b", "\b").Replace("\\f", "\f");
                leftTagvalueSeparator = ((string)leftFormatProperties["tvSeparator"]).Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t").Replace("\\v", "\v").Replace("\\b", "\b").Replace("\\f", "\f");

                // dataTypes is itself a string containing a JSON array, so it is parsed a second
                // time here.
                JArray leftdt = JArray.Parse((string)leftFormatProperties["dataTypes"]);
                for (int i = 0; i < leftdt.Count; i++)
                {
                    JObject header = (JObject)leftdt[i];
                    string name = (string)header["header"];
                    // The type name is upper-cased before Enum.Parse, so "date" matches DATE; a
                    // name that is not in DataType throws.
                    DataType dt = (DataType)Enum.Parse(typeof(DataType), ((string)header["type"]).ToUpper());
                    string formatDetails = null;

                    // formatDetails is optional and stays null when the entry has no such
                    // property.
                    if (header["formatDetails"] != null)
                    {
                        formatDetails = (string)header["formatDetails"];
                    }
                    this.leftDataTypes[name] = new Utils.Data(dt, formatDetails);
                }
                #endregion
                #region Right file parameters
                JObject rightd = JObject.Parse(File.ReadAllText(rightDatasetDefinitionPath));
                JObject rightFormatProperties = (JObject)rightd["formatProperties"];

                // Same rules as the left side: each count applies only when its check flag is the
                // string "true".
                rightHeaderRowsCount = (string)rightFormatProperties["headerCheck"] == "true" ? (int)rightFormatProperties["headerNum"] : 0;
                isRightHeaderSpecified = (string)rightFormatProperties["headerRowsCheck"] == "true";
                rightHeaderAt = isRightHeaderSpecified ? (int)rightFormatProperties["headerRowsNum"] : 0;
                rightFooterRowsCount = (string)rightFormatProperties["footerCheck"] == "true" ? (int)rightFormatProperties["footerNum"] : 0;

                // Same escape conversion as the left separators.
                rightRecordSeparator = ((string)rightFormatProperties["rSeparator"]).Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t").Replace("\\v", "\v").Replace("\\b", "\b").Replace("\\f", "\f");
                rightColumnSeparator = ((string)rightFormatProperties["cSeparator"]).Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t").Replace("\\v", "\v").Replace("\\b", "\b").Replace("\\f", "\f");
                rightTagvalueSeparator = ((string)rightFormatProperties["tvSeparator"]).Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t").Replace("\\v", "\v").Replace("\\b", "\b").Replace("\\f", "\f");

                JArray rightdt = JArray.Parse((string)rightFormatProperties["dataTypes"]);
                for (int i = 0; i < rightdt.Count; i++)
                {
                    JObject header = (JObject)rightdt[i];
                    string name = (string)header["header"];
                    // Same upper-casing and Enum.Parse rule as the left data types.
                    DataType dt = (DataType)Enum.Parse(typeof(DataType), ((string)header["type"]).ToUpper());
                    string formatDetails = null;

                    if (header["formatDetails"] != null)
                    {
                        formatDetails = (string)header["formatDetails"];
                    }
                    this.rightDataTypes[name] = new Utils.Data(dt, formatDetails);
                }
                #endregion
                #region Matching Definition - key tags, compare tags and show tags
                JObject matchingd = JObject.Parse(File.ReadAllText(matchingDefinitionPath));
                // Key tags are read only from leftKeys; nothing here reads a right-side key list.
                JArray leftKeys = (JArray)matchingd["leftKeys"];
                for (int i = 0; i < leftKeys.Count; i++)
                {
                    // keyTags is a set, so a key listed twice is stored once.
                    this.keyTags.Add((string)leftKeys[i]);
                }

                isCompareAndShowPresent = matchingd["toCompare"] != null && matchingd["toShow"] != null;

                if (isCompareAndShowPresent)
                {
                    JArray toCompare = (JArray)matchingd["toCompare"];
                    for (int i = 0; i < toCompare.Count; i++) {
                        // compareTags and showTags are filled only when both arrays exist, as
                        // tested just above.
                        compareTags.Add((string)toCompare[i]);
                    }

                    JArray toShow = (JArray)matchingd["toShow"];
                    for (int i = 0; i < toShow.Count; i++) {
                        showTags.Add((string)toShow[i]);
                    }
                }

                // Both order maps are created only when both arrays exist; otherwise they stay
                // null.
                if (matchingd["leftElementsOrder"] != null && matchingd["rightElementsOrder"] != null) {
                    this.leftElementsOrder = new Dictionary<string, int>();
                    this.rightElementsOrder = new Dictionary<string, int>();
                    JArray leftElementsOrder = (JArray)matchingd["leftElementsOrder"];
                    for (int i = 0; i < leftElementsOrder.Count; i++)
                    {
                        // Each name maps to its index in the array. For ["a","b","a"], "a" ends at
                        // 2 and "b" at 1.
                        this.leftElementsOrder[(string)leftElementsOrder[i]]= i;
                    }

                    JArray rightElementsOrder = (JArray)matchingd["rightElementsOrder"];
                    for (int i = 0; i < rightElementsOrder.Count; i++)
                    {
                        this.rightElementsOrder[(string)rightElementsOrder[i]]= i;
                    }
                }
                #endregion

                if (matchingd["elementsMapping"] != null)
                {
                    isMappingPresents = true;

                    JArray elementsMapping = (JArray)matchingd["elementsMapping"];
                    for (int i = 0; i < elementsMapping.Count; i++) {
                        // Each entry supplies leftField and rightField; the pair is stored in both
                        // directions, and the right field is also added to rightMappedElements.
                        JObject mapping = (JObject)elementsMapping[i];
                        string leftField = (string)mapping["leftField"];
                        string rightField = (string)mapping["rightField"];
                        leftToRightMappings[leftField] = rightField;
                        rightToLeftMappings[rightField] = leftField;
                        rightMappedElements.Add(rightField);
                    }
                }
            }
        }
    }
}
