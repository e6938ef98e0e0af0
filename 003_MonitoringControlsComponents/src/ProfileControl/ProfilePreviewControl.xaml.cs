/*
 * A window that saves the parameters of its form sv_form as a profile file and reports each save
 * to listeners. SetProfile gives the current profile path and SetProfileFolder gives an optional
 * folder. Save as opens a browse dialog whose upload event sets ProfilePath and calls Upload. Save
 * reuses the current path instead. Upload serializes the parameters, turns the path into a
 * ".profile" path, writes it through FileManager and then raises OnProfileUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.DataExchange;
using SolmeNex.Windows;
using SolmeNex.Windows.WorkflowsPropertiesUniform;
using SolmeNex;
using SolmeNex.Core;

namespace MonitoringControls.Components.ProfileControl
{
    /// <summary>
    /// Логика взаимодействия для ProfilePreviewControl.xaml
    /// </summary>
    public partial class ProfilePreviewControl : Window
    {
        /// <summary>
        /// The event is raised at the end of each Upload that gets past its empty-path check.
        /// </summary>
        public delegate void ProfileUpdateHandler(object sender, ProfileChangedEventArgs e);
        public event ProfileUpdateHandler OnProfileUpdated;
        /// <summary>
        /// Full path built by SetProfile, such as "/profile/workflows/a.profile"; it stays empty
        /// until SetProfile is called.
        /// </summary>
        private string ProfileName = "";
        /// <summary>
        /// Target of the next Upload; set by the browse dialog or by Save, and replaced by the
        /// normalized path after writing.
        /// </summary>
        private string ProfilePath = "";
        /// <summary>
        /// When not empty, this is appended to the saved file as "!PROFILEFOLDER:" plus the folder.
        /// </summary>
        private string ProfileFolder = "";

        public ProfilePreviewControl()
        {
            InitializeComponent();
            


        }

        public void SetProfile(string name)
        {

            ProfileName = "/profile/workflows/" + name;
        }

        public void SetProfileFolder(string folder)
        {
            ProfileFolder = folder;
        }
        

        #region Handlers

        private void SaveAsProfileBtn_Click(object sender, RoutedEventArgs e) //HANDLED
        {
            string current_profile_name = ProfileName;
            // The last path segment becomes the suggested name, so "/profile/workflows/a.profile"
            // suggests "a.profile". An empty ProfileName splits into one element and gets
            // ".profile".
            string[] path_array = current_profile_name.Split('/');
            if (path_array.Count() > 1)
            {
                current_profile_name = path_array[path_array.Count() - 1];
            }
            else
            {
                current_profile_name = ".profile";
            }
  
            BrowseFileFolderWindow browse = new BrowseFileFolderWindow(new Dictionary<string, string>() { { ".*", "All Files" } }, //filtering values
                true, //allow creating new values
                BrowseFileFolderWindow.ItemsLocations.Folders, //execute file/filder
                BrowseFileFolderWindow.ItemsLocations.Folders, //select file write
                "/profile/workflows/",  //starting path 
                -1, -1,                //width and height in px (if -1 then auto detect );
                BrowseFileFolderWindow.BrowserMode.Files,  //set the selection mode. files or directories
                current_profile_name, //suggested file or folder path
                BrowseFileFolderWindow.ProcessMode.Upload //preselect a mode for a browse window   
                );
            // ShowDialog blocks until the host window closes; a chosen item reaches
            // UploadProfileValue through this subscription.
            browse.ItemReadyToUpload += new BrowseFileFolderWindow.ItemUploadEventHandler(UploadProfileValue);
            Window win = new Window();
            win.Content= browse;
            win.ShowDialog();
            if (browse == null)
            {
                win.Close();
            }
            browse = null;
            win = null;
        }
        /// <summary>
        /// If the dialog gives an empty name, the previous ProfilePath is kept. Removing a new
        /// delegate for the same method on this instance removes the earlier subscription.
        /// </summary>
        private void UploadProfileValue(object sender, BrowseFileFolderWindow.RoutedEventArgsForUploadItem e)
        {
            if (!String.IsNullOrEmpty(e.Name))
            {
                ProfilePath = e.Name;
            }
            BrowseFileFolderWindow browse = sender as BrowseFileFolderWindow;
            if (browse != null) browse.ItemReadyToUpload -= new BrowseFileFolderWindow.ItemUploadEventHandler(UploadProfileValue);

            Upload();
        }

        private void Upload()
        {
            // Without a target path nothing is written and no event is raised.
            if (String.IsNullOrEmpty(ProfilePath)) return;

            Dictionary<string, string> myProfile = this.sv_form.getParams(false);

            // transform params to string
            string serialized_content = "";
            string workflow = "";
            foreach (KeyValuePair<string, string> kv in myProfile)
            {
                if (kv.Key.Equals("PROFILEDWORKFLOW")) workflow = kv.Value;
                // After XML encoding, every "!" and ":" in a value is escaped so it cannot be read
                // as a separator. For example, key A with value 1 adds
                // "!taskParameterName:A:taskParameterValue:1".
                serialized_content = serialized_content + "!taskParameterName:" + kv.Key + ":taskParameterValue:" + SolmeNex.Core.Utils.XMLEncode(kv.Value).Replace("!", @"\5C21").Replace(":", @"\5C3A");
            }

            // This copy is taken before the folder part is added. The event therefore carries the
            // text without "!PROFILEFOLDER", while the file contains it.
            string SerializedContentOfWorkflows = serialized_content;

            if (!String.IsNullOrEmpty(ProfileFolder))
            {
                serialized_content = serialized_content + "!PROFILEFOLDER:" + ProfileFolder;
            }
            List<string> profile_file_path_list = new List<string>();

            // One trailing slash is dropped, so "/profile/workflows/a/" becomes
            // "/profile/workflows/a" and is then saved as "/profile/workflows/a.profile".
            if (this.ProfilePath.EndsWith("/")) this.ProfilePath = this.ProfilePath.Substring(0, this.ProfilePath.Length-1);

            if (!this.ProfilePath.EndsWith(".profile"))
            {
                // Only the text before the first dot of the file name is kept, so "/profile/workflows/x.v2.txt"
                // becomes "/profile/workflows/x.profile".
                int name_start = this.ProfilePath.LastIndexOf('/') + 1;
                int first_dot = this.ProfilePath.IndexOf('.', name_start);
                string parth_to_save = (first_dot >= 0 ? this.ProfilePath.Substring(0, first_dot) : this.ProfilePath) + ".profile";
                if (parth_to_save.EndsWith("/")) parth_to_save=parth_to_save.Substring(0, parth_to_save.Length-1);
                profile_file_path_list.Add(parth_to_save);
                
            }
            else{
                profile_file_path_list.Add(this.ProfilePath);
            }

            List<FileManager.FileInfo> file_list = new List<FileManager.FileInfo>();
            // The list holds one path here, so one FileInfo is built.
            for(int i = profile_file_path_list.Count - 1 ; i>=0;i--) {
                try
                {
                    file_list.Add(new FileManager.FileInfo() { FileName = profile_file_path_list[i], FileData = serialized_content });
                }
                catch(Exception ex){
                    throw new SimpleException("See the inner exception for details.", ex);
                }
            }
            FileManager fm = new FileManager();
            fm.SaveByList(file_list);
            // Element 0 always exists, so a later Save writes to the normalized path.
            if (!String.IsNullOrEmpty(profile_file_path_list[0])) ProfilePath = profile_file_path_list[0];

            // ProfileName in the args is the path just written; OldProfileName is the value given
            // by SetProfile.
            ProfileChangedEventArgs ea = new ProfileChangedEventArgs(ProfilePath, ProfileName, SerializedContentOfWorkflows, ProfileFolder, workflow);
            OnProfileUpdated.Invoke(this, ea);
        }
        #endregion

        /// <summary>
        /// No dialog is shown here. The try also covers Upload, which the Save as path through
        /// UploadProfileValue does not wrap.
        /// </summary>
        private void saveCurrentProfileBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // "Save" overwrites the current profile path; any exception from saving or from
                // listeners is shown to the user.
                ProfilePath = ProfileName;
                Upload();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes without saving.
            this.Close();
        }
    }
}
