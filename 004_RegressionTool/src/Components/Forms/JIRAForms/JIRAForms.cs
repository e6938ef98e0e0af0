/*
 * Defines the data types used to work with JIRA issues in the tool. JIRA_User extends the shared
 * publish-configuration user and fetches its projects through JIRARestApiHelper, using the server
 * URL and authorization it inherits. JIRA_Item is a bindable record of one issue; every settable
 * property except IssueType and IssueId raises a change notification. IssueLink and
 * SimpleJiraIssue are read-only views built from JSON objects shaped like JIRA issue and
 * issue-link data, and SimpleJiraIssue reads id, key, summary and issue type out of the nested
 * fields object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RegressionTool.Components.Forms.JIRAForms
{
    public class JIRA_User : PublishConfigurationsForms.User, PublishConfigurationsForms.IUser
    {
        /// <summary>
        /// Both constructors only forward their arguments to the base User, and this one passes no
        /// server URL or password.
        /// </summary>
        public JIRA_User(string name, DateTime date) : base(name, date)
        {
        }
        public JIRA_User(string serverUrl, string name, string password) : base(serverUrl, name, password)
        {
        }
        /// <summary>
        /// Gets all projects associated with this jira_user
        /// </summary>
        public IEnumerable<JiraProject> GetProjects()
        {
            // ServerURL and Authorization come from the base User. Nothing is cached here, so each
            // call invokes the helper again.
            return RegressionTool.Components.Helpers.JIRARestApiHelper.GetAvailableProjects(ServerURL, Authorization, null);
        }
    }
    public class JIRA_Item : NotifyPropertyChangedHelper
    {
        public string JiraServer { get; }
        public string IssueType { get; set; }
        /// <summary>
        /// Computed on each read with an exact, case-sensitive match, so "epic" does not count.
        /// IssueType raises no change notification, so bindings to IsEpic are not refreshed when it
        /// changes.
        /// </summary>
        public bool IsEpic => IssueType == "Epic";
        private string _IssueKey;
        public string IssueKey { get => _IssueKey;
            set
            {
                _IssueKey = value;
                // Link is built from IssueKey, so it is announced here too. With server S and key
                // ABC-12 it becomes S/browse/ABC-12.
                NotifyPropertyChanged("IssueKey");
                NotifyPropertyChanged("Link");
            }
        }
        public string IssueId { get; set; }
        /// <summary>
        /// A null IssueKey concatenates as empty, which gives the server followed by /browse/.
        /// </summary>
        public string Link { get => JiraServer + "/browse/" + IssueKey; }
        private string _Summary;
        public string Summary { get=> _Summary;
            set
            {
                _Summary = value;
                NotifyPropertyChanged("Summary");
            }
        }
        /// <summary>
        /// Starts as an empty string rather than null, so ProjectKey is non-null until something
        /// assigns null.
        /// </summary>
        private string _Project = string.Empty;
        public string ProjectKey { get => _Project;
            set
            {
                _Project = value;
                NotifyPropertyChanged("ProjectKey");
            }
        }
        private RegressionTool.Components.Helpers.JiraComponent _Component;
        public RegressionTool.Components.Helpers.JiraComponent Component { get => _Component;
            set
            {
                _Component = value;
                NotifyPropertyChanged("Component");
            }
        }
        private RegressionTool.Components.Helpers.JiraCustomfieldOption _Solution;
        public JiraCustomfieldOption Solution { get => _Solution;
            set
            {
                _Solution = value;
                NotifyPropertyChanged("Solution");
            }
        }
        private JiraCustomfieldOption _RequestingClient;
        public JiraCustomfieldOption RequestingClient { get => _RequestingClient;
            set
            {
                _RequestingClient = value;
                NotifyPropertyChanged("RequestingClient");
            }
        }

        private SimpleJiraIssue _TestPlanEpic;
        public SimpleJiraIssue TestPlanEpic
        {
            get => _TestPlanEpic;
            set
            {
                _TestPlanEpic = value;
                NotifyPropertyChanged("TestPlanEpic");
            }
        }

        /// <summary>
        /// Only replacing the whole list raises AttachedToJIRAIssues. Adding or removing items in
        /// place does not notify, since List&lt;T&gt; has no change events.
        /// </summary>
        private List<IssueLink> _AttachedToJIRAIssues = new List<IssueLink>();
        public List<IssueLink> AttachedToJIRAIssues
        {
            get => _AttachedToJIRAIssues;
            set
            {
                _AttachedToJIRAIssues = value;
                NotifyPropertyChanged("AttachedToJIRAIssues");
            }
        }


        /// <summary>
        /// Starts as an empty sequence, so TestCases can be enumerated before anything is assigned.
        /// </summary>
        private IEnumerable<SimpleJiraIssue> _TestCases = Enumerable.Empty<SimpleJiraIssue>();
        public IEnumerable<SimpleJiraIssue> TestCases
        {
            get => _TestCases;
            set
            {
                _TestCases = value;
                NotifyPropertyChanged("TestCases");
            }
        }
        public JIRA_Item(string jiraServer)
        {
            // JiraServer is fixed for the lifetime of the item and is the prefix of Link.
            JiraServer = jiraServer;
        }
    }
    public class IssueLink
    {
        public string LinkId { get; }
        public SimpleJiraIssue Issue { get; }
        /// <summary>
        /// Leaves LinkId and Issue null, and the get-only properties cannot be set afterwards.
        /// </summary>
        public IssueLink()
        {
        }
        /// <summary>
        /// Wraps an issue already in hand. LinkId stays null unless it is given.
        /// </summary>
        public IssueLink(SimpleJiraIssue issue, String linkId = null)
        {
            this.Issue = issue;
            this.LinkId = linkId;
        }
        public IssueLink(string url, JObject issueLinkObj)
        {
            if (issueLinkObj == null) throw new ArgumentNullException("Issue Link constructor does not accept null as parameter value for 'issueLinkObject'");
            LinkId = (string)issueLinkObj["id"];
            // Only the outward side of the link is read. A missing outwardIssue yields null here,
            // which makes the SimpleJiraIssue constructor throw ArgumentNullException, and a value
            // that is not an object makes the cast throw.
            var issueObj = (JObject)issueLinkObj["outwardIssue"];
            Issue = new SimpleJiraIssue(url, issueObj);
        }
    }

    /// <summary>
    /// Basic JiraIssue with which a url can be represanted
    /// </summary>
    public class SimpleJiraIssue
    {
        /// <summary>
        /// Gets the url of the jira that this issues belong to
        /// </summary>
        public string JiraUrl { get; }
        /// <summary>
        /// Gets the browser link of this issue
        /// </summary>
        public string BrowserLink => JiraUrl + "/browse/" + Key;
        /// <summary>
        /// Gets the issue key
        /// </summary>
        public string Key { get; }
        /// <summary>
        /// Gets the issue Id
        /// </summary>
        public string Id { get; }
        /// <summary>
        /// Gets the issue Summary
        /// </summary>
        public string Summary { get; }
        /// <summary>
        /// Null when the issue object has no fields or no fields.issuetype. The second constructor
        /// takes it from the caller instead.
        /// </summary>
        public string Type { get; }
        /// <summary>
        /// Example: summary "Login fails" and key ABC-12 give "Login fails (ABC-12)". A null
        /// Summary gives " (ABC-12)".
        /// </summary>
        public string DisplayText => Summary + " (" + Key + ")";
        public SimpleJiraIssue(string url, JObject issueObj)
        {
            JiraUrl = url;
            if (issueObj == null) throw new ArgumentNullException("SimpleJiraIssue constructor does not accept null as parameter value for 'issueObj'");
            // The explicit JToken-to-string casts yield null for missing keys, so Id and Key
            // become null rather than throwing.
            Id = (string)issueObj["id"];
            Key = (string)issueObj["key"];
            // Summary stays null when there is no fields object, but becomes empty when fields
            // exists without a summary.
            if (issueObj["fields"] != null)
            {
                var fieldsObj = (JObject)issueObj["fields"];
                Summary = (string)fieldsObj["summary"] ?? String.Empty;
                
                if (fieldsObj["issuetype"] != null)
                {
                    var issueTypeObj = (JObject)fieldsObj["issuetype"];
                    Type = (string)issueTypeObj["name"] ?? string.Empty;
                }
            }
        }
        /// <summary>
        /// Used when the caller already knows the type, so fields.issuetype is not read and Type is
        /// whatever is passed, including null.
        /// </summary>
        public SimpleJiraIssue(string url, JObject issueObj, string issueType)
        {
            JiraUrl = url;
            Type = issueType;
            if (issueObj == null) throw new ArgumentNullException("SimpleJiraIssue constructor does not accept null as parameter value for 'issueObj'");
            Id = (string)issueObj["id"];
            Key = (string)issueObj["key"];
            if (issueObj["fields"] != null)
            {
                var fieldsObj = (JObject)issueObj["fields"];
                Summary = (string)fieldsObj["summary"] ?? String.Empty;
            }
        }
    }
}
