using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RegressionTool.Editors.TestSuites
{
    public class TestSuiteSummary : NotifyPropertyChangedHelper
    {
        #region Class data members

        // indiciates whether this test suite summary is read-only (from configuration)
        private bool isReadOnly = false;

        /// <summary>
        /// This is a plain List, so adding or removing items notifies nobody. Replace the whole
        /// list through the property to refresh bindings.
        /// </summary>
        private List<TestCaseSummary> testCasesAvailable = new List<TestCaseSummary>();

        private ObservableCollection<TestCaseSummary> testCasesIncluded = new ObservableCollection<TestCaseSummary>();
        private ObservableCollection<TestCaseSummary> filteredTestCasesAvailable = new ObservableCollection<TestCaseSummary>();

        // the ID
        private string id;

        // the description
        private string description;

        // the user ID
        private string userID;

        // the date when this test suite was modified
        private string dateModified;

        // the maximum number of routes that can be executined in parallel
        private int maxParallelRoutes;

        // the type of test suite (shared or personal).  Only shared test suites can be run from the command line
        private TestSuiteTypeEnum type;

        private JiraLink _JiraLink;

        private TestSuiteCategory _Category;

        #endregion

        #region Properties

        /// <summary>
        /// gets or sets the ID property
        /// </summary>
        public string ID
        {
            get { return id; }
            set
            {
                if (value != id)
                {
                    id = value;
                    NotifyPropertyChanged("ID");
                }
            }
        }

        /// <summary>
        /// gets or sets the description property
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                if (value != description)
                {
                    description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public string Category
        {
            get { return Utils.GetDescription<TestSuiteCategory>(_Category); }
            set
            {
                TestSuiteCategory _cat;
                // This matches enum member names ignoring case, and also accepts numeric strings.
                // A null or unmatched value leaves the default category, which is still assigned
                // and notified.
                Enum.TryParse(value, true, out _cat);
                _Category = _cat;
                NotifyPropertyChanged("Category");
            }
        }
        /// <summary>
        /// Gets or sets the location in source control where all the data files reside.
        /// </summary>
        public ISourceControlLink SourceControlLink { get; set; }

        /// <summary>
        /// Gets or sets the link to the storage of the data files.
        /// </summary>
        public IDataFilesStorageLink DataFilesStorageLink { get; set; }

        public JiraLink JiraLink
        {
            get { return _JiraLink; }
            set { if (value != _JiraLink) { _JiraLink = value; NotifyPropertyChanged("JiraLink"); } }
        }

        /// <summary>
        /// gets or sets the UserID that contains this artefact
        /// </summary>
        public string UserID
        {
            get { return userID; }
            set
            {
                if (value != userID)
                {
                    userID = value;
                    NotifyPropertyChanged("UserID");
                }
            }
        }

        /// <summary>
        /// gets or sets the dateModified property as string
        /// </summary>
        public string DateModified
        {
            get { return dateModified; }
            set
            {
                if (value != dateModified)
                {
                    dateModified = value;
                    NotifyPropertyChanged("DateModified");
                }
            }
        }

        /// <summary>
        /// gets the dateModified property as date
        /// </summary>
        public DateTime DateModifiedDateTime
        {
            // The text must match month/day/year with a 24-hour clock under the invariant culture.
            // A null or differently shaped DateModified throws instead of returning a default.
            get { return System.DateTime.ParseExact(DateModified, "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// gets or sets whether this test suite summary is read-only (from configuration)
        /// </summary>
        public bool IsReadOnly
        {
            // Only shared suites can be read-only; a personal suite always reports false, whatever
            // was stored.
            get { return Type == TestSuiteTypeEnum.Shared ? isReadOnly : false; }
            set
            {
                // Setting this on a personal suite stores false, so switching Type to Shared
                // afterwards does not bring back an earlier true.
                isReadOnly = Type == TestSuiteTypeEnum.Shared ? value : false;
                NotifyPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// gets or sets the the type of test suite (shared or personal).
        /// </summary>
        /// <remarks>Only shared test suites can be run from the command line</remarks>
        public TestSuiteTypeEnum Type
        {
            get { return type; }
            set
            {
                // Changing Type raises no notification for IsReadOnly, even though that property
                // depends on it.
                if (!value.Equals(type))
                {
                    type = value;
                    NotifyPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of routes that can be executed in parallel
        /// </summary>
        public int MaxParallelRoutes
        {
            // An unset, zero, negative or over-20 value reads as 20 and is stored back without
            // notification. For example, 0 or 25 reads as 20, while 5 stays 5.
            get
            {
                //Default maxParallelRoutes to 20
                if (maxParallelRoutes <= 0 || maxParallelRoutes > 20)
                {
                    maxParallelRoutes = 20;
                }

                return maxParallelRoutes;
            }
            set
            {
                // Any value is stored here; the range is only enforced when reading.
                maxParallelRoutes = value;
                NotifyPropertyChanged("MaxParallelRoutes");
            }
        }

        /// <summary>
        /// gets or sets the list of test cases for this test suite
        /// </summary>
        public List<TestCaseSummary> TestCasesAvailable
        {
            get { return testCasesAvailable; }
            set
            {
                // Every assignment notifies, even the same instance or null.
                testCasesAvailable = value;
                NotifyPropertyChanged("TestCasesAvailable");
            }
        }

        /// <summary>
        /// gets or sets the list of test cases for this test suite
        /// </summary>
        public ObservableCollection<TestCaseSummary> FilteredTestCasesAvailable
        {
            get { return filteredTestCasesAvailable; }
            set
            {
                filteredTestCasesAvailable = value;
                NotifyPropertyChanged("FilteredTestCasesAvailable");
            }
        }

        /// <summary>
        /// gets or sets the list of test cases for this test suite
        /// </summary>
        public ObservableCollection<TestCaseSummary> TestCasesIncluded
        {
            get { return testCasesIncluded; }
            set
            {
                testCasesIncluded = value;
                NotifyPropertyChanged("TestCasesIncluded");
            }
        }
        #endregion

        #region Constructors



        /// <summary>
        /// Strings stay null and Type keeps its default. MaxParallelRoutes reads as 20, and
        /// DateModifiedDateTime throws until DateModified is set.
        /// </summary>
        public TestSuiteSummary()
        { }


        public TestSuiteSummary(string id, TestSuiteTypeEnum type, string description, TestSuiteCategory category)
        {
            this.ID = id;
            this.Type = type;
            this.Description = description;
            // This assigns the enum directly, skipping the string parsing and the notification
            // that the Category setter does.
            this._Category = category;
        }
        #endregion
    }
}
