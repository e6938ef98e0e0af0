/*
 * User control, meant to be a Window's content, that lists file names, lets the user select some,
 * reads them through FileManager and saves them as one ZIP archive. The constructor stores a path
 * prefix and a folder and fills Files. The list view binds to Files because DataContext is set to
 * the control itself. On OK, the selected rows become FileManager.FileInfo requests read with
 * ReadByList, and each returned binary is added as a ZIP entry before a save dialog asks for the
 * target file.
 */
using SolmeNex.Core;
using SolmeNex.DataExchange;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;

namespace MonitoringControls.Components.MessageDetailsWindow
{
    /// <summary>
    /// Interaction logic for SaveDialog.xaml
    /// </summary>
    public partial class SaveDialog : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; with no subscriber it does nothing.
        /// </summary>
        public void OnPropertyChanged(string propname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propname));
            }
        }

        private ObservableCollection<File> files = new ObservableCollection<File>();

        /// <summary>
        /// Replacing the collection raises Files so bindings pick up the new instance; adds and
        /// removes are reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<File> Files
        {
            get { return files; }
            set
            {
                files = value;
                OnPropertyChanged("Files");
            }
        }

        /// <summary>
        /// Row model for one listed file; FileName and IsChecked raise change notifications for the
        /// list's bindings.
        /// </summary>
        public class File : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged(string propname)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propname));
                }
            }

            private string fileName = "";
            public string FileName
            {
                get { return fileName; }
                set
                {
                    fileName = value;
                    OnPropertyChanged("FileName");
                }
            }

            /// <summary>
            /// Nullable, so a three-state check box can bind to it. It defaults to true, but
            /// SetListView sets every row to false.
            /// </summary>
            private bool? isChecked = true;
            public bool? IsChecked
            {
                get { return isChecked; }
                set
                {
                    isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        private string pathTofolder = "";
        private string fileToFolder = "";

        /// <summary>
        /// path is prepended as is to each selected name, so it must end with its own separator;
        /// fileFolder is passed unchanged as FileFolder.
        /// </summary>
        public SaveDialog(string path, string fileFolder, string[] list)
        {
            InitializeComponent();
            this.DataContext = this;
            pathTofolder = path;
            fileToFolder = fileFolder;
            SetListView(list);
        }


        private void SetListView(string[] list)
        {
            foreach (string fileName in list)
            {
                File file = new File();
                file.FileName = fileName;
                // Rows start unchecked. Btn_Ok_Click reads FilesView.SelectedItems, not IsChecked,
                // to decide what to save.
                file.IsChecked = false;
                Files.Add(file);
            }
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes only when the control is the direct content of a Window; otherwise Cancel
            // does nothing.
            Window wind = Parent as Window;
            if (wind != null)
                wind.Close();
        }

        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the list has rows and at least one is selected.
            if (Files.Count > 0 && FilesView.SelectedItems.Count > 0)
            {
                FileManager fileManager = new FileManager();
                fileManager.CustomErrorPopupOwner = Utils.SubActiveWindow;
                try
                {
                    using (ZipFile zipFile = new ZipFile())
                    {
                        List<FileManager.FileInfo> filesToSingLoad = new List<FileManager.FileInfo>();
                        // Iterating Files rather than SelectedItems keeps the list's order in the
                        // request.
                        foreach (File file in Files)
                            if (FilesView.SelectedItems.Contains(file))
                                filesToSingLoad.Add(
                                        new FileManager.FileInfo()
                                        {
                                            FileFolder = fileToFolder,
                                            FileName = pathTofolder + file.FileName
                                        });
                        // The returned list, not the request list, drives the archive, so a file
                        // that is not returned gets no entry.
                        List<FileManager.FileInfo> filesInfo = fileManager.ReadByList(filesToSingLoad, FileManager.ProcessMode.AUTO, true, false, false, false);
                        foreach (FileManager.FileInfo info in filesInfo)
                            zipFile.AddEntry(System.IO.Path.GetFileName(info.FileName), info.BinaryFileData);
                        var sfd = new SaveFileDialog();
                        sfd.FileName = "Outgoing_messages";
                        sfd.Filter = "ZIP-archive|*.zip";
                        sfd.DefaultExt = "zip";
                        // ShowDialog returns true only when the user confirms. On cancel the files
                        // have already been read, but nothing is written.
                        if (sfd.ShowDialog() == true)
                        {
                            zipFile.Save(sfd.FileName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading, zipping or saving is shown in a message box, and
                    // the control stays open.
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
