/*
 * Static helpers for the regression tool: exporting a test case, test plan or package from the
 * current region into a temporary folder and then into a ".rt" zip, building workflow solution
 * files, applying the latest mismatches profile, checking in results, reading SOAP web-service
 * definitions and checking whether names are already taken. Export runs in a fixed order:
 * ExportBtn_Click publishes, asks for a file and for workflows, then calls ExportAsZip, which
 * calls Export, which picks NewExport or OldExport from the region's capabilities; both write
 * through ProcessTestCase into GlobalConfigs.TempExportFolder before that folder is zipped. Local
 * file helpers add the "\\?\" extended-length prefix so long paths work, and the folder-delete and
 * zip-extract helpers stop early when their CancellationToken is cancelled. Region features are
 * chosen per call by version checks on GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.
 */
using CanvasLib;
using CanvasLib.CanvasObject;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection.Emit;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace RegressionTool
{
    public static partial class Utils
    {
        #region UI Commands
        /// <summary>
        /// Handler for the window-close routed command: the command target is treated as the Window
        /// to close.
        /// </summary>
        public static void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            var targetWindow = target as Window;
            SystemCommands.CloseWindow(targetWindow);
        }
        #endregion

        /// <summary>
        /// Reads the newest VERSION row for a product type from the region database, matching the
        /// product type in upper case. The answer is returned as text in NAME_VALUE form. Any
        /// exception is swallowed, so the caller gets an empty string both for "no row" and for
        /// "request failed".
        /// </summary>
        public static string GetModuleVersion(string componentName)
        {
            string version = string.Empty;

            try
            {
                // Single quotes in the name are doubled so the value stays inside its SQL string
                // literal, e.g. O'X becomes 'O''X'.
                string sqlRequest = "select top 1 VERSION as VERSION "
                                  + "from PACE_MASTER.DBO.EAGLE_PRODUCT_VERSION "
                                  + "where upper(PRODUCT_TYPE) = '" + componentName.ToUpper().Replace("'", "''") + "' order by INSTANCE desc";

                var componentNameParameter = new SQLBindInputParameter("componentName", "S", componentName.ToUpper());
                string queryResult = SQLRequests.SendDBRequest(SubMsgTypeEnum.REGION, sqlRequest,
                                                               MsgTypeEnum.EXECUTESQL,
                                                               new[] { componentNameParameter }, BindResultFormat.NAME_VALUE, 3);

                if (!string.IsNullOrEmpty(queryResult))
                {
                    // "VERSION:" is 8 characters long, so the value starts right after it and runs
                    // to the next ':'. For example, "VERSION:2.1:" yields "2.1".
                    int start_idx = queryResult.IndexOf("VERSION:") + 8;
                    var end_idx = queryResult.IndexOf(':', start_idx);
                    version = queryResult.Substring(start_idx, end_idx - start_idx);
                }
            }
            catch (Exception ex)
            {
            }

            return version;
        }

        /// <summary>
        /// Turns a workflow editor configuration into three export files, keyed by their path
        /// inside the export: the .wrf itself, an .ejmwf that wraps the .wrf together with the raw
        /// configuration, and an .ejmsln solution that names this workflow as its main one. The
        /// canvas must contain a Begin_Evaluation shape; the first one found is the start of the
        /// export. The three keys differ by folder, so Dictionary.Add never meets a duplicate.
        /// </summary>
        public static Dictionary<string, string> GenerateWorkflowFiles(string workflowName, string workflowConfiguration, HashSet<string> ignoreFiles)
        {
            // The editor control is used only to parse the configuration into a drawing canvas; it
            // is never shown.
            var helper = new Components.SimpleWorkflowEditor();
            helper.ShowData(workflowConfiguration);
            var canvas = helper.GetDrawingCanvas();

            Shape beginShape = null;
            foreach (Shape shape in canvas.shapes)
                if (shape.type == EShapeTypes.SubType.Begin_Evaluation)
                {
                    beginShape = shape;
                    break;
                }
            if (beginShape == null)
            {
                throw new Exception("Begin shape is not found in the specified workflow configuration");
            }

            Dictionary<string, string> result = new Dictionary<string, string>();

            string WRF = Editors.Workflows.ExportWorkflow.Make(beginShape, canvas, workflowName);

            result.Add("/welrilor-2-0_workflows/" + workflowName + ".wrf", WRF);

            StringBuilder EJMWF = new StringBuilder();
            EJMWF.AppendLine("<file version=\"1.1\">");
            EJMWF.AppendLine("<mcdata>");
            EJMWF.AppendLine("<mcfile name=\"" + workflowName + ".wrf\" location=\"/welrilor-2-0_workflows/\">");
            EJMWF.AppendLine(WRF);
            EJMWF.AppendLine("</mcfile>");
            EJMWF.AppendLine("</mcdata>");
            // The configuration is wrapped in a CDATA section, so its markup is copied as it
            // stands and is not parsed as part of this file.
            EJMWF.AppendLine("<eisdata><![CDATA[" + workflowConfiguration + "]]></eisdata>");
            EJMWF.AppendLine("</file>");

            result.Add("/eis/ejmwf/" + workflowName + ".ejmwf", EJMWF.ToString());

            StringBuilder EJMSLN = new StringBuilder();
            EJMSLN.AppendLine("<project version=\"1.1\" type=\"SOLUTION\" path=\"" + workflowName + ".ejmsln\" name=\"" + workflowName + "\" useWRF=\"true\" mainWorkflow=\"" + workflowName + "\" tag=\"\">");
            EJMSLN.AppendLine("<metadata>");
            EJMSLN.AppendLine("<modificationhistory>");
            EJMSLN.AppendLine("<createdby user=\"" + ZenraRel.GetUser(null) + "\" datetime=\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\" />");
            EJMSLN.AppendLine("</modificationhistory>");
            EJMSLN.AppendLine("</metadata>");
            EJMSLN.AppendLine("<files>");
            // Each workflow in ignoreFiles is listed as excluded before the main workflow, which
            // is the only entry with Exclude="false".
            foreach (string ignoreFileName in ignoreFiles)
            {
                EJMSLN.AppendLine("<file name=\"" + ignoreFileName + "\" path=\"/ejmwf/" + ignoreFileName + ".ejmwf\" Exclude=\"true\" />");
            }
            EJMSLN.AppendLine("<file name=\"" + workflowName + "\" path=\"/ejmwf/" + workflowName + ".ejmwf\" Exclude=\"false\" />");
            EJMSLN.AppendLine("</files>");
            EJMSLN.AppendLine("</project>");

            result.Add("/eis/ejmsln/" + workflowName + ".ejmsln", EJMSLN.ToString());

            return result;
        }

        /// <summary>
        /// Adds the Win32 extended-length prefix and leaves a path that already has it unchanged.
        /// "C:\a" becomes "\\?\C:\a". A UNC path uses the UNC form, so "\\srv\share" becomes
        /// "\\?\UNC\srv\share".
        /// </summary>
        public static string AddExtendedLengthPathPrefix(string path)
        {
            return (path.StartsWith(@"\\?\") ? string.Empty : @"\\?\") + (path.StartsWith(@"\\") && !path.StartsWith(@"\\?\") ? @"UNC\" + path.Substring(2) : path);
        }

        /// <summary>
        /// Reverses AddExtendedLengthPathPrefix. "\\?\UNC\" is 8 characters, so "\\?\UNC\srv\share"
        /// gives back "\\srv\share", and "\\?\C:\a" drops its 4-character prefix to give "C:\a".
        /// Any other path is returned unchanged.
        /// </summary>
        public static string RemoveExtendedLengthPathPrefix(string path)
        {
            return path.StartsWith(@"\\?\UNC\") ? @"\\" + path.Substring(8) : path.StartsWith(@"\\?\") ? path.Substring(4) : path;
        }

        /// <summary>
        /// Builds an id of the given length from upper-case letters and digits (36 symbols) using
        /// RANDOM. When IdsList is given, it retries recursively until the id is not in the set;
        /// the new id is not added to the set.
        /// </summary>
        public static string GetRandomId(int length, HashSet<string> IdsList = null)
        {
            string newId = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length).Select(s => s[RANDOM.Next(s.Length)]).ToArray());

            if (IdsList == null)
                return newId;
            else
                return IdsList.Contains(newId) ? GetRandomId(length, IdsList) : newId;
        }

        /// <summary>
        /// Returns initialString when its upper-case form is not among the existing test case or
        /// test suite names. Otherwise it tries initialString plus "_" and a fresh 4-character id
        /// until one is free, e.g. "Run" becomes "Run_7K2Q". The suffix always replaces the
        /// previous one and is never appended to it.
        /// </summary>
        public static string GenerateNonCollisingName(string initialString, bool isTestSuite)
        {
            var namesList = GetExistingNames(isTestSuite);
            string generatedName = initialString;

            while (namesList.Contains(generatedName.ToUpper()))
            {
                generatedName = initialString + "_" + GetRandomId(4);
            }
            return generatedName;
        }

        /// <summary>
        /// Returns true when the name is taken, compared in upper case. An empty or null name also
        /// counts as taken, so callers reject it the same way, with an error dialog rather than the
        /// warning when reportCollision is set.
        /// </summary>
        public static bool IsNameExists(string nameToCheck, bool isTestSuite, bool reportCollision = true)
        {
            if (string.IsNullOrEmpty(nameToCheck))
            {
                if (reportCollision)
                {
                    DialogService.ReportException("The name can't be empty", "");
                }
                return true;
            }

            var namesList = GetExistingNames(isTestSuite);
            bool exist = namesList.Contains(nameToCheck.ToUpper());

            if (exist && reportCollision)
                DialogService.ReportWarning("The entered name already exists!\nPlease, enter a different name.", "");

            return exist;
        }

        /// <summary>
        /// Checks the editor's current name against both test cases and test plans. It throws
        /// WarningException when the name is used and differs from the editor's previous name,
        /// ignoring case; otherwise it returns false.
        /// </summary>
        public static bool IsNameExists(Editors.IEditorWindow editor)
        {
            bool isTestCaseEditor = editor is Editors.IEditorTestCaseWindow;
            string editorType = isTestCaseEditor ? "case" : "plan";
            string nameToCheck = editor.CurrentName;
            bool isNameExist = false;

            // Regions that support folder listing are checked in one pass against the auto_tester
            // folder and its testsuitesinfo subfolder, matching either "name" or "name.cfg"
            // without regard to case.
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsGetFoldersListing())
            {
                HashSet<string> currentNamesHash = GetFoldersListing(new[]{ "dynamic/msgcenter/auto_tester",
                                                                            "dynamic/msgcenter/auto_tester/testsuitesinfo" });

                isNameExist = currentNamesHash.Any(name => string.Equals(name, nameToCheck, StringComparison.CurrentCultureIgnoreCase)
                                                        || string.Equals(name, nameToCheck + ".cfg", StringComparison.CurrentCultureIgnoreCase));
            }
            else
            {
                // Without folder listing, the editor's own kind is checked only when the name
                // changed or the item is not yet in the region, so saving an unchanged, existing
                // item does not match itself. The other kind is always checked when the first
                // check found nothing.
                if ((editor.CurrentName != editor.PrevName) || !editor.IsExsistInRegion)
                    isNameExist = isTestCaseEditor ? CheckTestCaseNames(nameToCheck) : CheckTestPlanNames(nameToCheck);

                if (!isNameExist)
                    isNameExist = isTestCaseEditor ? CheckTestPlanNames(nameToCheck) : CheckTestCaseNames(nameToCheck);
            }

            // An unchanged name, even in different case, never raises the warning, so an item that
            // only finds itself in the listing passes.
            if (isNameExist && editor.CurrentName.ToUpper() != editor.PrevName.ToUpper())
            {
                throw new WarningException("The entered test " + editorType + " name is already used by another test case/plan.\n" +
                                           "Please, enter a different name.");
            }

            isNameExist = false;
            return isNameExist;
        }

        /// <summary>
        /// Test case names come from GetExistingNames(false), compared in upper case.
        /// </summary>
        private static bool CheckTestCaseNames(string nameToCheck)
        {
            var namesList = GetExistingNames(false);
            return namesList.Contains(nameToCheck.ToUpper());
        }

        /// <summary>
        /// Test plan names come from GetExistingNames(true), the same set that IsNameExists uses
        /// for test suites.
        /// </summary>
        private static bool CheckTestPlanNames(string nameToCheck)
        {
            var namesList = GetExistingNames(true);
            return namesList.Contains(nameToCheck.ToUpper());
        }

        /// <summary>
        /// Downloads the service's WSDL with Basic authentication and returns one
        /// SOAPWebServiceInfo per service. Each entry carries the list of (binding, port type)
        /// pairs resolved for its ports, along with the URL and credentials. Any status other than
        /// 200 throws.
        /// </summary>
        public static List<SOAPWebServiceInfo> ReadSOAPWebServiceDefinition(string soapWebServiceURL, string user, string password)
        {
            // The Basic scheme sends "user:password" as UTF-8, Base64-encoded.
            string login = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            string definitionURL = soapWebServiceURL + "?wsdl";

            HttpStatusCode httpStatus;
            byte[] responseData = ExecuteHTTPRequest(definitionURL, "GET",
                                                     new Dictionary<string, string> { { "Authorization", login } }, new CookieContainer(), out httpStatus, true);

            if (httpStatus != HttpStatusCode.OK)
                throw new Exception("Unable to get SOAP web-service definition. Reason: Response code " + httpStatus);

            ServiceDescription serviceDescriptor = null;
            using (MemoryStream responseStream = new MemoryStream(responseData))
            {
                serviceDescriptor = ServiceDescription.Read(responseStream);
            }

            // Port types and bindings are indexed by name so each port can be resolved; a later
            // entry with the same name replaces an earlier one.
            Dictionary<string, PortType> portTypesDict = new Dictionary<string, PortType>();
            foreach (PortType portType in serviceDescriptor.PortTypes)
            {
                portTypesDict[portType.Name] = portType;
            }

            Dictionary<string, System.Web.Services.Description.Binding> bindingDict = new Dictionary<string, System.Web.Services.Description.Binding>();
            foreach (System.Web.Services.Description.Binding binding in serviceDescriptor.Bindings)
            {
                bindingDict[binding.Name] = binding;
            }

            List<SOAPWebServiceInfo> info = new List<SOAPWebServiceInfo>();

            foreach (Service service in serviceDescriptor.Services)
            {
                List<KeyValuePair<System.Web.Services.Description.Binding, PortType>> portsBindings = new List<KeyValuePair<System.Web.Services.Description.Binding, PortType>>();
                foreach (Port servicePort in service.Ports)
                {
                    System.Web.Services.Description.Binding portBinding;
                    // A port whose binding, or whose binding's port type, is missing from the
                    // description stops the whole read with an exception naming the port, binding
                    // and service.
                    if (!bindingDict.TryGetValue(servicePort.Binding.Name, out portBinding))
                        throw new Exception("Binding " + servicePort.Binding.Name + " is not found for port " + servicePort.Name + " of service " + service.Name);

                    PortType portType;
                    if (!portTypesDict.TryGetValue(portBinding.Type.Name, out portType))
                        throw new Exception("Port type " + portBinding.Type.Name + " is not found for binding " + portBinding.Name + " of service " + service.Name);

                    portsBindings.Add(new KeyValuePair<System.Web.Services.Description.Binding, PortType>(portBinding, portType));
                }

                info.Add(new SOAPWebServiceInfo(service, portsBindings, soapWebServiceURL, user, password));
            }

            return info;
        }

        /// <summary>
        /// Fetches the remote profile file and its companion data files, parses them into the
        /// latest profile for comparisonID, and merges it into currentProfile. Failures are
        /// reported in a dialog rather than thrown, and currentProfile is still returned.
        /// </summary>
        private static MismatchesProfileParser.MismatchesProfile applyLatestProfileLegacy(MismatchesProfileParser.MismatchesProfile currentProfile,
                                                                                          MismatchesProfileParser.MismatchesProfile newMismatchesProfile,
                                                                                          string remoteFolder,
                                                                                          string remoteProfilePath,
                                                                                          string comparisonID,
                                                                                          bool reportSuccess)
        {
            // The path is split at its last '/' or '\', and the extension is dropped to get the
            // base name. For example, "/a/b/prof.cfg" gives folder "/a/b/" and base "prof". The
            // companions are then looked for as "prof_current.dat" and "prof_prior.dat".
            int idx = Math.Max(remoteProfilePath.LastIndexOf('/'), remoteProfilePath.LastIndexOf('\\'));

            string folder = string.Empty;
            string filename = remoteProfilePath;
            if (idx >= 0)
            {
                folder = filename.Substring(0, idx + 1);
                filename = filename.Substring(idx + 1);
            }
            filename = filename.Contains('.') ? filename.Substring(0, filename.LastIndexOf('.')) : filename;

            try
            {
                FileManager fileManager = new FileManager();
                var filesList = fileManager.GetListFiles(folder, false, remoteFolder).Split('\n');
                var filesToDownload = new List<string> { remoteProfilePath };
                // Companion files are requested only when they appear in the folder listing, so a
                // profile without them still downloads.
                if (filesList.Contains(filename + "_current.dat"))
                    filesToDownload.Add(folder + filename + "_current.dat");
                if (filesList.Contains(filename + "_prior.dat"))
                    filesToDownload.Add(folder + filename + "_prior.dat");

                var answ = PerformOperationOnFilesList(String.Join(",", filesToDownload), ActionType.GETFILES);
                if (answ.isNegative)
                    throw new Exception(answ.message);

                // The answer is Base64 text. Once decoded it is unzipped to bytes, and those bytes
                // are themselves a zip archive that holds the requested files.
                byte[] zipedFilesBuffer = Convert.FromBase64String(answ.message);
                zipedFilesBuffer = SolmeNex.Core.Utils.UnzipToBytes(zipedFilesBuffer);
                string currentProfileContent = null;
                string priorProfileContent = null;
                string configContent = null;
                using (MemoryStream responseStream = new MemoryStream(zipedFilesBuffer))
                {
                    using (ZipArchive zipArchive = new ZipArchive(responseStream))
                    {
                        foreach (var entry in zipArchive.Entries)
                        {
                            using (StreamReader sr = new StreamReader(entry.Open()))
                            {
                                // Entries are told apart by their name suffix; an entry that
                                // matches none stays unread, and a file that was not sent leaves
                                // its content null for the parser.
                                if (entry.Name.EndsWith("_current.dat"))
                                    currentProfileContent = sr.ReadToEnd();
                                else if (entry.Name.EndsWith("_prior.dat"))
                                    priorProfileContent = sr.ReadToEnd();
                                else if (entry.Name.EndsWith(".cfg"))
                                    configContent = sr.ReadToEnd();
                            }
                        }
                    }
                }

                // The entries for this comparison are removed from both profiles only after the
                // download succeeds; the merge then brings them back from the parsed latest
                // profile.
                currentProfile.Delete(comparisonID);
                newMismatchesProfile.Delete(comparisonID);

                MismatchesProfileParser parser = new MismatchesProfileParser();
                parser.Parse(configContent, currentProfileContent, priorProfileContent);
                var latestProfile = parser.Profile;

                currentProfile = MismatchesProfileParser.MismatchesProfile.MergeProfiles(latestProfile, currentProfile, true, comparisonID);
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to apply latest mismatches profile '" + remoteProfilePath + "'", ex);
            }

            return currentProfile;
        }

        /// <summary>
        /// Gets the latest profile for the comparison from the region through
        /// GetMismatchesProfileRevisionBackground, clears this comparison from both profiles and
        /// merges the latest one into currentProfile. The out values for path, source case and run
        /// sequence are not used, and errors are reported in a dialog instead of being thrown.
        /// </summary>
        private static MismatchesProfileParser.MismatchesProfile applyLatestProfileViaAPI(MismatchesProfileParser.MismatchesProfile currentProfile,
                                                                                          MismatchesProfileParser.MismatchesProfile newMismatchesProfile,
                                                                                          string runCorrelationID,
                                                                                          string testCaseName,
                                                                                          string comparisonID,
                                                                                          bool reportSuccess)
        {
            try
            {
                string profilePath;
                string profileSourceCaseName;
                int? profileRunSequence;
                var latestProfile = GetMismatchesProfileRevisionBackground(runCorrelationID, testCaseName, comparisonID, string.Empty,
                                                                           out profilePath, out profileSourceCaseName, out profileRunSequence);
                currentProfile.Delete(comparisonID);
                newMismatchesProfile.Delete(comparisonID);

                currentProfile = MismatchesProfileParser.MismatchesProfile.MergeProfiles(latestProfile, currentProfile, true, comparisonID);
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to apply latest mismatches profile", ex);
            }

            return currentProfile;
        }

        /// <summary>
        /// The API route is used only when the caller asks for it and the region's version supports
        /// profile operations. Otherwise the legacy route downloads the files directly, using
        /// remoteFolder and remoteProfilePath.
        /// </summary>
        public static MismatchesProfileParser.MismatchesProfile ApplyLatestProfile(MismatchesProfileParser.MismatchesProfile currentProfile,
                                                                                    MismatchesProfileParser.MismatchesProfile newMismatchesProfile,
                                                                                    string remoteFolder,
                                                                                    string remoteProfilePath,
                                                                                    string runCorrelationID,
                                                                                    string testCaseName,
                                                                                    string comparisonID,
                                                                                    bool useMismatchesProfilesOperationsAPI,
                                                                                    bool reportSuccess)
        {
            if (useMismatchesProfilesOperationsAPI && GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsMismatchesProfilesOperations())
                return applyLatestProfileViaAPI(currentProfile, newMismatchesProfile, runCorrelationID, testCaseName, comparisonID, reportSuccess);
            else
                return applyLatestProfileLegacy(currentProfile, newMismatchesProfile, remoteFolder, remoteProfilePath, comparisonID, reportSuccess);
        }

        /// <summary>
        /// Checks in a comparison's results through LiveWorksheetHelper and returns false with
        /// error set when the region's answer is negative or the returned status is "FAILED". An
        /// empty result body counts as success.
        /// </summary>
        public static bool CheckIn(string runCorrelationID, string testCaseId, string comparisonID, out string error)
        {
            error = string.Empty;

            WSWelriLorAnsw answ = LiveWorksheetHelper.CheckInAnsw(runCorrelationID, testCaseId, comparisonID);
            if (answ.isNegative)
            {
                error = answ.message;
                return false;
            }

            // The success payload is Base64 of compressed UTF-8 JSON; statusItem.status and
            // statusItem.reasonDescription are read from it.
            byte[] checkInResultsZipped = Convert.FromBase64String(answ.message);
            string checkInResultsStr = Encoding.UTF8.GetString(SolmeNex.Core.Utils.UnzipToBytes(checkInResultsZipped));
            if (!string.IsNullOrEmpty(checkInResultsStr))
            {
                JObject checkInResults = JObject.Parse(checkInResultsStr);
                var statusItem = (JObject)checkInResults["statusItem"];
                if ((string)(statusItem["status"]) == "FAILED")
                {
                    error = (string)statusItem["reasonDescription"] + ".";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Collects a folder's files before those of its subfolders, depth-first, when isRecursive
        /// is set. For example, a/x.txt comes before a/b/y.txt.
        /// </summary>
        public static List<FileInfo> ListFilesInFolder(DirectoryInfo folder, bool isRecursive)
        {
            List<FileInfo> files = new List<FileInfo>();
            foreach (FileInfo fi in folder.EnumerateFiles())
            {
                files.Add(fi);
            }
            if (isRecursive)
            {
                foreach (DirectoryInfo di in folder.EnumerateDirectories())
                {
                    files.AddRange(ListFilesInFolder(di, isRecursive));
                }
            }

            return files;
        }

        /// <summary>
        /// Copies the files of one folder into another, recursing into subfolders when copySubDirs
        /// is set.
        /// </summary>
        private static void DirectoryCopy(
            string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // The subfolder list is read before the destination is created, so a destination
            // placed inside the source is not copied into itself.
            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // With overwrite false, a file that already exists at the destination makes CopyTo
                // throw and stops the copy.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Returns the folder with the extended-length prefix and creates it first if it is
        /// missing, so callers can write into it at once.
        /// </summary>
        public static DirectoryInfo GetDirectoryInfoForLocalFolder(string path)
        {
            var dirInfo = new DirectoryInfo(AddExtendedLengthPathPrefix(path));
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }

            return dirInfo;
        }

        public static FileInfo GetFileInfoForLocalFile(string path)
        {
            var fileInfo = new FileInfo(AddExtendedLengthPathPrefix(path));

            return fileInfo;
        }

        /// <summary>
        /// Creating the destination's folder first is what lets CopyTo succeed when that folder is
        /// new; the returned DirectoryInfo itself is not used.
        /// </summary>
        public static void CopyFile(string sourceFileName, string destFileName, bool overwrite = false)
        {
            var source = GetFileInfoForLocalFile(sourceFileName);
            var targetFolder = GetDirectoryInfoForLocalFolder(Path.GetDirectoryName(destFileName));

            source.CopyTo(destFileName, overwrite);
        }

        /// <summary>
        /// Deletes all files and subdirectories from a given directory.
        /// </summary>
        /// <param name="dirInfo">Path to the directory, which don't need to exist.</param>
        public static void DeleteFolder(DirectoryInfo dirInfo)
        {
            DeleteFolder(dirInfo.FullName);
        }

        /// <summary>
        /// Deletes all files and subdirectories from a given directory.
        /// </summary>
        /// <param name="dirPath">Path to the directory, which don't need to exist.</param>
        public static void DeleteFolder(string dirPath)
        {
            var ct = CancellationToken.None;
            DeleteFolder(dirPath, ct);
        }

        /// <summary>
        /// Deletes all files and subdirectories from a given directory.
        /// </summary>
        /// <param name="dirInfo">Path to the directory, which don't need to exist.</param>
        public static void DeleteFolder(DirectoryInfo dirInfo, CancellationToken ct)
        {
            DeleteFolder(dirInfo.FullName, ct);
        }

        /// <summary>
        /// Deletes all files and subdirectories from a given directory.
        /// </summary>
        /// <param name="dirPath">Path to the directory, which don't need to exist.</param>
        public static void DeleteFolder(string dirPath, CancellationToken ct)
        {
            try
            {
                // Cancellation before the first step leaves everything in place; during the work
                // it stops further deletes and leaves whatever is left on disk.
                if (ct.IsCancellationRequested) return;

                var dir = new DirectoryInfo(AddExtendedLengthPathPrefix(dirPath));
                if (!Directory.Exists(dirPath)) return;

                foreach (FileInfo file in dir.EnumerateFiles())
                {
                    if (ct.IsCancellationRequested) break;

                    string filePath = AddExtendedLengthPathPrefix(file.FullName);
                    // The attribute is reset to Normal first, because File.Delete fails on a
                    // read-only file.
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                }

                foreach (DirectoryInfo subDir in dir.EnumerateDirectories())
                {
                    if (ct.IsCancellationRequested) return;
                    // Subfolders are emptied recursively through the DirectoryInfo overload. Their
                    // FullName already carries the prefix, so AddExtendedLengthPathPrefix leaves
                    // it as it is.
                    DeleteFolder(subDir, ct);
                }

                Directory.Delete(dirPath);
            }
            catch (Exception ex)
            {
                // Every failure is rethrown with the folder path, so an error deep in the tree
                // arrives wrapped once for each level above it.
                throw new Exception("Failed to delete local folder (" + dirPath + "). Reason: " + ex.Message, ex);
            }
        }

        public static void ExtractToDirectory(ZipArchive archive, DirectoryInfo directory)
        {
            ExtractToDirectory(archive, directory.FullName);
        }

        public static void ExtractToDirectory(ZipArchive archive, string directoryPath)
        {
            var ct = CancellationToken.None;
            ExtractToDirectory(archive, directoryPath, ct);
        }

        public static void ExtractToDirectory(ZipArchive archive, DirectoryInfo directory, CancellationToken ct)
        {
            ExtractToDirectory(archive, directory.FullName, ct);
        }

        public static void ExtractToDirectory(ZipArchive archive, string directoryPath, CancellationToken ct)
        {
            if (ct.IsCancellationRequested) return;

            // The base path is made absolute and given exactly one trailing '\'. This way "C:\out"
            // is not taken as a prefix of "C:\output\...".
            string basePath = Path.GetFullPath(RemoveExtendedLengthPathPrefix(directoryPath)).TrimEnd('\\') + "\\";

            foreach (ZipArchiveEntry file in archive.Entries)
            {
                if (ct.IsCancellationRequested) break;

                // Entries with an empty Name are folder entries (their full name ends in '/'), so
                // only files are extracted; folders come from the paths of their files.
                if (file.Name.Length > 0)
                {
                    // Each entry path is resolved against the base, and any entry that would land
                    // outside it, such as "../x.txt", aborts the extraction with an IOException.
                    string completeFileName = Path.GetFullPath(Path.Combine(basePath, file.FullName.Replace("/", "\\")));
                    if (!completeFileName.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Archive entry '" + file.FullName + "' is outside of the target directory.");

                    completeFileName = AddExtendedLengthPathPrefix(completeFileName);
                    string directory = Path.GetDirectoryName(completeFileName);
                    if (!Directory.Exists(directory))
                        Directory.CreateDirectory(directory);

                    // ExtractToFile does not overwrite, so an existing file at the target makes
                    // the call throw.
                    file.ExtractToFile(completeFileName);
                }
            }
        }

        /// <summary>
        /// Extracts only the entries whose folder inside the archive is a key in paths, each into
        /// the folder given as its value.
        /// </summary>
        public static void ExtractToDirectory(ZipArchive archive, Dictionary<string, string> paths)
        {
            ExtractToDirectory(archive, paths, CancellationToken.None);
        }

        public static void ExtractToDirectory(ZipArchive archive, Dictionary<string, string> paths, CancellationToken ct)
        {
            if (ct.IsCancellationRequested) return;

            foreach (ZipArchiveEntry file in archive.Entries)
            {
                if (ct.IsCancellationRequested) break;

                if (file.Name.Length > 0)
                {
                    // GetDirectoryName returns '\' separators, so they are turned back into '/' to
                    // match the keys. For example, "eis/ejmwf/a.ejmwf" looks up "eis/ejmwf", and
                    // an entry at the archive root looks up "".
                    string folder = Path.GetDirectoryName(file.FullName).Replace("\\", "/");

                    if (paths.ContainsKey(folder))
                    {
                        string destFolder = AddExtendedLengthPathPrefix(paths[folder]);
                        if (!Directory.Exists(destFolder))
                            Directory.CreateDirectory(destFolder);

                        // Files are written flat into the mapped folder under their own name;
                        // entries in folders that are not mapped are skipped.
                        file.ExtractToFile(Path.Combine(destFolder, file.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Picks the export path by region capability: NewExport when the region supports separate
        /// path lists for getting files, otherwise OldExport.
        /// </summary>
        public static void Export(Editors.IEditorWindow editorWindow, IEnumerable<string> workflowsNames, bool executeBackground = true)
        {
            bool convertParamsToValueBinding = GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsSeparatePathsListForGetFiles();

            if (convertParamsToValueBinding)
                NewExport(editorWindow, workflowsNames, executeBackground);
            else
                OldExport(editorWindow, workflowsNames, executeBackground);
        }

        /// <summary>
        /// Writes the edited test case, test plan or package into the temp export folder through
        /// ProcessTestCase, in the background or on the calling thread. The editor must implement
        /// ILegacyExportEditor, or the cast fails and the export is reported as failed.
        /// </summary>
        public static void OldExport(Editors.IEditorWindow editorWindow, IEnumerable<string> workflowsNames, bool executeBackground = true)
        {
            if (editorWindow != null)
            {
                string testName = editorWindow.CurrentName;
                try
                {
                    // A comparison-definitions window exports the test case editor it holds.
                    Editors.IEditorWindow innerEditorWindow = editorWindow is Editors.ADHOCComparisons.ComparisonDefinitions ?
                                                              (editorWindow as Editors.ADHOCComparisons.ComparisonDefinitions).testCaseEditor :
                                                              editorWindow;

                    var _editorWindow = (Editors.ILegacyExportEditor)innerEditorWindow;
                    var isTestCase = innerEditorWindow is Editors.IEditorTestCaseWindow;
                    var isSimpleTestPlan = !isTestCase && innerEditorWindow is Editors.SimpleTestSetEditor;

                    Action export = new Action(() =>
                    {
                        var configs = GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs;

                        var xmlns = isTestCase ? "http://testing.example/test_case/1.1" : "http://testing.example/test_plan/1.0";
                        string suiteContent;
                        // A plan with a CarCatalog is exported as a package, with one
                        // ProcessTestCase call per case.
                        var exportAsPackage = !isTestCase && _editorWindow.CarCatalog != null;
                        if (exportAsPackage)
                            suiteContent = Editors.PackageEditor.GetData(_editorWindow.CarCatalog).OuterXml;
                        else
                            suiteContent = _editorWindow.GetData().OuterXml;

                        var comparisonJson = !isTestCase ? "" : _editorWindow.GetComparisonData().OuterXml;

                        XmlDocument suite = new XmlDocument();
                        suite.LoadXml(suiteContent);
                        XmlNamespaceManager ns = new XmlNamespaceManager(suite.NameTable);
                        ns.AddNamespace("ts", xmlns);

                        if (exportAsPackage)
                        {
                            foreach (XmlNode testCase in suite.SelectNodes("/ts:package/ts:case", ns))
                            {
                                // A case without an age attribute on its version element gets
                                // version 0.
                                var age = (testCase.SelectSingleNode("ts:version", ns) as XmlElement).GetAttribute("age");
                                var extendedTestSetVersion = string.IsNullOrEmpty(age) ? 0 : int.Parse(age);
                                ProcessTestCase(_editorWindow, testCase, ns, true, comparisonJson, extendedTestSetVersion, configs);
                            }
                        }
                        else
                        {
                            XmlNode testCase;
                            int extendedTestSetVersion = 0;

                            if (isTestCase)
                            {
                                // In a test case, the age is read from the first child element of
                                // testset/version rather than from version itself.
                                var age = ((suite.SelectSingleNode("/ts:testset/ts:version", ns) as XmlElement).ChildNodes[0] as XmlElement).GetAttribute("age");
                                extendedTestSetVersion = string.IsNullOrEmpty(age) ? 0 : int.Parse(age);
                                testCase = suite.SelectSingleNode("/ts:testset", ns);
                            }
                            else
                            {
                                // A simple test plan keeps its case directly under scenario; other
                                // plans keep it under scenario/test_set. In both cases the first
                                // matching element is exported.
                                testCase = isSimpleTestPlan ? suite.SelectSingleNode("/ts:test_plan/ts:scenario/*", ns) : suite.SelectSingleNode("/ts:test_plan/ts:scenario/ts:test_set/*", ns);
                            }

                            ProcessTestCase(_editorWindow, testCase, ns, false, comparisonJson, extendedTestSetVersion, configs);
                        }
                    });

                    if (executeBackground)
                        ExecuteActionInBackground(export, "Exporting from region...", "Loading", null, null, true);
                    else
                        export();
                }
                catch (Exception ex)
                {
                    // On failure the temp workflow and export folders are removed before the error
                    // is rethrown, so a failed export leaves nothing behind for the next run to
                    // zip.
                    DeleteFolder(GlobalConfigs.TempWorkflowsFolder);
                    DeleteFolder(GlobalConfigs.TempExportFolder);
                    throw new Exception("Export failed. Reason: " + ex.Message, ex);
                }

            }
        }

        /// <summary>
        /// Same flow as OldExport, except that an editor without legacy export data is exported
        /// through PublishedFilesExport. The package data is also built with the region's configs,
        /// and a plain test case or plan is exported as the whole suite document.
        /// </summary>
        public static void NewExport(Editors.IEditorWindow editorWindow, IEnumerable<string> workflowsNames, bool executeBackground = true)
        {
            if (editorWindow != null)
            {
                string testName = editorWindow.CurrentName;
                try
                {
                    editorWindow = editorWindow is Editors.ADHOCComparisons.ComparisonDefinitions ?
                                   (editorWindow as Editors.ADHOCComparisons.ComparisonDefinitions).testCaseEditor :
                                   editorWindow;

                    var isTestCase = editorWindow is Editors.IEditorTestCaseWindow;

                    // Regions from revision 130 on hand out the test's published files in one request (PublishedFilesExport.Run);
                    // an editor holding the legacy test-set documents exports them as before.
                    var legacyEditor = editorWindow as Editors.ILegacyExportEditor;
                    // With legacyEditor null, the action is the Run method of a
                    // PublishedFilesExport that already holds the name, kind and workflow names.
                    Action export = legacyEditor == null ? new PublishedFilesExport { isTestCase = isTestCase, testName = testName, workflowsNames = workflowsNames }.Run : new Action(() =>
                    {
                        var configs = GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs;

                        var xmlns = isTestCase ? "http://testing.example/test_case/1.1" : "http://testing.example/test_plan/1.0";
                        string suiteContent;
                        var exportAsPackage = !isTestCase && legacyEditor.CarCatalog != null;
                        if (exportAsPackage)
                            suiteContent = Editors.PackageEditor.GetData(legacyEditor.CarCatalog, configs).OuterXml;
                        else
                            suiteContent = legacyEditor.GetData().OuterXml;

                        var comparisonJson = !isTestCase ? "" : legacyEditor.GetComparisonData().OuterXml;

                        XmlDocument suite = new XmlDocument();
                        suite.LoadXml(suiteContent);
                        XmlNamespaceManager ns = new XmlNamespaceManager(suite.NameTable);
                        ns.AddNamespace("ts", xmlns);

                        if (exportAsPackage)
                        {
                            foreach (XmlNode testCase in suite.SelectNodes("/ts:package/ts:case", ns))
                            {
                                var age = (testCase.SelectSingleNode("ts:version", ns) as XmlElement).GetAttribute("age");
                                ProcessTestCase(editorWindow, testCase, ns, true, comparisonJson, string.IsNullOrEmpty(age) ? 0 : int.Parse(age), configs);
                            }
                        }
                        else
                        {
                            int extendedTestSetVersion = 0;

                            if (isTestCase)
                            {
                                var age = ((suite.SelectSingleNode("/ts:testset/ts:version", ns) as XmlElement).ChildNodes[0] as XmlElement).GetAttribute("age");
                                extendedTestSetVersion = string.IsNullOrEmpty(age) ? 0 : int.Parse(age);
                            }

                            // The whole XmlDocument is passed, not one node. Since it is not an
                            // XmlElement, ProcessTestCase names the file after the editor's
                            // current name and writes the full document.
                            ProcessTestCase(editorWindow, suite, ns, false, comparisonJson, extendedTestSetVersion, configs, backedUpSuiteWithParamsProcessing: true);
                        }

                    });

                    if (executeBackground)
                        ExecuteActionInBackground(export, "Exporting from region...", "Loading", null, null, true);
                    else
                        export();
                }
                catch (Exception ex)
                {
                    DeleteFolder(GlobalConfigs.TempWorkflowsFolder);
                    DeleteFolder(GlobalConfigs.TempExportFolder);
                    // This path also clears the temp test-case-definitions folder on failure.
                    DeleteFolder(GlobalConfigs.TempTestCaseDefinitionsFolder);
                    throw new Exception("Export failed. Reason: " + ex.Message, ex);
                }

            }
        }

        /// <summary>
        /// Writes one exported test case into the export folder as name.xml, and a test case's
        /// comparisons as name_comparison.xml. A package's cases go into its "cases" folder. The name is the
        /// node's name attribute, else the editor's.
        /// </summary>
        private static void ProcessTestCase(Editors.IEditorWindow editorWindow, XmlNode testCase, XmlNamespaceManager ns, bool isPackageCase, string comparisonJson,
                                            int extendedTestSetVersion, Configs configs, bool backedUpSuiteWithParamsProcessing = false)
        {
            // A missing node (for example, an empty scenario) fails the export rather than writing
            // an empty file.
            if (testCase == null)
                throw new Exception("The test case is not found in the exported definition");
            string name = (testCase as XmlElement)?.GetAttribute("name");
            if (string.IsNullOrEmpty(name))
                name = editorWindow.CurrentName;
            // CreateDirectory returns the existing folder when it is already there.
            // File.WriteAllText replaces a file of the same name, so cases that share a name leave
            // only the last one written.
            var folder = Directory.CreateDirectory(AddExtendedLengthPathPrefix(Path.Combine(GlobalConfigs.TempExportFolder, isPackageCase ? "cases" : string.Empty)));
            File.WriteAllText(Path.Combine(folder.FullName, name + ".xml"), testCase.OuterXml);
            if (!string.IsNullOrEmpty(comparisonJson))
                File.WriteAllText(Path.Combine(folder.FullName, name + "_comparison.xml"), comparisonJson);
        }

        /// <summary>
        /// Runs the export and then drops the temp workflows folder, so only the temp export
        /// folder's contents go into the archive at archiveFullName.
        /// </summary>
        public static FileInfo ExportAsZip(Editors.IEditorWindow editorWindow, IEnumerable<string> workflowsNames, string archiveFullName, bool executeBackground = true)
        {
            var archiveFullName_ = AddExtendedLengthPathPrefix(archiveFullName);

            Export(editorWindow, workflowsNames, executeBackground);

            DeleteFolder(GlobalConfigs.TempWorkflowsFolder);
            return CreateArchiveFromDirectory(GlobalConfigs.TempExportFolder, archiveFullName_);
        }

        public static void ExportBtn_Click(Editors.IEditorWindow editorWindow)
        {
            try
            {
                bool published = false;
                // The save dialog opens only when the background publish both completed and
                // reported success; otherwise nothing else happens and nothing is reported.
                if (ExecuteActionInBackground(() => published = GlobalConfigs.toolbarInfo.CurrentRegionDialog.PublishToRegionInVersionSupportingTestSuites(), "Publishing to region...", "Publish", "Cancel") && published)
                {
                    var saveDialog = new Microsoft.Win32.SaveFileDialog
                    {
                        Title = "Export",
                        FileName = string.IsNullOrEmpty(editorWindow.CurrentName) ? "Unnamed.rt" : editorWindow.CurrentName + ".rt",
                        CheckPathExists = true,
                        DefaultExt = ".rt",
                        Filter = "RT Package (*.rt)|*.rt"
                    };

                    if (saveDialog.ShowDialog(DialogService.GetActiveWindow()) ?? false)
                    {
                        // The workflows used by the edited item are offered in a dialog, and the
                        // checked ones are passed on as the workflow names for the export.
                        var configurations = GetExportConfigurations(editorWindow);

                        List<WorkflowItem> listOfSelection;

                        if (ExportWorkflowsDialog.ShowDialog(configurations, out listOfSelection))
                        {
                            var workflowsToIgnore = listOfSelection.Where(x => x.IsChecked)
                                                                   .Select(x => x.Name);

                            ExportAsZip(editorWindow, workflowsToIgnore, saveDialog.FileName, true);
                            // The temp export folder is removed only after the archive is created;
                            // on a failure the catch below only reports the error.
                            DeleteFolder(AddExtendedLengthPathPrefix(GlobalConfigs.TempExportFolder));

                            DialogService.ReportSuccess((editorWindow is Editors.IEditorTestCaseWindow ? "Test Case" : "Test Plan") + " has been successfully exported.", "");
                        }
                        else
                        {
                            // Cancelling the workflow dialog is raised as an exception so it is
                            // reported through the same failure dialog as a real error.
                            throw new Exception("Export process was canceled.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Export operation is failed", ex);
            }
        }
    }
}
