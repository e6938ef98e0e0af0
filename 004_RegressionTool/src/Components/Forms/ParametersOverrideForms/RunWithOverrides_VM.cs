/*
 * Drives the run-with-overrides dialog. It has an editable mode, backed by an editor, and a
 * read-only mode, backed only by a profile. Choosing an existing profile in editable mode loads
 * its file into Profile. Save overwrites the current file. SaveAs asks for a name in a server
 * browser and prefixes the test case ID for test cases. SaveAndRun and AdhocRun first fill default
 * values and check the run tab. They then save, pass the resulting path to Run, and raise Close.
 * Commands are created lazily and cached in the fields at the end.
 */
using Newtonsoft.Json.Linq;
using RegressionTool.Commands;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors;
using SolmeNex.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaskDialogInterop;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    public class RunWithOverrides_VM : NotifyPropertyChangedHelper
    {
        public event Action Close;
        public RunProfile Profile { get; }

        /// <summary>
        /// Receives the relative path of the saved profile to run.
        /// </summary>
        public Action<string> Run { get; set; }

        /// <summary>
        /// Stays null in read-only mode, so the save and run paths assume the editor constructor
        /// was used.
        /// </summary>
        IRunnableWithOverrides _Editor;

        public RunWithOverrides_VM(IRunnableWithOverrides editor) : this(editor, new RunProfile(editor.GetLaunchParameters()))
        {
        }

        public bool IsTestCase
        {
            // False in read-only mode because there is no editor.
            get { return _Editor is IEditorTestCaseWindow; }
        }
        bool _IsReadOnly = false;

        IEnumerable<RunProfileRecord> _ExistingRunProfilesPaths;

        public IEnumerable<RunProfileRecord> ExistingRunProfiles
        {
            get { return _ExistingRunProfilesPaths; }
            set
            {
                _ExistingRunProfilesPaths = value;
                NotifyPropertyChanged("ExistingRunProfiles");
            }

        }
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set
            {
                _IsReadOnly = value;
                NotifyPropertyChanged("IsReadOnly");
            }

        }
        RunProfileRecord _CurrentProfile = null;

        /// <summary>
        /// In editable mode, selecting a record reads its file and merges the values into Profile
        /// before the change is announced. Setting null only clears the selection.
        /// </summary>
        public RunProfileRecord CurrentProfile
        {
            get { return _CurrentProfile; }
            set
            {
                _CurrentProfile = value;
                if (value != null && !IsReadOnly)
                {
                    LoadExsitingProfile(value);
                }

                NotifyPropertyChanged("CurrentProfile");
            }

        }

        public RunWithOverrides_VM(IRunnableWithOverrides editor, RunProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }
            this.Profile = profile;

            if (editor == null)
            {
                throw new ArgumentNullException(nameof(editor));
            }
            this._Editor = editor;
            IEnumerable<string> existingRunProfiles = Enumerable.Empty<string>();
            Utils.ExecuteActionInBackground(() => {
                // Only files present under the run profile folder are used in the filter below.
                existingRunProfiles = Utils.ListFiles(new string[] { "dynamic/msgcenter/auto_tester/runprofiles" });
            }, "Listing existing run profiles...");
            // Keeps only the editor's recorded run profiles whose path appears among the listed
            // files.
            ExistingRunProfiles = _Editor.RunProfiles.Where(x => existingRunProfiles.Contains(x.Path));
        }

        public RunWithOverrides_VM(RunProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }
            this.Profile = profile;
            // This constructor leaves _Editor null, so read-only instances are for viewing a
            // profile, not saving or running it.
            IsReadOnly = true;
        }

        public RelayCommand SaveCmd { get { return _SaveCmd ?? (_SaveCmd = new RelayCommand((obj) => { Save(); })); } }

        public RelayCommand SaveAsCmd { get { return _SaveAsCmd ?? (_SaveAsCmd = new RelayCommand((obj) => { SaveAs(); })); } }

        public RelayCommand SaveAndRunCmd { get { return _SaveAndRunCmd ?? (_SaveAndRunCmd = new RelayCommand((obj) => { SaveAndRun(); })); } }

        public RelayCommand AdhocRunCmd { get { return _AdhocRunCmd ?? (_AdhocRunCmd = new RelayCommand((obj) => { AdhocRun(); })); } }

        public RelayCommand CloseCmd { get { return _CloseCmd ?? (_CloseCmd = new RelayCommand((obj) => { Close?.Invoke(); })); } }

        public string Save()
        {
            // With no selected profile the user is asked for a name. Otherwise the selected file
            // is overwritten and the editor's info file is updated with its path.
            if (CurrentProfile == null)
                return SaveAs();
            else
            {
                Profile.SaveProfile(CurrentProfile.Path);
                _Editor.UpdateInfoFile(CurrentProfile.Path);
                return CurrentProfile.Path;
            }
        }

        private void ShowSaveProfileDialog(string fileName, Action<string> apply)
        {
            try
            {
                Utils.SaveTempFile("auto_tester/runprofiles/", "EXPR#GetDirRoot() + 'dynamic/msgcenter/'");
                BrowseFileFolderWindow view = new BrowseFileFolderWindow(new Dictionary<string, string>() { { ".cfg", "Run Profile" } },
                    BrowseFileFolderWindow.ItemsLocations.Server, BrowseFileFolderWindow.ItemsLocations.Server, "dynamic/msgcenter/auto_tester/runprofiles/", 0, 0, BrowseFileFolderWindow.BrowserMode.Save, fileName,
                    BrowseFileFolderWindow.ProcessMode.File, false, null, null);

                WindowOptions options = new WindowOptions()
                {
                    Title = "Save Profile",
                    Height = 500d,
                    Width = 600d,
                    ResizeMode = System.Windows.ResizeMode.NoResize,
                    SizeType = WindowOptions.SizeTypeEnum.Absolute,
                    StartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                };
                // For test cases, the name the user picks is shown with the test case ID prefix
                // and a .cfg extension. For example, a TestCaseID of 42 with "Run1" shows
                // "42_Run1.cfg".
                view.UpdateSelectedName += (string selectedName) =>
                {
                    if (IsTestCase)
                    {
                        var fileNameNoExtension = Path.GetFileNameWithoutExtension(selectedName);
                        fileNameNoExtension = GetTestCaseProfileName(fileNameNoExtension);
                        return fileNameNoExtension + ".cfg";
                    }
                    else
                    {
                        return selectedName;
                    }
                };
                view.ItemReadyToUpload += (object s, BrowseFileFolderWindow.RoutedEventArgsForUploadItem arg) =>
                {
                    // For example "sub/Run1" becomes "sub/Run1.cfg" and then "Run1.cfg". Folders
                    // are stripped because SaveProfile adds its own folder.
                    var profileName = arg.Name;
                    if (!profileName.EndsWith(".cfg"))
                    {
                        profileName += ".cfg";
                    }

                    profileName = Path.GetFileName(profileName);
                    apply?.Invoke(profileName);
                    System.Windows.Window.GetWindow(view)?.Close();
                };

                DialogService.ShowDialog(view, options);
            }
            catch (Exception ex)
            {
                // Rethrows with the same message, leaving reporting to the caller.
                throw new Exception(ex.Message, ex);
            }
        }

        public string GetTestCaseProfileName(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            var idPrefix = (_Editor as IRunnableWithOverridesTc).TestCaseID;
            // Adds the prefix only once. With ID 42, "Run1" gives "42_Run1", and "42_Run1" stays
            // unchanged.
            return fileName.StartsWith($"{idPrefix}_") ? fileName : $"{idPrefix}_{fileName}";
        }

        public string SaveAs()
        {
            try
            {
                // Stays empty unless the dialog's upload callback runs, and SaveAndRun treats an
                // empty path as a cancel.
                var path = string.Empty;
                var profileName = Profile.GenerateProfileName(_Editor, false);
                Utils.SaveTempFile("auto_tester/runprofiles/", "EXPR#GetDirRoot() + 'dynamic/msgcenter/'");
                ShowSaveProfileDialog(profileName, (fileName) =>
                {
                    var actualFileName = IsTestCase ? GetTestCaseProfileName(fileName) : fileName;
                    // For example "Run1.cfg" for test case 42 becomes "42_Run1.cfg". It is saved
                    // as "dynamic/msgcenter/auto_tester/runprofiles/42_Run1.cfg", with no extra
                    // extension because the name already ends in .cfg.
                    path = Profile.SaveProfile(actualFileName, false);
                    _Editor.UpdateInfoFile(path);
                    
                    ExistingRunProfiles = _Editor.RunProfiles;
                    // Selecting the new record also reloads its file through the CurrentProfile
                    // setter. First throws if the editor has no record with the saved path.
                    CurrentProfile = ExistingRunProfiles.First(x => x.Path == path);

                });
                return path;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        public void SaveAndRun()
        {
            try
            {

                // If the user declines, nothing is saved or run. If they accept, empty values are
                // replaced with defaults before saving.
                if (Profile.HasEmptyValues())
                {
                    if (!DialogService.YesNoDialogResult("Some 'Test case parameter' values are not defined. Default values will be used for these parameters. Do you want to continue?",
                        "Information", VistaTaskDialogIcon.Information))
                    {
                        return;
                    }
                }

                Profile.ChangeEmptyValuesToDefault();
                // Proceeds only when a run dialog already exists or the region dialog's run tab
                // check passes.
                if (GlobalConfigs.toolbarInfo.CurrentRunDialog == null && !GlobalConfigs.toolbarInfo.CurrentRegionDialog.CheckRunTab())
                {
                    return;
                }

                if (_Editor != null)
                {
                    string pathToProfile = null;
                    if (CurrentProfile == null)
                    {
                        pathToProfile = SaveAs();
                    }
                    else
                    {
                        pathToProfile = Save();
                    }

                    if (string.IsNullOrEmpty(pathToProfile))
                    {
                        return;
                    }

                    // Run gets the path before Close is raised, so the dialog is still open while
                    // the run starts.
                    Run?.Invoke(pathToProfile);
                    Close?.Invoke();
                }
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to save run profile and execute run with overrides", ex);
            }
        }

        public void AdhocRun()
        {
            try
            {
              
                if (Profile.HasEmptyValues())
                {
                    if (!DialogService.YesNoDialogResult("Some parameters value(s) are not defined. " +
                    "Default values will be used for these parameters. Do you want to continue?",
                    "Information", VistaTaskDialogIcon.Information))
                        return;
                }
                
                // Adhoc runs always save under a fresh GUID-suffixed name in the adhoc folder.
                // They are not added to ExistingRunProfiles and do not change CurrentProfile.
                Profile.ChangeEmptyValuesToDefault();
                if (GlobalConfigs.toolbarInfo.CurrentRunDialog == null && !GlobalConfigs.toolbarInfo.CurrentRegionDialog.CheckRunTab())
                {
                    return;
                }

                if (_Editor != null)
                {
                    string profileName = Profile.GenerateProfileName(_Editor, true);
                    string adhocRunProfilePath = Profile.SaveProfile(profileName, true);
                    // Here Close is raised before Run, the reverse of SaveAndRun.
                    Close?.Invoke();
                    Run?.Invoke(adhocRunProfilePath);
                }
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to save ADHOC run profile and execute run with overrides", ex);
            }
        }

        public void LoadExsitingProfile(RunProfileRecord profile)
        {
            try
            {
                Utils.ExecuteActionInBackground(() =>
                {
                    var data = Utils.ReadFileFromRegion(profile.Path, false);
                    // In editable mode this merges the file's values into the current parameters.
                    // In read-only mode it replaces the parameter list.
                    Profile.LoadProfile(data, IsReadOnly);
                }, "Loading run profile...", "Loading", "Cancel", null, true);

            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to load run profile", ex);
            }
        }

        private RelayCommand _SaveCmd;
        private RelayCommand _SaveAsCmd;
        private RelayCommand _SaveAndRunCmd;
        private RelayCommand _AdhocRunCmd;
        private RelayCommand _CloseCmd;
    }
}
