/*
 * Lets a user mark the configuration as a hub and keep a map of spokes, held as SpokeItem rows in
 * SpokesMapGrid. LoadSpokeInfo reads the spokes map include file through FileManager.
 * GetSpokeNodes splits that file into CODE blocks, and ParseValue pulls out each quoted variable.
 * While loading, each spoke's environment login is also stored in ZenraRel.AuthCache, keyed by
 * SID. The add, edit and delete handlers change only the in-memory List<SpokeItem> behind the
 * grid, so each change needs Items.Refresh to show. ProcessSave validates the rows, writes the map
 * back with SerializeSpokeInfo, then generates and imports stream files for rows flagged
 * IsEditedInCurrentSession, clearing those flags only when every step succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using SolmeNex.Controls;

namespace MonitoringControls.Components.SetupControls.HubControls
{
    /// <summary>
    /// Interaction logic for SetupHubControl.xaml
    /// </summary>
    public partial class SetupHubControl : UserControl
    {
        /// <summary>
        /// Raised by MakeAsHub_Click_1 after every attempt. Its setupDone is true only when the hub
        /// marker was found or written.
        /// </summary>
        public event EventHandler<SetupI2IDoneEventArgs> SetupDone;

        /// <summary>
        /// One grid row and one CODE block of the spokes map file. All values are kept as text,
        /// including IsPasswordEncrypted, which holds the chosen combo box text and is set to "NO"
        /// for every row read from the file.
        /// </summary>
        public class SpokeItem
        {
            /// <summary>
            /// Key of a spoke. AddSpokeIntoMap_Click_1 rejects a second row with the same value,
            /// EditSpokeInMapSave_Click_1 finds the row to update by it, and
            /// DeserializationSpokeInfo uses it as the ZenraRel.AuthCache key. All these
            /// comparisons are exact and case-sensitive.
            /// </summary>
            public string SID { get; set; }
            public string SendToSpokeStreamName { get; set; }
            public string SpokeXrefIdTypeList { get; set; }
            public string DeliveryType { get; set; }
            public string DeliveryURL { get; set; }
            public string LoginToSpoke { get; set; }
            public string PasswordToSpoke { get; set; }
            public string IsPasswordEncrypted { get; set; }
            public string EntityList { get; set; }
            /// <summary>
            /// Never set from the form. It is only read from the file and written back when
            /// non-empty, so its value survives edits of other fields.
            /// </summary>
            public string AvailableSources { get; set; }
            public string SpokeFTPFolderForExtractFile { get; set; }
            public string SpokeFTPFolderForRemoteTSR { get; set; }
            public string SpokeEnvURL { get; set; }
            public string LoginToSpokeenv { get; set; }
            public string PasswordToSpokeenv { get; set; }
            /// <summary>
            /// True for rows added or changed since the last successful ProcessSave, and false for
            /// rows freshly loaded. CreateSpokeStreams generates stream files only for rows where
            /// it is true.
            /// </summary>
            public bool IsEditedInCurrentSession { get; set; }
        }


        public SetupHubControl()
        {
            InitializeComponent();
        }

        #region Events

        private void HubTab_Initialized(object sender, EventArgs e)
        {
            // Loads the grid when the element is initialized. LoadSpokeInfo has no try/catch, so a
            // read or parse failure propagates out of this handler.
            LoadSpokeInfo();
        }

        internal void MakeAsHub_Click_1(object sender, RoutedEventArgs e)
        {
            // Stays false unless the config file came back and the marker was found or appended.
            // Any exception below leaves it false.
            bool isDone = false;
            FileManager fileManager = new FileManager();
            // check if it`s already a hub
            List<FileManager.FileInfo> filesToRead = new List<FileManager.FileInfo>() { new FileManager.FileInfo() 
            { FileName = "/welrilor-2-0_custom_cm/w_config_custom.inc"}, };
            try
            {
                // ReadByList returns the list with FileData filled in. An empty result makes the
                // index below throw, which the catch reports.
                filesToRead = fileManager.ReadByList(filesToRead);

                FileManager.FileInfo fileInfo = filesToRead[0];
                // Guards against the returned entry not being the requested file. If the name
                // differs, nothing is written and isDone stays false.
                if (fileInfo.FileName == "/welrilor-2-0_custom_cm/w_config_custom.inc")
                {
                    if (IsHub(fileInfo.FileData))
                    {
                        // Already a hub: the file is left as it is and only saving the spokes map
                        // is enabled.
                        SaveSettingsInSpokesMap.IsEnabled = true;
                    }
                    else
                    {
                        // Appends the marker on a new line after the existing content, so the file
                        // keeps all its other settings. The text must match what IsHub searches
                        // for; otherwise a later click would append it again.
                        List<FileManager.FileInfo> filesToSave = new List<FileManager.FileInfo>();
                        filesToSave.Add(new FileManager.FileInfo()
                            {
                                FileName = "/welrilor-2-0_custom_cm/w_config_custom.inc",
                                FileData = fileInfo.FileData + Environment.NewLine +
                                           "<COL TAG=\"W_I2I_IS_HUB\" EXPRESSION=\"'YES'\"/>"
                            });
                        // The save button is enabled only after SaveByList returns without
                        // throwing.
                        fileManager.SaveByList(filesToSave);
                        SaveSettingsInSpokesMap.IsEnabled = true;
                    }
                    // Reached both when the file was already a hub and when the marker was just
                    // added.
                    isDone = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported rather than rethrown, so the SetupDone event below still
                // fires, with setupDone false.
                SolmeNex.Core.ErrorsManager.ReportException(ex, null);
            }
            var setupEvArgs = new SetupI2IDoneEventArgs();
            setupEvArgs.setupDone = isDone;
            OnPropertyCnahged(setupEvArgs);
        }

        protected virtual void OnPropertyCnahged(SetupI2IDoneEventArgs e)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            EventHandler<SetupI2IDoneEventArgs> handler = SetupDone;
            if (handler != null)
            {
                handler(this, e);
            }
        }

       /// <summary>
       /// Private method to check if all necessary fields are populated in the list of spokes
       /// </summary>
        private bool CheckSavingData()
        {
            // With no ItemsSource there is nothing to check and saving is allowed. The fields not
            // checked here (DeliveryURL, SpokeXrefIdTypeList, the two FTP folders and
            // AvailableSources) are the ones SerializeSpokeInfo writes only when non-empty.
            if (SpokesMapGrid.ItemsSource != null)
                foreach (SpokeItem spokeItem in SpokesMapGrid.ItemsSource)
                {
                    // Returns false at the first row missing any required value. The caller learns
                    // nothing about which row or field failed.
                    if (string.IsNullOrEmpty(spokeItem.SID) ||
                        string.IsNullOrEmpty(spokeItem.EntityList) ||
                        string.IsNullOrEmpty(spokeItem.SendToSpokeStreamName) ||
                        string.IsNullOrEmpty(spokeItem.DeliveryType) ||
                        string.IsNullOrEmpty(spokeItem.LoginToSpoke) ||
                        string.IsNullOrEmpty(spokeItem.PasswordToSpoke) ||
                        string.IsNullOrEmpty(spokeItem.IsPasswordEncrypted) ||
                        string.IsNullOrEmpty(spokeItem.SpokeEnvURL) ||
                        string.IsNullOrEmpty(spokeItem.LoginToSpokeenv) ||
                        string.IsNullOrEmpty(spokeItem.PasswordToSpokeenv)
                        )
                        return false;
                }
            return true;
        }

        /// <summary>
        /// Add specified spoke into SpokeMap
        /// </summary>
        private void AddSpokeIntoMap_Click_1(object sender, RoutedEventArgs e)
        {
            // create  source list if required
            if (SpokesMapGrid.ItemsSource == null)
            {
                // The first add creates the backing list. Handlers throughout cast ItemsSource to
                // List<SpokeItem>; if it holds any other type, the check below makes this handler
                // do nothing.
                List<SpokeItem> lst = new List<SpokeItem>();
                SpokesMapGrid.ItemsSource = lst;
            }

            if (SpokesMapGrid.ItemsSource is List<SpokeItem>)
            {
                // Requires the same fields as CheckSavingData, read from the form; for the two
                // combo boxes only a selection is needed. DeliveryURL, the xref id type list and
                // both FTP folders may be left blank.
                if (SpokeSID_add.Text != null && 
                    SpokeSID_add.Text.Length != 0 &&
                    SpokeDeliveryType_add.SelectedItem != null &&
                    SpokeEntityList_add.Text != null &&
                    SpokeEntityList_add.Text.Length != 0 &&
                    SendToSpokeStreamName_add.Text != null &&
                    SendToSpokeStreamName_add.Text.Length != 0 &&
                    LoginToSpoke_add.Text != null &&
                    LoginToSpoke_add.Text.Length != 0 &&
                    PasswordToSpoke_add.Password != null &&
                    PasswordToSpoke_add.Password.Length != 0 &&
                    SpokeIsPasswordEncrypted_add.SelectedItem != null &&
                    !string.IsNullOrEmpty(SpokeEnvURL_add.Text) &&
                    LoginToSpokeenv_add.Text != null &&
                    LoginToSpokeenv_add.Text.Length != 0 &&
                    PasswordToSpokeenv_add.Password != null &&
                    PasswordToSpokeenv_add.Password.Length != 0)
                {
                    // Uses an exact, case-sensitive SID comparison. A duplicate shows an error and
                    // leaves the map and the form unchanged.
                    foreach (var i in (SpokesMapGrid.ItemsSource as List<SpokeItem>))
                    {
                        if (i.SID == SpokeSID_add.Text)
                        {
                            MessageBox.Show("The Spoke record with the same SID is already existed in the Map", "Error", MessageBoxButton.OK, MessageBoxImage.Error); 
                            return;
                        }
                    }
                    // Combo values are stored as the Content text of the selected ComboBoxItem,
                    // which EditSpoke later matches by text. IsEditedInCurrentSession is true, so
                    // the next save generates this spoke's stream files. AvailableSources stays
                    // null and is then left out of the saved map.
                    var spokeitem = new SpokeItem()
                                        { 
                                            SID = SpokeSID_add.Text, 
                                            SendToSpokeStreamName = SendToSpokeStreamName_add.Text,
                                            SpokeXrefIdTypeList = FilterSpokeXrefIdType_add.Text,
                                            DeliveryURL = SpokeDeliveryURL_add.Text,
                                            EntityList = SpokeEntityList_add.Text,
                                            DeliveryType = (SpokeDeliveryType_add.SelectedItem as ComboBoxItem).Content.ToString(),
                                            LoginToSpoke = LoginToSpoke_add.Text,
                                            PasswordToSpoke = PasswordToSpoke_add.Password,
                                            IsPasswordEncrypted = (SpokeIsPasswordEncrypted_add.SelectedItem as ComboBoxItem).Content.ToString(),
                                            SpokeFTPFolderForExtractFile = SpokeFTPFolderForExtractFile_add.Text,
                                            SpokeFTPFolderForRemoteTSR = SpokeFTPFolderForRemoteTSR_add.Text,
                                            SpokeEnvURL = SpokeEnvURL_add.Text,
                                            LoginToSpokeenv =  LoginToSpokeenv_add.Text,
                                            PasswordToSpokeenv =  PasswordToSpokeenv_add.Password,
                                            IsEditedInCurrentSession = true
                                        };

                    (SpokesMapGrid.ItemsSource as List<SpokeItem>).Add(spokeitem);
                    // List<T> raises no collection-change notifications, so the grid only shows
                    // the new row after Items.Refresh.
                    SpokesMapGrid.Items.Refresh();
                    SpokesMapGrid.UpdateLayout();
                    EditSpokeInMapSave.IsEnabled = true; // add spoke is successful. Enable Edit Saving possibility
                    // Clearing the SID fires SpokeSID_add_TextChanged, which resets the stream
                    // name box to its placeholder. The other inputs keep their values.
                    SpokeSID_add.Text = "";
                }
                else
                    MessageBox.Show("Please populate all required fields", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }

        /// <summary>
        /// Open in Editor mode row from the map
        /// </summary>
        private void SpokesMapGrid_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // Double-click and the edit button share EditSpoke, which only fills the form. Nothing
            // in the map changes until EditSpokeInMapSave_Click_1 runs.
            EditSpoke();
        }

        /// <summary>
        /// Private method updating data on the editing form
        /// </summary>
        private void EditSpoke()
        {
            // Without a selected SpokeItem the form is left untouched.
            if (SpokesMapGrid.SelectedItem is SpokeItem) // make sure that is is selected
            {
                SpokeItem spokeItem = (SpokesMapGrid.SelectedItem as SpokeItem);
                if (spokeItem != null)
                {
                    // The SID is set first because its TextChanged handler overwrites the stream
                    // name box. The next line then restores the stored stream name.
                    SpokeSID_add.Text = spokeItem.SID;
                    SendToSpokeStreamName_add.Text = spokeItem.SendToSpokeStreamName;
                    FilterSpokeXrefIdType_add.Text = spokeItem.SpokeXrefIdTypeList;
                    // Selects the combo entry whose Content text equals the stored value. If none
                    // matches, the box keeps its previous selection. The encryption combo below
                    // works the same way.
                    foreach (var item in SpokeDeliveryType_add.Items)
                    {
                        if ((item as ComboBoxItem) != null)
                        {
                            if ((item as ComboBoxItem).Content.ToString() == spokeItem.DeliveryType)
                            {
                                SpokeDeliveryType_add.SelectedItem = item;
                                break;
                            }
                        }
                    }
                    SpokeDeliveryURL_add.Text = spokeItem.DeliveryURL;
                    LoginToSpoke_add.Text = spokeItem.LoginToSpoke;
                    PasswordToSpoke_add.Password = spokeItem.PasswordToSpoke;
                    foreach (var item in SpokeIsPasswordEncrypted_add.Items)
                    {
                        if ((item as ComboBoxItem) != null)
                        {
                            if ((item as ComboBoxItem).Content.ToString() == spokeItem.IsPasswordEncrypted)
                            {
                                SpokeIsPasswordEncrypted_add.SelectedItem = item;
                                break;
                            }
                        }
                    }
                    SpokeEntityList_add.Text = spokeItem.EntityList;
                    SpokeFTPFolderForExtractFile_add.Text = spokeItem.SpokeFTPFolderForExtractFile;
                    SpokeFTPFolderForRemoteTSR_add.Text = spokeItem.SpokeFTPFolderForRemoteTSR;
                    SpokeEnvURL_add.Text = spokeItem.SpokeEnvURL;
                    LoginToSpokeenv_add.Text = spokeItem.LoginToSpokeenv;
                    PasswordToSpokeenv_add.Password = spokeItem.PasswordToSpokeenv;
                    SpokesMapGrid.Items.Refresh();
                    SpokesMapGrid.UpdateLayout();
                    EditSpokeInMapSave.IsEnabled = true; // enable possibility to commit changes
                }
            }
        }

        /// <summary>
        /// Edit row in the map
        /// </summary>
        private void EditSpokeInMap_Click_1(object sender, RoutedEventArgs e)
        {
            EditSpoke();
        }

        /// <summary>
        /// Commit changes in edit mode
        /// </summary>
        private void EditSpokeInMapSave_Click_1(object sender, RoutedEventArgs e)
        {
            // The SID in the form is the lookup key, so the SID itself cannot be changed through
            // edit. A changed SID matches no row and nothing is updated.
            foreach (SpokeItem spokeItem in (SpokesMapGrid.ItemsSource as List<SpokeItem>))
            {
                if (spokeItem.SID == SpokeSID_add.Text)
                {
                    // Applies the same required-field check as AddSpokeIntoMap_Click_1. On failure
                    // an error is shown, but the loop and the final reset below still run.
                    if (SpokeSID_add.Text != null &&
                    SpokeSID_add.Text.Length != 0 &&
                    SpokeDeliveryType_add.SelectedItem != null &&
                    SpokeEntityList_add.Text != null &&
                    SpokeEntityList_add.Text.Length != 0 &&
                    SendToSpokeStreamName_add.Text != null &&
                    SendToSpokeStreamName_add.Text.Length != 0 &&
                    LoginToSpoke_add.Text != null &&
                    LoginToSpoke_add.Text.Length != 0 &&
                    PasswordToSpoke_add.Password != null &&
                    PasswordToSpoke_add.Password.Length != 0 &&
                    SpokeIsPasswordEncrypted_add.SelectedItem != null &&
                    !string.IsNullOrEmpty(SpokeEnvURL_add.Text) &&
                    LoginToSpokeenv_add.Text != null &&
                    LoginToSpokeenv_add.Text.Length != 0 &&
                    PasswordToSpokeenv_add.Password != null &&
                    PasswordToSpokeenv_add.Password.Length != 0)
                    {
                        // The edited flag is set when any field from the form differs from the
                        // row, including the environment password tested in the last clause. It is
                        // never cleared here, so a row already flagged stays flagged.
                        if (!(string.Equals(spokeItem.SendToSpokeStreamName, SendToSpokeStreamName_add.Text) &&
                        string.Equals(spokeItem.DeliveryType, (SpokeDeliveryType_add.SelectedItem as ComboBoxItem).Content.ToString()) &&
                        string.Equals(spokeItem.DeliveryURL, SpokeDeliveryURL_add.Text) &&
                        string.Equals(spokeItem.SpokeXrefIdTypeList, FilterSpokeXrefIdType_add.Text) &&
                        string.Equals(spokeItem.LoginToSpoke, LoginToSpoke_add.Text) &&
                        string.Equals(spokeItem.PasswordToSpoke, PasswordToSpoke_add.Password) &&
                        string.Equals(spokeItem.IsPasswordEncrypted, (SpokeIsPasswordEncrypted_add.SelectedItem as ComboBoxItem).Content.ToString()) &&
                        string.Equals(spokeItem.EntityList, SpokeEntityList_add.Text) &&
                        string.Equals(spokeItem.SpokeFTPFolderForExtractFile, SpokeFTPFolderForExtractFile_add.Text) &&
                        string.Equals(spokeItem.SpokeFTPFolderForRemoteTSR, SpokeFTPFolderForRemoteTSR_add.Text) &&
                        string.Equals(spokeItem.SpokeEnvURL, SpokeEnvURL_add.Text) &&
                        string.Equals(spokeItem.LoginToSpokeenv, LoginToSpokeenv_add.Text)) ||
                        !string.Equals(spokeItem.PasswordToSpokeenv, PasswordToSpokeenv_add.Password)
                        )
                            spokeItem.IsEditedInCurrentSession = true; // if changes are made - set that authentication is changed
                        // All fields are copied over even when none changed. SID and
                        // AvailableSources keep their values.
                        spokeItem.SendToSpokeStreamName = SendToSpokeStreamName_add.Text;
                        spokeItem.SpokeXrefIdTypeList = FilterSpokeXrefIdType_add.Text;
                        spokeItem.DeliveryType = (SpokeDeliveryType_add.SelectedItem as ComboBoxItem).Content.ToString();
                        spokeItem.DeliveryURL = SpokeDeliveryURL_add.Text;
                        spokeItem.LoginToSpoke = LoginToSpoke_add.Text;
                        spokeItem.PasswordToSpoke = PasswordToSpoke_add.Password;
                        spokeItem.IsPasswordEncrypted = (SpokeIsPasswordEncrypted_add.SelectedItem as ComboBoxItem).Content.ToString();
                        spokeItem.EntityList = SpokeEntityList_add.Text;
                        spokeItem.SpokeFTPFolderForExtractFile = SpokeFTPFolderForExtractFile_add.Text;
                        spokeItem.SpokeFTPFolderForRemoteTSR = SpokeFTPFolderForRemoteTSR_add.Text;
                        spokeItem.SpokeEnvURL = SpokeEnvURL_add.Text;
                        spokeItem.LoginToSpokeenv = LoginToSpokeenv_add.Text;
                        spokeItem.PasswordToSpokeenv = PasswordToSpokeenv_add.Password;
                        SpokesMapGrid.Items.Refresh();
                        SpokesMapGrid.UpdateLayout();
                        // Only the first row with this SID is updated.
                        break;
                    }
                    else
                        MessageBox.Show("Please populate all required fields", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                    
            }
            // Runs whether or not a row was updated, disabling edit saving until the next
            // EditSpoke or add. Clearing the SID also resets the stream name box through
            // SpokeSID_add_TextChanged.
            EditSpokeInMapSave.IsEnabled = false;
            SpokeSID_add.Text = "";
        }

        /// <summary>
        /// Delete spoke from map
        /// </summary>
        private void DeleteSpokeFromMap_Click_1(object sender, RoutedEventArgs e)
        {
            // Removes the row by reference from the backing list. The file changes only after the
            // next save, and the spoke's ZenraRel.AuthCache entry is left in place.
            if (SpokesMapGrid.SelectedItem is SpokeItem)
            {
                (SpokesMapGrid.ItemsSource as List<SpokeItem>).Remove(SpokesMapGrid.SelectedItem as SpokeItem);
                SpokesMapGrid.Items.Refresh();
                SpokesMapGrid.UpdateLayout();
                // Disabling edit saving and clearing the SID keep a form that may have been filled
                // from the removed row from being saved back.
                EditSpokeInMapSave.IsEnabled = false;
                SpokeSID_add.Text = ""; // clean check 
            }
        }

        /// <summary>
        /// Opens the setup of the row's spoke in a new tab beside the hub's.
        /// </summary>
        private void OpenSetupSpokeInNewTab_Click_1(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the row's SpokeItem. A tab is added only when
            // this control is the content of a TabItem inside a TabControl; otherwise the click
            // does nothing.
            SpokeItem spoke = (sender as FrameworkElement)?.DataContext as SpokeItem;
            System.Windows.Controls.TabControl tabs = (Parent as TabItem)?.Parent as System.Windows.Controls.TabControl;
            if (spoke != null && tabs != null)
            {
                // Each click adds another tab, even when one for the same SID is already open.
                TabItem tab = new TabItem { Header = "Spoke " + spoke.SID, Content = new SpokeControls.SetupSpokeControl(false, spoke.SID) };
                tabs.Items.Add(tab);
                tab.IsSelected = true;
            }
        }
        
        private void SpokeSID_add_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Change Spoke Name automatically if SID is changed in Add Spoke form
            string deliveryStreamName = "i2i_send_to_spoke_";
            // The stream name follows the SID: "S1" gives "i2i_send_to_spoke_S1", and an empty SID
            // shows "i2i_send_to_spoke_[SID]". A name typed by hand is overwritten on every SID
            // change.
            if (SpokeSID_add.Text.Length == 0)
                deliveryStreamName = "i2i_send_to_spoke_[SID]";
            this.SendToSpokeStreamName_add.Text = deliveryStreamName;
            this.SendToSpokeStreamName_add.Text += SpokeSID_add.Text;
        }

        private void RefreshHubStatus_Click(object sender, RoutedEventArgs e)
        {
            // Only re-reads the config file; the grid is not reloaded.
            RefreshSpokeInfo();
        }

        #endregion

        #region Serialization/Deserialization/Modification

        /// <summary>
        /// Call method to refresh information about Hub/Spoke from config
        /// </summary>

        public void RefreshSpokeInfo()
        {
            List<FileManager.FileInfo> filesToRead = new List<FileManager.FileInfo>() { new FileManager.FileInfo() 
            { FileName = "/welrilor-2-0_custom_cm/w_config_custom.inc"}, };
            try
            {
                // The returned contents are not used by this control, and read errors are reported
                // instead of thrown.
                filesToRead = new FileManager().ReadByList(filesToRead); // just to update configuration
            }
            catch (Exception ex)
            {
                SolmeNex.Core.ErrorsManager.ReportException(ex, null);
            }
        }


        /// <summary>
        /// load spokes information to grid
        /// </summary>
        public void LoadSpokeInfo()
        {
            // Reloading replaces ItemsSource with a new list. Unsaved additions, edits, deletions
            // and IsEditedInCurrentSession flags are therefore dropped. Errors from reading or
            // parsing are not caught here.
            List<FileManager.FileInfo> filesToRead = new List<FileManager.FileInfo>();
            filesToRead.Clear();
            filesToRead.Add(new FileManager.FileInfo()
                { FileName = "/welrilor-2-0_custom_cm/i2i_spokes_map.inc" });
                
            
            // Only one entry is requested, so index 0 below holds the map file's text.
            filesToRead = new FileManager().ReadByList(filesToRead);
            // File text without CODE blocks gives an empty list and an empty grid.
            SpokesMapGrid.ItemsSource = DeserializationSpokeInfo(filesToRead[0].FileData);
            SpokesMapGrid.Items.Refresh();
            SpokesMapGrid.UpdateLayout();
            SaveSettingsInSpokesMap.IsEnabled = true;

        }


        /// <summary>
        /// Turns the map file text into rows. As a side effect it stores each spoke's environment
        /// login, password, host and protocol in ZenraRel.AuthCache.
        /// </summary>
        private List<SpokeItem> DeserializationSpokeInfo(string FileData)
        {
            List<SpokeItem> lst = new List<SpokeItem>();
            // Each CODE block yields one SpokeItem. A variable missing from a block becomes an
            // empty string, so none of these fields is null after loading.
            List<string> strings = GetSpokeNodes(FileData);
            foreach (string str in strings)
            {
                SpokeItem spokeItem = new SpokeItem();
                spokeItem.SID = ParseValue(str, "param_SpokeSID");
                spokeItem.DeliveryType = ParseValue(str, "varSpokeDeliveryMethod");
                spokeItem.DeliveryURL = ParseValue(str, "varSpokeFTPURL");
                spokeItem.SpokeXrefIdTypeList = ParseValue(str, "varSpokeXrefIdTypeList");
                spokeItem.LoginToSpoke = ParseValue(str, "varSpokeFTPUser");
                spokeItem.PasswordToSpoke = ParseValue(str, "varSpokeFTPPass");
                spokeItem.EntityList = ParseValue(str, "varSpokeEnitityList");
                spokeItem.AvailableSources = ParseValue(str, "varSpokeDataSources");
                spokeItem.SendToSpokeStreamName = ParseValue(str, "varSpokeDeliveryStreamName");
                spokeItem.SpokeFTPFolderForExtractFile = ParseValue(str, "varSpokeFTPFolderForExtractFile");
                spokeItem.SpokeFTPFolderForRemoteTSR = ParseValue(str, "varSpokeFTPFolderForRemoteTSR");
                spokeItem.SpokeEnvURL = ParseValue(str, "varSpokeEnvURL");
                spokeItem.LoginToSpokeenv = ParseValue(str, "varSpokeEnvLogin");
                spokeItem.PasswordToSpokeenv = ParseValue(str, "varSpokeEnvPass");
                // The file holds no encryption setting, so every loaded row reads as "NO".
                spokeItem.IsPasswordEncrypted = "NO";
                lst.Add(spokeItem);
                int schemeEnd = spokeItem.SpokeEnvURL.IndexOf("://");
                // An existing cache entry keeps its AuthInfo object and only gets new Credentials;
                // a SID seen for the first time gets a new entry. When a SID repeats in the file,
                // the last block's credentials win.
                if (ZenraRel.AuthCache.ContainsKey(spokeItem.SID))
                {
                    ZenraRel.AuthCache[spokeItem.SID].Credentials = new ZenraRel.WSAuthInfo
                    {
                        user = spokeItem.LoginToSpokeenv,
                        password = spokeItem.PasswordToSpokeenv,
                        host = schemeEnd > -1 ? spokeItem.SpokeEnvURL.Substring(schemeEnd + 3) : spokeItem.SpokeEnvURL,
                        protocol = schemeEnd > -1 ? spokeItem.SpokeEnvURL.Substring(0, schemeEnd) : "http"
                    };
                }
                else
                {
                    ZenraRel.AuthCache.Add(spokeItem.SID,
                        new ZenraRel.AuthInfo
                        {
                            Credentials = new ZenraRel.WSAuthInfo
                            {
                                user = spokeItem.LoginToSpokeenv,
                                password = spokeItem.PasswordToSpokeenv,
                                host = schemeEnd > -1 ? spokeItem.SpokeEnvURL.Substring(schemeEnd + 3) : spokeItem.SpokeEnvURL,
                                protocol = schemeEnd > -1 ? spokeItem.SpokeEnvURL.Substring(0, schemeEnd) : "http"
                            }
                        });
                }
            }

            return lst;
        }

        /// <summary>
        /// Cuts the file text into one string per CODE block.
        /// </summary>
        private List<string> GetSpokeNodes(string FileData)
        {
            List<string> strings = new List<string>();
            // j makes each search start at the previous closing tag. Each piece runs from "<CODE>"
            // up to but not including "</CODE>", so "<CODE>x</CODE><CODE>y</CODE>" gives "<CODE>x"
            // and "<CODE>y". Text without "<CODE>", including an empty string, gives an empty
            // list.
            int i = 0, j = 0;
            do
            {
                i = FileData.IndexOf("<CODE>", j);
                if (i > -1)
                {
                    j = FileData.IndexOf("</CODE>", i);
                    strings.Add(FileData.Substring(i, j - i));
                }

            } while (i > -1);
            return strings;
        }

        private string ParseValue(string data, string alias)
        {
            // Finds the first occurrence of the alias anywhere in the block, then returns the
            // decoded text between the next two single quotes. ":varSpokeFTPUser: := 'bob';" gives
            // "bob", and the IF line gives the SID. Spacing around ":=" does not matter, and a
            // missing alias gives an empty string.
            if (data.IndexOf(alias) == -1) return "";
            int i = data.IndexOf("'", data.IndexOf(alias));
            return ReplaceSpecialXMLSymToChars(data.Substring(i + 1, data.IndexOf("'", i + 1) - i - 1));
        }

        /// <summary>
        /// replace special xml chars to plane text
        /// </summary>
        private string ReplaceSpecialXMLSymToChars(string data)
        {
            // Reverse of ReplaceCharsToSpecialXMLSym. "&amp;" is decoded last so "&amp;lt;" comes
            // back as "&lt;" and not as "<".
            if (data.IndexOf("&lt;") > -1)
                data = data.Replace("&lt;", "<");
            if (data.IndexOf("&gt;") > -1)
                data = data.Replace("&gt;", ">");
            if (data.IndexOf("&amp;") > -1)
                data = data.Replace("&amp;", "&");
            return data;
        }

        /// <summary>
        /// replace special string chars to xml format
        /// </summary>
        private string ReplaceCharsToSpecialXMLSym(string data)
        {
            // "&" is replaced first so the ampersands added for "&lt;" and "&gt;" are not escaped
            // again, e.g. "a<b&c" becomes "a&lt;b&amp;c". Single quotes pass through unchanged.
            // IndexOf is called on data, so a null value throws.
            if (data.IndexOf("&") > -1)
                data = data.Replace("&", "&amp;");
            if (data.IndexOf("<") > -1)
                data = data.Replace("<", "&lt;");
            if (data.IndexOf(">") > -1)
                data = data.Replace(">", "&gt;");
            return data;
        }

        private string SerializeSpokeInfo()
        {
            // Builds one IF block per spoke inside CODE tags, in the layout GetSpokeNodes and
            // ParseValue read back.
            string data = "";
            if (SpokesMapGrid.ItemsSource is List<SpokeItem>)
            {
                foreach (SpokeItem item in (SpokesMapGrid.ItemsSource as List<SpokeItem>))
                {
                    // Rows without a SID are left out of the file entirely.
                    if (item.SID == null || item.SID.Length == 0) 
                       continue; 
                    
                    data = data + "<CODE>" + Environment.NewLine;
                    data = data + "IF :param_SpokeSID: = '" + ReplaceCharsToSpecialXMLSym(item.SID) + "' THEN  [" + Environment.NewLine;
                    // The unconditional lines need non-null values because
                    // ReplaceCharsToSpecialXMLSym throws on null. CheckSavingData ensures this
                    // when saving goes through ProcessSave.
                    data = data + ":varSpokeDeliveryMethod: := '" + ReplaceCharsToSpecialXMLSym(item.DeliveryType) +
                           "';" + Environment.NewLine;
                    // Optional values are written only when non-empty. On reload a missing line
                    // becomes an empty string.
                    if (!string.IsNullOrEmpty(item.DeliveryURL))
                        data = data + ":varSpokeFTPURL: := '" + ReplaceCharsToSpecialXMLSym(item.DeliveryURL) + "';" + Environment.NewLine;
                    data = data + ":varSpokeFTPUser: := '" + ReplaceCharsToSpecialXMLSym(item.LoginToSpoke) + "';" + Environment.NewLine;
                    data = data + ":varSpokeFTPPass: := '" + ReplaceCharsToSpecialXMLSym(item.PasswordToSpoke) + "';" +
                           Environment.NewLine;
                    data = data + ":varSpokeEnitityList: := '" + ReplaceCharsToSpecialXMLSym(item.EntityList) + "';" +
                           Environment.NewLine;
                    if (!string.IsNullOrEmpty(item.SpokeXrefIdTypeList))
                        data = data + ":varSpokeXrefIdTypeList: := '" +
                               ReplaceCharsToSpecialXMLSym(item.SpokeXrefIdTypeList) + "';" + Environment.NewLine;
                    if (!string.IsNullOrEmpty(item.AvailableSources))
                        data = data + ":varSpokeDataSources: := '" + ReplaceCharsToSpecialXMLSym(item.AvailableSources) +
                               "';" + Environment.NewLine;
                    data = data + ":varSpokeDeliveryStreamName: := '" + ReplaceCharsToSpecialXMLSym(item.SendToSpokeStreamName) + "';" + Environment.NewLine;
                    if (!string.IsNullOrEmpty(item.SpokeFTPFolderForExtractFile))
                        data = data + ":varSpokeFTPFolderForExtractFile: := '" +
                               ReplaceCharsToSpecialXMLSym(item.SpokeFTPFolderForExtractFile) + "';" + Environment.NewLine;
                    if (!string.IsNullOrEmpty(item.SpokeFTPFolderForRemoteTSR))
                        data = data + ":varSpokeFTPFolderForRemoteTSR: :='" +
                               ReplaceCharsToSpecialXMLSym(item.SpokeFTPFolderForRemoteTSR) + "';" + Environment.NewLine;
                    // varFromFolder and varToFolder are the same for every spoke and are not read
                    // back into SpokeItem.
                    data = data + ":varFromFolder: := 'data/msgcenter/cmw/extracts/';" + Environment.NewLine;
                    data = data + ":varToFolder: := 'data/msgcenter/cmw/extracts/';" + Environment.NewLine;
                    data = data + ":varSpokeEnvURL: := '" + ReplaceCharsToSpecialXMLSym(item.SpokeEnvURL) + "';" +
                           Environment.NewLine;
                    data = data + ":varSpokeEnvLogin: := '" + ReplaceCharsToSpecialXMLSym(item.LoginToSpokeenv) + "';" +
                           Environment.NewLine;
                    data = data + ":varSpokeEnvPass: := '" + ReplaceCharsToSpecialXMLSym(item.PasswordToSpokeenv) + "';" +
                           Environment.NewLine;
                    data = data + "];" + Environment.NewLine;
                    data = data + "</CODE>" + Environment.NewLine;
                }
            }
            return data;
        }

        private bool SaveSpokeInfoToFile()
        {
            bool result = true;
            string FileData = SerializeSpokeInfo();
            // When no row has a SID, the serialized text is empty. Nothing is written and true is
            // still returned, so the file keeps its previous content.
            if (FileData != null && FileData.Length > 0)
            {
                List<FileManager.FileInfo> filesToSave = new List<FileManager.FileInfo>() { new FileManager.FileInfo() 
                { FileName = "/welrilor-2-0_custom_cm/i2i_spokes_map.inc", 
                FileData = FileData } };
                try
                {
                    new FileManager().SaveByList(filesToSave);
                    
                }
                catch (Exception ex)
                {
                    // A write failure turns the result false, which stops UpdateSpokesMap before
                    // stream creation.
                    SolmeNex.Core.ErrorsManager.ReportException(ex, null);
                    result = false;
                }
            }
            return result;
        }

        #endregion

        #region Publication and MC Message Preparation logic

        /// <summary>
        /// method to generate a string containing xml for a rule for spoke send! stream
        /// </summary>
        private string GenerateXMLRuleForSendToSpokeStream(string SID, string SendToSpokeStreamName, string DeliveryType, string SpokeFTPFolderForRemoteTSR)
        {
            // Builds the stream's rule. It sets param_SpokeSID to this SID and includes the spokes
            // map file, so the map's IF blocks set the spoke's variables. It sends over FTP with
            // those variables only when varSpokeDeliveryMethod is 'FTP'. The remote file name is
            // SpokeFTPFolderForRemoteTSR followed by the incoming FILE_NAME. The rule refers to
            // rt_<stream>.rsf, and the arguments are inserted as plain text.
            return "<CSVMESSAGE CREATED=\"WELRILOR\" DATE=\"2015-08-13 19:06:38\" DIRECTION=\"O\" FORMAT=\"CSV\"><LOG><MODIFIED BY=\"WELRILOR\" DATE=\"2015-08-13 19:06:38\" /></LOG><SEPARATION TYPE=\"RAW2CSV\" /><REFERENCES RULESETREF=\"rt_" + SendToSpokeStreamName + ".rsf\" /><EAGLESTARFILEFORMAT><BATCHIMPORT SEPARATORCHARS=\",\"><COLUMNS><COL TAG=\"param_SpokeSID\" EXPRESSION=\"'" + SID + "'\" /><STATUS EXPR=\"'SpokeSID='+:param_SpokeSID:\" CONDITION=\"1\" /><!-- INCLUDE i2i_spokes_map.inc --><INCLUDE FILE=\"welrilor-2-0_custom_cm/i2i_spokes_map.inc\" RELATIVEPATHTYPE=\"RULESROOT\" /><!-- /INCLUDE i2i_spokes_map.inc --><STATUS EXPR=\"'Sending to Spoke by " + DeliveryType + "...'\" CONDITION=\"1\" /><MSGEXCHANGE NAME=\"SEND_FTP\" CONDITION=\":varSpokeDeliveryMethod: = 'FTP'\"><CHANNEL CHANNELTYPE=\"FTP\"><PARAMS><PARAM NAME=\"SERVERURL\" VALUEEXPR=\":varSpokeFTPURL:\" /><PARAM NAME=\"USERNAME\" VALUEEXPR=\":varSpokeFTPUser:\" /><PARAM NAME=\"PASSWORD\" VALUEEXPR=\":varSpokeFTPPass:\" /><PARAM NAME=\"ENCRYPTED\" /></PARAMS></CHANNEL><SEND NAME=\"\" TIMEOUT=\"500\" RETRYINTERVAL=\"\"><DATA>:IN_MESSAGE:</DATA><PARAMS><PARAM NAME=\"REMOTEFILENAME\" VALUEEXPR=\"'" + SpokeFTPFolderForRemoteTSR + "'+:FILE_NAME:\" /><PARAM NAME=\"LOCALFILENAME\" /></PARAMS></SEND></MSGEXCHANGE><STATUS EXPR=\"'Done'\" CONDITION=\"1\" /><!-- Destination object --><COL TAG=\"1\" EXPRESSION=\"' '\" /></COLUMNS><RESULTMESSAGECOLUMNS><CODE>:RES_MESSAGE: := iif( StringLength(:OUT_HEADER_LINE:) > 0, :OUT_HEADER_LINE: + '' + :RES_MESSAGE:, :RES_MESSAGE: );:RES_MESSAGE: := iif( StringLength(:OUT_FOOTER_LINE:) > 0, :RES_MESSAGE: + :OUT_FOOTER_LINE:, :RES_MESSAGE: );</CODE></RESULTMESSAGECOLUMNS></BATCHIMPORT><HEADERBATCHIMPORT /><FOOTERBATCHIMPORT /></EAGLESTARFILEFORMAT></CSVMESSAGE>";

        }

        /// <summary>
        /// method to generate a string containing xml for a rule for spoke send! stream
        /// </summary>
        private string GenerateRSFRuleForSendToSpokeStream(string SendToSpokeStreamName)
        {
            // The selector rule names t_<stream>.xml as its default file, the name
            // CreateSpokeStreams saves the XML rule under.
            return "<SELECTRULEFILE CREATED=\"WELRILOR\" DATE=\"2015-08-12 18:48:29\" DIRECTION=\"O\" FORMAT=\"CSV\"><LOG><MODIFIED BY=\"WELRILOR\" DATE=\"2015-08-12 18:48:29\" /></LOG><SEPARATION TYPE=\"RAW2CSV\" /><MESSAGE /><DEFAULT FILE=\"t_" + SendToSpokeStreamName + ".xml\" /><REFERENCES /></SELECTRULEFILE>";
        }


        /// <summary>
        /// method to generate a string containing xml for a pkg for spoke send! stream
        /// </summary>
        private string GeneratePKGForSendToSpokeStream(string SendToSpokeStreamName)
        {
            // The package sets rt_<stream>.rsf as the ruleset and t_<stream>.xml as its rule, both
            // under a directory named after the stream. All three names therefore depend only on
            // SendToSpokeStreamName.
            return "<package name=\"" + SendToSpokeStreamName + "\" skip-stream-path=\"1\"><description>1</description><include /><main_info><stream><fld name=\"Msg Stream Id\"></fld><fld name=\"Msg Stream Title\">" + SendToSpokeStreamName + "</fld><fld name=\"Delivery Method\">FILE</fld><fld name=\"Delivery Format\">CSV</fld><fld name=\"Stream Direction\">O</fld><fld name=\"Ruleset Dir\">" + SendToSpokeStreamName + "</fld><fld name=\"Ruleset File\">rt_" + SendToSpokeStreamName + ".rsf</fld><fld name=\"Stream Parameters\"></fld><fld name=\"Priority\">0</fld><fld name=\"Processing Rate\">0</fld><fld name=\"App Id\">1</fld><fld name=\"Split Type\">0</fld><fld name=\"Split Rule\"></fld><fld name=\"Instance Name\">1</fld><fld name=\"Schedule Rule\"></fld><fld name=\"Validation Rule\"></fld><fld name=\"Stream Status\"></fld><fld name=\"Stream Category 1\"></fld><fld name=\"Stream Category 2\"></fld><fld name=\"Stream Category 3\"></fld><fld name=\"Interface Type\"></fld><fld name=\"Rule Storage\"></fld><fld name=\"Visibleonly\"></fld><fld name=\"Update Date\"></fld><fld name=\"Update Source\">WELRILOR</fld><fld name=\"Schedule Type\">MC</fld><fld name=\"Description\"></fld></stream><ruleset>/tpe/dynamic/msgcenter/" + SendToSpokeStreamName + "/rt_" + SendToSpokeStreamName + ".rsf</ruleset></main_info><rules><rule parentitemname=\"" + SendToSpokeStreamName + "/rt_" + SendToSpokeStreamName + ".rsf\">/tpe/dynamic/msgcenter/" + SendToSpokeStreamName + "/t_" + SendToSpokeStreamName + ".xml</rule></rules><panels /><overlays /><profiles /><lookups /><others /><datafiles /><includefiles /><autoincludefiles /><xsltfiles /><xsdfiles /><preprocessing_tools /></package>";
        }


        /// <summary>
        /// creates a send! stream for each spoke, send xml, rsf rules to server, import pkg to Message Center. 
        /// </summary>
        private bool CreateSpokeStreams()
        {
            bool result = true;
            // If the grid is not backed by a List<SpokeItem>, nothing is generated and true is
            // returned.
            if (SpokesMapGrid.ItemsSource is List<SpokeItem>)
            {
                FileManager fileManager = new FileManager();
                List<FileManager.FileInfo> filesToSave = new List<FileManager.FileInfo>();
                foreach (SpokeItem item in (SpokesMapGrid.ItemsSource as List<SpokeItem>))
                {
                    // Only rows with a stream name that were added or changed since the last
                    // successful save are processed. Other rows keep their existing stream files.
                    if (item.SendToSpokeStreamName == null || item.SendToSpokeStreamName.Length == 0 ||
                        !item.IsEditedInCurrentSession) continue;
                    string XMLRule = GenerateXMLRuleForSendToSpokeStream(item.SID, item.SendToSpokeStreamName,
                                                                         item.DeliveryType,
                                                                         item.SpokeFTPFolderForRemoteTSR);
                    string RSFData = GenerateRSFRuleForSendToSpokeStream(item.SendToSpokeStreamName);

                    // File names follow the stream name: "i2i_send_to_spoke_S1" gives
                    // "/i2i_send_to_spoke_S1/t_i2i_send_to_spoke_S1.xml" and
                    // "/i2i_send_to_spoke_S1/rt_i2i_send_to_spoke_S1.rsf".
                    filesToSave.Add(new FileManager.FileInfo()
                        {
                            FileName = "/" + item.SendToSpokeStreamName + "/t_" + item.SendToSpokeStreamName + ".xml",
                            FileData = XMLRule
                        });
                    filesToSave.Add(new FileManager.FileInfo()
                        {
                            FileName = "/" + item.SendToSpokeStreamName + "/rt_" + item.SendToSpokeStreamName + ".rsf",
                            FileData = RSFData
                        });
                }

                try
                {
                    // All rule files go out in one call; if it fails, no packages are built or
                    // imported. With no processed rows the list is empty, and SaveByList and the
                    // import are still called.
                    fileManager.SaveByList(filesToSave);
                }
                catch (Exception ex)
                {
                    SolmeNex.Core.ErrorsManager.ReportException(ex, null);
                    result = false;
                }


                if (result)
                {
                    Dictionary<string, string> FTPFiles = new Dictionary<string, string>();
                    // Second pass with the same filter, reached only when the rule files were
                    // saved.
                    foreach (SpokeItem item in (SpokesMapGrid.ItemsSource as List<SpokeItem>))
                    {
                        if (item.SendToSpokeStreamName == null || item.SendToSpokeStreamName.Length == 0 ||
                            !item.IsEditedInCurrentSession) continue;
                        string PKGData = GeneratePKGForSendToSpokeStream(item.SendToSpokeStreamName);

                        // Keys are "<stream>.pkg". Two processed rows with the same stream name
                        // make Dictionary.Add throw, and this call is outside any try.
                        FTPFiles.Add(item.SendToSpokeStreamName + ".pkg", PKGData);

                    }
                    // Utils.CreateBase64ZipStringFromFiles packs all packages into one string,
                    // which a single ImportToMCTIP call then imports.
                    string zipFile = Utils.CreateBase64ZipStringFromFiles(FTPFiles);
                    try
                    {
                        fileManager.ImportToMCTIP("",zipFile);

                    }
                    catch (Exception ex)
                    {
                        // Any exception from the import is reported and fails the result, so
                        // ProcessSave keeps the edited flags.
                        if (ex is UserCancelException)
                        {
                            // A cancellation is reported through Utils.ReportException instead of
                            // ErrorsManager.
                            Utils.ReportException(ex, null);
                            result = false;
                        }
                        else
                        {
                            SolmeNex.Core.ErrorsManager.ReportException(ex, null);
                            result = false;
                        }
                    }

                }




            }
            return result;
        }

        #endregion

        #region Update Process

        /// <summary>
        /// method that save all spokes information in config files: saves Spokes Map, generates and imports rules (for send to spoke stream) 
        /// and packages for streams to MC
        /// </summary>
        public bool UpdateSpokesMap()
        {
            bool result = true;
            // The map is written first and stream files only afterwards, because the generated
            // rules include the map file. A failed map save skips stream creation.
            result = SaveSpokeInfoToFile();
            if (result) result = CreateSpokeStreams();

            return result;
        }

        #endregion

        #region ML Client Routines

        /// <summary>
        /// makes parent tabitem select of some control
        /// </summary>
        private void UpdateEnvInfo()
        {
            // Only acts when the direct parent is a TabItem. Setting IsSelected false and then
            // true takes the tab through deselection and reselection, so handlers tied to
            // selection run again.
            System.Object control = this.Parent;
            if (control is TabItem)
            {
                ((TabItem)control).IsSelected = false;
                ((TabItem)control).IsSelected = true;
            }
        }

        private bool IsHub(string FileData)
        {
            // Exact substring match on the marker line that MakeAsHub_Click_1 appends. The same
            // setting written with other spacing or quoting is not recognized.
            if (FileData.IndexOf("<COL TAG=\"W_I2I_IS_HUB\" EXPRESSION=\"'YES'\"/>") > -1)
                return true;
            return false;
        }

        #endregion

        private void SaveSettingsInSpokesMap_Click_1(object sender, RoutedEventArgs e)
        {
            ProcessSave();
        }



        /// <summary>
        /// Method that handles saving spokes configuration
        /// </summary>
        public void ProcessSave()
        {
            // A row missing a required field stops the save without showing any message.
            if (CheckSavingData())
            {
                // Flags are cleared only after the map and every stream step succeeded. After a
                // failure, the same rows are processed again on the next save.
                if (UpdateSpokesMap())
                {
                    if (SpokesMapGrid.ItemsSource is List<SpokeItem>)
                    {
                        foreach (SpokeItem item in (SpokesMapGrid.ItemsSource as List<SpokeItem>))
                        {
                            item.IsEditedInCurrentSession = false; // reset state - new changes should be checked
                        }
                    }
                    SpokesMapGrid.Items.Refresh();
                    SpokesMapGrid.UpdateLayout();
                }
            }
        }


        #region Init

        /// <summary>
        /// Reloads from the file each time the control itself gets focus (not when focus bubbles
        /// from a child control), with the effects described on LoadSpokeInfo.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == sender)
                LoadSpokeInfo();
        }

        #endregion
    }

}
