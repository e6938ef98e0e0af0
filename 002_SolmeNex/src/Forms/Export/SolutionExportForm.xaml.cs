/*
 * Lets the user pick solutions and a folder, then on a background task either exports them as
 * package files or uploads a package folder to the server. btnNext_Click reads the choices on the
 * UI thread and hands one of three jobs (import, writing ready files, or a full export) to Run.
 * Run shows progress, then closes the host or shows the warnings or error. IsInProgress is shared
 * between the UI thread and the job, and Status and result updates go through the Dispatcher
 * because the jobs run off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using SolmeNex.Export;
using SolmeNex.Interfaces;

namespace SolmeNex.Forms.Export
{
    /// <summary>
    /// Exports the checked solutions (or the files given by InitRSForm/InitManualForm) into a folder:
    /// each file under its package path, plus a main package that includes the solutions' packages.
    /// Import uploads the files of a package folder to the server. The work runs in the background
    /// with a progress line; closing the host clears IsInProgress, which stops the work between steps.
    /// </summary>
    public partial class SolutionExportForm : UserControl
    {
        public enum DialogName { LITE_LOADING_DIALOG, SOLUTIONS_DIALOG, WARNINGS_DIALOG }

        /// <summary>The server folder expression that package paths (after "tpe/") are relative to.</summary>
        private const string DirRootFolder = "EXPR#GetDirRoot() + ''";

        /// <summary>
        /// Fixed at construction; Import changes the title, the folder prompt and the job btnNext
        /// starts, and Publish becomes the export's publishing flag.
        /// </summary>
        private readonly Mode _mode;
        private readonly TreeModel _model = new TreeModel();
        private readonly SolutionExport _export = new SolutionExport();
        /// <summary>
        /// Null until InitManualForm or InitRSForm runs; once set, btnNext writes these ready
        /// contents instead of exporting from the solutions cache.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _files;
        /// <summary>
        /// Filled by SetAdditions and SetAttachments and merged into every solution's addition
        /// files.
        /// </summary>
        private List<string> _additions = new List<string>();
        private string _solutionName;

        public DialogName CurrentDialogName { get; set; } = DialogName.SOLUTIONS_DIALOG;
        /// <summary>
        /// Set by Run and cleared by Cancel or when Run ends; jobs poll it between steps, so a
        /// cancel takes effect only at the next check.
        /// </summary>
        public bool IsInProgress { get; set; }
        public ISolutionManager SolutionManager { get; set; }

        public SolutionExportForm(Mode mode)
        {
            InitializeComponent();
            _mode = mode;
            tbTitle.Text = mode == Mode.Import ? "Choose the package folder to import" : "Solutions to export";
            lvSolutions.ItemsSource = _model.Solutions;
        }

        public void SetSolutionName(string name) { _solutionName = name; }

        public void SetSolutionManager(ISolutionManager solutionManager) { SolutionManager = solutionManager; }

        /// <summary>
        /// A null argument is ignored, and repeated calls append to the same list.
        /// </summary>
        public void SetAdditions(IEnumerable<string> additions) { if (additions != null) _additions.AddRange(additions); }

        public void SetAttachments(IEnumerable<string> attachments) { SetAdditions(attachments); }

        /// <summary>Lists the current solution (with a solution manager) or those of the solutions cache.</summary>
        public void InitForm()
        {
            if (_mode == Mode.Import) return;
            string current = SolutionManager?.CurrentSolutionDef?.SolName;
            // With an open solution, only that one is listed, checked, e.g. wf1 becomes
            // wf1.ejmsln.
            if (current != null) _model.Solutions.Add(new SolutionListViewItem { FileName = current + ".ejmsln", IsChecked = true });
            else _export.refreshSolutionsFolder(_model);
        }

        /// <summary>Files made already, by solution: package path to content.</summary>
        public void InitRSForm(Dictionary<string, Dictionary<string, string>> files, string buttonCaption)
        {
            InitManualForm(files);
            btnNext.Content = buttonCaption;
        }

        public void InitManualForm(Dictionary<string, Dictionary<string, string>> data)
        {
            // A null argument becomes an empty map, so _files is non-null afterwards and btnNext
            // takes the ready-files branch.
            _files = data ?? new Dictionary<string, Dictionary<string, string>>();
            foreach (string name in _files.Keys) _model.Solutions.Add(new SolutionListViewItem { FileName = name, IsChecked = true });
        }

        /// <summary>"/ejmtsk/..." (a task-relative path) as a path from the user's root, "/brilelin/ejmtsk/...".</summary>
        public static string Path2Absolute(string path)
        {
            // Example: " \ejmtsk\a.ejmtsk" trims to "\ejmtsk\a.ejmtsk", becomes "ejmtsk/a.ejmtsk",
            // and gives "/brilelin/ejmtsk/a.ejmtsk".
            return "/brilelin/" + path.Trim().Replace('\\', '/').Trim('/');
        }

        /// <summary>The worksheet text inside the last dataTag element (CDATA decoded), or the data itself when it holds none after its start.</summary>
        public static string PrepareWorksheetFile(string data, string dataTag = "eisdata")
        {
            if (string.IsNullOrEmpty(dataTag)) return "";
            // LastIndexOf picks the last opening tag. Example with eisdata and
            // x<eisdata>abc</eisdata>: start is 1, skipping the nine tag characters leaves
            // abc</eisdata>, and abc is decoded.
            int start = data.LastIndexOf("<" + dataTag + ">");
            if (start < 0) return data;
            string rest = data.Substring(start + dataTag.Length + 2);
            return Utils.CDATADecode(rest.Substring(0, rest.IndexOf("</" + dataTag + ">")));
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = _mode == Mode.Import ? "Package folder to import" : "Folder to export to" })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                string folder = dialog.SelectedPath;
                // The folder, description and checked names are read here on the UI thread,
                // because the job runs on a pool thread.
                string description = tbDescription.Text;
                var names = _model.Solutions.Where(s => s.IsChecked).Select(s => s.FileName).ToList();
                ControlsGrid.Visibility = Visibility.Collapsed;
                CurrentDialogName = DialogName.LITE_LOADING_DIALOG;
                if (_mode == Mode.Import)
                    Task.Run(() => Run(() => Import(folder)));
                else if (_files != null)
                    Task.Run(() => Run(() =>
                    {
                        var output = new Dictionary<string, string>();
                        // When two checked solutions give the same path, the first in list order
                        // keeps it, e.g. A and B both with x.pkg keep A's content.
                        foreach (string name in names)
                            foreach (var file in _files[name])
                                if (!output.ContainsKey(file.Key)) output.Add(file.Key, file.Value);
                        WritePackage(output, folder, _solutionName ?? "Main_Package", description, true);
                        return new List<string>();
                    }));
                else
                    Task.Run(() => ExecuteManualMultiExport(_model, names.ToArray(), folder, _solutionName ?? "Main_Package", description, true, _mode == Mode.Publish, false));
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the flag first lets a running job stop at its next check and makes Run skip
            // its result step if the work then returns.
            IsInProgress = false;
            CloseHost();
        }

        /// <summary>Exports the checked solutions of tm (names in the solutions cache) into pathToSave.</summary>
        public void ExecuteManualMultiExport(TreeModel tm, string[] solutionNames, string pathToSave, string mainFileName, string packageDescription,
            bool skipStreamPath, bool isPublishing, bool skipDataMasksSearch)
        {
            // The work is wrapped in Run here, so btnNext starts this method directly on a pool
            // thread; .Result and .Wait block that thread.
            Run(() =>
            {
                var warnings = new List<string>();
                Status("Reading the solutions...");
                _export.ManualRefreshSolutionsFolder(tm, solutionNames);
                var solutions = _export.getSolutionsFilesList(tm).Result;
                // Only the .ejmtsk files are passed on, and the resulting tasks are looked up
                // below by the same solution key.
                var tasks = _export.getTasksForCompilationFolder(solutions.ToDictionary(s => s.Key, s => s.Value.Where(f => f.EndsWith(".ejmtsk")).ToList())).Result;
                var additions = _export.getAdditionFilesList(tm).Result.Concat(_additions).Distinct().ToList();
                if (!IsInProgress) return warnings;
                Status("Downloading the files...");
                // One download of the union of solution, task and addition files fills the cache
                // that the reads below use.
                _export.restoreFilesForCompilation(solutions.Values.Concat(tasks.Values).SelectMany(f => f).Concat(additions).Distinct().ToList()).Wait();
                var output = new Dictionary<string, string>();
                foreach (var solution in solutions)
                {
                    if (!IsInProgress) return warnings;
                    string name = Path.GetFileNameWithoutExtension(solution.Key);
                    Status("Exporting " + name + "...");
                    var files = new Dictionary<string, string> { ["/brilelin/ejmsln/" + name + ".ejmsln"] = File.ReadAllText(FileCache.Instance.SolutionFolder + solution.Key) };
                    foreach (string f in solution.Value.Concat(tasks.TryGetValue(solution.Key, out var taskFiles) ? taskFiles : new List<string>()))
                        if (File.Exists(CachePath(f))) files["/brilelin" + f] = File.ReadAllText(CachePath(f));
                    var additionData = additions.Where(a => File.Exists(CachePath(a))).ToDictionary(a => "/brilelin" + a, a => File.ReadAllBytes(CachePath(a)));
                    var map = _export.exportSolution(name, files, additionData, SolutionManager, out _, out List<IWSWarning> solutionWarnings, true, isPublishing, skipDataMasksSearch);
                    foreach (var file in map)
                        if (!output.ContainsKey(file.Key)) output.Add(file.Key, file.Value);
                    // Each warning becomes one line, e.g. object Sheet1 with message X gives
                    // Sheet1: X.
                    warnings.AddRange(solutionWarnings.Select(w => w.Object + ": " + w.Message));
                }
                WritePackage(output, pathToSave, mainFileName, packageDescription, skipStreamPath);
                return warnings;
            });
        }

        /// <summary>
        /// Plain string concatenation, so each part must already carry the separator that joins it
        /// to the next.
        /// </summary>
        private static string CachePath(string path) => ZenraRel.AppScopeStorage + FileCache.Instance.CacheFolder + path;

        /// <summary>Writes each file under its package path in folder, and the main package (including the packages at the top) as mainFileName.pkg.</summary>
        private void WritePackage(Dictionary<string, string> files, string folder, string mainFileName, string description, bool skipStreamPath)
        {
            Status("Writing the package...");
            string root = Path.GetFullPath(folder);
            foreach (var file in files)
            {
                // Example: key \tpe\a.txt becomes tpe/a.txt and resolves under root; a key like
                // ../x resolves outside it and fails the prefix test below.
                string target = Path.GetFullPath(Path.Combine(root, file.Key.Replace('\\', '/').TrimStart('/')));
                if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllText(target, file.Value);
            }
            // Only keys with no slash at all, files at the top of the folder, feed the main
            // package.
            var packages = files.Where(f => f.Key.EndsWith(".pkg") && !f.Key.Contains("/")).ToDictionary(f => f.Key, f => f.Value);
            if (packages.Count == 0) return;
            var builder = new PackageBuilder(mainFileName, skipStreamPath);
            builder.ParseFromDataStrings(packages, skipStreamPath);
            builder.SetDescription(description);
            if (builder.package != null) builder.package.Save(Path.Combine(root, mainFileName + ".pkg"));
        }

        /// <summary>Uploads the files of a package folder: "tpe/..." paths go under the server's dir root.</summary>
        private List<string> Import(string folder)
        {
            // The trailing separator lets Substring give a clean relative path: root C:\pkg\ and
            // file C:\pkg\tpe\a\b.txt give tpe/a/b.txt, uploaded as a/b.txt under DirRootFolder.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var files = Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f =>
            {
                string relative = f.Substring(root.Length).Replace('\\', '/');
                return new FileManager.FileInfo
                {
                    FileFolder = DirRootFolder,
                    FileName = relative.StartsWith("tpe/") ? relative.Substring(4) : relative,
                    FileData = File.ReadAllText(f)
                };
            }).ToList();
            Status("Uploading " + files.Count + " files...");
            // The upload runs on the UI thread through Invoke, which blocks this pool thread until
            // it ends.
            Dispatcher.Invoke(() => new FileManager().SaveByList(files));
            return new List<string>();
        }

        /// <summary>Runs the work with the progress shown; then closes, or shows the warnings or the error.</summary>
        private void Run(Func<List<string>> work)
        {
            IsInProgress = true;
            Dispatcher.Invoke(() => ProgressPanel.Visibility = Visibility.Visible);
            try
            {
                List<string> warnings = work();
                // After a cancel the results are not shown, since the host may already be closed.
                if (!IsInProgress) return;
                Dispatcher.Invoke(() =>
                {
                    // A clean run closes the host; warnings keep it open with the list and a Close
                    // button.
                    if (warnings.Count == 0)
                    {
                        CloseHost();
                        return;
                    }
                    CurrentDialogName = DialogName.WARNINGS_DIALOG;
                    lbWarnings.ItemsSource = warnings;
                    WarningGrid.Visibility = Visibility.Visible;
                    Finish("Done, with warnings.");
                });
            }
            catch (Exception ex)
            {
                // Shows the message of what GetOriginalException returns, or of ex when that is
                // null.
                Dispatcher.Invoke(() => Finish((ex.GetOriginalException() ?? ex).Message));
            }
            finally
            {
                // Cleared on success, cancel and error alike.
                IsInProgress = false;
            }
        }

        private void Status(string text)
        {
            // Invoke blocks the job until the text is set on the UI thread.
            Dispatcher.Invoke(() => tbStatus.Text = text);
        }

        private void Finish(string text)
        {
            // Touches controls directly, so it must run on the UI thread; both callers are inside
            // Dispatcher.Invoke.
            tbStatus.Text = text;
            pbProgress.Visibility = Visibility.Collapsed;
            btnClose.Visibility = Visibility.Visible;
        }

        private void CloseHost()
        {
            Window window = Window.GetWindow(this);
            // When the form is the window's whole content, that window closes; otherwise the
            // window is passed on as a popup host to close its child popup.
            if (window != null && window.Content == this) window.Close();
            else PopupGlobalChildWindow.Close(window as IWindowCanPopupGlobalChildWindow);
        }
    }
}
