/*
 * Lets the user walk the folders of one location at a time and pick a file or folder, or type a
 * name to save under. The constructor turns its flags into three modes (_selectFolders, _saving,
 * _reading), which decide what Offered keeps from ListFolder's results and what Choose raises.
 * Refresh lists _dir off the UI thread and drops the answer if _dir has changed meanwhile;
 * navigation goes through Open, which sets _dir and refreshes. Choose builds the path from _dir
 * and the name with FullPath and raises ItemWasSelected. It then raises ItemReadyToUpload when
 * saving, or, when reading, reads the file through Read and raises ItemWasDownloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolmeNex.DataExchange;

namespace SolmeNex.Windows
{
    /// <summary>
    /// Browses the folders of the server (user files for paths starting with "/", else under the
    /// dir root), of the local store, or of this machine (Host), to pick a file or folder or name a
    /// file to save. OK raises ItemWasSelected with the path chosen; in the read modes it also reads
    /// the file and raises ItemWasDownloaded; in the save modes (and Upload) it raises
    /// ItemReadyToUpload with the path to save to, which the caller saves. Hosted in a window by the
    /// caller; Cancel closes that window.
    /// </summary>
    public partial class BrowseFileFolderWindow : UserControl
    {
        /// <summary>
        /// Only Host and Local get their own branch in ListFolder and Read; every other value lists
        /// and reads from the server, and LocalAndServer only makes the constructor offer both
        /// Server and Local.
        /// </summary>
        public enum ItemsLocations { Server, Local, Plugin, LocalAndServer, RemoteRegion, Host, Folders }
        /// <summary>
        /// The constructor tests only for Save, SaveFile and Saver (saving) and FoldersOnly
        /// (picking folders); every other value acts as Read does.
        /// </summary>
        public enum BrowserMode { Read, Save, SelectFile, SaveFile, Saver, FoldersOnly, Files, File }
        /// <summary>
        /// Upload counts as saving and Open turns reading off; every other value acts as File does.
        /// </summary>
        public enum ProcessMode { File, Immediately, Upload, PublishTestCase, Overall, Open }

        public class RoutedEventArgsForSelectItem : RoutedEventArgs
        {
            /// <summary>Folder and name of the item chosen, e.g. "auto_tester/plans/p1".</summary>
            public string FullPath { get; set; }
            /// <summary>
            /// The name without a trailing "/", or the last part of FullPath when that name is
            /// empty.
            /// </summary>
            public string NameItem { get; set; }
        }

        public class RoutedEventArgsForDownloadItem : RoutedEventArgs
        {
            /// <summary>Folder and name of the file read.</summary>
            public string Name { get; set; }
            /// <summary>
            /// The whole text of the file, as Read returns it.
            /// </summary>
            public string Content { get; set; }
            /// <summary>Whether the file is one of the core items (the names a full browser shows in bold).</summary>
            public bool IsBoldName { get; set; }
        }

        public class RoutedEventArgsForUploadItem : RoutedEventArgs
        {
            /// <summary>Folder and name to save to.</summary>
            public string Name { get; set; }
        }

        public delegate void ItemSelectedEventHandler(object sender, RoutedEventArgsForSelectItem e);
        public delegate void ItemDownloadEventHandler(object sender, RoutedEventArgsForDownloadItem e);
        public delegate void ItemUploadEventHandler(object sender, RoutedEventArgsForUploadItem e);

        /// <summary>
        /// Raised first for every accepted choice, before ItemReadyToUpload or ItemWasDownloaded.
        /// </summary>
        public event ItemSelectedEventHandler ItemWasSelected;
        public event ItemDownloadEventHandler ItemWasDownloaded;
        public event ItemUploadEventHandler ItemReadyToUpload;
        /// <summary>In the save modes, rewrites the name typed before the path is built from it.</summary>
        public event Func<string, string> UpdateSelectedName;

        /// <summary>The server folder expression of paths that do not start with "/".</summary>
        private const string DirRootFolder = "EXPR#GetDirRoot() + ''";
        /// <summary>
        /// ListFolder adds this mark to folder names, so IsFolder can tell folders from files by
        /// their last character.
        /// </summary>
        private const string FolderMark = "/";

        /// <summary>
        /// Shown in cbFilter. Offered matches the selected key against file names as an extension,
        /// such as ".xml", and a key of ";" or "Folder" switches the control to picking folders.
        /// </summary>
        private readonly Dictionary<string, string> _filters;
        private readonly bool _selectFolders;
        private readonly bool _saving;
        private readonly bool _reading;
        private readonly bool _allowCoreItems;
        /// <summary>
        /// Matched both as bare names and as full paths under _dir, by Offered and again for
        /// IsBoldName.
        /// </summary>
        private readonly ICollection<string> _coreItems;
        /// <summary>
        /// Reapplied on every Refresh, not only the first one.
        /// </summary>
        private readonly string _selectedItem;
        /// <summary>
        /// Set from cbLocation whenever its selection changes; ListFolder and Read branch on it.
        /// </summary>
        private ItemsLocations _location;
        /// <summary>
        /// The folder shown. A path starting with "/" is a user-files path on the server, anything
        /// else lies under the dir root, and "" is allowed.
        /// </summary>
        private string _dir;

        /// <summary>
        /// With isFile false the control picks folders; core items are offered and no item is
        /// preselected.
        /// </summary>
        public BrowseFileFolderWindow(Dictionary<string, string> filters, bool isFile, ItemsLocations locationMode, ItemsLocations processLocation,
            string defaultDirectory = "/", int windowWidth = -1, int windowHeight = -1, BrowserMode browserMode = BrowserMode.Read,
            string defaultFileName = "", ProcessMode processMode = ProcessMode.File)
            : this(filters, locationMode, processLocation, defaultDirectory, windowWidth, windowHeight, browserMode, defaultFileName, processMode, true, null, null, isFile)
        {
        }

        /// <param name="allowCoreItems">Whether the items of coreItems (names or paths) are offered.</param>
        /// <param name="selectedItem">Name of the item selected when the folder opens.</param>
        public BrowseFileFolderWindow(Dictionary<string, string> filters, ItemsLocations locationMode, ItemsLocations processLocation,
            string defaultDirectory = "/", int windowWidth = -1, int windowHeight = -1, BrowserMode browserMode = BrowserMode.Read,
            string defaultFileName = "", ProcessMode processMode = ProcessMode.File, bool allowCoreItems = true, string selectedItem = null,
            ICollection<string> coreItems = null)
            : this(filters, locationMode, processLocation, defaultDirectory, windowWidth, windowHeight, browserMode, defaultFileName, processMode, allowCoreItems, selectedItem, coreItems, true)
        {
        }

        /// <summary>
        /// Both public constructors end here. The second one always passes isFile true, so it picks
        /// folders only in FoldersOnly mode or through a folder filter key.
        /// </summary>
        private BrowseFileFolderWindow(Dictionary<string, string> filters, ItemsLocations locationMode, ItemsLocations processLocation,
            string defaultDirectory, int windowWidth, int windowHeight, BrowserMode browserMode, string defaultFileName, ProcessMode processMode,
            bool allowCoreItems, string selectedItem, ICollection<string> coreItems, bool isFile)
        {
            InitializeComponent();
            _filters = filters ?? new Dictionary<string, string>();
            // For example, filters {".xml": "XML"} with isFile true in Read mode pick files, while
            // adding a ";" key would pick folders.
            _selectFolders = !isFile || browserMode == BrowserMode.FoldersOnly || _filters.Keys.Any(k => k == ";" || k == "Folder");
            _saving = browserMode == BrowserMode.Save || browserMode == BrowserMode.SaveFile || browserMode == BrowserMode.Saver || processMode == ProcessMode.Upload;
            // Reading needs all three conditions. With ProcessMode.Open, or when picking folders,
            // only ItemWasSelected is raised.
            _reading = !_saving && !_selectFolders && processMode != ProcessMode.Open;
            _allowCoreItems = allowCoreItems;
            _coreItems = coreItems ?? new HashSet<string>();
            _selectedItem = selectedItem;
            // A size of 1 or less, such as the default -1, keeps the size set in the markup.
            if (windowWidth > 1) Width = windowWidth;
            if (windowHeight > 1) Height = windowHeight;
            tbName.Text = defaultFileName ?? "";
            // Outside the save modes the name box only echoes the file picked in the list.
            tbName.IsReadOnly = !_saving;
            cbFilter.ItemsSource = _filters.ToList();
            // With no filters nothing is selected, so Offered finds no extension and lets every
            // file through.
            cbFilter.SelectedIndex = _filters.Count > 0 ? 0 : -1;
            _dir = defaultDirectory ?? "";
            // LocalAndServer offers both stores, Server first; any other mode offers just itself,
            // and the chooser is then hidden.
            var locations = locationMode == ItemsLocations.LocalAndServer ? new[] { ItemsLocations.Server, ItemsLocations.Local } : new[] { locationMode };
            cbLocation.ItemsSource = locations;
            cbLocation.Visibility = locations.Length > 1 ? Visibility.Visible : Visibility.Collapsed;
            // processLocation is used only if it is among the offered locations; otherwise the
            // first one is taken.
            cbLocation.SelectedItem = locations.Contains(processLocation) ? processLocation : locations[0];
            // The first listing waits for Loaded; before that, the selection handlers skip
            // Refresh.
            Loaded += (s, e) => Refresh();
        }

        private bool IsFolder(string item) => item.EndsWith(FolderMark);

        /// <summary>
        /// A path starting with "/" gets no folder expression (null); any other path is taken
        /// relative to DirRootFolder, for both listing and reading.
        /// </summary>
        private string Folder(string path) => path.StartsWith("/") ? null : DirRootFolder;

        /// <summary>
        /// Joins _dir and the name with a single "/" unless _dir is empty: _dir "a/b" or "a/b/"
        /// with "c" both give "a/b/c", and "" gives "c".
        /// </summary>
        private string FullPath(string name) => (_dir.Length == 0 || _dir.EndsWith("/") ? _dir : _dir + "/") + name;

        /// <summary>The folders (ending with "/") and the files of a folder.</summary>
        private List<string> ListFolder(string dir)
        {
            if (_location == ItemsLocations.Host)
            {
                // On this machine an empty folder means the path "/"; subfolders come before
                // files, each marked with FolderMark.
                string path = string.IsNullOrEmpty(dir) ? "/" : dir;
                return Directory.GetDirectories(path).Select(d => Path.GetFileName(d) + FolderMark)
                    .Concat(Directory.GetFiles(path).Select(Path.GetFileName)).ToList();
            }
            // The Local store sits under a fixed prefix. The call waits on .Result, which is why
            // Refresh runs ListFolder through Task.Run.
            WSWelriLorAnsw answer = _location == ItemsLocations.Local
                ? LocalFS.ListFiles("/brilelin/" + dir.TrimStart('/')).Result
                : WSWelriLor.WSListFiles(dir, Folder(dir)).Result;
            // The message of a negative answer reaches tbStatus through Refresh's catch.
            if (answer.isNegative) throw new Exception(answer.message);
            // The listing gives one name a line, folders first; a name without an extension is taken for a folder.
            return (answer.message ?? "").Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => n.Trim()).Where(n => n.Length > 0)
                .Select(n => n.EndsWith(FolderMark) || Path.HasExtension(n) ? n : n + FolderMark).ToList();
        }

        private bool Offered(string item)
        {
            // Disallowed core items are hidden whether listed by bare name or by full path under
            // _dir.
            if (!_allowCoreItems && (_coreItems.Contains(item) || _coreItems.Contains(FullPath(item)))) return false;
            // Folders always stay, so the user can walk down into them even while a file filter is
            // active.
            if (IsFolder(item)) return true;
            if (_selectFolders) return false;
            string ext = (cbFilter.SelectedItem as KeyValuePair<string, string>?)?.Key;
            // A file passes when the filter key is empty, has no leading ".", is ".*", or ends the
            // name ignoring case: ".XML" passes "plan.xml".
            return string.IsNullOrEmpty(ext) || !ext.StartsWith(".") || ext == ".*" || item.EndsWith(ext, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// async void: listing errors are caught here and shown in tbStatus rather than thrown to
        /// the caller.
        /// </summary>
        private async void Refresh()
        {
            tbPath.Text = _dir;
            tbStatus.Text = "";
            lbItems.ItemsSource = null;
            // Captured so that the answer for a folder the user has already left can be recognised
            // and dropped.
            string dir = _dir;
            try
            {
                List<string> items = await Task.Run(() => ListFolder(dir));
                // Another folder was opened while this one was being listed, and that newer
                // Refresh fills the list.
                if (dir != _dir) return;
                lbItems.ItemsSource = items.Where(Offered).ToList();
                // This takes effect only when the folder shown lists that exact name.
                if (_selectedItem != null) lbItems.SelectedItem = _selectedItem;
            }
            catch (Exception ex)
            {
                tbStatus.Text = ex.Message;
            }
        }

        private void Open(string dir)
        {
            _dir = dir;
            Refresh();
        }

        private void cbLocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing location keeps _dir, so the same path is listed in the new store.
            _location = (ItemsLocations)cbLocation.SelectedItem;
            if (IsLoaded) Refresh();
        }

        private void cbFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded) Refresh();
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            // Trailing "/" is dropped before cutting at the last one, and the result keeps its
            // "/": "/a/b/" gives "/a/", "/a" gives "/", while "a" and "/" both give "".
            string dir = _dir.TrimEnd('/');
            int cut = dir.LastIndexOf('/');
            Open(cut < 0 ? "" : dir.Substring(0, cut + 1));
        }

        private void tbPath_KeyDown(object sender, KeyEventArgs e)
        {
            // The typed path is opened exactly as written, without checks.
            if (e.Key == Key.Enter) Open(tbPath.Text);
        }

        private void lbItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a folder leaves the name box alone, so a typed save name survives
            // browsing.
            if (lbItems.SelectedItem is string item && !IsFolder(item)) tbName.Text = item;
        }

        private void lbItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(lbItems.SelectedItem is string item)) return;
            if (IsFolder(item)) Open(FullPath(item));
            else Choose(item);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // While picking files, a selected folder is opened rather than chosen. While picking
            // folders the selected item is chosen, and with no selection "" chooses the folder
            // shown; otherwise the trimmed name box is used, which may name a new file when
            // saving.
            if (lbItems.SelectedItem is string item && IsFolder(item) && !_selectFolders)
                Open(FullPath(item));
            else
                Choose(_selectFolders ? (lbItems.SelectedItem as string ?? "") : tbName.Text.Trim());
        }

        private void Choose(string name)
        {
            // Only file picking needs a name; an empty folder choice means _dir itself.
            if (!_selectFolders && name.Length == 0)
            {
                tbStatus.Text = "Choose a file.";
                return;
            }
            // The rewritten name decides both NameItem and the path built below.
            if (_saving && UpdateSelectedName != null)
                name = UpdateSelectedName(name);
            // Folder names end with "/", which is trimmed from both values: _dir "/plans/" and
            // "p1/" give path "/plans/p1" and NameItem "p1".
            string nameItem = name.TrimEnd('/');
            string path = FullPath(name).TrimEnd('/');
            // With name "" and _dir "/a/b/", the path is "/a/b" and NameItem falls back to "b".
            ItemWasSelected?.Invoke(this, new RoutedEventArgsForSelectItem { FullPath = path, NameItem = nameItem.Length > 0 ? nameItem : Path.GetFileName(path) });
            if (_saving)
                ItemReadyToUpload?.Invoke(this, new RoutedEventArgsForUploadItem { Name = path });
            else if (_reading && ItemWasDownloaded != null)
            {
                // The file is read only when something listens for its content; a failed read
                // shows in tbStatus after ItemWasSelected has already been raised.
                try
                {
                    // IsBoldName uses the same bare-name-or-full-path match that Offered uses.
                    ItemWasDownloaded(this, new RoutedEventArgsForDownloadItem { Name = path, Content = Read(path), IsBoldName = _coreItems.Contains(name) || _coreItems.Contains(FullPath(name)) });
                }
                catch (Exception ex)
                {
                    tbStatus.Text = ex.Message;
                }
            }
        }

        /// <summary>
        /// Host reads straight from disk. Local adds the same prefix as ListFolder and reads in
        /// local mode; every other location reads remotely with the folder expression also used for
        /// listing.
        /// </summary>
        private string Read(string path)
        {
            if (_location == ItemsLocations.Host) return System.IO.File.ReadAllText(path);
            var file = new FileManager().ReadFile(new FileManager.FileInfo { FileName = _location == ItemsLocations.Local ? "/brilelin/" + path.TrimStart('/') : path, FileFolder = Folder(path) },
                _location == ItemsLocations.Local ? FileManager.ProcessMode.MANUAL_LOCAL_MODE : FileManager.ProcessMode.MANUAL_REMOTE_MODE);
            // The message of a negative answer reaches tbStatus through Choose's catch.
            if (file.isNegative) throw new Exception(file.message);
            return file.FileData;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes whichever window hosts the control; no event is raised, so the caller
            // receives no choice.
            Window.GetWindow(this)?.Close();
        }
    }
}
