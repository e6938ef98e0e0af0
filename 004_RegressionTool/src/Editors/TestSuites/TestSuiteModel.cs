/*
 * Holds a test suite's or plan's settings while it is edited. The type-only constructor starts an
 * empty suite of that type, and the JObject constructor fills each field from a parsed info object
 * through TestSuiteInfo's readers. Only CurrentName raises a change notification, so bindings to
 * the other properties refresh only when something else notifies for them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.AdvancedTestSetEditor;

namespace RegressionTool.Editors.TestSuites
{
    /// <summary>A test suite or test plan: its info, links and the test cases it runs, in order.</summary>
    public class TestSuiteModel : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Starts as an empty string, so a suite built by the type-only constructor shows an empty
        /// name rather than null.
        /// </summary>
        private string currentName = string.Empty;

        public string CurrentName
        {
            get { return currentName; }
            set
            {
                currentName = value;
                NotifyPropertyChanged(nameof(CurrentName));
            }
        }

        public TestSuiteTypeEnum Type { get; set; }
        public string Description { get; set; } = string.Empty;
        public TestSuiteCategory Category { get; set; }
        public string UserID { get; set; }
        public string DateModified { get; set; }
        /// <summary>
        /// Has no setter, so callers edit its contents in place and anything bound to this instance
        /// keeps seeing the edits.
        /// </summary>
        public ObservableCollection<TestCaseSummary> IncludedTestCases { get; } = new ObservableCollection<TestCaseSummary>();
        /// <summary>
        /// Defaults to an empty sequence, so a new suite can be enumerated without a null check.
        /// </summary>
        public IEnumerable<RunProfileRecord> RunProfiles { get; set; } = Enumerable.Empty<RunProfileRecord>();
        public JiraLink JiraLink { get; set; }
        public ISourceControlLink SourceControlLink { get; set; }
        public IDataFilesStorageLink DataFilesStorageLink { get; set; }
        public TpExternalInterface ExternalInterface { get; set; } = new TpExternalInterface();

        public TestSuiteModel(TestSuiteTypeEnum type)
        {
            Type = type;
        }

        /// <summary>Reads the suite's info file (testsuitesinfo/NAME.cfg).</summary>
        public TestSuiteModel(JObject testSuiteInfoObject)
        {
            CurrentName = TestSuiteInfo.ReadName(testSuiteInfoObject);
            Type = TestSuiteInfo.ReadType(testSuiteInfoObject);
            Description = TestSuiteInfo.ReadDescription(testSuiteInfoObject);
            Category = TestSuiteInfo.ReadSuiteCategory(testSuiteInfoObject);
            UserID = TestSuiteInfo.ReadLastModifiedUser(testSuiteInfoObject);
            DateModified = TestSuiteInfo.ReadLastModifiedDate(testSuiteInfoObject);
            // Cases are added one at a time because the collection has no setter to assign.
            foreach (TestCaseSummary testCase in TestSuiteInfo.ReadTestCases(testSuiteInfoObject))
                IncludedTestCases.Add(testCase);
            // ToList stores a fixed list instead of a query that could be evaluated again on each
            // enumeration.
            RunProfiles = TestSuiteInfo.ReadRunProfilesPaths(testSuiteInfoObject).ToList();
            TestSuiteInfo.ReadExternalLinks(testSuiteInfoObject, out JiraLink jiraLink, out ISourceControlLink sourceControlLink, out IDataFilesStorageLink dataFilesStorageLink);
            JiraLink = jiraLink;
            SourceControlLink = sourceControlLink;
            DataFilesStorageLink = dataFilesStorageLink;
            ExternalInterface = TestSuiteInfo.ReadExternalInterface(testSuiteInfoObject);
        }

        /// <summary>
        /// Returns the name, so a control that shows this object as text shows the suite's name.
        /// </summary>
        public override string ToString()
        {
            return CurrentName;
        }
    }
}
