/*
 * Edits a simple test plan as a list of files inside its folder and saves them. The constructor
 * lists the folder's files as relative forward-slash paths and reads the description and links
 * from the plan's .cfg in the temp testsuitesinfo folder. The add and remove handlers change that
 * list and mark the editor dirty. Save copies each listed file to the target, writes the entry
 * built by BuildTestSuiteInfo, and, when a region folder is given, uploads the files and the entry
 * in one batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.AdvancedTestSetEditor;
using RegressionTool.Editors.TestSuites;
using FileManagerFile = SolmeNex.DataExchange.FileManager.FileInfo;

namespace RegressionTool.Editors
{
    /// <summary>
    /// Editor of a simple test plan: one folder (dataset, definition, initialsetup, profiles) that the region
    /// keeps under auto_tester/NAME, listed in testsuitesinfo with mode "simple". In live mode the folder is the
    /// plan's own working copy; otherwise it is a temp copy exported from the region.
    /// </summary>
    public partial class SimpleTestSetEditor : TestPlanEditor
    {
        /// <summary>
        /// When set, a successful save points Folder at the saved copy, so later saves and added
        /// files use that copy.
        /// </summary>
        private readonly bool live;

        /// <summary>The plan's folder; each listed file is a path relative to it, e.g. "dataset/a.csv".</summary>
        public DirectoryInfo Folder { get; private set; }
        public ObservableCollection<string> Files { get; } = new ObservableCollection<string>();
        public string Description { get; set; } = string.Empty;

        public SimpleTestSetEditor(DirectoryInfo folder, bool live, bool isLocal)
        {
            Folder = folder;
            this.live = live;
            CurrentName = PrevName = folder.Name;
            IsExsistInRegion = !isLocal;
            SavePathInRegion = "\\" + CurrentName;
            if (folder.Exists)
            {
                foreach (FileInfo file in Utils.ListFilesInFolder(folder, true))
                    Files.Add(file.FullName.Substring(folder.FullName.Length).TrimStart('\\', '/').Replace("\\", "/"));
                FileInfo infoFile = new FileInfo(Path.Combine(GlobalConfigs.TempTestSuitesInfoFolder, CurrentName + ".cfg"));
                if (infoFile.Exists)
                {
                    JObject info = JObject.Parse(File.ReadAllText(infoFile.FullName));
                    Description = (string)info["description"] ?? string.Empty;
                    TestSuiteInfo.ReadExternalLinks(info, this);
                }
            }
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Copies the listed files into saveFolderPath (plus the name when addNamePart is set) and writes the
        /// testsuitesinfo file. With a region folder given, both are uploaded there, since publishing hands a
        /// simple plan's upload to its editor.
        /// </summary>
        public override bool Save(string saveFolderPath, bool addNamePart = false, string folderPathInRegion = "", bool saveTestPlanInNewDirect = false)
        {
            try
            {
                // The extended-length prefix lets paths longer than the usual Windows limit be
                // created and copied.
                string target = Utils.AddExtendedLengthPathPrefix(addNamePart ? Path.Combine(saveFolderPath, CurrentName) : saveFolderPath);
                var uploads = new List<FileManagerFile>();
                foreach (string file in Files)
                {
                    string source = Path.Combine(Folder.FullName, file.Replace("/", "\\"));
                    string destination = Path.Combine(target, file.Replace("/", "\\"));
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    // Skips the copy when source and destination are the same file, compared
                    // case-insensitively, since File.Copy of a file onto itself throws.
                    if (!string.Equals(Path.GetFullPath(source), Path.GetFullPath(destination), StringComparison.OrdinalIgnoreCase))
                        File.Copy(source, destination, true);
                    // The bytes are read back from the destination, so the upload carries exactly
                    // what was saved locally.
                    byte[] data = File.ReadAllBytes(destination);
                    // For dataset/a.csv slash is 7 and the folder part is "dataset/"; a top-level
                    // file has slash -1, which gives an empty folder part.
                    int slash = file.LastIndexOf('/');
                    // The region folder is an expression string that the file manager evaluates.
                    // An empty file is sent as a single zero byte rather than with no data.
                    uploads.Add(new FileManagerFile
                    {
                        FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/" + CurrentName + "/" + file.Substring(0, slash + 1) + "'",
                        FileName = Path.GetFileName(file),
                        BinaryFileData = data.Length == 0 ? new byte[1] : data
                    });
                }
                string info = BuildTestSuiteInfo();
                TestSuiteEditor.WriteInfoFile("testsuitesinfo", CurrentName, info);
                if (!string.IsNullOrEmpty(folderPathInRegion))
                {
                    uploads.Add(new FileManagerFile
                    {
                        FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/testsuitesinfo/'",
                        FileName = CurrentName + ".cfg",
                        FileData = info
                    });
                    // Files and the info entry go up in one call; a failure comes back as an
                    // exception and is rethrown into the catch below.
                    if (!Utils.SaveByList(uploads, out Exception ex, false))
                        throw ex;
                }
                if (live)
                    Folder = new DirectoryInfo(target);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, local or upload, is shown to the user and returned as false rather
                // than thrown.
                DialogService.ReportException("Failed to save test plan", ex);
                return false;
            }
        }

        public override HashSet<string> GetRelevantFiles()
        {
            return new HashSet<string>(Files);
        }

        /// <summary>The testsuitesinfo entry of a simple plan: class TestPlan, type SIMPLE, mode simple and its folder.</summary>
        public string BuildTestSuiteInfo()
        {
            var stamp = new TestCaseSummary();
            stamp.UpdateDateAndUser();
            return new JObject
            {
                { "id", CurrentName },
                { "class", TestSuiteTypeEnum.TestPlan.ToString() },
                { "type", Utils.TestPlanTypeEnum.SIMPLE.ToString() },
                { "mode", "simple" },
                { "folderPath", "/" + CurrentName },
                { "description", Description },
                { "userID", stamp.UserID },
                { "dateModified", stamp.DateModified },
                { "testCases", new JArray() },
                { "externalLinks", TestSuiteInfo.BuildExternalLinksObject(this) }
            }.ToString(Formatting.None);
        }

        private void AddFile_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true, Title = "Add data files" };
            if (dialog.ShowDialog() != true)
                return;
            // Added files always land in dataset and overwrite a file of the same name there; the
            // list gains each entry only once.
            string dataset = Path.Combine(Folder.FullName, "dataset");
            Directory.CreateDirectory(dataset);
            foreach (string path in dialog.FileNames)
            {
                File.Copy(path, Path.Combine(dataset, Path.GetFileName(path)), true);
                string file = "dataset/" + Path.GetFileName(path);
                if (!Files.Contains(file))
                    Files.Add(file);
            }
            dirty = true;
        }

        private void RemoveFile_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing items changes SelectedItems during
            // the loop. Only the list entry goes: the file stays in the folder and is no longer
            // saved or uploaded.
            foreach (string file in FilesList.SelectedItems.Cast<string>().ToList())
                Files.Remove(file);
            dirty = true;
        }

    }
}
