/*
 * Fetches a remote folder listing of profile files without blocking, shows the entries containing
 * ".profile" in a ListBox, filters them by typed text, and raises SelectionChanged with the picked
 * name. The loader and error-box visibility and texts are change-notifying properties, and the
 * control is its own DataContext, so the XAML bindings follow them. LoadAllData runs when the
 * control loads, and again on refresh when offline mode is off. Its callback, FillContentByData,
 * either shows the error message or splits the reply into lines and fills the list.
 */
using SolmeNex.Core;
using SolmeNex.DataExchange;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using static SolmeNex.DataExchange.FileManager;

namespace MonitoringControls.Components.ProfileControl
{
    /// <summary>
    /// Interaction logic for ProfilesControl.xaml
    /// </summary>
    public partial class ProfilesControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the full unfiltered list, so the filter can rebuild the ListBox from it on each
        /// key press. It is replaced on each successful fill.
        /// </summary>
        private List<string> allProfiles = new List<string>();
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #region Fields
        /// <summary>
        /// Both boxes start visible. LoadAllData hides the error box before the first request.
        /// </summary>
        private Visibility _loaderVisibility = Visibility.Visible;
        private Visibility _errorBoxVisibility = Visibility.Visible;
        private string _errorBoxDescr = "";
        private string _loadBoxDescr = "Downloading Profiles List";
        #endregion
        #region Properties
        public Visibility LoaderVisibility { get { return _loaderVisibility; }
            set { _loaderVisibility = value; NotifyPropertyChanged("LoaderVisibility");
            } 
        }
        public Visibility ErrorBoxVisibility
        {
            get { return _errorBoxVisibility; }
            set { _errorBoxVisibility = value; NotifyPropertyChanged("ErrorBoxVisibility");
            }
        }
        
        public string ErrorBoxDescr
        {
            get { return _errorBoxDescr; }
            set { _errorBoxDescr = value; NotifyPropertyChanged("ErrorBoxDescr");
            }
        }

        public string LoadBoxDescr
        {
            get { return _loadBoxDescr; }
            set
            {
                _loadBoxDescr = value; NotifyPropertyChanged("LoadBoxDescr");
            }
        }
        #endregion
        public ProfilesControl()
        {
            InitializeComponent();
            // Making the control its own DataContext is what lets the XAML bind to
            // LoaderVisibility and the other properties declared here.
            DataContext = this;
        }
        public void LoadAllData()
        {
            LoaderVisibility = Visibility.Visible;
            ErrorBoxDescr = "";
            ErrorBoxVisibility = Visibility.Collapsed;
            // The ListBox is emptied before the request because FillDebugWindow only adds items
            // and never clears them.
            ProfileList.Items.Clear();
            processRequest = FillContentByData;
            FileManager fl = new FileManager();
            // The listing arrives asynchronously, and the reply and path are passed to
            // FillContentByData through processRequest.
            fl.GetListFilesAsync(profileFolderPreview, processRequest, ProcessMode.AUTO);
        }
        #region File Load
        private Action<WSWelriLorAnsw, string> processRequest = null;
        private string profileFolderPreview = "/profile/workflows/";
        private void FillContentByData(WSWelriLorAnsw res, string path)
        {
            // On a negative reply the loader is hidden and the reply's message is shown in the
            // error box. The list stays empty because it was cleared in LoadAllData.
            if (res.isNegative)
            {
                
                LoaderVisibility = Visibility.Collapsed;
                ErrorBoxDescr = res.message;
                ErrorBoxVisibility = Visibility.Visible;
            }
            else
            {
                string[] dataArr;
                // An empty reply leaves the list empty but still hides the loader. For example,
                // "a.profile\nb.txt" splits into two entries, and only "a.profile" is shown.
                if (res.message.Length > 0)
                {
                    dataArr = res.message.Split('\n');
                    FillDebugWindow(dataArr);
                }
                LoaderVisibility = Visibility.Collapsed;
            }
        }
        #endregion
        #region Events
        public class ProfileListEventArgs : EventArgs
        {
            public string SelectedItem { get; set; }
            public ProfileListEventArgs()
            {
            }
        }
        public delegate void SelectionChangedHandler(object sender, ProfileListEventArgs e);
        public event SelectionChangedHandler SelectionChanged;
        #endregion
        #region Methods
        /// <summary>
        /// Fills control Listbox content by aItemsAsStr
        /// </summary>
        public void FillDebugWindow(string[] aItemsAsStr)
        {
            // Only items whose text contains ".profile" are kept, and each is added both to
            // allProfiles and to the ListBox.
            allProfiles = new List<String>();
            foreach (var i in aItemsAsStr)
            {
                if (i.Contains(".profile"))
                {
                    allProfiles.Add(i);
                    ProfileList.Items.Add(i);
                }
            }
        }
        #endregion
        #region Binding
        private void UserControl_Loaded_1(object sender, EventArgs e)
        {
            LoadAllData();
        }
        private void ProfilesFilter_KeyUp(object sender, KeyEventArgs e)
        {
            // The match ignores case because both sides are upper-cased, so "ab" matches
            // "AB.profile". An empty filter text matches every profile.
            var selectedItems = allProfiles.Where(i => i.ToUpper().Contains((sender as TextBox).Text.ToUpper()));
            ProfileList.Items.Clear();
            foreach (var i in selectedItems)
            {
                ProfileList.Items.Add(i);
            }
        }
        private void ProfileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var sndr = sender as ListBox;
            if (sndr != null)
            {
                // Clearing the ListBox during filtering raises SelectionChanged with no added
                // items. The AddedItems check stops that from being passed on as a selection.
                if (sndr.Items.Count > 0 && e.AddedItems.Count > 0)
                    if (SelectionChanged != null)
                        SelectionChanged(this, new ProfileListEventArgs() { SelectedItem = e.AddedItems[0].ToString() });
            }
        }
        private void RefreshButtonClick(object sender, RoutedEventArgs e)
        {
            // In offline mode the refresh does nothing, so the current list stays as it is.
            if (!ZenraRel.isOfflineModeEnabled)
            {
                LoaderVisibility = Visibility.Visible;
                LoadAllData();
            }
        }
        #endregion
    }
}
