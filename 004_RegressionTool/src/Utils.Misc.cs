/*
 * Groups assorted helpers of the static Utils class. They export workflows into a temporary folder
 * and can copy them to a chosen save folder, copy folder trees with cancellation, and resolve
 * dataset and run-profile paths on the region. They also read endpoint configuration with custom
 * overrides, parse timestamped log lines and list SOAP operations per port type, along with small
 * encoding, version and file-state helpers. Several methods share GlobalConfigs for the temporary
 * workflow folder and the current region dialog, and the save-folder export must run the temporary
 * export first because it then copies and deletes that folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Eagle.Core.Security;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using SolmeNex.Export;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Helpers;
using IOPath = System.IO.Path;

namespace RegressionTool
{
	public static partial class Utils
	{
		/// <summary>
		/// Seeded from the current clock ticks cast to int, so each process start gets a different
		/// sequence.
		/// </summary>
		private static Random RANDOM = new Random((int)DateTime.Now.Ticks);

		/// <summary>
		/// Drops null or empty names and appends the .ejmsln extension. When at least one name
		/// remains, it wipes and recreates the temporary workflows folder and passes the whole list
		/// to one multi-export call. Returns true even when nothing was left to export, and any
		/// failure is rethrown wrapped with its message.
		/// </summary>
		public static bool ExportWorkflows(IEnumerable<string> workflowNames)
		{
			try
			{
				List<string> workflows = workflowNames
					.Where(workflowName => !string.IsNullOrEmpty(workflowName))
					.Select(workflowName => workflowName + ".ejmsln")
					.ToList();
				if (workflows.Count > 0)
				{
					DirectoryInfo workflowsFolderInfo = GetDirectoryInfoForLocalFolder(GlobalConfigs.TempWorkflowsFolder);
					if (workflowsFolderInfo.Exists)
					{
						// The recursive delete removes output of an earlier export, so the folder
						// holds only this export's files.
						Directory.Delete(GlobalConfigs.TempWorkflowsFolder, true);
					}
					workflowsFolderInfo.Create();

					SolutionExport solutionExport = new SolutionExport();
					solutionExport.ProcessManualMultiExport(workflows.ToArray(), GlobalConfigs.TempWorkflowsFolder, 
						"Main_Package", string.Empty, true, true, true, DialogService.GetActiveWindow());
				}
				return true;
			}
			catch (Exception ex) 
			{
				throw new Exception("Failed to export workflows. Reason: " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Only items whose IsChecked is set are exported, by name.
		/// </summary>
		public static bool ExportWorkflows(IEnumerable<WorkflowItem> workflowItems)
		{
			return ExportWorkflows(workflowItems
					.Where(x => x.IsChecked)
					.Select(x => x.Name));
		}

		/// <summary>
		/// The destination is saveFolderPath plus "workflows" and a separator. The extended-length
		/// prefix is added through AddExtendedLengthPathPrefix only when the path does not already
		/// start with \\?\. When it already has the prefix, plain concatenation is used, so the
		/// path needs a trailing separator for the workflows folder to sit inside it.
		/// </summary>
		public static bool ExportWorkflows(IEnumerable<string> workflowNames, string saveFolderPath)
		{
			string destinationWorkflowsFolder = (saveFolderPath.StartsWith("\\\\?\\") ? saveFolderPath : AddExtendedLengthPathPrefix(saveFolderPath)) + "workflows" + IOPath.DirectorySeparatorChar;
			string sourceWorkflowsFolder = AddExtendedLengthPathPrefix(GlobalConfigs.TempWorkflowsFolder);
			// The return value is ignored because this overload either succeeds or throws. The
			// temporary folder it fills is then copied and deleted, so only the copy under
			// saveFolderPath remains.
			ExportWorkflows(workflowNames);
			DirectoryCopy(sourceWorkflowsFolder, destinationWorkflowsFolder, copySubDirs: true);
			Directory.Delete(sourceWorkflowsFolder, true);
			return true;
		}

		/// <summary>
		/// Same filtering as the single-argument overload: checked items only, by name.
		/// </summary>
		public static bool ExportWorkflows(IEnumerable<WorkflowItem> workflowItems, string saveFolderPath)
		{
			return ExportWorkflows(workflowItems
					.Where(x => x.IsChecked)
					.Select(x => x.Name), saveFolderPath);
		}

		/// <summary>
		/// Passing CancellationToken.None means this copy can't be cancelled.
		/// </summary>
		public static void RecursiveCopyFiles(DirectoryInfo sourceFolder, string targetFolderPath, string subFolderPath = "")
		{
			var ct = CancellationToken.None;
			RecursiveCopyFiles(sourceFolder, targetFolderPath, ct, subFolderPath);
		}

		/// <summary>
		/// Copies the files of sourceFolder into targetFolderPath/subFolderPath, then recurses into
		/// each subfolder with subFolderPath extended by its name and a separator, so
		/// source\a\x.txt lands at target\a\x.txt. Existing files are overwritten. Cancellation is
		/// checked before each file and each subfolder and returns quietly, which leaves a partial
		/// copy. A failed file copy stops the walk with an exception naming that file.
		/// </summary>
		public static void RecursiveCopyFiles(DirectoryInfo sourceFolder, string targetFolderPath, CancellationToken ct, string subFolderPath = "")
		{
			foreach (var file in sourceFolder.EnumerateFiles())
			{
				try
				{
					if (ct.IsCancellationRequested)
						return;
					GetDirectoryInfoForLocalFolder(IOPath.Combine(targetFolderPath, subFolderPath));
					file.CopyTo(IOPath.Combine(targetFolderPath, subFolderPath, file.Name), true);
				}
				catch (Exception ex)
				{
					throw new Exception($"Failed to copy file ({file.FullName}). Reason: {ex.Message}", ex);
				}
			}

			foreach (var folder in sourceFolder.EnumerateDirectories())
			{
				if (ct.IsCancellationRequested)
					return;
				RecursiveCopyFiles(folder, targetFolderPath, ct, subFolderPath + folder.Name + IOPath.DirectorySeparatorChar);
			}
		}

		/// <summary>
		/// Reads every named matching definition in one background batch. It collects the left and
		/// right dataset definition paths that aren't already among the core datasets. Paths take
		/// the form /datasetdefs/&lt;FORMAT upper-cased&gt;/&lt;dataset&gt;.json, so format "csv"
		/// and leftDataset "trades" give /datasetdefs/CSV/trades.json. An empty input returns an
		/// empty list without reading anything.
		/// </summary>
		public static IEnumerable<string> GetDatasetsPathsForMatchings(IEnumerable<string> matchingDefinitions)
		{
			try
			{
				var dsPathsList = new List<string>();
				var currentDatasets = GetCoreDatasets();
				// Count() enumerates the input once here and again in the loop below.
				if (matchingDefinitions.Count() != 0)
				{
					var matchingDefsPathList = new List<string>();
					foreach (var matchingDef in matchingDefinitions)
					{
						// The extension and the folder are added only when missing, so "fx" and
						// "/matchingdefs/fx.json" both become /auto_tester/matchingdefs/fx.json.
						string tmpMatchingDef = matchingDef.EndsWith(".json") ? matchingDef : matchingDef + ".json";
						tmpMatchingDef = tmpMatchingDef.StartsWith("/matchingdefs/") ? tmpMatchingDef : "/matchingdefs/" + tmpMatchingDef;
						matchingDefsPathList.Add("/auto_tester" + tmpMatchingDef);
					}
					var matchingDefFileInfoList = matchingDefsPathList.Select(matchingPath => new FileManager.FileInfo { FileName = matchingPath }).ToList();
					var fileManager = new FileManager();

					var mdFileInfoList = fileManager.ReadByListBackgroundSilent(matchingDefFileInfoList, FileManager.ProcessMode.AUTO, 600000);
					foreach (var md in mdFileInfoList)
					{
						var mdContent = md.FileData;
						// Definitions that came back empty are skipped rather than parsed.
						if (string.IsNullOrEmpty(mdContent))
						{
							continue;
						}

						Newtonsoft.Json.Linq.JObject mdJson = Newtonsoft.Json.Linq.JObject.Parse(mdContent);
						// A missing "format" key makes the indexer return null and ToString throw,
						// which surfaces through the outer catch.
						string format = mdJson["format"].ToString().ToUpper();

						string leftDs = mdJson["leftDataset"].ToString();
						string leftDataset = "/datasetdefs/" + format + "/" + leftDs + ".json";
						string prefix = "dynamic/msgcenter/auto_tester";
						// The core dataset list holds region-prefixed paths, so the prefix is used
						// only for this lookup and the returned path stays short.
						if (!currentDatasets.Contains(prefix + leftDataset))
						{
							dsPathsList.Add(leftDataset);
						}

						string rightDs = mdJson["rightDataset"].ToString();
						string rightDataset = "/datasetdefs/" + format + "/" + rightDs + ".json";
						// The right dataset is skipped when it names the same dataset as the left,
						// so one definition can't add the same path twice. Duplicates across
						// different definitions are still kept.
						if (!leftDs.Equals(rightDs) && !currentDatasets.Contains(prefix + rightDataset))
						{
							dsPathsList.Add(rightDataset);
						}
					}
				}
				return dsPathsList;
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to read matching definition files. Reason: " + ex.Message, ex);
			}
		}
		
		public static IEnumerable<string> GetRunProfilesPaths(string testCaseName)
		{
			try
			{
				var profilesPath = "auto_tester/" + testCaseName + "/runprofiles";
				SaveTempFile(profilesPath, "EXPR#GetDirRoot() + 'dynamic/msgcenter/'");

				var filenamesList = DownloadFolderListing("EXPR#GetDirRoot() + 'dynamic/msgcenter/'", profilesPath, false);
				return filenamesList.Select(x => "/" + testCaseName + "/runprofiles/" + x);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to get run profiles paths for test case (" + testCaseName + "). Reason: " + ex.Message);
			}
		}

		/// <summary>
		/// Each call builds a new collection, so views bound to one never see edits made to
		/// another. The "-" values stand for metrics not yet computed.
		/// </summary>
		public static ObservableCollection<SumParameter> GetEmptyExcStatusMetricsView()
		{
			ObservableCollection<SumParameter> emptyCollection = new ObservableCollection<SumParameter>();
			emptyCollection.Add(new SumParameter("Resolved", "-"));
			emptyCollection.Add(new SumParameter("Ignore", "-"));
			emptyCollection.Add(new SumParameter("Known Issue", "-"));
			emptyCollection.Add(new SumParameter("Triage", "-"));
			emptyCollection.Add(new SumParameter("Not Reviewed", "-"));
			return emptyCollection;
		}
		public static ObservableCollection<SumParameter> GetEmptyAprStatusMetricsView()
		{
			ObservableCollection<SumParameter> emptyCollection = new ObservableCollection<SumParameter>();
			emptyCollection.Add(new SumParameter("Approved Records", "-"));
			emptyCollection.Add(new SumParameter("Unapproved Records", "-"));
			emptyCollection.Add(new SumParameter("Total", "-"));
			emptyCollection.Add(new SumParameter("Percentage Approved", "-"));
			return emptyCollection;
		}
		public static ObservableCollection<SumParameter> GetEmptyCommentsStatusView()
		{
			ObservableCollection<SumParameter> emptyCollection = new ObservableCollection<SumParameter>();
			emptyCollection.Add(new SumParameter("Records Commented", "-"));
			emptyCollection.Add(new SumParameter("Records Uncommented", "-"));
			emptyCollection.Add(new SumParameter("Total", "-"));
			emptyCollection.Add(new SumParameter("Percentage Commented", "-"));
			return emptyCollection;
		}

		/// <summary>
		/// Reads the base endpoint file, then overlays the custom file tag by tag. A custom entry
		/// with an existing tag replaces its description, and new tags are added. Any failure
		/// reading or parsing the custom file is ignored and leaves the base result. A failure on
		/// the base file is rethrown with its message on a new line.
		/// </summary>
		public static Dictionary<string, string> ReadEndpointsConfig()
		{
			try
			{
				var configDataStr = ReadFileFromRegion("dynamic/msgcenter/auto_tester/cfg/endpoints/endpoints_configurations.inc", false);
				Dictionary<string, string> endpointCfgs = ParseEndpointsConfig(configDataStr);

				try
				{
					configDataStr = ReadFileFromRegion("dynamic/msgcenter/auto_tester/cfg/endpoints/endpoints_configurations_custom.inc", false);
					var customEndpointGroups = ParseEndpointsConfig(configDataStr);

					foreach (KeyValuePair<string, string> entry in customEndpointGroups)
					{
						endpointCfgs[entry.Key] = entry.Value;
					}
				}
				catch
				{ }

				return endpointCfgs;
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to read available endpoints. Reason: " + Environment.NewLine + ex.Message, ex);
			}
		}

		/// <summary>
		/// Wraps the content in a &lt;root&gt; element so text with several top-level elements
		/// still parses as one document. Each COL maps its TAG to its USERDESCRIPTION, or to the
		/// tag itself when there is no description. A COL without TAG is skipped, and a repeated
		/// tag keeps the last value.
		/// </summary>
		private static Dictionary<string, string> ParseEndpointsConfig(string configData)
		{
			var endpointCfgs = new Dictionary<string, string>();
			string root = "<root>" + configData + "</root>";
			XDocument xml = XDocument.Parse(root);

			foreach (var endpointCfg in xml.Descendants("COL"))
			{
				try
				{
					string tag = endpointCfg.Attribute("TAG").Value;
					string description = endpointCfg.Attribute("USERDESCRIPTION")?.Value;
					endpointCfgs[tag] = description ?? tag;
				}
				catch
				{ }
			}

			return endpointCfgs;
		}

		/// <summary>
		/// Lowercase element names, matched case-sensitively by the default HashSet comparer.
		/// </summary>
		private static HashSet<string> HTML_ONLY_NAMES = new HashSet<string>() 
		{"html", "br", "b", "font", "body", "head", "title", "style", "div"};

		private static System.Windows.Media.Color foreground => System.Windows.Media.Colors.Black;

		/// <summary>
		/// One log line with its colour, a remote flag and the timestamp parsed from its leading
		/// bracket.
		/// </summary>
		public class LogEntry
		{
			public string message;
			public System.Windows.Media.Color color;
			public DateTime timestamp;
			public bool isRemote;

			/// <summary>
			/// Takes the text between the first '[' and the first ']'; if ']' comes before '['
			/// nothing is parsed. It tries yyyy-MM-dd HH-mm-ss first, then HH-mm-ss, which gets
			/// today's date. If neither format matches, timestamp keeps its default value. With
			/// fromTimeZone such as "02:00", the time is read as a fixed UTC+02:00 zone, converted
			/// to local time, and the message is rebuilt as [local time] plus everything after the
			/// ']'. Conversion errors leave the message unchanged.
			/// </summary>
			public LogEntry(string messageWithTimestamp, System.Windows.Media.Color color, bool isRemote, string fromTimeZone)
			{
				this.message = messageWithTimestamp;
				this.color = color;
				this.isRemote = isRemote;

				var lastIndexOfLSB = messageWithTimestamp.IndexOf('[');
				var lastIndexOfRSB = messageWithTimestamp.IndexOf(']');

				if (lastIndexOfLSB >= 0 && lastIndexOfRSB > lastIndexOfLSB)
				{
					string timestampStr = messageWithTimestamp.Substring(lastIndexOfLSB + 1, lastIndexOfRSB - lastIndexOfLSB - 1);
					try
					{
						this.timestamp = DateTime.ParseExact(timestampStr, "yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);
					}
					catch (Exception)
					{
						// Some log messages have only time, since the date is the same.
						try
						{
							this.timestamp = DateTime.ParseExact(timestampStr, "HH-mm-ss", CultureInfo.InvariantCulture);
						}
						catch (Exception)
						{ }
					}

					if (fromTimeZone != null)
					{
						// Converting time from server to local time
						try
						{
							var convertedToLocalTimestamp = TimeZoneInfo.ConvertTime(this.timestamp,
									TimeZoneInfo.CreateCustomTimeZone("serverTimeZone", TimeSpan.Parse(fromTimeZone), "serverTimeZone", "serverTimeZone"),
									TimeZoneInfo.Local);

							this.message = "[" + convertedToLocalTimestamp.ToString("yyyy-MM-dd HH-mm-ss") + "]" + this.message.Substring(lastIndexOfRSB + 1);
						}
						catch (Exception)
						{ }
					}
				}
			}
		}

		public partial class SOAPWebServiceInfo
		{
			private string url;
			private string user;
			private string password;
			private XmlSchemaSet referencedSchema = null;
			private Dictionary<string, GlobalElement> globalElements = new Dictionary<string, GlobalElement>();

			public Service Service {get; private set;}
			public List<KeyValuePair<Binding, PortType>> PortBindings { get; private set; } = new List<KeyValuePair<Binding, PortType>>();

			/// <summary>
			/// PortBindings takes the caller's list reference rather than a copy, so later changes
			/// to that list show here.
			/// </summary>
			public SOAPWebServiceInfo(Service service, List<KeyValuePair<Binding, PortType>> portBindings, string url, string user, string password)
			{
				this.Service = service;
				this.PortBindings = portBindings;
				this.url = url;
				this.user = user;
				this.password = password;
			}

			/*
			 * Returns a SortedDictionary where the keys are the binding type names, and the values are SortedSets of the OperationNames.
			 */
			public SortedDictionary<string, SortedSet<string>> GetAvailableOperationNames()
			{
				var availableOperationNames = new SortedDictionary<string, SortedSet<string>>();

				foreach (KeyValuePair<Binding, PortType> entry in PortBindings)
				{
					var binding = entry.Key;

					// BindingTypeName
					var portTypeName = binding.Type.Name;
					SortedSet<string> operationBindingNames;
					// Bindings with the same port type name merge into one set, and the SortedSet
					// drops repeated names. Two bindings of type Quote that each have GetPrice
					// therefore give Quote -> {GetPrice}.
					if (!availableOperationNames.TryGetValue(portTypeName, out operationBindingNames))
					{
						operationBindingNames = new SortedSet<string>();
						availableOperationNames[portTypeName] = operationBindingNames;
					}

					foreach (OperationBinding operationBinding in binding.Operations)
					{
						operationBindingNames.Add(operationBinding.Name);
					}
				}

				return availableOperationNames;
			}
		}

		/// <summary>
		/// Tries to open the file for reading with no sharing; an IOException counts as "in use".
		/// FileNotFoundException derives from IOException, so a missing file also returns true.
		/// Other exceptions, such as UnauthorizedAccessException, propagate.
		/// </summary>
		public static bool IsFileInUse(FileInfo file)
		{
			FileStream stream = null;
			try
			{
				stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
			}
			catch (IOException)
			{
				return true;
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}

			return false;
		}

		/// <summary>
		/// Copies one session's region settings from ZenraRel into a new Configs. The two flags are
		/// read without sessionID, so they are the same for every session.
		/// </summary>
		public static Configs BuildRegionConfigs(string sessionID)
		{
			Configs configs = new Configs();
			configs.isUseSQLBinds = ZenraRel.UseSQLBindsOnRegion;
			configs.isUsingStarAuthorization = ZenraRel.isUsingStarAuthorisation;
			configs.sessionID = sessionID;
			configs.protocol = ZenraRel.GetProtocol(sessionID);
			configs.host = ZenraRel.GetHost(sessionID);
			configs.username = ZenraRel.GetUser(sessionID);
			configs.password = ZenraRel.GetPwd(sessionID);
			configs.cookies = ZenraRel.GetCookies(sessionID);
			return configs;
		}

		/// <summary>
		/// Uses the network deployment version when the app was network-deployed, and otherwise the
		/// executing assembly's version. The result is empty only if no assembly is returned.
		/// </summary>
		public static string GetFrontEndVersion()
		{
			string frontEndVersion = string.Empty;

			if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
			{
				frontEndVersion = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
			}
			else
			{
				System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
				if (assembly != null)
				{
					frontEndVersion = assembly.GetName().Version.ToString();
				}
			}
			return frontEndVersion;
		}

		/// <summary>
		/// Treats the part after the last '.' of the back-end version as the revision, so
		/// "5.4.1234" gives 1234. A version with no '.' is parsed whole, because LastIndexOf
		/// returns -1. Returns false when there is no region dialog, no version, or a tail that
		/// isn't an integer.
		/// </summary>
		public static bool isARTJMeterRevisionGreaterOrEqualThanExpected(int revisionThreshold)
		{
			int currentJmeterRevision;
			if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null
					&& !string.IsNullOrEmpty(GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.jmeterBackEndVersion)
					&& int.TryParse(GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.jmeterBackEndVersion.Substring(GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.jmeterBackEndVersion.LastIndexOf('.') + 1), out currentJmeterRevision))
			{
				return currentJmeterRevision >= revisionThreshold;
			}
			return false;
		}

		public static string Base64Encode(string plainText)
		{
			var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
			return System.Convert.ToBase64String(plainTextBytes);
		}

		/// <summary>
		/// Convert.FromBase64String throws FormatException on invalid input.
		/// </summary>
		public static string Base64Decode(string base64EncodedData)
		{
			var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
			return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
		}
		
		/// <summary>
		/// For example, "a&lt;b" becomes "a&amp;lt;b", and "a:b" becomes "a" followed by two
		/// backslashes, "5C3A" and "b".
		/// </summary>
		public static string EncodeRuleExpression(string value)
		{
			// The replacements must stay the mirror of those in DecodeRuleExpression. The order
			// matters, because decoding "&amp;" first could merge with text that was produced
			// afterwards.
			return value.Replace("!", "&amp;")
						.Replace("\"", "&qout;")
						.Replace("'", "&apos;")
						.Replace(":", "\\\\5C3A")
						.Replace("<", "&lt;")
						.Replace(">", "&gt;");
		}

		/// <summary>
		/// Applies the inverse replacements in the same order as encoding.
		/// </summary>
		public static string DecodeRuleExpression(string value)
		{
			return value.Replace("&amp;", "!")
						.Replace("&qout;", "\"")
						.Replace("&apos;", "'")
						.Replace("\\\\5C3A", ":")
						.Replace("&lt;", "<")
						.Replace("&gt;", ">");
		}

		/// <summary>
		/// For an enum value, finds the member whose int value equals e and returns its Description
		/// attribute, or the member name when there is none. Non-enum values, and values matching
		/// no member, give an empty string. The foreach unboxes each value as int, so it expects
		/// int-based enums.
		/// </summary>
		public static string GetDescription<T>(this T e) where T : IConvertible
		{
			if (e is Enum)
			{
				var type = e.GetType();
				var values = Enum.GetValues(type);
				
				foreach (int val in values)
				{
					if (val == e.ToInt32(CultureInfo.InvariantCulture))
					{
						var memInfo = type.GetMember(type.GetEnumName(val));
						var descriptionAttribute = memInfo[0]
							.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false)
							.FirstOrDefault()
							as System.ComponentModel.DescriptionAttribute;
						
						if (descriptionAttribute != null)
						{
							return descriptionAttribute.Description;
						}
						
						return e.ToString();
					}
				}
			}
			
			return string.Empty;
		}

		/// <summary>
		/// The name is cut at its last '.', so a.b.json in C:\p gives C:\p\a.b_current.dat and
		/// C:\p\a.b_prior.dat. Both files are created or overwritten to hold an empty JSON array.
		/// GetBytes returns only the two characters, without a byte-order mark.
		/// </summary>
		public static void CreatePriorCurrentProfiles(FileInfo profileFileInfo)
		{
			var profileDefaultFileName = profileFileInfo.Name.Contains(".") ? profileFileInfo.Name.Substring(0, profileFileInfo.Name.LastIndexOf('.')) : profileFileInfo.Name;
			var fileInfoCurrent = new FileInfo(profileFileInfo.DirectoryName + @"\" + profileDefaultFileName + "_current.dat");
			var fileInfoPrior = new FileInfo(profileFileInfo.DirectoryName + @"\" + profileDefaultFileName + "_prior.dat");

			using (FileStream fs = fileInfoPrior.Create())
			{
				byte[] info = new UTF8Encoding(true).GetBytes("[]");
				fs.Write(info, 0, info.Length);
				fs.Flush();
			}

			using (FileStream fs = fileInfoCurrent.Create())
			{
				byte[] info = new UTF8Encoding(true).GetBytes("[]");
				fs.Write(info, 0, info.Length);
				fs.Flush();
			}
		}
		
		/// <summary>
		/// Downloads into a per-correlation folder under local application data. GetDirectoryName
		/// strips the trailing separator, so the path names the folder itself. An existing folder
		/// is deleted first so files from an earlier download don't mix in. The out values of the
		/// download call are discarded.
		/// </summary>
		public static string DownloadAndUnpackResult(string correlationID)
		{
			var tempResultDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\eis\regression_tool\downloaded_results" + IOPath.DirectorySeparatorChar + correlationID + IOPath.DirectorySeparatorChar;
			tempResultDir = IOPath.GetDirectoryName(tempResultDir);
			tempResultDir = AddExtendedLengthPathPrefix(tempResultDir);
			var tempResultDirInfoPath = new DirectoryInfo(tempResultDir);
			if (tempResultDirInfoPath.Exists)
			{
				DeleteFolder(tempResultDirInfoPath);
			}
			tempResultDirInfoPath.Create();
			
			GetInitialFilesForRunAndSaveBackground(correlationID, tempResultDir, out string _, out string _, out int? _, 300000, 1, true, "Operation in progress...", "Executing");
			// The returned path is the full path of the folder, without the extended-length prefix.
			return RemoveExtendedLengthPathPrefix(tempResultDir);
		}

		/// <summary>
		/// Takes the correlation ID as the third part from the end of the name split on '_', so
		/// "res_ABC_x_y" gives "ABC". Names with fewer than three parts throw
		/// IndexOutOfRangeException. The archive name plus .zip is then fetched from the current
		/// region's results storage location and unpacked into a fresh folder.
		/// </summary>
		public static string DownloadAndUnpackResultLegacy(string archiveName)
		{
			var archiveNameInitialParts = archiveName.Split('_');
			string correlationID = archiveNameInitialParts[archiveNameInitialParts.Length - 3];
			var tempResultDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\eis\regression_tool\downloaded_results" + IOPath.DirectorySeparatorChar + correlationID + IOPath.DirectorySeparatorChar;
			tempResultDir = IOPath.GetDirectoryName(tempResultDir);
			tempResultDir = AddExtendedLengthPathPrefix(tempResultDir);
			var tempResultDirInfoPath = new DirectoryInfo(tempResultDir);
			if (tempResultDirInfoPath.Exists)
			{
				DeleteFolder(tempResultDirInfoPath);
			}
			tempResultDirInfoPath.Create();
			
			DownloadAndUnpackArchive("EXPR#GetDirRoot() + '" + GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.resultsStorageLocation + "'", archiveName + ".zip", tempResultDir, false);
			return RemoveExtendedLengthPathPrefix(tempResultDir);
		}
	}
}
