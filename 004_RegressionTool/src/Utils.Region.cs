using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Parsers;
using RegressionTool.Editors;
using RegressionTool.Editors.AdvancedTestSetEditor;
using RegressionTool.Editors.TestSuites;
using SolmeNex.DataExchange;

namespace RegressionTool
{
    /// <summary>
    /// Batch operations on the region's files through its autotester utils service, and the
    /// test case and test suite info files kept in the temporary folder.
    /// </summary>
    public static partial class Utils
    {
        private const string AUTOTESTER_UTILS = "http://www.vendor.example/autotester_utils";
        private const string MSGCENTER_FOLDER = "EXPR#GetDirRoot() + 'dynamic/msgcenter/'";

        private static WSWelriLorAnsw SendAutotesterRequest(Dictionary<string, string> parameters, int timeout = 600000)
        {
            return WSWelriLor.WSRequest(null, WSWelriLor.GenerateWelriLorRequestText(AUTOTESTER_UTILS, parameters, out string requestText), "base64Binary", timeout).Result;
        }

        /// <summary>Runs the action on the paths, given as one comma-separated list.</summary>
        public static WSWelriLorAnsw PerformOperationOnFilesList(string paths, ActionType action)
        {
            return SendAutotesterRequest(new Dictionary<string, string> { { "Action", action.ToString() }, { "FilesList", paths } });
        }

        public static WSWelriLorAnsw PerformOperationOnFilesList(IEnumerable<string> paths, ActionType action)
        {
            return PerformOperationOnFilesList(string.Join(",", paths), action);
        }

        /// <summary>As above, with the file masks to take from each path, in the same order.</summary>
        public static WSWelriLorAnsw PerformOperationOnFilesList(IEnumerable<string> paths, IEnumerable<string> fileTypes, ActionType action)
        {
            return SendAutotesterRequest(new Dictionary<string, string> { { "Action", action.ToString() }, { "FilesList", string.Join(",", paths) }, { "FileTypesList", string.Join(",", fileTypes) } });
        }

        /// <summary>One record of a batch file operation: a file or folder copied or moved from source to target.</summary>
        public static string[] getConfigRecordForFileSystemBatchFileOperation(bool isFile, string source, string target, bool move)
        {
            return new[] { isFile ? "FILE" : "FOLDER", source, target, move ? "MOVE" : "COPY" };
        }

        /// <summary>Runs the batch of copy and move records on the region; throws when the region refuses it.</summary>
        public static void CopyListOfPathsInRegion(List<string[]> records)
        {
            var operations = new JArray(records.Select(r => new JObject { { "type", r[0] }, { "source", r[1] }, { "target", r[2] }, { "operation", r[3] } }));
            WSWelriLorAnsw answer = SendAutotesterRequest(new Dictionary<string, string>
            {
                { "Action", ActionType.FS_BATCH_FILE_OPERATION.ToString() },
                { "Operations", operations.ToString(Newtonsoft.Json.Formatting.None) }
            });
            if (answer == null || answer.isNegative)
                throw new System.Exception("Failed to copy files in region. Reason: " + answer?.message);
        }

        public static void CopyFolderInRegion(string source, string target, bool move)
        {
            CopyListOfPathsInRegion(new List<string[]> { getConfigRecordForFileSystemBatchFileOperation(false, source, target, move) });
        }

        /// <summary>
        /// Makes sure the region folder (below folderExpression) exists before files are listed or
        /// saved there, by saving a placeholder file into it.
        /// </summary>
        public static void SaveTempFile(string folder, string folderExpression)
        {
            Tester.SaveFile(folderExpression, folder.Trim('/') + "/temp", new byte[1]);
        }

        /// <summary>Downloads the test cases' info files into the temporary folder again.</summary>
        public static DirectoryInfo LoadTestCasesInfoFiles()
        {
            ExportFolderFromRegion("auto_tester/testcaseinfo/", AddExtendedLengthPathPrefix(GlobalConfigs.TempTestCaseInfoFolder));
            return new DirectoryInfo(AddExtendedLengthPathPrefix(GlobalConfigs.TempTestCaseInfoFolder));
        }

        /// <summary>Downloads the test suites' and test plans' info files into the temporary folder again.</summary>
        public static DirectoryInfo LoadTestSuiteInfoFiles()
        {
            ExportFolderFromRegion("auto_tester/testsuitesinfo/", AddExtendedLengthPathPrefix(GlobalConfigs.TempTestSuitesInfoFolder));
            return new DirectoryInfo(AddExtendedLengthPathPrefix(GlobalConfigs.TempTestSuitesInfoFolder));
        }

        /// <summary>
        /// The tests that the info files of the folder name, each with its region path: a test case's folder as
        /// the open handler takes it ("auto_tester/NAME/"), a test suite's info file. Unreadable files are skipped.
        /// </summary>
        public static Dictionary<string, string> ReadInfoFilesItems(DirectoryInfo folder, bool isTestCase)
        {
            var items = new Dictionary<string, string>();
            foreach (FileInfo file in folder.EnumerateFiles("*.cfg"))
            {
                JObject info;
                try { info = JObject.Parse(File.ReadAllText(file.FullName)); }
                catch (Newtonsoft.Json.JsonException) { continue; }
                string name = isTestCase ? TestCaseInfo.ReadTestCaseName(info) : TestSuiteInfo.ReadName(info);
                if (!string.IsNullOrEmpty(name))
                    items[name] = isTestCase ? "auto_tester" + TestCaseFolder(TestCaseInfo.ReadTestCaseDfinitionFilePath(info)) + "/" : "dynamic/msgcenter/auto_tester/testsuitesinfo/" + name + ".cfg";
            }
            return items;
        }

        /// <summary>The folder of a test case: the one holding the "definition" folder of its definition file.</summary>
        private static string TestCaseFolder(string definitionFilePath)
        {
            string path = (definitionFilePath ?? string.Empty).Replace('\\', '/');
            int definition = path.LastIndexOf("/definition/", StringComparison.OrdinalIgnoreCase);
            return definition >= 0 ? path.Substring(0, definition) : Path.GetDirectoryName(path)?.Replace('\\', '/');
        }

        /// <summary>The ids of the test cases whose info files were downloaded; unreadable files are skipped.</summary>
        public static HashSet<string> ReadTestCasesIdsList()
        {
            var ids = new HashSet<string>();
            var folder = new DirectoryInfo(AddExtendedLengthPathPrefix(GlobalConfigs.TempTestCaseInfoFolder));
            if (!folder.Exists)
                return ids;
            foreach (FileInfo file in folder.EnumerateFiles("*.cfg"))
            {
                try { ids.Add(TestCaseInfo.ReadTestCaseId(JObject.Parse(File.ReadAllText(file.FullName)))); }
                catch (Newtonsoft.Json.JsonException) { }
            }
            ids.Remove(null);
            return ids;
        }

        public static HashSet<string> GetTestCasesIdsList()
        {
            LoadTestCasesInfoFiles();
            return ReadTestCasesIdsList();
        }

        /// <summary>The listing of a region folder (below the region root): its file names under "files".</summary>
        public static Dictionary<string, string[]> GetFolderListingByDirManager(string folder)
        {
            return new Dictionary<string, string[]> { { "files", Tester.GetFilesList(folder, "EXPR#GetDirRoot()").ToArray() } };
        }

        /// <summary>
        /// Names for the columns of a delimited file without a header row: Column1 to ColumnN,
        /// N being the most columns of a data record (the header and footer rows left out).
        /// </summary>
        public static IList<string> generateDelimitedHeader(DelimitedParser parser, int headerRowsCount, int footerRowsCount, string columnSeparator)
        {
            int columns = 0;
            for (int i = headerRowsCount; i < parser.RecordCount - footerRowsCount; i++)
                columns = Math.Max(columns, parser.GetRecord(i).Count);
            return Enumerable.Range(1, columns).Select(i => "Column" + i).ToList();
        }

        /// <summary>The upper-cased names of the region's test suites and plans, or of its test cases.</summary>
        public static ISet<string> GetExistingNames(bool isTestSuite)
        {
            string folder = isTestSuite ? "auto_tester/testsuitesinfo/" : "auto_tester/testcaseinfo/";
            return new HashSet<string>(Tester.GetFilesList(folder, MSGCENTER_FOLDER)
                .Where(name => name.EndsWith(".cfg")).Select(name => Path.GetFileNameWithoutExtension(name).ToUpper()));
        }
    }
}
