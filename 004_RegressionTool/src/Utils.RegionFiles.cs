/*
 * Moves files and folder listings between the local machine and a remote region through
 * file-manager calls and request messages, and merges mismatches profiles before uploading them.
 * Downloads ask for a comma-joined list of paths and get back base64 text holding compressed data,
 * which is then read as the entries of a zip archive. Uploads either go through the file manager
 * or are packed into one local zip, saved to an inbox folder and then named in a SAVEFILES
 * request. Version checks on the current region's configs in GlobalConfigs pick which path runs,
 * and several methods marshal work onto the WPF dispatcher or run it behind a busy dialog. Errors
 * come back through out parameters, are rethrown wrapped with a message, or are shown through
 * DialogService, and two helpers turn 1-based column numbers into spreadsheet column letters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Office;
using Threading = System.Threading;
using Microsoft.Win32;
using System.ComponentModel;
using TaskDialogInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using RegressionTool.Components.Helpers;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using static SolmeNex.DataExchange.WSWelriLor;
using static SolmeNex.DataExchange.FileManager;

namespace RegressionTool
{
    public static partial class Utils
    {
        /// <summary>
        /// Local merge and upload profile function, uses legacy operations to accomplish the work.
        /// </summary>
        private static void mergeAndUploadProfileLegacy(MismatchesProfileParser.MismatchesProfile incomingProfile, string remoteFolder, string remoteProfilePath, string targetFileID, bool reportSuccess)
        {
            // Splits the remote profile path at its last forward or back slash, so either
            // separator works; e.g. "profiles/a/prof.cfg" gives remoteFolderName "profiles/a/",
            // with the trailing slash kept for concatenation, and profileName "prof.cfg". Without
            // a separator the folder stays empty and the whole path is the name.
            int separator = Math.Max(remoteProfilePath.LastIndexOf('/'), remoteProfilePath.LastIndexOf('\\'));
            string remoteFolderName = string.Empty;
            string profileName = remoteProfilePath;
            if (separator >= 0)
            {
                remoteFolderName = profileName.Substring(0, separator + 1);
                profileName = profileName.Substring(separator + 1);
            }
            // Drops only the last extension, so "prof.v2.cfg" becomes "prof.v2"; this stripped
            // name is the stem of the two companion files ending in "_current.dat" and
            // "_prior.dat".
            profileName = profileName.Contains('.') ? profileName.Substring(0, profileName.LastIndexOf('.')) : profileName;
            // Receives the exception raised inside the background action; the failure and success
            // handling below reads it once ExecuteActionInBackground has returned.
            Exception exc;
            if (!ExecuteActionInBackground(() =>
            {
                var fm = new FileManager();
                string[] remoteFilesList = null;
                // The folder listing is fetched synchronously on the UI dispatcher while the rest
                // of the action stays on the background thread; the listing is split on newlines
                // into bare file names.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    remoteFilesList = fm.GetListFiles(remoteFolderName, false, remoteFolder).Split('\n');
                });
                //Collect files to download
                List<string> files = new List<string>()
                {
                    remoteProfilePath
                };
                // Companion files are requested only when the listing names them exactly, so a
                // profile without them downloads just the profile file and the parser then
                // receives null for the missing texts.
                if (remoteFilesList.Contains(profileName + "_current.dat"))
                {
                    files.Add(remoteFolderName + profileName + "_current.dat");
                }
                if (remoteFilesList.Contains(profileName + "_prior.dat"))
                {
                    files.Add(remoteFolderName + profileName + "_prior.dat");
                }
                //Download files
                var requestResult = PerformOperationOnFilesList(string.Join(",", files), ActionType.GETFILES);
                // A negative answer carries its error text in message; throwing here ends the
                // background action, so it reports failure with that text.
                if (requestResult.isNegative)
                {
                    throw new Exception(requestResult.message);
                }
                // The answer payload is base64 text of compressed data; after decoding and
                // unzipping, the bytes form a zip archive whose entries are the requested files.
                byte[] data = Convert.FromBase64String(requestResult.message);
                data = SolmeNex.Core.Utils.UnzipToBytes(data);
                string currentLiveLock = null;
                string priorLiveLock = null;
                string serverProfileStr = null;
                using (var mem = new MemoryStream(data))
                using (var zip = new ZipArchive(mem))
                {
                    // Entries are classified by name suffix only: "_current.dat" and "_prior.dat"
                    // fill the two comment libraries, any ".cfg" entry becomes the profile text,
                    // and other entries are ignored.
                    foreach (var entry in zip.Entries)
                    {
                        using (var rdr = new StreamReader(entry.Open()))
                        {
                            if (entry.Name.EndsWith("_current.dat"))
                            {
                                currentLiveLock = rdr.ReadToEnd();
                            }
                            else if (entry.Name.EndsWith("_prior.dat"))
                            {
                                priorLiveLock = rdr.ReadToEnd();
                            }
                            else if (entry.Name.EndsWith(".cfg"))
                            {
                                serverProfileStr = rdr.ReadToEnd();
                            }
                        }
                    }
                }
                // Parse takes the server profile and both companion texts together, so the parsed
                // profile carries its current and prior comment libraries.
                var parser = new MismatchesProfileParser();
                parser.Parse(serverProfileStr, currentLiveLock, priorLiveLock);
                var imprtedProfile = parser.Profile;
                //Merge profiles
                var mergedProfile = MismatchesProfileParser.MismatchesProfile.MergeProfiles(incomingProfile, imprtedProfile, false, targetFileID);
                var mergedProfileText = mergedProfile.ToString();
                var mergedCurrentLiveLockText = mergedProfile.CurrentCommentsLibrary.ToString();
                var mergedPriorLiveLockText = mergedProfile.PriorCommentsLibrary.ToString();
                //Upload
                Tester.SaveFile(remoteFolder, remoteProfilePath, !string.IsNullOrEmpty(mergedProfileText) ? Encoding.UTF8.GetBytes(mergedProfileText) : new byte[1]);
                Tester.SaveFile(remoteFolder, remoteFolderName + profileName + "_current.dat", !string.IsNullOrEmpty(mergedCurrentLiveLockText) ? Encoding.UTF8.GetBytes(mergedCurrentLiveLockText) : new byte[1]);
                Tester.SaveFile(remoteFolder, remoteFolderName + profileName + "_prior.dat", !string.IsNullOrEmpty(mergedPriorLiveLockText) ? Encoding.UTF8.GetBytes(mergedPriorLiveLockText) : new byte[1]);
            },
                "Applying changes...", "Operation in Progress", null, out exc))
            {
                //Failed to upload
                if (reportSuccess)
                {
                    // Failure handling depends on reportSuccess: an interactive caller gets an
                    // error dialog naming the profile path, otherwise the captured exception is
                    // rethrown to the caller.
                    DialogService.ReportException("Failed to upload profile '" + remoteProfilePath + "'.", exc.Message);
                }
                else
                {
                    throw exc;
                }
            }
            // Success is shown only when requested and no exception was captured; the dialog call
            // is marshalled to the dispatcher and any exception it throws is swallowed.
            if (reportSuccess && exc == null)
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DialogService.ReportSuccess("Profile has been successfully uploaded");
                    });
                }
                catch (Exception)
                {
                    //Main window can be closed
                }
            }
        }
        /// <summary>
        /// Greates mismatches profile revision via server request with profile body being provided in request data payload
        /// </summary>
        private static void mergeAndUploadProfileViaAPI(MismatchesProfileParser.MismatchesProfile mismatchesProfileUpdates, string runCorrelationID, string testCaseName, string comparisonID, bool reportSuccess)
        {
            try
            {
                // The revision request runs with 120000 and the other literal arguments as given,
                // and returns a request correlation ID, a status and an estimated timeout through
                // out parameters; only the correlation ID is read here.
                CreateMismatchesProfileRevisionBackground(runCorrelationID, testCaseName, comparisonID, mismatchesProfileUpdates, out string requestCorrelationId, out string requestStatus, out int? estimatedTimeout, 120000, 1, true, "Operation in progress...", "Executing");
                // The success dialog appears only when reportSuccess is set and the returned
                // request correlation ID is empty; a non-empty ID produces no message here.
                if (reportSuccess && string.IsNullOrEmpty(requestCorrelationId))
                {
                    DialogService.ReportSuccess("Mismatches profile revision has been successfully created");
                }
            }
            catch(Exception ex)
            {
                // Every exception is shown in a dialog and swallowed whatever reportSuccess is,
                // unlike the legacy path, which rethrows when reportSuccess is false; callers of
                // this path therefore never receive an exception from it.
                DialogService.ReportException("Failed to create mismatches profile revision", ex);
            }
        }
        /// <summary>
        /// Merges and uploads mismatches profile revision. Uses the mismatches profiles operations API or (if back-end version is outdated) fallback legacy approach (download -> merge -> upload).
        /// </summary>
        public static void MergeAndUploadProfile(
          MismatchesProfileParser.MismatchesProfile mismatchesProfileUpdates, 
          string remoteFolder, 
          string remoteProfilePath, 
          string runCorrelationID, 
          string testCaseName, 
          string comparisonID, 
          bool useMismatchesProfilesOperationsAPI, 
          bool reportSuccess)
        {
            // The operations API is used only when the caller asks for it and the current region's
            // back end reports support; otherwise the download-merge-upload path runs, with
            // comparisonID passed as the target file ID of the merge.
            if (useMismatchesProfilesOperationsAPI && GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsMismatchesProfilesOperations())
            {
                mergeAndUploadProfileViaAPI(mismatchesProfileUpdates, runCorrelationID, testCaseName, comparisonID, reportSuccess);
            }
            else
            {
                mergeAndUploadProfileLegacy(mismatchesProfileUpdates, remoteFolder, remoteProfilePath, comparisonID, reportSuccess);
            }
        }

        /// <summary>
        /// Converts a 1-based column number to letters by repeatedly taking (Num1-1) % 26, in
        /// 0..25, as the next letter to the left. For 28: 27 % 26 = 1 gives "B" and (28-1)/26 = 1;
        /// then 0 gives "A" and (1-0)/26 = 0, so the result is "AB". For 26 the first step gives
        /// "Z" and (26-25)/26 = 0. Zero or negative input returns an empty string.
        /// </summary>
        public static string FormatDimensionForExcelColumnIndex(int Num)
        {
            int Num1 = Num;
            string str = string.Empty;
            while (Num1 > 0)
            {
                int num = (Num1 - 1) % 26;
                str = Convert.ToChar(65 + num).ToString() + str;
                Num1 = (Num1 - num) / 26;
            }
            return str;
        }

        /// <summary>
        /// Produces the same letters as FormatDimensionForExcelColumnIndex for a 1-based column
        /// number, first finding how many letters are needed and then writing the offset within
        /// that length in base 26, with 'A' for zero.
        /// </summary>
        public static string GetExcelCellReferenceByColumnNmber(int columnNumber)
        {
            // https://stackoverflow.com/questions/5562464/convert-column-index-to-column-name-in-excel/42814681#42814681

            columnNumber -= 1; //this is how it is in ExcelHelper
            int alphabetLength = 26;
            int bucket = alphabetLength;
            int totalSum = 0;
            int asciiOffset = 65; //A
            int columnReferenceLength = 1;
            // Each pass adds the count of all references of the current length (26, then 676, ...)
            // and lengthens the reference by one. For input 28 the number is 27: 0 + 26 <= 27 adds
            // 26 and sets length 2, then 26 + 676 > 27 stops, leaving offset 1.
            while (totalSum + bucket <= columnNumber)
            {
                totalSum += bucket;
                bucket *= alphabetLength;
                columnReferenceLength += 1;
            }
            columnNumber -= totalSum;

            // Offset 1 becomes the single digit 'B'; digits are collected least significant first,
            // and an offset of zero collects nothing.
            List<char> reversedColumnReference = new List<char>();
            // convert the columnNumber into a base-26 number where each value v in [0..25] is represented by capital letters ['A'..'Z']
            while (columnNumber > 0)
            {
                reversedColumnReference.Add((char)((columnNumber % alphabetLength) + asciiOffset));
                columnNumber /= alphabetLength;
            }

            StringBuilder columnReference = new StringBuilder();
            // Missing leading digits are written as 'A' up to the required length, so offset 1 at
            // length 2 gives "AB", and input 27 (offset 0, length 2) gives "AA".
            for (int i = reversedColumnReference.Count; i < columnReferenceLength; i++)
            {
                columnReference.Append('A'); //padding to ensure that the column reference has sufficient length
            }
            for (int i = reversedColumnReference.Count - 1; i >= 0; i--)
            {
                columnReference.Append(reversedColumnReference[i]);
            }

            return columnReference.ToString();
        }

        /// <summary>
        /// Scans the testCases array in order and returns the first entry that matches, or null if
        /// none does. A null testCaseId matches any test case. When both the argument and the entry
        /// have a comparisonID they must be equal, and file names are not checked. When either side
        /// lacks one, the original and reporting file names must match leftFileName and
        /// rightFileName, with each null argument acting as a wildcard.
        /// </summary>
        public static JObject getSummaryObjectForComparison(JObject comparisonSummaryObject, string testCaseId, string comparisonID, string leftFileName, string rightFileName)
        {
            var testCases = (JArray)comparisonSummaryObject["testCases"];
            for (int i = 0, size = testCases.Count; i < size; ++i)
            {
                var testCaseObject = (JObject)testCases[i];
                string jsonTestCaseId = (string)testCaseObject["testCaseId"];
                // comparisonID is optional in the JSON; it stays null when the property is absent,
                // which switches matching for that entry to file names.
                string jsonComparisonID = null;
                if (testCaseObject["comparisonID"] != null)
                {
                    jsonComparisonID = (string)testCaseObject["comparisonID"];
                }
                string jsonOriginalFileName = (string)testCaseObject["originalFileName"]; //Note: aka left file name
                string jsonReportingFileName = (string)testCaseObject["reportingFileName"]; //Note: aka right file name

                if ((jsonTestCaseId == testCaseId || testCaseId == null)
                    && ((jsonComparisonID != null && comparisonID != null && comparisonID == jsonComparisonID) ||
                        (jsonComparisonID == null || comparisonID == null) && (jsonOriginalFileName == leftFileName || leftFileName == null) && (jsonReportingFileName == rightFileName || rightFileName == null)))
                    return testCaseObject;
            }
            return null;
        }

        /// <summary>
        /// Returns true as soon as the test set folder has a subfolder whose name is not one of the
        /// four system names. The set uses the default case-sensitive string comparison, so
        /// "Profiles" counts as non-system, and a folder with no subfolders returns false.
        /// </summary>
        public static bool IsAdvancedTestPlan(string testSetFolderPath)
        {
            //The rule is simple: check for folders that are not equal to any system folders
            HashSet<string> folderNames = new HashSet<string>(new string[] { "dataset", "definition", "initialsetup", "profiles" });
            foreach (var folder in new DirectoryInfo(testSetFolderPath).EnumerateDirectories())
            {
                if (!folderNames.Contains(folder.Name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Method used to save files on region.
        /// </summary>
        /// <param name="dataList">A list of files (<see cref="FileInfo"/>) to save.</param>
        /// <param name="errorMessage">Value of the exception thrown during the operation (if there are any).</param>
        /// <param name="useExecuteActionInBackground">Allows to disable the use of ExecuteActionInBackground delegate that allows (by-default) to show a dialog during saving. Should be disabled if the save operation happens in a backround thread (not a UI thread) to prevent crash of the application.</param>
        /// <returns>A value indicating whether file was saved successfully or not.</returns>
        public static bool SaveByList(
            List<SolmeNex.DataExchange.FileManager.FileInfo> dataList,
            out Exception errorMessage, 
            bool useExecuteActionInBackground = true)
        {
            // errorMessage starts null so the final return reports success only if no branch set
            // it.
            errorMessage = null;
            // Back ends that support saving by archive get every file in one zip upload; others go
            // through the file manager directly.
            bool supportsSaveByArchive = GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportingSavingByArchive();
            if (supportsSaveByArchive)
            {
                if (!SaveByListUsingArchive(dataList, out errorMessage, useExecuteActionInBackground))
                    return false;
            }
            else
            {
                try
                {
                    var fm = new SolmeNex.DataExchange.FileManager();
                    // With useExecuteActionInBackground true, the file-manager save runs
                    // synchronously on the UI dispatcher; with false, the background variant is
                    // called on the current thread.
                    if (useExecuteActionInBackground)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            fm.SaveByList(dataList,
                                FileManager.ProcessMode.AUTO, null);
                        });
                    }
                    else
                    {
                        fm.SaveByListBackground(dataList, processMode: FileManager.ProcessMode.AUTO);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure of the file-manager save is handed back through errorMessage
                    // rather than thrown.
                    errorMessage = ex;
                    return false;
                }
            }
            return errorMessage == null;
        }

        /// <summary>
        /// Builds a SAVEFILES request whose FileName points at the archive inside
        /// "data/msgcenter/cmw/in/", where the archive upload methods have already placed it, and
        /// blocks on the request result. The answer is returned unchecked, and callers test
        /// isNegative.
        /// </summary>
        public static WSWelriLorAnsw SaveFilesByArchiveWSWelriLorAnsw(string archiveName)
        {
            string pkgReqText;
            WSWelriLorAnsw IncomingAnsw = null;
            Dictionary<string, string> NameAttValPairs = new Dictionary<string, string>();
            NameAttValPairs.Add("Action", "SAVEFILES");
            NameAttValPairs.Add("FileName", "data/msgcenter/cmw/in/" + archiveName);
            IncomingAnsw = WSRequest(null, SolmeNex.DataExchange.WSWelriLor.GenerateWelriLorRequestText("http://www.elderen.com/eagle_autotester_utils", NameAttValPairs, out pkgReqText, true, "", "", ""), "base64Binary", 120000, false, null, 2, null, "", false).Result;
            return IncomingAnsw;
        }
        public static bool SaveFilesByArchive(System.IO.FileInfo archive, out Exception errorMessage)
        {
            errorMessage = null;
            try
            {
                // The remote name is the local file name plus "_", a four-character random ID and
                // ".zip", so repeated uploads of the same local file get different remote names.
                string archiveName = Path.GetFileName(archive.Name).Replace("\\", "/") + "_" + GetRandomId(4, null) + ".zip";
                // The zip bytes are written to "cmw/in/" under the message-center folder
                // expression first; the save request names this uploaded file, so it is sent only
                // afterwards.
                Tester.SaveFile("EXPR#GetDirRoot() + 'data/msgcenter/'", "cmw/in/" + archiveName, File.ReadAllBytes(archive.FullName));
                var requestAnswer = SaveFilesByArchiveWSWelriLorAnsw(archiveName);
                // A negative answer is turned into an exception so that it reaches errorMessage
                // the same way an upload failure does.
                if (requestAnswer.isNegative)
                {
                    throw new Exception(requestAnswer.message);
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex;
                return false;
            }
            return errorMessage == null;
        }
        public static bool SaveFilesByArchiveInBackground(System.IO.FileInfo archive, out Exception errorMessage)
        {
            errorMessage = null;
            // Runs the same upload-then-request sequence as SaveFilesByArchive behind a busy
            // dialog; an exception thrown inside the action comes back through errorMessage and
            // makes the method return false.
            if (!ExecuteActionInBackground(() => {
                string archiveName = Path.GetFileName(archive.Name).Replace("\\", "/") + "_" + GetRandomId(4, null) + ".zip";
                Tester.SaveFile("EXPR#GetDirRoot() + 'data/msgcenter/'", "cmw/in/" + archiveName, File.ReadAllBytes(archive.FullName));
                var requestAnswer = SaveFilesByArchiveWSWelriLorAnsw(archiveName);
                if (requestAnswer.isNegative)
                {
                    throw new Exception(requestAnswer.message);                
                }
            },
            "Uploading data...", "Saving", null, out errorMessage))
            {
                return false;
            };
            return errorMessage == null;
        }

        /// <summary>
        /// Packs all files into one local zip and uploads it through SaveFilesByArchive or its
        /// dialog variant, so the back end receives a single archive instead of one request per
        /// file.
        /// </summary>
        public static bool SaveByListUsingArchive(List<SolmeNex.DataExchange.FileManager.FileInfo> dataList, out Exception errorMessage, bool useExecuteActionInBackground = true)
        {
            errorMessage = null;
            try
            {
                // The temporary archive gets a random six-character name in the configured temp
                // folder, and the extended-length prefix lets the path go beyond the classic
                // Windows path length limit.
                string tmpArchiveFileFullName = GlobalConfigs.TempFolder + "\\" + GetRandomId(6, null);
                tmpArchiveFileFullName = AddExtendedLengthPathPrefix(tmpArchiveFileFullName);
                var archive = new System.IO.FileInfo(tmpArchiveFileFullName);

                var resultArchiveLocalDir = GetDirectoryInfoForLocalFolder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\eis\\regression_tool\\tmp");
                using (FileStream zipToOpen = new FileStream(tmpArchiveFileFullName, FileMode.Create)) //Note: local file is overwritten
                {
                    // The archive writes into the file stream, and leaveOpen leaves the stream to
                    // the outer using; disposing the archive first writes its central directory,
                    // so the file is complete before the upload below.
                    using (ZipArchive archiveArchive = new ZipArchive(zipToOpen, ZipArchiveMode.Update, leaveOpen: true))
                    {
                        foreach (var dataIdx in dataList)
                        {
                            // The entry folder comes from FileFolder: a leading "EXPR#" expression
                            // up to the first quote is removed and the remaining quotes are
                            // dropped. So "EXPR#GetDirRoot() + 'data/x/'" becomes "data/x/", and
                            // the entry is "estar/tpe/data/x/" plus the file name. An empty
                            // FileFolder uses "dynamic/msgcenter", and the file name is appended
                            // without an added separator.
                            string fileFolder = string.IsNullOrEmpty(dataIdx.FileFolder) ? "dynamic/msgcenter" : Regex.Replace(dataIdx.FileFolder, @"^EXPR#[^']*", "");
                            var fileInArchive = archiveArchive.CreateEntry("estar/tpe/" + fileFolder.Replace("'", "") + dataIdx.FileName);
                            // Binary content takes precedence; text content is written only when
                            // BinaryFileData is null, through a StreamWriter with its default
                            // UTF-8 encoding.
                            if (dataIdx.BinaryFileData != null)
                            {
                                using (BinaryWriter writer = new BinaryWriter(fileInArchive.Open()))
                                {
                                    writer.Write(dataIdx.BinaryFileData);
                                }
                            }
                            else
                            {
                                using (StreamWriter writer = new StreamWriter(fileInArchive.Open()))
                                {
                                    writer.Write(dataIdx.FileData);
                                }
                            }
                        }
                    }
                }
                // The upload starts only after both usings have closed the archive and its file;
                // useExecuteActionInBackground picks between the dialog-wrapped variant and the
                // direct one.
                if (useExecuteActionInBackground ? !SaveFilesByArchiveInBackground(archive, out errorMessage) : !SaveFilesByArchive(archive, out errorMessage))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex;
                return false;
            }
            return errorMessage == null;
        }

        /// <summary>
        /// Deletes one file by request and, when the answer is negative, tries the file manager's
        /// own delete; an exception from either attempt is rethrown wrapped with a "Failed to
        /// delete" message.
        /// </summary>
        public static void DeleteFileFromRegion(string path)
        {
            try
            {
                var fm = new FileManager();
                var result = PerformOperationOnFilesList(path, ActionType.DELETEFILES);
                if (result.isNegative) //Try direct ftp deletion which can fail as well if such legacy build does not grant permissions for dynamic content
                {
                    fm.DeleteFile(path);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to delete file from region. Reasons: " + Environment.NewLine + ex.Message, ex);
            }
        }

        /// <summary>
        /// Sends all paths as one comma-joined DELETEFILES request. Unlike DeleteFileFromRegion
        /// there is no second attempt: a negative answer becomes an exception, and every exception
        /// is rethrown wrapped with the same message prefix.
        /// </summary>
        public static void DeleteFilesFromRegion(IEnumerable<string> paths)
        {
            try
            {
                var paramsValue = string.Join(",", paths);
                var fm = new FileManager();
                WSWelriLorAnsw requestResult = PerformOperationOnFilesList(paramsValue, ActionType.DELETEFILES);
                if (requestResult.isNegative)
                {
                    throw new Exception(requestResult.message);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to delete file from region. Reasons: " + Environment.NewLine + ex.Message, ex);
            }
        }
        /// <summary>
        /// A negative DELETEFOLDER answer is returned as false with its message in errorMessage;
        /// exceptions from the request itself are not caught here and reach the caller.
        /// </summary>
        public static bool DeleteFolderOnRegion(string path, out Exception errorMessage)
        {
            errorMessage = null;
            string pkgReqText;
            Dictionary<string, string> NameAttValPairs = new Dictionary<string, string>();
            NameAttValPairs.Add("Action", "DELETEFOLDER");
            NameAttValPairs.Add("Path", path);
            WSWelriLorAnsw result = WSRequest(null, SolmeNex.DataExchange.WSWelriLor.GenerateWelriLorRequestText("http://www.elderen.com/eagle_autotester_utils", NameAttValPairs, out pkgReqText, true, "", "", ""), "base64Binary", 120000, false, null, 2, null, "", false).Result;
            if (result.isNegative)
            {
                errorMessage = new Exception(result.message);
            }
            return errorMessage == null;
        }

        /// <summary>
        /// Downloads a list of file to the selected location.
        /// </summary>
        /// <param name="filesList">List of file to acquire.</param>
        /// <param name="loadDialogMessage">Message for busy dialog.</param>
        /// <param name="loadDialogCaption">Title for busy dialog.</param>
        /// <param name="loadDialogButtonName">Label for busy dialog's button.</param>
        public static void DownloadFilesByList(Dictionary<string, string> filesList, string loadDialogMessage, string loadDialogCaption = "Loading", string loadDialogButtonName = "&Cancel", bool reportErrors = false)
        {
            // These two locals are shared by the worker, its completion handler and the dialog
            // callback. workCompleted tells the dialog and the code after it whether the worker
            // finished, and runWorkerError holds an error to rethrow when errors are not reported
            // in a dialog.
            bool workCompleted = false;
            Exception runWorkerError = null;
            // On each callback the dialog keeps its marquee running and gets back the current
            // value of workCompleted.
            Func<IActiveTaskDialog, VistaTaskDialogNotificationArgs, object, bool> callbackDelegate =
            (IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData) =>
            {
                dialog.SetProgressBarMarquee(true, 0);
                args.Notification = VistaTaskDialogNotification.TaskDialogCreated;
                return workCompleted;
            };
            var loadDialogOptions = new TaskDialogOptions()
            {
                Title = loadDialogCaption,
                Content = loadDialogMessage,
                CustomButtons = new string[] { loadDialogButtonName },
                AllowDialogCancellation = false,
                ShowMarqueeProgressBar = true,
                EnableCallbackTimer = true,
                Callback = new TaskDialogCallback(callbackDelegate)
            };
            // The worker downloads while ShowMessage below holds the dialog open; the DoWork
            // handler removes itself on its first run, so it executes only once.
            BackgroundWorker bw = new BackgroundWorker();
            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                // Works like the plain overload: the keys of filesList are remote paths joined by
                // commas, and each zip entry whose FullName equals a key is copied to the local
                // path stored as that key's value.
                var requestResult = PerformOperationOnFilesList(string.Join(",", filesList.Keys), ActionType.GETFILES);
                if (requestResult.isNegative)
                {
                    throw new Exception(requestResult.message);
                }
                byte[] data = Convert.FromBase64String(requestResult.message);
                data = SolmeNex.Core.Utils.UnzipToBytes(data);
                using (var mem = new MemoryStream(data))
                using (var zip = new ZipArchive(mem))
                {
                    foreach (var entry in zip.Entries)
                    {
                        // Entries not named exactly as a requested key are skipped, so a file that
                        // comes back under a differently spelled path is not written.
                        if (!filesList.TryGetValue(entry.FullName, out string fileDownloadLocation))
                        {
                            continue;
                        }
                        // FileMode.Create replaces any existing local file at the mapped location.
                        using (Stream stream = entry.Open())
                        using (var outputFileStream = new FileStream(fileDownloadLocation, FileMode.Create, FileAccess.Write))
                        {
                            // The entry is copied in 8192-byte chunks until Read returns 0.
                            byte[] buffer = new byte[8192];
                            int bytesRead;
                            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                outputFileStream.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }
            };
            bw.DoWork += handler;
            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                // Completion marks the work done for the dialog callback, then either shows the
                // error at once when reportErrors is set or keeps it so the calling thread can
                // rethrow it after the dialog closes.
                workCompleted = true;
                if (e != null && e.Error != null)
                {
                    if (reportErrors)
                    {
                        try
                        {
                            DialogService.ReportException("Failed to load data", e.Error);
                        }
                        catch
                        {
                            //Main window can be closed
                        }
                    }
                    else
                    {
                        runWorkerError = e.Error;
                    }
                }
                if (e != null && e.Cancelled)
                {
                    try
                    {
                        DialogService.ReportException("Failed to load data. Reason: request has been cancelled", "");
                    }
                    catch
                    {
                        //Main window can be closed
                    }
                }
                bw.Dispose();
            };
            bw.RunWorkerCompleted += bwCompletedHandler;
            try
            {
                // If starting the worker fails, the error is shown or rethrown under the same
                // rule, and the method returns without showing the dialog.
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                if (reportErrors)
                {
                    try
                    {
                        DialogService.ReportException("Failed to load data", ex);
                    }
                    catch
                    {
                        //Main window can be closed
                    }
                }
                else
                {
                    throw ex;
                }
                bw.Dispose();
                return;
            }
            // ShowMessage blocks until the dialog closes. Afterwards a stored error is rethrown,
            // and if the worker had not finished by then a cancellation message is shown.
            DialogService.ShowMessage(loadDialogOptions);
            bw.DoWork -= handler;
            bw.Dispose();
            if (!reportErrors && runWorkerError != null)
            {
                throw runWorkerError;
            }
            else if (!workCompleted)
            {
                try
                {
                    DialogService.ReportException("Failed to load data. Reason: request has been cancelled", "");
                }
                catch
                {
                    //Main window can be closed
                }
            }
        }
        /// <summary>
        /// Synchronous form of the dialog overload: it issues the same GETFILES request on the
        /// calling thread, writes each matching zip entry to its mapped local path, and rethrows
        /// any failure wrapped with a "Failed to load data" message.
        /// </summary>
        public static void DownloadFilesByList(Dictionary<string, string> filesList)
        {
            try
            {
                var requestResult = PerformOperationOnFilesList(string.Join(",", filesList.Keys), ActionType.GETFILES);
                if (requestResult.isNegative)
                {
                    throw new Exception(requestResult.message);
                }
                byte[] data = Convert.FromBase64String(requestResult.message);
                data = SolmeNex.Core.Utils.UnzipToBytes(data);
                using (var mem = new MemoryStream(data))
                using (var zip = new ZipArchive(mem))
                {
                    foreach (var entry in zip.Entries)
                    {
                        if (!filesList.TryGetValue(entry.FullName, out string fileDownloadLocation))
                        {
                            continue;
                        }
                        using (Stream stream = entry.Open())
                        using (var outputFileStream = new FileStream(fileDownloadLocation, FileMode.Create, FileAccess.Write))
                        {
                            byte[] buffer = new byte[8192];
                            int bytesRead;
                            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                outputFileStream.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to load data. Reason: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads one remote file through the file manager and, when the read returns anything,
        /// treats the first result's binary data as a zip and extracts it into localFilePath. An
        /// empty result returns without extracting anything.
        /// </summary>
        public static void DownloadAndUnpackArchive(string remoteFolderPath, string remoteFilePath, string localFilePath, bool suppressErrors)
        {
            var fm = new FileManager();
            var file = new FileManager.FileInfo { FileFolder = remoteFolderPath, FileName = remoteFilePath };
            List<FileManager.FileInfo> listing = fm.ReadByList(new List<FileManager.FileInfo> { file }, ProcessMode.AUTO, !suppressErrors, suppressErrors, false, true, null);
            if (listing.Count != 0)
            {
                var downloadedArchive = listing[0];
                using (MemoryStream ms = new MemoryStream(downloadedArchive.BinaryFileData))
                {
                    ZipArchive archive = new ZipArchive(ms);
                    archive.ExtractToDirectory(localFilePath);
                }
            }
            return;
        }

        /// <summary>
        /// Download the requested files.
        /// </summary>
        /// <param name="remoteFolderPath">A remote folder which contain the files.</param>
        /// <param name="remoteToLocalFilePaths">A dictionary of remote file names and the local paths to save them to.</param>
        /// <param name="suppressErrors">A value indicating whether errors should be suppressed.</param>
        public static void DownloadAndSaveFiles(string remoteFolderPath, Dictionary<string, string> remoteToLocalFilePaths, bool suppressErrors = false)
        {
            try
            {
                var fm = new FileManager();
                List<FileManager.FileInfo> allFilesList = new List<FileManager.FileInfo>();

                // Folder paths not already in expression form are wrapped as one: "data/x/"
                // becomes "EXPR#GetDirRoot() + 'data/x/'".
                var folderPath = remoteFolderPath.StartsWith("EXPR#GetDirRoot()") ? remoteFolderPath : "EXPR#GetDirRoot() + '" + remoteFolderPath + "'";

                foreach (var remoteFilePath in remoteToLocalFilePaths.Keys)
                {
                    allFilesList.Add(new FileManager.FileInfo() { FileFolder = folderPath, FileName = remoteFilePath });
                }

                // All files are requested in one ReadByList call; each returned file is looked up
                // by its FileName in remoteToLocalFilePaths, so the returned name must equal the
                // dictionary key or the lookup throws.
                var loadedFiles = fm.ReadByList(allFilesList, ProcessMode.AUTO, !suppressErrors, suppressErrors, false, true, null);
                
                foreach (var file in loadedFiles)
                {
                    // Some of the files will have to be placed to new local folders
                    // So we have to check if the output directory exists and create it if it doesn't
                    var localFile = new System.IO.FileInfo(remoteToLocalFilePaths[file.FileName]);
                    localFile.Directory.Create();
                    // The local file is written from the binary data, replacing any existing file
                    // of that name.
                    File.WriteAllBytes(localFile.FullName, file.BinaryFileData);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Splits the path with Path helpers and turns the backslashes that GetDirectoryName
        /// produces back into slashes, so "data/a/b.txt" is requested as folder "data/a" and file
        /// "b.txt", and the bytes are decoded as UTF-8. throwOriginalException chooses between
        /// rethrowing the caught exception and wrapping it with a "Failed to read" message.
        /// </summary>
        public static string ReadFileFromRegion(string path, bool throwOriginalException = false)
        {
            try
            {
                var remoteFolder = Path.GetDirectoryName(path).Replace("\\", "/");
                var remoteFile = Path.GetFileName(path);

                return Encoding.UTF8.GetString(Tester.RequestFile(remoteFolder, remoteFile));
            }
            catch (Exception ex)
            {
                if (throwOriginalException)
                    throw ex;
                else
                    throw new Exception("Failed to read file from region. Reason: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Download the listing (a tuple containing the names of all the files and subfolders in a folder) of a remote folder.
        /// </summary>
        /// <param name="path">A path to the folder.</param>
        /// <param name="ignoreErrors">A value indicating whether errors should be ignored</param>
        /// <returns>The listing of file and folder names of the folder.</returns>
        public static Dictionary<string, IEnumerable<string>> DownloadFolderListingDictionary(string path, bool ignoreErrors)
        {
            // Splits the raw listing by whether a name contains a dot: names with one go under
            // "files", the rest under "folders", and empty lines from the newline split are
            // dropped. Both values are lazy queries over the downloaded array.
            var rawListing = DownloadFolderListing(path, ignoreErrors);
            Dictionary<string, IEnumerable<string>> listingDictionary = new Dictionary<string, IEnumerable<string>>();

            var filesList = rawListing.Where(x => !string.IsNullOrEmpty(x) && x.Contains("."));
            var foldersList = rawListing.Where(x => !string.IsNullOrEmpty(x) && !x.Contains(".")); //NOTE: folders can include '.' inside names

            listingDictionary.Add("files", filesList);
            listingDictionary.Add("folders", foldersList);

            return listingDictionary;
        }

        /// <summary>
        /// Download the listing (a tuple containing the names of all the files and subfolders in a folder) of a remote folder.
        /// </summary>
        /// <param name="path">A path to the folder.</param>
        /// <returns>The listing of file and folder names of the folder.</returns>
        public static string[] DownloadFolderListing(string path, bool ignoreErrors)
        {
            // The path is normalized to forward slashes, one trailing slash is removed and it is
            // split at the last slash. "data/reports/" becomes folder "data/" and name "reports",
            // and a path with no slash is all name with an empty folder. An empty path leaves both
            // parts empty, which the overload maps to the root listing.
            if (path == null)
            {
                throw new ArgumentNullException("Path can't be null.");
            }
            path = path.Replace("\\", "/");
            if (path.EndsWith("/"))
            {
                path = path.Substring(0, path.Length - 1);
            }
            string remoteFolderPath = string.Empty;
            string remoteFolderName = path;
            if (path.LastIndexOf("/") >= 0)
            {
                remoteFolderPath = path.Substring(0, path.LastIndexOf("/") + 1);
                remoteFolderName = path.Substring(path.LastIndexOf("/") + 1);
            }
            return DownloadFolderListing(remoteFolderPath, remoteFolderName, ignoreErrors);
        }

        public static string[] DownloadFolderListing(string folderPath, string folderName, bool ignoreErrors)
        {
            try
            {
                string remoteFolderPath;
                // With both parts empty, the listing is of the folder "tpe" under
                // "EXPR#GetDirRoot() + '/../'". Otherwise a plain folder path is wrapped as an
                // expression, e.g. "data/" becomes "EXPR#GetDirRoot() + 'data/'".
                if (string.IsNullOrEmpty(folderPath) && string.IsNullOrEmpty(folderName))
                {
                    remoteFolderPath = "EXPR#GetDirRoot() + '/../'";
                    folderName = "tpe";
                }
                else
                {
                    remoteFolderPath = folderPath.StartsWith("EXPR#GetDirRoot()") ? folderPath : "EXPR#GetDirRoot() + '" + folderPath + "'";
                }
                string message = null;
                
                var answer = SolmeNex.DataExchange.WSWelriLor.WSListFiles(folderName, remoteFolderPath, -1, "");
                
                // A negative answer throws unless ignoreErrors is set, in which case message stays
                // null and an empty array is returned.
                if (answer.Result.isNegative)
                {
                    if (!ignoreErrors)
                    {
                        throw new Exception(answer.Result.message);
                    }
                }
                else
                {
                    message = answer.Result.message;
                }

                if (string.IsNullOrEmpty(message))
                    return new string[0];
                // The answer is split on '\n' as is, so a trailing newline yields an empty last
                // element; DownloadFolderListingDictionary filters such entries out.
                return message.Split('\n');
            }
            catch (Threading.ThreadInterruptedException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to load listing for folder '" + folderName + "' from region. Reason " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Get listing of paths for a list of folders
        /// </summary>
        /// <param name="foldersList">A list of folders to get listing of.</param>
        /// <returns>A list of listed files.</returns>
        public static List<string> ListFiles(IEnumerable<string> foldersList)
        {
            List<string> filesList = new List<string>();
            try
            {
                // Returns null after an error dialog when the back end cannot list separate paths;
                // otherwise the result is a list that stays empty after a reported failure or an
                // answer that is not decoded.
                if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsSeparatePathsListForGetListingFiles())
                {
                    DialogService.ReportException("Failed to list files for folders from region.", "Getting listing of files is not supported by the installed version of the back-end");
                    return null;
                }
                var statusMessage = Utils.PerformOperationOnFilesList(foldersList, Utils.ActionType.LISTFILES);
                // Only a non-negative answer whose data node is base64Binary is decoded: base64 to
                // bytes, unzipped, read as UTF-8 text, then split into one path per '\n'.
                if(statusMessage != null && !statusMessage.isNegative && statusMessage.dataNodeName == "base64Binary")
                {
                    byte[] data = Convert.FromBase64String(statusMessage.message);
                    var dataUnzipped = Encoding.UTF8.GetString(SolmeNex.Core.Utils.UnzipToBytes(data));
                    filesList = dataUnzipped.Split('\n').ToList();
                }
            }
            catch (Threading.ThreadInterruptedException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to list files for folders from region.", ex);
            }
            return filesList;
        }
    }
}
