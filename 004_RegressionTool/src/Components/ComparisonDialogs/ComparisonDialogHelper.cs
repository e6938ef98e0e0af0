/*
 * Builds the row and cell models behind a delimited-file comparison grid, generates that grid's
 * columns, and writes the reviewer's results back into a mismatches profile. Each row is a
 * ListItem; AddItem creates one DelimitedItem per header and works out its mismatch state, colours
 * and diff text. applyMismatchesProfile then fills the row's key values and restores the stored
 * exception status, approval and comments. GetColumnsAsView creates columns that reach each cell
 * through string-indexer binding paths, and onApply turns the current grid state into profile
 * entries. Every row and cell shares one record list, and key-value matching over it spreads
 * comment, status and approval changes to records with the same keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using static RegressionTool.Utils;
using System.Windows.Documents;
using static RegressionTool.Components.DelimitedComparisonMultiRowDialog;
using System.Globalization;
using Microsoft.Win32;
using SolmeNex.Core;
using Ionic.Zip;
using RegressionTool.Components.Converters;
using RegressionTool.Components.Helpers;
using TaskDialogInterop;
using TaskDialog = TaskDialogInterop.TaskDialog;

namespace RegressionTool.Components.ComparisonDialogs
{
    /// <summary>
    /// Holds the nested row, cell and converter types used by the comparison grid, plus the static
    /// column-building and apply helpers. The class itself keeps no state.
    /// </summary>
    public class ComparisonDialogHelper
    {
        #region Columns
        #region Converters
        /// <summary>
        /// Builds the tooltip text for a Comment cell from the three comment values bound in
        /// GetColumnsAsView.
        /// </summary>
        public class CommentsToToolTipConverter : IMultiValueConverter
        {
            #region Converters
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                // A binding that supplies fewer than three values gets no tooltip at all.
                if (values.Length < 3)
                {
                    return null;
                }

                // Values are read by position, and any value that is not a non-empty string
                // becomes empty. An unset comment therefore shows as a blank after its label, not
                // as the word null.
                string priofComment = string.IsNullOrEmpty(values[0] as string) ? string.Empty : values[0] as string;
                string displayComment = string.IsNullOrEmpty(values[1] as string) ? string.Empty : values[1] as string;
                string currentComment = string.IsNullOrEmpty(values[2] as string) ? string.Empty : values[2] as string;

                StringBuilder sb = new StringBuilder();
                // The result has two lines: the third value follows "Current comment:" and the
                // first follows "Prior comment:".
                sb.AppendLine("Current comment: " + currentComment);
                sb.Append("Prior comment: " + priofComment);
                return sb.ToString();
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                // The tooltip binding is one-way, so converting back is never supported.
                throw new NotSupportedException();
            }
            #endregion Converters
        }
        #endregion Converters

        /// <summary>
        /// One cell of a compared row: the left and right values for a single header, the diff text
        /// worked out from them, and the display, current and prior comments. It keeps its owning
        /// row and the full record list so that a comment edit can reach sibling cells and records
        /// with the same keys.
        /// </summary>
        public class DelimitedItem : NotifyPropertyChangedHelper, IFilterable
        {
            #region Properties
            private Visibility visibility;
            private string displayComment;
            private string priorComment;
            private string currentComment;
            private SolidColorBrush originalContentColor;
            private SolidColorBrush reportingContentColor;
            private PartSpecialState specialState;
            #endregion Properties

            #region Methods
            /// <summary>
            /// Maps a fixed set of filter column names to this cell's text. Any other column name
            /// gives an empty string, so a filter on an unknown column never matches on null.
            /// </summary>
            public string GetFilteredValue(string columnName, HeaderItem headerItem = null)
            {
                string valueFromColumn = string.Empty;
                if (columnName.Equals("Left value") || columnName.Equals("Right value"))
                {
                    if (columnName.Equals("Left value"))
                    {
                        valueFromColumn = OriginalValue;
                    }
                    else if (columnName.Equals("Right value"))
                    {
                        valueFromColumn = ReportingValue;
                    }
                }
                else if (columnName.Equals("Left Header"))
                {
                    valueFromColumn = Header.LeftHeader;
                }
                else if (columnName.Equals("Right Header"))
                {
                    valueFromColumn = Header.RightHeader;
                }
                else if (columnName.Equals("Diff"))
                {
                    valueFromColumn = DiffMessage;
                }
                else if (columnName.Equals("Comment"))
                {
                    // A null display comment is filtered as an empty string.
                    valueFromColumn = !string.IsNullOrEmpty(DisplayComment) ? DisplayComment : string.Empty;
                }

                return valueFromColumn;
            }
            #endregion Methods
            #region Properties
            /// <summary>
            /// Set only by the constructor. It decides the diff message, whether comments can be
            /// edited, and which cells receive a propagated comment.
            /// </summary>
            public PartState State
            {
                get;
                private set;
            }
            /// <summary>
            /// The setter is private, so the special state is fixed at construction. It still
            /// raises a change notification for bindings.
            /// </summary>
            public PartSpecialState SpecialState
            {
                get => specialState;
                private set
                {
                    specialState = value;
                    NotifyPropertyChanged("SpecialState");
                }
            }
            public HeaderItem Header
            {
                get;
                set;
            }
            public string OriginalValue
            {
                get;
                set;
            }
            public string ReportingValue
            {
                get;
                set;
            }
            public SolidColorBrush OriginalContentColor
            { 
                get => originalContentColor;
                set
                {
                    originalContentColor = value;
                    NotifyPropertyChanged("OriginalContentColor");
                }
            }
            public SolidColorBrush ReportingContentColor
            { 
                get => reportingContentColor;
                set
                {
                    reportingContentColor = value;
                    NotifyPropertyChanged("ReportingContentColor");
                }
            }

            /// <summary>
            /// Every record in the comparison. setComment scans it to copy a comment to records
            /// whose key values match this cell's row.
            /// </summary>
            private IEnumerable<ListItem> list = null;
            private Visibility _recordVisibility = Visibility.Visible;
            public Visibility RecordVisibility
            {
                get 
                {
                    return _recordVisibility;
                }
                set 
                {
                    _recordVisibility = value;
                    NotifyPropertyChanged("RecordVisibility");
                }
            }

            private bool inSelect = false;
            public bool InSelect
            {
                get
                {
                    return inSelect;
                }
                set
                {
                    inSelect = value;
                    NotifyPropertyChanged("InSelect");
                }
            }

            /// <summary>
            /// A notification is raised only when the value really changes, so assigning the same
            /// value does not refresh bindings.
            /// </summary>
            public Visibility Visibility
            {
                get => visibility;
                set
                {
                    if (visibility != value)
                    {
                        visibility = value;
                        NotifyPropertyChanged("Visibility");
                    }
                }
            }
            
            /// <summary>
            /// Every assignment runs setComment with row propagation, propagation to other records
            /// and approval reset all on. Because the grid's Comment column binds two-way with a
            /// PropertyChanged trigger, each keystroke goes through this full path.
            /// </summary>
            public string DisplayComment
            {
                get => displayComment;
                set => setComment(value, null, null, true, true, true);
            }
            /// <summary>
            /// This setter and CurrentComment's notify only on a real change and do not propagate.
            /// onApply uses them to shift comments without the side effects of setComment.
            /// </summary>
            public string PriorComment
            {
                get => priorComment;
                set
                {
                    if (priorComment != value)
                    {
                        priorComment = value;
                        NotifyPropertyChanged("PriorComment");
                    }
                } 
            }
            public string CurrentComment
            {
                get => currentComment;
                set
                {
                    if (currentComment != value)
                    {
                        currentComment = value;
                        NotifyPropertyChanged("CurrentComment");
                    }
                }
            }

            public bool IsKeyTag
            {
                get;
                set;
            }
            public bool IsToCompare
            {
                get;
                set;
            }
            public bool IsToShow
            {
                get;
                set;
            }

            public string DiffMessage
            {
                get;
                set;
            }
            /// <summary>
            /// The row that owns this cell. It is used to reset approval and to reach the sibling
            /// cells.
            /// </summary>
            public ListItem RecordItem
            {
                get;
                private set;
            }
            #endregion Properties

            #region CostructorAndHelpers
            /// <summary>
            /// Stores the cell data, then picks the diff message from the part state. A key
            /// column's missing value is filled from the other side, so both left and right show
            /// the key.
            /// </summary>
            public DelimitedItem(ListItem recordItem, IEnumerable<ListItem> list, PartState state, PartSpecialState specialState, Visibility visibility, HeaderItem header, string originalValue, string reportingValue, bool isMatchedWithinTolerance, Color textColor, bool isKeyTag, bool isToCompare, bool isToShow, Dictionary<string, Data> leftDataTypes, Dictionary<string, Data> rightDataTypes)
            {
                this.RecordItem = recordItem;
                this.list = list;
                this.State = state;
                this.SpecialState = specialState;
                this.Visibility = visibility;
                this.Header = header;
                this.OriginalValue = originalValue;
                this.ReportingValue = reportingValue;
                // Two separate brushes are created, so the left and right colours can be replaced
                // one at a time through their setters.
                this.OriginalContentColor = new SolidColorBrush(textColor);
                this.ReportingContentColor = new SolidColorBrush(textColor);
                this.IsKeyTag = isKeyTag;
                this.IsToCompare = isToCompare;
                this.IsToShow = isToShow;
                switch (this.State)
                {
                    case PartState.DIFFERENCE:
                        // A DIFFERENCE cell gets a type-aware diff: a numeric or date difference
                        // when both values parse, otherwise "mismatch".
                        DiffMessage = GetDiffStringForElement(Header.LeftHeaderForDataset, Header.RightHeaderForDataset, ref originalValue, ref reportingValue, "mismatch", false, leftDataTypes, rightDataTypes);
                        break;
                    case PartState.EXTRA:
                        // One-sided, duplicate and non-unique-join cells get a fixed label instead
                        // of a computed difference.
                        DiffMessage = "right only";
                        GetDiffStringForElement(Header.LeftHeaderForDataset, Header.RightHeaderForDataset, ref originalValue, ref reportingValue, "mismatch", false, leftDataTypes, rightDataTypes);
                        break;
                    case PartState.MISSING:
                        DiffMessage = "left only";
                        GetDiffStringForElement(Header.LeftHeaderForDataset, Header.RightHeaderForDataset, ref originalValue, ref reportingValue, "mismatch", false, leftDataTypes, rightDataTypes);
                        break;
                    case PartState.DUPLICATE:
                        DiffMessage = "duplicate";
                        GetDiffStringForElement(Header.LeftHeaderForDataset, Header.RightHeaderForDataset, ref originalValue, ref reportingValue, "mismatch", false, leftDataTypes, rightDataTypes);
                        break;
                    case PartState.NON_UNIQUE_JOIN:
                        DiffMessage = "non-unique join";
                        GetDiffStringForElement(Header.LeftHeaderForDataset, Header.RightHeaderForDataset, ref originalValue, ref reportingValue, "mismatch", false, leftDataTypes, rightDataTypes);
                        break;
                    default:
                        // Matched cells get "match" or "match within tolerance". For numbers, a
                        // "(precision diff)" suffix is added when the two texts differ in length.
                        DiffMessage = GetDiffStringForElement(Header.LeftHeaderForDataset, Header.RightHeaderForDataset, ref originalValue, ref reportingValue, isMatchedWithinTolerance ? "match within tolerance" : "match", isMatchedWithinTolerance, leftDataTypes, rightDataTypes);
                        break;
                }

                // A column that is shown but not compared gets "Primary Key" if it is a key and an
                // empty diff otherwise. Example: IsToShow true, IsToCompare false, IsKeyTag false
                // gives an empty DiffMessage whatever the state produced.
                DiffMessage = IsToShow && !IsToCompare ? IsKeyTag ? "Primary Key" : string.Empty : DiffMessage;
                // Only key columns are mirrored. Example: a key cell with originalValue "" and
                // reportingValue "K7" ends with both values "K7". A non-key cell keeps its empty
                // side.
                OriginalValue = IsKeyTag && string.IsNullOrEmpty(originalValue) ? reportingValue : originalValue;
                ReportingValue = IsKeyTag && string.IsNullOrEmpty(reportingValue) ? originalValue : reportingValue;
            }

            /// <summary>
            /// Works out the diff text for one cell from the column data type, then parses both
            /// values as that type. Any parse or lookup failure falls back to defaultMessage.
            /// </summary>
            public static string GetDiffStringForElement(string leftHeader, string rightHeader, ref string leftValue, ref string rightValue, string defaultMessage, bool isMatchedWithinTolerance, Dictionary<string, Data> leftDataTypes, Dictionary<string, Data> rightDataTypes)
            {
                // If only one header exists, that side's type is used, or CHARACTER when it is not
                // in the dictionary. If both exist, the type is used only when both dictionaries
                // contain it and the types agree. Otherwise CHARACTER is used, which returns
                // defaultMessage unchanged.
                Utils.DataType dataType = leftHeader == null ? (rightDataTypes.ContainsKey(rightHeader) ? rightDataTypes[rightHeader].dataType : Utils.DataType.CHARACTER) : rightHeader == null ? (leftDataTypes.ContainsKey(leftHeader) ? leftDataTypes[leftHeader].dataType : Utils.DataType.CHARACTER) : ((leftDataTypes.ContainsKey(leftHeader) && rightDataTypes.ContainsKey(rightHeader) && leftDataTypes[leftHeader].dataType == rightDataTypes[rightHeader].dataType) ? leftDataTypes[leftHeader].dataType : Utils.DataType.CHARACTER);
                switch (dataType)
                {
                    case Utils.DataType.CHARACTER:
                        return defaultMessage;
                    case Utils.DataType.NUMERIC:
                        try
                        {
                            // Parsing uses the invariant culture, so "1.50" parses but "1,50"
                            // throws and the catch returns defaultMessage.
                            decimal leftValueNumeric = decimal.Parse(leftValue, CultureInfo.InvariantCulture);
                            decimal rightValueNumeric = decimal.Parse(rightValue, CultureInfo.InvariantCulture);
                            decimal diff = rightValueNumeric - leftValueNumeric;
                            // The message is right minus left. Example: left "10", right "12.5"
                            // gives "2.5". Left "1.5", right "1.50" gives a difference of 0 and so
                            // "match (precision diff)". When isMatchedWithinTolerance is true, the
                            // default message is used even if the difference is not zero.
                            return (diff == 0 | isMatchedWithinTolerance) ? defaultMessage + (leftValue.Length == rightValue.Length ? string.Empty : " (precision diff)") : diff.ToString(CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            return defaultMessage;
                        }
                    default:
                        try
                        {
                            // Date-like types are parsed with each side's exact format string. The
                            // difference in days is cast to int, which truncates, so a gap under
                            // one day counts as 0 and gives defaultMessage. A missing header or
                            // type entry throws and is caught.
                            int diff = (int)(DateTime.ParseExact(rightValue, rightDataTypes[rightHeader].formatDetails, CultureInfo.InvariantCulture) - DateTime.ParseExact(leftValue, leftDataTypes[leftHeader].formatDetails, CultureInfo.InvariantCulture)).TotalDays;
                            return (diff == 0 | isMatchedWithinTolerance) ? defaultMessage : diff.ToString();
                        }
                        catch
                        {
                            return defaultMessage;
                        }
                }
            }

            /// <summary>
            /// Returns only the message part of a comment string, as split by
            /// Utils.splitCommentMessage. setComment compares this part to tell real text changes
            /// from changes to the user or the impacted items.
            /// </summary>
            public string GetTrimText(string textToEdit)
            {
                Utils.splitCommentMessage(textToEdit, out string user, out string comment, out string impactedItems);
                return comment;
            }

            /// <summary>
            /// Comments can be edited only on compared cells that are not in the REGULAR state.
            /// Show-only columns and matching cells are read-only.
            /// </summary>
            public bool CanEditComment()
            {
                if (IsToShow && !IsToCompare || State == PartState.REGULAR) return false;
                else return true;
            }
            #endregion CostructorAndHelpers

            /// <summary>
            /// Sets the display, current and prior comments, resets the row's approval when the
            /// comment text really changed, and can copy the comment to sibling cells and to
            /// records with the same key values. Recursive calls pass false for both propagation
            /// flags, so the spreading goes only one level deep.
            /// </summary>
            public void setComment(string newDisplayComment, string newCurrentComment, string newPriorComment, bool affectsCurrentRecord, bool affectOthers, bool affectApprovalStatus)
            {
                // Do nothing if this item cannot be commented.
                if (!IsToCompare || newDisplayComment == null)
                {
                    return;
                }

                var oldDisplayComment = this.displayComment;
                // Only the message parts are compared. Example: two strings that differ only in
                // the user part give true here, so the approval is not reset even though the
                // display comment is replaced.
                var isCommentUnchanged = GetTrimText(newDisplayComment) == GetTrimText(displayComment);
                // Change display comment first.
                if (newDisplayComment != this.displayComment)
                {
                    this.displayComment = newDisplayComment;
                    NotifyPropertyChanged("DisplayComment");

                    if (!isCommentUnchanged && affectApprovalStatus)
                    {
                        // Un-approving goes through the row's SetApprovalStatus with affectOthers
                        // true, so records with the same keys are also un-approved.
                        RecordItem.SetApprovalStatus(false, true);
                    }
                }

                // Update the current comment.
                if (newCurrentComment != null && newCurrentComment != currentComment)
                {
                    currentComment = newCurrentComment;
                    NotifyPropertyChanged("CurrentComment");
                }

                // Update the prior comment.
                if (newPriorComment != null && newPriorComment != this.priorComment)
                {
                    priorComment = newPriorComment;
                    NotifyPropertyChanged("PriorComment");
                }
                // Comment unchanged.
                if (oldDisplayComment == displayComment)
                {
                    // We do not need to continue anymore.
                    return;
                }

                // Do we need to propagate this change to comment to
                // other mismatch items in the same record?
                if (affectsCurrentRecord)
                {

                    // Yes, propagate the this comment to other items with the same State, header and values.
                    foreach (var item in RecordItem.Items.Values)
                    {
                        // In a row present in both files, and neither duplicate nor non-unique
                        // join, only cells with the same state, header and both values receive the
                        // comment. In one-sided, duplicate or non-unique-join rows every cell
                        // receives it.
                        if (RecordItem.PresentsInLeftFile && RecordItem.PresentsInRightFile && !RecordItem.IsDuplicate && !RecordItem.IsNonUniqueJoin && (item.State != State || item.Header != Header || item.OriginalValue != OriginalValue || item.ReportingValue != ReportingValue)) // unmatched
                        {
                            continue;
                        }
                        // This cell is also visited, but its display comment already equals the
                        // new one, so the recursive call returns after the comparison.
                        item.setComment(newDisplayComment, newCurrentComment, newPriorComment, false, false, affectApprovalStatus);
                    }
                }

                // Do we need to propagate this change to comment to
                // mismatch different items in other records?
                if (!affectOthers)
                {
                    return;
                }

                // Yes, go though all the available records...
                foreach (var other in list)
                {
                    // The own row was handled by the block above and is skipped here.
                    if (other == RecordItem)
                    {
                        continue;
                    }

                    // Determine if the keys between the two records are the same?
                    HashSet<string> keys = new HashSet<string>();
                    foreach (var key in RecordItem.keyValues.Keys)
                    {
                        keys.Add(key);
                    }
                    foreach (var key in other.keyValues.Keys)
                    {
                        keys.Add(key);
                    }
                    bool matched = true;
                    foreach (var key in keys)
                    {
                        // Records match only when every merged key exists in both and the values
                        // are equal. Two records that both have no key values count as matching,
                        // because the merged set is empty.
                        if (!(RecordItem.keyValues.ContainsKey(key) && other.keyValues.ContainsKey(key)) || RecordItem.keyValues[key] != other.keyValues[key])
                        {
                            matched = false;
                            break;
                        }
                    }

                    // Keys of the record are not the same, do nothing...
                    if (!matched)
                    {
                        continue;
                    }

                    // Propagate this change to comment to other items with
                    // the same State, header and values.
                    foreach (var item in other.Items.Values)
                    {
                        // The same cell-selection rule as in the own row applies to each matching
                        // record.
                        if (other.PresentsInLeftFile && other.PresentsInRightFile && !other.IsDuplicate && !other.IsNonUniqueJoin && (item.State != State || item.Header != Header || item.OriginalValue != OriginalValue || item.ReportingValue != ReportingValue)) // unmatched
                        {
                            continue;
                        }
                        item.setComment(newDisplayComment, newCurrentComment, newPriorComment, false, false, affectApprovalStatus);
                    }
                }
            }
        }

        /// <summary>
        /// One row of the comparison grid. It holds the per-header cells, the row's key values,
        /// presence flags, exception status, approval, checkout and lock state, and the
        /// consolidated comment links. Status and approval changes spread to rows whose key values
        /// match.
        /// </summary>
        public class ListItem : NotifyPropertyChangedHelper, IFilterable
        {
            /// <summary>
            /// Stores the reviewer's exception status: 0 resolved, 1 ignore, 2 known issue, 3
            /// triage, 4 not reviewed. Matched rows override it when read through EntryTypeIndex.
            /// </summary>
            private int entryTypeIndex;
            /// <summary>
            /// The shared record list. It is scanned when a status or approval change spreads to
            /// rows with the same keys.
            /// </summary>
            private IEnumerable<ListItem> list;
            private string approver;
            private DateTime? approvalDateTime;
            private bool isApproved;
            private int displayIndex;
            private IndexedItemProperty indexedItem;
            private IndexedLeftOnlyItemProperty indexedLeftOnlyItem;
            private IndexedRightOnlyItemProperty indexedRightOnlyItem;

            #region Methods
            /// <summary>
            /// Gives the text used to filter a column. Fixed columns are matched by exact name, and
            /// cell columns by name prefix through the header's cell in Items.
            /// </summary>
            public string GetFilteredValue(string columnName, HeaderItem headerItem)
            {
                string valueFromColumn = null;

                if (columnName == "Status")
                {
                    valueFromColumn = this.SortParam;
                }
                else if (columnName == "Checked-Out by")
                {
                    valueFromColumn = UserCheckedOutTheRecord;
                }
                else if (columnName == "L Row#")
                {
                    valueFromColumn = this.LeftRecordNumber.ToString();
                }
                else if (columnName == "R Row#")
                {
                    valueFromColumn = this.RightRecordNumber.ToString();
                }
                else if (columnName == "Exception Status")
                {
                    var entryType = DisplayEntryType;
                    // Matched rows are reported as MATCHED or MATCHED_WITHIN_TOLERANCE. Other rows
                    // report the EntryType name derived from EntryTypeIndex.
                    valueFromColumn = SortParam == "Matched" ? "MATCHED" : SortParam == "Matched within tolerance" ? "MATCHED_WITHIN_TOLERANCE" : entryType.ToString();
                }
                else if(columnName == "Consolidated Comments")
                {
                    StringBuilder strBuilder = new StringBuilder();
                    foreach (var kvp in LinksToComment)
                    {                        
                        // Each comment group becomes one line. Example: comment "late fee" linked
                        // to Amt and Rate gives "late fee : Fields Impact : Amt,Rate;".
                        strBuilder.AppendLine(kvp.Key.ToString() + " : Fields Impact : " + string.Join(",", kvp.Value.Select(link => link.DisplayText)) + ";");
                    }
                    valueFromColumn = strBuilder.ToString();
                }                
                else if (columnName == "Approval Status")
                {
                    valueFromColumn = this.IsApproved ? "Y" : "N";
                }
                else
                {
                    DelimitedItem delimitedItem;
                    // Cell columns need the header item. The prefix decides the field, and the
                    // DISPLAY_ prefixes map to the same values as LEFT and RIGHT.
                    if (Items.TryGetValue(headerItem, out delimitedItem))
                    {
                        if (columnName.StartsWith("LEFT") || columnName.StartsWith("DISPLAY_LEFT"))
                        {
                            valueFromColumn = delimitedItem.OriginalValue;
                        }
                        else if (columnName.StartsWith("RIGHT") || columnName.StartsWith("DISPLAY_RIGHT"))
                        {
                            valueFromColumn = delimitedItem.ReportingValue;
                        }
                        else if (columnName.StartsWith("DIFF"))
                        {
                            valueFromColumn = delimitedItem.DiffMessage;
                        }
                        else if (columnName.StartsWith("Comment"))
                        {
                            valueFromColumn = delimitedItem.DisplayComment != null ? delimitedItem.DisplayComment : string.Empty;
                        }
                        else if (columnName.StartsWith("PK"))
                        {
                            // A PK column shows the left value, or the right value when the left
                            // is empty.
                            valueFromColumn = string.IsNullOrEmpty(delimitedItem.OriginalValue) ? delimitedItem.ReportingValue : delimitedItem.OriginalValue;
                        }
                    }
                    else
                    {
                        // A header with no cell in this row counts as a match for DIFF filtering
                        // and as empty for every other column.
                        valueFromColumn = columnName.StartsWith("DIFF") ? "match" : string.Empty;
                    }
                }
                return valueFromColumn;
            }


            #endregion Methods

            #region Properties
            /// <summary>
            /// Cells keyed by header. Replacing the dictionary raises a notification, but the three
            /// indexers keep the dictionary they were constructed with.
            /// </summary>
            private Dictionary<HeaderItem, DelimitedItem> items = new Dictionary<HeaderItem, DelimitedItem>();
            public Dictionary<HeaderItem, DelimitedItem> Items { 
                get =>  items;
                set { 
                    items = value; 
                    NotifyPropertyChanged("Items");
                } 
            }
            /// <summary>
            /// Maps a stored comment's ObjectReferenceID to the header of the cell that received
            /// it. It is rebuilt on every applyMismatchesProfile call.
            /// </summary>
            private Dictionary<long, HeaderItem> commentsMapping = new Dictionary<long, HeaderItem>();
            public Dictionary<long, HeaderItem> CommentsMapping
            {
                get
                {
                    return commentsMapping;
                }
                private set
                {

                }
            }

            /// <summary>
            /// These three indexers exist so that XAML binding paths such as IndexedItem[A, B] can
            /// reach a cell by header names.
            /// </summary>
            public ListItem.IndexedItemProperty IndexedItem
            {
                get => indexedItem;
                set
                {
                    indexedItem = value;
                    NotifyPropertyChanged("IndexedItem");
                }
            }
            public ListItem.IndexedLeftOnlyItemProperty IndexedLeftOnlyItem
            {
                get => indexedLeftOnlyItem;
                set
                {
                    indexedLeftOnlyItem = value;
                    NotifyPropertyChanged("IndexedLeftOnlyItem");
                }
            }
            public ListItem.IndexedRightOnlyItemProperty IndexedRightOnlyItem
            {
                get => indexedRightOnlyItem;
                set
                {
                    indexedRightOnlyItem = value;
                    NotifyPropertyChanged("IndexedRightOnlyItem");
                }
            }

            public bool PresentsInLeftFile
            {
                get;
                set;
            }
            public bool PresentsInRightFile
            {
                get;
                set;
            }
            public bool IsDuplicate
            {
                get;
                set;
            }
            public bool IsNonUniqueJoin 
            { 
                get;
                set; 
            }
            public int LeftRecordNumber
            {
                get;
                set;
            } = 0;
            public int RightRecordNumber
            {
                get;
                set;
            } = 0;
            public bool ContainsMismatch
            {
                get;
                set;
            } = false;
            public bool ContainsTolerance
            {
                get;
                set;
            } = false;
            /// <summary>
            /// Key-column values keyed by left dataset header. applyMismatchesProfile fills them
            /// from key cells, and they are the sole criterion for finding related rows and for the
            /// profile entry key.
            /// </summary>
            public SortedDictionary<string, string> keyValues
            {
                get;
            } = new SortedDictionary<string, string>();
            public int EntryTypeIndex
            {
                get
                {
                    // A matched row always reads as 5, or 6 when it has tolerance matches,
                    // whatever was stored. Both values map to NOT_REVIEWED in DisplayEntryType.
                    return IsMatchedRecord ? (ContainsTolerance ? 6 : 5) : entryTypeIndex;
                }
                set
                {
                    // Assigning from the grid un-approves the row and spreads the new status to
                    // rows with the same keys.
                    setEntryTypeIndex(value, true, true);
                }
            }

            public MismatchesProfileParser.EntryType DisplayEntryType
            {
                get
                {
                    // Only 0 to 3 have their own types. Every other index, including 4, 5 and 6,
                    // maps to NOT_REVIEWED.
                    return EntryTypeIndex == 0 ? MismatchesProfileParser.EntryType.RESOLVED : EntryTypeIndex == 1 ? MismatchesProfileParser.EntryType.IGNORE : EntryTypeIndex == 2 ? MismatchesProfileParser.EntryType.KNOWN_ISSUE : EntryTypeIndex == 3 ? MismatchesProfileParser.EntryType.TRIAGE : MismatchesProfileParser.EntryType.NOT_REVIEWED;
                }
            }

            public int DisplayIndex
            {
                get => displayIndex;
                set { 
                    displayIndex = value; 
                    NotifyPropertyChanged("DisplayIndex");
                }
            }

            public bool IsApproved
            {
                get
                {

                    // Matched rows always read as approved, whatever isApproved holds.
                    return IsMatchedRecord || isApproved;
                }
            }

            public string Approver
            {
                get
                {
                    return approver;
                }
            }

            public DateTime? ApprovalDateTime
            {
                get
                {
                    return approvalDateTime;
                }
            }

            private Dictionary<string, List<Link>> linksToComment = new Dictionary<string, List<Link>>();
            public Dictionary<string, List<Link>> LinksToComment
            {
                get => linksToComment;
                set
                {
                    linksToComment = value;
                    NotifyPropertyChanged("LinksToComment");
                }
            }

            /// <summary>
            /// Computed once on first read and then cached. Later changes to the presence,
            /// duplicate or mismatch flags do not change the status text.
            /// </summary>
            private string sortParam = null;
            public string SortParam
            {
                get
                {
                    if (sortParam == null)
                    {
                        // The checks run in priority order. Example: a row that is both a
                        // duplicate and left-only reads "Duplicate".
                        if (IsDuplicate)
                        {
                            sortParam = "Duplicate";
                        }
                        else if (IsNonUniqueJoin)
                        {
                            sortParam = "Non-unique join";
                        }
                        else if (PresentsInLeftFile && !PresentsInRightFile)
                        {
                            sortParam = "Left only";
                        }
                        else if (!PresentsInLeftFile && PresentsInRightFile)
                        {
                            sortParam = "Right only";
                        }
                        else if (ContainsMismatch)
                        {
                            sortParam = "Unmatched";
                        }
                        else if (ContainsTolerance)
                        {
                            sortParam = "Matched within tolerance";
                        }
                        else
                        {
                            sortParam = "Matched";
                        }
                    }
                    return sortParam;
                }
            }

            public enum RowTypeEnum
            {
                SINGLE_COMMENTED,
                MULTI_COMMENTED
            }

            /// <summary>
            /// One-sided, duplicate and non-unique-join rows carry one comment for the whole row.
            /// Paired rows can carry one comment per field, which onApply uses to build the
            /// consolidated comment links.
            /// </summary>
            public RowTypeEnum RowType 
            {
                get
                {
                    if (this.IsDuplicate || this.IsNonUniqueJoin ||
                        this.PresentsInLeftFile && ! this.PresentsInRightFile ||
                        !this.PresentsInLeftFile && this.PresentsInRightFile)
                    {
                        return RowTypeEnum.SINGLE_COMMENTED;
                    }
                    return RowTypeEnum.MULTI_COMMENTED;
                }
            }

            private bool inSelect = false;
            public bool InSelect
            {
                get
                {
                    return inSelect;
                }
                set
                {
                    inSelect = value;
                    NotifyPropertyChanged("InSelect");
                }
            }

            private Visibility _recordVisibility = Visibility.Visible;
            public Visibility RecordVisibility
            {
                get
                {
                    return _recordVisibility;
                }
                set
                {
                    _recordVisibility = value;
                    NotifyPropertyChanged("RecordVisibility");
                }
            }

            private bool isCheckedOutRecordByAnotherUser = false;
            public bool IsCheckedOutRecordByAnotherUser
            {
                get { return isCheckedOutRecordByAnotherUser;}
                private set
                {
                    isCheckedOutRecordByAnotherUser = value;
                    NotifyPropertyChanged("IsCheckedOutRecordByAnotherUser");
                }
            }

            /// <summary>
            /// The fields are written directly and both notifications are raised together, so the
            /// flag and the user name refresh in one step.
            /// </summary>
            public void setCheckedOutRecordByAnotherUser(bool isCheckedOut, string user = "")
            {
                this.isCheckedOutRecordByAnotherUser = isCheckedOut;
                this.userCheckedOutTheRecord = user;
                NotifyPropertyChanged("IsCheckedOutRecordByAnotherUser");
                NotifyPropertyChanged("UserCheckedOutTheRecord");
            }


            private string userCheckedOutTheRecord = string.Empty;
            public string UserCheckedOutTheRecord
            {
                get { return userCheckedOutTheRecord; }
                private set
                {
                    userCheckedOutTheRecord = value;
                    NotifyPropertyChanged("UserCheckedOutTheRecord");
                }
            }

            private bool islockRecordForEditing = false;
            public bool IsLockRecordForEditing
            {
                get { return islockRecordForEditing; }
                private set
                {
                    islockRecordForEditing = value;
                    NotifyPropertyChanged("IsLockRecordForEditing");
                }
            }

            public void setLockRecordForEditing(bool isCheckedOut, string user = "")
            {
                // Matched rows cannot be locked, and a call on one changes nothing.
                if (!IsMatchedRecord)
                {
                    this.islockRecordForEditing = isCheckedOut;
                    this.userCheckedOutTheRecord = user;
                    NotifyPropertyChanged("IsLockRecordForEditing");
                    NotifyPropertyChanged("UserCheckedOutTheRecord");
                }
            }

            public bool IsMatchedRecord
            {
                get
                {
                    // A matched row is present in both files, not a duplicate or non-unique join,
                    // and has no mismatch. Tolerance matches still count as matched.
                    return !IsDuplicate && !IsNonUniqueJoin && !ContainsMismatch && PresentsInLeftFile && PresentsInRightFile;
                }
            }
            #endregion Properties

            #region CostructorAndHelpers
            /// <summary>
            /// Null row numbers leave 0, which the row-number columns render invisibly. isUnmatched
            /// becomes ContainsMismatch, and AddItem can later raise it further.
            /// </summary>
            public ListItem(IEnumerable<ListItem> list, int? leftNumber, int? rightNumber, bool presentsInLeftFile, bool presentsInRightFile, bool isDuplicate, bool isNonUniqueJoin, bool isUnmatched, bool isMatchedWithinTolerance, int displayIndex)
            {
                this.list = list;
                // The indexers wrap the dictionary object assigned at this point.
                this.IndexedItem = new IndexedItemProperty(items);
                this.IndexedLeftOnlyItem = new IndexedLeftOnlyItemProperty(items);
                this.IndexedRightOnlyItem = new IndexedRightOnlyItemProperty(items);
                if (leftNumber.HasValue)
                {
                    this.LeftRecordNumber = (int)leftNumber;
                }
                if (rightNumber.HasValue)
                {
                    this.RightRecordNumber = (int)rightNumber;
                }
                this.DisplayIndex = displayIndex;
                this.PresentsInLeftFile = presentsInLeftFile;
                this.PresentsInRightFile = presentsInRightFile;
                this.IsDuplicate = isDuplicate;
                this.IsNonUniqueJoin = isNonUniqueJoin;
                this.ContainsMismatch = isUnmatched;
                this.ContainsTolerance = isMatchedWithinTolerance;
            }

            /// <summary>
            /// Stores a new exception status index. When the index changes and affectApproval is
            /// set, the row is un-approved. When affectOthers is set, the same index is pushed to
            /// every row with matching key values.
            /// </summary>
            private void setEntryTypeIndex(int newEntryTypeIndex, bool affectOthers, bool affectApproval)
            {
                var oldEntryTypeIndex = entryTypeIndex;
                if (entryTypeIndex != newEntryTypeIndex)
                {
                    entryTypeIndex = newEntryTypeIndex;
                    NotifyPropertyChanged("EntryTypeIndex");
                    if (affectApproval)
                    {
                        SetApprovalStatus(false, true);
                    }
                }

                // Nothing spreads when propagation is off or the index did not change.
                if (!affectOthers || oldEntryTypeIndex == entryTypeIndex)
                {
                    return;
                }

                // Go though all the available records...
                foreach (var other in list)
                {
                    // Determine if the keys between the two record are the same
                    HashSet<string> keys = new HashSet<string>();
                    foreach (var key in keyValues.Keys)
                    {
                        keys.Add(key);
                    }
                    foreach (var key in other.keyValues.Keys)
                    {
                        keys.Add(key);
                    }
                    bool matched = true;
                    foreach (var key in keys)
                    {
                        // Same matching rule as in setComment: every merged key must exist on both
                        // sides with equal values.
                        if (!(keyValues.ContainsKey(key) && other.keyValues.ContainsKey(key)) || keyValues[key] != other.keyValues[key])
                        {
                            matched = false;
                            break;
                        }
                    }
                    if (!matched)
                    {
                        continue;
                    }

                    // This row also passes the match, but its index already equals the new one, so
                    // the nested call only returns.
                    other.setEntryTypeIndex(newEntryTypeIndex, false, affectApproval);
                }
            }
            /// <summary>
            /// Sets approval, approver and time. When the approval really changes and affectOthers
            /// is set, the same values are copied to rows with matching keys.
            /// </summary>
            public void SetApprovalStatus(bool newApprovalStatus, bool affectOthers, string approver = null, DateTime? approvalDateTime = null)
            {
                bool oldApprovalStatus = IsApproved;
                if (IsApproved != newApprovalStatus)
                {
                    isApproved = newApprovalStatus;
                    // Approver and time are kept only while approved and are cleared on
                    // un-approval. A matched row reads as approved regardless, so it can keep them
                    // after a false request.
                    this.approver = IsApproved ? approver : null;
                    this.approvalDateTime = IsApproved ? approvalDateTime : null;

                    NotifyPropertyChanged("IsApproved");
                    NotifyPropertyChanged("Approver");
                    NotifyPropertyChanged("ApprovalDateTime");
                }

                // On a matched row IsApproved cannot change, so this returns and nothing spreads.
                if (!affectOthers || oldApprovalStatus == IsApproved)
                {
                    return;
                }

                // Go though all the available records...
                foreach (var other in list)
                {
                    // Determine if the keys between the two record are the same
                    HashSet<string> keys = new HashSet<string>();
                    foreach (var key in keyValues.Keys)
                    {
                        keys.Add(key);
                    }
                    foreach (var key in other.keyValues.Keys)
                    {
                        keys.Add(key);
                    }
                    bool matched = true;
                    foreach (var key in keys)
                    {
                        if (!(keyValues.ContainsKey(key) && other.keyValues.ContainsKey(key)) || keyValues[key] != other.keyValues[key])
                        {
                            matched = false;
                            break;
                        }
                    }
                    if (!matched)
                    {
                        continue;
                    }

                    // Nested calls pass affectOthers false, so a row is never revisited
                    // recursively.
                    other.SetApprovalStatus(newApprovalStatus, false, approver, approvalDateTime);
                }
            }
            /// <summary>
            /// Restores a row's state from a stored profile. It fills keyValues from the key cells,
            /// finds the profile entry for those keys, then sets the exception status, approval and
            /// per-cell comments without spreading any of them.
            /// </summary>
            public void applyMismatchesProfile(string comparisonID, MismatchesProfileParser.MismatchesProfile currentProfile)
            {
                foreach (var kvp in Items)
                {
                    if (kvp.Value.IsKeyTag)
                    {
                        // The key value is the left value, or the right value when the left is
                        // empty. Example: a left-only key cell with "A1" stores "A1" under its
                        // left dataset header.
                        keyValues[kvp.Key.LeftHeaderForDataset] = string.IsNullOrEmpty(kvp.Value.OriginalValue) ? kvp.Value.ReportingValue : kvp.Value.OriginalValue;
                    }
                }

                // This entry acts only as the lookup key into ProfileEntries. Its entry type and
                // null approval are placeholders for the search.
                var key = new MismatchesProfileParser.ProfileEntry(MismatchesProfileParser.EntryType.NOT_REVIEWED, MismatchesProfileParser.TargetType.ROW, comparisonID, keyValues, null);
                MismatchesProfileParser.ProfileEntry profileEntry = null;
                currentProfile.ProfileEntries.TryGetValue(key, out profileEntry);

                // Example: a stored PREEXISTING_ERROR maps to 2, the same as KNOWN_ISSUE. No
                // stored entry maps to 4, not reviewed.
                var newEntryTypeIndex = profileEntry != null ? (profileEntry.EntryType == MismatchesProfileParser.EntryType.RESOLVED ? 0 : profileEntry.EntryType == MismatchesProfileParser.EntryType.IGNORE ? 1 : (profileEntry.EntryType == MismatchesProfileParser.EntryType.KNOWN_ISSUE || profileEntry.EntryType == MismatchesProfileParser.EntryType.PREEXISTING_ERROR) ? 2 : profileEntry.EntryType == MismatchesProfileParser.EntryType.TRIAGE ? 3 : 4) : 4;
                // Loading must not un-approve or spread to other rows, so both flags are false.
                setEntryTypeIndex(newEntryTypeIndex, false, false);

                var approvalStatus = profileEntry?.ApprovalStatus;
                // With no stored entry the row becomes unapproved with no approver.
                SetApprovalStatus(approvalStatus != null ? approvalStatus.IsApproved : false, false, approvalStatus?.Approver, approvalStatus?.ApprovalDateTime);

                commentsMapping = new Dictionary<long, HeaderItem>();

                foreach (var item in Items.Values)
                {
                    string displayComment = null;
                    string priorComment = null;
                    if (profileEntry != null && item.IsToCompare && item.State != PartState.REGULAR)
                    {
                        // The lookup comment uses the cell's mismatch type, its profile header
                        // name and both values. MISSING cells use the left header name; all other
                        // states use the right name, falling back to the left.
                        var keyComment = new MismatchesProfileParser.Comment(null, null, MismatchesProfileParser.NamePathType.NAME, item.State == PartState.DIFFERENCE ? MismatchesProfileParser.MismatchType.DIFF : item.State == PartState.MISSING ? MismatchesProfileParser.MismatchType.MISSING : item.State == PartState.EXTRA ? MismatchesProfileParser.MismatchType.EXTRA : item.State == PartState.DUPLICATE ? MismatchesProfileParser.MismatchType.DUPLICATE: MismatchesProfileParser.MismatchType.NON_UNIQUE_JOIN, item.State == PartState.MISSING ? item.Header.LeftHeaderForMismatchesProfile : item.Header.RightHeaderForMismatchesProfile ?? item.Header.LeftHeaderForMismatchesProfile, string.Empty, string.Empty, item.OriginalValue, item.ReportingValue);
                        MismatchesProfileParser.Comment value = null;
                        if (profileEntry.Comments.TryGetValue(keyComment, out value))
                        {

                            displayComment = value.CurrentCommentMessage;
                            priorComment = value.PriorCommentMessage;
                            // When two cells match the same stored comment, the first cell's
                            // header is kept.
                            if(!commentsMapping.ContainsKey(value.ObjectReferenceID))
                            {
                                commentsMapping.Add(value.ObjectReferenceID, item.Header);
                            }
                        }
                    }

                    // The stored current message becomes both the display and current comment. Row
                    // propagation is on so that one-sided or duplicate rows show the comment on
                    // every cell. A null displayComment leaves the cell unchanged.
                    item.setComment(displayComment, displayComment, priorComment, true, false, false);
                }
            }

            /// <summary>
            /// Creates the cell for one header, unless the row already has one. It also raises the
            /// row's mismatch and tolerance flags and decides colour, visibility and the key,
            /// compare and show roles.
            /// </summary>
            public void AddItem(PartState state, PartSpecialState specialState, HeaderItem headerItem, string originalValue, string reportingValue, bool isMatchedWithinTolerance, HashSet<string> keyTags, HashSet<string> compareTags, HashSet<string> showTags, bool isCompareAndShowPresent, Dictionary<string, Data> leftDataTypes, Dictionary<string, Data> rightDataTypes, bool addLeftAndRightOnlyMismatchesToShowAndCompare = false)
            {
                // The first cell added for a header wins, and later calls for the same header are
                // ignored.
                if (Items.ContainsKey(headerItem))
                {
                    return;
                }

                bool oldContainsMismatch = ContainsMismatch;
                bool isMismatch;
                switch (state)
                {
                    case PartState.REGULAR:
                    case PartState.DUPLICATE:
                    case PartState.NON_UNIQUE_JOIN:
                        // REGULAR, DUPLICATE and NON_UNIQUE_JOIN cells do not mark the row as
                        // mismatched. Other states do unless their special state is IGNORE.
                        isMismatch = false;
                        break;
                    default:
                        isMismatch = specialState != PartSpecialState.IGNORE;
                        break;
                }
                // Once a row has a mismatch it keeps the flag, because later cells can only add to
                // it.
                ContainsMismatch = oldContainsMismatch | isMismatch;
                // Needs to be handled separately since tolerances are allowed within the context of mismatches, i.e., one cell/delimited item can be a mismatch while another cell/delimited item from the same row might have tolerance for their values.
                if(isMatchedWithinTolerance)
                {
                    // Tolerance is only ever set to true here, never cleared.
                    ContainsTolerance = isMatchedWithinTolerance;
                }

                Color textColor;
                Visibility visibility = Visibility.Visible;
                switch (specialState)
                {
                    case PartSpecialState.IGNORE:
                        textColor = Colors.LightGreen;
                        break;
                    case PartSpecialState.TRIAGE:
                        textColor = Colors.Orange;
                        break;
                    case PartSpecialState.ERROR:
                        textColor = Colors.IndianRed;
                        break;
                    case PartSpecialState.DIFFERENCE:
                        textColor = Colors.Yellow;
                        break;
                    default:
                        // Cells without a listed special state use transparent text when REGULAR
                        // and yellow otherwise, and their visibility is set to Hidden.
                        textColor = state == PartState.REGULAR ? Colors.Transparent : Colors.Yellow;
                        visibility = Visibility.Hidden;
                        break;
                }

                // Key columns are recognised by the left dataset header only, so a right-only
                // header is never a key.
                bool isKeyTag = headerItem.LeftHeaderForDataset != null ? keyTags.Contains(headerItem.LeftHeaderForDataset) : false;
                // Without a compare and show configuration every non-key cell is compared. With
                // one, only headers in compareTags are compared, checked by left header or, if
                // that is null, by right header.
                bool isToCompare = !isKeyTag &&
                                   (!isCompareAndShowPresent ||
                                    compareTags.Contains(headerItem.LeftHeaderForDataset != null ? headerItem.LeftHeaderForDataset : headerItem.RightHeaderForDataset));
                // Keys and compared cells are always shown. Others are shown when there is no
                // configuration or their header is in showTags.
                bool isToShow = isKeyTag || isToCompare ||
                                !isCompareAndShowPresent ||
                                showTags.Contains(headerItem.LeftHeaderForDataset != null ? headerItem.LeftHeaderForDataset : headerItem.RightHeaderForDataset);

                // With the flag set, a one-sided cell in a row that has both row numbers non-zero
                // is forced to be compared and shown.
                if (addLeftAndRightOnlyMismatchesToShowAndCompare
                    && LeftRecordNumber != 0 && RightRecordNumber != 0
                    && (state == PartState.EXTRA || state == PartState.MISSING))
                {
                    isToCompare = true;
                    isToShow = true;
                }
                Items.Add(headerItem, new DelimitedItem(this, list, state, specialState, visibility, headerItem, originalValue, reportingValue, isMatchedWithinTolerance, textColor, isKeyTag, isToCompare, isToShow, leftDataTypes, rightDataTypes));
            }
            /// <summary>
            /// Gives a cell's background colour for LEFT, RIGHT, DIFF and Comment columns from its
            /// reporting brush. Every other column, including DISPLAY_ ones, and headers without a
            /// cell get Transparent.
            /// </summary>
            public Color GetColumnColor(string columnHeaderText, HeaderItem headerItem)
            {
                Color columnColor = Colors.Transparent;

                if ((columnHeaderText.StartsWith("LEFT") || columnHeaderText.StartsWith("RIGHT") || columnHeaderText.StartsWith("DIFF") || columnHeaderText.StartsWith("Comment")) && Items.TryGetValue(headerItem, out DelimitedItem delimitedItem))
                {
                    columnColor = delimitedItem.ReportingContentColor.Color;
                }
                return columnColor;
            }

            /// <summary>
            /// Gives a column's text for export. The consolidated comment text can be left out, and
            /// every other column goes through GetFilteredValue.
            /// </summary>
            public string GetValueFromColumn(string columnHeaderText, HeaderItem headerItem, bool omitConsolidatedCommentColumn)
            {
                string columnValue = null;
                if (columnHeaderText == "Consolidated Comments")
                {
                    if (omitConsolidatedCommentColumn)
                    {
                        columnValue = null;
                    }
                    else
                    {
                        StringBuilder strBuilder = new StringBuilder();
                        foreach (var kvp in LinksToComment)
                        {
                            strBuilder.AppendLine(kvp.Key.ToString() + " : Fields Impact : " + string.Join(",", kvp.Value.Select(link => link.DisplayText)) + ";");
                        }
                        columnValue = strBuilder.ToString();
                    }
                }
                else
                {
                    columnValue = GetFilteredValue(columnHeaderText, headerItem);
                }
                return columnValue;
            }
            #endregion CostructorAndHelpers

            /// <summary>
            /// Lets a binding path such as IndexedItem[Amt, Amount] reach the cell for a left and
            /// right header pair. A null result shows an empty cell.
            /// </summary>
            public class IndexedItemProperty
            {
                private Dictionary<HeaderItem, DelimitedItem> items;
                public IndexedItemProperty(Dictionary<HeaderItem, DelimitedItem> items)
                {
                    this.items = items;
                }
                public DelimitedItem this[string leftHeader, string rightHeader]
                {
                    get
                    {
                        // A new HeaderItem is built from the names and used as the lookup key.
                        // Only a stored header equal to it matches, and otherwise null is
                        // returned.
                        HeaderItem tag = new HeaderItem(leftHeader, rightHeader, null, null);
                        DelimitedItem delimitedItem = null;
                        items.TryGetValue(tag, out delimitedItem);
                        return delimitedItem;
                    }
                }
            }

            public class IndexedLeftOnlyItemProperty
            {
                private Dictionary<HeaderItem, DelimitedItem> items;
                public IndexedLeftOnlyItemProperty(Dictionary<HeaderItem, DelimitedItem> items)
                {
                    this.items = items;
                }
                public DelimitedItem this[string leftHeader]
                {
                    get
                    {
                        // The right header is null, which addresses cells from left-only headers.
                        HeaderItem tag = new HeaderItem(leftHeader, null, null, null);
                        DelimitedItem delimitedItem = null;
                        items.TryGetValue(tag, out delimitedItem);
                        return delimitedItem;
                    }
                }
            }

            public class IndexedRightOnlyItemProperty
            {
                private Dictionary<HeaderItem, DelimitedItem> items;
                public IndexedRightOnlyItemProperty(Dictionary<HeaderItem, DelimitedItem> items)
                {
                    this.items = items;
                }
                public DelimitedItem this[string rightHeader]
                {
                    get
                    {
                        // The left header is null, which addresses cells from right-only headers.
                        HeaderItem tag = new HeaderItem(null, rightHeader, null, null);
                        DelimitedItem delimitedItem = null;
                        items.TryGetValue(tag, out delimitedItem);
                        return delimitedItem;
                    }
                }
            }
        }

        /// <summary>
        /// One entry under a consolidated comment: the label shown for an affected field and the
        /// header it refers to.
        /// </summary>
        public class Link
        {
            public string DisplayText
            {
                get;
                set;
            }
            public HeaderItem Header
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Key values of a record, optionally tagged with a user. Equality and hashing look only at
        /// the key values.
        /// </summary>
        public class DataRecord
        {
            public SortedDictionary<HeaderItem, string> KeyValues
            {
                get;
                private set;
            }
            public string User
            {
                get;
                private set;
            }
            public DataRecord(SortedDictionary<HeaderItem, string> keyValues, string user = null)
            {
                this.KeyValues = keyValues;
                this.User = user;
            }
            public override bool Equals(object obj)
            {
                DataRecord other = obj as DataRecord;
                if (other == null)
                {
                    return false;
                }

                // Different counts mean different records, which skips the pairwise checks.
                bool matched = (this.KeyValues.Count == other.KeyValues.Count);

                if (!matched)
                {
                    return false;
                }

                foreach (var kvp in this.KeyValues)
                {
                    // The pairs are checked in both directions, so every key must exist on both
                    // sides with an equal value.
                    matched &= other.KeyValues.ContainsKey(kvp.Key) && other.KeyValues[kvp.Key] == kvp.Value;
                }
                foreach (var kvp in other.KeyValues)
                {
                    matched &= this.KeyValues.ContainsKey(kvp.Key) && this.KeyValues[kvp.Key] == kvp.Value;
                }

                return matched;
            }
            public override int GetHashCode()
            {
                // Key and value hashes are folded in enumeration order with factor 43. A sorted
                // dictionary enumerates equal contents in the same key order, so equal records
                // hash the same. The User tag is ignored, matching Equals.
                const int step = 43;
                int temp = step;
                foreach (var kvp in this.KeyValues)
                {
                    temp = temp * step + kvp.Key.GetHashCode();
                    temp = temp * step + kvp.Value.GetHashCode();
                }
                return temp;
            }
        }
        #endregion Columns

        #region Methods
        /// <summary>
        /// Builds every grid column in display order: fixed status and row-number columns, then one
        /// column per key header, then LEFT, RIGHT, DIFF and Comment columns for each compared
        /// header, or DISPLAY_LEFT and DISPLAY_RIGHT for show-only headers. It also reports whether
        /// any key column exists.
        /// </summary>
        public static void GetColumnsAsView(ObservableCollection<ListItem> items,  ResourceDictionary resources, Dictionary<string, Data> leftDataTypes, Dictionary<string, Data> rightDataTypes , out bool? IsContainsPKColumns,
                                                                                    out ObservableCollection<DataGridColumn> dataGridColumns, Dictionary<string, int> leftElementsOrder = null, Dictionary<string, int> rightElementsOrder = null)
        {
            IsContainsPKColumns = null;
            dataGridColumns = new ObservableCollection<DataGridColumn>();

            var converter = new RegressionTool.Components.Converters.ItemToConsolidatedCommentsConverter();
            // One converter instance is shared by all generated columns. It gets the column kind
            // and header through ConverterParameter.
            var headerToValueConverter = new DelimitedComparisonMultiRowDialog.HeaderToValueConverter(leftDataTypes, rightDataTypes);

            // Each fixed and key column takes the next OriginalRank. Comparison columns use rank
            // plus the header's first-seen index.
            int rank = 0;
            #region Always available columns
            // Created even when it is not added, so the hiding step at the end always has an
            // object to work on.
            var transactionUserColumn = new DataGridTextColumn();
            if (GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet)
            {
                transactionUserColumn = new DataGridTextColumn
                {
                    Header = "Checked-Out by",
                    CanUserSort = false,
                    SortMemberPath = "UserCheckedOutTheRecord",
                    IsReadOnly = true,
                    Binding = new Binding("UserCheckedOutTheRecord")
                };
                var transactionUserHeader = new HeaderItem("Checked-Out by", rank);
                transactionUserHeader.OriginalRank = rank++;
                transactionUserColumn.SetValue(DataGridHelper.Tag, transactionUserHeader);
                dataGridColumns.Add(transactionUserColumn);
            }

            var statusColumn = new DataGridTextColumn
            {
                Header = "Status",
                CanUserSort = false,
                SortMemberPath = "SortParam",
                IsReadOnly = true,
                Binding = new Binding("SortParam")
            };
            var statusHeader = new HeaderItem("Status", rank);
            statusHeader.OriginalRank = rank++;
            statusColumn.SetValue(DataGridHelper.Tag, statusHeader);
            dataGridColumns.Add(statusColumn);

            var statusToggleColumn = new DataGridTemplateColumn
            {
                Header = "Exception Status",
                CanUserSort = false,
                SortMemberPath = "EntryTypeIndex",
                IsReadOnly = true
            };
            statusToggleColumn.CellTemplate = (DataTemplate)resources["ComboboxColumn"];
            // The template column copies to the clipboard through the consolidated-comments
            // converter with the column name as parameter, since a template has no text binding of
            // its own.
            statusToggleColumn.ClipboardContentBinding = new Binding("DataContext") { RelativeSource = RelativeSource.Self, Converter = converter, ConverterParameter = "Exception Status" };
            var statusToggleHeader = new HeaderItem("Exception Status", rank);
            statusToggleHeader.OriginalRank = rank++;
            statusToggleColumn.SetValue(DataGridHelper.Tag, statusToggleHeader);
            dataGridColumns.Add(statusToggleColumn);

            var approvalToggleColumn = new DataGridTemplateColumn
            {
                Header = "Approval Status",
                CanUserSort = false,
                SortMemberPath = "IsApproved",
                IsReadOnly = true
            };
            approvalToggleColumn.CellTemplate = (DataTemplate)resources["ApproveColumn"];
            approvalToggleColumn.ClipboardContentBinding = new Binding("DataContext") { RelativeSource = RelativeSource.Self, Converter = converter, ConverterParameter = "Approval Status" };
            var approvalToggleHeader = new HeaderItem("Approval Status", rank);
            approvalToggleHeader.OriginalRank = rank++;
            approvalToggleColumn.SetValue(DataGridHelper.Tag, approvalToggleHeader);
            dataGridColumns.Add(approvalToggleColumn);



            var consolidatedCommentsColumn = new DataGridTemplateColumn
            {
                Header = "Consolidated Comments",
                CanUserSort = false,
                SortMemberPath = "ConsolidatedComments",
                Width = 250,
                IsReadOnly = true
            };
            consolidatedCommentsColumn.CellTemplate = (DataTemplate)resources["consolidatedComments"];
            consolidatedCommentsColumn.ClipboardContentBinding = new Binding("DataContext") { RelativeSource = RelativeSource.Self, Converter = converter, ConverterParameter = "Consolidated Comments" };
            var consolidatedCommentsHeader = new HeaderItem("Consolidated Comments", rank);
            consolidatedCommentsHeader.OriginalRank = rank++;
            consolidatedCommentsColumn.SetValue(DataGridHelper.Tag, consolidatedCommentsHeader);
            dataGridColumns.Add(consolidatedCommentsColumn);

            // A row number of 0 means the row has no record on that side. The trigger paints that
            // text transparent, so the cell looks empty.
            var setterTester = new Setter();
            setterTester.Property = TextBlock.ForegroundProperty;
            setterTester.Value = new SolidColorBrush(Colors.Transparent);
            var trigger = new Trigger();
            trigger.Property = TextBlock.TextProperty;
            trigger.Value = "0";
            trigger.Setters.Add(setterTester);
            var recordNumberStyle = new Style();
            recordNumberStyle.Triggers.Add(trigger);
            var leftRecordNumberColumn = new DataGridTextColumn
            {
                Header = "L Row#",
                CanUserSort = false,
                ElementStyle = recordNumberStyle,
                IsReadOnly = true
            };
            leftRecordNumberColumn.Binding = new Binding("LeftRecordNumber");
            var leftRecordNumberHeader = new HeaderItem("L Row#", rank);
            leftRecordNumberHeader.OriginalRank = rank++;
            leftRecordNumberColumn.SetValue(DataGridHelper.Tag, leftRecordNumberHeader);
            dataGridColumns.Add(leftRecordNumberColumn);
            var rightRecordNumberColumn = new DataGridTextColumn
            {
                Header = "R Row#",
                CanUserSort = false,
                ElementStyle = recordNumberStyle,
                IsReadOnly = true
            };
            rightRecordNumberColumn.Binding = new Binding("RightRecordNumber");
            var rightRecordNumberHeader = new HeaderItem("R Row#", rank);
            rightRecordNumberHeader.OriginalRank = rank++;
            rightRecordNumberColumn.SetValue(DataGridHelper.Tag, rightRecordNumberHeader);
            dataGridColumns.Add(rightRecordNumberColumn);


            #endregion Always available columns

            // The key headers in first-seen order, the comparison headers ordered by OrderedRank,
            // the headers already taken as keys, the show-only headers, and each comparison
            // header's first-seen index.
            var itemTagsSequence = new SortedDictionary<int, HeaderItem>();
            var itemTagsExtraOnlySequence = new SortedDictionary<int, HeaderItem>();
            var toCompareTags = new HashSet<HeaderItem>();
            var toShowTags = new HashSet<HeaderItem>();
            var itemTagsDictionary = new Dictionary<HeaderItem, int>();

            int defaultRank = 0;
            int itemTagsExtraOnlyDictionary = 0;

            // Order is kept from the headers' OrderedRank only when leftElementsOrder is supplied.
            // Otherwise comparison columns follow the order headers are first met across rows.
            bool shouldPreserveOrder = leftElementsOrder != null ? true : false;
            #region Columns from header of the file which is not in any special state
            foreach (var item in items)
            {
                foreach (var dItem in item.Items.Values)
                {
                    // Any key cell in any row sets the PK flag. Each key header gets one column,
                    // in the order it is first met.
                    if (dItem.IsKeyTag)
                    {
                        if (!IsContainsPKColumns.HasValue)
                        {
                            IsContainsPKColumns = true;
                        }

                        if (!toCompareTags.Contains(dItem.Header))
                        {
                            itemTagsSequence.Add(defaultRank, dItem.Header);
                            toCompareTags.Add(dItem.Header);
                            defaultRank++;
                        }
                        continue;
                    }
                    else if (dItem.IsToCompare || dItem.IsToShow)
                    {
                        // A header that is show-only in any row ends up in toShowTags and gets
                        // DISPLAY columns, even if it is compared in another row.
                        if (dItem.IsToShow && !dItem.IsToCompare && !toShowTags.Contains(dItem.Header))
                        {
                            toShowTags.Add(dItem.Header);
                        }

                        if (!itemTagsDictionary.ContainsKey(dItem.Header))
                        {
                            // Example: headers met as Amt, Rate, then Amt again get indexes 0 and
                            // 1. The repeat is ignored.
                            itemTagsDictionary.Add(dItem.Header, itemTagsExtraOnlyDictionary++);
                        }

                        if (shouldPreserveOrder)
                        {
                            // Headers sharing an OrderedRank overwrite each other, and the one met
                            // last is kept.
                            itemTagsExtraOnlySequence[dItem.Header.OrderedRank] = dItem.Header;
                        }
                    }
                }
            }
            #endregion Columns from header of the file which is not in any special state

            #region Primary key columns
            foreach (var item in itemTagsSequence.Values)
            {
                // The cell background comes from the row through the shared converter, with "PK"
                // and the header as its parameter.
                Binding headerValueBinding = new Binding("DataContext") { RelativeSource = RelativeSource.Self };
                headerValueBinding.Converter = headerToValueConverter;
                headerValueBinding.ConverterParameter = new object[] { "PK", item };
                var style = new Style(typeof(TextBlock));
                Setter setterStatus = new Setter();
                setterStatus.Property = TextBlock.BackgroundProperty;
                setterStatus.Value = headerValueBinding;
                style.Setters.Add(setterStatus);


                // Example: left "Id" with right "Id" gives "PK_Id". Left "Id" with right "ID"
                // gives "PK_Id (ID)".
                string headerText = "PK" + "_" + (item.LeftHeader != null ? item.LeftHeader + (item.LeftHeader != item.RightHeader ? " (" : string.Empty) : string.Empty) + (item.RightHeader != null && item.LeftHeader != item.RightHeader ? item.RightHeader : string.Empty) + (item.LeftHeader != null && item.LeftHeader != item.RightHeader ? ")" : string.Empty);
                var column = new DataGridTextColumn()
                {
                    Header = headerText,
                    CanUserSort = false,
                    ElementStyle = style,
                    IsReadOnly = true
                };
                item.OriginalRank = rank++;
                column.SetValue(DataGridHelper.Tag, item);
                // The path picks the indexer that matches the header's shape. Example: left "Id",
                // right "ID" gives "IndexedItem[Id, ID]".
                string valueBindingPath = (item.LeftHeader == null) ? "IndexedRightOnlyItem[" + item.RightHeader + "]" : ((item.RightHeader == null) ? "IndexedLeftOnlyItem[" + item.LeftHeader + "]" : "IndexedItem[" + item.LeftHeader + ", " + item.RightHeader + "]");
                // OriginalValue is enough for keys, because AddItem mirrors a missing key value
                // from the other side.
                var columValueBinding = new Binding(valueBindingPath + ".OriginalValue");
                column.Binding = columValueBinding;
                column.ClipboardContentBinding = columValueBinding;
                dataGridColumns.Add(column);
            }
            #endregion Primary key columns
            #region Columns which is present for LEFT and RIGHT header but no in special state
            var commentsToolTipCoverter = new CommentsToToolTipConverter();


            // The list is the OrderedRank sequence when preserving order, and otherwise the
            // first-seen order of the dictionary keys.
            var orderedComparisonColumns = shouldPreserveOrder ? itemTagsExtraOnlySequence.Values.ToList() : itemTagsDictionary.Keys.ToList();

            foreach (var item in orderedComparisonColumns)
            {
                // Show-only headers get just two read-only value columns, with no diff or comment.
                if (toShowTags.Contains(item))
                {
                    foreach (var cell in new[] { "DISPLAY_LEFT", "DISPLAY_RIGHT" })
                    {
                        Binding headerValueBinding = new Binding("DataContext") { RelativeSource = RelativeSource.Self };
                        headerValueBinding.Converter = headerToValueConverter;
                        headerValueBinding.ConverterParameter = new object[] { cell, item };
                        var style = new Style(typeof(TextBlock));
                        Setter setterStatus = new Setter();
                        setterStatus.Property = TextBlock.BackgroundProperty;
                        setterStatus.Value = headerValueBinding;
                        style.Setters.Add(setterStatus);


                        string headerText = cell + "_" + ((cell == "DISPLAY_LEFT" ? (item.LeftHeader != null ? item.LeftHeader : string.Empty) : (item.RightHeader != null ? item.RightHeader : string.Empty)));
                        var column = new DataGridTextColumn()
                        {
                            Header = headerText,
                            ElementStyle = style,
                            CanUserSort = false,
                            IsReadOnly = true
                        };
                        // Every column of the same header gets the same rank, its first-seen index
                        // offset by the rank reached after the key columns.
                        item.OriginalRank = itemTagsDictionary[item] + rank;
                        column.SetValue(DataGridHelper.Tag, item);
                        string valueBindingPath = (item.LeftHeader == null) ? "IndexedRightOnlyItem[" + item.RightHeader + "]" : ((item.RightHeader == null) ? "IndexedLeftOnlyItem[" + item.LeftHeader + "]" : "IndexedItem[" + item.LeftHeader + ", " + item.RightHeader + "]");
                        switch (cell)
                        {
                            case "DISPLAY_LEFT":
                                var leftValueBinding = new Binding(valueBindingPath + ".OriginalValue");
                                column.Binding = leftValueBinding;
                                column.ClipboardContentBinding = leftValueBinding;
                                break;
                            case "DISPLAY_RIGHT":
                                var rightValueBinding = new Binding(valueBindingPath + ".ReportingValue");
                                column.Binding = rightValueBinding;
                                column.ClipboardContentBinding = rightValueBinding;
                                break;
                        }
                        dataGridColumns.Add(column);
                    }
                }
                else
                {
                    // Compared headers get four columns: left value, right value, diff text and an
                    // editable comment.
                    foreach (var cell in new[] { "LEFT", "RIGHT", "DIFF", "Comment" })
                    {
                        Binding headerValueBinding = new Binding("DataContext") { RelativeSource = RelativeSource.Self };
                        headerValueBinding.Converter = headerToValueConverter;
                        headerValueBinding.ConverterParameter = new object[] { cell, item };
                        var style = new Style(typeof(TextBlock));
                        Setter setterStatus = new Setter();
                        setterStatus.Property = TextBlock.BackgroundProperty;
                        setterStatus.Value = headerValueBinding;
                        style.Setters.Add(setterStatus);

                        // LEFT and RIGHT use their own header name. DIFF and Comment use the
                        // combined label. Example: left "Amt", right "Amount" gives "DIFF_Amt
                        // (Amount)".
                        string headerText = cell + "_" + (cell == "LEFT" ? (item.LeftHeader != null ? item.LeftHeader : string.Empty) : (cell == "RIGHT" ? (item.RightHeader != null ? item.RightHeader : string.Empty) : ((item.LeftHeader != null ? item.LeftHeader + (item.LeftHeader != item.RightHeader ? " (" : string.Empty) : string.Empty) + (item.RightHeader != null && item.LeftHeader != item.RightHeader ? item.RightHeader : string.Empty) + (item.LeftHeader != null && item.LeftHeader != item.RightHeader ? ")" : string.Empty))));
                        string IndexBindingPath = (item.LeftHeader == null) ? "IndexedRightOnlyItem[" + item.RightHeader + "]" : ((item.RightHeader == null) ? "IndexedLeftOnlyItem[" + item.LeftHeader + "]" : "IndexedItem[" + item.LeftHeader + ", " + item.RightHeader + "]");
                        if (cell.Equals("Comment"))
                        {
                            Setter setter = new Setter();
                            setter.Property = ToolTipService.ToolTipProperty;
                            // The order of the three bindings matters. The converter shows the
                            // third, DisplayComment, as the current comment and the first,
                            // PriorComment, as the prior one.
                            MultiBinding binding = new MultiBinding();
                            binding.Bindings.Add(new Binding(IndexBindingPath + ".PriorComment") { Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                            binding.Bindings.Add(new Binding(IndexBindingPath + ".CurrentComment") { Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                            binding.Bindings.Add(new Binding(IndexBindingPath + ".DisplayComment") { Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                            binding.Converter = commentsToolTipCoverter;
                            setter.Value = binding;
                            style.Setters.Add(setter);
                            // The tooltip waits 2000 ms before showing and then stays open for
                            // int.MaxValue milliseconds.
                            style.Setters.Add(new Setter { Property = ToolTipService.InitialShowDelayProperty, Value = 2000 });
                            style.Setters.Add(new Setter { Property = ToolTipService.ShowDurationProperty, Value = int.MaxValue });

                            var column = new DataGridTextColumn()
                            {
                                Header = headerText,
                                CanUserSort = false,
                                IsReadOnly = false,
                                ElementStyle = style
                            };
                            // The two-way binding with a PropertyChanged trigger sends every
                            // keystroke into DisplayComment's setter, and so into setComment.
                            var valueBinding = new Binding(IndexBindingPath + ".DisplayComment") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay };
                            column.Binding = valueBinding;
                            column.SortMemberPath = IndexBindingPath + ".DisplayComment";
                            column.ClipboardContentBinding = valueBinding;
                            item.OriginalRank = itemTagsDictionary[item] + rank;
                            column.SetValue(DataGridHelper.Tag, item);
                            dataGridColumns.Add(column);
                        }
                        else
                        {
                            // The shown text comes from the same converter binding that drives the
                            // background. Sorting and clipboard copy use the cell's own property
                            // path instead.
                            var column = new DataGridTextColumn()
                            {
                                Header = headerText,
                                CanUserSort = false,
                                ElementStyle = style,
                                Binding = headerValueBinding,
                                IsReadOnly = true
                            };
                            item.OriginalRank = itemTagsDictionary[item] + rank;
                            column.SetValue(DataGridHelper.Tag, item);
                            string valueBindingPath;
                            switch (cell)
                            {
                                case "LEFT":
                                    valueBindingPath = IndexBindingPath + ".OriginalValue";
                                    column.SortMemberPath = valueBindingPath;
                                    column.ClipboardContentBinding = new Binding(valueBindingPath);
                                    break;
                                case "RIGHT":
                                    valueBindingPath = IndexBindingPath + ".ReportingValue";
                                    column.SortMemberPath = valueBindingPath;
                                    column.ClipboardContentBinding = new Binding(valueBindingPath);
                                    break;
                                case "DIFF":
                                    valueBindingPath = IndexBindingPath + ".DiffMessage";
                                    column.SortMemberPath = valueBindingPath;
                                    column.ClipboardContentBinding = new Binding(valueBindingPath);
                                    break;
                            }
                            dataGridColumns.Add(column);
                        }
                    }
                }
            }
            #endregion Columns which is present for LEFT and RIGHT header but no in special state
            // With no key cell in any row the flag ends as false instead of null.
            IsContainsPKColumns = IsContainsPKColumns ?? false;
            #region Hide Transaction User column if no PK columns are available
            if (!IsContainsPKColumns.Value)
            {
                // Without key columns the checkout column is collapsed.
                transactionUserColumn.Visibility = Visibility.Collapsed;
            }
            #endregion Hide Transaction User column if no PK columns are available 
        }

        /// <summary>
        /// Writes each grid row's exception status, approval and comments into the current profile,
        /// and into newMismatchesProfile when the entry changed. It also shifts display comments
        /// into the current and prior comments and rebuilds each row's consolidated comment links.
        /// It returns false only when the user cancels the not-reviewed warning, after all these
        /// updates have been made.
        /// </summary>
        public static bool onApply(MismatchesProfileParser.MismatchesProfile currentProfile, string comparisonID, System.Windows.Controls.DataGrid parametersDataGrid, Dictionary<int, string> allApprovalStatusRecords, Dictionary<int, string> allExceptionStatusRecords, MismatchesProfileParser.MismatchesProfile newMismatchesProfile)
        {
            // 1. Get the current and prior comments library.
            CommentsLibrary.CommentsLibraryEntry currentCommentsLibraryEntry = currentProfile.GetOrAddCurrentCommentsLibraryEntry(comparisonID);
            // Both library entries are looked up or created for this comparison before the loop.
            // Every Comment built below references them.
            CommentsLibrary.CommentsLibraryEntry priorCommentsLibraryEntry = currentProfile.GetOrAddPriorCommentsLibraryEntry(comparisonID);
            // Row numbers of records that are marked not reviewed but carry comments or an
            // approval. They are collected for the warning dialog.
            List<string> listOfRecordsMarkedAsNotReviewedWithComments = new List<string>();
            // 2. Update each record in the comparison results.
            foreach (var item in (parametersDataGrid.ItemsSource as IEnumerable<ListItem>))
            {
                // Becomes true if any compared, non-regular cell in the row has a display comment.
                bool hasComments = false;
                // 2.1. Create a new key and profile entry to add to mismatch profile.
                var entryType = (item.EntryTypeIndex == 0) ? MismatchesProfileParser.EntryType.RESOLVED : (item.EntryTypeIndex == 1) ? MismatchesProfileParser.EntryType.IGNORE : (item.EntryTypeIndex == 2) ? MismatchesProfileParser.EntryType.KNOWN_ISSUE : (item.EntryTypeIndex == 3) ? MismatchesProfileParser.EntryType.TRIAGE : MismatchesProfileParser.EntryType.NOT_REVIEWED;
                // Approver and time go into the entry only while the row is approved.
                var approvalStatus = new MismatchesProfileParser.ApprovalStatus(item.IsApproved, item.IsApproved ? item.Approver : null, item.IsApproved ? item.ApprovalDateTime : null);

                // Only rows with a mismatch, a non-unique join or a duplicate are recorded, keyed
                // by DisplayIndex as "Y"/"N" and as the entry type name.
                if(allApprovalStatusRecords != null && item != null && (item.ContainsMismatch || item.IsNonUniqueJoin || item.IsDuplicate))
                {
                    allApprovalStatusRecords[item.DisplayIndex] = item.IsApproved ? "Y" : "N";
                    allExceptionStatusRecords[item.DisplayIndex] = entryType.ToString();
                }

                // The entry is keyed by the row's key values and comparison ID. It carries the new
                // status and approval.
                MismatchesProfileParser.ProfileEntry key = new MismatchesProfileParser.ProfileEntry(entryType, MismatchesProfileParser.TargetType.ROW, comparisonID, item.keyValues, approvalStatus);
                MismatchesProfileParser.ProfileEntry currentEntry = null;
                if (currentProfile.ProfileEntries.TryGetValue(key, out currentEntry))
                {
                    // Stored comments are copied onto the new entry, so comments not rebuilt below
                    // are kept.
                    key.Comments = currentEntry.Comments;
                }
                // The entry counts as changed when it is new, or when the status, the approval
                // flag or the approver differs. Comment changes found below can also set it.
                var isEntryChanged = currentEntry == null || currentEntry.EntryType != key.EntryType || currentEntry.ApprovalStatus.IsApproved != key.ApprovalStatus.IsApproved || (currentEntry.ApprovalStatus.Approver != key.ApprovalStatus.Approver);
                // Display comment, normalised by DisplayCommentForLink, mapped to the fields it
                // covers. The row's consolidated comments are built from it.
                var recordPerDefaultLinksToComment = new Dictionary<string, List<Link>>();
                List<Link> links = null;
                bool firstDiffNewDisplayComment = true;
                int count = 0;
                HeaderItem diffHeader = null;
                foreach (var i in item.Items.Values)
                {
                    // Cells that are not compared, or are REGULAR, carry no comment and are
                    // skipped.
                    if (!i.IsToCompare || (i.State == PartState.REGULAR))
                    {
                        continue;
                    }

                    hasComments = hasComments || !string.IsNullOrEmpty(i.DisplayComment);

                    var mismatchType = (i.State == PartState.DIFFERENCE) ? MismatchesProfileParser.MismatchType.DIFF : (i.State == PartState.EXTRA) ? MismatchesProfileParser.MismatchType.EXTRA : (i.State == PartState.MISSING) ? MismatchesProfileParser.MismatchType.MISSING : (i.State == PartState.DUPLICATE) ? MismatchesProfileParser.MismatchType.DUPLICATE : MismatchesProfileParser.MismatchType.NON_UNIQUE_JOIN;
                    // Same header rule as the profile lookup: MISSING uses the left header, and
                    // all others use the right header or fall back to the left.
                    var diffKey = (i.State == PartState.MISSING) ? i.Header.LeftHeader : (i.Header.RightHeader ?? i.Header.LeftHeader);

                    // Only an edited cell shifts. Example: current "A", display "B" becomes prior
                    // "A", current "B". These setters notify but do not propagate or touch
                    // approval.
                    if (i.DisplayComment != i.CurrentComment)
                    {
                        i.PriorComment = i.CurrentComment;
                        i.CurrentComment = i.DisplayComment;
                    }

                    // The first qualifying cell always gets a profile comment. After it, only
                    // cells of rows present in both files that are neither duplicate nor
                    // non-unique join get one, so a single-commented row stores one comment.
                    if (firstDiffNewDisplayComment || (!item.IsDuplicate && !item.IsNonUniqueJoin && item.PresentsInLeftFile && item.PresentsInRightFile))
                    {
                        // Remarks column in the record details needs to be in sync with the consolidated comments below.
                        // Don't assume i.DisplayComment == i.CurrentComment... as it is not in all cases.

                        string currentCommentUser;
                        string currentCommentMessage;
                        string currentCommentImpactedItems;

                        // The current and prior strings are split into user, message and
                        // impacted-items parts, and these become separate fields of the profile
                        // comment.
                        Utils.splitCommentMessage(i.CurrentComment, out currentCommentUser, out currentCommentMessage, out currentCommentImpactedItems);

                        string priorCommentUser;
                        string priorCommentMessage;
                        string priorCommentImpactedItems;
                        Utils.splitCommentMessage(i.PriorComment, out priorCommentUser, out priorCommentMessage, out priorCommentImpactedItems);
                        // The comment key combines the libraries, the mismatch type, the header,
                        // the messages and users, and both cell values.
                        var newKey = new MismatchesProfileParser.Comment(currentCommentsLibraryEntry, priorCommentsLibraryEntry, MismatchesProfileParser.NamePathType.NAME, mismatchType, diffKey, currentCommentMessage, priorCommentMessage, currentCommentUser, currentCommentImpactedItems, priorCommentUser, priorCommentImpactedItems, i.OriginalValue, i.ReportingValue);

                        MismatchesProfileParser.Comment current = null;
                        if (currentEntry != null)
                        {
                            currentEntry.Comments.TryGetValue(newKey, out current);
                        }
                        // Changed means a new non-empty message with no stored comment, or a
                        // stored comment whose current message differs.
                        var isCommentChanged = current == null && !string.IsNullOrEmpty(newKey.CurrentCommentMessage) || (current != null && current.CurrentCommentMessage != newKey.CurrentCommentMessage);
                        isEntryChanged = isEntryChanged || isCommentChanged;

                        // A stored comment is always re-added. A new one is added only when it has
                        // a message, so empty new comments never enter the profile.
                        if (current != null || (current == null && !string.IsNullOrEmpty(newKey.CurrentCommentMessage)))
                        {
                            key.AddComment(newKey);
                        }

                        firstDiffNewDisplayComment = false;
                    }

                    // Every cell that reaches here is non-REGULAR, so count ends as the number of
                    // compared mismatch cells in the row.
                    if ((i.State != PartState.REGULAR) )
                    {
                        count++;
                    }
                    // Links are built per field only for multi-commented rows. Cells with the same
                    // normalised comment share one link list.
                    if (!string.IsNullOrEmpty(i.DisplayComment) && item.RowType == ListItem.RowTypeEnum.MULTI_COMMENTED)
                    {
                        if (!(recordPerDefaultLinksToComment.TryGetValue(DisplayCommentForLink(i.DisplayComment), out links)))
                        {
                            links = new List<Link>();

                            recordPerDefaultLinksToComment.Add(DisplayCommentForLink(i.DisplayComment), links);
                            // diffHeader keeps the header of the cell that started the most recent
                            // comment group, and the "All" link below uses it.
                            diffHeader = i.Header;
                        }

                        // The link label uses the same left (right) format as the column headers.
                        // Example: "Amt (Amount)".
                        links.Add(new Link() { DisplayText = (i.Header.LeftHeader != null ? i.Header.LeftHeader + (i.Header.LeftHeader != i.Header.RightHeader ? " (" : string.Empty) : string.Empty) + (i.Header.RightHeader != null && i.Header.LeftHeader != i.Header.RightHeader ? i.Header.RightHeader : string.Empty) + (i.Header.LeftHeader != null && i.Header.LeftHeader != i.Header.RightHeader ? ")" : string.Empty), Header = i.Header });
                    }
                }

                // A single-commented row gets one "All" link, under the first compared cell that
                // has a display comment.
                if (item.RowType == ListItem.RowTypeEnum.SINGLE_COMMENTED)
                {
                    DelimitedItem tempItem = item.Items.Values.Where(x => x.IsToCompare && !string.IsNullOrEmpty(x.DisplayComment)).FirstOrDefault();
                    if (tempItem != null)
                    {
                        links = new List<Link>();
                        recordPerDefaultLinksToComment.Add(DisplayCommentForLink(tempItem.DisplayComment), links);
                        links.Add(new Link() { DisplayText = "All", Header = tempItem.Header });
                    }
                }
                else if (recordPerDefaultLinksToComment.Count == 1)//single mismatch in a pair row
                {
                    var temp = recordPerDefaultLinksToComment.First().Value;
                    // When one comment covers every mismatch cell in a paired row, the field list
                    // becomes a single "All" link. Example: three mismatched fields all commented
                    // "late fee" give "late fee : Fields Impact : All;".
                    if(temp.Count == count)//only one fields is displayed for mismatch, the comment might be a pad fields like in case of keys. so better to display "all" in place of that field
                    {
                        temp.Clear();
                        temp.Add(new Link() { DisplayText = "All", Header = diffHeader });
                    }
                }
                // Replacing the dictionary raises LinksToComment, which refreshes the consolidated
                // comments cell.
                item.LinksToComment = recordPerDefaultLinksToComment;

                // The new profile receives only changed entries, while the current profile always
                // gets the entry.
                if (isEntryChanged)
                {
                    newMismatchesProfile.AddEntry(key, false);
                }
                currentProfile.AddEntry(key, false);

                // The warning covers rows left as not reviewed that are not matched and have an
                // approval or a comment.
                if (item.DisplayEntryType == MismatchesProfileParser.EntryType.NOT_REVIEWED && !item.IsMatchedRecord && (item.IsApproved || hasComments))
                {
                    try
                    {
                        // The row container exists only for generated rows. For other rows row is
                        // null, the exception is caught, and that row is left out of the list.
                        var row = parametersDataGrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                        var recordNumber = row.Header.ToString();
                        listOfRecordsMarkedAsNotReviewedWithComments.Add(recordNumber);
                    }
                    catch
                    {
                    }
                }
            }
            if (listOfRecordsMarkedAsNotReviewedWithComments.Count > 0)
            {
                // Lists the affected row headers and asks the user to confirm.
                TaskDialogResult result = TaskDialog.Show(new TaskDialogOptions()
                {
                    CustomButtons = new[] { "&OK", "&Cancel" },
                    Content = "Rows with the following numbers are marked as not reviewed but have comments and/or approvals:\n" + string.Join(", ", listOfRecordsMarkedAsNotReviewedWithComments.ToArray() ),
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Not Reviewed Warning",
                    MainIcon = VistaTaskDialogIcon.Warning
                });
                // A custom button result of 1 returns false. Any other outcome, including a null
                // result, returns true.
                if (result != null && result.CustomButtonResult == 1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Normalises a comment for grouping links. It drops everything up to and including the
        /// first colon and lowercases the text after the last remaining colon. Callers pass only
        /// non-empty strings.
        /// </summary>
        public static string DisplayCommentForLink(string textToEdit)
        {
            if (textToEdit.Contains(':'))
            {
                // Example: "user: fix at 10:30 PM" becomes " fix at 10:30 PM".
                textToEdit = textToEdit.Substring(textToEdit.IndexOf(':') + 1);
            }
            if (textToEdit.Contains(':'))
            {
                // Continuing the example: the part after the last colon becomes "30 pm", and the
                // result is " fix at 10:30 pm". Text without a second colon is returned as it was
                // after the first step.
                string displayTime = textToEdit.Split(':').Last().ToLower();
                textToEdit = textToEdit.Substring(0, textToEdit.LastIndexOf(':') + 1);
                textToEdit = textToEdit.Insert(textToEdit.Length, displayTime);
            }
            return textToEdit;
        }
        #endregion Methods
    }
}
