/*
 * Collects the remote paths of the files a published test case or test suite depends on, fetches
 * them from the region in one request, unpacks the reply into a temporary folder, then exports the
 * chosen workflows and copies them into the export folder. For a test case, the paths come from
 * its info file and its definition. For a suite, each included test case's definition is first
 * downloaded locally and parsed to find related files, datasets and matching datasets. Run reads
 * the three fields, so they must be set before it is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Xml;
using SolmeNex.DataExchange;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms;
using RegressionTool.Editors;
using RegressionTool.Editors.TestSuites;

namespace RegressionTool
{
    public static partial class Utils
    {
        private sealed partial class PublishedFilesExport
        {
            // The values the closure captured: the test's name and kind, and the workflows it exports.
            internal bool isTestCase;
            internal string testName;
            internal IEnumerable<string> workflowsNames;

            internal void Run()
            {
                List<string> files = new List<string>();
                // Relative paths taken from definitions get this prefix, while run profile paths
                // are added exactly as stored.
                string autoTesterFolder = "dynamic/msgcenter/auto_tester";
                WSWelriLorAnsw answer;
                if (isTestCase)
                {
                    var info = LoadInfoFile(testName, Components.Forms.PublishConfigurationsForms.TestEntityType.TestCase);
                    TestCaseSummary summary = new TestCaseSummary(info);
                    files.AddRange(summary.RunProfiles.Select(x => x.Path));
                    var definition = LoadTestCaseDefinitionFromPath(summary.DefinitionFilePath);
                    var relatedFiles = TestCaseDefinition.GetAllRelatedFiles(definition);
                    files.AddRange(relatedFiles.Select(x => autoTesterFolder + x));
                    files.Add($"{autoTesterFolder}/testcaseinfo/{testName}.cfg");
                }
                else
                {
                    var suiteInfo = LoadInfoFile(testName,
                        Components.Forms.PublishConfigurationsForms.TestEntityType.TestSuite);
                    TestSuiteModel suite = new TestSuiteModel(suiteInfo);
                    files.AddRange(suite.RunProfiles.Select(x => x.Path));
                    var testCaseIds = suite.IncludedTestCases.Select(x => x.ID);
                    var testCases = new List<TestCaseSummary>();
                    testCases = LoadTestCasesInfoData(testCaseIds, false)
                        .Values.ToList();
                    files.Add($"{autoTesterFolder}/testsuitesinfo/{testName}.cfg");
                    string name;
                    string remotePath;
                    string localPath;
                    Dictionary<string, string> downloads = new Dictionary<string, string>();
                    // Definitions are downloaded here only long enough to parse them; the folder
                    // is deleted afterwards.
                    DirectoryInfo definitionsFolder = GetDirectoryInfoForLocalFolder(GlobalConfigs.TempTestCaseDefinitionsFolder);
                    foreach (var testCase in testCases)
                    {
                        name = testCase.Name;
                        remotePath = autoTesterFolder + testCase.DefinitionFilePath;
                        localPath = definitionsFolder.FullName + name + ".cfg";
                        // Dictionary.Add throws ArgumentException if two test cases share the same
                        // definition path.
                        downloads.Add(remotePath, localPath);
                        files.AddRange(testCase.RunProfiles
                            .Select(x => x.Path));
                        files.Add(autoTesterFolder + "/testcaseinfo/" + name + ".cfg");
                    }

                    // All definitions are fetched in one call, before any of them is parsed.
                    DownloadFilesByList(downloads);
                    var datasetFiles = new List<string>();
                    // Every .cfg file in the folder is parsed, not only the ones listed in
                    // downloads.
                    foreach (var file in definitionsFolder.EnumerateFiles())
                    {
                        if (file.FullName.EndsWith(".cfg"))
                        {
                            string content = File.ReadAllText(file.FullName);
                            var definitionJson = JObject.Parse(content);
                            // Dataset paths are gathered separately so duplicates across test
                            // cases can be removed with Distinct before the matching lookup.
                            var related = TestCaseDefinition.GetAllRelatedFiles(definitionJson, out IEnumerable<string> datasets);
                            files.AddRange(related.Select(x => autoTesterFolder + x));
                            datasetFiles.AddRange(datasets);
                        }
                    }

                    var matchingDatasets = GetDatasetsPathsForMatchings(datasetFiles.Distinct());
                    files.AddRange(datasetFiles.Distinct().Select(x => autoTesterFolder + x));
                    files.AddRange(matchingDatasets.Distinct().Select(x => autoTesterFolder + x));
                    DeleteFolder(definitionsFolder);
                }

                // Duplicate paths, such as run profiles shared by several test cases, are not
                // removed before this request.
                answer = PerformOperationOnFilesList(files, Utils.ActionType.GETFILES);
                if (answer != null && !answer.isNegative)
                {
                    // Any existing copy of this folder is deleted first, so extraction starts
                    // empty and no earlier files mix in.
                    string tempPath = GlobalConfigs.TempFolder + "\\estar\\tpe\\";
                    DirectoryInfo tempFolder = new DirectoryInfo(AddExtendedLengthPathPrefix(tempPath));
                    if (tempFolder.Exists)
                    {
                        DeleteFolder(tempFolder);
                    }

                    // The message is Base64 text; the decoded bytes go through UnzipToBytes, and
                    // the result is read as a zip archive.
                    byte[] zipped = Convert.FromBase64String(answer.message);
                    using (MemoryStream stream =
                        new MemoryStream(SolmeNex.Core.Utils.UnzipToBytes(zipped)))
                    {
                        ZipArchive archive = new ZipArchive(stream);
                        ExtractToDirectory(archive, tempFolder);
                    }

                    // Dispatcher.Invoke runs ExportWorkflows on the UI thread and waits for it, so
                    // the workflows folder is filled before it is enumerated below.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ExportWorkflows(workflowsNames);
                    });
                    DirectoryInfo workflowsFolder = GetDirectoryInfoForLocalFolder(GlobalConfigs.TempWorkflowsFolder);
                    foreach (DirectoryInfo folder in workflowsFolder.EnumerateDirectories())
                    {
                        // Each top-level workflow folder is copied into the export folder with an
                        // empty relative prefix.
                        RecursiveCopyFiles(folder, AddExtendedLengthPathPrefix(GlobalConfigs.TempExportFolder), "");
                    }
                }
                else
                {
                    // If answer is null, the reason part of the message is empty.
                    throw new Exception("Failed export files from region. Reason: " + answer?.message);
                }
            }
        }
    }
}
