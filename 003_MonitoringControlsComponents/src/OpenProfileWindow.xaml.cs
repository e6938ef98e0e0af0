/*
 * A window that loads a chosen workflow profile's parameters into sv_form and saves sv_form's
 * current parameters back as a profile file on the server. Picking a profile builds its path under
 * /profile/workflows/, reads the file through FileManager, parses its '!'-separated entries into a
 * dictionary and passes that to sv_form. Saving opens a BrowseFileFolderWindow dialog, whose
 * ItemReadyToUpload event leads to Upload, which serializes the parameters in the same format and
 * writes them. The dialog is modal, so the profile list reloads only after it closes.
 * profileFilePath is shared by both paths and is updated by selection, by the name the dialog
 * reports and after each save.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SolmeNex.Core;
using MonitoringControls.Components.ProfileControl;
using SolmeNex.DataExchange;
using SolmeNex.Windows;
using System;

namespace MonitoringControls.Components
{
    /// <summary>
    /// Interaction logic for OpenProfileWindow.xaml
    /// </summary>
    public partial class OpenProfileWindow
    {
        private string profileFilePath = string.Empty;

        public OpenProfileWindow()
        {
            InitializeComponent();
            // The handler loads the parameters each time the selection in the profile list
            // changes.
            profileControl.SelectionChanged += new ProfilesControl.SelectionChangedHandler(profileControl_SelectionChanged);
            
        }

        private void profileControl_SelectionChanged(object sender, ProfilesControl.ProfileListEventArgs e)
        {
            string wfDir = "/profile/workflows/";

            if (!string.IsNullOrEmpty(e.SelectedItem))
            {
                profileFilePath = wfDir+e.SelectedItem;

                FileManager fManager = new FileManager();
                List<FileManager.FileInfo> FilesInfo = new List<FileManager.FileInfo>()
                {
                    new FileManager.FileInfo()
                    {
                         FileName = profileFilePath
                    }
                };
                try
                {
                    FilesInfo = fManager.ReadByList(FilesInfo, FileManager.ProcessMode.AUTO, false, false);

                    // The parameters are applied only when the returned first entry is the file
                    // that was asked for.
                    if (FilesInfo[0].FileName == profileFilePath)
                    {
                        if (!string.IsNullOrEmpty(FilesInfo[0].FileData))
                        {
                            Dictionary<string, string> parameters = new Dictionary<string, string>();

                            // The text begins with '!', so the first piece is empty and is skipped
                            // by the check below.
                            foreach (string parameterString in FilesInfo[0].FileData.Split(new char[] { '!' }))
                            {
                                if (!string.IsNullOrEmpty(parameterString))
                                {
                                  

                                    string[] parameterPair = parameterString.Split(new char[] { ':' });

                                    // With more than three pieces, the key at index 1 and the
                                    // value at index 3 both exist.
                                    if (parameterPair.Count() > 3)
                                    {
                                        // Contains matches the marker words at any position in the
                                        // pieces, not only at 0 and 2.
                                        if (parameterPair.Contains("taskParameterName") && parameterPair.Contains("taskParameterValue"))
                                        {
                                            // A key that appears twice makes Add throw, and the
                                            // catch below reports it, so sv_form receives none of
                                            // the profile's parameters.
                                            parameters.Add(parameterPair[1],
                                                           Utils.XMLDecode(parameterPair[3]).Replace("\\5C21", "!").Replace("\\5C3A", ":"));
                                        }
                                    }
                                } 
                            }
                            sv_form.setParams(parameters);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // A read or parse failure is reported, and the window stays open with sv_form
                    // unchanged.
                    ErrorsManager.ReportException(exc);
                }
            }
                
        }

        private void SaveAsProfileBtn_Click(object sender, RoutedEventArgs e)
        {
            string profileName = profileFilePath;
            // The last path segment becomes the default name, so
            // "/profile/workflows/daily.profile" gives "daily.profile"; a path with no '/', as
            // before any profile is chosen, gives ".profile".
            string[] profileNameParts = profileName.Split('/');
            if (profileNameParts.Count() > 1)
            {
                profileName = profileNameParts[profileNameParts.Count() - 1];
            }
            else
            {
                profileName = ".profile";
            }

            BrowseFileFolderWindow FileSaver = new BrowseFileFolderWindow(new Dictionary<string, string>() { { ".*", "All Files" } }, isFile: true, locationMode: BrowseFileFolderWindow.ItemsLocations.Server, processLocation: BrowseFileFolderWindow.ItemsLocations.Server, defaultDirectory: "/profile/workflows/", windowWidth: -1, windowHeight: -1, browserMode: BrowseFileFolderWindow.BrowserMode.Saver, defaultFileName: profileName,processMode:BrowseFileFolderWindow.ProcessMode.Overall);
            FileSaver.ItemReadyToUpload += UploadProfileValue;
            Window window = new Window();
            window.Content = FileSaver;
            window.ShowDialog();

            if (FileSaver != null)
            {
                FileSaver = null;
                window = null;
            }
            else
                window.Close();

            // The list is reloaded so that a newly saved profile appears in it.
            profileControl.LoadAllData();

        }

        private void UploadProfileValue(object sender, BrowseFileFolderWindow.RoutedEventArgsForUploadItem e)
        {
            if (!string.IsNullOrEmpty(e.Name))
            {
                profileFilePath = e.Name;
            }

            BrowseFileFolderWindow FileSaver = sender as BrowseFileFolderWindow;
            // Removing the handler stops another event from the same dialog from running the save
            // again.
            if (FileSaver != null) FileSaver.ItemReadyToUpload -= UploadProfileValue;

            Upload();
        }

        private void Upload()
        {

            // Without a selected or named profile there is no target, so nothing is written.
            if (string.IsNullOrEmpty(profileFilePath)) return;

            //формирование параметров
            Dictionary<string, string> parameters = sv_form.getParams(true);
            string parametersString = "";

            foreach (var item in parameters)
            {
                // Each entry is "!taskParameterName:key:taskParameterValue:value". The escapes
                // keep '!' and ':' inside a value from splitting it on load, so if XMLEncode
                // leaves "x:y" as it is, the value is written as x\5C3Ay.
                parametersString = parametersString+"!taskParameterName:"+item.Key+":taskParameterValue:"+Utils.XMLEncode(item.Value).Replace("!", "\\5C21").Replace(":", "\\5C3A");
            }
            

            //коллекция файлов
            List<string> filesName = new List<string>() { }; 

            // A trailing '/' is removed so that the last segment is the file name, not an empty
            // string.
            if (profileFilePath.EndsWith("/")) profileFilePath = profileFilePath.Substring(0, profileFilePath.Length - 1);
                
            if (!profileFilePath.EndsWith(".profile"))
            {
                // Everything from the first '.' of the file name on is dropped, so "a.b.txt"
                // becomes "a.profile"; a dot in a folder name is kept.
                int nameStart = profileFilePath.LastIndexOf('/') + 1;
                int firstDot = profileFilePath.IndexOf('.', nameStart);
                string profileFilePath_temp = (firstDot >= 0 ? profileFilePath.Substring(0, firstDot) : profileFilePath) + ".profile";
                if (profileFilePath_temp.EndsWith("/")) profileFilePath_temp = profileFilePath_temp.Substring(0, profileFilePath_temp.Length - 1);

                filesName.Add(profileFilePath_temp);

            }
            else
                filesName.Add(profileFilePath);

            List<FileManager.FileInfo> fileList = new List<FileManager.FileInfo>();
            for (int i = filesName.Count - 1; i >= 0;i-- )
                {
                    try
                    {
                        fileList.Add(new FileManager.FileInfo() { FileName = filesName[i], FileData = parametersString });
                    }
                    catch (Exception e)
                    {
                        throw new SimpleException("See the inner exception for details.", e);
                    }
                    
                }

            FileManager fm = new FileManager();
            // The file is written with the same AUTO mode that is used to read profiles.
            fm.SaveByList(fileList, FileManager.ProcessMode.AUTO);

            // Keeping the saved name means a later Save As offers it as the default, so
            // "/profile/workflows/run.txt" is saved as and remembered as
            // "/profile/workflows/run.profile".
            if (!string.IsNullOrEmpty(filesName[0])) profileFilePath = filesName[0];

        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

    
}
