/*
 * Shows a dialog where the user picks an action type, names a workflow and fills in task
 * parameters, then either sends a run request or saves the settings as a profile file. Profile
 * text is a list of records separated by '!'. ParseProfile reads that text into the parameter form
 * (sv_form) and the action combo box, and Upload writes the form back in the same record layout
 * under /profile/workflows/. makeRunNowRTRMessage builds the request from the combo index, the
 * workflow name and the form parameters; RunNow sends it, and the RTR tab shows a preview of it.
 * Loading and saving share profileName, profileFolder and the path text box, and OnProfileUpdated
 * is raised after each save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using SolmeNex.Windows;
using MonitoringControls.Data;
using TaskDialogInterop;
using SolmeNex.Windows.WorkflowsPropertiesUniform;
using MonitoringControls.Components.ProfileControl;
using SolmeNex.Controls;

namespace MonitoringControls.Components
{
    /// <summary>
    /// Interaction logic for RunWithTagsWindow.xaml
    /// </summary>
    public partial class RunWithTagsWindow : Window
    {
        /// <summary>
        /// Holds the content delivered by the browse dialog's download event. openProfileBtn_Click
        /// clears it before opening the dialog, so an empty value afterwards means nothing was
        /// downloaded.
        /// </summary>
        public string profileValue = "";
        private string _value = "";
        /// <summary>
        /// Name used when saving. Upload may take it from the path box and rewrites it to end in
        /// ".profile" when building the saved path.
        /// </summary>
        public string profileName = "";
        /// <summary>
        /// Comes from a PROFILEFOLDER record or from SetProfileFolder. Upload appends it as its own
        /// record only when it is non-empty.
        /// </summary>
        public string profileFolder = "";
        public IRequestManager RequestManager { get; set; }
        public delegate void ProfileUpdateHandler(object sender, ProfileChangedEventArgs e);
        public static readonly DependencyProperty WorkflowsLoaderVisibilityProperty =
               DependencyProperty.Register("WorkflowsLoaderVisibility", typeof(Visibility), typeof(RunWithTagsWindow), new PropertyMetadata(Visibility.Collapsed));
        public string WorkflowsLoaderVisibility
        {
            get { return (string)GetValue(WorkflowsLoaderVisibilityProperty); }
            set { SetValue(WorkflowsLoaderVisibilityProperty, value); }
        }

        /// <summary>
        /// Raised at the end of Upload, after the file list has been saved, with the saved path,
        /// the path box text, the profile text without its folder record, the folder and the
        /// workflow marker.
        /// </summary>
        public event ProfileUpdateHandler OnProfileUpdated;
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// ParseProfile may change the combo index, so SetWorkflowPanelVisibility runs last to
        /// match the name panel to the action the profile chose.
        /// </summary>
        public RunWithTagsWindow(string profileName, string profileContent , IRequestManager requestManager)
        {
            InitializeComponent();
            ParseProfile(profileContent);
            this.profileName = profileName;
            ProfileFilePath.Text = "/profile/workflows/" + profileName;
            RequestManager = requestManager;
            SetWorkflowPanelVisibility();
        }

        /// <summary>
        /// Same as the previous constructor, except that entries in taskParams override or extend
        /// the values parsed from the profile.
        /// </summary>
        public RunWithTagsWindow(string profileName, string profileContent, Dictionary<string, string> taskParams, IRequestManager requestManager)
        {
            InitializeComponent();
            ParseProfile(profileContent, taskParams);
            this.profileName = profileName;
            ProfileFilePath.Text = "/profile/workflows/" + profileName;
            RequestManager = requestManager;    
            SetWorkflowPanelVisibility();
        }

        /// <summary>
        /// Uses value when it has at least one entry and ovdValue otherwise. For example, an empty
        /// value and an ovdValue of {A:1} fill the form with A=1; a null value also falls through
        /// to ovdValue.
        /// </summary>
        public RunWithTagsWindow(string workflowName, Dictionary<string, string> value, Dictionary<string, string> ovdValue, IRequestManager requestManager)
        {
            InitializeComponent();
            tb_wrkflName.Text = workflowName;
            var param = (value != null && value.Count != 0) ? value : ovdValue;
            sv_form.setParams(param);
            RequestManager = requestManager;
            SetWorkflowPanelVisibility();
        }

        /// <summary>
        /// No profile is parsed here, so the combo box keeps the selection it had after
        /// InitializeComponent.
        /// </summary>
        public RunWithTagsWindow(string workflowName, IRequestManager requestManager)
        {
            InitializeComponent();
            tb_wrkflName.Text = workflowName;
            RequestManager = requestManager;
            SetWorkflowPanelVisibility();
        }

        /// <summary>
        /// Each '!'-separated record is split on ':'. A four-part record that holds both marker
        /// words is a parameter, with its name in parts[1] and its value in parts[3]; for example
        /// "taskParameterName:Region:taskParameterValue:EU" gives Region=EU. Upload escapes ':'
        /// inside values, so a value with an unescaped colon yields more than four parts and the
        /// record is skipped.
        /// </summary>
        private void ParseProfile(string content, Dictionary<string, string> taskParams = null)
        {
            // Keys compare case-insensitively, so "Region" and "region" in one profile collide,
            // and dict.Add throws ArgumentException on the second one.
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var context = content;
            var lines = context.Split('!');
            foreach (var line in lines)
                if (!string.IsNullOrEmpty(line))
                {
                    var parts = line.Split(':');
                    if (parts.Length == 4)
                    {
                        // Contains tests the array's elements without regard to position, so the
                        // two marker words may sit in any of the four slots.
                        if (parts.Contains("taskParameterName") &&
                            parts.Contains("taskParameterValue"))
                        {
                            // The PROFILEDWORKFLOW record selects the action type and never
                            // becomes a form parameter.
                            if (parts[1].Equals("PROFILEDWORKFLOW",
                                StringComparison.OrdinalIgnoreCase))
                            {
                                // "MC2@name" selects index 4 and puts name in the box. A value
                                // with a second '@', such as "MC2@a@b", splits into three pieces
                                // and leaves the combo and the box unchanged.
                                if (parts[3].StartsWith("MC2@"))
                                {
                                    string[] str = parts[3].Split('@');
                                    if (str.Length == 2)
                                    {
                                        ActionTypeBox.SelectedIndex = 4;
                                        tb_wrkflName.Text = str[1];
                                    }

                                }
                                else {
                                    // These are the markers Upload writes for indices 1 to 3. Any
                                    // other value is taken as a plain workflow name with index 0.
                                    switch (parts[3])
                                    {
                                        case "EXTRACT": ActionTypeBox.SelectedIndex = 1; break;
                                        case "EXTRACTSERVICE": ActionTypeBox.SelectedIndex = 2; break;
                                        case "EBS": ActionTypeBox.SelectedIndex = 3; break;
                                        default:
                                            ActionTypeBox.SelectedIndex = 0;
                                            tb_wrkflName.Text = parts[3];
                                            break;
                                    }
                                }
                            }

                            else
                                dict.Add(parts[1], Utils.XMLDecode(parts[3]).Replace("\\5C21", "!").Replace("\\5C3A", ":"));
                        }
                    }
                    else if(parts.Length == 2)
                    {
                        // A two-part "PROFILEFOLDER:folder" record sets the folder. A folder
                        // containing ':' produces more parts and is ignored.
                        if (!string.IsNullOrEmpty(parts[0]) && parts[0].Equals("PROFILEFOLDER"))
                        {
                            profileFolder = parts[1];
                        }
                    }
                }

            // ToList copies the keys so values can be reassigned while looping. Every stored value
            // goes through the same decode and unescape steps a second time here.
            foreach (var key in dict.Keys.ToList())
            {
                dict[key] = Utils.XMLDecode(dict[key]).Replace("\\5C21", "!").Replace("\\5C3A", ":");
            }

            // Task parameters win over profile values. For example, profile Region=EU plus
            // taskParams Region=US gives US, and keys not in the profile are added. Because of the
            // case-insensitive comparer, "region" replaces "Region".
            if (taskParams != null)
            {
                foreach (var pair in taskParams)
                {
                    if (dict.ContainsKey(pair.Key))
                    {                      
                        dict[pair.Key] = taskParams[pair.Key];
                    }
                    else
                    {
                        dict.Add(pair.Key, pair.Value);
                    }
                }
            }

            sv_form.setParams(dict);
        }

        /// <summary>
        /// The name panel is shown only for indices 0 and 4, the two action types whose request
        /// uses tb_wrkflName. The null check covers calls made before the XAML elements exist.
        /// </summary>
        private void SetWorkflowPanelVisibility()
        {
            if(WorkflowNamePanel != null)
            {
                switch (ActionTypeBox.SelectedIndex)
                {
                    case 0:
                    case 4: WorkflowNamePanel.Visibility = Visibility.Visible; break;
                    default: WorkflowNamePanel.Visibility = Visibility.Collapsed; break;
                }
            }
        }

        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            RunNow();
        }

        /// <summary>
        /// With index 0 and an empty name, an error is shown and nothing is sent. Otherwise the
        /// request is sent, with the combo text in lower case as the second and third arguments. An
        /// empty response, or one ending in "false", counts as success: the activity views are
        /// refreshed and the window closes. Any other response is shown in a dialog.
        /// </summary>
        public void RunNow()
        {        
            if (ActionTypeBox.SelectedIndex == 0 && string.IsNullOrEmpty(tb_wrkflName.Text))
            {
                TaskDialogResult result = TaskDialog.Show(
                                   new TaskDialogOptions
                                   {
                                       Owner = Utils.ActiveWindow,
                                       Title = "Error",
                                       MainInstruction = "Workflow name cannot be empty",
                                       CommonButtons = TaskDialogCommonButtons.Close,
                                       AllowDialogCancellation = true,
                                       MainIcon = VistaTaskDialogIcon.Error
                                   });
            }
            else
            {
                string filename = "";
                // A null result from the form stops the run here. makeRunNowRTRMessage reads the
                // form again on its own.
                Dictionary<string, string> uiParams = sv_form.getParams();
                if (uiParams == null) return;
                if (ProfilePanel.Visibility != Visibility.Collapsed)
                {
                    var _path = ProfileFilePath.Text;
                    filename = System.IO.Path.GetFileName(_path);
                }
                var tdIcon = VistaTaskDialogIcon.Error;
                string response = "";
                try
                {
                    string retval2 = RequestManager.WSRequest(makeRunNowRTRMessage(), ActionTypeBox.Text.ToLower(), ActionTypeBox.Text.ToLower(), out response);
                    if (string
                        .IsNullOrEmpty(response) ||
                        response.EndsWith("false"))
                    {
                        RefreshProcesses();
                        this.Close();
                    }
                    else
                    {
                        TaskDialogResult result = TaskDialog.Show(
                                   new TaskDialogOptions
                                   {
                                       Owner = Utils.ActiveWindow,
                                       Title = "Information",
                                       MainInstruction = response,
                                       CommonButtons = TaskDialogCommonButtons.Close,
                                       AllowDialogCancellation = true,
                                       MainIcon = tdIcon
                                   });
                    }
                }
                catch
                {
                    TaskDialogResult result = TaskDialog.Show(
                                 new TaskDialogOptions
                                 {
                                     Owner = Utils.ActiveWindow,
                                     Title = "Information",
                                     MainInstruction = response,
                                     CommonButtons = TaskDialogCommonButtons.Close,
                                     AllowDialogCancellation = true,
                                     MainIcon = tdIcon
                                 });
                }
            }
        }

        /// <summary>
        /// For every open MTWindow, the activity grid is refreshed and EJMBtn on
        /// MTWindow.MainWindow is set to checked if it is not already.
        /// </summary>
        private void RefreshProcesses()
        {
            foreach (var item in Application.Current.Windows)
            {
                if (item is MTWindow)
                {
                    var window = item as MTWindow;
                    if (window == null) return;
                    window.activityGrid1.Refresh();
                    if (!MTWindow.MainWindow.EJMBtn.IsChecked.Value)
                        MTWindow.MainWindow.EJMBtn.IsChecked = true;
                }
            }
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

      
        /// <summary>
        /// The preview is rebuilt only when the RTR tab becomes the selected item, so it reflects
        /// the form as it is at that moment.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.AddedItems[0] == ti_rtrTab)
            {
                tb_rawRtr.Text = Utils.MakeXMLFormatting( makeRunNowRTRMessage());
            }
        }

        /// <summary>
        /// Each action index sets the stream and ActionType and clears workflowName, so only index
        /// 0 passes the name as the positional argument; index 4 sends it as a WorkflowName
        /// parameter instead. For example, index 2 gives ActionType=EXTRACT, the extract-service
        /// stream and an empty workflowName.
        /// </summary>
        private string makeRunNowRTRMessage()
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            var path = ProfileFilePath.Text;
            var filename = System.IO.Path.GetFileName(path);
            string streamName = "welrilor-2-0_default_cm_control_message";
            string workflowName = tb_wrkflName.Text;
            switch (ActionTypeBox.SelectedIndex)
            {
                case 1:
                    // Index 1 keeps the default stream but adds a StreamName parameter.
                    pars.Add("StreamName", "welrilor-2-0_default_out_q");
                    pars.Add("ActionType", "EXTRACT");
                    workflowName = "";
                    break;
                case 2:
                    streamName = "welrilor-2-0_default_out_extract_service";
                    pars.Add("ActionType", "EXTRACT");
                    workflowName = "";
                    break;
                case 3:
                    streamName = "http://www.elderen.com/eagle_default_ruleservice";
                    pars.Add("ActionType", "EBS");
                    workflowName = "";
                    break;
                case 4:
                    streamName = "http://www.elderen.com/welrilor-2-0_default_cm_wrkfl_listener";
                    pars.Add("ActionType", "EXECUTE");
                    pars.Add("WorkflowName", workflowName);
                    workflowName = "";
                    break;
            }

            // Form parameters are merged after the action entries, so a form key such as
            // "ActionType" is skipped and the action's own value is kept.
            Dictionary<string, string> uiparams = sv_form.getParams();
            foreach (string key in uiparams.Keys)
            {
                if (pars.ContainsKey(key))
                {
                    continue;
                }
                else pars.Add(key, uiparams[key]);
            }
            // The file name comes from the path box, so an empty box sends no ProfileName. Add
            // throws if the form already supplied a ProfileName key.
            if (!string.IsNullOrEmpty(filename)) pars.Add("ProfileName", filename);
            string newRetVal;
            // The second output of GenerateRunRequest is discarded; only the returned request text
            // is used.
            return MonitoringRequestDefinitions.GenerateRunRequest(pars, out newRetVal, streamName, workflowName, false);
        }

        /// <summary>
        /// Opens the browser modally in select-file mode, rooted at /profile/workflows/.
        /// SetProfileValue fills profileValue while the dialog is open, and after ShowDialog
        /// returns any downloaded content is parsed without task parameters.
        /// </summary>
        private void openProfileBtn_Click(object sender, RoutedEventArgs e)
        {
            profileValue = "";
            BrowseFileFolderWindow fManager = new BrowseFileFolderWindow(new Dictionary<string, string> { { ".*", "All Files" } }, true, BrowseFileFolderWindow.ItemsLocations.Plugin, BrowseFileFolderWindow.ItemsLocations.Plugin, "/profile/workflows/", 0, -1, BrowseFileFolderWindow.BrowserMode.SelectFile, "", BrowseFileFolderWindow.ProcessMode.Immediately);
            fManager.ItemWasDownloaded += SetProfileValue;          
            Window container = new Window();
            container.Content = fManager;
            container.ShowDialog();
            if (fManager != null)
            {
                fManager = null;
                container = null;
            }
            else container.Close();
      
            if (!string.IsNullOrEmpty(profileValue))
            {
                ParseProfile(profileValue);
            }

        }

        /// <summary>
        /// Stores the name and content only when both are non-empty, then unsubscribes in either
        /// case, so later downloads from the same browser no longer reach this window.
        /// </summary>
        private void SetProfileValue(object sender, BrowseFileFolderWindow.RoutedEventArgsForDownloadItem e)
        {
            if (!string.IsNullOrEmpty(e.Name) && !string.IsNullOrEmpty(e.Content))
            {
                profileValue = e.Content;
                ProfileFilePath.Text = e.Name;
            }
            var ctrl = sender as BrowseFileFolderWindow;
            if (ctrl != null)
                ctrl.ItemWasDownloaded -= SetProfileValue;
        }

        /// <summary>
        /// The save button is visible only while the text box raising the event holds text.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box != null && !string.IsNullOrEmpty(box.Text))
            {
                saveProfileBtn.Visibility = Visibility.Visible;
            }
            else
            {
                saveProfileBtn.Visibility = Visibility.Collapsed;
            }
        }

        public void SetProfileFolder(string folder)
        {
            profileFolder = folder;
        }

        /// <summary>
        /// Saving requires ZenraRel.UserCanEdit. If both the path box and profileName are empty,
        /// nothing is saved. If only the path box has text, profileName becomes its file name. When
        /// both are set, profileName stays as it is.
        /// </summary>
        private void Upload()
        {
            if (!ZenraRel.UserCanEdit) return;
            if (!string.IsNullOrEmpty(ProfileFilePath.Text) && !string.IsNullOrEmpty(profileName))
            {
                if (profileName.Equals(System.IO.Path.GetFileName(ProfileFilePath.Text))) profileName = System.IO.Path.GetFileName(ProfileFilePath.Text);
            }
            else if (!string.IsNullOrEmpty(ProfileFilePath.Text) && string.IsNullOrEmpty(profileName))
            {
                profileName = System.IO.Path.GetFileName(ProfileFilePath.Text);
            }
            else if (string.IsNullOrEmpty(ProfileFilePath.Text) && string.IsNullOrEmpty(profileName))
            {
                return;
            }
            Dictionary<string, string> pars = sv_form.getParams(false);
            string profileContent = "";
            string workflowName = "";
            string old_workflow = "";
            foreach (KeyValuePair<string, string> kvp in pars)
            {
                // Each value is XML-encoded, and '!' and ':' are replaced with escape sequences,
                // so values cannot split records; ParseProfile reverses these steps. Keys are not
                // escaped, so a key containing ':' produces a record that ParseProfile skips.
                profileContent += "!taskParameterName:" + kvp.Key + ":taskParameterValue:" + Utils.XMLEncode(kvp.Value).Replace("!", "\\5C21").Replace(":", "\\5C3A");
            }

            // PROFILEDWORKFLOW hard code
            if (!profileContent.Contains("PROFILEDWORKFLOW"))
                switch (ActionTypeBox.SelectedIndex)
                {
                    // The marker is added only when "PROFILEDWORKFLOW" appears nowhere in the text
                    // so far; this is a substring test over all keys and values. The
                    // index-to-marker mapping mirrors ParseProfile: index 0 writes the raw name,
                    // and index 4 prefixes it with MC2@.
                    case 0:
                        {
                            profileContent = profileContent + "!taskParameterName:PROFILEDWORKFLOW:taskParameterValue:" + tb_wrkflName.Text;
                            workflowName = tb_wrkflName.Text;
                            break;
                        }
                    case 1:
                        {
                            profileContent += "!taskParameterName:PROFILEDWORKFLOW:taskParameterValue:EXTRACT";
                            workflowName = "EXTRACT";
                            break;
                        }
                    case 2:
                        {
                            profileContent += "!taskParameterName:PROFILEDWORKFLOW:taskParameterValue:EXTRACTSERVICE";
                            workflowName = "EXTRACTSERVICE";
                            break;
                        }
                    case 3:
                        {
                            profileContent += "!taskParameterName:PROFILEDWORKFLOW:taskParameterValue:EBS";
                            workflowName = "EBS";
                            break;
                        }
                    case 4:
                        {
                            profileContent = profileContent + "!taskParameterName:PROFILEDWORKFLOW:taskParameterValue:MC2@" + tb_wrkflName.Text;
                            workflowName = "MC2@" + tb_wrkflName.Text;
                            break;
                        }
                }
            // Holds the profile text before the folder record is appended; it is passed on in the
            // event args.
            old_workflow = profileContent;
            if (!string.IsNullOrEmpty(profileFolder))
            {
                profileContent = profileContent + "!PROFILEFOLDER:" + profileFolder;
            }

            List<string> pn = new List<string>();
            // A trailing slash is removed. A name not ending in ".profile" loses everything from
            // its first '.' before the suffix is added, so "daily.v2" becomes "daily.profile" and
            // "daily" becomes "daily.profile".
            if (profileName != null && profileName.EndsWith("/"))
                profileName = profileName.Substring(0, profileName.Length - 1);
            if (profileName != null && !profileName.EndsWith(".profile"))
            {
                var sa = profileName.Split('.');
                var newName = sa[0] + ".profile";
                if (newName.EndsWith("/")) newName = newName.Substring(0, newName.Length - 1);
                pn.Add("/profile/workflows/" + newName);
            }
            else
            {
                pn.Add("/profile/workflows/" + profileName);
            }

            List<FileManager.FileInfo> fi = new List<FileManager.FileInfo>();
            // pn holds one entry, and each entry gets the same content. Any exception while
            // building the list is wrapped in a SimpleException.
            for (int i = pn.Count - 1; i >= 0; --i)
                try
                {
                    fi.Add(new FileManager.FileInfo() { FileName = pn[i], FileData = profileContent });
                }
                catch (Exception e)
                {
                    throw new SimpleException("See the inner exception for details.", e);
                }

            var dataManager = new FileManager();
            dataManager.SaveByList(fi, FileManager.ProcessMode.AUTO);

            // The first path is built from profileName as it stands, not from the normalised
            // pn[0]. For example, "daily" is saved as ".../daily.profile" but reported as
            // ".../daily".
            var args = new ProfileChangedEventArgs("/profile/workflows/" + profileName, ProfileFilePath.Text, old_workflow, profileFolder, workflowName);
            
            if (OnProfileUpdated != null)
                OnProfileUpdated(this, args);
            // The path box shows the saved path afterwards, so later runs and saves use it.
            if(!string.IsNullOrEmpty(pn[0]))
            ProfileFilePath.Text = pn[0];
        }
    
        /// <summary>
        /// The suggested name is the last path segment when the path contains '/', and otherwise
        /// the workflow name plus ".profile". For example, "/profile/workflows/daily.profile"
        /// suggests "daily.profile". UploadProfileValue handles the chosen name.
        /// </summary>
        private void SaveAsProfileBtn_Click(object sender, RoutedEventArgs e)
        {
            var p = ProfileFilePath.Text;
            var arrp =p.Split('/');
            if (arrp.Count() > 1)
                p = arrp[arrp.Count() - 1];
            else p = tb_wrkflName.Text + ".profile";
            BrowseFileFolderWindow fManager = new BrowseFileFolderWindow(new Dictionary<string, string> { { ".*", "All Files" } }, true, BrowseFileFolderWindow.ItemsLocations.Plugin, BrowseFileFolderWindow.ItemsLocations.Plugin, "/profile/workflows/", -1, -1, BrowseFileFolderWindow.BrowserMode.SaveFile, p, BrowseFileFolderWindow.ProcessMode.Immediately);
            fManager.ItemReadyToUpload += UploadProfileValue;
            Window container = new Window();
            container.Content = fManager;
            container.ShowDialog();
            if (fManager != null)
            {
                fManager = null;
                container = null;
            }
            else container.Close();

        }
        /// <summary>
        /// Saving under a name other than profileName is checked as adding a profile, and the same
        /// name as editing. The right is checked only when a supported user manager exists, and
        /// saving is blocked only when the right is "NO". After that, profileName takes the chosen
        /// file name and the handler unsubscribes before Upload runs.
        /// </summary>
        private void UploadProfileValue(object sender, BrowseFileFolderWindow.RoutedEventArgsForUploadItem e)
        {
            if (!e.Name.Equals(profileName))
            {
                if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported && ZenraRel.IWSUserManager["IWS_ALLOW_ADD_PROFILE"] == "NO")
                {
                    Utils.ReportException("User " + ZenraRel.GetUser() + " has no permissions to Add Profile. Please contact your System Administrator.", null);
                    return;
                }
            }
            else
            {
                if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported && ZenraRel.IWSUserManager["IWS_ALLOW_EDIT_PROFILE"] == "NO")
                {
                    Utils.ReportException("User " + ZenraRel.GetUser() + " has no permissions to Edit Profile. Please contact your System Administrator.", null);
                    return;
                }
            }
            if (!string.IsNullOrEmpty(e.Name))
            {
              profileName = System.IO.Path.GetFileName(e.Name);
            }
            var ctrl = sender as BrowseFileFolderWindow;
            if (ctrl != null)
                ctrl.ItemReadyToUpload -= UploadProfileValue;
            Upload();

        } 

        /// <summary>
        /// Keeps the name panel in step with the chosen action.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetWorkflowPanelVisibility();
        }

        /// <summary>
        /// Shows progress on the name box and asks asynchronously for the files under the workflows
        /// folder, with FillContentByData as the completion callback.
        /// </summary>
        private void UpdateData()
        {
            tb_wrkflName.ShowProgress();
            Action<string, bool> Complete = FillContentByData;
            string s;

            RequestManager.WSRequestAsync(MonitoringRequestDefinitions.GenerateListFilesRequestText("/welrilor-2-0_workflows/", out s, "", true), "/welrilor-2-0_workflows/", "ListFiles", Complete, "string");
        }
        /// <summary>
        /// On failure, the progress display is hidden. On success with a non-empty result, the
        /// result is split into lines, lines ending in ".wrf" are kept and passed through
        /// TrimEnd(".wrf"), and they become the box's items. An empty result leaves the items
        /// unchanged.
        /// </summary>
        private void FillContentByData(string res, bool flag)
        {
            if (!flag)
            {
                tb_wrkflName.HideProgress();
                return;
            }
            if (res.Length > 0)
            {
                var response = res.Split('\n');
              tb_wrkflName.SetItems( 
                    new System.Collections.ObjectModel.ObservableCollection<string>(response.Where(x => x.EndsWith(".wrf")).Select(x => x.TrimEnd(".wrf"))));
            }
        }
        /// <summary>
        /// The workflow list is requested again each time the name box raises Loaded.
        /// </summary>
        private void tb_wrkflName_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateData();
        }
    }
}
