/*
 * Moves files and requests between the client and one of three places: the local file system
 * through LocalFS, the web service through WSWelriLor, or FileCache, choosing among them by
 * ProcessMode and the ZenraRel offline flag. Most blocking calls follow one pattern. They reset a
 * group of fields, start a BackgroundWorker that runs a matching Background method, and show a
 * modal TaskDialog whose timer callback reads those fields to draw progress and returns the
 * completion flag. Once the dialog closes, they read the flag and the gathered error text and
 * either return data or throw RemoteServerException, UserCancelException or SimpleException. Batch
 * workers use Parallel.ForEach, block on each call's Task.Result and add results to shared lists
 * under the sync lock. Save and delete share one group of fields, the reads another, and export,
 * requests, and the DB and workflow calls one each, so two calls of one group on one instance
 * overwrite each other's state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TaskDialogInterop;
using SolmeNex.Core;
using SolmeNex.DataExchange.REST;
using Newtonsoft.Json.Linq;

namespace SolmeNex.DataExchange
{
    /// <summary>
    /// Keeps one set of state fields per group of operations. The public blocking methods reset
    /// their group's fields, hand the work to a background worker, then read the same fields back,
    /// so an instance holds the state of only the latest operation in each group.
    /// </summary>
    public class FileManager
    {
        /// <summary>
        /// Chooses where file operations go. Each switch in this class maps the values itself, and
        /// a value a switch has no case for gets no action of its own there.
        /// </summary>
        public enum ProcessMode
        {
            /// <summary>
            /// AUTO reads ZenraRel.isOfflineModeEnabled at the moment of each call and uses LocalFS
            /// when it is set, the WSWelriLor web service otherwise.
            /// </summary>
            AUTO,
            /// <summary>
            /// The two manual modes force LocalFS or the web service whatever the offline flag
            /// says. RunShellAsync has no local case, so the local mode does nothing there.
            /// </summary>
            MANUAL_LOCAL_MODE,
            MANUAL_REMOTE_MODE,
            /// <summary>
            /// ONLY_CACHE is handled directly only by SaveByListBackground, which writes to
            /// FileCache and nothing else. In the read workers it skips the fetch after a cache
            /// miss, so the miss becomes the file's failure. In SaveByListAsyncMethod and the Async
            /// helpers it matches no case, and the file or call passes with no result.
            /// </summary>
            ONLY_CACHE
        }

        /// <summary>
        /// Value type used both as a request (name, folder, content to write) and as a result
        /// (content read, server reply, or failure). Being a struct, an item taken from a list is a
        /// copy, so changing it does not change the list entry. A default instance has null strings
        /// and isNegative false.
        /// </summary>
        public struct FileInfo
        {
            public string FileFolder { get; set; }
            public string FileName { get; set; }
            /// <summary>
            /// Text content. In upload results it holds the server's reply message instead of the
            /// file content. In web-service reads it is the UTF-8 decoding of BinaryFileData,
            /// unless returnOnlyBinary was asked for.
            /// </summary>
            public string FileData { get; set; }
            /// <summary>
            /// Raw bytes. When set on a save, these are zipped in place of FileData. Reads from the
            /// web service fill it with the unzipped answer.
            /// </summary>
            public byte[] BinaryFileData { get; set; }
            /// <summary>
            /// Set on results that stand for a failure. The message field then carries the error
            /// text, and FileData is empty or null.
            /// </summary>
            public bool isNegative { get; set; }
            public string message { get; set; }
        }

        /// <summary>
        /// Owner window passed to Utils.ReportException by the methods that report errors
        /// themselves: GetListFiles, rename and delete, SendDBRequest and the WelriLor requests.
        /// Nothing in this class gives it a window, so it stays null unless a caller sets it.
        /// </summary>
        public Window CustomErrorPopupOwner;

        /// <summary>
        /// The finalizer only drops the owner reference and touches no other state.
        /// </summary>
        ~FileManager()
        {
            CustomErrorPopupOwner = null;
        }

        #region SAVE

        /// <summary>
        /// Lock taken when worker threads add to _save_dataSet or _open_dataSet and when export
        /// replies are stored. ReadInfo also takes it when it copies the completed list.
        /// </summary>
        object sync = new object();

        /// <summary>
        /// Set by the save and delete workers when a run ends, whether or not files failed. The
        /// dialog callbacks return it, and SaveByList and DeleteFilesAsync read it after the dialog
        /// closes to tell a finished run from a Cancel press.
        /// </summary>
        private bool _save_IsDataSaveCompleted = false;
        /// <summary>
        /// Names of every file requested in the current save or delete. Its count is the
        /// denominator of the progress percentage.
        /// </summary>
        private List<string> _save_dataToSave = new List<string>();
        /// <summary>
        /// Results of the files saved so far, added under sync in completion order. Its count
        /// drives the progress figure, and SaveByList returns it.
        /// </summary>
        private List<FileInfo> _save_dataSet = new List<FileInfo>();
        /// <summary>
        /// Error lines gathered from all files of a run. Empty means no failure was recorded.
        /// </summary>
        private string _save_exceptionText = "";

        /// <summary>
        /// Static, so handlers attached here hear saves from every FileManager instance. It is
        /// raised from worker threads once per saved file, each time with the whole input list
        /// rather than the one file: saving three files raises it three times with the same
        /// three-item list.
        /// </summary>
        public static EventHandler<List<FileInfo>> OnFileSaved; // event thrown for application-specific actions by other modules  

        // Progress callback of the upload dialog
        private bool SaveInfo(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData)
        {
            // A save dialog polled while read-only mode is on throws here, inside the dialog's
            // timer callback. SaveByList returns early in that mode, so through SaveByList this is
            // reached only if the mode turns on during a run.
            if (ZenraRel.isReadOnlyModeEnabled)
            {
                throw new ReadOnlyException("Can't save in read-only mode");
            }
            // The flag is read first and returned last, so the dialog gets the state as it was
            // when the tick began, even if the worker finishes while the texts are being built.
            bool ret = _save_IsDataSaveCompleted;
            int percentage = 0;

            // With no requested files the ratio is skipped and progress stays at 0, so there is no
            // division by a zero count. Otherwise, 3 results out of 8 files gives 3 / 8 = 0.375,
            // which rounds to 38 for the bar.
            if (_save_dataToSave.Count > 0)
            {
                double a = _save_dataSet.Count;
                double b = _save_dataToSave.Count;

                double c = a / b;

                percentage = (int)Math.Round(c * 100);
            }

            dialog.SetProgressBarPosition(percentage);

            // The title shows the same figure as a fraction formatted with P0: 38 becomes 0.38 and
            // prints as 38 percent, with the sign placed by the current culture.
            dialog.SetWindowTitle(String.Format("{0:P0} Complete Uploading...", (Convert.ToDouble(percentage) / 100)));

            string completedFilesStr = "Completed files:";
            if (_save_dataSet.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(completedFilesStr);

                // The loop walks a copy made by ToList rather than the live list the workers keep
                // adding to.
                foreach (FileInfo item in _save_dataSet.ToList())
                {
                    // Backslashes become forward slashes, so a name like dir\file.txt is listed as
                    // dir/file.txt.
                    sb.AppendLine(item.FileName.Replace('\\', '/'));
                }
                completedFilesStr = sb.ToString();
            }

            string mainInstructionPath = "";             
            if(args != null) //therr is no args for background thread to avoid access error for args we use dialog 
            {
               // The label is everything before the first colon of the configured text. "Upload
               // files: 3/8" yields "Upload files", while text without a colon, such as the
               // default "Upload files", is kept whole. The current count is appended afresh
               // below.
               mainInstructionPath = args.Config.MainInstruction;
                if (mainInstructionPath.Split(':') != null && mainInstructionPath.Split(':').Count() > 1) mainInstructionPath = mainInstructionPath.Split(':')[0];                      
            }
            // With the default label and 3 of 8 files done this reads "Upload files: 3/8".
            dialog.SetMainInstruction(String.Format(mainInstructionPath + ": {0}/{1}", _save_dataSet.Count.ToString(), _save_dataToSave.Count.ToString()));
            dialog.SetExpandedInformation(completedFilesStr);
            
            if (args != null) //therr is no args for background thread to avoid access error for args we use dialog 
            {
                // Asks the dialog to redraw with the changed texts. Without args, only the direct
                // setter calls on the dialog take effect.
                args.Notification = VistaTaskDialogNotification.UpdateContent;
            }                   
             return ret;
        }

        // Save async new or modified Eworksheets, Steams, .ejmspf, etc
        public async void SaveByListAsync(List<FileInfo> dataList, ProcessMode processMode = ProcessMode.AUTO)
        {
            // Runs the save without a dialog and reports gathered errors to ErrorsManager instead
            // of throwing. Being async void, it returns to its caller at this await, and callers
            // can neither wait for the save nor catch from it.
            await SaveByListAsyncMethod(dataList, processMode);

            // Both branches report any gathered error text, whether or not the run reached
            // completion.
            if (!_save_IsDataSaveCompleted)
            {                
                if (!String.IsNullOrEmpty(_save_exceptionText))
                {
                    ErrorsManager.ReportException(new RemoteServerException(_save_exceptionText), null);
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(_save_exceptionText))
                {
                    ErrorsManager.ReportException(new RemoteServerException(_save_exceptionText), null);
                }
            }
        }

        //save async new or modified Eworksheets, Steams, .ejmspf, etc which always needed to be cached
        private Task<bool> SaveByListAsyncMethod(List<FileInfo> dataList, ProcessMode processMode = ProcessMode.AUTO)
        {
            // The completion source carries the outcome of the background run: true when the loop
            // ended normally, false when it threw.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            // All work runs on a thread-pool thread. Each upload blocks its thread on Task.Result,
            // and Parallel.ForEach spreads files over further pool threads.
            Task.Run(() =>
            {
                try
                {
                    // The error text is cleared here, at the start of the background run, so
                    // errors from an earlier run on this instance are dropped.
                    _save_exceptionText = "";

                    // Files are processed concurrently and in no fixed order. A negative answer
                    // for one file is recorded as text and does not stop the others. An exception
                    // thrown for any file ends the loop with an AggregateException.
                    Parallel.ForEach<FileInfo>(dataList, (fileInfo) =>
                    {

                        Task<WSWelriLorAnsw> taskResponse = null;
                        // The web-service payload is built for every file, even when the target is
                        // LocalFS. BinaryFileData is zipped when present, otherwise the FileData
                        // text is, and the zip is base64-encoded. LocalFS receives the plain
                        // FileData instead.
                        string data = fileInfo.BinaryFileData != null ? Convert.ToBase64String(Utils.ZipFromBytes(fileInfo.BinaryFileData)) : Convert.ToBase64String(Utils.Zip(fileInfo.FileData));              
                        // ONLY_CACHE has no case here, so taskResponse stays null and the file is
                        // passed over with no error, no result and no progress.
                        switch (processMode)
                        {
                            case ProcessMode.AUTO:

                                if (ZenraRel.isOfflineModeEnabled)
                                    taskResponse = LocalFS.UploadFile(fileInfo.FileName, fileInfo.FileData);
                                else
                                    taskResponse = WSWelriLor.WSUploadFile(fileInfo.FileName, fileInfo.FileFolder,data, -1);
                            
                                break;
                            case ProcessMode.MANUAL_LOCAL_MODE:
                                taskResponse = LocalFS.UploadFile(fileInfo.FileName, fileInfo.FileData);
                                break;
                            case ProcessMode.MANUAL_REMOTE_MODE:
                                taskResponse = WSWelriLor.WSUploadFile(fileInfo.FileName, fileInfo.FileFolder, data, -1);
                                break;
                        }

                        // Reading Result blocks until the upload answers. A negative answer adds
                        // two lines, the name and the message, and the return ends only this
                        // file's iteration.
                        if (taskResponse != null && taskResponse.Result.isNegative)
                        {
                            _save_exceptionText += "Exception on upload file: " + fileInfo.FileName + Environment.NewLine;
                            _save_exceptionText += taskResponse.Result.message + Environment.NewLine;
                            return;
                        }

                        if (taskResponse != null)
                        {
                            string response = taskResponse.Result.message;

                            // The result keeps the file name and the server's reply text, not the
                            // content that was sent.
                            FileInfo fileInfoResult = new FileInfo()
                            {
                                FileName = fileInfo.FileName,
                                FileData = response,
                            };

                            if (ZenraRel.isCacheEnable && (processMode != ProcessMode.MANUAL_LOCAL_MODE)) // save cache only if caching is enabled && proccesMode is other than local  
                            {
                                // The cache gets only the FileData text here. The returned task is
                                // not waited on, so the file is counted as saved before the cache
                                // write has finished.
                                Task<WSWelriLorAnsw> cache = FileCache.Instance.SetFile(fileInfo.FileName, fileInfo.FileData);
                            }

                            // The lock makes adds from parallel iterations one at a time. ReadInfo
                            // takes the same lock, and the count of this list is what the progress
                            // callbacks show.
                            lock (sync)
                            {
                                _save_dataSet.Add(fileInfoResult);
                            }
                            // Raised from the worker thread that saved the file, so handlers can
                            // run concurrently and away from the thread that started the save.
                            if (OnFileSaved != null)
                                OnFileSaved(this, dataList);
                        }
                    });

                    // Reached only when no iteration threw. Negative answers for single files
                    // still leave the flag set, with error text present.
                    _save_IsDataSaveCompleted = true;
                }
                catch (AggregateException e)
                {
                    // An exception from any iteration arrives here wrapped in an
                    // AggregateException. Duplicate messages are kept once: three files failing
                    // with the same message add a single line, joined to the other messages by
                    // line breaks.
                    _save_IsDataSaveCompleted = true;
                    List<string> arr = new List<string>();
                    foreach (var item in e.InnerExceptions)
                    {
                        if (!arr.Contains(item.Message)) arr.Add(item.Message);
                    }
                    _save_exceptionText += arr.Aggregate((i, j) => i + Environment.NewLine + j);

                    // The result is set to false here, so the TrySetResult(true) after the catch
                    // blocks finds the task already completed and leaves it false.
                    tcs.SetResult(false);
                }
                catch (Exception e)
                {
                    _save_IsDataSaveCompleted = true;
                    _save_exceptionText += e.Message;

                    tcs.SetResult(false);
                }

                // Sets true only if no catch block has set a result first.
                tcs.TrySetResult(true);
            });

            return tcs.Task;
        }

        // similar to method above, runs on the background worker of SaveByList
        public void SaveByListBackground(List<FileInfo> dataList, ProcessMode processMode = ProcessMode.AUTO)
        {            
            // Runs the same upload loop as SaveByListAsyncMethod, on the calling thread, and
            // returns when it ends. SaveByList calls it from its BackgroundWorker so that the
            // dialog can poll the shared fields meanwhile. Unlike the async variant, it accepts
            // ONLY_CACHE and writes binary data to the cache as bytes.
            try
            {
                _save_exceptionText = "";

                Parallel.ForEach<FileInfo>(dataList, (fileInfo) =>
                {
                    Task<WSWelriLorAnsw> taskResponse = null;
                    string data = fileInfo.BinaryFileData != null ? Convert.ToBase64String(Utils.ZipFromBytes(fileInfo.BinaryFileData)) : Convert.ToBase64String(Utils.Zip(fileInfo.FileData));
                    switch (processMode)
                    {
                        // ONLY_CACHE sends nothing to LocalFS or the server. The cache's answer is
                        // treated like an upload answer: a negative one is recorded as an error
                        // and a positive one counts as saved.
                        case ProcessMode.ONLY_CACHE:
                            // Bytes are stored as binary only when they are present and
                            // Utils.IsBinary accepts them. Otherwise the FileData text is stored
                            // and the bytes are not used.
                            taskResponse = fileInfo.BinaryFileData != null && Utils.IsBinary(fileInfo.BinaryFileData) ? FileCache.Instance.SetFile(fileInfo.FileName, null, fileInfo.BinaryFileData) : FileCache.Instance.SetFile(fileInfo.FileName, fileInfo.FileData, null);
                            break;
                        case ProcessMode.AUTO:

                            if (ZenraRel.isOfflineModeEnabled)
                                taskResponse = LocalFS.UploadFile(fileInfo.FileName, fileInfo.FileData);
                            else
                                taskResponse = WSWelriLor.WSUploadFile(fileInfo.FileName, fileInfo.FileFolder, data, -1);

                            break;
                        case ProcessMode.MANUAL_LOCAL_MODE:
                            taskResponse = LocalFS.UploadFile(fileInfo.FileName, fileInfo.FileData);
                            break;
                        case ProcessMode.MANUAL_REMOTE_MODE:                             
                            taskResponse = WSWelriLor.WSUploadFile(fileInfo.FileName, fileInfo.FileFolder, data, -1);
                            break;
                    }
                    if (taskResponse != null && taskResponse.Result.isNegative)
                    {
                        _save_exceptionText += "Exception on upload file: " + fileInfo.FileName + Environment.NewLine;
                        _save_exceptionText += taskResponse.Result.message + Environment.NewLine;
                        return;
                    }

                    if (taskResponse != null)
                    {
                        string response = taskResponse.Result.message;

                        FileInfo fileInfoResult = new FileInfo()
                        {
                            FileName = fileInfo.FileName,
                            FileData = response,
                        };

                        if (ZenraRel.isCacheEnable && processMode != ProcessMode.MANUAL_LOCAL_MODE && processMode != ProcessMode.ONLY_CACHE) // save cache only if caching is enabled && proccesMode is other than local  
                        {
                            // Same binary-or-text choice as the ONLY_CACHE branch. ONLY_CACHE
                            // itself is excluded above because its file is already in the cache.
                            Task<WSWelriLorAnsw> cache = fileInfo.BinaryFileData != null && Utils.IsBinary(fileInfo.BinaryFileData) ? FileCache.Instance.SetFile(fileInfo.FileName, null, fileInfo.BinaryFileData) : FileCache.Instance.SetFile(fileInfo.FileName, fileInfo.FileData, null);
                        }

                        lock (sync)
                        {
                            _save_dataSet.Add(fileInfoResult);
                        }

                        if (OnFileSaved != null)
                            OnFileSaved(this, dataList);
                    }
                });

                _save_IsDataSaveCompleted = true;

            }
            catch (AggregateException e)
            {
                _save_IsDataSaveCompleted = true;
                List<string> arr = new List<string>();
                foreach (var item in e.InnerExceptions)
                {
                    if (!arr.Contains(item.Message)) arr.Add(item.Message);
                }
                _save_exceptionText += arr.Aggregate((i, j) => i + Environment.NewLine + j);
            }
            catch (Exception e)
            {
                _save_IsDataSaveCompleted = true;
                _save_exceptionText += e.Message;
            }
        }

        // Save a local copy of server files or upload to server FS from UI thread (call By list background )
        public List<FileInfo> SaveByList (List<FileInfo> dataList, ProcessMode processMode = ProcessMode.AUTO, string mainInstruction = null)
        {
            // In read-only mode nothing is saved and no dialog is shown. The empty list means no
            // results, not an error.
            if (ZenraRel.isReadOnlyModeEnabled)
            {
                return new List<FileInfo> { };
            }
            // A new list rather than Clear, so a list returned by the previous call stays as it
            // was when it was returned.
            _save_dataSet = new List<FileInfo>();
            _save_IsDataSaveCompleted = false;
            _save_dataToSave.Clear();

         
            // Every requested name is recorded before work starts, so the progress denominator is
            // fixed for the whole run.
            foreach (var f in dataList)
            {                
                _save_dataToSave.Add(f.FileName);
            }

            _save_exceptionText = "";

            // Names are joined one per line, each indented by a space under "Saving:". Only the
            // custom Cancel button is offered and AllowDialogCancellation is off. Because
            // EnableCallbackTimer is set, SaveInfo runs on each timer tick and returns the
            // completion flag.
            TaskDialogOptions opt = new TaskDialogOptions
            {

                Owner = Utils.ActiveWindow,
                Title = "Uploading File...",
                MainInstruction = mainInstruction ?? "Upload files",
                Content = "Saving:" + Environment.NewLine + " " + string.Join(Environment.NewLine + " ", _save_dataToSave).Replace('\\', '/'),
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowProgressBar = true,
                EnableCallbackTimer = true,
                Callback = SaveInfo,
                ExpandToFooter = true,
                ExpandedInfo = string.Join(Environment.NewLine, _save_dataToSave).Replace('\\', '/')
            };


            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                // The handler removes itself first, so the worker runs the save once even though
                // the same handler is removed again after the dialog.
                bw.DoWork -= handler;
                SaveByListBackground(dataList, processMode);
            };

            bw.DoWork += handler;

            try
            {
                // If the worker cannot start, it is disposed and the exception is rethrown before
                // any dialog appears.
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            // Show blocks the calling thread until the dialog closes while the worker saves.
            // Closing the dialog does not stop the worker.
            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            // A finished run with errors throws with all gathered lines. A run still going when
            // the dialog closed throws whatever error text exists so far, or UserCancelException
            // if there is none.
            if (_save_IsDataSaveCompleted)
            {
                if (!String.IsNullOrEmpty(_save_exceptionText))
                {
                    throw new RemoteServerException(_save_exceptionText);
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(_save_exceptionText))
                {
                    throw new RemoteServerException(_save_exceptionText);
                }
                else
                {
                    throw new UserCancelException("Request was cancelled");
                }
            }

            // Reached only with no error text. The list holds one entry per saved file in
            // completion order, each carrying the server reply, so callers match results by
            // FileName rather than by position.
            return _save_dataSet;
        }

        #endregion

        #region READ

        /// <summary>
        /// Set by the read workers when a run ends, including runs that hit exceptions. The read
        /// dialogs return it, and the blocking read methods check it after the dialog closes.
        /// </summary>
        protected bool _open_IsDataReadCompleted = false;
        /// <summary>
        /// Names or folders requested by ReadByList and the folder reads. ReadInfo divides by its
        /// count.
        /// </summary>
        protected List<string> _open_dataToRead = new List<string>();
        /// <summary>
        /// Results of the current read, added under sync as workers finish and returned to the
        /// caller as this same list object.
        /// </summary>
        protected List<FileInfo> _open_dataSet = new List<FileInfo>();
        /// <summary>
        /// Error lines from the read workers. GetDataFromFile and ReadFile also append to it or
        /// read it.
        /// </summary>
        protected string _open_exceptionText = "";

        //progress callback of the download dialogs
        protected bool ReadInfo(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData)
        {
            // Same progress logic as SaveInfo, applied to the read fields. For example, 1 of 4
            // files read shows 25 percent and "Download files: 1/4".
            bool ret = _open_IsDataReadCompleted;
            int percentage = 0;
            if (_open_dataToRead.Count > 0)
            {
                double a = _open_dataSet.Count;
                double b = _open_dataToRead.Count;

                double c = a / b;

                percentage = (int)Math.Round(c * 100);
            }

            dialog.SetProgressBarPosition(percentage);

            dialog.SetWindowTitle(String.Format("{0:P0} Complete Downloading...", (Convert.ToDouble(percentage) / 100)));

            //Update the Completed and Uploaded Count in the dialog
            string completedFilesStr = "Completed files:";
            if (_open_dataSet.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(completedFilesStr);

                // The copy is taken under the lock the workers add with, so their adds do not
                // break this enumeration.
                List<FileInfo> completed;
                lock (sync)
                {
                    completed = _open_dataSet.ToList();
                }
                foreach (FileInfo item in completed)
                {
                    sb.AppendLine(item.FileName.Replace('\\', '/'));
                }
                completedFilesStr = sb.ToString();
            }

            string mainInstructionPath = "";
            if (args != null)
            {
                mainInstructionPath = args.Config.MainInstruction;
                if (mainInstructionPath.Split(':') != null && mainInstructionPath.Split(':').Count() > 1) mainInstructionPath = mainInstructionPath.Split(':')[0]; //extract only name from path base on colin
            }

            dialog.SetMainInstruction(String.Format(mainInstructionPath + ": {0}/{1}", _open_dataSet.Count.ToString(), _open_dataToRead.Count.ToString()));
            dialog.SetExpandedInformation(completedFilesStr);

            if (args != null)
            {
                args.Notification = VistaTaskDialogNotification.UpdateContent;
            }

            return ret;
        }

        //progress callback of the metadata download dialog
        protected bool ReadInfoMetadata(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData)
        {
            // Like ReadInfo, but it leaves the main instruction alone and lists completed names
            // only in the expanded area. ReadSolutionMetadata uses it.
            bool ret = _open_IsDataReadCompleted;
            int percentage = 0;                

            if (_open_dataToRead.Count > 0)
            {
                double a = _open_dataSet.Count;
                double b = _open_dataToRead.Count;

                double c = a / b;

                percentage = (int)Math.Round(c * 100);
            }

            dialog.SetProgressBarPosition(percentage);

            dialog.SetWindowTitle(String.Format("{0:P0} Complete Downloading...", (Convert.ToDouble(percentage) / 100)));

            //Update the Completed and Uploaded Count in the dialog
            string completedFilesStr = "Completed files:";
            if (_open_dataSet.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(completedFilesStr);

                foreach (FileInfo item in _open_dataSet)
                {
                    sb.AppendLine(item.FileName.Replace('\\', '/'));
                }
                completedFilesStr = sb.ToString();
            }

            dialog.SetExpandedInformation(completedFilesStr);

            if (args != null)
            {
                args.Notification = VistaTaskDialogNotification.UpdateContent;
            }

            return ret;
        }

        //simple method to read file
        public FileInfo GetDataFromFile(FileInfo dataList)
        {
            // Reads one file on the calling thread with no dialog and no cache lookup, using
            // LocalFS when offline and the web service otherwise. ProcessMode is not consulted. A
            // failure comes back as a result with isNegative set rather than as an exception.
            FileInfo fileInfoResult = new FileInfo();
            Task<WSWelriLorAnsw> taskResponse = ZenraRel.isOfflineModeEnabled ? LocalFS.DownloadFile(dataList.FileName) : WSWelriLor.WSDownloadFile(dataList.FileName, dataList.FileFolder);

            if (taskResponse.Result.isNegative)
            {
                // The lines are appended to the shared read error text, and message takes the
                // whole text, so it may also carry lines left by earlier reads on this instance.
                _open_exceptionText += "Exception on download file: " + dataList.FileName + Environment.NewLine;
                _open_exceptionText += taskResponse.Result.message + Environment.NewLine;

                FileInfo failResult = new FileInfo()
                {
                    FileName = dataList.FileName,
                    isNegative = true,
                    message = _open_exceptionText
                };
                fileInfoResult = failResult;
            }
            else
            {
                string response = taskResponse.Result.message;

                FileInfo successResult = new FileInfo()
                {
                    FileName = dataList.FileName,
                };

                // Offline answers are the file text itself. Web-service answers are base64 of
                // zipped bytes, which are unzipped into BinaryFileData and then decoded as UTF-8
                // into FileData.
                if (ZenraRel.isOfflineModeEnabled)
                {
                    successResult.FileData = response;
                }
                else
                {
                    byte[] fileContentZip = Convert.FromBase64String(response);
                    successResult.BinaryFileData = Utils.UnzipToBytes(fileContentZip);
                    successResult.FileData = (Encoding.UTF8.GetString(successResult.BinaryFileData));
                }
                fileInfoResult = successResult;
            }

            return (fileInfoResult);

        }

        //backgound task to read file
        private void ReadByListBackground(List<FileInfo> dataList, ProcessMode processMode = ProcessMode.AUTO, bool isSilent = false, bool returnOnlyBinary = false)
        {
            try
            {
                // Clears the error text at the start of each worker run. ReadByList has already
                // reset the result list and the flag.
                _open_exceptionText = "";

                // Each file goes first to the cache and, only on a miss, to the source chosen by
                // processMode. Files run in parallel and finish in any order.
                Parallel.ForEach(dataList, (fi) =>
                {
                    //First attempt a data fetch from the cache directory if file not found move to other steps.
                    Task<WSWelriLorAnsw> taskResponse = FileCache.Instance.GetFile(fi.FileName);

                    // A negative cache answer means a miss or a cache failure. A positive one goes
                    // straight to the decoding below.
                    if (taskResponse.Result.isNegative)
                    {
                        //Mark the cache we're using no longer reflects all all content under solution \ work folders
                        if (!fi.FileName.EndsWith(".ejmspf") && !fi.FileName.EndsWith(".ejmprfi") && !fi.FileName.EndsWith(".ejmwfi"))
                        {
                            // A miss on a file whose name ends with one of the three listed
                            // extensions leaves the flag as it is. Any other miss clears it.
                            FileCache.Instance.IsSolutionCacheLoaded = false;
                        }

                        //Now fetch from server
                        switch (processMode)
                        {
                            // There is no ONLY_CACHE case, so in that mode the negative cache
                            // answer stands and the file is recorded as failed.
                            case ProcessMode.AUTO:
                                taskResponse = ZenraRel.isOfflineModeEnabled ? LocalFS.DownloadFile(fi.FileName) : WSWelriLor.WSDownloadFile(fi.FileName, fi.FileFolder);
                                break;
                            case ProcessMode.MANUAL_LOCAL_MODE:
                                taskResponse = LocalFS.DownloadFile(fi.FileName);
                                break;
                            case ProcessMode.MANUAL_REMOTE_MODE:
                                taskResponse = WSWelriLor.WSDownloadFile(fi.FileName, fi.FileFolder);
                                break;
                        }
                    }

                    // Checks whichever answer is current: the cache hit, or the fetch that
                    // replaced a miss.
                    if (taskResponse.Result.isNegative)
                    {
                        _open_exceptionText += "Exception on download file: " + fi.FileName + Environment.NewLine;
                        _open_exceptionText += taskResponse.Result.message + Environment.NewLine;
                        // Only in silent mode does a failed file get an entry of its own, so
                        // silent callers receive one entry per file and can check isNegative.
                        // Otherwise the failure exists only in the error text.
                        if (isSilent)
                        {
                            // message takes the accumulated error text at this point, so with
                            // parallel failures one entry may also carry lines about other files.
                            FileInfo failResult = new FileInfo()
                            {
                                FileName = fi.FileName,
                                isNegative = true,
                                message = _open_exceptionText
                            };
                            lock (sync)
                            {
                                _open_dataSet.Add(failResult);
                            }
                        }
                    }
                    else
                    {
                        string response = taskResponse.Result.message;

                        FileInfo successResult = new FileInfo()
                        {
                            FileName = fi.FileName,
                        };

                        // The decoding is chosen by the offline flag, not by where the answer came
                        // from. A cache hit while online is therefore also base64-decoded and
                        // unzipped.
                        if (ZenraRel.isOfflineModeEnabled)
                        {
                            successResult.FileData = response;
                        }
                        else
                        {
                            byte[] fileContentZip = Convert.FromBase64String(response);
                            successResult.BinaryFileData = Utils.UnzipToBytes(fileContentZip);

                            // No need to convert to string which in some cases may read file by filestream                    
                            if (!returnOnlyBinary) successResult.FileData = (Encoding.UTF8.GetString(successResult.BinaryFileData));
                        }
                        lock (sync)
                        {
                            _open_dataSet.Add(successResult);
                        }
                    }
                });
                // Set even when some files failed. Those failures show only through the error text
                // or the silent entries.
                _open_IsDataReadCompleted = true;
            }
            catch (Exception e)
            {
                _open_IsDataReadCompleted = true;
                // Any exception, including the AggregateException from Parallel.ForEach, is turned
                // into text through e.GetOriginalException(), and the run is marked complete.
                _open_exceptionText += e.GetOriginalException().Message;
            }
        }


        /// <summary>
        /// Reads files with no dialog and no completion flag, and throws instead of gathering
        /// errors. It is cache-first like ReadByListBackground. The timeout goes only to the forced
        /// remote download; the AUTO and local paths do not use it.
        /// </summary>
        public List<FileInfo> ReadByListBackgroundSilent(List<FileInfo> dataList, ProcessMode processMode = ProcessMode.AUTO, int timeout = 600000)
        {
            // Only the error text is reset. Results are added to the current _open_dataSet, the
            // same list object that is returned.
            _open_exceptionText = "";

            Parallel.ForEach(dataList, (f) =>
            {
                try
                {
                    Task<WSWelriLorAnsw> taskResponse = FileCache.Instance.GetFile(f.FileName);
                    if (taskResponse.Result.isNegative)
                    {
                        //Mark the cache we're using no longer reflects all all content under solution \ work folders
                        if (!f.FileName.EndsWith(".ejmspf") && !f.FileName.EndsWith(".ejmprfi") && !f.FileName.EndsWith(".ejmwfi"))
                        {
                            FileCache.Instance.IsSolutionCacheLoaded = false;
                        }

                        switch (processMode)
                        {
                            case ProcessMode.AUTO:
                                taskResponse = ZenraRel.isOfflineModeEnabled ? LocalFS.DownloadFile(f.FileName) : WSWelriLor.WSDownloadFile(f.FileName, f.FileFolder);
                                break;
                            case ProcessMode.MANUAL_LOCAL_MODE:
                                taskResponse = LocalFS.DownloadFile(f.FileName);
                                break;
                            case ProcessMode.MANUAL_REMOTE_MODE:
                                taskResponse = WSWelriLor.WSDownloadFile(f.FileName, f.FileFolder, timeout);
                                break;
                        }
                    }

                    if (taskResponse.Result.isNegative)
                    {
                        // A failed file throws. Parallel.ForEach then stops starting new files and
                        // rethrows from this method as an AggregateException, so the caller gets
                        // an exception rather than a partial list.
                        throw new SimpleException(taskResponse.Result.message);
                    }
                    else
                    {
                        string response = taskResponse.Result.message;

                        FileInfo successResult = new FileInfo()
                        {
                            FileName = f.FileName,
                        };
                        if (ZenraRel.isOfflineModeEnabled)
                        {
                            successResult.FileData = response;
                        }
                        else
                        {
                            byte[] fileContentZip = Convert.FromBase64String(response);
                            successResult.BinaryFileData = Utils.UnzipToBytes(fileContentZip);
                            successResult.FileData = (Encoding.UTF8.GetString(successResult.BinaryFileData));
                        }

                        lock (sync)
                        {
                            _open_dataSet.Add(successResult);
                        }
                    }

                }
                catch (Exception e)
                {
                    // Every exception, including the one thrown just above, is replaced by a
                    // SimpleException with the same message, which drops its type and its inner
                    // exceptions.
                    throw new SimpleException(e.Message);
                }

            });

            return _open_dataSet;
        }

        //read file
        private void ReadFolderByListBackground(List<String> dataList, string root = "BrilelinPath", string mode = "FilesOnly")
        {
            // Downloads whole folders with WSWelriLor.WSDownloadFolder, one call per name in
            // parallel, and always decodes the answers as web-service answers. There is no offline
            // or cache path here.
            try
            {
                _open_exceptionText = "";

                Parallel.ForEach(dataList, (folderName) =>
                {
                    // root and mode are passed through unchanged. Their defaults are the strings
                    // in the signature.
                    Task<WSWelriLorAnsw> taskResponse = WSWelriLor.WSDownloadFolder(folderName, root, mode);

                    if (taskResponse.Result.isNegative)
                    {
                        _open_exceptionText += "Exception on download folder: " + folderName + Environment.NewLine;
                        _open_exceptionText += taskResponse.Result.message + Environment.NewLine;
                        // A failed folder adds two lines of text and no entry.
                        return;
                    }

                    string response = taskResponse.Result.message;

                    // Each folder gives a single entry, named after the folder, whose content is
                    // the whole unzipped answer.
                    FileInfo successResult = new FileInfo()
                    {
                        FileName = folderName,
                    };

                    byte[] fileContentZip = Convert.FromBase64String(response);
                    successResult.BinaryFileData = Utils.UnzipToBytes(fileContentZip);
                    successResult.FileData = (Encoding.UTF8.GetString(successResult.BinaryFileData));

                    lock (sync)
                    {
                        _open_dataSet.Add(successResult);
                    }
                });
                _open_IsDataReadCompleted = true;
            }
            catch (Exception e)
            {
                _open_IsDataReadCompleted = true;
                _open_exceptionText += e.GetOriginalException().Message;
            }
        }

        //telling WS to zip up everything in a given folder and pass it back to us.  Thows it into the cache.
        private void ReadSolutionCacheBackground(string[] cmd)
        {
            // Sends one cache command to the web service. Callers build cmd as mode, path, root
            // path and copy mode, in that order, and cmd[1], the path, is what the error text
            // names.
            try
            {
                _open_exceptionText = "";

                Task<WSWelriLorAnsw> taskResponse = WSWelriLor.WSCacheAPI(cmd, "");

                if (taskResponse.Result.isNegative)
                {
                    _open_exceptionText += "Exception on caching solution: " + cmd[1] + Environment.NewLine;
                    _open_exceptionText += taskResponse.Result.message + Environment.NewLine;
                }
                else
                {
                    FileCache.Instance.EnableCache();   // In case caching is disabled as we are calling cache through EagleM REST API

                    string response = taskResponse.Result.message;

                    // A success adds one entry named "cache" holding the unzipped answer. A
                    // failure adds none.
                    FileInfo successResult = new FileInfo()
                    {
                        FileName = "cache",
                    };

                    byte[] fileContentZip = Convert.FromBase64String(response);
                    successResult.BinaryFileData = Utils.UnzipToBytes(fileContentZip);
                    successResult.FileData = (Encoding.UTF8.GetString(successResult.BinaryFileData));

                    lock (sync)
                    {
                        _open_dataSet.Add(successResult);
                    }
                }
                // Set in both outcomes, so callers can tell a failure only by the error text.
                _open_IsDataReadCompleted = true;
            }
            catch (Exception e)
            {
                _open_IsDataReadCompleted = true;
                _open_exceptionText += e.GetOriginalException().Message;
            }
        }

        //Backgroud fn to download all files in a directory and zip it up together and cache it.
        private void ReadSolutionCacheBackground(List<String> dataList, string rootPath = "Eispath", string copyMode = "All", string mode = "GetSolutionCache")
        {
            try
            {
                // Paths are handled one after another on this thread. Each has its own call and,
                // on success, its own entry named "cache".
                foreach (string d in dataList) {

                    // define input for EagleAPI
                    string[] cmd = { mode, d, rootPath, copyMode };
                    _open_exceptionText = "";

                    // make a call to EagleAPI
                    Task<WSWelriLorAnsw> taskResponse = WSWelriLor.WSCacheAPI(cmd, "");

                    // parse response from EagleAPI
                    if (taskResponse.Result.isNegative)
                    {
                        _open_exceptionText += "Exception on caching solution: " + cmd[1] + Environment.NewLine;
                        _open_exceptionText += taskResponse.Result.message + Environment.NewLine;
                    }
                    else
                    {
                        string response = taskResponse.Result.message;
                        FileInfo successResult = new FileInfo()
                        {
                            FileName = "cache",
                        };
                        byte[] fileContentZip = Convert.FromBase64String(response);
                        successResult.BinaryFileData = Utils.UnzipToBytes(fileContentZip);
                        successResult.FileData = (Encoding.UTF8.GetString(successResult.BinaryFileData));

                        lock (sync)
                        {
                            _open_dataSet.Add(successResult);
                        }
                    }
                }
                _open_IsDataReadCompleted = true;
            }
            catch (Exception e)
            {
                _open_IsDataReadCompleted = true;
                _open_exceptionText += e.GetOriginalException().Message;
            }
        }

        //Read single file sync call (withd diaogs from async readbylist fn)
        public FileInfo ReadFile(FileInfo file, ProcessMode processMode = ProcessMode.AUTO, bool isReportErrors = false, string mainInstruction = null)
        {
            // Reads one file through ReadByList with its dialog, neither silent nor binary-only.
            // When ReadByList returns an empty list, as when the file failed and isReportErrors
            // was false so the error was reported instead of thrown, a failure result carrying the
            // read error text is built here.
            List<FileInfo> readResult = ReadByList(new List<FileInfo>{ file }, processMode, isReportErrors, false, false, false, mainInstruction);
            return readResult.Count > 0 ? readResult[0] : new FileInfo() { FileName = file.FileName, isNegative = true, message = _open_exceptionText };
        }
        /// <summary>
        /// Same as the overload above, starting from a bare path with no folder.
        /// </summary>
        public FileInfo ReadFile(string path, ProcessMode processMode = ProcessMode.AUTO, bool isReportErrors = false, string mainInstruction = null)
        {
            List<FileInfo> readResult = ReadByList(new List<string> { path }, processMode, isReportErrors, false, false, false, mainInstruction);
            return readResult.Count > 0 ? readResult[0] : new FileInfo() { FileName = path, isNegative = true, message = _open_exceptionText };
        }

        /// <summary>
        /// Read files by their paths
        /// </summary>
        public List<FileInfo> ReadByList(List<String> dataList, ProcessMode processMode = ProcessMode.AUTO, bool isReportErrors = false, bool isSilent = false, bool withoutDialog = false, bool returnOnlyBinary = false, string mainInstruction = null)
        {
            // Wraps each path in a FileInfo with only FileName set, so FileFolder is null for
            // every web-service call made from it.
            return ReadByList(dataList.Select(path => new FileInfo() { FileName = path }).ToList(), processMode, isReportErrors, isSilent, withoutDialog, returnOnlyBinary, mainInstruction);
        }

        /// <summary>
        /// Read async call 
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="processMode"></param>
        /// <param name="isReportErrors"></param>
        /// <param name="isSilent"></param>
        /// <param name="withoutDialog"></param>
        /// <param name="returnOnlyBinary"></param>
        /// <returns></returns>
        public List<FileInfo> ReadByList(List<FileInfo> dataList, ProcessMode processMode=ProcessMode.AUTO, bool isReportErrors = false, bool isSilent = false, bool withoutDialog = false, bool returnOnlyBinary = false, string mainInstruction = null)
        {
            // Resets the read state before anything runs, so ReadInfo starts from zero: a new
            // results list, a cleared flag, and the requested names recorded as the progress
            // denominator.
            _open_dataSet = new List<FileInfo>();
            _open_IsDataReadCompleted = false;
            _open_dataToRead.Clear();
            
            _open_dataToRead.AddRange(from i in dataList
                               select i.FileName);

            _open_exceptionText = "";

            // Same dialog setup as SaveByList, with ReadInfo as the timer callback and the names
            // listed under "Files:".
            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = "Downloading File...",
                MainInstruction = mainInstruction ?? "Download files",
                Content = "Files:" + Environment.NewLine + " " + string.Join(Environment.NewLine + " ", _open_dataToRead).Replace('\\', '/'),
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,                
                ShowProgressBar = true,
                EnableCallbackTimer = true,
                Callback = ReadInfo,
                ExpandToFooter = true,
                ExpandedInfo = string.Join(Environment.NewLine, _open_dataToRead).Replace('\\', '/')
            };

            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                // Self-removal keeps the read from running twice. The worker runs
                // ReadByListBackground while the dialog polls the fields it fills.
                bw.DoWork -= handler;
                ReadByListBackground(dataList, processMode, isSilent, returnOnlyBinary);
            };

            bw.DoWork += handler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            // Blocks until the dialog closes. The worker keeps running if the dialog closes first.
            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            // After a finished run, errors are ignored in silent mode because failed files are
            // already entries. Otherwise they are reported to ErrorsManager when isReportErrors is
            // false and thrown when it is true. For 5 files with 1 failure and isReportErrors
            // false, 4 entries are returned after the report.
            if (_open_IsDataReadCompleted)
            {
                if (!isSilent && !String.IsNullOrEmpty(_open_exceptionText))
                {
                    if (!isReportErrors)
                    {
                        ErrorsManager.ReportException(new RemoteServerException(_open_exceptionText), null);
                    }
                    else
                    {
                        throw new RemoteServerException(_open_exceptionText);
                    }
                }
            }
            else
            {
                // The dialog closed before the run ended. Any error text is thrown, even in silent
                // mode; with none, the close counts as a user cancel.
                if (!String.IsNullOrEmpty(_open_exceptionText))
                {
                    throw new RemoteServerException(_open_exceptionText);
                }
                else
                {
                    throw new UserCancelException("Request was cancelled");
                }
            }
            return _open_dataSet;
        }

        //read files of specified folder
        public List<FileInfo> ReadFolderByList(List<String> dataList, string root = "BrilelinPath", string mode ="FilesOnly", bool isReportErrors = false, string mainInstruction = null)
        {
            // Same flow as ReadByList for whole folders, calling ReadFolderByListBackground. There
            // is no silent mode, so errors after a finished run are always either reported or
            // thrown.
            _open_dataSet = new List<FileInfo>();
            _open_IsDataReadCompleted = false;
            _open_dataToRead.Clear();

            _open_dataToRead.AddRange(dataList);

            _open_exceptionText = "";

            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = "Downloading File...",
                MainInstruction = mainInstruction ?? "Download files",
                Content = "Folders:" + Environment.NewLine + " " + string.Join(Environment.NewLine + " ", dataList).Replace('\\', '/'),
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowProgressBar = true,
                EnableCallbackTimer = true,
                Callback = ReadInfo,
                ExpandToFooter = true,
                ExpandedInfo = string.Join(Environment.NewLine, dataList).Replace('\\', '/')
            };

            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                ReadFolderByListBackground(dataList, root, mode);
            };

            bw.DoWork += handler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            if (_open_IsDataReadCompleted)
            {
                if (!String.IsNullOrEmpty(_open_exceptionText))
                {
                    // As in ReadByList, isReportErrors true throws, and false only reports and
                    // then returns the folders that succeeded.
                    if (!isReportErrors)
                    {
                        ErrorsManager.ReportException(new RemoteServerException(_open_exceptionText), null);
                    }
                    else
                    {
                        throw new RemoteServerException(_open_exceptionText);
                    }
                }

            }
            else
            {
                if (!String.IsNullOrEmpty(_open_exceptionText))
                {
                    throw new RemoteServerException(_open_exceptionText);
                }
                else
                {
                    throw new UserCancelException("Request was cancelled");
                }
            }
            return _open_dataSet;
        }

        //read files of specified folders synchronously, without dialog
        public List<FileInfo> ReadFolderByListSync(List<String> dataList, string root = "BrilelinPath", string mode = "FilesOnly")
        {
            // Runs the folder download on the calling thread without a dialog. Any error text then
            // throws RemoteServerException, so it returns only when no folder recorded an error.
            _open_dataSet = new List<FileInfo>();
            _open_IsDataReadCompleted = false;
            _open_dataToRead.Clear();
            
            _open_dataToRead.AddRange(dataList);

            _open_exceptionText = "";

            ReadFolderByListBackground(dataList, root, mode);

            if (!_open_IsDataReadCompleted)
            {                
                if (!String.IsNullOrEmpty(_open_exceptionText))
                {
                    throw new RemoteServerException(_open_exceptionText);
                }
                else
                {
                    throw new UserCancelException("Request was cancelled");
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(_open_exceptionText))
                {
                    throw new RemoteServerException(_open_exceptionText);
                }
            }

            return _open_dataSet;
        }

        /// <summary>
        /// read single file cache async call 
        /// </summary>
        /// <param name="pathToSolution"></param>
        /// <param name="rootPath"></param>
        /// <param name="copyMode"></param>
        /// <param name="mode"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<FileInfo> ReadSolutionCache(string pathToSolution, string rootPath = "Eispath", string copyMode = "All", string mode = "GetSolutionCache" , int type = 0)
        {
            // The command array has the form ReadSolutionCacheBackground expects: mode, path,
            // root, copy mode.
            string[] cmd = { mode, pathToSolution, rootPath, copyMode };
            // Only the flag and the error text are reset here. The worker adds its "cache" entry
            // to the current _open_dataSet.
            _open_IsDataReadCompleted = false;
            _open_exceptionText = "";

            // type 0 selects singular titles and any other value plural ones; only the texts
            // differ.
            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = type == 0 ? "Loading soultion..." : "Loading solutions...",
                MainInstruction = type == 0 ? "Update solution cache" : "Update solutions cache",
                Content = "Caching:" + Environment.NewLine + " " + pathToSolution,
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowProgressBar = true,
                EnableCallbackTimer = true,
                Callback = ReadInfo,
                ExpandToFooter = true,
                ExpandedInfo = string.Join(Environment.NewLine, new string[] { pathToSolution })
            };
            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                ReadSolutionCacheBackground(cmd);
            };

            bw.DoWork += handler;

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            // Unlike ReadByList, error text after a finished run is not thrown: the caller
            // receives the list without a new "cache" entry and no exception. Only a dialog closed
            // early throws, with the error text or as a cancel.
            if (!_open_IsDataReadCompleted)
            {                
                if (!String.IsNullOrEmpty(_open_exceptionText))
                {
                    throw new RemoteServerException(_open_exceptionText);
                }
                else
                {
                    throw new UserCancelException("Request was cancelled");
                }
            }
            
            return _open_dataSet;
        }

        /// <summary>
        /// read directory cache async call 
        /// </summary>
        /// <param name="pathToSolution"></param>
        /// <param name="rootPath"></param>
        /// <param name="copyMode"></param>
        /// <param name="mode"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<FileInfo> ReadSolutionMetadata(string pathToSolution, string rootPath = "Eispath", string copyMode = "All", string mode = "GetSolutionCache", int type = 0)
        {            
            // Sends the same cache command as ReadSolutionCache. It differs only in its dialog
            // texts and in using ReadInfoMetadata for progress.
            string[] cmd = { mode, pathToSolution, rootPath, copyMode };
            _open_IsDataReadCompleted = false;
            _open_exceptionText = "";

            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = type == 0 ?"Loading metadata...": "Loading solutions...",
                MainInstruction = type == 0 ? "Update Metadata": "Update Solutions",  
                Content = "Downloading:" + Environment.NewLine + " " + pathToSolution,
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowProgressBar = true,
                EnableCallbackTimer = true,
                Callback = ReadInfoMetadata,
                ExpandToFooter = true,
                ExpandedInfo = string.Join(Environment.NewLine, new string[] { pathToSolution })
            };
            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                ReadSolutionCacheBackground(cmd);
            };

            bw.DoWork += handler;

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            if (!_open_IsDataReadCompleted)
            {                
                if (!String.IsNullOrEmpty(_open_exceptionText))
                {
                    throw new RemoteServerException(_open_exceptionText);
                }
                else
                {
                    throw new UserCancelException("Request was cancelled");
                }
            }
            return _open_dataSet;
        }

        /// <summary>
        /// Asks the web service to ZIP up everything in a given solution folder and pass it back to us, without dialog.
        /// </summary>
        /// <param name="pathToSolution"></param>
        /// <param name="rootPath"></param>
        /// <param name="copyMode"></param>
        /// <param name="mode"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<FileInfo> ReadSolutionCacheSilent(string pathToSolution, string rootPath = "Eispath", string copyMode = "All", string mode = "GetSolutionCache", int type = 0)
        {
            // define input for EagleAPI
            string[] cmd = { mode, pathToSolution, rootPath, copyMode };
            _open_IsDataReadCompleted = false;
            _open_exceptionText = "";

            // Execute EagleAPI
            ManualResetEventSlim workDone = new ManualResetEventSlim(false);
            // No dialog is shown. The calling thread waits on workDone, which the worker sets in a
            // finally block, so the wait ends even if the worker throws.
            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                try
                {
                    ReadSolutionCacheBackground(cmd);
                }
                finally
                {
                    workDone.Set();
                }
            };
            bw.DoWork += handler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.DoWork -= handler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            // The worker is awaited before unhooking and disposing, so the flag below reflects
            // the finished run.
            workDone.Wait();
            workDone.Dispose();
            bw.RunWorkerCompleted -= bwCompletedHandler;
            bw.DoWork -= handler;
            bw.Dispose();

            // Check Result
            if (!_open_IsDataReadCompleted || !String.IsNullOrEmpty(_open_exceptionText))
            {
                // Only error text throws. A run without errors returns the list, with its "cache"
                // entry when the call succeeded.
                if (!String.IsNullOrEmpty(_open_exceptionText))
                    throw new RemoteServerException(_open_exceptionText);
            }

            return _open_dataSet;
        }

        /// <summary>
        /// Asks the web service to ZIP up everything in a given solution folder and pass it back to the callback.
        /// </summary>
        /// <param name="action"></param> Callback action
        /// <param name="pathToSolution"></param>
        /// <param name="rootPath"></param>
        /// <param name="copyMode"></param>
        /// <param name="mode"></param>
        /// <param name="useOldLogic"></param>
        public void ReadSolutionCacheAsync(Action<WSWelriLorAnsw, string> action, string pathToSolution, string rootPath = "Eispath", string copyMode = "All", string mode = "GetSolutionCache", string useOldLogic = "N")
        {
            // Offline, this returns at once and action is never invoked.
            if (!ZenraRel.isOfflineModeEnabled)
            {
                string[] cmd = { mode, pathToSolution, rootPath, copyMode };

                // Same four-part command as the blocking variants. The answer is delivered to
                // action, and useOldLogic is passed as given.
                WSWelriLor.WSCacheAPIAsync(cmd, action, useOldLogic);
            }
        }

        /// <summary>
        /// Fetches all files with certain file extensions and pushes the results back to the callback.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="paths"></param>
        /// <param name="mode"></param>
        /// <param name="rootPath"></param>
        /// <param name="copyMode"></param>
        /// <param name="compressionLevel"></param>
        /// <param name="useOldLogic"></param>
        /// <param name="showLog"></param>
        public void ReadCacheAsync(Action<WSWelriLorAnsw, string> action, string[] paths, CacheMode mode, CachePath rootPath = CachePath.EISPATH, CacheCopyMode copyMode = CacheCopyMode.COPYALLRECURSIVE, int compressionLevel = 1, string useOldLogic = "N", string showLog = "0")
        {
            // Offline, this returns without calling action. Otherwise every argument goes
            // unchanged to WSWelriLor.WSCacheAsync.
            if (!ZenraRel.isOfflineModeEnabled)
            {
                WSWelriLor.WSCacheAsync(action, paths, mode, rootPath, copyMode,compressionLevel,useOldLogic,showLog);
            }
        }

        /// <summary>
        /// Read a local directory (on backend server)
        /// </summary>
        /// <param name="paths"></param>
        /// <param name="mode"></param>
        /// <param name="rootPath"></param>
        /// <param name="copyMode"></param>
        /// <param name="compressionLevel"></param>
        /// <param name="useOldLogic"></param>
        /// <param name="showLog"></param>
        /// <returns></returns>
        public List<FileInfo> ReadCacheSync(string[] paths, CacheMode mode, CachePath rootPath = CachePath.EISPATH, CacheCopyMode copyMode = CacheCopyMode.COPYALLRECURSIVE, int compressionLevel = 1, string useOldLogic = "N", string showLog = "0")
        {
            // Blocking, dialog-free form of the cache call. It resets the flag and error text,
            // runs ReadCacheBackground on a BackgroundWorker and waits for it to end.
            _open_IsDataReadCompleted = false;
            _open_exceptionText = "";
            // Set in the worker's finally block, so Wait returns even when ReadCacheBackground
            // throws.
            ManualResetEventSlim workDone = new ManualResetEventSlim(false);
            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                try
                {
                    ReadCacheBackground(paths, mode, rootPath, copyMode, compressionLevel, useOldLogic, showLog);
                }
                finally
                {
                    workDone.Set();
                }
            };

            bw.DoWork += handler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.DoWork -= handler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            workDone.Wait();
            workDone.Dispose();
            bw.RunWorkerCompleted -= bwCompletedHandler;
            bw.DoWork -= handler;
            bw.Dispose();

            if (!_open_IsDataReadCompleted || !String.IsNullOrEmpty(_open_exceptionText))
            {
                if (!String.IsNullOrEmpty(_open_exceptionText))
                {
                    throw new RemoteServerException(_open_exceptionText);
                }
            }

            return _open_dataSet;
        }

        /// <summary>
        /// Dialog form of ReadCacheSync. The paths are listed comma-joined in the content and one
        /// per line in the expanded area.
        /// </summary>
        public List<FileInfo> ReadCacheSyncWithProgress(string[] paths, CacheMode mode, CachePath rootPath = CachePath.EISPATH, CacheCopyMode copyMode = CacheCopyMode.COPYALLRECURSIVE, int compressionLevel = 1, string useOldLogic = "N", string showLog = "0")
        {

            // define dialog
            _open_IsDataReadCompleted = false;
            _open_exceptionText = "";


            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = "Loading cache...",
                MainInstruction = "Updating cache:",
                Content = string.Join(",", paths),
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowProgressBar = true,
                EnableCallbackTimer = true,
                Callback = ReadInfo,
                ExpandToFooter = true,
                ExpandedInfo = string.Join(Environment.NewLine, paths)
            };

            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                ReadCacheBackground(paths, mode, rootPath, copyMode, compressionLevel, useOldLogic, showLog);
            };

            bw.DoWork += handler;

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            // As in ReadSolutionCache, errors after a finished run are not thrown here. Only an
            // early close throws.
            if (!_open_IsDataReadCompleted)
            {
                if (!String.IsNullOrEmpty(_open_exceptionText))
                {
                    throw new RemoteServerException(_open_exceptionText);
                }
                else
                {
                    throw new UserCancelException("Request was cancelled");
                }
            }

            return _open_dataSet;
        }
        
        /// <summary>
        /// Sends the cache request for all paths in a single call and stores a single "cache" entry
        /// on success.
        /// </summary>
        private void ReadCacheBackground(string[] paths, CacheMode mode, CachePath rootPath = CachePath.EISPATH, CacheCopyMode copyMode = CacheCopyMode.COPYALLRECURSIVE, int compressionLevel = 1, string useOldLogic = "N", string showLog = "0")
        {
            try
            {
                _open_exceptionText = "";

                Task<WSWelriLorAnsw> taskResponse = WSWelriLor.WSCache(paths, mode, rootPath, copyMode, compressionLevel, useOldLogic, showLog,"");

                if (taskResponse.Result.isNegative)
                {
                    // The error names every path, comma-joined, after a line break.
                    _open_exceptionText += "Exception on caching:\n " + string.Join(",", paths) + Environment.NewLine;
                    _open_exceptionText += taskResponse.Result.message + Environment.NewLine;
                }
                else
                {
                    // Caching is switched on before the answer is used, as in
                    // ReadSolutionCacheBackground.
                    FileCache.Instance.EnableCache();
                    string response = taskResponse.Result.message;

                    FileInfo successResult = new FileInfo()
                    {
                        FileName = "cache",
                    };

                    // For the file and folder modes, and for an enum value of zero, the answer is
                    // decoded as base64 of zipped data and then as UTF-8. For any other mode the
                    // answer is kept as plain text in FileData, and BinaryFileData stays null.
                    if (mode == CacheMode.CACHE_FILES || mode == CacheMode.CACHE_FOLDERS || mode == 0)
                    {
                        byte[] fileContentZip = Convert.FromBase64String(response);
                        successResult.BinaryFileData = Utils.UnzipToBytes(fileContentZip);
                        successResult.FileData = (Encoding.UTF8.GetString(successResult.BinaryFileData));
                    }
                    else
                    {
                        successResult.FileData = response;
                    }

                    lock (sync)
                    {
                        _open_dataSet.Add(successResult);
                    }
                }
                _open_IsDataReadCompleted = true;
            }
            catch (Exception e)
            {
                _open_IsDataReadCompleted = true;
                _open_exceptionText += e.GetOriginalException().Message;
            }            
        }

        /// <summary>
        /// Starts a download without waiting; the answer arrives through action. ONLY_CACHE matches
        /// no case, so nothing starts and action is never called.
        /// </summary>
        public void ReadAsync(string path, string folder, Action<WSWelriLorAnsw, string> action, ProcessMode processMode = ProcessMode.AUTO)
        {

            switch (processMode)
            {
                case ProcessMode.AUTO:

                    if (ZenraRel.isOfflineModeEnabled)
                        LocalFS.DownloadFileAsync(path, action);
                    else
                        WSWelriLor.WSDownloadFileAsync(path, folder, action);

                    break;
                case ProcessMode.MANUAL_LOCAL_MODE:

                    LocalFS.DownloadFileAsync(path, action);

                    break;
                case ProcessMode.MANUAL_REMOTE_MODE:
                   
                    WSWelriLor.WSDownloadFileAsync(path, folder, action);

                    break;
            }
        }

        /// <summary>
        /// Only the web service can run this. AUTO returns when offline, and the local and
        /// cache-only modes match no case, so in those cases action is never called.
        /// </summary>
        public void RunShellAsync(string path, Action<WSWelriLorAnsw, string> action, ProcessMode processMode = ProcessMode.AUTO)
        {

            switch (processMode)
            {
                case ProcessMode.AUTO:

                    if (ZenraRel.isOfflineModeEnabled) return;

                    WSWelriLor.WSGetShellAsync(path, action);

                    break;
                case ProcessMode.MANUAL_REMOTE_MODE:

                    WSWelriLor.WSGetShellAsync(path, action);

                    break;
            }
        }

        /// <summary>
        /// Lists files without a folder argument.
        /// </summary>
        public void GetListFilesAsync(string path, Action<WSWelriLorAnsw, string> action, ProcessMode processMode = ProcessMode.AUTO)
        {
            GetListFilesAsync(path, null, action, processMode);

        }

        /// <summary>
        /// Same mode routing as ReadAsync. fileFolder reaches only the web-service call.
        /// </summary>
        public void GetListFilesAsync(string path, string fileFolder, Action<WSWelriLorAnsw, string> action, ProcessMode processMode = ProcessMode.AUTO)
        {

            switch (processMode)
            {
                case ProcessMode.AUTO:

                    if (ZenraRel.isOfflineModeEnabled)
                        LocalFS.ListFilesAsync(path, action);
                    else
                        WSWelriLor.WSListFilesAsync(path, fileFolder, action);

                    break;
                case ProcessMode.MANUAL_LOCAL_MODE:

                    LocalFS.ListFilesAsync(path, action);

                    break;
                case ProcessMode.MANUAL_REMOTE_MODE:

                    WSWelriLor.WSListFilesAsync(path, fileFolder, action);

                    break;
            }
        }

        /// <summary>
        /// Blocking listing that follows only the offline flag, with no ProcessMode. It returns the
        /// answer text, or null on a negative answer, which is reported through
        /// Utils.ReportException unless isIgnoreErrors is set.
        /// </summary>
        public string GetListFiles(string path, bool isIgnoreErrors = false, string fileFolder = null)
        {
            string result = null;

            Task<WSWelriLorAnsw> taskResponse = ZenraRel.isOfflineModeEnabled ? LocalFS.ListFiles(path) : WSWelriLor.WSListFiles(path,fileFolder);

            if (taskResponse.Result.isNegative)
            {
                if (!isIgnoreErrors)
                {
                    Utils.ReportException(new Exception(taskResponse.Result.message), CustomErrorPopupOwner);
                }
            }
            else
            {
                result = taskResponse.Result.message;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Offline, this returns without calling action. Otherwise the cancel request starts and
        /// its answer goes to action.
        /// </summary>
        public void CancelWorkflow(Action<WSWelriLorAnsw, string> action, string wrfName, string wrfCorrId = "", bool isIgnoreErrors = false)
        {
            if (ZenraRel.isOfflineModeEnabled) return;
            WSWelriLor.WSCancelWorkflowAsync(wrfName, wrfCorrId, action);
        }

        /// <summary>
        /// Offline returns false without a dialog. The workflow, DB and CM calls share
        /// _IsDataReadCompleted, _resultText and _exceptionText, and all use DBRequestInfo, which
        /// shows elapsed time instead of progress.
        /// </summary>
        public bool CancelWorkflowSync(string wrfName, string wrfCorrId = "", bool isIgnoreErrors = false)
        {
            if (ZenraRel.isOfflineModeEnabled) return false;
            _IsDataReadCompleted = false;
            _resultText = "";
            _exceptionText = "";

            // With an empty wrfCorrId the instruction reads "Cancelling all instances of the
            // workflow:" with the name on a new line; otherwise the words about all instances are
            // left out.
            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = "Cancel Workflow Request...",
                MainInstruction = "Cancelling" + (string.IsNullOrEmpty(wrfCorrId)? " all instances of the" :"" ) + " workflow: \n" + wrfName,
                Content = "Time elapsed: 00:00 ",
                AllowDialogCancellation = false,
                ShowProgressBar = false,
                CustomButtons = new string[] { "Hide" },
                EnableCallbackTimer = true,
                Callback = DBRequestInfo,
                CommonButtons = TaskDialogCommonButtons.None,
                MainIcon = VistaTaskDialogIcon.None
            };

            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                CancelWorkflowBackground(wrfName,wrfCorrId);
            };

            bw.DoWork += handler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            // Both checks throw the same SimpleException with the error text. With no error text,
            // true is returned even if the dialog was hidden before the worker ended.
            if (!_IsDataReadCompleted)
            {
                if (!String.IsNullOrEmpty(_exceptionText))
                {
                    throw new SimpleException(_exceptionText);
                }
            }

            if (!String.IsNullOrEmpty(_exceptionText))
            {
                throw new SimpleException(_exceptionText);
            }
                return true;
        }

        private void CancelWorkflowBackground(string wrfName, string wrfCorrId = "", bool isIgnoreErrors = false)
        {
            try
            {
                _exceptionText = "";

                // The answer's message goes to _resultText whether or not it is negative. Only an
                // exception raised here puts text into _exceptionText, which is what makes
                // CancelWorkflowSync throw.
                Task<WSWelriLorAnsw> taskResponse = WSWelriLor.WSCancelWorkflow(wrfName, wrfCorrId);

                if (taskResponse.Result != null)
                {
                    _resultText = taskResponse.Result.message;
                }

                _IsDataReadCompleted = true;
            }
            catch (Exception e)
            {
                _IsDataReadCompleted = true;
                _exceptionText += e.Message;
            }
        }

        /// <summary>
        /// Shows a timer dialog while the workflow runs. Returns false offline, true otherwise, and
        /// throws for exceptions raised on the client side and for a refused run unless its errors are ignored.
        /// </summary>
        public bool RunWorkflowSync(string wrfName, Dictionary<string, String> dict, string profileName = "", bool isIgnoreErrors = false, string guid = "")
        {
            if (ZenraRel.isOfflineModeEnabled) return false;
            _IsDataReadCompleted = false;
            _resultText = "";
            _exceptionText = "";

            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = "Run Workflow Request...",
                MainInstruction = "Running workflow: \n" + wrfName,
                Content = "Time elapsed: 00:00 ",
                AllowDialogCancellation = false,
                ShowProgressBar = false,
                CustomButtons = new string[] { "Hide" },
                EnableCallbackTimer = true,
                Callback = DBRequestInfo,
                CommonButtons = TaskDialogCommonButtons.None,
                MainIcon = VistaTaskDialogIcon.None
            };

            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                RunWorkflowBackground(wrfName, dict, profileName, isIgnoreErrors, guid);
            };

            bw.DoWork += handler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            // There is no completion check, so a dialog closed with Hide before the worker ends
            // returns true unless error text was recorded by then.
            if (!String.IsNullOrEmpty(_exceptionText))
            {
                throw new SimpleException(_exceptionText);
            }
            return true;
        }

        private void RunWorkflowBackground(string wrfName, Dictionary<string, String> dict, string profileName = "", bool isIgnoreErrors = false, string guid = "")
        {
            try
            {
                _exceptionText = "";

                Task<WSWelriLorAnsw> taskResponse = WSWelriLor.WSRunWorkflow(wrfName, dict, profileName, null, false, guid);

                if (taskResponse.Result != null)
                {
                    // A refused run fails RunWorkflowSync unless its errors are ignored.
                    if (taskResponse.Result.isNegative && !isIgnoreErrors)
                    {
                        _exceptionText += "Exception on run workflow: " + wrfName + Environment.NewLine;
                        _exceptionText += taskResponse.Result.message + Environment.NewLine;
                    }
                    // The reply message is kept in _resultText in both outcomes, though
                    // RunWorkflowSync returns only a bool.
                    _resultText = taskResponse.Result.message;
                }

                _IsDataReadCompleted = true;
            }
            catch (Exception e)
            {
                _IsDataReadCompleted = true;
                _exceptionText += e.Message;
            }
        }

        /// <summary>
        /// Offline returns false. Otherwise it runs ExecuteCMBackground behind a timer dialog and,
        /// like RunWorkflowSync, throws SimpleException if error text exists when the dialog
        /// closes, returning true otherwise.
        /// </summary>
        public bool ExecuteCMSync(string cm, string name)
        {
            if (ZenraRel.isOfflineModeEnabled) return false;
            _IsDataReadCompleted = false;
            _resultText = "";
            _exceptionText = "";
            
            // With no name the instruction reads "Executing custom CM"; otherwise it reads
            // "Executing CM for" followed by the name.
            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = "Execute CM...",
                MainInstruction = string.IsNullOrEmpty(name) ? "Executing custom CM" : ("Executing CM for " + name),
                Content = "Time elapsed: 00:00 ",
                AllowDialogCancellation = false,
                ShowProgressBar = false,
                CustomButtons = new string[] { "Hide" },
                EnableCallbackTimer = true,
                Callback = DBRequestInfo,
                CommonButtons = TaskDialogCommonButtons.None,
                MainIcon = VistaTaskDialogIcon.None
            };

            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                ExecuteCMBackground(cm);
            };

            bw.DoWork += handler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            if (!String.IsNullOrEmpty(_exceptionText))
            {                
                throw new SimpleException(_exceptionText);
            }
            return true;
        }

        private void ExecuteCMBackground(string cm)
        {
            try
            {
                _exceptionText = "";

                Task<WSWelriLorAnsw> taskResponse = WSWelriLor.WSRunCM(cm, "");

                if (taskResponse.Result != null)
                {
                    // A refused CM fails ExecuteCMSync.
                    if (taskResponse.Result.isNegative)
                    {
                        _exceptionText += "Exception on execute CM" + Environment.NewLine;
                        _exceptionText += taskResponse.Result.message + Environment.NewLine;
                    }
                    _resultText = taskResponse.Result.message;
                }

                _IsDataReadCompleted = true;
            }
            catch (Exception e)
            {
                _IsDataReadCompleted = true;
                _exceptionText += e.Message;                
            }
        }

        #region EXPORT

        /// <summary>
        /// Set by the install and export workers when they end. InstallStreams and _doExportMCE
        /// check it after their dialogs close.
        /// </summary>
        private bool _export_IsDataSaveCompleted = false;
        /// <summary>
        /// Struct whose FileData the export worker fills with the reply. ImportToMCTIP returns it
        /// as it stands after the export; a failed or cancelled run throws before that return.
        /// </summary>
        private FileInfo _export_info;
        private string _export_exceptionText = "";
        /// <summary>
        /// Reply text of the latest install or export, returned by InstallStreams.
        /// </summary>
        private string _export_data = "";

        /// <summary>
        /// Runs the export in publish mode, so the publish callback and publish error rules apply.
        /// streams becomes the packages argument of _doExportMCE and streamFiles its files
        /// argument.
        /// </summary>
        public FileInfo ImportToMCTIP(string streamFiles = "", string streams = "")
        {
            _doExportMCE(streams, streamFiles, false, "publish");
            return _export_info;
        }

        /// <summary>
        /// Sends stream packages to the server behind a dialog and returns the server's reply text.
        /// </summary>
        public string InstallStreams(string streamPackages)
        {
            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = "Creating Streams...",
                MainInstruction = "Update Data on Remote Server...",
                Content = "Time elapsed: 00:00 | Uploaded: 0/1",
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowProgressBar = true,
                EnableCallbackTimer = true,
                Callback = PublishInfo
            };
            // The flag is cleared before the worker starts, so the first timer tick cannot see a
            // true value left from an earlier run.
            _export_IsDataSaveCompleted = false;

            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                StreamInstallBackground(streamPackages);
            };

            bw.DoWork += handler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            // The dialog closed before the run ended: error text throws RemoteServerException, and
            // otherwise the close counts as a cancel.
            if (!_export_IsDataSaveCompleted)
            {
                if (!String.IsNullOrEmpty(_export_exceptionText))
                {
                    throw new RemoteServerException(_export_exceptionText);
                }
                else
                {
                    throw new UserCancelException("Request was cancelled");
                }
            }

            // A finished run with any error text throws UnsupportedPublishException, whatever the
            // text says.
            if (!string.IsNullOrEmpty(_export_exceptionText))
            {
                throw new UnsupportedPublishException(_export_exceptionText);
            }

            return _export_data;
        }
        /// <summary>
        /// Worker for InstallStreams. When it is called directly, only the export fields record the
        /// outcome.
        /// </summary>
        public void StreamInstallBackground(string streamPackages)
        {
            try
            {
                _export_exceptionText = "";

                Task<WSWelriLorAnsw> taskResponse = WSWelriLor.InstallStreams(streamPackages,"");

                if (taskResponse.Result.isNegative)
                {
                    _export_exceptionText += "Exception on Publish solution: " + Environment.NewLine;
                    _export_exceptionText += taskResponse.Result.message + Environment.NewLine;
                }
                else
                {
                    string response = taskResponse.Result.message;

                    // Stored under sync. The reply is returned unchanged by InstallStreams.
                    lock (sync)
                    {
                        _export_data = response;
                    }
                }
                _export_IsDataSaveCompleted = true;
            }
            catch (Exception e)
            {
                _export_IsDataSaveCompleted = true;
                _export_exceptionText += e.Message;
            }
        }
        /// <summary>
        /// Shared by export and publish: mode picks the timer callback and how errors are classed.
        /// A mode other than "export" or "publish" leaves Callback unset.
        /// </summary>
        public void _doExportMCE (string streamPackages, string streamFiles, bool isDownload = false, string mode = "export")
        {            
            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = "Export...",
                MainInstruction = "Update Data on Remote Server...",
                Content = "Time elapsed: 00:00 | Uploaded: 0/1",
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowProgressBar = true,
                EnableCallbackTimer = true                
            };
            if (mode.Equals("export")) opt.Callback = ExportInfo;
            if (mode.Equals("publish")) opt.Callback = PublishInfo;
            _export_IsDataSaveCompleted = false;

            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                ExportMCEBackground(streamPackages, streamFiles, isDownload);
            };

            bw.DoWork += handler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            if (!_export_IsDataSaveCompleted)
            {
                if (!String.IsNullOrEmpty(_export_exceptionText))
                {
                    throw new RemoteServerException(_export_exceptionText);
                }
                else
                {
                    throw new UserCancelException("Request was cancelled");
                }
            }

            if (!string.IsNullOrEmpty(_export_exceptionText))
            {
                // In publish mode, error text containing the marker "eag1:description" becomes
                // UnsupportedPublishException. All other errors, in either mode, become
                // RemoteServerException.
                if (mode.Equals("publish") && _export_exceptionText.Contains("eag1:description"))
                {
                    throw new UnsupportedPublishException(_export_exceptionText);
                }
                else
                {
                    throw new RemoteServerException(_export_exceptionText);
                }
            }            
        }

        /// <summary>
        /// Calls WSWelriLor.ExportMCE with the packages and files and fixed values for the
        /// remaining arguments, then records the outcome in the export fields.
        /// </summary>
        public void ExportMCEBackground(string streamPackages, string streamFiles, bool isDownload = false)
        {
            try
            {
                _export_exceptionText = "";

                Task<WSWelriLorAnsw> taskResponse = WSWelriLor.ExportMCE(streamPackages, streamFiles, 10000,true,"");

                if (taskResponse.Result.isNegative)
                {
                    _export_exceptionText += "Exception on Export solution: " + Environment.NewLine;
                    _export_exceptionText += taskResponse.Result.message + Environment.NewLine;
                }
                else
                {
                    string response = taskResponse.Result.message;

                    // The reply goes both to _export_info.FileData, for ImportToMCTIP, and to
                    // _export_data.
                    lock (sync)
                    {
                        _export_info.FileData = response;
                        _export_data = response;
                    }
                }
                _export_IsDataSaveCompleted = true;
            }
            catch (Exception e)
            {
                _export_IsDataSaveCompleted = true;
                _export_exceptionText += e.Message;
            }
        }

        // Progress callback of the export dialog
        private bool ExportInfo(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData)
        {            
            // Progress stays at 0 and the content at "Exported: 0/1" for the whole run. The only
            // output that changes is the returned completion flag.
            bool ret = _export_IsDataSaveCompleted;
            int percentage = 0;

            dialog.SetProgressBarPosition(percentage);

            dialog.SetWindowTitle(String.Format("{0:P0} Complete Export...", (Convert.ToDouble(percentage) / 100)));

            dialog.SetContent(string.Format("Exported: {0}/{1}\n{2}", 0, 1, ""));
            args.Notification = VistaTaskDialogNotification.UpdateContent;

            return ret;
        }


        // Progress callback of the publish dialog
        private bool PublishInfo(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData)
        {
            // Publish counterpart of ExportInfo, with the content fixed at "Published: 0/1".
            bool ret = _export_IsDataSaveCompleted;
            int percentage = 0;

            dialog.SetProgressBarPosition(percentage);
            dialog.SetWindowTitle(String.Format("{0:P0} Complete Publish...", (Convert.ToDouble(percentage) / 100)));

            string timeSpan = TimeSpan.FromMilliseconds(args.TimerTickCount).ToString(@"h\:mm\:ss");
            dialog.SetContent(string.Format("Published: {1}/{2}\n{3}", timeSpan, 0, 1, ""));            
            args.Notification = VistaTaskDialogNotification.UpdateContent;

            return ret;
        }
        #endregion
        #region REQUEST

        /// <summary>
        /// Completion flag of the request calls, set by their workers and returned by RequestInfo.
        /// </summary>
        private bool _request_IsDataReadCompleted = false;
        private string _request_exceptionText = "";
        /// <summary>
        /// Latest successful reply, or a failure entry from makeFullRequestBackground when
        /// gettingError is set. It is not cleared between requests.
        /// </summary>
        private FileInfo _request_result;

        /// <summary>
        /// Request dialogs show no progress. The callback only asks for a redraw and returns the
        /// completion flag.
        /// </summary>
        private bool RequestInfo(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData)
        {
            bool ret = _request_IsDataReadCompleted;

            args.Notification = VistaTaskDialogNotification.UpdateContent;

            return ret;
        }

        //backgound Task fn to send post request in silent mode (withd timeout)
        private void makeRequestBackground(string url, string method, string data, int timeout, string login, string password)
        {
            // Sends one request through WSWelriLor.WSSendRequest and blocks on its result. On
            // success, FileName holds the request body data, not the URL, and FileData holds the
            // reply text.
            try
            {
                _request_exceptionText = "";
                Task<WSWelriLorAnsw> taskResponse = null;

                taskResponse = WSWelriLor.WSSendRequest(url, method, data, timeout, login, password);

                if (taskResponse.Result.isNegative)
                {
                    // The error line quotes the request body.
                    _request_exceptionText += "Exception on send request: " + data + Environment.NewLine;
                    _request_exceptionText += taskResponse.Result.message + Environment.NewLine;
                }
                else
                {
                    string response = taskResponse.Result.message;

                    FileInfo fileInfoResult = new FileInfo()
                    {
                        FileName = data,
                        FileData = response
                    };
                    _request_result = fileInfoResult;
                }
                _request_IsDataReadCompleted = true;
            }
            catch(Exception e)
            {
                _request_IsDataReadCompleted = true;
                _request_exceptionText += e.Message;
            }
           
        }

        /// <summary>
        /// Talks to the REST API through a MetadataRepository that is disposed at the end of the
        /// call. A null request performs a GET; any other text is parsed as a JSON object and sent.
        /// Each path waits at most 30 seconds.
        /// </summary>
        private void RESTClientRequests(string _jsonRequest)
        {
            _request_exceptionText = "";

            using (MetadataRepository client = new MetadataRepository())
            {
                try
                {
                    if (_jsonRequest == null)
                    {
                        bool getDone = client.GetRequest(CancellationToken.None).ContinueWith((t) =>
                        {
                            // Only a task that ran to completion carries a result; faulted and
                            // cancelled tasks are handled by the branches below.
                            if (t.Status == TaskStatus.RanToCompletion)
                            {
                                FileInfo fileInfoResult = new FileInfo()
                                {
                                    FileName = "Get Request",
                                    FileData = t.Result
                                };
                                _request_result = fileInfoResult;
                            }
                            else if (t.IsCanceled)
                            {
                                _request_exceptionText += "Request was canceled!" + Environment.NewLine;
                            }
                            else if (t.IsFaulted)
                            {
                                _request_exceptionText += "Exception on send request: " + Environment.NewLine;
                                _request_exceptionText += GetInnerExceptionText(t.Exception) + Environment.NewLine;
                            }

                        }).Wait(new TimeSpan(0, 0, 30)); 
                        // Wait returns false when the 30 seconds run out first. The request is not
                        // cancelled, so its continuation may still set the result or error text
                        // later.
                        if (!getDone) _request_exceptionText += "Request timed out" + Environment.NewLine;
                    }
                    else
                    {
                        // JObject.Parse throws on text that is not a JSON object, and the catch
                        // below records that together with the request text.
                        bool sendDone = client.SendDataAsync(JObject.Parse(_jsonRequest)).ContinueWith((t) =>
                        {
                            if (t.Status == TaskStatus.RanToCompletion)
                            {
                                FileInfo fileInfoResult = new FileInfo()
                                {
                                    FileName = "JSON Request",
                                    FileData = t.Result
                                };
                                _request_result = fileInfoResult;
                            }
                            else if (t.IsCanceled)
                            {
                                _request_exceptionText += "Request was canceled!" + Environment.NewLine;
                            }
                            else if (t.IsFaulted)
                            {
                                _request_exceptionText += "Exception on send request: " + Environment.NewLine;
                                _request_exceptionText += GetInnerExceptionText(t.Exception) + Environment.NewLine;
                            }

                        }).Wait(new TimeSpan(0, 0, 30));
                        if (!sendDone) _request_exceptionText += "Request timed out" + Environment.NewLine;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions thrown while starting or waiting add the request text, then the
                    // inner exception's message when there is one, or the exception's own message
                    // otherwise.
                    _request_exceptionText += "Exception on send request: " + Environment.NewLine + _jsonRequest + Environment.NewLine;
                    _request_exceptionText += e.InnerException == null ? e.Message : e.InnerException.Message + Environment.NewLine;
                    return;
                }
                finally
                {
                    // The finally block sets the flag on every path, including the early return
                    // from the catch.
                    _request_IsDataReadCompleted = true;
                }
            }
        }

        /// <summary>
        /// Blocking request through WSWelriLor.WSWelriLorRequest. On failure the error text always
        /// grows. When gettingError is set, the result also becomes a failure entry with the reply
        /// message, so callers without a dialog can read the error from the returned FileInfo.
        /// </summary>
        private void makeFullRequestBackground(string linkParams ,bool isExt, bool gettingError = false)
        {
            try
            {
                _request_exceptionText = "";
                Task<WSWelriLorAnsw> taskResponse = null;

                taskResponse = WSWelriLor.WSWelriLorRequest(linkParams, isExt);

                if (taskResponse.Result.isNegative)
                {
                    if (gettingError)
                    {
                        FileInfo info = new FileInfo()
                        {
                            FileName = linkParams,
                            isNegative = true,
                            message = taskResponse.Result.message
                        };
                        _request_result = info;
                    }
                    // The error line quotes linkParams.
                    _request_exceptionText += "Exception on send request: " + linkParams + Environment.NewLine;
                    _request_exceptionText += taskResponse.Result.message + Environment.NewLine;

                }
                else
                {
                    string response = taskResponse.Result.message;

                    FileInfo fileInfoResult = new FileInfo()
                    {
                        FileName = linkParams,
                        FileData = response
                    };
                    _request_result = fileInfoResult;
                }
                _request_IsDataReadCompleted = true;
            }
            catch (Exception e)
            {
                _request_IsDataReadCompleted = true;
                _request_exceptionText += e.Message;
            }

        }

        /// <summary>
        /// Make post requests
        /// </summary>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <param name="data"></param>
        /// <param name="timeout"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public FileInfo sendWebRequest(string url, string method = "GET", string data = null, int timeout = 120000, string login = null, string password = null)
        {
            // Only the flag is reset here; the worker clears the error text when it starts.
            _request_IsDataReadCompleted = false;

            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = "Make request...",
                Content = "Sending request...",
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowProgressBar = true,
                EnableCallbackTimer = true,
                Callback = RequestInfo
            };

            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                makeRequestBackground(url, method, data, timeout, login, password);
            };

            bw.DoWork += handler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            // An early close throws the error text or a cancel, and a finished run with error text
            // throws as well, so a value returned here comes from a successful reply.
            if (!_request_IsDataReadCompleted)
            {                
                if (!String.IsNullOrEmpty(_request_exceptionText))
                {
                    throw new RemoteServerException(_request_exceptionText);
                }
                else
                {
                    throw new UserCancelException("Request was cancelled");
                }
            }

            if (!string.IsNullOrEmpty(_request_exceptionText))
            {
                throw new RemoteServerException(_request_exceptionText);
            }

            return _request_result;
        }

        /// <summary>
        /// Get requests without dialog
        /// </summary>
        /// <param name="linkParams"></param>
        /// <param name="isExt"></param>
        /// <param name="gettingError"></param>
        /// <returns></returns>
        public FileInfo sendFullWebRequest(string linkParams, bool isExt, bool gettingError)
        {
            // Runs on the calling thread with no dialog and does not throw for a negative reply.
            // With gettingError set, the returned entry is the failure; otherwise the failure
            // lands only in the error text and _request_result keeps its earlier value.
            makeFullRequestBackground(linkParams, isExt,gettingError);            
            return _request_result;
        }

        /// <summary>
        /// Get requests without dialog and without ext. params
        /// </summary>
        /// <param name="linkParams"></param>
        /// <returns></returns>
        public FileInfo sendFullWebRequest(string linkParams)
        {
            // Same as the overload above with gettingError false.
            makeFullRequestBackground(linkParams, false);
            return _request_result;
        }

        /// <summary>
        /// Make get requests in background thread with progress dialog
        /// </summary>
        /// <param name="linkParams"></param>
        /// <param name="isExt"></param>
        /// <returns></returns>
        public FileInfo sendFullWebRequest(string linkParams, bool isExt)
        {
            // Dialog form: a negative reply or an early close throws, and WelriLorRequest, which
            // calls this, turns those exceptions into failure entries.
            _request_IsDataReadCompleted = false;
            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = "WelriLor Request",
                Content = "Load definitions...",
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowProgressBar = true,
                EnableCallbackTimer = true,
                Callback = RequestInfo
            };

            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                makeFullRequestBackground(linkParams, isExt);
            };

            bw.DoWork += handler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            if (!_request_IsDataReadCompleted)
            {
                if (!String.IsNullOrEmpty(_request_exceptionText))
                {
                    throw new RemoteServerException(_request_exceptionText);
                }
                else
                {
                    throw new UserCancelException("Request was cancelled");
                }
            }

            if (!string.IsNullOrEmpty(_request_exceptionText))
            {
                throw new RemoteServerException(_request_exceptionText);
            }

            return _request_result;
        }

        /// <summary>
        /// Sending JSON reqiests to API
        /// </summary>
        /// <param name="_jsonRequest"></param>
        /// <returns></returns>
        public FileInfo SendJsonRequestToAPI(string _jsonRequest)
        {
            // Runs RESTClientRequests behind a dialog. Passing null performs the GET check instead
            // of sending JSON. Errors and early closes throw RemoteServerException or
            // UserCancelException as in sendWebRequest.
            _request_IsDataReadCompleted = false;
            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = "Make request",
                Content = _jsonRequest != null ? "Sending JSON request..." : "Checking XPanels API...",                
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowProgressBar = true,
                EnableCallbackTimer = true,                
                Callback = RequestInfo                
            };

            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                RESTClientRequests(_jsonRequest);
            };

            bw.DoWork += handler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            if (!_request_IsDataReadCompleted)
            {
                if (!String.IsNullOrEmpty(_request_exceptionText))
                {
                    throw new RemoteServerException(_request_exceptionText);
                }
                else
                {
                    throw new UserCancelException("Request was cancelled");
                }
            }

            if (!string.IsNullOrEmpty(_request_exceptionText))
            {
                throw new RemoteServerException(_request_exceptionText);
            }

            return _request_result;
        }

        /// <summary>
        /// This methods used for making requests of any type (GET, POST) in async mode
        /// </summary>
        /// <param name="action"></param>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <param name="data"></param>
        /// <param name="timeout"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        public void sendWebRequestAsync(Action<WSWelriLorAnsw, string> action, string url, string method = "GET", string data = null, int timeout = 120000, string login = null, string password = null)
        {
            // Passes straight to the web service with no offline check; the reply goes to action.
            WSWelriLor.WSSendRequestAsync(action, url, method, data, timeout, login, password);
        }
        #endregion

        #region DBREQUEST

        /// <summary>
        /// Offline, this returns without calling action. Otherwise the web service is asked for the
        /// procedures under path.
        /// </summary>
        public void GetAvailableDBProceduresAsync(string path, Action<WSWelriLorAnsw, string> action, ProcessMode processMode = ProcessMode.AUTO)
        {
            if (ZenraRel.isOfflineModeEnabled) return;
            WSWelriLor.WSGetAvailableDBProceduresAsync(path, action);
        }

        /// <summary>
        /// Same offline rule as above, for a DB request string.
        /// </summary>
        public void SendDBRequestAsync(string dbRequest, Action<WSWelriLorAnsw, string> action, ProcessMode processMode = ProcessMode.AUTO)
        {
            if (ZenraRel.isOfflineModeEnabled) return;
            WSWelriLor.WSSendDBRequestAsync(dbRequest, action);
        }

        /// <summary>
        /// Shared by SendDBRequest, RunWorkflowSync, CancelWorkflowSync and ExecuteCMSync: the
        /// completion flag, reply text and error text of the latest such call.
        /// </summary>
        private bool _IsDataReadCompleted = false;
        private string _resultText = "";
        private string _exceptionText = "";
        /// <summary>
        /// When true, the default, SendDBRequest reports no errors and leaves them to its errorMsg
        /// argument.
        /// </summary>
        private bool HIDE_DB_ERRORS = true;

        public bool HideDBErrors
        {
            get { return HIDE_DB_ERRORS; }
            set { HIDE_DB_ERRORS = value; }
        }

        /// <summary>
        /// Shows elapsed time from the dialog timer. 75000 milliseconds formats as 0:01:15 with the
        /// h:mm:ss pattern.
        /// </summary>
        private bool DBRequestInfo(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData)
        {
            bool ret = _IsDataReadCompleted;

            string timeSpan = TimeSpan.FromMilliseconds(args.TimerTickCount).ToString(@"h\:mm\:ss");
            dialog.SetContent(string.Format("Time elapsed: {0}", timeSpan));
            args.Notification = VistaTaskDialogNotification.UpdateContent;

            return ret;
        }

        /// <summary>
        /// Blocking DB request behind a timer dialog that does not throw for server errors. Offline
        /// it returns null. Otherwise it returns the reply text, which is empty on failure, and
        /// puts the error text, or an empty string, into errorMsg.
        /// </summary>
        public string SendDBRequest(string dbRequest, ref string errorMsg)
        {
            if (ZenraRel.isOfflineModeEnabled) return null;
            _IsDataReadCompleted = false;
            _resultText = "";
            _exceptionText = "";

            TaskDialogOptions opt = new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = "DB Request...",
                MainInstruction = "DB Request",
                Content = "Time elapsed: 00:00 ",
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowProgressBar = false,
                EnableCallbackTimer = true,
                Callback = DBRequestInfo
            };

            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                SendDBRequestBackground(dbRequest);
            };

            bw.DoWork += handler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            // Errors and early closes are only reported, and only when HideDBErrors is false. A
            // close before the worker ends, with no error text, reports a cancel but still returns
            // normally.
            if (!_IsDataReadCompleted)
            {
                if (!String.IsNullOrEmpty(_exceptionText))
                {
                    if (!HIDE_DB_ERRORS)
                    {
                        Utils.ReportException(new Exception(_exceptionText), CustomErrorPopupOwner);
                    }
                }
                else
                {
                    if (!HIDE_DB_ERRORS)
                    {
                        Utils.ReportException(new Exception("DB Request was cancelled"), CustomErrorPopupOwner);
                    }
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(_exceptionText))
                {
                    if (!HIDE_DB_ERRORS)
                    {
                        Utils.ReportException(new Exception(_exceptionText), CustomErrorPopupOwner);
                    }
                }
            }
            // errorMsg carries the error text even when reporting is hidden, so callers can check
            // it instead.
            errorMsg = _exceptionText;
            return _resultText;
        }

        /// <summary>
        /// Joins the message of an exception and of each inner exception down the chain with line
        /// breaks: A wrapping B wrapping C gives A, B and C on three lines. For an
        /// AggregateException only its first inner exception is followed.
        /// </summary>
        private string GetInnerExceptionText(Exception ex)
        {
            if (ex.InnerException == null)
                return ex.Message;
            else
                return ex.Message + "\n" + GetInnerExceptionText(ex.InnerException);
        }

        private void SendDBRequestBackground(string dbRequest)
        {
            try
            {
                _exceptionText = "";

                Task<WSWelriLorAnsw> taskResponse = WSWelriLor.WSSendDBRequest(dbRequest,"");

                if (taskResponse.Result.isNegative)
                {
                    // A negative reply replaces the error text and leaves _resultText empty. A
                    // positive one fills _resultText.
                    _exceptionText = taskResponse.Result.message;
                }
                else
                {
                    _resultText = taskResponse.Result.message;
                }

                _IsDataReadCompleted = true;
            }
            catch (Exception e)
            {
                _IsDataReadCompleted = true;
                _exceptionText += e.Message;
            }
        }

        #endregion
        #region RENAME / DELETE

        /// <summary>
        /// Renames one file on the calling thread, choosing by the offline flag. A negative reply
        /// is reported through Utils.ReportException and gives false.
        /// </summary>
        public bool RenameFile(string oldPath, string newPath)
        {
            string result = "";

            Task<WSWelriLorAnsw> taskResponse = ZenraRel.isOfflineModeEnabled ? LocalFS.RenameFile(oldPath, newPath) : WSWelriLor.WSRenameFile(oldPath, newPath);

            if (taskResponse.Result.isNegative)
            {
                Utils.ReportException(new Exception(taskResponse.Result.message), CustomErrorPopupOwner);
                return false;
            }
            else
            {
                result = taskResponse.Result.message;
            }
            return true;
        }

        public void RenameFolder(string oldPath, string newPath)
        {
            string result = "";

            // Offline uses LocalFS.RenameFolder; online uses the same web-service rename call as
            // files. Failures are reported, not thrown, and nothing is returned.
            Task<WSWelriLorAnsw> taskResponse = ZenraRel.isOfflineModeEnabled ? LocalFS.RenameFolder(oldPath, newPath) : WSWelriLor.WSRenameFile(oldPath, newPath);

            if (taskResponse.Result.isNegative)
            {
                Utils.ReportException(new Exception(taskResponse.Result.message), CustomErrorPopupOwner);
            }
            else
            {
                result = taskResponse.Result.message;
            }
        }

        public void DeleteFile(string path)
        {
            string result = "";

            // Deletes by path with no folder argument. Failures are reported, not thrown.
            Task<WSWelriLorAnsw> taskResponse = ZenraRel.isOfflineModeEnabled ? LocalFS.DeleteFile(path) : WSWelriLor.WSDeleteFile(path, null);
            if (taskResponse.Result.isNegative)
            {
                Utils.ReportException(new Exception(taskResponse.Result.message), CustomErrorPopupOwner);
            }
            else
            {
                result = taskResponse.Result.message;
            }
        }
        /// <summary>
        /// Blocks the caller behind a dialog while the files are deleted in parallel. It uses the
        /// save fields and SaveInfo for progress and throws like SaveByList. In read-only mode it
        /// returns an empty list without deleting.
        /// </summary>
        public List<FileInfo> DeleteFilesAsync(List<FileInfo> dataList, ProcessMode processMode = ProcessMode.AUTO)
        {
            if (ZenraRel.isReadOnlyModeEnabled)
            {
                return new List<FileInfo> { };
            }
            _save_dataSet = new List<FileInfo>();
            _save_IsDataSaveCompleted = false;
            _save_dataToSave.Clear();

            foreach (var f in dataList)
            {                
                _save_dataToSave.Add(f.FileName);
            }

            _save_exceptionText = "";

            TaskDialogOptions opt = new TaskDialogOptions
            {

                Owner = Utils.ActiveWindow,
                Title = "Deleting Files...",
                MainInstruction = "Delete files",
                Content = "Deleting:" + Environment.NewLine + " " + string.Join(Environment.NewLine + " ", _save_dataToSave),
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowProgressBar = true,
                EnableCallbackTimer = true,
                Callback = SaveInfo,
                ExpandToFooter = true,
                ExpandedInfo = string.Join(Environment.NewLine, _save_dataToSave)
            };


            BackgroundWorker bw = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (object o, DoWorkEventArgs args) =>
            {
                bw.DoWork -= handler;
                DeleteFilesByListBackground(dataList, processMode);
            };

            bw.DoWork += handler;

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                bw.Dispose();
                throw e;
            }

            TaskDialogResult result = TaskDialog.Show(opt);

            bw.DoWork -= handler;
            bw.Dispose();

            // Failures gathered by the worker throw RemoteServerException with all their lines. An
            // early close without errors is a cancel.
            if (_save_IsDataSaveCompleted)
            {
                if (!String.IsNullOrEmpty(_save_exceptionText))
                {
                    throw new RemoteServerException(_save_exceptionText);
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(_save_exceptionText))
                {
                    throw new RemoteServerException(_save_exceptionText);
                }
                else
                {
                    throw new UserCancelException("Request was cancelled");
                }
            }

            // The delete worker adds no entries, so this is the new list set up at the start.
            return _save_dataSet;
        }

        /// <summary>
        /// Deletes each file in parallel, choosing LocalFS or the web service by the offline flag.
        /// Each failure adds two lines and lets the other files continue.
        /// </summary>
        public void DeleteFilesByListBackground(List<FileInfo> dataList, ProcessMode processMode = ProcessMode.AUTO)
        {
            try
            {
                _save_exceptionText = "";

                Parallel.ForEach<FileInfo>(dataList, (fileInfo) =>
                {
                    Task<WSWelriLorAnsw> taskResponse = ZenraRel.isOfflineModeEnabled ? LocalFS.DeleteFile(fileInfo.FileName) : WSWelriLor.WSDeleteFile(fileInfo.FileName, fileInfo.FileFolder);

                    if (taskResponse != null && taskResponse.Result.isNegative)
                    {
                        _save_exceptionText += "Exception on deleting file: " + fileInfo.FileName + Environment.NewLine;
                        _save_exceptionText += taskResponse.Result.message + Environment.NewLine;
                    }
                });

                _save_IsDataSaveCompleted = true;
            }
            catch (AggregateException e)
            {
                _save_IsDataSaveCompleted = true;
                List<string> arr = new List<string>();
                foreach (var item in e.InnerExceptions)
                {
                    if (!arr.Contains(item.Message)) arr.Add(item.Message);
                }
                _save_exceptionText += arr.Aggregate((i, j) => i + Environment.NewLine + j);
            }
            catch (Exception e)
            {
                _save_IsDataSaveCompleted = true;
                _save_exceptionText += e.Message;
            }
        }

        // Progress callback of the delete dialog
        private bool DeleteInfo(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData)
        {
            // Delete version of SaveInfo: the same read-only throw, percentage and label handling,
            // listing names under "Deleted files:".
            if (ZenraRel.isReadOnlyModeEnabled)
            {
                throw new ReadOnlyException("Can't save in read-only mode");
            }
            bool ret = _save_IsDataSaveCompleted;
            int percentage = 0;
            if (_save_dataToSave.Count > 0)
            {
                double a = _save_dataSet.Count;
                double b = _save_dataToSave.Count;

                double c = a / b;

                percentage = (int)Math.Round(c * 100);
            }

            dialog.SetProgressBarPosition(percentage);

            dialog.SetWindowTitle(String.Format("{0:P0} Complete Deleting...", (Convert.ToDouble(percentage) / 100)));

            //Update the Completed and Uploaded Count in the dialog
            string completedFilesStr = "Deleted files:";
            if (_save_dataSet.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(completedFilesStr);

                foreach (FileInfo item in _save_dataSet.ToList())
                {
                    sb.AppendLine(item.FileName.Replace('\\', '/'));
                }
                completedFilesStr = sb.ToString();
            }

            string mainInstructionPath = "";
            if (args != null) //therr is no args for background thread to avoid access error for args we use dialog 
            {
                mainInstructionPath = args.Config.MainInstruction;
                if (mainInstructionPath.Split(':') != null && mainInstructionPath.Split(':').Count() > 1) mainInstructionPath = mainInstructionPath.Split(':')[0];  //extract only name from path base on colin
            }
            dialog.SetMainInstruction(String.Format(mainInstructionPath + ": {0}/{1}", _save_dataSet.Count.ToString(), _save_dataToSave.Count.ToString()));
            dialog.SetExpandedInformation(completedFilesStr);

            if (args != null) //therr is no args for background thread to avoid access error for args we use dialog 
            {
                args.Notification = VistaTaskDialogNotification.UpdateContent;
            }
            return ret;
        }

        public void DeleteFile(FileInfo fileInfo)
        {
            string result = "";

            // Like DeleteFile(string), but passes the entry's folder to the web service.
            Task<WSWelriLorAnsw> taskResponse = ZenraRel.isOfflineModeEnabled ? LocalFS.DeleteFile(fileInfo.FileName) : WSWelriLor.WSDeleteFile(fileInfo.FileName, fileInfo.FileFolder);

            if (taskResponse.Result.isNegative)
            {
                Utils.ReportException(new Exception(taskResponse.Result.message), CustomErrorPopupOwner);
            }
            else
            {
                result = taskResponse.Result.message;
            }
        }
        #endregion

        #region WelriLor_Service API

        /// <summary>
        /// Runs a WelriLor request with a dialog through sendFullWebRequest. Offline, or on any
        /// exception including a cancel, the error is reported and a failure entry with empty
        /// FileData is returned, so callers check isNegative rather than catching.
        /// </summary>
        public FileInfo WelriLorRequest(string linkParams, bool isExt = false, string method = "GET" , string fileToDownload = "")
        {
            string url = ZenraRel.extWelriLorUrl + "web_rp/PanelProcessor/";

            if (method == "GET")
            {
                url += "?GetRequest" + linkParams;
            }

            FileInfo data;

            if (!ZenraRel.isOfflineModeEnabled)
            {
                try
                {
                    data = sendFullWebRequest(linkParams, isExt);
                }
                catch (Exception e)
                {
                    Utils.ReportException(e, CustomErrorPopupOwner);
                    data = new FileInfo()
                    {
                        FileData = "",
                        isNegative = true,
                        message = e.Message
                    };
                }
            }
            else
            {
                Utils.ReportException(new Exception("Built-in WelriLor Panels are not supported in offline mode"), CustomErrorPopupOwner);

                return new FileInfo()
                {
                    FileData = "",
                    isNegative = true,
                    message = "Built-in WelriLor Panels are not supported in offline mode"
                };
            }

            return data;

        }

        /// <summary>
        /// No dialog. A negative reply comes back as an entry only when gettingError is true. Any
        /// exception is reported and turned into a failure entry.
        /// </summary>
        public FileInfo GetWelriLorSchema(string linkParams, bool gettingError = false)
        {
            try
            {
                return (sendFullWebRequest(linkParams, false, gettingError));
            }
            catch (Exception e)
            {
                Utils.ReportException(e, CustomErrorPopupOwner);
                return new FileInfo()
                {
                    FileData = "",
                    isNegative = true,
                    message = e.Message
                };
            }
        }
        /// <summary>
        /// Offline, this reports that the panels are unsupported and returns without calling
        /// action. Otherwise the request starts and its reply goes to action.
        /// </summary>
        public void WelriLorRequestAsync(Action<WSWelriLorAnsw, string> action, string linkParams, bool isExt = false, string method = "GET")
        {
            string url = ZenraRel.extWelriLorUrl + "web_rp/PanelProcessor/";

            if (method == "GET")
            {
                url += "?GetRequest" + linkParams;
            }

            if (ZenraRel.isOfflineModeEnabled)
            {
                Utils.ReportException(new Exception("Built-in WelriLor Panels are not supported in offline mode"), CustomErrorPopupOwner);
                return;
            }
            else
            {
                WSWelriLor.WSWelriLorRequestAsync(linkParams, isExt, action);
            }
        }

        #endregion

        #region CHECK

        //util function to check fileInfo object returned by Filemanager read functions. 
        //set throw exception = false if you want to use your own custom errormessaging as the exception in this object will at least be logged in action logs
        //return value tells you if the file you're trying to load contained negative messages
        public static int FileInfoCheck(FileInfo fileInfo, bool throwException = true)
        {
            int retVal = 0; 
            //if the file we try to read does not exist (yet), do not throw an exception -> for instance if you write a new streamdescriptor, you want to try and overwrite what you think is an existing stream descriptor.
            //but it may not exist and you dont want to throw an error to the user.  or if a certain behavior must be evaluated but may not always be present
            if (fileInfo.isNegative)
            {
                // The phrase test lowercases the message, so "Error making a copy of file x"
                // counts. A negative entry whose message is null, empty or any other text gives
                // -1.
                if (String.IsNullOrEmpty(fileInfo.message) || fileInfo.message.ToLower().IndexOf("error making a copy of file ") <= -1)
                {
                    retVal = -1; //we noted this fileInfo item had a message (in field "message" (not in field  filedata)  
                }
                else if ((!String.IsNullOrEmpty(fileInfo.message) && fileInfo.message.ToLower().IndexOf("error making a copy of file ") > -1))
                {
                    retVal = -2; //we noted this fileInfo item had a message that talked about not being able to find a certain file that we were trying to copy
                    if (throwException)
                    {
                        // Only the -2 case can throw: the ErrorInfo message fetched by that id is
                        // formatted with the entry's message. -1 never throws, whatever
                        // throwException says.
                        throw new SimpleException(string.Format(ErrorInfo.getInstance().GetExceptionMessage(44), fileInfo.message));
                    }

                }

            }
            // 0 for any entry without isNegative, whatever its message holds.
            return retVal;
        }

        #endregion
    }
}
