/*
 * Moves test-tool data between a back-end region and the local disk: it asks for folder listings
 * or file bundles, decodes the base64 replies, unzips them, clears the local target folders and
 * extracts the archive entries under mapped local paths. Loaders built on these read test case,
 * suite and plan configuration files (JSON .cfg) and turn them into summaries, models or workflow
 * items. Several operations delete the local destination folder before extracting into it. Most
 * failures are wrapped in a new Exception with context, but the test plan loaders report through
 * DialogService and return whatever they collected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using SolmeNex.DataExchange;

using Newtonsoft.Json.Linq;

using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors;
using RegressionTool.Editors.AdvancedTestSetEditor;
using RegressionTool.Editors.TestSuites;

using ENV = System.Environment;
using SpecialFolder = System.Environment.SpecialFolder;

namespace RegressionTool
{
	public static partial class Utils
	{
		/// <summary>
		/// Gets the listing of all sub folders and sub files from the given region folder.
		/// </summary>
		/// <exception cref="Exception"/>
		public static HashSet<string> GetFoldersListing(IEnumerable<string> foldersList)
		{
			try
			{
				HashSet<string> listing = null;
				// The request is sent before the version check below, and its answer is only used
				// once that check passes.
				WSWelriLorAnsw wsWelriLorAnsw = PerformOperationOnFilesList(foldersList, ActionType.GETFOLDERSLISTING);

				// On a back end without listing support the user is told through DialogService and
				// null is returned instead of throwing, so callers must handle a null listing.
				if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsGetFoldersListing())
				{
					DialogService.ReportException("Failed to load listing for folders from region.", "Getting listing of files is not supported by the installed version of the back-end", "");
					return null;
				}

				if (wsWelriLorAnsw != null && wsWelriLorAnsw.isNegative)
				{
					throw new Exception($"Failed to get folders listing for ({string.Join(", ", foldersList)}) folders. Reason: " + wsWelriLorAnsw.message);
				}

				// Only a base64Binary reply is decoded; any other data node leaves listing null.
				// The payload is base64 of compressed UTF-8 text with one path per line, so a
				// trailing newline adds an empty string to the set.
				if (wsWelriLorAnsw != null && !wsWelriLorAnsw.isNegative && wsWelriLorAnsw.dataNodeName == "base64Binary")
				{
					byte[] retvalNewBytes = Convert.FromBase64String(wsWelriLorAnsw.message);
					string decodedFilesList = Encoding.UTF8.GetString(SolmeNex.Core.Utils.UnzipToBytes(retvalNewBytes));
					listing = new HashSet<string>(decodedFilesList.Split('\n'));
				}

				return listing;
			}
			catch (ThreadInterruptedException ex)
			{
				// Kept separate so an interrupted thread surfaces as ThreadInterruptedException
				// rather than being wrapped by the general catch below.
				throw ex;
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to load listing for folders from region", ex);
			}
		}

		public static void ExportFolderFromRegion(string FolderName, string toFolderPath)
		{
			ExportFoldersFromRegion(new Dictionary<string, string>
			{
				{ FolderName, toFolderPath }
			});
		}

		/// <summary>
		/// Keys are region folder names and values are local destination folders; every existing
		/// destination is deleted before anything is downloaded.
		/// </summary>
		public static void ExportFoldersFromRegion(Dictionary<string, string> FoldersNames)
		{
			try
			{
				foreach (string FolderPath in FoldersNames.Values)
				{
					DirectoryInfo d = new DirectoryInfo(FolderPath);
					if (d.Exists)
					{
						DeleteFolder(d);
					}
				}
				List<SolmeNex.DataExchange.FileManager.FileInfo> result = null;
				// Dispatcher.Invoke is synchronous, so result is set by the time the loop below
				// reads it.
				Application.Current.Dispatcher.Invoke(() =>
				{
					FileManager fileManager = new FileManager();
					result = fileManager.ReadFolderByList(
						FoldersNames.Select(x => "/../" + x.Key).ToList(),
						"EisPath", "All", true);
				});
				foreach (SolmeNex.DataExchange.FileManager.FileInfo file in result)
				{
					// Substring(4) removes the four-character "/../" prefix added to each request
					// path, so the name matches a dictionary key again; a name that doesn't match
					// makes the lookup throw KeyNotFoundException.
					string folderName = file.FileName.Substring(4);

					using (MemoryStream m = new MemoryStream(file.BinaryFileData))
					{
						ZipArchive archive = new ZipArchive(m);
						foreach (ZipArchiveEntry entry in archive.Entries)
						{
							// Entries with an empty Name are directory entries; they are skipped
							// and folders are created on demand from file paths instead.
							if (entry.Name.Length > 0)
							{
								// The relative path is the text after the first occurrence of the
								// folder name plus one separator. Example: folder
								// "auto_tester/testsuitesinfo/" in entry
								// "x/auto_tester/testsuitesinfo/a.cfg" is found at 2, trimmed
								// length is 26, so the substring starts at 29 and yields "a.cfg".
								string extractPath = CombineEntryExtractPath(
									FoldersNames[folderName],
									entry.FullName.Substring(entry.FullName.IndexOf(folderName) + folderName.TrimEnd('/').Length + 1));

								var filePath = Path.GetDirectoryName(extractPath);
								if (!Directory.Exists(filePath)) Directory.CreateDirectory(filePath);

								// ExtractToFile without an overwrite flag throws IOException if
								// the file already exists, so this relies on the destination
								// having been cleared earlier.
								entry.ExtractToFile(extractPath);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Only the original message text is carried into the new exception; the inner
				// exception is not attached.
				throw new Exception("Failed to load from the region. Reason: " + ex.Message);
			}
		}


		/// <summary>
		/// Same extraction as ExportFoldersFromRegion, but it runs FileManager on the calling
		/// thread, downloads before deleting the local folders, and uses the token only to cancel
		/// those deletions.
		/// </summary>
		public static void ExportFoldersFromRegionSync(Dictionary<string, string> FoldersNames, CancellationToken ct)
		{
			try
			{
				List<SolmeNex.DataExchange.FileManager.FileInfo> result = null;
				FileManager fileManager = new FileManager();
				result = fileManager.ReadFolderByListSync(
					FoldersNames.Select(x => "/../" + x.Key).ToList(),
					"EisPath", "All");

				foreach (string FolderPath in FoldersNames.Values)
				{
					DirectoryInfo d = new DirectoryInfo(FolderPath);
					if (d.Exists)
					{
						DeleteFolder(d, ct);
					}
				}
				foreach (SolmeNex.DataExchange.FileManager.FileInfo file in result)
				{
					string folderName = file.FileName.Substring(4);

					using (MemoryStream m = new MemoryStream(file.BinaryFileData))
					{
						ZipArchive archive = new ZipArchive(m);
						foreach (ZipArchiveEntry entry in archive.Entries)
						{
							if (entry.Name.Length > 0)
							{
								string extractPath = CombineEntryExtractPath(
									FoldersNames[folderName],
									entry.FullName.Substring(entry.FullName.IndexOf(folderName) + folderName.TrimEnd('/').Length + 1));

								var filePath = Path.GetDirectoryName(extractPath);
								if (!Directory.Exists(filePath)) Directory.CreateDirectory(filePath);

								entry.ExtractToFile(extractPath);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to load from the region. Reason: " + ex.Message);
			}
		}

		/// <summary>
		/// Turns an entry path into a local path under baseFolder and rejects rooted paths and any
		/// segment made only of dots that contains "..", throwing IOException. Example: "sub/a.cfg"
		/// under "C:\t\" becomes "C:\t\sub\a.cfg", while "../a.cfg" throws; "a..b" passes because
		/// trimming leaves letters.
		/// </summary>
		private static string CombineEntryExtractPath(string baseFolder, string entryRelativePath)
		{
			string relativePath = entryRelativePath.Replace("/", "\\");
			if (Path.IsPathRooted(relativePath)
				|| relativePath.Split('\\').Any(segment => segment.Contains("..") && segment.Trim(' ', '.').Length == 0))
			{
				throw new IOException($"Archive entry ({entryRelativePath}) points outside of the target folder.");
			}
			return Path.Combine(baseFolder, relativePath).Replace("/", "\\");
		}

		/// <summary>
		/// Keys are region paths and values are local folders. Newer back ends take one request
		/// with a wildcard pattern per path, and older ones go through ExportFoldersFromRegionSync.
		/// Cancellation is checked between the major steps.
		/// </summary>
		public static void LoadFoldersFromRegion(Dictionary<string, string> paths, CancellationToken ct)
		{
			try
			{
				if (ct.IsCancellationRequested) return;
				if (GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsSeparatePathsListForGetFiles())
				{
					// SaveTempFile runs concurrently for each region key and is skipped once
					// cancellation is requested; Parallel.ForEach blocks until all calls finish,
					// so they complete before the files request.
					Parallel.ForEach(paths.Keys, (regionFolder) =>
					{
						if (!ct.IsCancellationRequested)
						{
							SaveTempFile(regionFolder, "EXPR#GetDirRoot()");
						}
					});

					List<string> pathsList = new List<string>();
					List<string> fileTypesList = new List<string>();
					foreach (string path in paths.Keys.Select(x => x.Replace("\\", "/")))
					{
						var tmpPath = path;
						if (tmpPath.EndsWith("/"))
						{
							tmpPath = tmpPath + "*";
						}
						else
						{
							tmpPath = tmpPath + "/*";
						}
						fileTypesList.Add(tmpPath);
						pathsList.Add(path);
					}
					WSWelriLorAnsw wsWelriLorAnsw = PerformOperationOnFilesList(pathsList, fileTypesList, ActionType.GETFILES);
					// A null or negative reply leaves the local folders untouched and the method
					// returns without error.
					if (wsWelriLorAnsw != null && !wsWelriLorAnsw.isNegative)
					{
						foreach (string folder in paths.Values)
						{
							DirectoryInfo d = new DirectoryInfo(AddExtendedLengthPathPrefix(folder));
							DeleteFolder(d, ct);
						}
						byte[] retvalNewBytes = Convert.FromBase64String(wsWelriLorAnsw.message);
						// The whole decoded reply is held in memory as one zip, and
						// ExtractToDirectory maps its entries onto the local folders given in
						// paths.
						using (MemoryStream m = new MemoryStream(SolmeNex.Core.Utils.UnzipToBytes(retvalNewBytes)))
						{
							ZipArchive archive = new ZipArchive(m);
							if (ct.IsCancellationRequested) return;
							ExtractToDirectory(archive, paths);
						}
					}
				}
				else
				{
					// On older back ends the local folders are deleted before the download.
					foreach (string folder in paths.Values)
					{
						DirectoryInfo d = new DirectoryInfo(AddExtendedLengthPathPrefix(folder));
						DeleteFolder(d, ct);
					}
					var pathForSync = new Dictionary<string, string>();
					foreach (var path in paths)
					{
						var pathKey = path.Key;
						// The "dynamic/msgcenter/" prefix is stripped because the sync export
						// builds its own "/../" request path from the key. Example:
						// "dynamic/msgcenter/auto_tester/x/" becomes "auto_tester/x/". Keys that
						// strip to the same value keep the last local folder.
						if (pathKey.StartsWith("dynamic/msgcenter/")) { pathKey = pathKey.Substring("dynamic/msgcenter/".Length); }

						pathForSync[pathKey] = path.Value;
					}
					if (ct.IsCancellationRequested) return;
					ExportFoldersFromRegionSync(pathForSync, ct);
				}
			}
			catch (Exception ex)
			{
				throw new Exception($"Failed to export folders from region", ex);
			}
		}

		public static JObject LoadInfoFile(string name, TestEntityType type)
		{
			try
			{
				string fileName = name + ".cfg";

				string folder;
				// Test cases and test plans have their own folders; test suites and any other type
				// read from testsuitesinfo.
				switch (type)
				{
					case TestEntityType.TestCase:
						folder = "testcaseinfo";
						break;
					case TestEntityType.TestPlan:
						folder = "testplandefs";
						break;
					default:
						folder = "testsuitesinfo";
						break;
				}

				// The listing is checked first so a missing file gives a clear "not found" error
				// instead of a failed read.
				var listing = DownloadFolderListing("dynamic/msgcenter/auto_tester/", folder, false);

				if (!listing.Contains(fileName))
				{
					throw new Exception(fileName + " file info not found.");
				}

				string configText = ReadFileFromRegion("dynamic/msgcenter/auto_tester/" + folder + "/" + fileName, false);
				return JObject.Parse(configText);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to load info file. Reason: " + ex.Message, ex);
			}
		}

		public static JObject LoadInfoFile(IEditorWindow editorWindow)
		{
			// Any editor that is not a test case window is treated as a test suite.
			var isTestCaseWindow = editorWindow is IEditorTestCaseWindow;
			return LoadInfoFile(editorWindow.CurrentName, isTestCaseWindow ? TestEntityType.TestCase : TestEntityType.TestSuite);
		}

		public static JObject LoadTestCaseDefinition(string testCaseName)
		{
			try
			{
				JObject config= LoadInfoFile(testCaseName, TestEntityType.TestCase);
				// A missing testCaseDefinitionFile key gives a null path, which
				// LoadTestCaseDefinitionFromPath rejects with its own message.
				var definitionFilePath = (string)config?["testCaseDefinitionFile"];

				return LoadTestCaseDefinitionFromPath(definitionFilePath);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to load test case definition for test case (" + testCaseName + "). Reason: " + ex.Message, ex);
			}
		}

		public static JObject LoadTestCaseDefinitionFromPath(string definitionFilePath)
		{
			if (string.IsNullOrEmpty(definitionFilePath))
			{
				throw new Exception("Definition file path can not be empty.");
			}

			// The path is appended without a separator, so it is expected to begin with "/".
			// Example: "/x/a.cfg" becomes "dynamic/msgcenter/auto_tester/x/a.cfg".
			string configText = ReadFileFromRegion("dynamic/msgcenter/auto_tester" + definitionFilePath, false);

			return JObject.Parse(configText);
		}

		public static FileInfo CreateArchiveFromDirectory(string directoryPath, string archiveFullName)
		{
			try
			{
				DirectoryInfo directory = GetDirectoryInfoForLocalFolder(directoryPath);

				using (FileStream zipToOpen = new FileStream(archiveFullName, FileMode.Create))
				{
					// The lambda is declared as null first so its body can call itself for
					// subdirectories.
					Action<DirectoryInfo, ZipArchive> saveAllEntries = null;
					saveAllEntries = (folder, archive) =>
					{
						foreach (FileInfo file in folder.EnumerateFiles())
						{
							string pathToArchive = file.FullName.Replace('\\', '/');
							// Entry names keep the archived directory's own name as their root.
							// Example: directory "C:\data\suite" gives search start 13 - 5 = 8;
							// the last '/' at or before 8 in "C:/data/suite/a.txt" is at 7, so the
							// entry is "suite/a.txt".
							int startIndex = pathToArchive.LastIndexOf('/', directory.FullName.Length - directory.Name.Length);

							string entryName = pathToArchive.Substring(startIndex + 1);

							archive.CreateEntryFromFile(file.FullName, entryName);
						}
						foreach (DirectoryInfo subDirectory in folder.EnumerateDirectories())
						{
							saveAllEntries(subDirectory, archive);
						}
					};

					// leaveOpen lets the outer using own the FileStream, and disposing the archive
					// first writes the central directory before the stream closes.
					using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create, leaveOpen: true))
					{
						saveAllEntries(directory, archive);
					}
				}
				// The FileInfo is created after both streams are closed, so it reflects the
				// finished archive.
				FileInfo info = new FileInfo(archiveFullName);

				return info;
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to create zip archive from folder. Reason " + ex.Message, ex);
			}
		}

		public static Dictionary<string, TestCaseSummary> LoadAllAvailableTestCasesData()
		{
			Dictionary<string, TestCaseSummary> data = new Dictionary<string, TestCaseSummary>();

			try
			{
				// Fills the local temp info folder that the loop below reads.
				LoadTestCasesInfoFiles();

				foreach (FileInfo file in new DirectoryInfo(GlobalConfigs.TempTestCaseInfoFolder).EnumerateFiles())
				{
					if (file.Name.EndsWith(".cfg"))
					{
						string text = File.ReadAllText(file.FullName);

						JObject config;
						try
						{
							config = JObject.Parse(text);
						}
						catch
						{
							//invalid json file
							continue;
						}

						string testCaseID = TestCaseInfo.ReadTestCaseId(config);
						if (string.IsNullOrEmpty(testCaseID))
						{
							continue;
						}

						// A test case id that appears in more than one file keeps the summary from
						// the file enumerated last.
						data[testCaseID] = new TestCaseSummary(config);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to load available test cases data. Reason " + ex.Message, ex);
			}

			return data;
		}

		public static Dictionary<string, TestCaseSummary> LoadTestCasesInfoDataForSuite(string name, bool ignoreMissingTestCases = false)
		{
			var config = LoadInfoFile(name, TestEntityType.TestSuite);
			IEnumerable<string> testCaseIDs = TestSuiteInfo.ReadTestCaseIds(config);
			return LoadTestCasesInfoData(testCaseIDs, ignoreMissingTestCases);
		}
		public static Dictionary<string, TestCaseSummary> LoadTestCasesInfoData(IEnumerable<string> testCaseIds, bool ignoreMissingTestCases = false)
		{
			var data = new Dictionary<string, TestCaseSummary>();
			// An empty id list returns at once without downloading anything; otherwise the ids are
			// enumerated a second time in the loop below.
			if (testCaseIds.Count() == 0)
			{
				return data;
			}
			Dictionary<string, TestCaseSummary> allTestCasesData = LoadAllAvailableTestCasesData();

			foreach (string testCaseID in testCaseIds)
			{
				if (allTestCasesData.ContainsKey(testCaseID))
				{
					data[testCaseID] = allTestCasesData[testCaseID];
				}
				else if (!ignoreMissingTestCases)
				{
					// A missing id aborts the whole load unless ignoreMissingTestCases is set, in
					// which case it is just left out.
					throw new Exception($"Available test cases doesnt contain test case from suite with id ({testCaseID}).");
				}
			}

			return data;
		}

		public static IEnumerable<WorkflowItem> GetExportConfigurationsForTestSuite(IEditorWindow editorWindow)
		{
			List<WorkflowItem> data = new List<WorkflowItem>();

			// Only TestSuiteEditor windows produce items; any other editor gets an empty list.
			if (editorWindow is TestSuiteEditor)
			{
				Dictionary<string, string> dataFromApi = new Dictionary<string, string>();
				List<TestCaseSummary> testCases = (editorWindow as TestSuiteEditor).GetModel().IncludedTestCases.ToList();

				string TempTestCaseDefinitionsFolderExtended = AddExtendedLengthPathPrefix(GlobalConfigs.TempTestCaseDefinitionsFolder);
				// The temp definitions folder is cleared first so only definitions from this suite
				// are read afterward.
				if (Directory.Exists(TempTestCaseDefinitionsFolderExtended))
				{
					DeleteFolder(TempTestCaseDefinitionsFolderExtended);
				}

				DirectoryInfo d = GetDirectoryInfoForLocalFolder(GlobalConfigs.TempTestCaseDefinitionsFolder);
				foreach (TestCaseSummary testCase in testCases)
				{
					var regionPath = "dynamic/msgcenter/auto_tester" + testCase.DefinitionFilePath;
					var localPath = d.FullName + testCase.Name + ".cfg";
					// Dictionary.Add throws ArgumentException if two included test cases share a
					// definition path.
					dataFromApi.Add(regionPath, localPath);
				}
				DownloadFilesByList(dataFromApi);


				foreach (FileInfo file in d.EnumerateFiles())
				{
					if (file.FullName.EndsWith(".cfg"))
					{
						string text = File.ReadAllText(file.FullName);

						JObject config = JObject.Parse(text);

						string testCaseName = TestCaseDefinition.ReadTestCaseName(config);
						InfoItem infoItem = new InfoItem(testCaseName);


						IEnumerable<WorkflowItem> testCaseConfigurations = TestCaseDefinition.ReadExportConfigurations(config);

						WorkflowItem existingConfig = null;

						// Configurations are merged by Name across test cases. Example: "X"
						// checked in case A and unchecked in case B gives one item "X" with
						// IsChecked true and InfoItems [A, B]; the first occurrence has its own
						// InfoItems replaced by its test case.
						foreach (WorkflowItem item in testCaseConfigurations)
						{
							if (data.Any(x => x.Name == item.Name))
							{
								existingConfig = data.First(x => x.Name == item.Name);
								existingConfig.IsChecked |= item.IsChecked;
								existingConfig.InfoItems.Add(infoItem);
								continue;
							}

							item.InfoItems.Clear();
							item.InfoItems.Add(infoItem);

							data.Add(item);
						}
					}
				}
			}

			return data;
		}

		public static IEnumerable<WorkflowItem> GetExportConfigurations(IEditorWindow editorWindow)
		{
			IEnumerable<WorkflowItem> data;

			// Test case windows supply their workflow items directly.
			if (editorWindow is IEditorTestCaseWindow)
			{
				data = (editorWindow as IEditorTestCaseWindow).GetWorkflowItems();
			}
			else
			{
				data = GetExportConfigurationsForTestSuite(editorWindow);
			}
			return data;
		}

		public static List<TestSuiteSummary> LoadAllAvailableTestPlans()
		{
			List<TestSuiteSummary> data = new List<TestSuiteSummary>();

			try
			{
				// The local cache folder is deleted and exported again from the region on every
				// call.
				var folderName = ENV.GetFolderPath(SpecialFolder.LocalApplicationData) + "\\eis\\regression_tool\\tmp\\testsuitesinfo\\";
				folderName = AddExtendedLengthPathPrefix(folderName);
				DirectoryInfo fileNameFolder = new DirectoryInfo(folderName);
				if (fileNameFolder.Exists)
				{
					DeleteFolder(fileNameFolder);
				}

				ExportFolderFromRegion("auto_tester/testsuitesinfo/", folderName);
				foreach (FileInfo file in new DirectoryInfo(folderName).EnumerateFiles())
				{
					if (file.Name.ToString().EndsWith(".cfg"))
					{
						string text = File.ReadAllText(file.FullName);
						JObject config;

						try
						{
							config = JObject.Parse(text);
						}
						catch
						{
							// invalid json file
							continue;
						}

						// Files without an id are skipped; only those whose class is "TestPlan"
						// become summaries.
						if ((string)config["id"] == null)
						{
							continue;
						}

						if ((string)config["class"] == "TestPlan")
						{
							TestSuiteSummary wo = new TestSuiteSummary()
							{
								ID = (string)config["id"],
								Description = (string)config["description"],
								Type = TestSuiteTypeEnum.TestPlan
							};

							ISourceControlLink sc = null;
							IDataFilesStorageLink df = null;
							JiraLink jl = null;

							TestSuiteInfo.ReadExternalLinks(config, out jl, out sc, out df);

							wo.UserID = TestSuiteInfo.ReadLastModifiedUser(config);
							wo.DateModified = TestSuiteInfo.ReadLastModifiedDate(config);
							wo.SourceControlLink = sc;
							wo.DataFilesStorageLink = df;
							wo.JiraLink = jl;

							// A plan with no testCases key is dropped even though its summary was
							// already built.
							if (config["testCases"] == null)
							{
								continue;
							}

							// If testCases exists but is not an array, the plan is still added,
							// without TestCasesIncluded being set.
							if (config["testCases"] is JArray testCasesArray)
							{
								ObservableCollection<TestCaseSummary> testcases = new ObservableCollection<TestCaseSummary>();
								// Each element is cast to JObject; a non-object element throws,
								// which ends the whole load in the outer catch.
								foreach (JObject testCase in testCasesArray)
								{
									string testcaseid = (string)testCase["testCaseId"];
									if (string.IsNullOrEmpty(testcaseid))
									{
										continue;
									}
									testcases.Add(new TestCaseSummary() { ID = testcaseid });
								}
								wo.TestCasesIncluded = testcases;
							}
							data.Add(wo);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are shown to the user and the plans collected before the failure are
				// still returned.
				DialogService.ReportException("Failed to load list of available test plans", ex);
			}

			return data;
		}

		/// <summary>
		/// Parallel version of the plan load: each .cfg file with class "TestPlan" becomes a
		/// TestSuiteModel, any per-file failure is skipped silently, and ConcurrentBag does not
		/// keep file order.
		/// </summary>
		public static IEnumerable<TestSuiteModel> LoadAvailableTestPlansNew()
		{
			var testPlans = new ConcurrentBag<TestSuiteModel>();
			try
			{
				var folderName = ENV.GetFolderPath(SpecialFolder.LocalApplicationData) + "\\eis\\regression_tool\\tmp\\testsuitesinfo\\";
				folderName = AddExtendedLengthPathPrefix(folderName);
				DirectoryInfo fileNameFolder = new DirectoryInfo(folderName);
				if (fileNameFolder.Exists)
				{
					DeleteFolder(fileNameFolder);
				}

				ExportFolderFromRegion("auto_tester/testsuitesinfo/", folderName);


				Parallel.ForEach(new DirectoryInfo(folderName).EnumerateFiles("*.cfg"), (fileInfo) =>
				{
					try
					{
						string text = File.ReadAllText(fileInfo.FullName);
						JObject config = JObject.Parse(text);

						if ((string)config["class"] == "TestPlan")
						{
							testPlans.Add(new TestSuiteModel(config));
						}
					}
					catch
					{
					}
				});
			}
			catch (Exception ex)
			{
				DialogService.ReportException("Failed to load list of available test plans", ex);
			}
			return testPlans;
		}

		public static WSWelriLorAnsw GetListofRunsWSWelriLorAnsw(IEnumerable<String> correlationIDs)
		{
			var replaceblePart = "";
			WSWelriLorAnsw wSWelriLorAnsw = null;

			Dictionary<string, string> requestData = new Dictionary<string, string>();
			requestData.Add("Action", ActionType.LISTRUNS.ToString());

			// Correlation ids are joined with commas and sent only when the result isn't blank, so
			// null or empty input requests runs without that filter.
			if (correlationIDs != null)
			{
				string corelationIds = String.Join(",", correlationIDs);
				if (!string.IsNullOrEmpty(corelationIds.Trim()))
				{
					requestData.Add("RunCorrelationID", corelationIds);
				}
			}

			// .Result blocks the calling thread until the web request completes.
			wSWelriLorAnsw = SolmeNex.DataExchange.WSWelriLor.WSRequest(
							null,
							SolmeNex.DataExchange.WSWelriLor.GenerateWelriLorRequestText("http://www.elderen.com/eagle_autotester_utils", requestData, out replaceblePart),
							"base64Binary").Result;

			return wSWelriLorAnsw;
		}
		public static JArray GetListOfRuns(IEnumerable<String> correlationIDs)
		{
			WSWelriLorAnsw wSWelriLorAnsw = GetListofRunsWSWelriLorAnsw(correlationIDs);

			// A negative answer raises its message as the error; otherwise the message is base64
			// of compressed UTF-8 JSON holding an array of runs.
			if (wSWelriLorAnsw.isNegative)
			{
				throw new Exception(wSWelriLorAnsw.message);
			}

			byte[] runListDataInBytes = Convert.FromBase64String(wSWelriLorAnsw.message);
			return JArray.Parse(Encoding.UTF8.GetString(SolmeNex.Core.Utils.UnzipToBytes(runListDataInBytes)));
		}

		private static string GetRequestInterfacesList()
		{
			// One fresh id serves as the message id, the correlation id and the business task id
			// suffix, so each call builds a distinct request.
			string correlationId = SolmeNex.Core.Utils.GenerateUID();

			string operations = @"<soc:Envelope xmlns:soc=""http://schemas.xmlsoap.org/soap/envelope/""><soc:Body xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><runTaskRequest xmlns=""http://www.elderen.com/2011/wsdl/WelriLor-2-0""><WelriLor xmlns=""http://www.elderen.com/2011/WelriLor-2-0"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:type=""RunTaskRequestSync"" welrilorVersion=""2-0"" xsi:schemaLocation=""http://www.elderen.com/2011/WelriLor-2-0 welrilor-main-2-0.xsd"" welrilorType=""RunTaskRequestSync""><header>" +
				"    <messageId>" + correlationId + "</messageId><sentBy>http://www.elderen.com</sentBy><sendTo>http://www.elderen.com/eagle_default_ruleservice</sendTo></header><taskIdentifier><correlationId>" + correlationId + "</correlationId> <businessTaskId>EBS_GET_MASHUPS_" + correlationId + @"</businessTaskId></taskIdentifier><taskTypeEnum>NEW</taskTypeEnum><synchronousExecution>yes</synchronousExecution><taskParameters>" +
				"    <taskParameter>       <name>ActionType</name>        <dataType>S</dataType>        <value>EXECUTE</value>    </taskParameter>" +
				"    <taskParameter>        <name>REST</name>        <dataType>S</dataType>        <value>GET /eagle/v2/ebs</value>    </taskParameter>" +
			 @"</taskParameters></WelriLor></runTaskRequest></soc:Body></soc:Envelope>";

			return operations;
		}
	}
}
