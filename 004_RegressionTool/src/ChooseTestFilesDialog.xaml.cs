using SolmeNex.Core;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TaskDialogInterop;

namespace RegressionTool
{
    /// <summary>
    /// Interaction logic for ChooseTestFilesDialog.xaml
    /// </summary>
    public partial class ChooseTestFilesDialog : UserControl
    {
        private class TreeViewItemModel : INotifyPropertyChanged
        {
            /// <summary>
            /// Sets this node to newState and keeps the tri-state tree consistent. With
            /// updateChildren, the state is pushed down to every descendant. With updateParent,
            /// each ancestor is recomputed from its own children. With neither flag, only this
            /// node's own value changes.
            /// </summary>
            public void setChecked(bool? newState, bool updateChildren, bool updateParent)
            {
                // If state is already updated, no task is required for this node further.
                if (isChecked == newState && updateChildren)
                {
                    // A push-down to a node that already holds newState stops here, so repeated
                    // "Choose All" or "Clear All" presses do not walk the whole subtree again.
                    return;
                }

                // Update the childrens for this node.
                if (updateChildren)
                {
                    // A single child with an empty path is the placeholder added for an unscanned
                    // ZIP. Expanding the container raises item_expanded, which swaps in the real
                    // entries before the loop below runs over them. If no container exists yet
                    // (the item is not realized), the loop only sets the placeholder.
                    if (childElems.Count == 1 && string.IsNullOrEmpty(childElems[0].fullFilePath))
                    {
                        // ZIP file not scanned for its contents yet; force scan here
                        TreeViewItem treeViewItem = itemContainerGenerator.ContainerFromItem(this) as TreeViewItem;
                        if (treeViewItem != null)
                        {
                            treeViewItem.IsExpanded = true;
                        }
                    }

                    foreach (TreeViewItemModel child in childElems)
                    {
                        // Children get updateParent false so that each child does not recompute
                        // this node once per sibling. The parent is handled once, after this loop.
                        child.setChecked(newState, true, false);
                    }
                }

                // Update parent node only if required. If parent should be updated then its children 
                // will be updated as well on the next call.
                if (updateParent)
                {
                    // This branch is reached from a child (see the call below, which passes null,
                    // false, true). Here newState is ignored and this node's state is derived from
                    // its children.
                    if (!updateChildren)
                    {
                        // parent of any node should be updated only after itself updation.
                        bool ischecked = false;
                        // Starts as true, so a node with no children at all comes out fully
                        // checked.
                        bool isFullyChecked = true;
                        foreach (TreeViewItemModel child in childElems)
                        {
                            // set ischecked as true if indeterminate or checked
                            if (child.IsChecked == null || child.isChecked == true)
                            {
                                ischecked = true;
                            }

                            // if any of the child is not checked, 
                            // then ischecked will be false otherwise it will not be changed.
                            if (child.IsChecked == null || child.IsChecked == false)
                            {
                                isFullyChecked = false;
                            }
                        }

                        // All children checked gives true; any checked or indeterminate child
                        // gives null (indeterminate); otherwise false. For example, children
                        // {true, false} give null, and {false, false} give false.
                        if (isFullyChecked)
                        {
                            // set complete checked if all childrens are checked.
                            setChecked(true, false, false);
                        }
                        else if (ischecked)
                        {
                            // set indeterminate as child is either checked or indeterminate.
                            setChecked(null, false, false);
                        }
                        else
                        {
                            // set unchecked as child is either unchecked or indeterminate.
                            setChecked(false, false, false);
                        }
                    }
                    else
                    {
                        // Updation is not done if it is already done! Update the parent node.
                        setChecked(newState, false, false);
                    }

                    // Now update parent!
                    if (parent != null)
                    {
                        // The parent recomputes from its children (newState null is ignored on
                        // that path), and the call keeps walking up until the top-level item,
                        // whose parent is null.
                        parent.setChecked(null, false, true);
                    }
                }

                // Update the state of current node for UI purpose only.
                else if (isChecked != newState)
                {
                    // Only the no-flag path stores the value. The other paths recurse into it with
                    // both flags false.
                    isChecked = newState;
                    notifyPropertyChanged("IsChecked");
                }
            }

            /// <summary>
            /// Null means indeterminate: some, but not all, children are checked.
            /// </summary>
            private bool? isChecked = false;
            /// <summary>
            /// For a ZIP entry this holds the archive path, then "*", then the entry name. It is
            /// empty only for the unscanned-ZIP placeholder, and several checks rely on that
            /// emptiness.
            /// </summary>
            public string fullFilePath;
            private string name;
            private string fileDetails;
            private List<TreeViewItemModel> childElems = new List<TreeViewItemModel>();
            private TreeViewItemModel parent = null;
            private ItemContainerGenerator itemContainerGenerator;
            public event PropertyChangedEventHandler PropertyChanged;

            public string Name
            {
                get { return name; }
                set
                {
                    if (string.IsNullOrEmpty(this.name) || !this.name.Equals(value))
                    {
                        this.name = value;
                        // The event name is "NAME" in capitals, so it does not match the bound
                        // property Name; the TextBlock picks up the name only when the template
                        // first reads it.
                        notifyPropertyChanged("NAME");
                    }
                }
            }

            public string FileDetails
            {
                get { return fileDetails; }
                set
                {
                    if (this.fileDetails == null || !this.fileDetails.Equals(value))
                    {
                        this.fileDetails = value;
                        notifyPropertyChanged("FileDetails");
                    }
                }
            }

            public bool? IsChecked
            {
                get { return isChecked; }
                set
                {
                    // A null coming from the CheckBox (a third click in three-state mode) is
                    // ignored, so the user can only choose checked or unchecked. Null is reached
                    // only through the parent recomputation in setChecked.
                    if (value.HasValue)
                    {
                        // A user click both pushes the state down to descendants and refreshes
                        // every ancestor.
                        this.setChecked(value, true, true);
                    }
                }
            }

            public List<TreeViewItemModel> ChildElems
            {
                get { return childElems; }
                set
                {
                    if (value != null)
                    {
                        this.childElems = value;
                        notifyPropertyChanged("ChildElems");
                    }
                }
            }

            /// <summary>
            /// lastModifiedTime null and size below zero each leave their part out of the details
            /// text. For example, a 2048-byte file gives " (Last modified: 2024-01-05 09:30:00;
            /// Size: 2048 bytes)", and the placeholder, with null and -1, gives "".
            /// </summary>
            public TreeViewItemModel(bool isChecked, TreeViewItemModel parent, string name, DateTime? lastModifiedTime, long size, string fullFilePath, ItemContainerGenerator itemContainerGenerator)
            {
                // This runs before parent is assigned, so the initial state does not propagate
                // upward during construction.
                this.IsChecked = isChecked;
                this.parent = parent;
                // Set last modified time and file size
                string detailsString = lastModifiedTime.HasValue ? "Last modified: " + lastModifiedTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : "";
                detailsString += size >= 0 ? (detailsString.Length > 0 ? "; " : "") + "Size: " + size + " bytes" : "";
                this.Name = name;
                FileDetails = (detailsString.Length > 0) ? " (" + detailsString + ")" : "";
                this.fullFilePath = fullFilePath;
                this.itemContainerGenerator = itemContainerGenerator;
            }

            public void notifyPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Receives the checked files when Apply is pressed; there may be no subscriber.
        /// </summary>
        public event Action<List<TestFileInfo>> onApplyPressed = null;

        /// <summary>
        /// initialFolderPath is either a folder, in which case its ZIP, TXT and XML files are
        /// listed, or an existing .zip file, in which case only files in that archive's folder
        /// whose names end with that archive's name are listed.
        /// </summary>
        public ChooseTestFilesDialog(string initialFolderPath)
        {
            InitializeComponent();

            string[] possFileEnds = null;
            FileInfo firstFileInfo = new FileInfo(initialFolderPath);
            DirectoryInfo selectedDirInfo = null;
            // Check if the initial folder path actually just points to a ZIP archive!
            if (firstFileInfo.Name.EndsWith(".zip") && firstFileInfo.Exists)
            {
                // Child contents are files inside this ZIP
                selectedDirInfo = firstFileInfo.Directory;
                // Used as a name suffix match, so a file such as "old_a.zip" would also pass when
                // the path names "a.zip".
                possFileEnds = new string[] { firstFileInfo.Name };
            }
            else
            {
                selectedDirInfo = new DirectoryInfo(initialFolderPath);
                possFileEnds = new string[] { ".zip", ".txt", ".xml" };
            }

            // Load given initial folder path with ZIP / XML / TXT contents
            List<TreeViewItemModel> initialFolderContents = new List<TreeViewItemModel>();
            // Only the top level is scanned; subfolders are not listed. The suffix tests are
            // case-sensitive, so ".XML" is skipped.
            foreach (FileInfo file in selectedDirInfo.EnumerateFiles().OrderBy(@file => @file.Name))
            {
                bool validFileEnd = false;
                foreach (string fileEnd in possFileEnds)
                {
                    if (file.Name.EndsWith(fileEnd))
                    {
                        validFileEnd = true;
                        break;
                    }
                }

                if (!validFileEnd)
                {
                    continue;
                }

                TreeViewItemModel fileItem = new TreeViewItemModel(false, null, file.Name, file.LastWriteTime, file.Length, file.FullName, chooseItemsDialog.ItemContainerGenerator);

                // Add a single dummy item if this child element is a ZIP archive
                if (file.Name.EndsWith(".zip"))
                {
                    List<TreeViewItemModel> zipDummyList = new List<TreeViewItemModel>();
                    // Placeholder child with an empty path, so the tree shows an expander arrow.
                    // item_expanded and setChecked both recognise it by that empty path.
                    zipDummyList.Add(new TreeViewItemModel(false, null, "", null, -1, "", chooseItemsDialog.ItemContainerGenerator));
                    fileItem.ChildElems = zipDummyList;
                }

                initialFolderContents.Add(fileItem); 
            }

            chooseItemsDialog.ItemsSource = initialFolderContents;
        }

        /// <summary>
        /// Handles every expansion in the tree, since the event bubbles. It loads a ZIP's entries
        /// the first time that ZIP is opened.
        /// </summary>
        private void item_expanded(object sender, RoutedEventArgs e)
        {
            // Check if it was a ZIP archive that was expanded
            TreeViewItem openedTreeItem = e.OriginalSource as TreeViewItem;

            if (openedTreeItem == null)
            {
                return;
            }

            TreeViewItemModel openedItem = openedTreeItem.DataContext as TreeViewItemModel;

            // The archive is skipped when it has already been loaded, which its first child having
            // a real path shows. It is also skipped when it has no children, which happens after a
            // load that found nothing, so an empty archive is not scanned again.
            if (openedItem == null || !openedItem.Name.EndsWith(".zip") || openedItem.ChildElems.Count == 0 || // Only proceed if div openened was of type '.zip' and not already expanded up!
                    !string.IsNullOrEmpty(openedItem.ChildElems[0].fullFilePath)) // only load ZIP after first expansion
            {
                return;
            }

            // Otherwise initialize all children

            // Clear the dummy item
            openedItem.ChildElems.Clear();

            // Open the ZIP
            string zipPath = openedItem.fullFilePath;
            List<TreeViewItemModel> dirContents = new List<TreeViewItemModel>();
            try
            {
                // Reads the archive sequentially from the start, without its central directory, so
                // entries are reported in stream order. That is why they are sorted afterward.
                using (var zipInputStream = new ZipInputStream(new FileInfo(zipPath).OpenRead()))
                {
                    ZipEntry zipEntry;
                    while ((zipEntry = zipInputStream.GetNextEntry()) != null)
                    {
                        // we only take XML files and TXT entries
                        if ((!zipEntry.IsDirectory && zipEntry.FileName.EndsWith(".xml")) ||
                            zipEntry.FileName.EndsWith(".txt"))
                        {
                            // Entries are added with this ZIP node as their parent, so checking
                            // one updates the archive's tri-state checkbox.
                            dirContents.Add(new TreeViewItemModel(false, openedItem, zipEntry.FileName, zipEntry.LastModified, zipEntry.UncompressedSize, zipPath + "*" + zipEntry.FileName, chooseItemsDialog.ItemContainerGenerator));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TaskDialogOptions options = new TaskDialogOptions
                {
                    CustomButtons = new string[] { "&OK" },
                    Content = "An error occurred while reading a ZIP archive: " + ex.Message,
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Error reading ZIP archive",
                    MainIcon = VistaTaskDialogIcon.Error
                };
                // A read failure keeps any entries collected before it. The archive is then shown
                // with a partial list, or with none.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    TaskDialog.Show(options);
                }));
            }

            // Order the ZIP contents by name!
            dirContents.Sort(delegate (TreeViewItemModel item1, TreeViewItemModel item2)
            {
                return item1.Name.CompareTo(item2.Name);
            });

            // Replacing the list raises ChildElems, which the HierarchicalDataTemplate binds to,
            // so the new children appear.
            openedItem.ChildElems = dirContents;

            if (dirContents.Count == 0)
            {
                // no XML or TXT found!
                TaskDialogOptions options = new TaskDialogOptions
                {
                    CustomButtons = new string[] { "&OK" },
                    Content = "No XML or TXT files found in the ZIP archive '" + openedItem.Name + "'",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "No Test Files Found in Archive",
                    MainIcon = VistaTaskDialogIcon.Warning
                };
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    TaskDialog.Show(options);
                }));
            }
        }

        /// <summary>
        /// Recurses into loaded ZIP entries. Top-level items have no parent, so there is nothing
        /// above them to refresh.
        /// </summary>
        private void chooseAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItemModel file in chooseItemsDialog.ItemsSource as List<TreeViewItemModel>)
            {
                file.setChecked(true, true, false);
            }
        }

        private void clearAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItemModel file in chooseItemsDialog.ItemsSource as List<TreeViewItemModel>)
            {
                file.setChecked(false, true, false);
            }
        }

        private void applyButton_Click(object sender, RoutedEventArgs e)
        {
            List<TestFileInfo> checkedFiles = new List<TestFileInfo>();
            foreach (TreeViewItemModel file in chooseItemsDialog.ItemsSource as List<TreeViewItemModel>)
            {
                // A plain file counts only when it is checked outright.
                if (file.IsChecked != null && file.IsChecked.Value && file.ChildElems.Count == 0 && !file.Name.EndsWith(".zip"))
                {
                    // Checked file which is not a ZIP archive
                    checkedFiles.Add(new TestFileInfo(file.fullFilePath, false, null));
                }
                else if ((file.IsChecked == null || file.IsChecked.Value) && file.ChildElems.Count > 0 && // Only proceed if div was package with referable contents
                    !string.IsNullOrEmpty(file.ChildElems[0].fullFilePath)) // and all ZIP contents are loaded!
                {
                    // ZIP archive with at least undetermined children states
                    HashSet<string> checkedChildFiles = new HashSet<string>();
                    // Entry names are collected into a set, so duplicate names within an archive
                    // are passed on only once.
                    foreach (TreeViewItemModel childFile in file.ChildElems)
                    {
                        if (childFile.IsChecked != null && childFile.IsChecked.Value)
                        {
                            // Checked child file
                            checkedChildFiles.Add(childFile.Name);
                        }
                    }
                    // An archive with no checked entries is left out rather than passed on with an
                    // empty set.
                    if (checkedChildFiles.Count > 0)
                    {
                        checkedFiles.Add(new TestFileInfo(file.fullFilePath, true, checkedChildFiles));
                    }
                }
            }

            onApplyPressed?.Invoke(checkedFiles);
        }
    }
}
