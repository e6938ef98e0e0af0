/*
 * Wraps the region's autotester file-operation service and a few configuration lookups in blocking
 * static helpers. Each file operation comes as a chain of three methods. A Raw method builds the
 * header-and-parameter map and sends it through WSWelriLor in a retry loop. A middle method turns
 * a negative answer into errorMessage, errorDetails and errorCode outs, or an exception, and
 * unpacks a successful base64, compressed payload. A Background method runs the middle one through
 * ExecuteActionInBackground under a progress dialog. The core dataset and matching getters reuse
 * sets held in GlobalConfigs.toolbarInfo.Details or read core_files.json from the region.
 */
using SolmeNex.DataExchange;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using System.Windows;
using TaskDialogInterop;
using System.IO;
using System.IO.Compression;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Threading;
using static RegressionTool.Utils;

namespace RegressionTool
{
    public static partial class Utils
    {
        /// <summary>
        /// Asks the region's EBS service for its interfaces and maps each interface name to true
        /// when its type is "core". The call blocks on .Result, so task failures surface wrapped in
        /// an AggregateException. A negative answer with status NO_DATA becomes a WarningException,
        /// which lets callers tell an empty region from a failed call. Any other negative status
        /// throws a plain Exception carrying the service message.
        /// </summary>
        public static Dictionary<string, bool> LoadInterfacesList()
        {
            // Keys are kept in the default string comparer's order. A repeated name overwrites the
            // earlier entry, so its last occurrence decides the core flag.
            SortedDictionary<string, bool> interfacesList = new SortedDictionary<string, bool>();

            var answ = SolmeNex.DataExchange.EBS.WSWelriLor2.WSRequest(null, GetRequestInterfacesList(), "string").Result;
            if (answ.isNegative)
            {
                if(answ.status != "NO_DATA")
                    throw new Exception(answ.message);

                throw new WarningException("No EBS interfaces found on the region");
            }

            JArray response = JArray.Parse(answ.message);

            if(response != null)
            {
                foreach (var r in response.Children())
                {
                    // Each array element is read as an object with name and type properties. For
                    // example, {"name":"A1","type":"core"} gives A1=true, {"name":"B2"} gives
                    // B2=false, and {"type":"core"} has no name and is skipped by the check below.
                    JProperty name = r.Children<JProperty>().FirstOrDefault(x => x.Name == "name");
                    string interfaceName = name?.Value.ToString();
                    
                    JProperty type = r.Children<JProperty>().FirstOrDefault(x => x.Name == "type");
                    // Only the exact lowercase value "core" marks a core interface; a missing type
                    // or any other value gives false.
                    bool isCoreInterface = type != null && type.Value.ToString() == "core";

                    if (!string.IsNullOrEmpty(interfaceName))
                    {
                        interfacesList[interfaceName] = isCoreInterface;
                    }
                }
            }

            // The sorted entries are copied into the plain Dictionary that callers receive; the
            // copy is filled by enumerating the sorted dictionary in key order.
            var result = new Dictionary<string, bool>(interfacesList);

            return result;
        }
        /// <summary>
        /// Reads cfg/core_files.json from the region and turns each string in its core_matchings
        /// array into a full region path by prefixing dynamic/msgcenter/auto_tester/. For example,
        /// "cfg/m1.xml" becomes "dynamic/msgcenter/auto_tester/cfg/m1.xml". Duplicate entries
        /// collapse in the set.
        /// </summary>
        public static HashSet<string> LoadCoreMatchings()
        {
            HashSet<string> result = new HashSet<string>();

            try
            {
                JObject obj = JObject.Parse(ReadFileFromRegion($"dynamic/msgcenter/auto_tester/cfg/core_files.json", true));

                // If the key is absent, the indexer gives null and the Count access below throws.
                // That failure, a non-array value, a non-string element and any read or parse
                // failure are all rethrown below with the "Failed to read core matchings" prefix
                // and the original as inner exception.
                JArray coreMatchings = (JArray)obj[$"core_matchings"];


                for(int i = 0, iLen = coreMatchings.Count; i < iLen; i++)
                {
                    result.Add($"dynamic/msgcenter/auto_tester/" + (string)coreMatchings[i]);
                }

                return result;
            }
            catch (Exception exc)
            {
                throw new Exception($"Failed to read core matchings. Reason: {exc.Message}", exc);
            }
        }

        /// <summary>
        /// Works like LoadCoreMatchings over the core_datasets array, with the same prefixing and
        /// error wrapping. It reads and parses core_files.json again on its own instead of sharing
        /// one read.
        /// </summary>
        public static HashSet<string> LoadCoreDatasets()
        {
            HashSet<string> result = new HashSet<string>();

            try
            {
                JObject obj = JObject.Parse(ReadFileFromRegion($"dynamic/msgcenter/auto_tester/cfg/core_files.json", true));

                JArray coreDatasets = (JArray)obj[$"core_datasets"];


                for (int i = 0, iLen = coreDatasets.Count; i < iLen; i++)
                {
                    result.Add($"dynamic/msgcenter/auto_tester/" + (string)coreDatasets[i]);
                }

                return result;
            }
            catch (Exception exc)
            {
                throw new Exception($"Failed to read core datasets. Reason: {exc.Message}", exc);
            }
        }

        /// <summary>
        /// Returns an empty set when no region dialog is open, since the null-conditional then
        /// yields null and ?? false applies, or when its Configs report the version as unsupported.
        /// Otherwise it loads the datasets from the region under a progress dialog only while
        /// Details.AvailableMatchingDefinitions is still null, and uses Details.CoreDatasets once
        /// that is set. With throwException true, a load failure reaches the caller.
        /// </summary>
        public static HashSet<string> GetCoreDatasets()
        {
            HashSet<string> datasetNames = new HashSet<string>();

            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog?.Configs.IsVersionSupportsGetCoreMatchings() ?? false)
            {
                if (GlobalConfigs.toolbarInfo.Details.AvailableMatchingDefinitions == null)
                {
                    ExecuteActionInBackground(
                        () => { datasetNames = LoadCoreDatasets(); },
                        dialogMessage: "Reading core datasets...",
                        dialogCaption: "Loading",
                        throwException: true);
                }
                else
                {
                    // This is the set held in Details itself, not a copy, so a caller that changes
                    // it changes the stored set.
                    datasetNames = GlobalConfigs.toolbarInfo.Details.CoreDatasets;
                }
            }

            return datasetNames;
        }

        /// <summary>
        /// Mirrors GetCoreDatasets for matchings. It uses the same version gate and the same
        /// AvailableMatchingDefinitions check to choose between Details.CoreMatchings and a fresh
        /// LoadCoreMatchings, and returns an empty set when unsupported.
        /// </summary>
        public static HashSet<string> GetCoreMatchings()
        {
            HashSet<string> matchingsNames = new HashSet<string>();

            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog?.Configs.IsVersionSupportsGetCoreMatchings() ?? false)
            {
                if (GlobalConfigs.toolbarInfo.Details.AvailableMatchingDefinitions == null)
                {
                    ExecuteActionInBackground(
                        () => { matchingsNames = LoadCoreMatchings(); },
                        dialogMessage: "Reading core matchings...",
                        dialogCaption: "Loading",
                        throwException: true);
                }
                else
                {
                    matchingsNames = GlobalConfigs.toolbarInfo.Details.CoreMatchings;
                }
            }

            return matchingsNames;
        }

        /// <summary>
        /// Sends the LIST_FILES request for one run and returns the raw answer, making up to
        /// retries attempts. Only the last attempt decides the outcome. For example, with retries
        /// of 3, two thrown calls followed by a negative answer return that negative answer after
        /// 15 seconds of sleeps.
        /// </summary>
        public static WSWelriLorAnsw ListFilesForRunRaw(string runCorrelationID, bool recursive, int timeout = 60000, int retries = 1)
        {
            string WelriLorRequestText;

            Dictionary<string, string> headerAndParameters = new Dictionary<string, string>();
            headerAndParameters.Add("Action", Utils.ActionType.FILE_OPERATIONS.ToString());
            headerAndParameters.Add("FileOperation", "LIST_FILES");
            headerAndParameters.Add("RunCorrelationID", runCorrelationID);
            // The recursive flag is sent as Y or N.
            headerAndParameters.Add("Recursive", recursive ? "Y" : "N");

            WSWelriLorAnsw response = null;
            Exception lastException = null;

            // With retries of zero or less, no request is made and null is returned.
            for (int i = 0; i < retries; i++)
            {
                try
                {
                    // Cleared before each attempt so that a thrown request leaves null rather than
                    // the previous attempt's negative answer; the check after the loop relies on
                    // this.
                    response = null;
                    response = SolmeNex.DataExchange.WSWelriLor.WSRequest(null, SolmeNex.DataExchange.WSWelriLor.GenerateWelriLorRequestText("http://www.vendor.example/autotester_utils", headerAndParameters, out WelriLorRequestText), "base64Binary", timeout).Result;
                    // A negative answer is thrown only to reach the catch and its retry; response
                    // still holds that answer.
                    if (response.isNegative)
                        throw new Exception();
                }
                catch (Exception exc)
                {
                    lastException = exc;
                    // The sleep also follows the final failed attempt, so a single attempt that
                    // fails still takes 5 more seconds to return.
                    System.Threading.Thread.Sleep(5000);
                    continue; // try again
                }

                // if everything was ok, break
                break;
            }

            // A thrown last attempt leaves response null and its exception is rethrown. A negative
            // last attempt leaves response set, so lastException is dropped and the negative
            // answer is returned for the caller to decode.
            if (response == null && lastException != null)
                throw lastException;

            return response;
        }
        /// <summary>
        /// Lists the files of a run as a set of paths, or returns null on a negative answer.
        /// Failures of the request itself propagate whatever throwException says; throwException
        /// only governs negative answers.
        /// </summary>
        public static HashSet<string> ListFilesForRun(string runCorrelationID, bool recursive, out string errorMessage, out string errorDetails, out int? errorCode, int timeout = 60000, int retries = 1, bool throwException = false)
        {
            HashSet<string> filesList = null;

            WSWelriLorAnsw response = ListFilesForRunRaw(runCorrelationID, recursive, timeout, retries);

            // The outs are set only once the request has returned; on success they stay null.
            errorMessage = null;
            errorDetails = null;
            errorCode = null;

            if (response.isNegative)
            {
                try
                {
                    // The error text is tried as a JSON object. For example, {"errorMessage":"Run
                    // not found"} gives that message, empty details and code 1. If the text is not
                    // a JSON object, or any field fails its cast (errorCode must convert to int),
                    // the catch replaces all three values with the raw message, empty details and
                    // code 1.
                    JObject errObj = JObject.Parse(response.message);
                    errorMessage = (string)errObj["errorMessage"] ?? string.Empty;
                    errorDetails = (string)errObj["errorDetails"] ?? string.Empty;
                    errorCode = (int?)errObj["errorCode"] ?? 1;
                }
                catch
                {
                    errorMessage = response.message;
                    errorDetails = string.Empty;
                    errorCode = 1;
                }

                // The thrown exception carries errorMessage as its message and errorDetails as the
                // message of its inner exception.
                if (throwException)
                    throw new Exception(errorMessage ?? string.Empty, new Exception(errorDetails ?? string.Empty));
            }
            else
            {
                filesList = new HashSet<string>();
                // The payload is base64. It is decoded, then decompressed by UnzipToBytes into
                // UTF-8 JSON: an array of strings such as ["a.xml","out/b.txt"]. Duplicates
                // collapse in the set.
                byte[] filesListZipedBytes = Convert.FromBase64String(response.message);
                filesListZipedBytes = SolmeNex.Core.Utils.UnzipToBytes(filesListZipedBytes);
                JArray jsonFilesList = JArray.Parse(Encoding.UTF8.GetString(filesListZipedBytes));
                filesList = new HashSet<string>();
                for (int i = 0, iLen=jsonFilesList.Count; i < iLen; i++)
                {
                    // Each element is cast to string; an element such as a nested object makes the
                    // cast throw.
                    filesList.Add((string)jsonFilesList[i]);
                }
            }

            return filesList;
        }

        /// <summary>
        /// Runs ListFilesForRun inside ExecuteActionInBackground with the given dialog text. The
        /// error values pass through locals because a lambda cannot capture out parameters; they
        /// are copied to the outs after the background call returns. throwException goes both to
        /// ListFilesForRun and to ExecuteActionInBackground.
        /// </summary>
        public static HashSet<string> ListFilesForRunBackground(string runCorrelationID, bool recursive, out string errorMessage, out string errorDetails, out int? errorCode, int timeout = 60000, int retries = 1, bool throwException = false, string dialogMessage = "Operation in progress...", string dialogCaption = "Executing")
        {
            HashSet<string> filesList = null;
            string errorMessageLocal = null;
            string errorDetailsLocal = null;
            int? errorCodeLocal = null;

            ExecuteActionInBackground(
                () => {
                    filesList = ListFilesForRun(runCorrelationID, recursive, out errorMessageLocal, out errorDetailsLocal, out errorCodeLocal, timeout, retries, throwException);
                },
                dialogMessage: dialogMessage,
                dialogCaption: dialogCaption,
                throwException: throwException
                );

            errorMessage = errorMessageLocal;
            errorDetails = errorDetailsLocal;
            errorCode = errorCodeLocal;

            return filesList;
        }

        // to be used when we need only the response raw message
        public static WSWelriLorAnsw GetFilesForRunByListRaw(string runCorrelationID, IEnumerable<string> filesToDownload, bool failOnNotFoundFiles, int timeout = 120000, int retries = 1)
        {
            string WelriLorRequestText;

            // Builds the GET_FILES_FOR_RUN_BY_LIST request. FailOnNotFoundFiles is sent as Y or N,
            // and the requested names as one compact JSON array, so a.xml and b/c.txt become
            // ["a.xml","b/c.txt"]. Sending and retrying work as in ListFilesForRunRaw, but with a
            // 120 second default timeout.
            Dictionary<string, string> headerAndParameters = new Dictionary<string, string>();
            headerAndParameters.Add("Action", Utils.ActionType.FILE_OPERATIONS.ToString());
            headerAndParameters.Add("FileOperation", "GET_FILES_FOR_RUN_BY_LIST");
            headerAndParameters.Add("RunCorrelationID", runCorrelationID);
            headerAndParameters.Add("FailOnNotFoundFiles", failOnNotFoundFiles ? "Y" : "N");
            JArray filesToList = new JArray();
            foreach (string file in filesToDownload)
            {
                filesToList.Add(file);
            }
            headerAndParameters.Add("FilesToList", filesToList.ToString(Newtonsoft.Json.Formatting.None));

            WSWelriLorAnsw response = null;
            Exception lastException = null;

            for (int i = 0; i < retries; i++)
            {
                try
                {
                    response = null;
                    response = SolmeNex.DataExchange.WSWelriLor.WSRequest(null, SolmeNex.DataExchange.WSWelriLor.GenerateWelriLorRequestText("http://www.vendor.example/autotester_utils", headerAndParameters, out WelriLorRequestText), "base64Binary", timeout).Result;
                    if (response.isNegative)
                        throw new Exception();
                }
                catch (Exception exc)
                {
                    lastException = exc;
                    System.Threading.Thread.Sleep(5000);
                    continue; // try again
                }

                // if everything was ok, break
                break;
            }

            if (response == null && lastException != null)
                throw lastException;

            return response;
        }
        /// <summary>
        /// Downloads the named files of a run into memory, keyed by each file's path inside the
        /// returned archive. A negative answer returns null with the outs decoded as in
        /// ListFilesForRun, or throws when throwException is set.
        /// </summary>
        public static Dictionary<string, byte[]> GetFilesForRunByList(string runCorrelationID, IEnumerable<string> filesToDownload, bool failOnNotFoundFiles, out string errorMessage, out string errorDetails, out int? errorCode, int timeout = 120000, int retries = 1, bool throwException = false)
        {
            errorMessage = null;
            errorDetails = null;
            errorCode = null;

            // An empty request list returns an empty dictionary before any call is made.
            if (filesToDownload.Count() == 0)
                return new Dictionary<string, byte[]>();

            Dictionary<string, byte[]> downloadedFiles = null;

            WSWelriLorAnsw response = GetFilesForRunByListRaw(runCorrelationID, filesToDownload, failOnNotFoundFiles, timeout, retries);

            if (response.isNegative)
            {
                try
                {
                    JObject errObj = JObject.Parse(response.message);
                    errorMessage = (string)errObj["errorMessage"] ?? string.Empty;
                    errorDetails = (string)errObj["errorDetails"] ?? string.Empty;
                    errorCode = (int?)errObj["errorCode"] ?? 1;
                }
                catch
                {
                    errorMessage = response.message;
                    errorDetails = string.Empty;
                    errorCode = 1;
                }

                if (throwException)
                    throw new Exception(errorMessage ?? string.Empty, new Exception(errorDetails ?? string.Empty));
            }
            else
            {
                downloadedFiles = new Dictionary<string, byte[]>();
                // The base64 payload decompresses through UnzipToBytes into the bytes of a zip
                // archive whose entries are the files.
                byte[] responseZip = Convert.FromBase64String(response.message);
                responseZip = SolmeNex.Core.Utils.UnzipToBytes(responseZip);

                using (MemoryStream responseStream = new MemoryStream(responseZip))
                {
                    using (ZipArchive archive = new ZipArchive(responseStream))
                    {
                        // Entries are not filtered: a directory entry, whose FullName ends in a
                        // slash, is stored with an empty byte array. Two entries with the same
                        // full name leave the later one's bytes.
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            using (Stream entryStream = entry.Open())
                            {
                                using (MemoryStream entryBytes = new MemoryStream())
                                {
                                    int bytesRead;
                                    byte[] buf = new byte[8192];
                                    // Copies the entry in 8 KB chunks until Read returns 0 at the
                                    // end of the entry.
                                    while ((bytesRead = entryStream.Read(buf, 0, buf.Length)) > 0)
                                        entryBytes.Write(buf, 0, bytesRead);

                                    downloadedFiles[entry.FullName] = entryBytes.ToArray();
                                }
                            }
                        }
                    }
                }
            }

            return downloadedFiles;
        }

        /// <summary>
        /// Background wrapper of GetFilesForRunByList. The empty-list check is repeated here, so an
        /// empty request returns at once without starting the background action. The error values
        /// pass through locals as in ListFilesForRunBackground.
        /// </summary>
        public static Dictionary<string, byte[]> GetFilesForRunByListBackground(string runCorrelationID, IEnumerable<string> filesToDownload, bool failOnNotFoundFiles, out string errorMessage, out string errorDetails, out int? errorCode, int timeout = 120000, int retries = 1, bool throwException = false, string dialogMessage = "Operation in progress...", string dialogCaption = "Executing")
        {
            errorMessage = null;
            errorDetails = null;
            errorCode = null;

            if (filesToDownload.Count() == 0)
                return new Dictionary<string, byte[]>();

            Dictionary<string, byte[]> downloadedFiles = null;
            string errorMessageLocal = null;
            string errorDetailsLocal = null;
            int? errorCodeLocal = null;

            ExecuteActionInBackground(
                () =>
                {
                    downloadedFiles = GetFilesForRunByList(runCorrelationID, filesToDownload, failOnNotFoundFiles, out errorMessageLocal, out errorDetailsLocal, out errorCodeLocal, timeout, retries, throwException);
                },
                dialogMessage: dialogMessage,
                dialogCaption: dialogCaption,
                throwException: throwException
                );

            errorMessage = errorMessageLocal;
            errorDetails = errorDetailsLocal;
            errorCode = errorCodeLocal;
            return downloadedFiles;
        }

        /// <summary>
        /// Downloads the named files and writes them straight to disk. filesToDownload maps each
        /// remote name, sent as the request list, to its local save path. Every entry name in the
        /// returned archive must be one of those keys, or the lookup throws KeyNotFoundException.
        /// Error handling and the early return on empty input match GetFilesForRunByList.
        /// </summary>
        public static void GetFilesForRunByListAndSave(string runCorrelationID, Dictionary<string, string> filesToDownload, bool failOnNotFoundFiles, out string errorMessage, out string errorDetails, out int? errorCode, int timeout = 120000, int retries = 1, bool throwException = false)
        {
            errorMessage = null;
            errorDetails = null;
            errorCode = null;

            if (filesToDownload.Count() == 0)
                return;

            WSWelriLorAnsw response = GetFilesForRunByListRaw(runCorrelationID, filesToDownload.Keys, failOnNotFoundFiles, timeout, retries);

            if (response.isNegative)
            {
                try
                {
                    JObject errObj = JObject.Parse(response.message);
                    errorMessage = (string)errObj["errorMessage"] ?? string.Empty;
                    errorDetails = (string)errObj["errorDetails"] ?? string.Empty;
                    errorCode = (int?)errObj["errorCode"] ?? 1;
                }
                catch
                {
                    errorMessage = response.message;
                    errorDetails = string.Empty;
                    errorCode = 1;
                }

                if (throwException)
                    throw new Exception(errorMessage ?? string.Empty, new Exception(errorDetails ?? string.Empty));
            }
            else
            {
                byte[] responseZip = Convert.FromBase64String(response.message);
                responseZip = SolmeNex.Core.Utils.UnzipToBytes(responseZip);

                using (MemoryStream responseStream = new MemoryStream(responseZip))
                {
                    using (ZipArchive archive = new ZipArchive(responseStream))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            using (Stream entryStream = entry.Open())
                            {
                                FileInfo fileInfo = new FileInfo(filesToDownload[entry.FullName]);
                                // Creates any missing parent folders of the target path; existing
                                // folders are left alone.
                                fileInfo.Directory.Create();

                                // FileMode.Create makes a new file or truncates an existing one,
                                // so an earlier download at the same path is replaced.
                                using (FileStream fileStream = new FileStream(filesToDownload[entry.FullName], FileMode.Create, FileAccess.Write))
                                {
                                    int bytesRead;
                                    byte[] buf = new byte[8192];
                                    while ((bytesRead = entryStream.Read(buf, 0, buf.Length)) > 0)
                                        fileStream.Write(buf, 0, bytesRead);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Background wrapper of GetFilesForRunByListAndSave. It has the same early return on an
        /// empty map and passes the outs back through locals.
        /// </summary>
        public static void GetFilesForRunByListAndSaveBackground(string runCorrelationID, Dictionary<string, string> filesToDownload, bool failOnNotFoundFiles, out string errorMessage, out string errorDetails, out int? errorCode, int timeout = 120000, int retries = 1, bool throwException = false, string dialogMessage = "Operation in progress...", string dialogCaption = "Executing")
        {
            errorMessage = null;
            errorDetails = null;
            errorCode = null;

            if (filesToDownload.Count() == 0)
                return;

            string errorMessageLocal = null;
            string errorDetailsLocal = null;
            int? errorCodeLocal = null;

            ExecuteActionInBackground(
                () =>
                {
                    GetFilesForRunByListAndSave(runCorrelationID, filesToDownload, failOnNotFoundFiles, out errorMessageLocal, out errorDetailsLocal, out errorCodeLocal, timeout, retries, throwException);
                },
                dialogMessage: dialogMessage,
                dialogCaption: dialogCaption,
                throwException: throwException
                );

            errorMessage = errorMessageLocal;
            errorDetails = errorDetailsLocal;
            errorCode = errorCodeLocal;
        }
            
        // to be used when we need only the response raw message
        public static WSWelriLorAnsw GetInitialFilesForRunRaw(string runCorrelationID, int timeout = 60000, int retries = 1)
        {
            string WelriLorRequestText;

            // Sends GET_INITIAL_FILES_FOR_RUN with only the run ID and retries as
            // ListFilesForRunRaw does. Its own default timeout is 60 seconds, but
            // GetInitialFilesForRunAndSave always passes its own value, 120 seconds by default.
            Dictionary<string, string> headerAndParameters = new Dictionary<string, string>();
            headerAndParameters.Add("Action", Utils.ActionType.FILE_OPERATIONS.ToString());
            headerAndParameters.Add("FileOperation", "GET_INITIAL_FILES_FOR_RUN");
            headerAndParameters.Add("RunCorrelationID", runCorrelationID);

            WSWelriLorAnsw response = null;
            Exception lastException = null;

            for (int i = 0; i < retries; i++)
            {
                try
                {
                    response = null;
                    response = SolmeNex.DataExchange.WSWelriLor.WSRequest(null, SolmeNex.DataExchange.WSWelriLor.GenerateWelriLorRequestText("http://www.vendor.example/autotester_utils", headerAndParameters, out WelriLorRequestText), "base64Binary", timeout).Result;
                    if (response.isNegative)
                        throw new Exception();
                }
                catch (Exception exc)
                {
                    lastException = exc;
                    System.Threading.Thread.Sleep(5000);
                    continue; // try again
                }

                // if everything was ok, break
                break;
            }

            if (response == null && lastException != null)
                throw lastException;

            return response;
        }

        /// <summary>
        /// Fetches a run's initial files package and unpacks it under savePath, keeping the
        /// archive's folder layout. The base64 answer is decompressed by UnzipToBytes into a zip
        /// archive. A negative answer writes nothing and is reported through the outs, or thrown,
        /// as in ListFilesForRun.
        /// </summary>
        public static void GetInitialFilesForRunAndSave(string runCorrelationID, string savePath, out string errorMessage, out string errorDetails, out int? errorCode, int timeout = 120000, int retries = 1, bool throwException = false)
        {
            WSWelriLorAnsw response = GetInitialFilesForRunRaw(runCorrelationID, timeout, retries);

            errorMessage = null;
            errorDetails = null;
            errorCode = null;

            if (response.isNegative)
            {
                try
                {
                    JObject errObj = JObject.Parse(response.message);
                    errorMessage = (string)errObj["errorMessage"] ?? string.Empty;
                    errorDetails = (string)errObj["errorDetails"] ?? string.Empty;
                    errorCode = (int?)errObj["errorCode"] ?? 1;
                }
                catch
                {
                    errorMessage = response.message;
                    errorDetails = string.Empty;
                    errorCode = 1;
                }

                if (throwException)
                    throw new Exception(errorMessage ?? string.Empty, new Exception(errorDetails ?? string.Empty));
            }
            else
            {
                byte[] pkgZip = Convert.FromBase64String(response.message);
                pkgZip = SolmeNex.Core.Utils.UnzipToBytes(pkgZip);

                using (MemoryStream pkgStream = new MemoryStream(pkgZip))
                {
                    using (ZipArchive archive = new ZipArchive(pkgStream))
                    {
                        // A run followed again is downloaded into the same folder: its files are replaced.
                        foreach (ZipArchiveEntry entry in archive.Entries.Where(e => e.Name.Length > 0))
                        {
                            // Entries with an empty Name, which are directory entries, are skipped
                            // by the filter above. Folders are made from each file's own path
                            // instead, so x/y/a.txt first creates savePath/x/y.
                            string path = Path.Combine(savePath, entry.FullName);
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            entry.ExtractToFile(path, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Background wrapper of GetInitialFilesForRunAndSave; the outs pass back through locals
        /// because the lambda cannot capture them.
        /// </summary>
        public static void GetInitialFilesForRunAndSaveBackground(string runCorrelationID, string savePath, out string errorMessage, out string errorDetails, out int? errorCode, int timeout = 120000, int retries = 1, bool throwException = false, string dialogMessage = "Operation in progress...", string dialogCaption = "Executing")
        {
            string errorMessageLocal = null;
            string errorDetailsLocal = null;
            int? errorCodeLocal = null;

            ExecuteActionInBackground(
                () =>
                {
                    GetInitialFilesForRunAndSave(runCorrelationID, savePath, out errorMessageLocal, out errorDetailsLocal, out errorCodeLocal, timeout, retries, throwException);
                },
                dialogMessage: dialogMessage,
                dialogCaption: dialogCaption,
                throwException: throwException
                );

            errorMessage = errorMessageLocal;
            errorDetails = errorDetailsLocal;
            errorCode = errorCodeLocal;
        }

        /// <summary>
        /// Asks the service to delete the results of several runs in one DELETE_RUNS_RESULTS
        /// request. Retrying works as in ListFilesForRunRaw.
        /// </summary>
        public static WSWelriLorAnsw DeleteRunsResultsRaw(IEnumerable<string> runCorrelationIDs, int timeout = 120000, int retries = 1)
        {
            string WelriLorRequestText;

            Dictionary<string, string> headerAndParameters = new Dictionary<string, string>();
            headerAndParameters.Add("Action", Utils.ActionType.FILE_OPERATIONS.ToString());
            headerAndParameters.Add("FileOperation", "DELETE_RUNS_RESULTS");
            // The IDs are joined with commas into the single RunCorrelationID value, so r1 and r2
            // are sent as "r1,r2".
            headerAndParameters.Add("RunCorrelationID", string.Join(",", runCorrelationIDs));

            WSWelriLorAnsw response = null;
            Exception lastException = null;

            for (int i = 0; i < retries; i++)
            {
                try
                {
                    response = null;
                    response = SolmeNex.DataExchange.WSWelriLor.WSRequest(null, SolmeNex.DataExchange.WSWelriLor.GenerateWelriLorRequestText("http://www.vendor.example/autotester_utils", headerAndParameters, out WelriLorRequestText), "base64Binary", timeout).Result;
                    if (response.isNegative)
                        throw new Exception();
                }
                catch (Exception exc)
                {
                    lastException = exc;
                    System.Threading.Thread.Sleep(5000);
                    continue; // try again
                }

                // if everything was ok, break
                break;
            }

            if (response == null && lastException != null)
                throw lastException;

            return response;
        }
        /// <summary>
        /// Deletes run results and reports only failure: a successful answer's payload is never
        /// read, so the outs stay null. A negative answer is decoded into the outs, or thrown, as
        /// in ListFilesForRun.
        /// </summary>
        public static void DeleteRunsResults(IEnumerable<string> runCorrelationIDs, out string errorMessage, out string errorDetails, out int? errorCode, int timeout = 120000, int retries = 1, bool throwException = false)
        {
            errorMessage = null;
            errorDetails = null;
            errorCode = null;

            // An empty ID list returns before any request is sent.
            if (runCorrelationIDs.Count() == 0)
                return;

            WSWelriLorAnsw response = DeleteRunsResultsRaw(runCorrelationIDs, timeout, retries);

            if (response.isNegative)
            {
                try
                {
                    JObject errObj = JObject.Parse(response.message);
                    errorMessage = (string)errObj["errorMessage"] ?? string.Empty;
                    errorDetails = (string)errObj["errorDetails"] ?? string.Empty;
                    errorCode = (int?)errObj["errorCode"] ?? 1;
                }
                catch
                {
                    errorMessage = response.message;
                    errorDetails = string.Empty;
                    errorCode = 1;
                }

                if (throwException)
                    throw new Exception(errorMessage ?? string.Empty, new Exception(errorDetails ?? string.Empty));
            }
        }
        /// <summary>
        /// Background wrapper of DeleteRunsResults. It has no empty check of its own, so for an
        /// empty list the background action still starts and DeleteRunsResults returns at once
        /// inside it.
        /// </summary>
        public static void DeleteRunsResultsBackground(IEnumerable<string> runCorrelationIDs, out string errorMessage, out string errorDetails, out int? errorCode, int timeout = 120000, int retries = 1, bool throwException = false, string dialogMessage = "Operation in progress...", string dialogCaption = "Executing")
        {
            string errorMessageLocal = null;
            string errorDetailsLocal = null;
            int? errorCodeLocal = null;

            ExecuteActionInBackground(
                () =>
                {
                    DeleteRunsResults(runCorrelationIDs, out errorMessageLocal, out errorDetailsLocal, out errorCodeLocal, timeout, retries, throwException);
                },
                dialogMessage: dialogMessage,
                dialogCaption: dialogCaption,
                throwException: throwException
                );

            errorMessage = errorMessageLocal;
            errorDetails = errorDetailsLocal;
            errorCode = errorCodeLocal;
        }

        /// <summary>
        /// Sends CANCEL_RUN for one run, using the retry loop of ListFilesForRunRaw and a 120
        /// second default timeout.
        /// </summary>
        public static WSWelriLorAnsw CancelRunRaw(string runCorrelationID, int timeout = 120000, int retries = 1)
        {
            string WelriLorRequestText;

            Dictionary<string, string> headerAndParameters = new Dictionary<string, string>();
            headerAndParameters.Add("Action", Utils.ActionType.FILE_OPERATIONS.ToString());
            headerAndParameters.Add("FileOperation", "CANCEL_RUN");
            headerAndParameters.Add("RunCorrelationID", runCorrelationID);

            WSWelriLorAnsw response = null;
            Exception lastException = null;

            for (int i = 0; i < retries; i++)
            {
                try
                {
                    response = null;
                    response = SolmeNex.DataExchange.WSWelriLor.WSRequest(null, SolmeNex.DataExchange.WSWelriLor.GenerateWelriLorRequestText("http://www.vendor.example/autotester_utils", headerAndParameters, out WelriLorRequestText), "base64Binary", timeout).Result;
                    if (response.isNegative)
                        throw new Exception();
                }
                catch (Exception exc)
                {
                    lastException = exc;
                    System.Threading.Thread.Sleep(5000);
                    continue; // try again
                }

                // if everything was ok, break
                break;
            }

            if (response == null && lastException != null)
                throw lastException;

            return response;
        }
        /// <summary>
        /// Requests cancellation of a run. As with DeleteRunsResults, nothing is read from a
        /// successful answer and the outs stay null. A negative answer is decoded into the outs, or
        /// thrown when throwException is set.
        /// </summary>
        public static void CancelRun(string runCorrelationID, out string errorMessage, out string errorDetails, out int? errorCode, int timeout = 120000, int retries = 1, bool throwException = false)
        {
            errorMessage = null;
            errorDetails = null;
            errorCode = null;

            WSWelriLorAnsw response = CancelRunRaw(runCorrelationID, timeout, retries);

            if (response.isNegative)
            {
                try
                {
                    JObject errObj = JObject.Parse(response.message);
                    errorMessage = (string)errObj["errorMessage"] ?? string.Empty;
                    errorDetails = (string)errObj["errorDetails"] ?? string.Empty;
                    errorCode = (int?)errObj["errorCode"] ?? 1;
                }
                catch
                {
                    errorMessage = response.message;
                    errorDetails = string.Empty;
                    errorCode = 1;
                }

                if (throwException)
                    throw new Exception(errorMessage ?? string.Empty, new Exception(errorDetails ?? string.Empty));
            }
        }
        /// <summary>
        /// Background wrapper of CancelRun; the outs pass back through locals after
        /// ExecuteActionInBackground returns.
        /// </summary>
        public static void CancelRunBackground(string runCorrelationID, out string errorMessage, out string errorDetails, out int? errorCode, int timeout = 120000, int retries = 1, bool throwException = false, string dialogMessage = "Operation in progress...", string dialogCaption = "Executing")
        {
            string errorMessageLocal = null;
            string errorDetailsLocal = null;
            int? errorCodeLocal = null;

            ExecuteActionInBackground(
                () =>
                {
                    CancelRun(runCorrelationID, out errorMessageLocal, out errorDetailsLocal, out errorCodeLocal, timeout, retries, throwException);
                },
                dialogMessage: dialogMessage,
                dialogCaption: dialogCaption,
                throwException: throwException
                );

            errorMessage = errorMessageLocal;
            errorDetails = errorDetailsLocal;
            errorCode = errorCodeLocal;
        }
    }
}
