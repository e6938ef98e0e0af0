/*
 * Keeps a per-host list of recently opened documents in a text file and offers it through a load
 * event plus save and remove calls. Each public call except a dictionary-only remove queues a
 * one-shot handler on recentOpenFileIsRead and then starts the same callback chain: list the
 * solution folder, rebuild existingSolutions, read the file, then raise the event with the file
 * text or FAIL_LOADING_MARK. Handlers decode the text with DeSerialiseFileData, change the
 * dictionary and write it back with SerialiseFileData. The static fields RecentOpenData, IsLoading
 * and IsSuccessfullyLoaded carry results between calls, and lastSavedFileData hands newly written
 * text from one queued handler to the next.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Eagle.Core;
using Eagle.Core.Security;
using Eagle.Core.Communication;
using SolmeNex.Core;

namespace SolmeNex.DataExchange
{
    public static class RecentOpenManager
    {
        #region Static Class Properties

        /// <summary>
        /// Relative path used both to read the file and to write it, each in MANUAL_LOCAL_MODE.
        /// </summary>
        static readonly String RecentOpenFilePath = @"eis\RecentOpen.txt";
        /// <summary>
        /// Passed as the event sender in place of file text when the read fails; handlers compare
        /// against it with String.Equals to tell failure from content.
        /// </summary>
        static readonly String FAIL_LOADING_MARK = "[[FAIL]]";

        /// <summary>
        /// Cap per host section, applied only when writing in SerialiseFileData; since new entries
        /// go to index 0, entries past the twentieth, the oldest, are left out on save.
        /// </summary>
        public readonly static int MAX_RECENT_OPEN_FILES_COUNT = 20;

        public readonly static String LOCALHOST_SECTION = "localhost";
        /// <summary>
        /// Marks the start of each host section in the file: DeSerialiseFileData splits on it and
        /// SerialiseFileData writes it before each host name.
        /// </summary>
        public readonly static String SECTION_PREFIX = "section__";

        /// <summary>
        /// Set true at the start of LoadRecentOpenDocumentsInfo and false by its handler once the
        /// read ends, whether or not it succeeded.
        /// </summary>
        public static Boolean IsLoading = false;
        public static Boolean IsSuccessfullyLoaded = false;
        /// <summary>
        /// Assigned by a load and by each save; a file remove leaves it unchanged, and only the
        /// fromDictionaryOnly path of RemoveFromRecentOpen edits it in place.
        /// </summary>
        public static Dictionary<String, List<String>> RecentOpenData = null; // null indicates that the data is not read and should be loaded

        /// <summary>
        /// Full paths of solution files found by the last folder listing; rebuilt before every file
        /// read and used by DeSerialiseFileData to filter one host's section.
        /// </summary>
        private static List<String> existingSolutions = new List<string>();
        /// <summary>
        /// Matches names ending in .ejmsln, so only solution files are kept from the folder
        /// listing.
        /// </summary>
        private static readonly Regex maskLibraryContentFiles_Solution = new Regex(@"\.(?:ejmsln)$");

        /// <summary>
        /// Carries the file text in the sender argument; every handler added here removes itself on
        /// its first call, so each runs once.
        /// </summary>
        private static event EventHandler recentOpenFileIsRead;

        /// <summary>
        /// Text last written by a save or remove handler, handed on to the next handler of the
        /// same read.
        /// </summary>
        private static String lastSavedFileData = null;

        #endregion

        #region Class Events
        /// <summary>
        /// Sent with RecentOpenLoaded: IsNegative false with the decoded dictionary after a good
        /// read, or true with null data after a failed one.
        /// </summary>
        public class RoutedEventArgsForRecentOpenLoaded : EventArgs
        {
            public Boolean IsNegative { get; set; }
            public Dictionary<String, List<String>> RecentOpenData { get; set; }

            public RoutedEventArgsForRecentOpenLoaded(Boolean isNegative, Dictionary<String, List<String>> recentOpenData)
            {
                this.IsNegative = isNegative;
                this.RecentOpenData = recentOpenData;
            }
        }

        public delegate void RecentOpenLoadedEventHandler(object sender, RecentOpenManager.RoutedEventArgsForRecentOpenLoaded e);
        public static event RecentOpenLoadedEventHandler RecentOpenLoaded;
        #endregion

        #region Public Methods
        /// <summary>
        /// Starts a load whose result arrives through RecentOpenLoaded and the IsLoading and
        /// IsSuccessfullyLoaded flags, not through a return value.
        /// </summary>
        public static void LoadRecentOpenDocumentsInfo()
        {
            RecentOpenManager.IsLoading = true;
            RecentOpenManager.IsSuccessfullyLoaded = false;

            // Declared as null first so the lambda below can refer to itself when it unsubscribes.
            EventHandler handlerForLoad = null;

            handlerForLoad = (s, e) =>
            {
                // Unsubscribing first keeps this handler from running again on a later read of the
                // file.
                recentOpenFileIsRead -= handlerForLoad;

                // The sender is the file text, or FAIL_LOADING_MARK if the read failed.
                String data = s.ToString();

                if (!String.Equals(data, FAIL_LOADING_MARK))
                {
                    if (RecentOpenLoaded != null)
                    {
                        Dictionary<String, List<String>> recentOpenData = DeSerialiseFileData(data);
                        RecentOpenData = recentOpenData;
                        RecentOpenManager.RoutedEventArgsForRecentOpenLoaded recentOpenArguments = new RoutedEventArgsForRecentOpenLoaded(false,recentOpenData);
                        RecentOpenLoaded.Invoke(null, recentOpenArguments);
                    }

                    RecentOpenManager.IsSuccessfullyLoaded = true;
                }
                else
                {
                    if (RecentOpenLoaded != null)
                    {
                        RecentOpenManager.RoutedEventArgsForRecentOpenLoaded recentOpenArguments = new RoutedEventArgsForRecentOpenLoaded(true, null);
                        RecentOpenData = null;
                        RecentOpenLoaded.Invoke(null, recentOpenArguments);
                    }
                    RecentOpenManager.IsSuccessfullyLoaded = false;
                }

                // Cleared on both paths, after any RecentOpenLoaded subscribers have run.
                RecentOpenManager.IsLoading = false;
            };

            // The handler has to be subscribed before the read starts so it is already listed when
            // the chain raises the event.
            RecentOpenManager.recentOpenFileIsRead += handlerForLoad;
            ReadRecentOpenFile();
        }

        /// <summary>
        /// Moves docPath to the front of serverName's list, creating the section if needed, then
        /// writes the whole file back. Example: list [a, b, c] with docPath b gives [b, a, c]; a
        /// new path d gives [d, a, b, c].
        /// </summary>
        public static void SaveInRecentOpen(String docPath, String serverName)
        {
            EventHandler handlerForSave = null;

            handlerForSave = (s, e) =>
            {
                recentOpenFileIsRead -= handlerForSave;

                // A failed read is treated as an empty file, so the text written afterwards holds
                // only what this call adds.
                String recentOpenFileData = "";
                if (!String.Equals(s.ToString(), FAIL_LOADING_MARK))
                {
                    recentOpenFileData = s.ToString();
                }

                // Decoding also drops entries in the section named by ZenraRel.GetHost(null) that
                // are not in existingSolutions, so this save removes them from the file.
                Dictionary<String, List<String>> openedHosts = DeSerialiseFileData(recentOpenFileData);
                if (!openedHosts.ContainsKey(serverName))
                {
                    openedHosts.Add(serverName, new List<string>());
                }

                // An existing entry is removed first so the insert at index 0 moves it instead of
                // adding a second copy.
                Int32 itemIndex = openedHosts[serverName].IndexOf(docPath);
                if (itemIndex > -1)
                {
                    openedHosts[serverName].RemoveAt(itemIndex);
                }

                openedHosts[serverName].Insert(0, docPath);

                RecentOpenData = openedHosts; // Store recentOpen data for later use

                String data = SerialiseFileData(openedHosts);
                // Recorded so raiseRecentOpenFileIsRead hands this text, not the earlier read, to
                // the next queued handler.
                lastSavedFileData = data;

                List<FileManager.FileInfo> saveFilesList = new List<FileManager.FileInfo>();
                saveFilesList.Add(new FileManager.FileInfo
                {
                    FileName = RecentOpenFilePath,
                    FileData = data
                });

                FileManager filemanager = new FileManager();
                filemanager.SaveByListAsync(saveFilesList, FileManager.ProcessMode.MANUAL_LOCAL_MODE);
            };

            recentOpenFileIsRead += handlerForSave;
            ReadRecentOpenFile();
        }

        /// <summary>
        /// With fromDictionaryOnly true only the in-memory RecentOpenData is edited and nothing is
        /// read or written; otherwise the file is read, docPath is removed from serverName's
        /// section and the text is written back, leaving RecentOpenData unchanged.
        /// </summary>
        public static void RemoveFromRecentOpen(String docPath, String serverName, Boolean fromDictionaryOnly = false)
        {
            if (fromDictionaryOnly)
            {
                // Each guard rules out a null dictionary, a missing key or a null list; if any
                // fails, the call does nothing.
                if (RecentOpenData != null && RecentOpenData.ContainsKey(serverName) && RecentOpenData[serverName] != null)
                {
                    RecentOpenData[serverName].Remove(docPath);
                }

                return;
            }
                

            EventHandler handlerForSave = null;

            handlerForSave = (s, e) =>
            {
                recentOpenFileIsRead -= handlerForSave;

                String recentOpenFileData = "";

                if (!String.Equals(s.ToString(), FAIL_LOADING_MARK))
                {
                    recentOpenFileData = s.ToString();
                }

                Dictionary<String, List<String>> openedHosts = DeSerialiseFileData(recentOpenFileData);
                // The section is created even when absent, so the written file then holds an empty
                // section for serverName.
                if (!openedHosts.ContainsKey(serverName))
                {
                    openedHosts.Add(serverName, new List<string>());
                }

                Int32 itemIndex = openedHosts[serverName].IndexOf(docPath);
                if (itemIndex > -1)
                {
                    openedHosts[serverName].RemoveAt(itemIndex);
                }

                String data = SerialiseFileData(openedHosts);
                // Passed on to the next queued handler in the same way as in the save path.
                lastSavedFileData = data;

                List<FileManager.FileInfo> saveFilesList = new List<FileManager.FileInfo>();
                saveFilesList.Add(new FileManager.FileInfo
                {
                    FileName = RecentOpenFilePath,
                    FileData = data
                });

                FileManager filemanager = new FileManager();
                filemanager.SaveByListAsync(saveFilesList, FileManager.ProcessMode.MANUAL_LOCAL_MODE);
            };

            recentOpenFileIsRead += handlerForSave;
            ReadRecentOpenFile();
        }
        #endregion

        #region Common
        /// <summary>
        /// Splits the text on SECTION_PREFIX, takes the first CRLF-separated line of each part as
        /// the host and the rest as paths, and skips empty parts and lines. Example:
        /// "section__h\r\n/a\r\n/b\r\n" splits into "" and "h\r\n/a\r\n/b\r\n"; the first is
        /// skipped and the second gives h -&gt; [/a, /b], with the trailing empty line ignored.
        /// Null or empty input gives an empty dictionary.
        /// </summary>
        static Dictionary<String, List<String>> DeSerialiseFileData(String data)
        {
            Dictionary<String, List<String>> result = new Dictionary<String, List<String>>();
            String[] SECTION_PREFIX_SEPARATOR = new String[] { SECTION_PREFIX };
            String[] CRLF_SEPARATOR = new String[] { "\r\n" };

            if (data != null && data.Length > 0)
            {
                var section = data.Split(SECTION_PREFIX_SEPARATOR, StringSplitOptions.None);
                for (int i = 0; i < section.Length; i++)
                {
                    if (section[i].Length > 0)
                    {
                        String[] items = section[i].Split(CRLF_SEPARATOR, StringSplitOptions.None);
                        if (items.Length > 0)
                        {
                            result.Add(items[0], new List<String>());
                        }
                        for (int j = 1; j < items.Length; j++)
                        {
                            if (items[j].Length > 0)
                            {
                                // Other hosts' sections keep every path; the section named by
                                // ZenraRel.GetHost(null) keeps only paths found in
                                // existingSolutions, so the result depends on the listing done
                                // earlier in the read chain.
                                if ((ZenraRel.GetHost(null) != items[0]) || existingSolutions.Contains(items[j]))
                                    result[items[0]].Add(items[j]);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes each host as SECTION_PREFIX plus its name and CRLF, then at most
        /// MAX_RECENT_OPEN_FILES_COUNT paths each followed by CRLF, in the form DeSerialiseFileData
        /// reads. An empty dictionary gives an empty string; a host with no paths still gets its
        /// header line.
        /// </summary>
        static String SerialiseFileData(Dictionary<String, List<String>> dict)
        {
            String result = "";

            foreach (KeyValuePair<String, List<String>> hostInfo in dict)
            {
                result += SECTION_PREFIX + hostInfo.Key + "\r\n";
                int fileCounter = 0;

                foreach (String doc in hostInfo.Value)
                {
                    if (fileCounter >= MAX_RECENT_OPEN_FILES_COUNT)
                        break;

                    result += doc + "\r\n";
                    fileCounter++;
                }
            }

            return result;
        }

        /// <summary>
        /// Entry point of the read chain: the solution folder is listed first, and
        /// readExistingSolList then reads the file itself.
        /// </summary>
        static void ReadRecentOpenFile()
        {
            Action<WSWelriLorAnsw, String> responseOfLoadSolutionList = readExistingSolList;
            loadSolutionList(responseOfLoadSolutionList);                 
        }

        /// <summary>
        /// Last step of the read chain. When calls overlap, the first read to finish runs every
        /// queued handler, and later reads find none and raise nothing.
        /// </summary>
        static void ResponseOfReadRecentOpenFile(WSWelriLorAnsw res, String path)
        {
            if (res.isNegative)
            {
                if (recentOpenFileIsRead != null)
                {
                    raiseRecentOpenFileIsRead(FAIL_LOADING_MARK);
                }
            }
            else
            {
                if (recentOpenFileIsRead != null)
                {
                    raiseRecentOpenFileIsRead(res.message);
                }
            }
        }

        /// <summary>
        /// Handlers queued on the same read run in turn, each seeing the text written by the one
        /// before it.
        /// </summary>
        private static void raiseRecentOpenFileIsRead(String fileData)
        {
            // GetInvocationList returns an array copy, so handlers that remove themselves during
            // the loop do not disturb it.
            foreach (EventHandler handler in recentOpenFileIsRead.GetInvocationList())
            {
                // Reset before each handler so that only text written by that handler is passed
                // on; a load handler writes nothing, and the text then passes through unchanged.
                lastSavedFileData = null;
                handler(fileData, new EventArgs());
                if (lastSavedFileData != null)
                {
                    fileData = lastSavedFileData;
                }
            }
        }

        /// <summary>
        /// Lists the solution folder and calls action with the result; the folder matches the
        /// prefix readExistingSolList adds to each name.
        /// </summary>
        private static void loadSolutionList(Action<WSWelriLorAnsw, string> action)
        {
            String filesFolder = "/eis/ejmsln/";

            FileManager fileManager = new FileManager();
            fileManager.GetListFilesAsync(filesFolder, action, FileManager.ProcessMode.AUTO);
        }
        /// <summary>
        /// Rebuilds existingSolutions from a newline-separated listing, keeping names that match
        /// the .ejmsln pattern and prefixing them with the folder path, then starts the file read.
        /// A failed or empty listing leaves the list empty, but the file is still read.
        /// </summary>
        private static void readExistingSolList(WSWelriLorAnsw res, string path)
        {
            existingSolutions = new List<string>();
            if (!res.isNegative && (res.message.Length > 0))
            {
                
                var solutionNames = res.message.Split('\n');
                for (int i = 0; i < solutionNames.Length; i++)
                {

                    if ((solutionNames[i].Length != 0) && (maskLibraryContentFiles_Solution.IsMatch(solutionNames[i])))
                        existingSolutions.Add("/eis/ejmsln/" + solutionNames[i]);
                }
            }

            Action<WSWelriLorAnsw, String> responseOfReadRecentOpenFile = ResponseOfReadRecentOpenFile;
            FileManager fileManager = new FileManager();
            fileManager.ReadAsync(RecentOpenFilePath, null, responseOfReadRecentOpenFile, FileManager.ProcessMode.MANUAL_LOCAL_MODE);
        }
        #endregion
    }
}
