/*
 * Shows a WPF login form for Bitbucket, JIRA, Jenkins, Artifactory or custom servers inside a
 * popup dialog, and reports a successful login through callback delegates. The constructor fills
 * the server and user fields from its arguments, per-type defaults and a JSON history of recent
 * servers read from disk, then fills the password from the credential store. On Log In, the
 * supplied AuthorizationMethod checks the three values. On success the history and stored
 * credentials are updated, the JSON is saved under a per-type property, the window closes and a
 * success callback fires. Bound properties raise PropertyChanged so the XAML fields follow the
 * state.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Navigation;
using SystemCommands = System.Windows.SystemCommands;
using RegressionTool.Components.Helpers;
using System.Windows.Controls;
using RegressionTool.Components.Controls;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Linq;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
	/// <summary>
	/// Interaction logic for SimpleLoginForm.xaml
	/// </summary>
	public partial class SimpleLoginForm : UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Property names are passed as string literals, so renaming a property means updating its
		/// string too, or bindings stop refreshing.
		/// </summary>
		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// SuccessfulLogin receives server, user and password for every type except Jenkins, which
		/// gets SuccessfulLoginJenkins with a JenkinsUser instead; ShowDialog attaches its own
		/// temporary handlers to both.
		/// </summary>
		public Action<string, string, string> SuccessfulLogin;
		public Action<JenkinsUser> SuccessfulLoginJenkins;
		/// <summary>
		/// Called with server, user and password, and true means success; a null delegate counts as
		/// a failed login.
		/// </summary>
		public Func<string, string, string, bool> AuthorizationMethod;

		/// <summary>
		/// In-memory history for the current Type, holding each server with its users and last-use
		/// timestamps; it feeds the Servers and Users lists and is serialized back after a
		/// successful login.
		/// </summary>
		private List<Server> _RecentServers = new List<Server>();
		/// <summary>
		/// Whole parsed shared history document, with one array per server type under the names in
		/// _Properties; it is kept so a save replaces only the current type's property.
		/// </summary>
		private JObject _RecentServersJObject = null;

		private List<string> _Servers = new List<string>();
		private List<string> _Users = new List<string>();
		private string _CurrentServer = string.Empty;
		private string _CurrentUser = string.Empty;
		private bool _CanUserChangeServer = true;
		private bool _CanUserChangeName = true;
		private ServerType _Type = ServerType.Custom;
		private string _PluginServer = "http://plugins.example:10000";

		private string _PasswordBox_Label = "Password:";

		/// <summary>
		/// Maps a type to its property name in the shared history file; Custom has no entry, and
		/// every lookup is reached only when Type is not Custom.
		/// </summary>
		private static Dictionary<ServerType, string> _Properties = new Dictionary<ServerType, string>() {
			 {ServerType.Bitbucket,  "recentBitbucketServers"},
			 {ServerType.JIRA,       "recentJIRAServers"},
			 {ServerType.Jenkins,    "recentJenkinsServers"},
			 {ServerType.Artifactory,"recentArtifactoryServers"}
		};
		/// <summary>
		/// Per-type history files that ReadRecentServersFile prefers for JIRA and Jenkins when
		/// present, and that DeleteOldRecentServersFile removes after a save.
		/// </summary>
		public const string RECENT_JIRA_SERVERS_FILE = "RecentJIRAServers.json";
		public const string RECENT_JENKINS_SERVERS_FILE = "RecentJenkinsServers.json";
		public const string RECENT_SERVERS_FILE = "RecentServers.json";
		public const string DEFAULT_BITBUCKET_SERVER = "https://bitbucket.org";
		public const string DEFAULT_JIRA_SERVER = "https://jira.example";
		public const string DEFAULT_ARTIFACTORY_SERVER = "https://artifactory.example/artifactory";
		public const string DEFAULT_JENKINS_SERVER = "http://jenkins.example:8080";

		/// <summary>
		/// IsJenkins and IsJira are computed from Type, so their bindings are notified here as
		/// well.
		/// </summary>
		public ServerType Type
		{
			get => _Type;

			set
			{
				_Type = value;
				NotifyPropertyChanged("Type");
				NotifyPropertyChanged("IsJenkins");
				NotifyPropertyChanged("IsJira");
			}
		}

		public string WindowName => $"{Type.ToString()} Login Form";

		public string CurrentServer
		{
			get => _CurrentServer;

			set
			{
				_CurrentServer = value;
				// Picking a known server replaces Users with that server's user names in stored
				// order; an unknown URL leaves the previous list in place.
				if (_RecentServers.Any(x => x.URL == value))
				{
					Users = _RecentServers.First(x => x.URL == value).Users.Select(y => y.Name).ToList();
				}
				NotifyPropertyChanged("CurrentServer");
			}
		}

		public string CurrentUser
		{
			get => _CurrentUser;

			set
			{
				_CurrentUser = value;
				NotifyPropertyChanged("CurrentUser");
			}
		}

		public List<string> Servers
		{
			get => _Servers;

			set
			{
				_Servers = value;
				NotifyPropertyChanged("Servers");
			}
		}

		public List<string> Users
		{
			get => _Users;

			set
			{
				_Users = value;
				NotifyPropertyChanged("Users");
			}
		}

		public bool CanUserChangeServer
		{
			get => _CanUserChangeServer;

			set
			{
				_CanUserChangeServer = value;
				NotifyPropertyChanged("CanUserChangeServer");
			}
		}

		public bool CanUserChangeName
		{
			get => _CanUserChangeName;

			set
			{
				_CanUserChangeName = value;
				NotifyPropertyChanged("CanUserChangeName");
			}
		}

		public bool IsJenkins => Type == ServerType.Jenkins;

		public bool IsJira => Type == ServerType.JIRA;


		public string PluginServer
		{
			get => _PluginServer;

			set
			{
				_PluginServer = value;
				NotifyPropertyChanged("PluginServer");
			}
		}

		public string PasswordBox_Label
		{
			get => _PasswordBox_Label;

			set
			{
				_PasswordBox_Label = value;
				NotifyPropertyChanged("PasswordBox_Label");
			}
		}



		public SimpleLoginForm(Func<string, string, string, bool> authorization, ServerType type, User user) :
			this(authorization, type, user.ServerURL, user.Name, null)
		{
		}
		public SimpleLoginForm(Func<string, string, string, bool> authorization, JenkinsUser user) :
			this(authorization, ServerType.Jenkins, user.ServerURL, user.Name, user.PluginServer)
		{
		}
		public SimpleLoginForm(
			Func<string, string, string, bool> authorization, 
			ServerType type, 
			string serverURL = null,
			string user = null,
			string pluginServer = null
		)
		{
			AuthorizationMethod = authorization;
			Type = type;

			//Определение заполнения полей: Server URL, User
			if (string.IsNullOrEmpty(serverURL))
			{
				// Without a URL argument the field starts at the type's default server, or empty
				// for Custom; this value survives only when there is no history, because the most
				// recent history entry replaces it further down.
				switch (Type)
				{
					case ServerType.Bitbucket:
						CurrentServer = DEFAULT_BITBUCKET_SERVER;
						break;
					case ServerType.JIRA:
						CurrentServer = DEFAULT_JIRA_SERVER;
						break;
					case ServerType.Jenkins:
						CurrentServer = DEFAULT_JENKINS_SERVER;
						break;
					case ServerType.Artifactory:
						CurrentServer = DEFAULT_ARTIFACTORY_SERVER;
						break;
					case ServerType.Custom:
						CurrentServer = "";
						break;
				}
			}
			else
			{
				CurrentServer = serverURL;
			}

			if (IsJira)
			{
				// JIRA logins take an API token in the password box, so only the label changes.
				PasswordBox_Label = "API Token:";
			}

			// Custom servers keep no history; for other types a missing file or property yields
			// null and the history stays empty.
			if (Type != ServerType.Custom)
			{
				JArray recentServersJArray = ReadRecentServersFile();
				if (recentServersJArray != null)
				{
					ReadRecentServersJArray(recentServersJArray);
				}				
			}

			// Each server's users are sorted newest first so the first user is the most recently
			// used; with no history, one entry for the current server is created so that First()
			// below always finds an element.
			if (_RecentServers.Count != 0)
			{
				_RecentServers.OrderBy(x => x.LastUsageTimestamp);
				foreach (Server server in _RecentServers)
				{
					server.Users = server.Users.OrderByDescending(x => x.LastUsageTimestamp).ToList();
				}
			}
			else
			{
				_RecentServers.Add(new Server(CurrentServer, new List<User>(), DateTime.UtcNow.ToString()));
			}

			// Newest server first, and Servers feeds the dropdown in that order.
			_RecentServers = _RecentServers.OrderByDescending(x => x.LastUsageTimestamp).ToList();

			Servers = _RecentServers.Select(x => x.URL).ToList();
			var currentServer = _RecentServers.First();

			// An explicit URL or user argument wins; otherwise the most recent server and its most
			// recent user are picked, or an empty user if that server has none. Setting
			// CurrentServer also reloads Users.
			CurrentServer = string.IsNullOrEmpty(serverURL) ? currentServer.URL : serverURL;
			CurrentUser = string.IsNullOrEmpty(user) ? (currentServer.Users.Count != 0 ? currentServer.Users.First().Name : string.Empty) : user;

			// InitializeComponent must come before UpdatePassword, which writes to the PasswordBox
			// element created from the XAML.
			InitializeComponent();

			UpdatePassword();

			//Передвижение фокуса
			this.Loaded += SetFocus;
		}

		/// <summary>
		/// Runs on Loaded, because elements cannot take keyboard focus before they are shown. Focus
		/// goes to the first empty field: server, then user, otherwise the password with its text
		/// selected so typing replaces a prefilled value.
		/// </summary>
		private void SetFocus(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(CurrentServer))
			{
				ServerField.Focus();
				Keyboard.Focus(ServerField.textBox);
			}
			else
			{
				if (string.IsNullOrEmpty(CurrentUser))
				{
					UserNameField.Focus();
					Keyboard.Focus(UserNameField);
				}
				else
				{
					PasswordBox.Focus();
					PasswordBox.SelectAll();
				}
			}
		}

		/// <summary>
		/// Returns true only if a success callback fired before BuildWindow returned. The local
		/// handlers are removed afterwards, so repeated calls do not pile up handlers, and the
		/// caller's own handlers stay attached.
		/// </summary>
		public bool ShowDialog()
		{
			bool result = false;
			Action<string, string, string> f = (serv, usr, pwd) =>
			{
				result = true;
			};
			SuccessfulLogin += f;
			Action<JenkinsUser> fj = usr =>
			{
				result = true;
			};
			SuccessfulLoginJenkins += fj;

			double height = Type == ServerType.Jenkins ? (MinHeight + 83) : (MinHeight + 30);

			this.BuildWindow();

			SuccessfulLogin -= f;
			SuccessfulLoginJenkins -= fj;

			return result;
		}

		/// <summary>
		/// Wraps this control in a new borderless, non-resizable window that is styled from the
		/// theme dictionary, sized to its content and centered; Escape and the system close command
		/// both close it.
		/// </summary>
		private void BuildWindow()
		{
			var themeDictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/RegressionTool;component/Themes/WindowsStyle.xaml", UriKind.Relative));

			var win = new Window();
			win.Title = WindowName;
			win.ResizeMode = ResizeMode.NoResize;
			win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			win.Style = (Style)themeDictionary["PopupWindowStyle"];
			win.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, Utils.OnCloseWindow));
			win.PreviewKeyDown += (sender, e) =>
			{
				if (e.Key == Key.Escape)
				{
					win.Close();
				}
			};
			win.Content = this;
			win.SizeToContent = SizeToContent.WidthAndHeight;
			win.WindowStyle = WindowStyle.None;
			DialogService.ShowDialog(win);
		}

		/// <summary>
		/// Server, user and password are checked in that order, and the first empty one is reported
		/// before returning. On success, history and credentials are saved before the window
		/// closes, and the callbacks run after it closes. An exception thrown before Close leaves
		/// the window open, and it is reported as a login failure.
		/// </summary>
		private void LogInButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (string.IsNullOrEmpty(CurrentServer))
				{
					DialogService.ReportException("URL field can not be empty!", "", "");
					return;
				}
				if (string.IsNullOrEmpty(CurrentUser))
				{
					DialogService.ReportException("User field can not be empty!", "", "");
					return;
				}

				if (string.IsNullOrEmpty(PasswordBox.Password))
				{
					DialogService.ReportException("Password field can not be empty!", "", "");
					return;
				}

				// A false result shows nothing here; any message is left to AuthorizationMethod.
				var result = AuthorizationMethod?.Invoke(CurrentServer, CurrentUser, PasswordBox.Password) ?? false;
				if (result)
				{
					if (Type != ServerType.Custom)
					{
						UpdateRecentServersByNewUser();
						WriteRecentServersFile();
					}
					
					Window.GetWindow(this).Close();

					if (Type == ServerType.Jenkins)
					{
						// Jenkins callers get the plugin server along with the credentials.
						var user = new JenkinsUser(CurrentServer, CurrentUser, PasswordBox.Password, PluginServer);
						SuccessfulLoginJenkins?.Invoke(user);
					}
					else
					{
						SuccessfulLogin?.Invoke(CurrentServer, CurrentUser, PasswordBox.Password);
					}
				}
			}
			catch (Exception ex)
			{
				DialogService.ReportException("Login failed", ex);
			}
		}

		/// <summary>
		/// Stores the current type's array in the shared document, creating the document if none
		/// was read, and writes it as indented JSON to the local application data folder. It then
		/// removes the per-type file. Failures are rethrown as a plain Exception carrying the
		/// original message, which the click handler reports.
		/// </summary>
		private void WriteRecentServersFile()
		{
			try
			{
				if (Type != ServerType.Custom)
				{
					_RecentServersJObject = _RecentServersJObject ?? new JObject();

					JArray recentServersJArray = BuildRecentServersJArray();
					_RecentServersJObject[ _Properties[Type] ] = recentServersJArray;
					string recentServerFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\eis\regression_tool\" + RECENT_SERVERS_FILE;
					FileInfo recentServersFileInfo = new System.IO.FileInfo(recentServerFilePath);
					File.WriteAllText(recentServerFilePath, _RecentServersJObject.ToString(Formatting.Indented));

					DeleteOldRecentServersFile();
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error during saving recent JIRA servers file: " + ex.Message);
			}
		}

		/// <summary>
		/// Produces an array of objects with server, users (each with name and lastUsageTimestamp)
		/// and lastUsageTimestamp, which is the shape ReadRecentServersJArray parses.
		/// </summary>
		private JArray BuildRecentServersJArray()
		{
			JArray recentServersJArray = new JArray();
			foreach (Server server in _RecentServers)
			{
				JObject serverJObject = new JObject();
				serverJObject.Add("server", server.URL);
				JArray usersJArray = new JArray();
				foreach (User user in server.Users)
				{
					JObject userJObject = new JObject();
					userJObject.Add("name", user.Name);
					userJObject.Add("lastUsageTimestamp", user.LastUsageTimestamp);
					usersJArray.Add(userJObject);
				}
				serverJObject.Add("users", usersJArray);
				serverJObject.Add("lastUsageTimestamp", server.LastUsageTimestamp);

				recentServersJArray.Add(serverJObject);
			}

			return recentServersJArray;
		}

		/// <summary>
		/// Stamps the server and user with one UTC time so both sort first next time; an unknown
		/// server is added with this single user. Matching is by exact string, so a URL that
		/// differs by case or a trailing slash becomes a separate entry. The password is also
		/// stored under the server URL, where UpdatePassword later reads it.
		/// </summary>
		private void UpdateRecentServersByNewUser()
		{
			DateTime currentTimestamp = DateTime.UtcNow;
			if (_RecentServers.Any(x => x.URL == CurrentServer))
			{
				Server currentServer = _RecentServers.First(x => x.URL == CurrentServer);
				currentServer.LastUsageTimestamp = currentTimestamp;
				if (currentServer.Users.Any(x => x.Name == CurrentUser))
				{
					User user = currentServer.Users.First(x => x.Name == CurrentUser);
					user.LastUsageTimestamp = currentTimestamp;
				}
				else
				{
					currentServer.Users.Add(new User(CurrentUser, currentTimestamp));	
				}
			}
			else
			{
				List<User> users = new List<User>() { new User(CurrentUser, currentTimestamp) };
				_RecentServers.Add(new Server(CurrentServer, users, currentTimestamp));
			}
			CredentialManager.WriteCredential(CurrentServer, CurrentUser, PasswordBox.Password);
		}

		/// <summary>
		/// Errors are swallowed, so a locked per-type file does not fail the save.
		/// </summary>
		private void DeleteOldRecentServersFile()
		{
			try
			{
				string fileName = Type == ServerType.JIRA ? RECENT_JIRA_SERVERS_FILE : RECENT_JENKINS_SERVERS_FILE;
				string recentJiraServerFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\eis\regression_tool\" + fileName;
				FileInfo recentJiraServersFileInfo = new System.IO.FileInfo(recentJiraServerFilePath);
				if (recentJiraServersFileInfo.Exists)
				{
					recentJiraServersFileInfo.Delete();
				}
			}
			catch 
			{

			}
		}

		/// <summary>
		/// For JIRA and Jenkins, an existing per-type file is parsed as a bare array and returned.
		/// Otherwise the shared file is parsed as an object and cached in _RecentServersJObject,
		/// and the property for Type is returned. Null means no file or no property. Read and parse
		/// errors are rethrown with the type in the message, and the constructor does not catch
		/// them.
		/// </summary>
		private JArray ReadRecentServersFile()
		{
			if (Type == ServerType.JIRA || Type == ServerType.Jenkins)
			{
				string fileName = Type == ServerType.JIRA ? RECENT_JIRA_SERVERS_FILE : RECENT_JENKINS_SERVERS_FILE;
				string recentJiraServerFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\eis\regression_tool\" + fileName;
				FileInfo recentJiraServersFileInfo = new System.IO.FileInfo(recentJiraServerFilePath);
				if (recentJiraServersFileInfo.Exists)
				{
					try
					{
						string hjsonBody = File.ReadAllText(recentJiraServersFileInfo.FullName);
						return JArray.Parse(hjsonBody);
					}
					catch (Exception ex)
					{
						throw new Exception("Error during reading recent " + Type.ToString() + " servers file: " + ex.Message);
					}
				}
			}

			string recentServerFilePath = GlobalConfigs.ToolDataFolder + @"\" + RECENT_SERVERS_FILE;
			FileInfo recentServersFileInfo = new System.IO.FileInfo(recentServerFilePath);
			if (recentServersFileInfo.Exists)
			{
				try
				{
					string hjsonBody = File.ReadAllText(recentServersFileInfo.FullName);
					_RecentServersJObject = JObject.Parse(hjsonBody);
					if (_RecentServersJObject[_Properties[Type]] != null)
					{
						return (JArray)_RecentServersJObject[_Properties[Type]];
					}
				}
				catch (Exception ex)
				{
					throw new Exception("Error during reading recent " + Type.ToString() + " servers file: " + ex.Message);
				}
			}
			return null;
		}

		/// <summary>
		/// Rebuilds _RecentServers from the array. A user timestamp that fails to parse becomes
		/// DateTime.MinValue, so that user sorts last, while the server timestamp is passed on as
		/// the raw string. Each entry must be an object with a users array of objects, otherwise
		/// the casts or the loop throw.
		/// </summary>
		private void ReadRecentServersJArray(JArray recentServersJArray)
		{
			if (recentServersJArray != null)
			{
				_RecentServers.Clear();
				foreach (JObject oneServerJObject in recentServersJArray)
				{
					string server = (string)oneServerJObject["server"];
					string lastUsageTImestamp = (string)oneServerJObject["lastUsageTimestamp"];
					JArray usersJArray = (JArray)oneServerJObject["users"];
					List<User> users = new List<User>();
					foreach (JObject oneUserJObject in usersJArray)
					{
						string name = (string)oneUserJObject["name"];
						string usageTimestamp = (string)oneUserJObject["lastUsageTimestamp"];
						DateTime usageDateTime = DateTime.MinValue;
						DateTime.TryParse(usageTimestamp, out usageDateTime);
						users.Add(new User(name, usageDateTime));
					}

					_RecentServers.Add(new Server(server, users, lastUsageTImestamp));
				}
			}
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Window.GetWindow(this).Close();
		}

		/// <summary>
		/// Choosing a server from the dropdown tries to fill the user and password from stored
		/// credentials.
		/// </summary>
		private void AutoCompleteTextBox_DropDownClosed(object sender, EventArgs e)
		{
			UpdatePassword();
		}

		/// <summary>
		/// Looks up the credential stored under the exact server URL and ignores lookup errors. A
		/// hit with a non-empty password overwrites both the user field and the password box; an
		/// empty password changes nothing.
		/// </summary>
		private void UpdatePassword()
		{
			if (string.IsNullOrEmpty(CurrentServer))
			{
				return;
			}

			Credential cred = null;
			try
			{
				cred = CredentialManager.ReadCredential(CurrentServer);
			}
			catch
			{

			}
			if (cred != null && !string.IsNullOrEmpty(cred.Password))
			{
				CurrentUser = cred.UserName;
				PasswordBox.Password = cred.Password;
			}
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Opens the link target through Process.Start and marks the event handled, so the
			// hyperlink does not navigate on its own.
			var psi = new ProcessStartInfo(e.Uri.AbsoluteUri);
			Process.Start(psi);
			e.Handled = true;
		}
	}
}
