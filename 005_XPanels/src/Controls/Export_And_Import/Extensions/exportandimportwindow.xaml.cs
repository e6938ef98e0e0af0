/*
 * Runs a two-way wizard, hosted in a ChildWindow, that packs chosen region extensions into a .xpkg
 * zip package or loads such a package and uploads its extensions back to the region. XDialogName
 * holds the current page; nextBtn_Click moves forward from it and backBtn_Click moves back. On
 * export, BuildTree fills TreeDataSource on a background task, the user checks items,
 * BuildFilesToSave gathers their contents into pkgFiles under "category\panel\extension" keys, and
 * SaveFilesToZip writes each key as a zip entry. On import, OpenFileForImport_Click reads a
 * package's entries into the same pkgFiles, BuildImportTree turns the keys back into a tree, and
 * ImportProcess runs on a background task, building files for each checked extension with
 * BuildSaveFile and uploading them with SaveFileToRegion.
 */
using SolmeNex.Controls;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using TaskDialogInterop;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using XPanels.Controls.Export_And_Import.Extensions.Controls;
using System.IO.Compression;
using System.IO;
using System.Text;
using SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid;
using static SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid.TreeViewItemViewModel;
using XSpreadSheet.Tests;

namespace XPanels.Controls.Export_And_Import.Extensions
{
	/// <summary>
	/// Interaction logic for ExportAndImportWindow.xaml
	/// </summary>
	public partial class ExportAndImportWindow : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Only the exact string "Export" opens on EXPORT_START; any other value, including a
		/// differently cased "export", opens on IMPORT_START.
		/// </summary>
		public ExportAndImportWindow(string type = "Export")
		{
			// The control is its own binding source, so the XAML bindings read the properties
			// declared below and follow their PropertyChanged events.
			this.DataContext = this;
			
			InitializeComponent();

			// The default package name is set after InitializeComponent so the bound text box
			// shows it when the window opens.
			PackageName = "Default_XPanels_Package";
			ListOfExtension = "";
			XDialogName = type.Equals("Export") ? XDialogType.EXPORT_START : XDialogType.IMPORT_START;
			backBtn.Visibility = Visibility.Hidden;
		}

		#region Datamambers
		/// <summary>
		/// Wizard pages. Export goes START, LOADING, VIEW, FINISH; import goes START, VIEW, LOAD,
		/// FINISH. EXPORT_START is also the first page, where the export and import radio buttons
		/// are shown.
		/// </summary>
		public enum XDialogType
		{
            EXPORT_START,
            EXPORT_VIEW,
            EXPORT_LOADING,
            EXPORT_FINISH,

            IMPORT_START,
            IMPORT_VIEW,
            IMPORT_LOAD,
            IMPORT_FINISH
		};

		/// <summary>
		/// The default is EXPORT_START; the constructor always overwrites it from its type
		/// argument.
		/// </summary>
		public static readonly DependencyProperty XDialogNameProperty = DependencyProperty.Register("XDialogName", typeof(XDialogType), typeof(UserControl), new UIPropertyMetadata(XDialogType.EXPORT_START));
		public XDialogType XDialogName
		{
			get { return (XDialogType)GetValue(XDialogNameProperty); }
			set { SetValue(XDialogNameProperty, value); }
		}


        /// <summary>
        /// The default comes from IWSConfig.LastExportPath, read once when this static field is
        /// initialized rather than per window; BrwBtn_Click later keeps the value ending in a
        /// backslash.
        /// </summary>
        public static readonly DependencyProperty XStorePathProperty = DependencyProperty.Register("XStorePath", typeof(string), typeof(UserControl), new UIPropertyMetadata(IWSConfig.LastExportPath));
        public String XStorePath
        {
            get { return (String)GetValue(XStorePathProperty); }
            set { SetValue(XStorePathProperty, value); }
        }

        /// <summary>
        /// Each ExtensionTreeViewModel wraps one category node, reached through child. Its children
        /// are panel nodes, and their children are the extension leaves. BuildTree and
        /// BuildImportTree replace the whole collection rather than editing it in place.
        /// </summary>
        private FiltrableObservableCollection<ExtensionTreeViewModel> _treeSource = new FiltrableObservableCollection<ExtensionTreeViewModel>(new List<ExtensionTreeViewModel>());
        public FiltrableObservableCollection<ExtensionTreeViewModel> TreeDataSource
        {
            get { return _treeSource; }
            set { _treeSource = value; OnPropertyChanged("TreeDataSource"); }
        }

        private string _pkgName = "";
        public String PackageName
        {
            get { return _pkgName; }
            set { _pkgName = value; OnPropertyChanged("PackageName"); }
        }

        private string _impPkgName = "";
        public String ImportPackageName
        {
            get { return _impPkgName; }
            set { _impPkgName = value; OnPropertyChanged("ImportPackageName"); }
        }

        /// <summary>
        /// Text listing of the loaded package, one "category--&gt;panel--&gt;extension;" line per
        /// entry, written by BuildExtensionList.
        /// </summary>
        private string _extList = "";
        public String Extensions
        {
            get { return _extList; }
            set { _extList = value; OnPropertyChanged("Extensions"); }
        }

        /// <summary>
        /// Per-extension upload report that ImportProcess builds up during an import.
        /// </summary>
        private string _listOfExtension = "";
        public String ListOfExtension
        {
            get { return _listOfExtension; }
            set { _listOfExtension = value; OnPropertyChanged("ListOfExtension"); }
        }

        private string _treeHeaderView = "";
        public String TreeHeaderView
        {
            get { return _treeHeaderView; }
            set { _treeHeaderView = value; OnPropertyChanged("TreeHeaderView"); }
        }

        private string _treeDescrView = "";
        public String TreeDescrView
        {
            get { return _treeDescrView; }
            set { _treeDescrView = value; OnPropertyChanged("TreeDescrView"); }
        }

        /// <summary>
        /// Progress line for the loading page; SetTextToImportProcess sets it through the
        /// dispatcher.
        /// </summary>
        private string _processText = "";
        public String ProcessText
        {
            get { return _processText; }
            set { _processText = value; OnPropertyChanged("ProcessText"); }
        }

        /// <summary>
        /// One-line import result. ImportProcess sets it, or the IMPORT_VIEW continuation sets it
        /// when the import threw.
        /// </summary>
        private string _finalStatus = "";
        public String FinalStatus
        {
            get { return _finalStatus; }
            set { _finalStatus = value; OnPropertyChanged("FinalStatus"); }
        }

        /// <summary>
        /// Maps package entry paths such as "Entity\Client\MyExt" to extension content. Export
        /// fills it in BuildFilesToSave and import fills it in OpenFileForImport_Click, so both
        /// directions share it.
        /// </summary>
        Dictionary<string, string> pkgFiles = new Dictionary<string, string>();
        /// <summary>
        /// failedFiles and successFiles hold the results of one SaveFileToRegion call. They are
        /// cleared at its start, so ImportProcess must read them right after each call.
        /// </summary>
        List<string> failedFiles = new List<string>();
        List<string> successFiles = new List<string>();
        #endregion


		#region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises the propertychanged event.
		/// </summary>
		/// <param name="propname">The propname.</param>
		public void OnPropertyChanged(string propname)
		{
			// With no subscribers nothing is raised.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propname));
			}
		}
		#endregion

		#region Default

        #region Controls and FlowControllers
        /// <summary>
        /// The cast assumes the control's direct Parent is a ChildWindow; any other parent makes it
        /// throw InvalidCastException.
        /// </summary>
        private void CloseChildWindow()
        { 
            ((ChildWindow)Parent).Close(); 
        }
        /// <summary>
        /// Back moves from the export tree and from the import start page to EXPORT_START, and from
        /// the import tree to IMPORT_START. On every other page the click has no effect.
        /// </summary>
        private void backBtn_Click(object sender, RoutedEventArgs e)
        {
            if (XDialogName == XDialogType.EXPORT_VIEW)
            {
                backBtn.Visibility = Visibility.Hidden;
                XDialogName = XDialogType.EXPORT_START;
            } 
            else if (XDialogName == XDialogType.IMPORT_START)
            {
                backBtn.Visibility = Visibility.Hidden;
                XDialogName = XDialogType.EXPORT_START;
            }
            else if (XDialogName == XDialogType.IMPORT_VIEW)
                XDialogName = XDialogType.IMPORT_START;
        }
        /// <summary>
        /// Advances the wizard one step based on the current XDialogName. Export tree loading and
        /// the import upload run on thread-pool tasks, so the UI stays responsive during the
        /// LOADING and LOAD pages.
        /// </summary>
        private async void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (XDialogName == XDialogType.EXPORT_START)
            {
                // The radio buttons belong to MainContent's current template, so they are looked
                // up through the template instead of by field name.
                RadioButton rdImport = MainContent.Template.FindName("rbImport", MainContent) as RadioButton;
                RadioButton rdExport = MainContent.Template.FindName("rbExport", MainContent) as RadioButton;
                // If neither button is checked, the click changes nothing.
                if (rdExport.IsChecked.Value)
                {
                    backBtn.Visibility = Visibility.Hidden;
                    nextBtn.Visibility = Visibility.Hidden;
                    XDialogName = XDialogType.EXPORT_LOADING;
                    TreeHeaderView = "Export Extension";
                    TreeDescrView = "Select Extension which you want to export from the region";

                    // The UI SynchronizationContext is captured here, on the UI thread, so
                    // BuildTree can Send the finished tree back to it from the worker thread.
                    var sc = SynchronizationContext.Current; 
                    // The continuation runs on a pool thread, so the button and page changes are
                    // posted to the Dispatcher. IsCompleted is also true for a faulted task, so
                    // the page moves to EXPORT_VIEW after any outcome of BuildTree.
                    await Task.Factory.StartNew(() => BuildTree(sc)).ContinueWith((t) =>
                        {
                            if (t.IsCompleted)
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    backBtn.Visibility = Visibility.Visible;
                                    nextBtn.Visibility = Visibility.Visible;
                                    XDialogName = XDialogType.EXPORT_VIEW;
                                }));
                            }
                        });
                } 
                else if (rdImport.IsChecked.Value)
                {
                    backBtn.Visibility = Visibility.Visible;
                    XDialogName = XDialogType.IMPORT_START;
                }

            }

            else if (XDialogName == XDialogType.EXPORT_VIEW)
            {
                // A panel counts as selected when IsChecked is true or null, where null means some
                // but not all of its extensions are checked. The break only leaves the inner loop,
                // but once isSelected is true it stays true.
                bool isSelected = false;
                foreach (ExtensionTreeViewModel type in TreeDataSource)
                {
                    foreach (ExtItem ext in type.child.children)
                    {
                        if (!ext.IsChecked.HasValue || ext.IsChecked.Value == true)
                        {
                            isSelected = true;
                            break;
                        }
                    }
                }
                if (isSelected)
                {
                    backBtn.Visibility = Visibility.Hidden;
                    cancelBtn.Visibility = Visibility.Visible;
                    // The same button becomes "Finish" on the last export page; the next click
                    // reaches the EXPORT_FINISH branch.
                    nextBtn.Content = "Finish";
                    XDialogName = XDialogType.EXPORT_FINISH;
                }
                else
                {
                    TaskDialogOptions ops = new TaskDialogOptions();
                    ops.Owner = Utils.ActiveWindow;
                    ops.Title = "Export Extension";
                    ops.Content = "There is no one extensions have been selected!";
                    ops.CustomButtons = new string[] { "&Cancel" };
                    ops.AllowDialogCancellation = true;
                    ops.MainIcon = VistaTaskDialogIcon.Warning; TaskDialogResult result = TaskDialog.Show(ops);
                }
            }
            else if (XDialogName == XDialogType.EXPORT_FINISH)
            {
                // The path is built by plain concatenation, so XStorePath must end in a separator.
                // For example, "C:\Out\" and PackageName "My.Pkg" give "C:\Out\MyPkg.xpkg" after
                // the dots are removed.
                if (!string.IsNullOrEmpty(XStorePath))
                {
                    if (!string.IsNullOrEmpty(PackageName))
                    {
                        string uid = PackageName.Replace(".", "");
                        string strExportPath = XStorePath + uid + ".xpkg";

                        try
                        {
                            bool IsExportFile = true;
                            // An existing package triggers a prompt; the export goes on only if
                            // the user chooses to overwrite.
                            if (File.Exists(strExportPath))
                            {
                                TaskDialogOptions ops = new TaskDialogOptions();
                                ops.Owner = Utils.ActiveWindow;
                                ops.Title = "XPanels package already exists";
                                ops.Content = "XPanels package \"" + Path.GetFileName(strExportPath) + "\" already exists. To overwrite file press \"Overwrite\", to cancel press \"Cancel\"";
                                ops.CustomButtons = new string[]{"&Overwrite", "&Cancel" };
                                ops.AllowDialogCancellation = true;
                                ops.MainIcon = VistaTaskDialogIcon.Warning; TaskDialogResult result = TaskDialog.Show(ops);
                                // Custom button index 0 is "&Overwrite", so only that choice goes
                                // on; "&Cancel" or closing the prompt stops the export.
                                if (result.CustomButtonResult != 0)
                                    IsExportFile = false;

                            }
                            if (IsExportFile)
                            {
                                try
                                {
                                    // The old file is removed because SaveFilesToZip opens the
                                    // path in Update mode, which would otherwise add entries to
                                    // the existing archive. Any failure to delete is ignored.
                                    File.Delete(strExportPath);
                                }
                                catch { }

                                // If BuildFilesToSave throws, for example on an "[ERROR]" content,
                                // the catch below shows the message, no package is written, and
                                // the window stays open.
                                processExportFinish();
                                CloseChildWindow();
                            }
                        }
                        catch (Exception ex)
                        {
                            TaskDialog.ShowMessage(Utils.ActiveWindow, ex.Message, "Error", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Error);  
                        }
                    }
                    else
                    {
                        TaskDialogOptions ops = new TaskDialogOptions();
                        ops.Owner = Utils.ActiveWindow;
                        ops.Title = "Package Name";
                        ops.Content = "The package name can not be empty!";
                        ops.CustomButtons = new string[] { "&Cancel" };
                        ops.AllowDialogCancellation = true;
                        ops.MainIcon = VistaTaskDialogIcon.Warning; TaskDialogResult result = TaskDialog.Show(ops);
                    }
                }
                else
                {
                    TaskDialogOptions ops = new TaskDialogOptions();
                    ops.Owner = Utils.ActiveWindow;
                    ops.Title = "Store Path";
                    ops.Content = "The store path can not be empty!";
                    ops.CustomButtons = new string[] { "&Cancel" };
                    ops.AllowDialogCancellation = true;
                    ops.MainIcon = VistaTaskDialogIcon.Warning; TaskDialogResult result = TaskDialog.Show(ops);
                }
            }
            else if (XDialogName == XDialogType.IMPORT_START)
            {
                // The import tree is built from pkgFiles, which the file picker on the import
                // start page has already filled.
                TreeHeaderView = "Import Extension";
                TreeDescrView = "Select Extension which you want to import to the region";
                // With an empty pkgFiles, BuildImportTree returns early and TreeDataSource keeps
                // its previous contents.
                BuildImportTree();
                backBtn.Visibility = Visibility.Visible;
                nextBtn.Visibility = Visibility.Visible;
                XDialogName = XDialogType.IMPORT_VIEW;
            
            }
            else if (XDialogName == XDialogType.IMPORT_VIEW)
            {
                // Both buttons stay hidden until the upload task ends, so the wizard cannot move
                // during the import.
                backBtn.Visibility = Visibility.Hidden;
                nextBtn.Visibility = Visibility.Hidden;
                XDialogName = XDialogType.IMPORT_LOAD;
                // ImportProcess reads TreeDataSource and sets ListOfExtension and FinalStatus on
                // the worker thread; only ProcessText goes through the dispatcher.
                await Task.Factory.StartNew(() => ImportProcess()).ContinueWith((t) =>
                {
                    if (t.IsCompleted)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // IsCompleted is also true when ImportProcess threw; the finish page then
                            // shows the error in place of the status it never set.
                            if (t.IsFaulted) FinalStatus = "The import stopped with an error: " + t.Exception.GetBaseException().Message;
                            backBtn.Visibility = Visibility.Hidden;
                            cancelBtn.Visibility = Visibility.Hidden;
                            nextBtn.Visibility = Visibility.Visible;
                            nextBtn.Content = "Finish";
                            XDialogName = XDialogType.IMPORT_FINISH;
                        }));
                    }
                });
            }
            else if (XDialogName == XDialogType.IMPORT_FINISH)
                CloseChildWindow();
        }
        #endregion

        #region Export
        /// <summary>
        /// Runs on a worker thread. XPanel.GetExtensionsFromSchema supplies a map from panel key to
        /// extension names; the tree is built off the UI thread, and only the collection swap is
        /// sent back. sc.Send blocks until the UI thread has run that swap.
        /// </summary>
        private void BuildTree(SynchronizationContext sc)
        {
            List<ExtItem> items = BuildPanels(XPanel.GetExtensionsFromSchema());
            var tree = new ObservableCollection<ExtensionTreeViewModel>(items.Select(item => new ExtensionTreeViewModel(item)).ToList());

            sc.Send(o =>
                {
                    // A new collection is assigned rather than the old one refilled, so the
                    // TreeDataSource setter raises PropertyChanged and the bound tree view picks
                    // up the new instance.
                    TreeDataSource.Clear();
                    FiltrableObservableCollection<ExtensionTreeViewModel> tmpTreeSource = new FiltrableObservableCollection<ExtensionTreeViewModel>();
                    foreach (ExtensionTreeViewModel ent in tree)
                        tmpTreeSource.Add(ent);
                    TreeDataSource = tmpTreeSource;
                },
                null);
        }

        /// <summary>
        /// The six calls set the fixed top-level order of the export tree, and each label becomes
        /// both the category node's ExtName and the first segment of the package key. GetRefType
        /// maps these same labels back on import.
        /// </summary>
        private List<ExtItem> BuildPanels(Dictionary<string, List<string>> allExtensions)
        {
            List<ExtItem> list = new List<ExtItem>();

            ParsingArray(ref list, WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.ENTITY, true), "Entity", allExtensions);
            ParsingArray(ref list, WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.REFERENCE, true), "Reference", allExtensions);
            ParsingArray(ref list, WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.SMF, true), "SMF", allExtensions);
            ParsingArray(ref list, WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.WAREHOUSE, true), "Warehouse", allExtensions);
            ParsingArray(ref list, WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.ACCOUNTING, true), "Accounting", allExtensions);
            ParsingArray(ref list, WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.CORPORATEACTIONS, true), "Corporate Actions", allExtensions);

            return list;
        }

        /// <summary>
        /// Each entry of data is split on ':' and its second part is the panel key looked up in
        /// allExtensions. For example, "x:Client" with allExtensions["Client"] = ["A","B"] yields a
        /// panel node named MakeNameForPanel("Client") with leaves A and B. An entry without ':'
        /// throws IndexOutOfRangeException.
        /// </summary>
        void ParsingArray(ref List<ExtItem> items, string[] data, string type, Dictionary<string, List<string>> allExtensions)
        {
            // Collects this category's panels; the category node is added to items only if at
            // least one panel has extensions.
            List<ExtItem> list = new List<ExtItem>();
            for (int i = 0; i < data.Length; i++)
            {
                string[] arr = data[i].Split(':');
                string key = arr[1];
                List<ExtItem> children = new List<ExtItem>();           
                if (allExtensions.ContainsKey(key))
                {
                    foreach (string item in allExtensions[key])
                    {
                        children.Add(new ExtItem { ExtName = item, isEnabled = true, isExpanded = false, IsChecked = false, FWeight = FontWeights.Normal, children = null });
                    }                    
                }
                // Panels with no extensions are left out, so every panel node in the export tree
                // has at least one leaf.
                if (children.Count > 0)
                    list.Add(new ExtItem { ExtName = PanelWorker.MakeNameForPanel(key), isEnabled = true, isExpanded = false, IsChecked = false, FWeight = FontWeights.Normal, children = children });
            }

            // The bold category node is appended to the caller's list through ref; an empty
            // category is left out.
            if (list.Count > 0)
                items.Add(new ExtItem { ExtName = type, isEnabled = true, isExpanded = false, IsChecked = false, FWeight = FontWeights.Bold, children = list });
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseChildWindow();
        }

        /// <summary>
        /// Opens a folder picker starting at the current store path and stores the chosen folder
        /// with a trailing backslash, since the export path is formed as XStorePath + name +
        /// ".xpkg".
        /// </summary>
        private void BrwBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog edit = new System.Windows.Forms.FolderBrowserDialog();
            edit.RootFolder = Environment.SpecialFolder.MyComputer;
            edit.SelectedPath = XStorePath;
            System.Windows.Forms.DialogResult result = edit.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    if (!edit.SelectedPath.EndsWith(@"\")) this.XStorePath = edit.SelectedPath + @"\";
                    else this.XStorePath = edit.SelectedPath;
                }
                catch { };
            }
            // The WinForms dialog is disposed explicitly once its result has been read.
            edit.Dispose();
        }

        /// <summary>
        /// Gathering comes before writing, so an exception from BuildFilesToSave leaves no package
        /// file behind.
        /// </summary>
        private void processExportFinish()
        {
            BuildFilesToSave();
            SaveFilesToZip();
        }

        /// <summary>
        /// Walks the checked tree and fills pkgFiles. A panel is skipped only when explicitly
        /// unchecked; a null (partial) or true panel is entered, and each leaf is taken only when
        /// its IsChecked is true. Leaf content comes from chExt.Content when set, otherwise from
        /// the region through XPanel.GetExtensionContent.
        /// </summary>
        private void BuildFilesToSave()
        {
            pkgFiles.Clear();
            foreach (ExtensionTreeViewModel type in TreeDataSource)
            {
                foreach(ExtItem ext in type.child.children)
                {
                    if (ext.IsChecked.HasValue && ext.IsChecked.Value == false) continue;
                    if (ext.children != null && ext.children.Count > 0)
                    {
                        foreach (ExtItem chExt in ext.children)
                        {
                            if (chExt.IsChecked.Value)
                            {
                                string key = type.child.ExtName + "\\" + ext.ExtName + "\\" + chExt.ExtName;
                                // A key already present keeps its first content. The following
                                // check still runs against that stored value.
                                if (!pkgFiles.ContainsKey(key))
                                    pkgFiles.Add(key, chExt.Content ?? XPanel.GetExtensionContent(chExt.ExtName));
                                // An extension the region does not give stops the export before the package is written; its error is shown.
                                if (pkgFiles[key].StartsWith("[ERROR]")) throw new Exception(pkgFiles[key]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns without writing when there is nothing to write or no path or name. Each key
        /// reopens the archive in Update mode, which creates the file on the first pass. Disposing
        /// each archive writes it to disk. Errors are shown in a dialog and not rethrown, so the
        /// caller still closes the window.
        /// </summary>
        private void SaveFilesToZip()
        {
            if (pkgFiles.Count == 0 || string.IsNullOrEmpty(XStorePath) || string.IsNullOrEmpty(PackageName)) return;

            string uid = PackageName.Replace(".", "");
            string strExportPath = XStorePath + uid + ".xpkg";
            try
            {
                foreach (string key in pkgFiles.Keys)
                {
                    ZipArchive archive = ZipFile.Open(strExportPath, ZipArchiveMode.Update);
                    // The entry name is the key itself, such as "Entity\Client\MyExt";
                    // OpenFileForImport_Click reads it back as entry.FullName, and BuildImportTree
                    // splits it on '\'.
                    var readmeEntry = archive.CreateEntry(key, CompressionLevel.Optimal);
                    // StreamWriter writes UTF-8 by default, which matches the UTF-8 reader used on
                    // import.
                    using (StreamWriter writer = new StreamWriter(readmeEntry.Open()))
                    {
                        writer.Write(pkgFiles[key]);
                        writer.Flush();
                        writer.Close();
                    }
                    archive.Dispose();
                }
            }
            catch (Exception ex)
            {
                TaskDialog.ShowMessage(Utils.ActiveWindow, ex.Message, "Error", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Error);
            }
        }

        /// <summary>
        /// Builds one line per key with at least three segments. For example, "Entity\Client\MyExt"
        /// becomes "Entity--&gt;Client--&gt;MyExt;" followed by a newline. Shorter keys are left
        /// out, and an empty pkgFiles leaves Extensions unchanged.
        /// </summary>
        private void BuildExtensionList()
        {
            if (pkgFiles.Count == 0) return;
            StringBuilder builder = new StringBuilder();

            foreach (KeyValuePair<string, string> data in pkgFiles)
            {
                string[] tmpArr = data.Key.Split('\\');
                if (tmpArr.Count() > 2)
                    builder.AppendFormat("{0}-->{1}-->{2};{3}", tmpArr[0], tmpArr[1], tmpArr[2], Environment.NewLine);
            }

            Extensions = builder.ToString();
        }
        #endregion

        #region Import
        /// <summary>
        /// Maps the category labels that BuildPanels gives to the ref type strings Imports uses.
        /// SMF, Reference and Corporate Actions share "ReferenceTransaction", and any other label
        /// gives "".
        /// </summary>
        private String GetRefType(string typeName)
        {
            string type = "";
            switch (typeName)
            {
                case "SMF":
                case "Reference":
                case "Corporate Actions":
                    type = "ReferenceTransaction";
                    break;
                case "Accounting":
                    type = "AccountingTransaction";
                    break;
                case "Entity":
                    type = "EntityTransaction";
                    break;
                case "Warehouse":
                    type = "WarehouseTransaction";
                    break;
            }
            return type;
        }
        /// <summary>
        /// Rebuilds the three-level tree from the package keys, reusing category and panel nodes
        /// that match by ExtName. For example, "Entity\Client\A", "Entity\Client\B" and
        /// "Entity\Order\C" give one Entity node with Client (A, B) and Order (C). Keys with fewer
        /// than three segments are skipped, and segments past the third are ignored. Leaves carry
        /// Content and RefType, so the import never refetches content.
        /// </summary>
        private void BuildImportTree()
        {
            if (pkgFiles.Count == 0) return;
            List<ExtItem> items = new List<ExtItem>();
            foreach (KeyValuePair<string, string> data in pkgFiles)
            {
                string[] parts = data.Key.Split('\\');
                if (parts.Count() > 2)
                {
                    // Category nodes are found by name among those built so far, so entries from
                    // the same category end up under one node whatever their order in the package.
                    ExtItem el0 = items.Find(t => t.ExtName == parts[0]);
                    if (el0 != null)
                    {
                        ExtItem el1 = el0.children.Find(p => p.ExtName == parts[1]);
                        if (el1 != null)
                        {
                            ExtItem chEl = new ExtItem { ExtName = parts[2], isEnabled = true, isExpanded = false, IsChecked = true, FWeight = FontWeights.Normal, children = null, RefType = GetRefType(parts[0]), Content = data.Value };
                            el1.children.Add(chEl);
                        }
                        else
                        {
                            el1 = new ExtItem { ExtName = parts[1], isEnabled = true, isExpanded = false, IsChecked = true, FWeight = FontWeights.Normal, children = new List<ExtItem>() { new ExtItem { ExtName = parts[2], isEnabled = true, isExpanded = false, IsChecked = true, FWeight = FontWeights.Normal, children = null, RefType = GetRefType(parts[0]), Content = data.Value } } };
                            el0.children.Add(el1);
                        }

                    }
                    else
                    {
                        // A new category node starts expanded and bold, with its first panel and
                        // leaf checked. ImportProcess never reads the category node's IsChecked,
                        // only those of its panels and leaves.
                        el0 = new ExtItem { ExtName = parts[0], isEnabled = true, isExpanded = true, IsChecked = false, FWeight = FontWeights.Bold, children = new List<ExtItem>() { new ExtItem { ExtName = parts[1], isEnabled = true, isExpanded = false, IsChecked = true, children = new List<ExtItem>() { new ExtItem { ExtName = parts[2], isEnabled = true, isExpanded = false, IsChecked = true, FWeight = FontWeights.Normal, children = null, RefType = GetRefType(parts[0]), Content = data.Value } } } }  };
                        items.Add(el0);
                    }
                }
            }
            // Runs on the UI thread, called from nextBtn_Click, so the collection is swapped
            // directly without a SynchronizationContext.
            ObservableCollection<ExtensionTreeViewModel> tree = new ObservableCollection<ExtensionTreeViewModel>(items.Select(item => new ExtensionTreeViewModel(item)).ToList());
            TreeDataSource.Clear();
            FiltrableObservableCollection<ExtensionTreeViewModel> tmpTreeSource = new FiltrableObservableCollection<ExtensionTreeViewModel>();
            foreach (ExtensionTreeViewModel ent in tree)
                tmpTreeSource.Add(ent);
            TreeDataSource = tmpTreeSource;
        }

        /// <summary>
        /// pkgFiles is cleared before the dialog opens, so cancelling leaves it empty while
        /// Extensions keeps its old text. Any error while reading the zip is swallowed, leaving
        /// pkgFiles with whatever entries were read before the error.
        /// </summary>
        private void OpenFileForImport_Click(object sender, RoutedEventArgs e)
        {
            pkgFiles.Clear();
            OpenFileDialog dlgOpen = new OpenFileDialog();
            dlgOpen.DefaultExt = ".xpkg";
            dlgOpen.Filter = "XPanels package (.xpkg)|*.xpkg";
            dlgOpen.InitialDirectory = IWSConfig.LastImportPath;
            // ShowDialog returns a nullable bool; only an explicit true, meaning a file was
            // chosen, reads the package.
            if (dlgOpen.ShowDialog().Value)
            {
                ImportPackageName = dlgOpen.FileName;
                // The chosen folder is remembered as the starting folder for the next import
                // dialog.
                IWSConfig.LastImportPath = Path.GetDirectoryName(dlgOpen.FileName);
                try
                {
                    using (ZipArchive archive = ZipFile.OpenRead(ImportPackageName))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            string key = entry.FullName;
                            string value = "";
                            StreamReader sr = new StreamReader(entry.Open(), Encoding.UTF8);
                            value = sr.ReadToEnd();
                            sr.Dispose();
                            // If two entries share a FullName, the first one read is kept.
                            if (!pkgFiles.ContainsKey(key))
                                pkgFiles.Add(key, value);
                        }
                    }
                }
                catch{ }                
            }
            BuildExtensionList();
        }
        #region Impoet Working

        /// <summary>
        /// Uploads one extension's files and records a readable line per file in successFiles or
        /// failedFiles. Files with no data or with data starting with "[ERROR]" are marked failed
        /// without any request. A reply counts as success only when it is not negative and its
        /// message, trimmed of CR and LF and lowercased, equals "ok"; for example, "OK\r\n" passes.
        /// Reading task.Result blocks, which is acceptable here because ImportProcess runs on a
        /// worker thread.
        /// </summary>
        private void SaveFileToRegion(List<FileManager.FileInfo> listFiles, string extName)
        {
            if (listFiles == null || listFiles.Count == 0) return;

            failedFiles.Clear();
            successFiles.Clear();

            foreach (FileManager.FileInfo fileInfo in listFiles)
            {
                // Entries in the "welrilor-custom" folder carry a query-like FileName, so they are
                // reported under the fixed display name instead of a path-derived one.
                string fn = fileInfo.FileFolder == "welrilor-custom" ? "eagle-custom-2-0.xsd" : Path.GetFileName(fileInfo.FileName);
                if (string.IsNullOrEmpty(fileInfo.FileData) || fileInfo.FileData.StartsWith("[ERROR]"))
                {
                    string tmpString = fn + " has not been updated. Reason: " + (string.IsNullOrEmpty(fileInfo.FileData) ? "the file has no data." : fileInfo.FileData);
                    failedFiles.Add(tmpString);
                    continue; 
                }
                SetTextToImportProcess("Uploading files for \"" + extName + "\": " + fn);
                Task<SolmeNex.DataExchange.WSWelriLorAnsw> task = null;
                if (fn == "eagle-custom-2-0.xsd")
                {                    
                    // The schema request is the FileName prefix, which ends in "&updatefiledata=",
                    // followed by the base64 data that BuildSaveFile produced.
                    string contents = fileInfo.FileName + fileInfo.FileData;
                    task = SolmeNex.DataExchange.WSWelriLor.WSWelriLorRequest(contents, true);
                    if (task.Result.isNegative || task.Result.message.Trim("\r\n".ToCharArray()).ToLower() != "ok")
                    {
                        string tmpString = fn + " has not been updated. Reason: " + task.Result.message;
                        failedFiles.Add(tmpString);
                    }
                    else
                    {
                        string tmpString = fn + " has been successfully updated.";
                        successFiles.Add(tmpString);
                    }
                }
                else
                {
                    // Other files are compressed with Utils.Zip and base64-encoded before
                    // WSUploadFile sends them with their name and folder.
                    string contentReq = Convert.ToBase64String(SolmeNex.Core.Utils.Zip(fileInfo.FileData));
                    task = SolmeNex.DataExchange.WSWelriLor.WSUploadFile(fileInfo.FileName, fileInfo.FileFolder, contentReq);

                    if (task.Result.isNegative || task.Result.message.Trim("\r\n".ToCharArray()).ToLower() != "ok")
                    {
                        string tmpString = Path.GetFileName(fileInfo.FileName) + " has not been updated. Reason: " + task.Result.message;
                        failedFiles.Add(tmpString);
                    }
                    else
                    {
                        string tmpString = fn + " has been successfully updated.";
                        successFiles.Add(tmpString);
                        // Kept in the session's file cache as FileManager's save keeps what it writes,
                        // so a later read answers with what was uploaded.
                        if (ZenraRel.isCacheEnable)
                            FileCache.Instance.SetFile(fileInfo.FileName, fileInfo.FileData, null);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the leaf's stored content into rows with XMLPanel.getXSDPanel, then hands them to
        /// the static overload along with the leaf's name and ref type.
        /// </summary>
        private List<FileManager.FileInfo> BuildSaveFile(string panelName, ExtItem extension)
        {
            XMLPanel xmlpanel = new XMLPanel();
            return BuildSaveFile(panelName, extension.ExtName, extension.RefType, xmlpanel.getXSDPanel(extension.ExtName, extension.Content, "", XMLPanel.PanelDataTypes.xml_welrilorxsd));
        }

        /// <summary>
        /// The files of an extension given by its rows (see Imports).
        /// </summary>
        internal static List<FileManager.FileInfo> BuildSaveFile(string panelName, string extName, string refType, List<List<DataCell>> cellDefs)
        {
            // Builds the upload list in a fixed order: for warehouse types a main XSL and a panel
            // box XSL, then the .ext file, the panel XSD and the schema update entry or entries.
            // Any file whose data is null or empty is dropped, while data starting with "[ERROR]"
            // is kept and reported as failed by SaveFileToRegion.
            List<FileManager.FileInfo> listfi = new List<FileManager.FileInfo>();

            string modPanelName = Imports.GetWelriLorNameForXSD(panelName);
            // Lowercases only the first character; for example, "ClientPanel" becomes
            // "clientPanel". An empty modPanelName would throw at index 0.
            string editPanelName = modPanelName[0].ToString().ToLower() + modPanelName.Substring(1);

            string strGroupItem = Imports.GetExtContent(cellDefs, extName, refType, modPanelName);

            if (Imports.IsWarehouseType(refType))
            {
                FileManager.FileInfo xslFile = new FileManager.FileInfo()
                {
                    FileFolder = "EXPR#GetDirRoot()+'dynamic/'",
                    FileName = Config.PATH_TO_MAIN_XSL_FILE,
                    FileData = Imports.BuildXSLContent(Config.PATH_TO_MAIN_XSL_FILE, strGroupItem, extName, refType, modPanelName),
                };
               
                if(!string.IsNullOrEmpty(xslFile.FileData)) 
                    listfi.Add(xslFile);
                
                FileManager.FileInfo customBoxExtFile = new FileManager.FileInfo()
                {
                    FileFolder = "EXPR#GetDirRoot()+'dynamic/'",
                    FileName = Config.PATH_TO_BOX_EXT + editPanelName + ".xsl",
                    FileData = Imports.BuildXSLcontent(FileWorker.GetFileData(Config.PATH_TO_BOX_EXT + editPanelName + ".xsl"), strGroupItem, extName, modPanelName),
                };

                if(!string.IsNullOrEmpty(customBoxExtFile.FileData)) 
                    listfi.Add(customBoxExtFile);
            }

            // Named as the panel's save and its readers name it (no folder; the same file), so the file cache
            // keeps it where they read it.
            FileManager.FileInfo extFile = new FileManager.FileInfo()
            {
                FileName = XPanel.PATH_TO_BOX_EXT + editPanelName + ".ext",
                FileData = Imports.UpdateExtFile(Config.PATH_TO_BOX_EXT + editPanelName + ".ext", extName, cellDefs)
            };

            if(!string.IsNullOrEmpty(extFile.FileData)) 
                listfi.Add(extFile);
            
            string strXSDGroupItem = Imports.GetXSDContent(cellDefs, extName, refType, modPanelName);
            // The name is reused here with a different form, modPanelName + "__" + extName, such
            // as "ClientPanel__MyExt".
            editPanelName = modPanelName + "__" + extName;
            FileManager.FileInfo xsdFile = new FileManager.FileInfo()
            {
                FileFolder = "EXPR#GetDirRoot()+'dynamic/'",
                FileName = Config.PATH_TO_XPANEL_FOLDER + editPanelName + ".xsd",
                FileData = Imports.GetXPanelXSDContent(extName, refType, modPanelName, strXSDGroupItem)
            };

            if(!string.IsNullOrEmpty(xsdFile.FileData)) 
                listfi.Add(xsdFile);

            // Base64 of the UTF-8 bytes of the schema group item. An empty group item gives an
            // empty string, so the schema entries below are dropped.
            byte[] contentAsByteArray = Encoding.UTF8.GetBytes(strXSDGroupItem);
            string fileContentAsBase64 = Convert.ToBase64String(contentAsByteArray);

            FileManager.FileInfo fileInfo = new FileManager.FileInfo()
            {
                FileFolder = "welrilor-custom",
                FileName = "&schema=WelriLor-2-0&updatefile=" + Config.EXTENSION_FILENAME + "&updatefiledata=",
                FileData = fileContentAsBase64
            };
            if (!string.IsNullOrEmpty(fileInfo.FileData)) 
                listfi.Add(fileInfo);
            
            // Region schemas older than 1.22 also receive the same data under
            // OLD_EXTENSION_FILENAME.
            if (ZenraRel.xpanels_schema_version < 1.22)
            {
                FileManager.FileInfo oldfileInfo = new FileManager.FileInfo()
                {
                    FileFolder = "welrilor-custom",
                    FileName = "&schema=WelriLor-2-0&updatefile=" + Config.OLD_EXTENSION_FILENAME + "&updatefiledata=",
                    FileData = fileContentAsBase64
                };
                if(!string.IsNullOrEmpty(oldfileInfo.FileData)) 
                    listfi.Add(oldfileInfo);
            }

            return listfi;
        }

        /// <summary>
        /// Posts the update to the Dispatcher without waiting, since the callers run on the import
        /// worker thread. An empty argument shows the default preparing text.
        /// </summary>
        private void SetTextToImportProcess(string processText = "")
        {
            this.Dispatcher.BeginInvoke(new Action(
                () => {
                        if(!string.IsNullOrEmpty(processText))
                            ProcessText = processText;
                        else ProcessText = "Prepering extension files...";
                    }
                )
            );
        }

        /// <summary>
        /// Runs on a worker thread. It skips panels that are explicitly unchecked, builds and
        /// uploads each checked leaf, and appends a framed status block per extension to
        /// ListOfExtension. An empty tree returns at once and leaves FinalStatus as it was.
        /// </summary>
        private void ImportProcess()
        {
            if (TreeDataSource == null || TreeDataSource.Count == 0) return;
            // Counts extensions with at least one failed file, not individual files: two failed
            // files in one extension add 1.
            int failedFilesCounter = 0;
            SetTextToImportProcess();
            ListOfExtension = "";
            List<FileManager.FileInfo> list = new List<FileManager.FileInfo>();
            foreach (ExtensionTreeViewModel type in TreeDataSource)
            {
                foreach (ExtItem ext in type.child.children)
                {
                    if (ext.IsChecked.HasValue && ext.IsChecked.Value == false) continue;
                    string uidName = string.IsNullOrEmpty(ext.ExtName) ? "default.ext" : ext.ExtName.Replace(" ", "").ToLower() + ".ext";
                    if (ext.children != null && ext.children.Count > 0)
                    {
                        foreach (ExtItem chExt in ext.children)
                        {
                            if (chExt.IsChecked.Value)
                            {
                                SetTextToImportProcess("Prepering files for \"" + chExt.ExtName + "\"");
                                // SaveFileToRegion resets the success and failure lists, so the
                                // report lines below describe only this extension.
                                SaveFileToRegion(BuildSaveFile(ext.ExtName, chExt), chExt.ExtName);
                                ListOfExtension += "\n====================================================";
                                ListOfExtension += "\nStatus of Extension \"" + chExt.ExtName + "\":\n";
                                if (successFiles.Count != 0)
                                {
                                    ListOfExtension += "Success files:\n";
                                    ListOfExtension += String.Join("\n", successFiles);
                                }
                                if (failedFiles.Count != 0)
                                {
                                    failedFilesCounter++;
                                    ListOfExtension += "Fialed files:\n";
                                    ListOfExtension += String.Join("\n", failedFiles);
                                }
                                ListOfExtension += "\n====================================================\n";
                            }
                        }
                    }
                }
            }
            // The summary is built from failedFilesCounter, so it shows the all-success text only
            // when no extension had a failure.
            FinalStatus = failedFilesCounter == 0 ? "All files are successfully updated." : "At the uploading process " + failedFilesCounter + " files are fialed to upload or update. Please check the full details.";
        }
        #endregion
        #endregion

        #endregion
	}
}
