#region Using Directives

using RegressionTool.Components.Helpers;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

using Newtonsoft.Json.Linq;

#endregion

namespace RegressionTool.Components.JIRAJenkinsDashboard
{
    /// <summary>
    /// Model class for the JIRA/Jenkins dashboard.
    /// </summary>
    public class CI_DashboardModel : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Event action to be triggered when job and/or build are changed.
        /// Current job and current build are passed as arguments.
        /// </summary>
        public Action<string, string> JobOrBuildChanged;

        /// <summary>
        /// Prefix of the JUnit report file names found in the build's artifacts.
        /// <para>The rest of the file name (without the '.xml' extension) is the testing region.</para>
        /// </summary>
        public const string JUNIT_REPORT_FILE_NAME_PREFIX = "junit_";

        private string _CurrentJob;
        private string _CurrentBuild;
        private List<string> _Jobs;
        private List<string> _Builds;
        private List<CommitItem> _Items;
        private List<Record> _Records;
        private Jenkins_User _CurrentUser;

        /// <summary>
        /// Reference to the currently used user's config.
        /// </summary>
        public Jenkins_User CurrentUser
        {
            get { return _CurrentUser; }
            set
            {
                _CurrentUser = value;

                NotifyPropertyChanged(nameof(CurrentUser));

                // Clearing the job and build first, and then the lists, leaves no selection
                // pointing at data from the previous user.
                CurrentJob = string.Empty;
                CurrentBuild = string.Empty;

                Jobs = null;
                Builds = null;
                Items = null;
                Records = null;
            }
        }

        /// <summary>
        /// ComboBox current selection holder of job.
        /// </summary>
        public string CurrentJob
        {
            get { return _CurrentJob; }
            set
            {
                _CurrentJob = value;

                NotifyPropertyChanged(nameof(CurrentJob));

                // The handler runs before the builds reload, so it sees the new job together with
                // the previous build value.
                JobOrBuildChanged?.Invoke(CurrentJob, CurrentBuild);

                // loads builds belonging to the chosen job
                if (Jobs != null && Jobs.Contains(value))
                {
                    Builds = null;
                    Items = null;
                    Records = null;

                    // Builds is reset first so that the grid clears straight away. The list is
                    // assigned back on the dispatcher because the Builds setter cascades into
                    // CurrentBuild, which raises UI notifications.
                    if ( !Utils.ExecuteActionInBackground(() =>
                        {
                            // retrieving list of builds for the current job
                            List<string> builds = GetAvailableBuilds();

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Build numbers are sorted as integers, so "10" comes before "9".
                                // A number that is not numeric throws inside the background
                                // action.
                                Builds = builds.OrderByDescending(x => int.Parse(x)).ToList();
                            });
                        }
                        , "Retrieving available builds...", "Loading", null, out Exception exception))
                    {
                        throw new Exception("Failed to retrieve available builds. Reason: " + exception.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Selected build from the job's builds.
        /// </summary>
        public string CurrentBuild
        {
            get { return _CurrentBuild; }
            set
            {
                _CurrentBuild = value;

                NotifyPropertyChanged(nameof(CurrentBuild));

                JobOrBuildChanged?.Invoke(CurrentJob, CurrentBuild);

                // reading artifacts (junit reports) for the current build
                if (Builds != null && Builds.Contains(value))
                {
                    try
                    {
                        Items = null;
                        Records = null;

                        List<string> junitReadErrors = new List<string>();

                        // junitReadErrors is captured by the lambda and reassigned by the out
                        // call, so the errors are read after the background action has run.
                        if ( !Utils.ExecuteActionInBackground(() =>
                            {
                                List<CommitItem> items = GetBuildTestStatuses(out junitReadErrors);

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    Items = items;
                                });
                            }
                            , "Retrieving build data...", "Loading", null, out Exception exception))
                        {
                            // Control is already inside the catch below, so this exception reaches
                            // the dialog and is not propagated further.
                            throw exception;
                        }

                        if (junitReadErrors.Count > 0)
                        {
                            throw new Exception(string.Join("\n", junitReadErrors));
                        }
                    }
                    catch (Exception exception)
                    {
                        DialogService.ReportException("Failed to read build data", exception);
                    }
                }
            }
        }

        /// <summary>
        /// List of jobs available for the current user.
        /// </summary>
        public List<string> Jobs
        {
            get { return _Jobs; }
            set
            {
                _Jobs = value;

                NotifyPropertyChanged(nameof(Jobs));

                // loaded list is null meaning nothing to be displayed (in this case no jobs exist)
                if (Jobs == null)
                {
                    CurrentJob = string.Empty;
                }
            }
        }

        /// <summary>
        /// List of builds for the selected job.
        /// </summary>
        public List<string> Builds
        {
            get { return _Builds; }
            set
            {
                _Builds = value;

                NotifyPropertyChanged(nameof(Builds));

                // selecting latest build when changing the list of builds
                if (_Builds != null && _Builds.Count > 0)
                {
                    CurrentBuild = Builds.First();
                }
                else
                {
                    CurrentBuild = string.Empty;
                }
            }
        }

        /// <summary>
        /// List of combination of commit item (contains a list of issue items) and build's test case item.
        /// </summary>
        public List<CommitItem> Items
        {
            get { return _Items; }
            set
            {
                _Items = value;

                if ( _Items != null )
                {
                    // Maps each author to the issue keys already emitted, so an issue that appears
                    // in several commits by the same author yields its rows only once. The same
                    // issue under a different author yields rows again.
                    Dictionary<string, HashSet<string>> issueAssigneeToIssue = new Dictionary<string, HashSet<string>>();
                    List<Record> records = new List<Record>();

                    foreach ( CommitItem commitItem in _Items )
                    {
                        foreach ( IssueItem issueItem in commitItem.Issues )
                        {
                            if ( !issueAssigneeToIssue.TryGetValue(commitItem.Author, out HashSet<string> issues) )
                            {
                                issues = new HashSet<string>();
                                issueAssigneeToIssue[commitItem.Author] = issues;
                            }

                            // A duplicate key skips the whole issue, including its test case rows.
                            if ( !issues.Add(issueItem.IssueKey) )
                            {
                                continue;
                            }

                            foreach ( TestCaseItem commitTestCaseItem in issueItem.TestCaseItems )
                            {
                                records.Add(new Record(commitItem.Author, issueItem.IssueKey, commitTestCaseItem.TestCaseId, commitTestCaseItem.Region,
                                    commitTestCaseItem.TestCaseStatus.ToString(), commitTestCaseItem.TestCaseStatusMessage));
                            }
                        }
                    }

                    // Records is rebuilt before Items notifies, so bindings on Items already see
                    // the matching grid rows.
                    Records = records;
                }
                else
                { 
                    Records = null;
                }

                NotifyPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// List of records used as DataContext of the grid.
        /// </summary>
        public List<Record> Records
        {
            get { return _Records; }
            set
            {
                _Records = value;

                NotifyPropertyChanged(nameof(Records));
            }
        }

        /// <summary>
        /// Creates new instance of 'CI_DashboardModel' class.
        /// </summary>
        /// <param name="user">Jenkins user to be used as current.</param>
        /// <param name="availableJobs">List of available jobs.</param>
        public CI_DashboardModel(Jenkins_User user, List<string> availableJobs)
        {
            CurrentUser = user;

            if ( availableJobs != null )
            {
                // Jobs is set after CurrentUser because the CurrentUser setter nulls Jobs. A null
                // list leaves Jobs null.
                Jobs = availableJobs.OrderBy(x => x).ToList();
            }
        }

        /// <summary>
        /// Retrieves list of builds available for <see cref="CurrentJob"/>.
        /// </summary>
        /// <returns>List of all builds in the Jenkins server for the selected job.</returns>
        public List<string> GetAvailableBuilds()
        {
            // The job path is appended to Server by string concatenation, as in
            // GetBuildTestStatuses, so any path part of Server is kept.
            HttpWebRequest httpRequest = (HttpWebRequest) WebRequest.Create(new Uri($"{CurrentUser.Server}/job/{CurrentJob}/api/json"));
            httpRequest.Headers["Authorization"] = CurrentUser.Authorization;

            HttpWebResponse httpResponse = (HttpWebResponse) httpRequest.GetResponse();

            string json;

            using ( StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8) )
            {
                json = streamReader.ReadToEnd();
            }

            List<string> builds = new List<string>();

            // A response without "builds" gives an empty list, and the Builds setter then clears
            // the selection.
            if ( JObject.Parse(json).TryGetValue("builds", out JToken buildsTokenValue) )
            {
                foreach ( JObject build in buildsTokenValue )
                {
                    builds.Add((string) build["number"]);
                }
            }

            return builds;
        }

        /// <summary>
        /// Retrieves test cases' info for the selected build for testing region.
        /// </summary>
        /// <param name="junitReadErrors">List of junit reports' reading errors.</param>
        /// <returns>List of commit items with test case items as children to display in the grid.</returns>
        private List<CommitItem> GetBuildTestStatuses(out List<string> junitReadErrors)
        {
            // getting list of build's artifacts
            byte[] buffer = Utils.ExecuteHTTPRequest($"{CurrentUser.Server}/job/{CurrentJob}/{CurrentBuild}/api/json", "GET",
                new Dictionary<string, string>() { { "Authorization", CurrentUser.Authorization } }, new CookieContainer(), out HttpStatusCode statusCode, showToastError: true);

            // A status other than OK aborts the whole build read, unlike artifact failures, which
            // are only collected.
            if ( statusCode != HttpStatusCode.OK )
            {
                throw new Exception($"Unable to retrieve build info. Reason: Response code {statusCode}");
            }

            JObject jObject = JObject.Parse(Encoding.UTF8.GetString(buffer));

            JArray artifacts = (JArray) jObject["artifacts"];

            // retrieving junit reports for all builds at once
            Dictionary<string, string> nameToRelativePath = new Dictionary<string, string>();

            // Only files named exactly prefix + region + ".xml" with a single underscore are kept,
            // e.g. "junit_canada.xml" gives region "canada"; a name such as "junit_us_east.xml"
            // has two underscores and is skipped.
            for ( int i = 0, count = artifacts.Count; i < count; i++ )
            {
                JObject valueObject = (JObject) artifacts[i];
                string fileName = (string) valueObject["fileName"];

                if ( !( fileName.StartsWith(JUNIT_REPORT_FILE_NAME_PREFIX) 
                     && fileName.EndsWith(".xml")
                     && fileName.Count(ch => ch == '_') == 1 ) )
                {
                    continue;
                }

                // Keyed by file name, so a second artifact with the same file name overwrites the
                // first and only one report per region is read.
                nameToRelativePath[fileName] = (string) valueObject["relativePath"];
            }

            // An empty match aborts with a single error rather than returning an empty grid.
            if ( nameToRelativePath.Count == 0 )
            {
                throw new Exception($"JUnit reports are not found in the selected build's artifacts");
            }

            List<CommitItem> result = new List<CommitItem>();

            // for matching test case items with issue items found in commit
            Dictionary<string, string> testCaseNameToId = new Dictionary<string, string>();
            Dictionary<string, List<IssueItem>> testCaseIdToIssues = new Dictionary<string, List<IssueItem>>();
            bool commitsProcessed = false;

            junitReadErrors = new List<string>();

            // going through available junit reports for the current job
            foreach ( KeyValuePair<string, string> nameAndRelativePath in nameToRelativePath )
            {
                try
                {
                    buffer = Utils.ExecuteHTTPRequest($"{CurrentUser.Server}/job/{CurrentJob}/{CurrentBuild}/artifact/{nameAndRelativePath.Value}", "GET", 
                        new Dictionary<string, string>() { { "Authorization", CurrentUser.Authorization } }, new CookieContainer(), out statusCode, showToastError: true);

                    if ( statusCode != HttpStatusCode.OK )
                    {
                        throw new Exception($"Unable to retrieve junit report artifact '{nameAndRelativePath.Key}'. Reason: Response code {statusCode}");
                    }

                    // region is the part of the file name between the prefix and the extension
                    string region = nameAndRelativePath.Key.Substring(JUNIT_REPORT_FILE_NAME_PREFIX.Length,
                        nameAndRelativePath.Key.Length - JUNIT_REPORT_FILE_NAME_PREFIX.Length - ".xml".Length);

                    XDocument document = XDocument.Parse(Encoding.UTF8.GetString(buffer));

                    // at least one junit report is needed to get scm data and structure them 
                    if ( !commitsProcessed )
                    {
                        // SingleOrDefault throws if the report has more than one TestSuiteInfo
                        // property.
                        XElement testSuiteInfoProperty = document.Descendants("properties").Descendants("property")
                                                            .SingleOrDefault(element => element.HasAttributes && element.Attribute("name").Value == "TestSuiteInfo");

                        if ( testSuiteInfoProperty == null )
                        {
                            throw new Exception("Test suite info is not found in the junit report");
                        }

                        string base64EncodedTestSuiteInfo = testSuiteInfoProperty.Attribute("value").Value;
                        string testSuiteInfo = Encoding.UTF8.GetString(Convert.FromBase64String(base64EncodedTestSuiteInfo));
                        // The decoded payload may carry quotes as "&quot;" entities, and these
                        // must be turned back into real quotes before the JSON parser can read it.
                        testSuiteInfo = testSuiteInfo.Replace("&quot;", "\"");

                        JObject testSuiteInfoJson = JObject.Parse(testSuiteInfo);
                        JArray commitsJson = (JArray) testSuiteInfoJson["commits"];

                        for ( int i = 0, count = commitsJson.Count; i < count; i++ )
                        {
                            JObject commitJson = (JObject) commitsJson[i];

                            string commitId = (string) commitJson["commitId"];
                            string commitMessage = (string) commitJson["comment"];
                            string author = (string) commitJson["author"];

                            List<IssueItem> issues = new List<IssueItem>();
                            JArray issuesJson = (JArray) commitJson["issues"];

                            if ( issuesJson != null )
                            {
                                for ( int j = 0, count2 = issuesJson.Count; j < count2; j++ )
                                {
                                    JObject issueJson = (JObject) issuesJson[j];

                                    string issueKey = (string) issueJson["issueId"];
                                    IssueItem issueItem = new IssueItem(issueKey, new List<TestCaseItem>());

                                    JArray testCasesJson = (JArray) issueJson["testCases"];

                                    if ( testCasesJson != null )
                                    {
                                        for ( int k = 0, count3 = testCasesJson.Count; k < count3; k++ )
                                        {
                                            JObject testCaseJson = (JObject) testCasesJson[k];

                                            string testCaseId = (string) testCaseJson["testCaseId"];
                                            string testCaseName = ( (string) testCaseJson["testCaseName"] ).ToUpper();

                                            // One test case id can belong to several issues, so
                                            // each id maps to every issue that lists it and a
                                            // result is later attached to all of them.
                                            if ( !testCaseIdToIssues.TryGetValue(testCaseId, out List<IssueItem> issueItems) )
                                            {
                                                issueItems = new List<IssueItem>();
                                                testCaseIdToIssues[testCaseId] = issueItems;
                                            }

                                            issueItems.Add(issueItem);
                                            // Names are upper-cased on both sides so that report
                                            // names and test suite info names match without regard
                                            // to case. If two ids share a name, the last one wins.
                                            testCaseNameToId[testCaseName] = testCaseId;
                                        }
                                    }

                                    issues.Add(issueItem);
                                }
                            }

                            CommitItem commit = new CommitItem(commitId, commitMessage, author, issues);
                            result.Add(commit);
                        }

                        commitsProcessed = true;
                    }

                    foreach ( XElement testCase in document.Descendants("testcase") )
                    {
                        // The lookup key must be upper-cased the same way as the keys in
                        // testCaseNameToId.
                        string testCaseName = testCase.Attribute("name").Value.ToUpper();
                        // SingleOrDefault throws if a testcase has more than one failure element,
                        // and that makes the whole report fail.
                        XElement failureElement = testCase.Descendants("failure").SingleOrDefault();
                        TestCaseStatus testCaseStatus = failureElement == null ? TestCaseStatus.PASSED : TestCaseStatus.ERROR;

                        string testCaseStatusMessage = string.Empty;

                        if ( failureElement != null )
                        {
                            testCaseStatusMessage = $"{failureElement.Attribute("message").Value}: {failureElement.Value}";
                        }

                        // A report test case that is missing from the test suite info aborts the
                        // rest of this report. Results already attached from this report stay
                        // attached.
                        if ( !testCaseNameToId.TryGetValue(testCaseName, out string testCaseId) )
                        {
                            throw new Exception($"Unable to find test case id for test case name '{testCaseName}' base on the found test suite info");
                        }

                        // One instance is shared by every matching issue, and each region adds its
                        // own instance, so an issue ends up with one entry per test case per
                        // region.
                        TestCaseItem testCaseStatusItem = new TestCaseItem(region, testCaseId, testCaseName, testCaseStatus, testCaseStatusMessage);
                        // Every id in testCaseNameToId was also added to testCaseIdToIssues, so
                        // this indexer cannot miss.
                        List<IssueItem> issueItems = testCaseIdToIssues[testCaseId];

                        foreach ( IssueItem issueItem in issueItems )
                        {
                            issueItem.TestCaseItems.Add(testCaseStatusItem);
                        }
                    }
                }
                catch ( Exception exception )
                {
                    // puting junit's read errors together
                    junitReadErrors.Add($"Failed to process junit report '{nameAndRelativePath.Key}'. Reason: {exception.Message}");
                }
            }

            return result;
        }

        /// <summary>
        /// Authorizes action when 'Change User' button is clicked.
        /// </summary>
        public void ChangeUser()
        {
            JenkinsAuthorizationForm jenkinsAuthorizationForm = new JenkinsAuthorizationForm("http://jenkins.example:8080", CurrentUser.Name);
            ResourceDictionary resources = (ResourceDictionary) Application.LoadComponent(new Uri("/RegressionTool;component/Themes/WindowsStyle.xaml", UriKind.Relative));

            jenkinsAuthorizationForm.OnSuccessfulAuth += (user, jobs) =>
            {
                // CurrentUser is set first because its setter nulls Jobs. Assigning Jobs
                // afterwards keeps the new list.
                CurrentUser = user;
                Jobs = jobs;
            };

            WindowOptions wo = new WindowOptions()
            {
                Title = "Jenkins Authorization",
                SizeType = WindowOptions.SizeTypeEnum.Absolute,
                Height = jenkinsAuthorizationForm.Height + 30,
                Width = jenkinsAuthorizationForm.Width + 20,
                StartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
            };

            DialogService.ShowDialog(jenkinsAuthorizationForm, wo);
        }
    }

    /// <summary>
    /// Class which stores region-specific test case statuses.
    /// <para>Create instance of this object as many times as the same test case with different
    /// statuses is found in the artifacts, which would in the end be a number of regions.</para>
    /// </summary>
    public class TestCaseItem
    {
        /// <summary>
        /// Possible value is one of the regions used in testing, like 'canada'.
        /// <para>Extracted from Junit report file name.</para>
        /// </summary>
        public string Region { get; private set; }

        /// <summary>
        /// JIRA test case id.
        /// <para>Used to detect the issue and create an instance item of it.</para>
        /// </summary>
        public string TestCaseId { get; private set; }

        /// <summary>
        /// JIRA test case.
        /// <para>Extracted from Junit report file.</para>
        /// </summary>
        public string TestCaseName { get; private set; }

        /// <summary>
        /// Result of test case execution. Use to determine the execution status.
        /// <para>Extracted from Junit report file.</para>
        /// </summary>
        public TestCaseStatus TestCaseStatus { get; private set; }

        /// <summary>
        /// Message handled by failure node.
        /// <para>Extracted from Junit report file.</para>
        /// </summary>
        public string TestCaseStatusMessage { get; private set; }

        /// <summary>
        /// Creates instance of 'TestCaseItem' class.
        /// </summary>
        /// <param name="region">Testing region.</param>
        /// <param name="testCaseId">JIRA id of the issue.</param>
        /// <param name="testCaseName">Name of the test case, like 'cn_reg_181_triggers'</param>
        /// <param name="testCaseStatus"><see cref="TestCaseStatus"/> status of the test case.</param>
        /// <param name="testCaseStatusMessage">Error message placed in the junit report file.</param>
        public TestCaseItem(string region, string testCaseId, string testCaseName, TestCaseStatus testCaseStatus, string testCaseStatusMessage)
        {
            Region = region;
            TestCaseId = testCaseId;
            TestCaseName = testCaseName;
            TestCaseStatus = testCaseStatus;
            TestCaseStatusMessage = testCaseStatusMessage;
        }
    }

    /// <summary>
    /// Class which stores a single issue's information retrieved from the artifacts (junit reports).
    /// </summary>
    public class IssueItem
    {
        /// <summary>
        /// Issue key which can be applied like 'PROJ-1356'.
        /// <para>Set of key is populated from the test suite info node located in the junit report file.</para>
        /// </summary>
        public string IssueKey { get; private set; }

        /// <summary>
        /// List of test cases available for the issue.
        /// <para>Set of test cases is populated from the test cases found in the junit reports.</para>
        /// </summary>
        public List<TestCaseItem> TestCaseItems { get; private set; }

        /// <summary>
        /// Creates instance of 'IssueItem' class.
        /// </summary>
        /// <param name="issueKey">Issue key which can be applied like 'PROJ-1356'.</param>
        /// <param name="testCaseItems">List of test case object.</param>
        public IssueItem(string issueKey, List<TestCaseItem> testCaseItems)
        {
            IssueKey = issueKey;
            TestCaseItems = testCaseItems;
        }
    }

    /// <summary>
    /// Class which stores a single commit's information retrieved from the artifacts (junit reports).
    /// </summary>
    public class CommitItem
    {
        /// <summary>
        /// Commit id which can be like 'b1d35e4b69367cfcf82c2e2ea9a82b2451f2a3fc'.
        /// <para>All test cases report the same commit Ids as the single build to be tested has.</para>
        /// </summary>
        public string CommitId { get; private set; }

        /// <summary>
        /// Commit's message explaining what has been changed in the repository.
        /// </summary>
        public string CommitMessage { get; private set; }

        /// <summary>
        /// Personal info of the person who 'applied' the commit.
        /// </summary>
        public string Author { get; private set; }

        /// <summary>
        /// List of issues included in the commit (<see cref="CommitMessage"/>).
        /// </summary>
        public List<IssueItem> Issues { get; private set; }

        /// <summary>
        /// Creates instance of 'CommitItem' class.
        /// </summary>
        /// <param name="commitId">Commit id which can be like 'b1d35e4b69367cfcf82c2e2ea9a82b2451f2a3fc'.</param>
        /// <param name="commitMessage">Commit's message explaining what has been changed in the repository.</param>
        /// <param name="author">Personal info of the person who 'applied' the commit.</param>
        /// <param name="issues">List of issues included in the commit (<see cref="CommitMessage"/>).</param>
        public CommitItem(string commitId, string commitMessage, string author, List<IssueItem> issues)
        {
            CommitId = commitId;
            CommitMessage = commitMessage;
            Author = author;
            Issues = issues;
        }
    }

    /// <summary>
    /// Model object for rows.
    /// </summary>
    public class Record
    {
        public static string _JIRA_Server = "https://jira.example/browse/";

        /// <summary>
        /// Author of the commit.
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// JIRA issue key.
        /// </summary>
        public string IssueKey { get; set; }

        /// <summary>
        /// JIRA issue uri.
        /// </summary>
        public string IssueURI { get; private set; }

        /// <summary>
        /// JIRA test case id.
        /// </summary>
        public string TestCaseId { get; set; }

        /// <summary>
        /// JIRA test case uri.
        /// </summary>
        public string TestCaseURI { get; private set; }

        /// <summary>
        /// Testing region.
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        /// Test case execution status.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Test case error message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// <see cref="SolidColorBrush"/> 'red' or 'green' according to the test case's status.
        /// </summary>
        public Brush StatusColor { get; private set; }

        /// <summary>
        /// <see cref="SolidColorBrush"/> 'red' for a failed test case, otherwise none.
        /// </summary>
        public Brush MessageColor { get; private set; }

        /// <summary>
        /// Creates instance of 'Record' class.
        /// </summary>
        /// <param name="author">Author of the commit.</param>
        /// <param name="issueKey">JIRA issue key.</param>
        /// <param name="testCaseId">JIRA test case id.</param>
        /// <param name="region">Testing region.</param>
        /// <param name="status">Test case execution status.</param>
        /// <param name="message">Test case error message.</param>
        public Record(string author, string issueKey, string testCaseId, string region, string status, string message)
        {
            Author = author;
            IssueKey = issueKey;
            TestCaseId = testCaseId;
            Region = region;
            Status = status;
            Message = message;
            // Both links use the same base address, with the key or id appended directly, e.g. the
            // base followed by "PROJ-1356".
            IssueURI = _JIRA_Server + issueKey;
            TestCaseURI = _JIRA_Server + TestCaseId;
            // Only the ERROR status is coloured red. Every other status, PASSED included, shows
            // green and gets no message colour.
            StatusColor = Status == TestCaseStatus.ERROR.ToString() ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.LimeGreen);
            MessageColor = Status == TestCaseStatus.ERROR.ToString() ? new SolidColorBrush(Colors.Red) : null;
        }
    }

    /// <summary>
    /// Class to store information about the user for Jenkins server.
    /// </summary>
    public class Jenkins_User
    {
        /// <summary>
        /// Address of the Jenkins server.
        /// </summary>
        public string Server { get; private set; }

        /// <summary>
        /// User name used for login.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Basic authorization header value.
        /// </summary>
        public string Authorization { get; private set; }
        
        /// <summary>
        /// Combines <see cref="Name"/> and <see cref="Server"/> as '<see cref="Name"/>@<see cref="Server"/>'.
        /// Used to display in the combobox (read-only).
        /// </summary>
        public string DisplayText { get; private set; }

        /// <summary>
        /// Time of the last usage.
        /// </summary>
        public DateTime LastUsageTimestamp { get; set; }

        /// <summary>
        /// Creates instance of 'Jenkins_User' class.
        /// </summary>
        /// <param name="name"><see cref="Name"/></param>
        /// <param name="lastUsageTimestamp"><see cref="LastUsageTimestamp"/></param>
        public Jenkins_User(string name, DateTime lastUsageTimestamp)
        {
            Name = name;
            LastUsageTimestamp = lastUsageTimestamp;
        }

        /// <summary>
        /// Creates instance of 'Jenkins_User' class.
        /// </summary>
        /// <param name="server"><see cref="Server"/></param>
        /// <param name="name"><see cref="Name"/></param>
        /// <param name="password">Password entered at the time of login.</param>
        public Jenkins_User(string server, string name, string password)
        {
            Server = server;
            Name = name;
            // Builds the HTTP Basic header value: "name:password" is encoded as ISO-8859-1 bytes
            // and then base64.
            Authorization = $"Basic {Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes($"{name}:{password}"))}";

            DisplayText = $"{Name}@{Server}";
        }

        /// <summary>
        /// Creates instance of 'Jenkins_User' class.
        /// </summary>
        /// <param name="server"><see cref="Server"/></param>
        /// <param name="name"><see cref="Name"/></param>
        /// <param name="password">Password entered at the time of login.</param>
        /// <param name="lastUsageTimestamp"><see cref="LastUsageTimestamp"/></param>
        public Jenkins_User(string server, string name, string password, DateTime lastUsageTimestamp) : this(server, name, password)
        {
            LastUsageTimestamp = lastUsageTimestamp;
        }
    }
}
