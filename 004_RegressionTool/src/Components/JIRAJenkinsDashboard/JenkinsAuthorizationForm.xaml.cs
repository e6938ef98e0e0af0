/*
 * Lets the user pick a Jenkins server and user name from recently used ones, enter a password and
 * log in by fetching the job list of a fixed view. The constructor loads the recent-servers JSON
 * from the local application data folder into RecentJenkinsServers, sorts servers and their users
 * newest first, and fills the bound Servers, Users, CurrentServer and CurrentUser properties. A
 * successful login updates the timestamps in that list, rewrites the JSON file, closes the hosting
 * window, stores the credential and raises OnSuccessfulAuth with the user and the job names.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RegressionTool.Components.JIRAJenkinsDashboard
{
    /// <summary>
    /// Interaction logic for JenkinsAuthorizationForm.xaml
    /// </summary>
    public partial class JenkinsAuthorizationForm : UserControl, INotifyPropertyChanged
    {
        private string _CurrentServer = string.Empty;
        private string _CurrentUser = string.Empty;
        private List<string> _Servers = new List<string>();
        private List<string> _Users = new List<string>();
        /// <summary>
        /// File name only; the constructor builds the directory under local application data, while
        /// WriteIntoRecentJenkinsServers spells out the same path with this name written literally,
        /// so a rename must change both.
        /// </summary>
        private const string RECENT_JENKINS_SERVERS_FILE = "RecentJenkinsServers.json";

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public string CurrentServer
        {
            get { return _CurrentServer; }
            // Choosing a server that is in the recent list replaces Users with that server's user
            // names, already sorted newest first by the constructor; a server not in the list,
            // such as a typed one, leaves the previous Users unchanged.
            set
            {
                _CurrentServer = value;
                if (RecentJenkinsServers.Any(x => x.URL == value))
                    Users = RecentJenkinsServers.First(x => x.URL == value).Users.Select(y => y.Name).ToList();
                NotifyPropertyChanged("CurrentServer");
            }
        }
        public string CurrentUser
        {
            get { return _CurrentUser; }
            set
            {
                _CurrentUser = value;
                NotifyPropertyChanged("CurrentUser");
            }
        }
        public List<string> Servers
        {
            get { return _Servers; }
            set
            {
                _Servers = value;
                NotifyPropertyChanged("Servers");
            }
        }
        public List<string> Users
        {
            get { return _Users; }
            set
            {
                _Users = value;
                NotifyPropertyChanged("Users");
            }
        }
        /// <summary>
        /// One entry of the recent-servers file: its URL, its known users and when it was last
        /// logged into, which is used to order the lists.
        /// </summary>
        public class Jenkins_Server
        {
            public string URL { get; set; } = string.Empty;
            public List<Jenkins_User> Users { get; set; }
            public DateTime LastUsageTimestamp { get; set; }

            public Jenkins_Server(string url, List<Jenkins_User> users, string date)
            {
                URL = url; Users = users;
                // An unparsable or null date leaves LastUsageTimestamp at DateTime.MinValue, so
                // that server sorts last.
                if (DateTime.TryParse(date, out DateTime timestamp))
                    LastUsageTimestamp = timestamp;
            }
            public Jenkins_Server(string url, List<Jenkins_User> users, DateTime date)
            {
                URL = url; Users = users; LastUsageTimestamp = date;
            }
        }
        /// <summary>
        /// Filled and sorted by the constructor and updated in place by the login handler; it is
        /// the source for both the saved file and the Users list.
        /// </summary>
        public List<Jenkins_Server> RecentJenkinsServers = new List<Jenkins_Server>();
        /// <summary>
        /// Raised only after job retrieval succeeded, with the user and the job names sorted in
        /// descending order.
        /// </summary>
        public event Action<Jenkins_User, List<string>> OnSuccessfulAuth;
        public JenkinsAuthorizationForm(string serverURL = "http://jenkins.example:8080", string user = "")
        {
            InitializeComponent();

            // Any failure while reading or parsing the file, such as malformed JSON or a missing
            // users array, is swallowed; servers parsed before the failure stay in the list.
            try
            {
                string fileLocation = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + $"\\eis\\regression_tool\\{RECENT_JENKINS_SERVERS_FILE}";
                FileInfo fInfo = new FileInfo(fileLocation);
                if (fInfo.Exists)
                {
                    JArray recentReleasesJson = JArray.Parse(File.ReadAllText(fInfo.FullName));
                    for (int i = 0; i < recentReleasesJson.Count; i++)
                    {
                        JObject repoNode = (JObject)recentReleasesJson[i];
                        var jenkinsUsers = new List<Jenkins_User>();
                        string url = (string)repoNode["server"];
                        string date = (string)repoNode["lastUsageTimestamp"];
                        JArray users = (JArray)repoNode["users"];
                        if (users.Count != 0)
                            for (int j = 0; j < users.Count; j++)
                            {
                                JObject users_node = (JObject)users[j];
                                string user_name = (string)users_node["name"];
                                string user_date = (string)users_node["lastUsageTimestamp"];
                                DateTime tempDate = DateTime.MinValue;
                                // A failed parse keeps tempDate at MinValue, so that user sorts
                                // last.
                                DateTime.TryParse(user_date, out tempDate);
                                jenkinsUsers.Add(new Jenkins_User(user_name, tempDate));
                            }
                        RecentJenkinsServers.Add(new Jenkins_Server(url, jenkinsUsers, date));
                    }
                }
            }
            catch { }
            // Guarantees at least one server so that First below cannot throw when the file is
            // missing, empty or unreadable.
            if (RecentJenkinsServers.Count == 0)
                RecentJenkinsServers.Add(new Jenkins_Server("http://jenkins.example:8080", new List<Jenkins_User>(), DateTime.UtcNow.ToString()));
            // Sorting users here makes the first user of each server the most recent one, which
            // CurrentUser and the Users list rely on.
            foreach(var _temp in RecentJenkinsServers)
            {
                _temp.Users = _temp.Users.OrderByDescending(x => x.LastUsageTimestamp).ToList();
            }
            RecentJenkinsServers = RecentJenkinsServers.OrderByDescending(x => x.LastUsageTimestamp).ToList();

            // Servers must be filled and sorted before CurrentServer is set, because its setter
            // looks the server up in RecentJenkinsServers to fill Users.
            Servers = RecentJenkinsServers.Select(x => x.URL).ToList();
            var first = RecentJenkinsServers.First();
            CurrentServer = String.IsNullOrEmpty(serverURL) ? first.URL : serverURL;
            // With no user given, the most recent user of the newest server is preselected, or an
            // empty name if that server has none.
            CurrentUser = String.IsNullOrEmpty(user) ? (first.Users.Count != 0 ? first.Users.First().Name : string.Empty) : user;
        }
        /// <summary>
        /// Opens the form prefilled with an existing user's server and name.
        /// </summary>
        public JenkinsAuthorizationForm(Jenkins_User currentUser) : this(currentUser.Server, currentUser.Name)
        { }
        /// <summary>
        /// Requests url plus /api/json with the given Authorization header and returns the name of
        /// every entry of its jobs array, in response order.
        /// </summary>
        public static List<string> GetJobsList(string url, string auth, CookieContainer cookies)
        {
            List<string> list = new List<string>();
            HttpStatusCode result;
            byte[] bytes = Utils.ExecuteHTTPRequest(url + "/api/json", "GET", new Dictionary<string, string> {
                    { "Authorization", auth }
                }, cookies, out result, silent: true);
            string jsonString = Encoding.UTF8.GetString(bytes);
            JToken jToken = null;
            // The status is checked first, so a non-OK response throws without parsing the body; a
            // 401, for example, gives a message ending in Unauthorized. An OK body containing
            // errorMessages throws with that token as compact JSON.
            if (result != HttpStatusCode.OK || JObject.Parse(jsonString).TryGetValue("errorMessages", out jToken))
                throw new Exception("Failed list linked inward issues. Reason: " + ((jToken == null) ? result.ToString() : jToken.ToString(Formatting.None, Array.Empty<JsonConverter>())));
            JArray arrayDocument = JObject.Parse(jsonString)["jobs"] as JArray;
            string textToscreen;
            for (int i = 0; i < arrayDocument.Count; i++)
            {
                JObject issueNode = (JObject)arrayDocument[i];
                textToscreen = (string)issueNode["name"];
                list.Add(textToscreen);
            }
            return list;
        }
        private void LogInButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // One UTC timestamp is shared by the new user, the server entry and any existing
                // user entry.
                var currentTimestamp = DateTime.UtcNow;
                var currentUser = new Jenkins_User(CurrentServer, CurrentUser, passwordBox.Password, currentTimestamp);
                List<string> availableJobs = null;

                // The job list is fetched in the background behind a loading message, then copied
                // on the dispatcher thread and sorted descending, so build-a, build-c, build-b
                // becomes build-c, build-b, build-a. A false return turns the captured exception
                // into one the catch below reports.
                if (!Utils.ExecuteActionInBackground(() =>
                {
                    var jobNames = GetJobsList($"{CurrentServer}/view/esd-ci-pipelines", currentUser.Authorization, new CookieContainer());
                    Application.Current.Dispatcher.Invoke(() => { availableJobs = jobNames.OrderByDescending(x => x).ToList(); });
                }, "Retrieving available jobs...", "Loading", null, out Exception retrieveJobsException))
                    throw new Exception($"Failed to retrieve available jobs. Reason: {retrieveJobsException.Message}");

                // Recent servers are only updated after the credentials have proved usable by
                // fetching jobs.
                if (RecentJenkinsServers.Any(x => x.URL == CurrentServer))
                {
                    var srv = RecentJenkinsServers.First(x => x.URL == CurrentServer);
                    srv.LastUsageTimestamp = currentTimestamp;
                    // A known user only gets a fresh timestamp; the stored user object is kept
                    // instead of currentUser.
                    if (srv.Users.Any(x => x.Name == CurrentUser))
                    {
                        var user = srv.Users.First(x => x.Name == CurrentUser);
                        user.LastUsageTimestamp = currentTimestamp;
                    }
                    else
                        srv.Users.Add(currentUser);
                }
                else
                {
                    var list = new List<Jenkins_User>() { currentUser };
                    // A new server is appended at the end; the next constructor run re-sorts the
                    // list by timestamp.
                    RecentJenkinsServers.Add(new Jenkins_Server(CurrentServer, list, currentTimestamp));
                }
                // If saving throws, the catch reports it, the window stays open, the credential is
                // not stored and no event is raised.
                WriteIntoRecentJenkinsServers();
                Window.GetWindow(this).Close();

                CredentialManager.WriteCredential(CurrentServer, CurrentUser, passwordBox.Password);
                OnSuccessfulAuth(currentUser, availableJobs);
            }
            catch (Exception exp)
            {
                // Every failure above, including job retrieval and file saving, is reported here.
                DialogService.ReportException("Login failed", exp);
            }
        }
        /// <summary>
        /// Serialises RecentJenkinsServers into the shape the constructor reads: an array of
        /// objects with server, users (name and lastUsageTimestamp) and lastUsageTimestamp. Each
        /// call replaces the whole file.
        /// </summary>
        public void WriteIntoRecentJenkinsServers()
        {
            string fileLocation = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + $"\\eis\\regression_tool\\RecentJenkinsServers.json";
            FileInfo fInfo = new FileInfo(fileLocation);

            JArray json = new JArray();
            foreach (var item in RecentJenkinsServers)
            {
                JObject _Server = new JObject();
                _Server.Add("server", item.URL);

                JArray userList = new JArray();
                foreach (var user in item.Users)
                {
                    JObject _User = new JObject();
                    _User.Add("name", user.Name);
                    _User.Add("lastUsageTimestamp", user.LastUsageTimestamp);
                    userList.Add(_User);
                }
                _Server.Add("users", userList);
                _Server.Add("lastUsageTimestamp", item.LastUsageTimestamp);
                json.Add(_Server);
            }

            try
            {
                File.WriteAllText(fileLocation, json.ToString(Formatting.Indented));
            }
            catch (Exception e)
            {
                // The caught exception is wrapped by its message only, so its type and stack trace
                // do not reach the caller.
                throw new Exception("Error during saving recent JIRA servers file: " + e.Message);
            }
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the hosting window without saving anything or raising OnSuccessfulAuth.
            Window.GetWindow(this).Close();
        }
    }
}
