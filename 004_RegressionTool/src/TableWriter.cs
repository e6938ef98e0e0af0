/*
 * Holds the shared base for the regression tool's result tables: bindable row models for a results
 * grid and a run-history tree, and one concrete routine that opens a comparison's details in a
 * tab. TableRow and ResultTreeRow each act as their own ITreeModel root and answer child queries
 * from their ChildRows collections. Subclasses supply lookup dictionaries, configuration, the tab
 * host and the mismatches profiles through abstract members. ConfigureComparison reads those
 * members to find the detail and definition files for one comparison, downloads missing ones,
 * picks a dialog by data format, wires profile save and refresh handlers, and shows the dialog in
 * a tab. NewMismatchesProfiles must already hold the test case before ConfigureComparison runs,
 * and setMismatchesProfile must make its profile readable through MismatchesProfiles, because both
 * dictionaries are indexed directly afterwards.
 */
using Aga.Controls.Tree;
using SolmeNex.Core;
using static RegressionTool.MismatchesProfileParser;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using RegressionTool.Components;
using RegressionTool.Components.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace RegressionTool
{
    /// <summary>
    /// Abstract base whose per-run state lives in the subclasses and is reached through the
    /// abstract members at the end; this class adds only the row types, the Statuses list and
    /// ConfigureComparison.
    /// </summary>
    public abstract class TableWriter
    {
        #region internal class StatusItem
        /// <summary>
        /// Plain holder for one displayed status cell: text, a color and an optional link target.
        /// Unlike the row classes it raises no change notifications.
        /// </summary>
        public class StatusItem
        {
            public string value { get; set; }
            public Color color { get; set; }
            public string linkAddress { get; set; }
            /// <summary>
            /// A public field rather than a property, set through the constructor's optional
            /// argument.
            /// </summary>
            public bool isLink = false;

            public StatusItem(string value, SolidColorBrush color, bool isLink = false, string linkAddress = null)
            {
                this.value = value;
                // A null brush falls back to black; otherwise only the brush's Color struct is
                // kept, so later changes to that brush object do not reach this item.
                this.color = color == null ? Colors.Black : color.Color;
                this.isLink = isLink;
                this.linkAddress = linkAddress;
            }
        }
        #endregion

        #region class TableRow
        /// <summary>
        /// Bindable row of the results grid that is also its own tree model: the tree asks it for
        /// children with a null parent to get the top-level rows, then passes each child row back
        /// in. Depth is fixed at construction.
        /// </summary>
        public class TableRow : NotifyPropertyChangedHelper, ITreeModel
        {
            public TableRow(int depth)
            {
                this.Depth = depth;
            }

            /// <summary>
            /// A null parent stands for the root, which is this row. Any other argument is cast
            /// with as, so an object that is not a TableRow gives null and the next line throws
            /// NullReferenceException.
            /// </summary>
            public IEnumerable GetChildren(object parent)
            {
                TableRow parentRow = (parent == null) ? this : parent as TableRow;
                return parentRow.childRows;
            }

            /// <summary>
            /// Same root rule as GetChildren; returns true once the row's current child collection
            /// holds at least one row.
            /// </summary>
            public bool HasChildren(object parent)
            {
                TableRow parentRow = (parent == null) ? this : parent as TableRow;
                return (parentRow.childRows.Count != 0);
            }

            /// <summary>
            /// Set only by the constructor; the private setter keeps it fixed for the row's
            /// lifetime, and it raises no notification.
            /// </summary>
            public int Depth { get; private set; }

            #region child rows
            /// <summary>
            /// Starts as an empty collection, so GetChildren and HasChildren do not meet null
            /// unless the setter is given null.
            /// </summary>
            private ObservableCollection<TableRow> childRows = new ObservableCollection<TableRow>();
            public ObservableCollection<TableRow> ChildRows
            {
                get
                {
                    return this.childRows;
                }
                set
                {
                    // Reference comparison: assigning the same instance raises nothing. Items
                    // added to the existing collection are announced by the collection itself, not
                    // through this property.
                    if (this.childRows != value)
                    {
                        this.childRows = value;
                        NotifyPropertyChanged("ChildRows");
                    }
                }
            }
            #endregion

            #region expand text
            /// <summary>
            /// Every string backing field in this class starts as an empty string rather than null.
            /// </summary>
            private string expandText = string.Empty;
            public string ExpandText
            {
                get
                {
                    return this.expandText;
                }
                set
                {
                    // The null check comes first because Equals on a null field would throw. A
                    // null field is therefore always overwritten and always notifies, even when
                    // the new value is null too. Otherwise, setting "abc" twice notifies only on
                    // the first call.
                    if (this.expandText == null || !this.expandText.Equals(value))
                    {
                        this.expandText = value;
                        // The string passed must match the property name exactly, or bindings on
                        // ExpandText will not refresh.
                        NotifyPropertyChanged("ExpandText");
                    }
                }
            }
            #endregion
            #region test number
            private string testNum = string.Empty;
            /// <summary>
            /// Same change-only notification as ExpandText; the backing field is named testNum but
            /// the notified name is the property's, TestNumber.
            /// </summary>
            public string TestNumber
            {
                get
                {
                    return this.testNum;
                }
                set
                {
                    if (this.testNum == null || !this.testNum.Equals(value))
                    {
                        this.testNum = value;
                        NotifyPropertyChanged("TestNumber");
                    }
                }
            }
            #endregion
            #region comparisonID
            private string comparisonID = string.Empty;
            /// <summary>
            /// Follows the ExpandText pattern; a null assignment is stored and announced, and any
            /// later set then notifies again because of the null check.
            /// </summary>
            public string ComparisonID
            {
                get
                {
                    return this.comparisonID;
                }
                set
                {
                    if (this.comparisonID == null || !this.comparisonID.Equals(value))
                    {
                        this.comparisonID = value;
                        NotifyPropertyChanged("ComparisonID");
                    }
                }
            }
            #endregion
            #region filename
            private string testFileName = string.Empty;
            /// <summary>
            /// Same change-only notification rule as ExpandText.
            /// </summary>
            public string TestFileName
            {
                get
                {
                    return this.testFileName;
                }
                set
                {
                    if (this.testFileName == null || !this.testFileName.Equals(value))
                    {
                        this.testFileName = value;
                        NotifyPropertyChanged("TestFileName");
                    }
                }
            }
            #endregion
            #region object type
            private string testObjectType = string.Empty;
            /// <summary>
            /// Same change-only notification rule as ExpandText.
            /// </summary>
            public string TestObjectType
            {
                get
                {
                    return this.testObjectType;
                }
                set
                {
                    if (this.testObjectType == null || !this.testObjectType.Equals(value))
                    {
                        this.testObjectType = value;
                        NotifyPropertyChanged("TestObjectType");
                    }
                }
            }
            #endregion
            #region workflow status
            private string workflowStatus = string.Empty;
            /// <summary>
            /// Same change-only notification rule as ExpandText.
            /// </summary>
            public string WorkflowStatus
            {
                get
                {
                    return this.workflowStatus;
                }
                set
                {
                    if (this.workflowStatus == null || !this.workflowStatus.Equals(value))
                    {
                        this.workflowStatus = value;
                        NotifyPropertyChanged("WorkflowStatus");
                    }
                }
            }
            #endregion
            #region error message
            private string errorMessage = string.Empty;
            /// <summary>
            /// Same change-only notification rule as ExpandText.
            /// </summary>
            public string ErrorMessage
            {
                get
                {
                    return this.errorMessage;
                }
                set
                {
                    if (this.errorMessage == null || !this.errorMessage.Equals(value))
                    {
                        this.errorMessage = value;
                        NotifyPropertyChanged("ErrorMessage");
                    }
                }
            }
            #endregion
            #region comparison details
            private string comparisonDetails = string.Empty;
            /// <summary>
            /// Same change-only notification rule as ExpandText.
            /// </summary>
            public string ComparisonDetails
            {
                get
                {
                    return this.comparisonDetails;
                }
                set
                {
                    if (this.comparisonDetails == null || !this.comparisonDetails.Equals(value))
                    {
                        this.comparisonDetails = value;
                        NotifyPropertyChanged("ComparisonDetails");
                    }
                }
            }
            #endregion
            #region description
            private string description = string.Empty;
            /// <summary>
            /// The property is DescriptionText while the field is description; the notified name
            /// follows the property.
            /// </summary>
            public string DescriptionText
            {
                get
                {
                    return this.description;
                }
                set
                {
                    if (this.description == null || !this.description.Equals(value))
                    {
                        this.description = value;
                        NotifyPropertyChanged("DescriptionText");
                    }
                }
            }
            #endregion
            #region comment
            private string commentText = string.Empty;
            /// <summary>
            /// Same change-only notification rule as ExpandText.
            /// </summary>
            public string CommentText
            {
                get
                {
                    return this.commentText;
                }
                set
                {
                    if (this.commentText == null || !this.commentText.Equals(value))
                    {
                        this.commentText = value;
                        NotifyPropertyChanged("CommentText");
                    }
                }
            }
            #endregion

            #region link address
            private string linkAddress = string.Empty;
            /// <summary>
            /// Kept separately from LinkText, so a row can show one text and point somewhere else.
            /// </summary>
            public string LinkAddress
            {
                get
                {
                    return this.linkAddress;
                }
                set
                {
                    if (this.linkAddress == null || !this.linkAddress.Equals(value))
                    {
                        this.linkAddress = value;
                        NotifyPropertyChanged("LinkAddress");
                    }
                }
            }
            #endregion
            #region LinkText
            private string linkText = string.Empty;
            /// <summary>
            /// Same change-only notification rule as ExpandText.
            /// </summary>
            public string LinkText
            {
                get
                {
                    return this.linkText;
                }
                set
                {
                    if (this.linkText == null || !this.linkText.Equals(value))
                    {
                        this.linkText = value;
                        NotifyPropertyChanged("LinkText");
                    }
                }
            }
            #endregion
            #region ButtonText
            private string buttonText = string.Empty;
            /// <summary>
            /// Text only; whether the button shows at all is governed by ButtonVisibility.
            /// </summary>
            public string ButtonText
            {
                get
                {
                    return this.buttonText;
                }
                set
                {
                    if (this.buttonText == null || !this.buttonText.Equals(value))
                    {
                        this.buttonText = value;
                        NotifyPropertyChanged("ButtonText");
                    }
                }
            }
            #endregion
            #region ButtonVisiblity
            /// <summary>
            /// Starts Collapsed, so a row shows no button until a caller sets it to Visible.
            /// Visibility is an enum, so a plain != check is enough here.
            /// </summary>
            private Visibility buttonVisibility = Visibility.Collapsed;
            public Visibility ButtonVisibility
            {
                get
                {
                    return this.buttonVisibility;
                }

                set
                {
                    if (this.buttonVisibility != value)
                    {
                        this.buttonVisibility = value;
                        NotifyPropertyChanged("ButtonVisibility");
                    }
                }
            }
            #endregion
            #region comparisonType
            private string comparisonType = string.Empty;
            /// <summary>
            /// Same change-only notification rule as ExpandText.
            /// </summary>
            public string ComparisonType
            {
                get
                {
                    return this.comparisonType;
                }
                set
                {
                    if (this.comparisonType == null || !this.comparisonType.Equals(value))
                    {
                        this.comparisonType = value;
                        NotifyPropertyChanged("ComparisonType");
                    }
                }
            }
			#endregion
			#region testCaseDescription
			private string testCaseDescription = string.Empty;
			public string TestCaseDescription
			{
				get
				{
					return this.testCaseDescription;
				}
				set
				{
					// Uses string's == operator, which handles null on both sides. Unlike the
					// earlier properties, assigning null to a null field raises no notification
					// here.
					if (testCaseDescription != value)
					{
						testCaseDescription = value;
						NotifyPropertyChanged("TestCaseDescription");
					}
				}
			}
			#endregion
			#region duration
			private string duration = string.Empty;
			public string Duration
			{
				get
				{
					return duration;
				}
				set
				{
					// Same null-tolerant == comparison as TestCaseDescription.
					if (duration != value)
					{
						duration = value;
						NotifyPropertyChanged("Duration");
					}
				}
			}
			#endregion
			#region openMonitoringText
			private string openMonitoringText = string.Empty;
			public string OpenMonitoringText
			{
				get
				{
					return openMonitoringText;
				}
				set
				{
					// Same null-tolerant == comparison as TestCaseDescription.
					if (openMonitoringText != value)
					{
						openMonitoringText = value;
						NotifyPropertyChanged("OpenMonitoringText");
					}
				}
			}
			#endregion

			#region Commands
			/// <summary>
			/// Command fields start null until a caller wires them.
			/// </summary>
			private Command buttonCommand;
            public Command ButtonCommand
            {
                get
                {
                    return this.buttonCommand;
                }
                set
                {
                    // When the field is null, every set notifies, even a set to null; otherwise
                    // the setter notifies only when != reports a different value.
                    if (this.buttonCommand == null || this.buttonCommand != value)
                    {
                        this.buttonCommand = value;
                        NotifyPropertyChanged("ButtonCommand");
                    }
                }
            }

            private Command hyperlinkCommand;
            public Command HyperlinkCommand
            {
                get
                {
                    return this.hyperlinkCommand;
                }
                set
                {
                    // Same null-first rule as ButtonCommand.
                    if (this.hyperlinkCommand == null || this.hyperlinkCommand != value)
                    {
                        this.hyperlinkCommand = value;
                        NotifyPropertyChanged("HyperlinkCommand");
                    }
                }
			}

			private Command openMonitoringCommand;
			public Command OpenMonitoringCommand
			{
				get
				{
					return this.openMonitoringCommand;
				}
				set
				{
					// Same null-first rule as ButtonCommand.
					if (this.openMonitoringCommand == null || this.openMonitoringCommand != value)
					{
						this.openMonitoringCommand = value;
						NotifyPropertyChanged("OpenMonitoringCommand");
					}
				}
			}

			private Command copyCorrelationIDCommand;
			public Command CopyCorrelationIDCommand
			{
				get
				{
					return copyCorrelationIDCommand;
				}
				set
				{
					// Same null-first rule as ButtonCommand.
					if (copyCorrelationIDCommand == null || copyCorrelationIDCommand != value)
					{
						copyCorrelationIDCommand = value;
						NotifyPropertyChanged("CopyCorrelationIDCommand");
					}
				}
			}
			#endregion
			#region Colors
			/// <summary>
			/// Each brush field starts as its own new black SolidColorBrush, so rows do not share a
			/// brush instance by default.
			/// </summary>
			private SolidColorBrush numColor = new SolidColorBrush(Colors.Black);
            public SolidColorBrush NumColor
            {
                get
                {
                    return this.numColor;
                }
                set
                {
                    // A brush is a DependencyObject, whose Equals is sealed to reference equality.
                    // A different brush of the same color therefore still counts as a change and
                    // notifies.
                    if (this.numColor == null || !this.numColor.Equals(value))
                    {
                        this.numColor = value;
                        NotifyPropertyChanged("NumColor");
                    }
                }
            }
            private SolidColorBrush comparisonIDColor = new SolidColorBrush(Colors.Black);
            /// <summary>
            /// Same reference-based brush comparison as NumColor.
            /// </summary>
            public SolidColorBrush ComparisonIDColor
            {
                get
                {
                    return this.comparisonIDColor;
                }
                set
                {
                    if (this.comparisonIDColor == null || !this.comparisonIDColor.Equals(value))
                    {
                        this.comparisonIDColor = value;
                        NotifyPropertyChanged("ComparisonIDColor");
                    }
                }
            }
            private SolidColorBrush fileNameColor = new SolidColorBrush(Colors.Black);
            /// <summary>
            /// Same reference-based brush comparison as NumColor.
            /// </summary>
            public SolidColorBrush FileNameColor
            {
                get
                {
                    return this.fileNameColor;
                }
                set
                {
                    if (this.fileNameColor == null || !this.fileNameColor.Equals(value))
                    {
                        this.fileNameColor = value;
                        NotifyPropertyChanged("FileNameColor");
                    }
                }
            }
            private SolidColorBrush objectTypeColor = new SolidColorBrush(Colors.Black);
            /// <summary>
            /// Same reference-based brush comparison as NumColor.
            /// </summary>
            public SolidColorBrush ObjectTypeColor
            {
                get
                {
                    return this.objectTypeColor;
                }
                set
                {
                    if (this.objectTypeColor == null || !this.objectTypeColor.Equals(value))
                    {
                        this.objectTypeColor = value;
                        NotifyPropertyChanged("ObjectTypeColor");
                    }
                }
            }
            private SolidColorBrush workflowStatusColor = new SolidColorBrush(Colors.Black);
            /// <summary>
            /// Same reference-based brush comparison as NumColor.
            /// </summary>
            public SolidColorBrush WorkflowStatusColor
            {
                get
                {
                    return this.workflowStatusColor;
                }
                set
                {
                    if (this.workflowStatusColor == null || !this.workflowStatusColor.Equals(value))
                    {
                        this.workflowStatusColor = value;
                        NotifyPropertyChanged("WorkflowStatusColor");
                    }
                }
            }
            private SolidColorBrush errorMessageColor = new SolidColorBrush(Colors.Black);
            /// <summary>
            /// Same reference-based brush comparison as NumColor.
            /// </summary>
            public SolidColorBrush ErrorMessageColor
            {
                get
                {
                    return this.errorMessageColor;
                }
                set
                {
                    if (this.errorMessageColor == null || !this.errorMessageColor.Equals(value))
                    {
                        this.errorMessageColor = value;
                        NotifyPropertyChanged("ErrorMessageColor");
                    }
                }
            }
            private SolidColorBrush comparisonDetailsColor = new SolidColorBrush(Colors.Black);
            /// <summary>
            /// Same reference-based brush comparison as NumColor.
            /// </summary>
            public SolidColorBrush ComparisonDetailsColor
            {
                get
                {
                    return this.comparisonDetailsColor;
                }
                set
                {
                    if (this.comparisonDetailsColor == null || !this.comparisonDetailsColor.Equals(value))
                    {
                        this.comparisonDetailsColor = value;
                        NotifyPropertyChanged("ComparisonDetailsColor");
                    }
                }
            }
            private SolidColorBrush descriptionColor = new SolidColorBrush(Colors.Black);
            /// <summary>
            /// Same reference-based brush comparison as NumColor.
            /// </summary>
            public SolidColorBrush DescriptionColor
            {
                get
                {
                    return this.descriptionColor;
                }
                set
                {
                    if (this.descriptionColor == null || !this.descriptionColor.Equals(value))
                    {
                        this.descriptionColor = value;
                        NotifyPropertyChanged("DescriptionColor");
                    }
                }
            }
            private SolidColorBrush commentColor = new SolidColorBrush(Colors.Black);
            /// <summary>
            /// Same reference-based brush comparison as NumColor.
            /// </summary>
            public SolidColorBrush CommentColor
            {
                get
                {
                    return this.commentColor;
                }
                set
                {
                    if (this.commentColor == null || !this.commentColor.Equals(value))
                    {
                        this.commentColor = value;
                        NotifyPropertyChanged("CommentColor");
                    }
                }
            }
            #endregion

            #region JiraLink
            /// <summary>
            /// Starts null, unlike the string and brush fields; the setter notifies whenever !=
            /// reports a different value.
            /// </summary>
            private JiraLink jiraLink;
            public JiraLink JiraLink
            {
                get
                {
                    return this.jiraLink;
                }
                set
                {
                    if (this.jiraLink != value)
                    {
                        this.jiraLink = value;
                        NotifyPropertyChanged("JiraLink");
                    }
                }
            }
            #endregion

        }

        #endregion
        #region ResultTreeRow
        /// <summary>
        /// Row model for a two-level tree. Depth 0 rows come from the parameterless or date
        /// constructor and carry at most a Date. Depth 1 rows come from the long constructor and
        /// describe one run below their ParentRow.
        /// </summary>
        public class ResultTreeRow : NotifyPropertyChangedHelper, ITreeModel
        {
            /// <summary>
            /// Null for Depth 0 rows; only the long constructor sets it, and the private setter
            /// keeps it from changing afterwards.
            /// </summary>
            public ResultTreeRow ParentRow { get; private set; } = null;

            public ResultTreeRow()
            {
                this.Depth = 0;
            }
            /// <summary>
            /// Records only the date; every run field stays null and both presence flags stay
            /// false.
            /// </summary>
            public ResultTreeRow(string date)
            {
                this.Depth = 0;
                this.Date = date;
            }
            /// <summary>
            /// Stores the arguments as given, without checks. It only records the back-reference,
            /// so adding the new row to the parent's ChildRows is left to the caller.
            /// </summary>
            public ResultTreeRow(ResultTreeRow parentRow, string testPlanName, string corrId, string user, string startTime, string duration, String status, string resultsName, bool isArchivePresents, bool isTriggerFilePresents, string extension, string profileFileName, string profileFilePath)
            {
                this.ParentRow = parentRow;
                this.Depth = 1;
                this.TestPlanName = testPlanName;
                this.CorrId = corrId;
                this.User = user;
                this.StartTime = startTime;
                this.Duration = duration;
                this.Status = status;
                this.ResultsName = resultsName;
                this.IsArchivePresents = isArchivePresents;
                this.IsTriggerFilePresents = isTriggerFilePresents;
                this.Extension = extension;
                this.ProfileFileName = profileFileName;
                this.ProfileFilePath = profileFilePath;
            }
            
            /// <summary>
            /// The setter below swaps the collection without raising a change notification, so a
            /// bound tree sees only changes made inside the collection it already holds.
            /// </summary>
            private ObservableCollection<ResultTreeRow> childRows = new ObservableCollection<ResultTreeRow>();
            public ObservableCollection<ResultTreeRow> ChildRows
            {
                get
                {
                    return this.childRows;
                }
                set
                {
                    if (this.childRows != value)
                    {
                        this.childRows = value;
                    }
                }
            }


            /// <summary>
            /// 0 or 1 as set by the constructors; nothing else in this class changes it.
            /// </summary>
            public int Depth { get; private set; }
            /// <summary>
            /// These auto-properties raise no notifications, so values changed after binding are
            /// not pushed to the display.
            /// </summary>
            public string Date { get; set; }
            public string TestPlanName { get; set; }
            public string CorrId { get; set; }
            public string User { get; set; }
            public string StartTime { get; set; }
            public string Duration { get; set; }
            public string Status { get; set; }
            public string ResultsName { get; set; }
            public string Extension { get; set; }
            public string ProfileFilePath { get; set; }
            public string ProfileFileName { get; set; }
            /// <summary>
            /// Both flags default to false, and the long constructor overwrites them.
            /// </summary>
            public bool IsArchivePresents { get; set; } = false;
            public bool IsTriggerFilePresents { get; set; } = false;

            private Visibility _recordVisibility = Visibility.Visible;
            /// <summary>
            /// Unlike TableRow's setters, this setter and RecordIsSelected's notify on every set,
            /// even when the value is unchanged.
            /// </summary>
            public Visibility RecordVisibility
            {
                get { return _recordVisibility; }
                set
                {
                    _recordVisibility = value;
                    NotifyPropertyChanged("RecordVisibility");
                }
            }

            private bool _RecordIsSelected = false;
            public bool RecordIsSelected
            {
                get { return _RecordIsSelected; }
                set
                {
                    _RecordIsSelected = value;
                    NotifyPropertyChanged("RecordIsSelected");
                }
            }
            /// <summary>
            /// Same root rule as TableRow: null means this row, and a non-ResultTreeRow argument
            /// makes the cast yield null and the next line throw.
            /// </summary>
            public IEnumerable GetChildren(object parent)
            {
                ResultTreeRow parentRow = (parent == null) ? this : parent as ResultTreeRow;
                return parentRow.childRows;
            }

            /// <summary>
            /// True once the chosen row's child collection holds at least one row.
            /// </summary>
            public bool HasChildren(object parent)
            {
                ResultTreeRow parentRow = (parent == null) ? this : parent as ResultTreeRow;
                return (parentRow.childRows.Count != 0);
            }
        }

        #endregion

        /// <summary>
        /// Passed to addTableAsSheet; this class never reads it, so what each level exports is up
        /// to the subclasses.
        /// </summary>
        public enum ExportStrategy
        {
            FULL,
            MEDIUM,
            SIMPLE
        }

        #region data structures
        /// <summary>
        /// An instance field, so each writer has its own mutable list in this order; nothing in
        /// this class reads it.
        /// </summary>
        public List<string> Statuses = new List<string>()
        {
            "NOT COMPLETED",
            "DUPLICATE",
            "CRITICAL ISSUE",
            "NEW NOT REVIEWED",
            "NOT REVIEWED",
            "TRIAGE",
            "KNOWN ISSUE",
            "RESOLVED"
        };
        #endregion

        #region abstract methods

        /// <summary>
        /// ConfigureComparison calls this when the test case has no MismatchesProfiles entry and
        /// then reads MismatchesProfiles[testCaseName], so an implementation must store the profile
        /// where that property returns it.
        /// </summary>
        public abstract void setMismatchesProfile(string testCaseName, MismatchesProfile mismatchesProfile);

        /// <summary>
        /// The path given here is what ConfigureComparison expects to find in
        /// TestCaseToMismatchesProfilePath when it loads or uploads a profile.
        /// </summary>
        public abstract void setMismatchesProfilePath(string testCaseName, string mismatchesProfilePath);

        public abstract MismatchesProfile getMismatchesProfile(string testCaseName);

        /// <summary>
        /// The optional XML document defaults to null, so callers may pass only the results path.
        /// </summary>
        public abstract void setComparisonResultsData(string comparisonResultPath, XmlDocument additionalComparisonDoc = null);

        public abstract void assignToTable(Control table);

        /// <summary>
        /// The strategy and the addStyles flag are handed on unchanged; this class defines no
        /// export itself.
        /// </summary>
        public abstract void addTableAsSheet(ExcelPackage pkg, string sheetName, string folder, ExportStrategy exportStrategy, bool addStyles = false);

        public abstract void updateStatus(string routeName, int testNum, string correlationId, string testCaseDescription, TimeSpan duration, string[] status, Color[] colors, List<string[]> comparisonStatuses = null, List<Color[]> comparisonColors = null, string statusDetails = null);

        public abstract void finalizeStatuses();

        public abstract void clearFilterByStatus();

        public abstract void filterByStatus(string status);

        public abstract void setRemoteFolder(string remoteFolderPath);

        public abstract void setCorrId(string correlationId);

        public abstract void setRunCorrId(string correlationId);

        /// <summary>
        /// Opens the detail view for one comparison of one test case. linkAddress is a URL-escaped
        /// file URI of the comparison's description file, whose folder holds every related file or
        /// receives it on download. Files are looked up by the comparison ID when
        /// comparisonIDPresents is true, and otherwise by the description file's name. The whole
        /// body runs in one try, so any failure ends in one reported message instead of an
        /// exception to the caller. UI work goes through Dispatcher.Invoke, so the method can run
        /// on a background thread.
        /// </summary>
        public void ConfigureComparison(string linkAddress, string testCaseName, string сomparisonID, string leftFileID, string comparisonType, bool comparisonIDPresents)
        { 
            try
            {
                // Becomes true only when all three dataset definitions are mapped for this
                // comparison; for XML data it later selects the grid dialog over the two-sided
                // one.
                bool isItoO = false;
                // Unescaping comes first and '+' becomes a space afterwards: for example,
                // "a%20b+c.xml" becomes "a b c.xml". A literal '+' in a file name therefore also
                // turns into a space.
                string filePath = Uri.UnescapeDataString(linkAddress);
                filePath = filePath.Replace('+', ' ');
                // The local path from the URI goes through the path helper before FileInfo is
                // built; filePath itself stays unprefixed and is reused for the two-sided dialog.
                string path = Utils.AddExtendedLengthPathPrefix(new Uri(filePath).LocalPath);
                FileInfo comparisonDesc = new FileInfo(path);

                ComparisonResultsDialog comparisonDialog = null;

                // Defaults to XML and stays XML when no format is found or recognised in either
                // workflow below.
                Utils.ObjectType objectType = Utils.ObjectType.XML;
                // Fallback details name used when the test case has no mapping for this
                // comparison; its .xml extension sends control into the XML workflow below.
                string comparisonDetailsFile = "I-to-O_results.xml";
                // Key choice example: with comparisonIDPresents true and an ID of "C1", the entry
                // for "C1" is used; with it false, the entry for the description file's name, such
                // as "desc.json".
                if (TestCaseToComparisonDetailsName.ContainsKey(testCaseName))
                {
                    Dictionary<string, string> comparisonDetailsByFileName = TestCaseToComparisonDetailsName[testCaseName];
                    if (comparisonDetailsByFileName.ContainsKey(comparisonIDPresents ? сomparisonID : comparisonDesc.Name))
                    {
                        comparisonDetailsFile = comparisonDetailsByFileName[comparisonIDPresents ? сomparisonID: comparisonDesc.Name];
                    }
                }
                // The details file is expected next to the description file.
                FileInfo comparisonResultDesc = new FileInfo(Path.Combine(comparisonDesc.DirectoryName, comparisonDetailsFile));
                //download and save all files at once
                var fileToContentType = new Dictionary<string, string>();
                // The details file is queued only in live monitoring, and only when it is absent
                // or unusable: an .xml file without a result for this test case, or a .json file
                // from which no details object can be read. Keys are bare file names and values
                // are local target paths.
                if ((!comparisonResultDesc.Exists || 
                        (comparisonDetailsFile.EndsWith(".xml") && !Utils.isComparisonResultPresentsForTestCase(testCaseName, comparisonResultDesc.FullName)) ||
                        (comparisonDetailsFile.EndsWith(".json") && Utils.getComparisonResultsDetailsObject(comparisonResultDesc.FullName, testCaseName, null, null, null) == null)) && 
                        IsForLiveMonitoring)
                {
                    fileToContentType.Add(comparisonDetailsFile, comparisonResultDesc.FullName);
                }

                // In mismatches-only mode the description file is fetched here only for JSON
                // details, whose dialogs all read it; for XML details the format is not known yet,
                // so it is fetched below once the details have been read.
                if (!comparisonDesc.Exists && (!comparisonDetailsFile.EndsWith(".xml") ||
                    !GlobalConfigs.toolbarInfo.IsMismatchesOnly) && IsForLiveMonitoring)
                {
                    fileToContentType.Add(comparisonDesc.Name, comparisonDesc.FullName);
                }

                // Left, right and matching definition paths are kept in variables named for total,
                // matched and unmatched records and passed to the grid dialogs in that order; all
                // three stay null unless every lookup below succeeds.
                string totalRecordsDescFilePath = null;
                string matchedRecordsDescFilePath = null;
                string unmatchedRecordsDescFilePath = null;
                // All three outer maps must hold the test case and all three inner maps the same
                // key. If any one lacks it, no definition file is used and isItoO stays false.
                if (LeftDatasetDefinitionName.ContainsKey(testCaseName) && RightDatasetDefinitionName.ContainsKey(testCaseName) && MatchingDefinitionName.ContainsKey(testCaseName))
                {
                    Dictionary<string, string> leftDatasetDefinitionsByFileName = LeftDatasetDefinitionName[testCaseName];
                    Dictionary<string, string> rightDatasetDefinitionsByFileName = RightDatasetDefinitionName[testCaseName];
                    Dictionary<string, string> matchingDefinitionsByFileName = MatchingDefinitionName[testCaseName];
                    if (leftDatasetDefinitionsByFileName.ContainsKey(comparisonIDPresents ? сomparisonID : comparisonDesc.Name) && 
                        rightDatasetDefinitionsByFileName.ContainsKey(comparisonIDPresents ? сomparisonID: comparisonDesc.Name) && 
                        matchingDefinitionsByFileName.ContainsKey(comparisonIDPresents ? сomparisonID : comparisonDesc.Name))
                    {
                        //left dataset
                        FileInfo leftDatasetDefinitionFile = new FileInfo(Path.Combine(comparisonDesc.DirectoryName, leftDatasetDefinitionsByFileName[comparisonIDPresents ? сomparisonID: comparisonDesc.Name] + ".json"));
                        // The full path is recorded even when the file is missing; the file name
                        // is the mapped base name with ".json" appended.
                        totalRecordsDescFilePath = leftDatasetDefinitionFile.FullName;
                        if (!leftDatasetDefinitionFile.Exists)
                        {
                            // Definition files are queued whether or not IsForLiveMonitoring is
                            // set, unlike the details and description files.
                            fileToContentType.Add(leftDatasetDefinitionFile.Name, leftDatasetDefinitionFile.FullName);
                        }
                        //right dataset
                        FileInfo rightDatasetDefinitionFile = new FileInfo(Path.Combine(comparisonDesc.DirectoryName, rightDatasetDefinitionsByFileName[comparisonIDPresents ? сomparisonID: comparisonDesc.Name] + ".json"));
                        matchedRecordsDescFilePath = rightDatasetDefinitionFile.FullName;
                        // A name already queued is skipped, since Dictionary.Add throws on a
                        // duplicate key, for example when left and right map to the same
                        // definition.
                        if (!rightDatasetDefinitionFile.Exists && !fileToContentType.ContainsKey(rightDatasetDefinitionFile.Name))
                        {
                            fileToContentType.Add(rightDatasetDefinitionFile.Name, rightDatasetDefinitionFile.FullName);
                        }
                        //match definition file
                        FileInfo matchingDefinitionFile = new FileInfo(Path.Combine(comparisonDesc.DirectoryName, matchingDefinitionsByFileName[comparisonIDPresents ? сomparisonID: comparisonDesc.Name] + ".json"));
                        unmatchedRecordsDescFilePath = matchingDefinitionFile.FullName;
                        // Set even when the definition files still have to be downloaded, since
                        // their paths are now known.
                        isItoO = true;
                        if (!matchingDefinitionFile.Exists && !fileToContentType.ContainsKey(matchingDefinitionFile.Name))
                        {
                            fileToContentType.Add(matchingDefinitionFile.Name, matchingDefinitionFile.FullName);
                        }
                    }
                }
                // One batch download for everything queued so far; nothing is fetched when the
                // queue is empty.
                if (fileToContentType.Count > 0)
                {
                    // With the file-operations API the files are fetched by run correlation ID,
                    // and the out values are not used here; otherwise they are downloaded from
                    // this run's folder under the results storage location.
                    if (Configs.IsVersionSupportsFileOperationsAPI())
                    {
                        string locatedFolder;
                        string errorMessage;
                        int? fileCount;
                        Utils.GetFilesForRunByListAndSaveBackground(RunCorrelationId, fileToContentType, true, out locatedFolder, out errorMessage, out fileCount, 600000, 1, true);
                    }
                    else
                    {
                        Utils.DownloadAndSaveFiles(Configs.resultsStorageLocation + RemoteFolderName + "/", fileToContentType);
                    }
                }

                // The test case's mismatches profile is read from the path its results name (the
                // latest revision of this comparison) before its first comparison opens.
                if (!MismatchesProfiles.ContainsKey(testCaseName))
                {
                    // Without a known profile path an empty profile is used; otherwise the latest
                    // profile is applied onto a fresh empty one. This runs once per test case, and
                    // later comparisons reuse the stored entry.
                    setMismatchesProfile(testCaseName, !TestCaseToMismatchesProfilePath.ContainsKey(testCaseName) ? new MismatchesProfile() :
                        Utils.ApplyLatestProfile(new MismatchesProfile(), new MismatchesProfile(), Configs.GetResultsURL("", true), TestCaseToMismatchesProfilePath[testCaseName], RunCorrelationId, testCaseName, сomparisonID, true, false));
                }

                bool hasLeftDuplicateRecords = false;
                // Stays null if the XML workflow finds no metrics for this comparison. The grid,
                // tag-value and delimited dialogs read its FullName, so they need the metrics to
                // be found.
                FileInfo fileToCompare = null;
                // The branch is chosen by the details file's extension: .xml takes this path, and
                // anything else is treated as the JSON summary workflow below.
                if (comparisonResultDesc.Name.EndsWith(".xml")) //current workflow - deprecated
                {
                    XmlDocument additionalComparisonDoc = new XmlDocument();
                    // The whole details document is loaded once and later handed to the two-sided
                    // and JSON dialogs as it is.
                    additionalComparisonDoc.LoadXml(File.ReadAllText(comparisonResultDesc.FullName));

                    // Finds this comparison's metrics element by comparison ID and left file ID. A
                    // null result leaves objectType at XML and fileToCompare null.
                    XmlElement comparisonMetrics = Utils.getComparisonStatusForComparisonID(сomparisonID, leftFileID, additionalComparisonDoc);
                    if (comparisonMetrics != null)
                    {
                        XmlNodeList formatNode = comparisonMetrics.GetElementsByTagName("format");
                        if (formatNode.Count == 1)
                        {
                            // The match is case-insensitive, so "TagValue" and "TAGVALUE" both
                            // give TAGVALUE; a missing, repeated or unknown format node keeps the
                            // XML default.
                            string fileFormat = formatNode[0].InnerText.ToLower();
                            if (fileFormat.Equals("tagvalue"))
                            {
                                objectType = Utils.ObjectType.TAGVALUE;
                            }
                            else if (fileFormat.Equals("delimited"))
                            {
                                objectType = Utils.ObjectType.DELIMITED;
                            }
                            else if (fileFormat.Equals("xml"))
                            {
                                objectType = Utils.ObjectType.XML;
                            }
                            else if (fileFormat.Equals("xmldbapi"))
                            {
                                objectType = Utils.ObjectType.XMLDBAPI;
                            }
                            else if (fileFormat.Equals("json"))
                            {
                                objectType = Utils.ObjectType.JSON;
                            }
                        }

                        hasLeftDuplicateRecords = additionalComparisonDoc.GetElementsByTagName("leftDuplicateRecords").Count > 0;

                        // Every listed format takes the same path. XMLDBAPI has no case, so for it
                        // fileToCompare stays null and no data file is fetched.
                        switch (objectType)
                        {
                            case Utils.ObjectType.JSON:
                            case Utils.ObjectType.DELIMITED:
                            case Utils.ObjectType.XML:
                            case Utils.ObjectType.TAGVALUE:
                                {
                                    string originalFileName = null;
                                    // originalFileName stays null unless exactly one name node
                                    // exists.
                                    XmlNodeList nameNodes = comparisonMetrics.GetElementsByTagName("name");
                                    if (nameNodes.Count == 1)
                                    {
                                        originalFileName = nameNodes[0].InnerText;
                                    }

                                    // This overwrites the comparisonType argument when exactly one
                                    // comparisonType node is present; otherwise the caller's value
                                    // is kept and decides the folder layout below.
                                    nameNodes = comparisonMetrics.GetElementsByTagName("comparisonType");
                                    if (nameNodes.Count == 1)
                                    {
                                        comparisonType = nameNodes[0].InnerText.ToLower();
                                        // Two values become folder names: "FILE_TO_FILE" turns
                                        // into "baseline" and "ITOO" into "dataset"; other values
                                        // pass through lower-cased.
                                        comparisonType = comparisonType == "file_to_file" ? "baseline" : comparisonType == "itoo" ? "dataset" : comparisonType;
                                    }
                                    // Example: type "baseline", test case "T1" and name "out.xml"
                                    // give <descDir>\baseline\T1\out.xml; with an empty type, a
                                    // name "sub/out.xml" gives <descDir>\sub\out.xml.
                                    fileToCompare = !string.IsNullOrEmpty(comparisonType) ?
                                        new FileInfo(Path.Combine(comparisonDesc.DirectoryName, comparisonType, testCaseName, originalFileName)) :
                                        new FileInfo(Path.Combine(comparisonDesc.DirectoryName, originalFileName.Replace('/', '\\')));
                                    // The local folder is created before the download so the file
                                    // can be saved into it; this happens only in live monitoring.
                                    if (!fileToCompare.Exists && IsForLiveMonitoring)
                                    {
                                        fileToCompare.Directory.Create();

                                        // A fresh queue holds only the data file, since the
                                        // earlier batch has already been handled.
                                        fileToContentType = new Dictionary<string, string>();
                                        fileToContentType.Add(fileToCompare.Name, fileToCompare.FullName);
                                        if (Configs.IsVersionSupportsFileOperationsAPI())
                                        {
                                            string locatedFolder;
                                            string errorMessage;
                                            int? fileCount;
                                            // Keys are rewritten to remote relative paths: for
                                            // type "baseline" and test case "T1", "out.xml"
                                            // becomes "baseline/T1/out.xml"; with no type, the
                                            // folder part of originalFileName, including its
                                            // trailing slash, is prefixed. The local target path
                                            // is unchanged.
                                            Utils.GetFilesForRunByListAndSaveBackground(RunCorrelationId, fileToContentType.ToDictionary(kvp => (!string.IsNullOrEmpty(comparisonType) ? comparisonType + "/" + testCaseName + "/" : originalFileName.Contains('/') ? originalFileName.Substring(0, originalFileName.LastIndexOf('/') + 1) : string.Empty) + kvp.Key, fileToDownload => fileToDownload.Value), true, out locatedFolder, out errorMessage, out fileCount, 600000, 1, true);
                                        }
                                        else
                                        {
                                            // Same remote folder as the API branch, built under
                                            // this run's folder: "/baseline/T1" plus "/", or the
                                            // name's folder without its trailing slash plus "/".
                                            Utils.DownloadAndSaveFiles(Configs.resultsStorageLocation + RemoteFolderName + (!string.IsNullOrEmpty(comparisonType) ? "/" + comparisonType + "/" + testCaseName : originalFileName.Contains('/') ? "/" + originalFileName.Substring(0, originalFileName.LastIndexOf('/')) : string.Empty) + "/", fileToContentType);
                                        }
                                    }
                                }
                                break;
                        }
                    }

                    // Only the two-sided XML dialog does without the description file in
                    // mismatches-only mode; for every other dialog it is fetched now.
                    if (GlobalConfigs.toolbarInfo.IsMismatchesOnly && !comparisonDesc.Exists && ((objectType != Utils.ObjectType.XML && objectType != Utils.ObjectType.XMLDBAPI) || isItoO) && IsForLiveMonitoring)
                    {
                        // Only the description file goes into this second batch.
                        fileToContentType = new Dictionary<string, string>();
                        fileToContentType.Add(comparisonDesc.Name, comparisonDesc.FullName);
                        if (Configs.IsVersionSupportsFileOperationsAPI())
                        {
                            string locatedFolder;
                            string errorMessage;
                            int? fileCount;
                            Utils.GetFilesForRunByListAndSaveBackground(RunCorrelationId, fileToContentType, true, out locatedFolder, out errorMessage, out fileCount, 600000, 1, true);
                        }
                        else
                        {
                            Utils.DownloadAndSaveFiles(Configs.resultsStorageLocation + RemoteFolderName + "/", fileToContentType);
                        }
                    }

                    // For XML and XMLDBAPI, isItoO decides: with all three definitions known the
                    // grid dialog gets paths and metrics, and otherwise the two-sided dialog gets
                    // the unprefixed local path and the whole details document.
                    if (objectType == Utils.ObjectType.XML || objectType == Utils.ObjectType.XMLDBAPI)
                    {
                        if (isItoO)
                        {
                            // The older full dialog is not part of the program: the newer grid
                            // dialog shows the records with or without left-side duplicates.
                            comparisonDialog = new XMLGridComparisonDialogFullNew(RunCorrelationId, testCaseName, сomparisonID, fileToCompare.FullName, comparisonDesc.FullName, Path.Combine(Path.GetDirectoryName(comparisonDesc.FullName), "testplan-results-summary.json"), totalRecordsDescFilePath, matchedRecordsDescFilePath, unmatchedRecordsDescFilePath, comparisonMetrics, MismatchesProfiles[testCaseName], NewMismatchesProfiles[testCaseName], GlobalConfigs.toolbarInfo.IsMismatchesOnly, this.CanUserApprove);
                        }
                        else
                        {
                            comparisonDialog = new TwoSidedXmlComparisonDialog(сomparisonID, new Uri(filePath).LocalPath, additionalComparisonDoc, MismatchesProfiles[testCaseName], NewMismatchesProfiles[testCaseName], false, GlobalConfigs.toolbarInfo.IsMismatchesOnly, objectType);
                        }
                    }
                    else if (objectType == Utils.ObjectType.TAGVALUE)
                    {
                        string summaryContents = File.ReadAllText(comparisonDesc.FullName);
                        comparisonDialog = new TagValueComparisonGridDialog(RunCorrelationId, testCaseName, сomparisonID, fileToCompare.FullName, comparisonDesc.FullName, Path.Combine(Path.GetDirectoryName(comparisonDesc.FullName), "testplan-results-summary.json"), totalRecordsDescFilePath, matchedRecordsDescFilePath, unmatchedRecordsDescFilePath, comparisonMetrics, MismatchesProfiles[testCaseName], NewMismatchesProfiles[testCaseName], GlobalConfigs.toolbarInfo.IsMismatchesOnly, CanUserApprove);
                    }
                    else if (objectType == Utils.ObjectType.DELIMITED)
                    {
                        // Takes the same path and profile arguments as the tag-value dialog, with
                        // the metrics element from the details document.
                        comparisonDialog = new DelimitedComparisonMultiRowDialog(RunCorrelationId, testCaseName, сomparisonID, fileToCompare.FullName, comparisonDesc.FullName, Path.Combine(Path.GetDirectoryName(comparisonDesc.FullName), "testplan-results-summary.json"), totalRecordsDescFilePath, matchedRecordsDescFilePath, unmatchedRecordsDescFilePath, comparisonMetrics, MismatchesProfiles[testCaseName], NewMismatchesProfiles[testCaseName], GlobalConfigs.toolbarInfo.IsMismatchesOnly, CanUserApprove);
                    }
                    else if (objectType == Utils.ObjectType.JSON)
                    {
                        // The JSON dialog here gets the details document rather than the
                        // definition paths.
                        comparisonDialog = new JSONDoublePaneComparisonDialog(сomparisonID, fileToCompare.FullName, comparisonDesc.FullName, additionalComparisonDoc, MismatchesProfiles[testCaseName], NewMismatchesProfiles[testCaseName]);
                    }
                    else
                    {
                        // Thrown inside the try, so the outer handler reports it instead of
                        // letting it reach the caller.
                        throw new Exception("Displaying of comparison results for format '" + objectType + "' is not supported");
                    }
                    // Runs whenever the dialog raises its apply event, after this method has
                    // returned, and captures testCaseName and comparisonDialog. With a known
                    // profile path the pending edits are merged and uploaded; without one the user
                    // saves the whole pending profile as a local .cfg file.
                    comparisonDialog.onApplyPressed += delegate (string targetFileID, bool reportSuccess)
                    {
                        if (TestCaseToMismatchesProfilePath.ContainsKey(testCaseName))
                        {
                            string mismatchesProfilePath = TestCaseToMismatchesProfilePath[testCaseName];
                            // The flag passed tells the merge whether the dialog implements
                            // IMultiComparisonResultsDialog.
                            Utils.MergeAndUploadProfile(NewMismatchesProfiles[testCaseName], Configs.GetResultsURL("", true), mismatchesProfilePath, RunCorrelationId, testCaseName, targetFileID, comparisonDialog is IMultiComparisonResultsDialog, reportSuccess);
                            // Called only after the merge and upload call returns, with the same
                            // targetFileID.
                            NewMismatchesProfiles[testCaseName].Delete(targetFileID);
                        }
                        else
                        {
                            // Fallback when the test case has no remote profile path: the pending
                            // profile can still be kept in a local file.
                            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                            dlg.Title = "Save Profile";
                            dlg.InitialDirectory = (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\eis\regression_tool/").Replace('/', '\\');
                            dlg.CheckPathExists = true;
                            dlg.Filter = "Profile file (*.cfg)|*.cfg";

                            bool result = false;
                            // The save dialog must be shown on the UI thread; Invoke blocks until
                            // the user closes it, so result is set before it is read below.
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                result = dlg.ShowDialog(SolmeNex.Core.Utils.ActiveWindow) == true;
                            }));

                            if (result)
                            {
                                try
                                {
                                    // Writes the profile's ToString text; a failure is shown to
                                    // the user rather than rethrown.
                                    File.WriteAllText(dlg.FileName, NewMismatchesProfiles[testCaseName].ToString());
                                }
                                catch (Exception ex)
                                {
                                    TaskDialogInterop.TaskDialogOptions options = new TaskDialogInterop.TaskDialogOptions
                                    {
                                        CustomButtons = new string[] { "&OK" },
                                        Content = "Error occurred while saving profile. Reason: " + ex.Message,
                                        Owner = SolmeNex.Core.Utils.ActiveWindow,
                                        Title = "Error Saving Profile",
                                        MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Error
                                    };

                                    // Errors while showing the error dialog are swallowed, so the
                                    // handler does not throw back into the dialog.
                                    try
                                    {
                                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            TaskDialogInterop.TaskDialog.Show(options);
                                        }));
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                    };

                    // Only multi-comparison dialogs can ask for the latest profile. The handler
                    // replaces the dialog's profile through the ref parameter when a profile path
                    // is known, and leaves it unchanged otherwise.
                    if (comparisonDialog is IMultiComparisonResultsDialog)
                    {
                        IMultiComparisonResultsDialog multiComparisonResultsDialog = comparisonDialog as IMultiComparisonResultsDialog;
                        multiComparisonResultsDialog.onApplyLatestProfile += delegate (string targetFileID, ref MismatchesProfile currentProfile)
                        {
                            if (TestCaseToMismatchesProfilePath.ContainsKey(testCaseName))
                            {
                                string mismatchesProfilePath = TestCaseToMismatchesProfilePath[testCaseName];
                                // The dialog's current profile and the pending edits go in, and
                                // the returned profile becomes the dialog's current one.
                                currentProfile = Utils.ApplyLatestProfile(currentProfile, NewMismatchesProfiles[testCaseName], Configs.GetResultsURL("", true), mismatchesProfilePath, RunCorrelationId, testCaseName, targetFileID, true, false);
                            }
                        };
                    }
                }
                else //new workflow which should be default
                {
                    // The summary file is expected beside the description file and must parse as a
                    // JSON object; its entry for this test case and comparison supplies the format
                    // and comparison type.
                    string testSummaryPath = Path.Combine(Path.GetDirectoryName(comparisonDesc.FullName), "testplan-results-summary.json");
                    JObject testSummaryObject = JObject.Parse(File.ReadAllText(testSummaryPath));
                    JObject comparisonResultMetrics = Utils.getSummaryObjectForComparison(testSummaryObject, testCaseName, сomparisonID, null, comparisonDesc.Name);
                    // Only exact lowercase values match here, unlike the XML workflow's ToLower,
                    // and there is no xmldbapi mapping, so any other value keeps XML.
                    string objectTypeAsString = (string)comparisonResultMetrics["format"];
                    if (objectTypeAsString == "tagvalue")
                    {
                        objectType = Utils.ObjectType.TAGVALUE;
                    }
                    else if (objectTypeAsString == "delimited")
                    {
                        objectType = Utils.ObjectType.DELIMITED;
                    }
                    else if (objectTypeAsString == "xml")
                    {
                        objectType = Utils.ObjectType.XML;
                    }
                    else if (objectTypeAsString == "json")
                    {
                        objectType = Utils.ObjectType.JSON;
                    }
                    string summaryComparisonType = null;
                    // The JObject indexer returns null for a missing property, so the type is
                    // optional; without it the flat folder layout below is used.
                    if (comparisonResultMetrics["comparisonType"] != null)
                    {
                        summaryComparisonType = ((string)comparisonResultMetrics["comparisonType"]).ToLower();
                        // Same renaming as the XML workflow: "FILE_TO_FILE" becomes "baseline" and
                        // "ITOO" becomes "dataset".
                        summaryComparisonType = summaryComparisonType == "file_to_file" ? "baseline" : summaryComparisonType == "itoo" ? "dataset" : summaryComparisonType;
                    }
                    // Same folder layout as the XML workflow, but the file name comes from the
                    // leftFileID argument rather than from a name node.
                    fileToCompare = !string.IsNullOrEmpty(summaryComparisonType) ?
                                       new FileInfo(Path.Combine(comparisonDesc.DirectoryName, summaryComparisonType, testCaseName, leftFileID)) :
                                       new FileInfo(Path.Combine(comparisonDesc.DirectoryName, leftFileID.Replace('/', '\\')));
                    if (!fileToCompare.Exists && IsForLiveMonitoring)
                    {
                        fileToCompare.Directory.Create();

                        // A fresh queue holds only the data file, separate from the earlier batch.
                        fileToContentType = new Dictionary<string, string>();
                        fileToContentType.Add(fileToCompare.Name, fileToCompare.FullName);
                        if (Configs.IsVersionSupportsFileOperationsAPI())
                        {
                            string locatedFolder;
                            string errorMessage;
                            int? fileCount;
                            // Same key rewriting as the XML workflow, using leftFileID: type
                            // "dataset" with test case "T1" turns "a.csv" into "dataset/T1/a.csv".
                            Utils.GetFilesForRunByListAndSaveBackground(RunCorrelationId, fileToContentType.ToDictionary(kvp => (!string.IsNullOrEmpty(summaryComparisonType) ? summaryComparisonType + "/" + testCaseName + "/" : leftFileID.Contains('/') ? leftFileID.Substring(0, leftFileID.LastIndexOf('/') + 1) : string.Empty) + kvp.Key, fileToDownload => fileToDownload.Value), true, out locatedFolder, out errorMessage, out fileCount, 600000, 1, true);
                        }
                        else
                        {
                            // Plain-download counterpart of the call above, with the folder part
                            // of leftFileID used when there is no type.
                            Utils.DownloadAndSaveFiles(Configs.resultsStorageLocation + RemoteFolderName + (!string.IsNullOrEmpty(summaryComparisonType) ? "/" + summaryComparisonType + "/" + testCaseName : leftFileID.Contains('/') ? "/" + leftFileID.Substring(0, leftFileID.LastIndexOf('/')) : string.Empty) + "/", fileToContentType);
                        }
                    }

                    // Every dialog here gets the details file path instead of a parsed metrics
                    // element, and XML always uses the grid dialog, whether or not isItoO is set.
                    if (objectType == Utils.ObjectType.XML)
                    {
                        comparisonDialog = new XMLGridComparisonDialogFullNew(RunCorrelationId, testCaseName, сomparisonID, fileToCompare.FullName, comparisonDesc.FullName, Path.Combine(Path.GetDirectoryName(comparisonDesc.FullName), "testplan-results-summary.json"), totalRecordsDescFilePath, matchedRecordsDescFilePath, unmatchedRecordsDescFilePath, comparisonResultDesc.FullName, MismatchesProfiles[testCaseName], NewMismatchesProfiles[testCaseName], GlobalConfigs.toolbarInfo.IsMismatchesOnly, CanUserApprove);
                    }
                    else if (objectType == Utils.ObjectType.TAGVALUE)
                    {
                        comparisonDialog = new TagValueComparisonGridDialog(RunCorrelationId, testCaseName, сomparisonID, fileToCompare.FullName, comparisonDesc.FullName, Path.Combine(Path.GetDirectoryName(comparisonDesc.FullName), "testplan-results-summary.json"), totalRecordsDescFilePath, matchedRecordsDescFilePath, unmatchedRecordsDescFilePath, comparisonResultDesc.FullName, MismatchesProfiles[testCaseName], NewMismatchesProfiles[testCaseName], GlobalConfigs.toolbarInfo.IsMismatchesOnly, CanUserApprove);
                    }
                    else if (objectType == Utils.ObjectType.DELIMITED)
                    {
                        comparisonDialog = new DelimitedComparisonMultiRowDialog(RunCorrelationId, testCaseName, сomparisonID, fileToCompare.FullName, comparisonDesc.FullName, Path.Combine(Path.GetDirectoryName(comparisonDesc.FullName), "testplan-results-summary.json"), totalRecordsDescFilePath, matchedRecordsDescFilePath, unmatchedRecordsDescFilePath, comparisonResultDesc.FullName, MismatchesProfiles[testCaseName], NewMismatchesProfiles[testCaseName], GlobalConfigs.toolbarInfo.IsMismatchesOnly, CanUserApprove);
                    }
                    else if (objectType == Utils.ObjectType.JSON)
                    {
                        // JSON uses the grid dialog with the same arguments as the others, not the
                        // double-pane dialog of the XML workflow.
                        comparisonDialog = new JSONGridComparisonDialog(RunCorrelationId, testCaseName, сomparisonID, fileToCompare.FullName, comparisonDesc.FullName, Path.Combine(Path.GetDirectoryName(comparisonDesc.FullName), "testplan-results-summary.json"), totalRecordsDescFilePath, matchedRecordsDescFilePath, unmatchedRecordsDescFilePath, comparisonResultDesc.FullName, MismatchesProfiles[testCaseName], NewMismatchesProfiles[testCaseName], GlobalConfigs.toolbarInfo.IsMismatchesOnly, CanUserApprove);
                    }
                    else
                    {
                        throw new Exception("Displaying of comparison results for format '" + objectType + "' is not supported");
                    }

                    // Same logic as the XML workflow's apply handler; the pending profile is
                    // fetched once and then both merged and cleared.
                    comparisonDialog.onApplyPressed += delegate (string targetFileID, bool reportSuccess)
                    {
                        if (TestCaseToMismatchesProfilePath.ContainsKey(testCaseName))
                        {
                            string mismatchesProfilePath = TestCaseToMismatchesProfilePath[testCaseName];
                            MismatchesProfile thisProfile = NewMismatchesProfiles[testCaseName];
                            Utils.MergeAndUploadProfile(thisProfile, Configs.GetResultsURL("", true), mismatchesProfilePath, RunCorrelationId, testCaseName, targetFileID, comparisonDialog is IMultiComparisonResultsDialog, reportSuccess);
                            thisProfile.Delete(targetFileID);
                        }
                        else
                        {
                            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                            dlg.Title = "Save Profile";
                            dlg.InitialDirectory = (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\eis\regression_tool/").Replace('/', '\\');
                            dlg.CheckPathExists = true;
                            dlg.Filter = "Profile file (*.cfg)|*.cfg";

                            bool result = false;
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                result = dlg.ShowDialog(SolmeNex.Core.Utils.ActiveWindow) == true;
                            }));

                            if (result)
                            {
                                try
                                {
                                    File.WriteAllText(dlg.FileName, NewMismatchesProfiles[testCaseName].ToString());
                                }
                                catch (Exception ex)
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
                                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            TaskDialogInterop.TaskDialog.Show(options);
                                        }));
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                    };

                    // Same refresh wiring as in the XML workflow.
                    if (comparisonDialog is IMultiComparisonResultsDialog)
                    {
                        IMultiComparisonResultsDialog multiComparisonResultsDialog = comparisonDialog as IMultiComparisonResultsDialog;
                        multiComparisonResultsDialog.onApplyLatestProfile += delegate (string targetFileID, ref MismatchesProfile currentProfile)
                        {
                            if (TestCaseToMismatchesProfilePath.ContainsKey(testCaseName))
                            {
                                string mismatchesProfilePath = TestCaseToMismatchesProfilePath[testCaseName];
                                currentProfile = Utils.ApplyLatestProfile(currentProfile, NewMismatchesProfiles[testCaseName], Configs.GetResultsURL("", true), mismatchesProfilePath, RunCorrelationId, testCaseName, targetFileID, true, false);
                            }
                        };
                    }
                }

                // Runs on the UI thread. Tabs are matched by their string header, so reopening the
                // same comparison ID selects the existing tab, and the dialog built above is then
                // neither shown nor loaded.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    string tabHeader = "Comparison Results for " + сomparisonID;
                    bool tabFound = false;
                    foreach (TabItem item in TabControl.Items)
                    {
                        // Headers that are TextBlocks are skipped because the string cast below
                        // would fail for them.
                        if (item.Header is TextBlock)
                            continue;
                        var header = ((string)item.Header);
                        if (header.Equals(tabHeader))
                        {
                            TabControl.SelectedItem = item;
                            tabFound = true;
                            break;
                        }
                    }
                    if (!tabFound)
                    {
                        // FindResource throws if the "TabHeader" resource cannot be found, and
                        // that error is reported by the outer catch.
                        TabItem tab = new TabItem { Header = tabHeader, Content = comparisonDialog, HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate };
                        TabControl.Items.Add(tab);
                        TabControl.SelectedItem = tab;

                        // Results are loaded only for a newly added tab, after it has been
                        // selected.
                        comparisonDialog.loadResults();
                    }
                }));
            }
            catch (Exception ex)
            {
                // The report goes through the dispatcher, and any failure there is swallowed, so
                // the method does not throw.
                try
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        SolmeNex.Core.Utils.ReportException("Failed to open comparison results. Reason: " + ex.Message, null);
                    }));
                }
                catch { }
            }
        }

        public abstract void setComparisonDetails(string testCaseName, Dictionary<string, string> comparisonDetailFilesByFileName, Dictionary<string, string> leftDatasetDefinitions, Dictionary<string, string> rightDatasetDefinitions, Dictionary<string, string> matchingDefinitions);

        public abstract void setJIRALink(string testCaseName, JiraLink jiraLink, string testCaseDescription);

        /// <summary>
        /// Maps a test case to a map from comparison ID, or description file name, to its details
        /// file name; read by ConfigureComparison.
        /// </summary>
        public abstract Dictionary<string, Dictionary<string, string>> TestCaseToComparisonDetailsName { get; }

        /// <summary>
        /// When false, ConfigureComparison fetches no details, description or data files, only the
        /// dataset definition files.
        /// </summary>
        public abstract bool IsForLiveMonitoring { get; }

        /// <summary>
        /// Passed on as the last argument of the grid dialogs.
        /// </summary>
        public abstract bool CanUserApprove { get; }

        /// <summary>
        /// Same two-level shape as TestCaseToComparisonDetailsName, but the values are base names
        /// to which ".json" is appended.
        /// </summary>
        public abstract Dictionary<string, Dictionary<string, string>> LeftDatasetDefinitionName { get; }
        public abstract Dictionary<string, Dictionary<string, string>> RightDatasetDefinitionName { get; }
        public abstract Dictionary<string, Dictionary<string, string>> MatchingDefinitionName { get; }

        /// <summary>
        /// Supplies the storage location, the results URL and the check for file-operations API
        /// support.
        /// </summary>
        public abstract Configs Configs { get; }

        /// <summary>
        /// Appended to the storage location to form the run's remote folder for plain downloads.
        /// </summary>
        public abstract string RemoteFolderName { get; }

        public abstract string CorrelationId { get; }

        /// <summary>
        /// Identifies the run for API downloads, profile calls and the grid dialogs.
        /// </summary>
        public abstract string RunCorrelationId { get; }

        /// <summary>
        /// Hosts the comparison tabs; new tabs take its "TabHeader" template.
        /// </summary>
        public abstract TabControl TabControl { get; }

        /// <summary>
        /// Per test case, the profile the dialogs open with; it is filled on demand through
        /// setMismatchesProfile.
        /// </summary>
        public abstract Dictionary<string, MismatchesProfile> MismatchesProfiles { get; }

        /// <summary>
        /// Pending edits per test case; ConfigureComparison indexes it without a check, so an entry
        /// must exist for each test case whose comparison is opened.
        /// </summary>
        public abstract Dictionary<string, MismatchesProfile> NewMismatchesProfiles { get; }

        /// <summary>
        /// When a test case has an entry, profiles are loaded from and uploaded to that path;
        /// otherwise edits are saved to a local file the user chooses.
        /// </summary>
        public abstract Dictionary<string, string> TestCaseToMismatchesProfilePath { get; }



        #endregion
    }

}
