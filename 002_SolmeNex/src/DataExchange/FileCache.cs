/*
 * Keeps a per-session on-disk cache of server files under the application storage root, and
 * downloads, unpacks and sorts solution packages into it. The constructor builds the session and
 * cache paths, creates folders, purges cache sessions older than seven days, and then resets the
 * cache folder when not in offline mode. GetFile and SetFile map server paths onto CacheFolder and
 * hand the I/O to LocalFS. The download methods unzip solution archives, and ValidateCacheFolder
 * moves unpacked files into the type folders that CreateCacheFolderStructure maintains. IsEnabled
 * gates the reset, remove, GetFile and SetFile operations, and two flags record whether solution
 * data was unpacked successfully.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SolmeNex.DataExchange
{
    /// <summary>
    /// Instance hands out one lazily created object, but the public constructor can still make
    /// more, each with its own session folder and id.
    /// </summary>
    public class FileCache: IDisposable
    {
        #region Private constants

        /// <summary>
        /// Top-level folder under RootDir for all cache sessions; the purger scans RootDir plus
        /// this prefix plus "cache/".
        /// </summary>
        private static string IWS_PREFIX = "/eis/";

        #endregion

        #region Fields

        private bool disposed = false;

        /// <summary>
        /// Absolute storage root; CacheFolder and SessionFolder are relative and are joined to it
        /// by plain concatenation, which is why they begin with a slash.
        /// </summary>
        private string RootDir = "";
        #endregion
        #region Singleton implementation
        /// <summary>
        /// Backing field for Instance, filled on the first read of that property.
        /// </summary>
        private static FileCache _instance = null;

        /// <summary>
        /// Relative paths set once by the constructor; SolutionFolder and TempFolder hold absolute,
        /// backslash-separated forms rooted at RootDir.
        /// </summary>
        private string cacheFolder = string.Empty;
        private string sessionFolder = string.Empty;
        private string solutionFolder = string.Empty;
        private string tempFolder = string.Empty;
        /// <summary>
        /// Set by CacheSolution, ValidateCacheFolder and the solutions download methods after
        /// unpacking; the reset and remove methods clear them.
        /// </summary>
        private bool _isSolutionsCacheLoaded = false;
        private bool _isSolutionCacheLoaded = false;
        /// <summary>
        /// Maps a solution file name without extension to its comma-split tag list; rebuilt by
        /// ParseAndFillSolutions.
        /// </summary>
        private Dictionary<string, string[]> solutionsTags = new Dictionary<string, string[]>();

        

        //Implement IDisposable.
        protected virtual void Dispose(bool disposing)
        {
            // Only records that disposal ran; the fields are strings, flags and a dictionary, so
            // there is nothing further to release and a second call does nothing.
            if (!this.disposed)
            {
                // Note disposing has been done.
                disposed = true;
            }
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method 
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~FileCache()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources.
            Dispose(true);

            // Tell the garbage collector that the object doesn't require any
            // cleanup when collected since Dispose was called explicitly.
            GC.SuppressFinalize(this);
        }

        public static FileCache Instance
        {
            get
            {
                // Created on first access; every later read returns the same object.
                if (_instance == null)
                {
                    _instance = new FileCache();
                }
                    return _instance;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// IsEnabled is switched by EnableCache, DisableCache, the constructor's offline check and
        /// a failed ResetCache; IsManualEnabled is set true in the constructor.
        /// </summary>
        protected bool IsEnabled { get; set; }
        protected bool IsManualEnabled { get; set; }

        // Return error message from last operation.
        public string LastErrorMessage { get; set; } = null;

        public bool IsSolutionsCacheLoaded
        {
            get { return _isSolutionsCacheLoaded; }
            set { _isSolutionsCacheLoaded = value; }
        }

        public bool IsSolutionCacheLoaded
        {
            get { return _isSolutionCacheLoaded; }
            set { _isSolutionCacheLoaded = value; }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// True only when both flags are set; for example IsEnabled true with IsManualEnabled false
        /// gives false. The gated methods below test IsEnabled alone.
        /// </summary>
        public bool IsCashEnabled()
        {
            if (!IsEnabled || !IsManualEnabled)
                return false;

            return true;
        }

        public void DisableCache()
        {
            IsEnabled = false;
        }

        public void EnableCache()
        {
            IsEnabled = true;
        }

        public string CacheFolder
        {
            get { return cacheFolder; }
            set { cacheFolder = value; }
        }


        public string SessionFolder
        {
            get { return sessionFolder; }
            set { sessionFolder = value; }
        }

        public string SolutionFolder
        {
            get { return solutionFolder; }
            set { solutionFolder = value; }
        }

        public string TempFolder
        {
            get { return tempFolder; }
            set { tempFolder = value; }
        }

        public Dictionary<string, string[]> SolutionTags
        {
            get
            {
                return solutionsTags;
            }

            set
            {
                solutionsTags = value;
            }
        }

        /// <summary>
        /// Order matters: paths are built first, folders created, the purge runs, and only then is
        /// the cache enabled and reset.
        /// </summary>
        public FileCache()
        {
            // The id and a "ddhhMM" time stamp form the session folder name, for example
            // /eis/cache/tmp_<id>_ followed by six digits.
            string id = Core.Utils.GenerateUID();
            IsManualEnabled = true;

            RootDir = Core.ZenraRel.AppScopeStorage;

            SessionFolder = $"{FileCache.IWS_PREFIX}cache/tmp_{id}_" + DateTime.Now.ToString("ddhhMM");

            // The host from GetHost(null) becomes a folder name by turning dots and colons into
            // underscores, so "srv.local:8080" becomes "srv_local_8080".
            CacheFolder = $"{SessionFolder}/{Core.ZenraRel.GetHost(null).Replace('.', '_').Replace(':', '_')}/tpe/dynamic/msgcenter/eis"; 

            // Absolute form of CacheFolder with slashes turned into backslashes plus the
            // subfolder, so it ends with a separator.
            SolutionFolder = RootDir + CacheFolder.Replace("/", "\\") + "\\ejmsln\\";

            TempFolder = RootDir + CacheFolder.Replace("/", "\\") + "\\temp\\";
            // Creating these folders also creates every missing parent, including RootDir +
            // "/eis/cache/", which the purge below lists; without it Directory.GetDirectories
            // would throw on a first run.
            if (!Directory.Exists(TempFolder))
                Directory.CreateDirectory(TempFolder);

            if (!Directory.Exists(SolutionFolder))
                Directory.CreateDirectory(SolutionFolder);

            FileCachePurger purger = new FileCachePurger();
            // Deletes earlier session folders last written seven or more days ago; the session
            // folder made just above has a fresh write time and survives.
            purger.Purge(RootDir + FileCache.IWS_PREFIX + "cache/", 7);
            purger = null;

            CreateCacheFolderStructure();

            // Offline mode leaves the cache disabled, so ResetCache below and the gated methods do
            // nothing.
            if (!Core.ZenraRel.isOfflineModeEnabled)
            {
                IsEnabled = true;
            }
            else
            {
                IsEnabled = false;
            }
            // When enabled, this empties CacheFolder through LocalFS and rebuilds the type
            // subfolders, so the session starts with an empty cache.
            ResetCache();
        }

        /// <summary>
        ///  On CacheFolder recreate other folders for cache structure.
        /// </summary>
        private void CreateCacheFolderStructure()
        {
            // The same list is recreated after the deletes below, so callers find the subfolders
            // present even right after a remove.
            LocalFS.CreateFolder(CacheFolder + "\\ejmsln\\");
            LocalFS.CreateFolder(CacheFolder + "\\ejmwf\\");
            LocalFS.CreateFolder(CacheFolder + "\\ejmtsk\\");
            LocalFS.CreateFolder(CacheFolder + "\\profiles\\");
            LocalFS.CreateFolder(CacheFolder + "\\comobjs\\");
            LocalFS.CreateFolder(CacheFolder + "\\temp\\");
            LocalFS.CreateFolder(CacheFolder + "\\ejmprfi\\");
            LocalFS.CreateFolder(CacheFolder + "\\ejmwrfi\\");
            LocalFS.CreateFolder(CacheFolder + "\\additions\\");
        }

        public void ResetCache()
        {
            // A disabled cache is left untouched, flags included.
            if (IsEnabled)
            {
                LocalFS.DeleteFolder(CacheFolder);
                // Result blocks until creation finishes; the structure is rebuilt before the code
                // is checked, and a non-zero code disables the cache for the rest of the session.
                var action = LocalFS.CreateFolder(CacheFolder);
                CreateCacheFolderStructure();

                if (action.Result.code != 0)
                {
                    IsEnabled = false;
                }

                IsSolutionCacheLoaded = false;
                IsSolutionsCacheLoaded = false;
            }
        }

        public void RemoveCache()
        {
            if (IsEnabled)
            {
                // Deletes the whole session folder, one level above CacheFolder; unlike the other
                // remove methods it does not rebuild the structure.
                LocalFS.DeleteFolder(SessionFolder);
                IsSolutionCacheLoaded = false;
                IsSolutionsCacheLoaded = false;
            }
        }


        public void RemoveSolutionsCache()
        {
            if (IsEnabled)
            {
                // Only the solution list is dropped; the per-solution folders and
                // IsSolutionCacheLoaded stay as they are.
                LocalFS.DeleteFolder(CacheFolder + "\\ejmsln\\");
                CreateCacheFolderStructure();
                IsSolutionsCacheLoaded = false;
            }
        }


        public void RemoveSolutionCache()
        {
            if (IsEnabled)
            {
                // Clears the workflow, task, profile and comobjs folders; ejmprfi, ejmwrfi,
                // additions and temp are kept.
                LocalFS.DeleteFolder(CacheFolder + "\\ejmwf\\");
                LocalFS.DeleteFolder(CacheFolder + "\\ejmtsk\\");
                LocalFS.DeleteFolder(CacheFolder + "\\profiles\\");
                LocalFS.DeleteFolder(CacheFolder + "\\comobjs\\");
                IsSolutionCacheLoaded = false;
                CreateCacheFolderStructure();
            }
        }


        public void RemoveTempCache()
        {
            if (IsEnabled)
            {
                // The temp folder is emptied and recreated; neither loaded flag changes.
                LocalFS.DeleteFolder(CacheFolder + "\\temp\\");
                CreateCacheFolderStructure();
            }
        }


        /// <summary>
        /// Get file content in base64
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public Task<WSWelriLorAnsw> GetFile(string fileName)
        {
            // tsc only supplies the returned task on the disabled and exception paths, where the
            // answer stays negative; on success the LocalFS task is returned instead.
            TaskCompletionSource<WSWelriLorAnsw> tsc = new TaskCompletionSource<WSWelriLorAnsw>();

            WSWelriLorAnsw answ = new WSWelriLorAnsw();
            answ.isNegative = true;

            // ATTENTION! Belongs to last active (opened) session.
            if (!IsEnabled)
            {
                tsc.SetResult(answ);
                return tsc.Task;
            }

            // This check runs before the try, so a null fileName throws to the caller instead of
            // faulting the returned task.
            if (!fileName.StartsWith("/"))
                fileName = $"/{fileName}";
            try
            {
                // Example: "eis/sol/a.xml" gets a leading slash, then each "/eis/" in any letter
                // case is cut to "/", giving CacheFolder + "/sol/a.xml".
                fileName = Regex.Replace(fileName, "/eis/", "/", RegexOptions.IgnoreCase);
                fileName = $"{CacheFolder}{fileName}";
                // The existence and binary checks use LocalFS.TempStorage joined to the cache
                // path; binary files are returned as LocalFS delivers them.
                if (File.Exists(LocalFS.TempStorage + $"/{fileName}") && Core.Utils.IsBinary(LocalFS.TempStorage + $"/{fileName}"))
                {
                    var res = LocalFS.DownloadBinaryFile(fileName);
                    tsc.SetResult(answ);
                    return res;
                }
                else
                {
                    // Reading Result waits for the text download; its message is then zipped and
                    // base64-encoded in place before the same task is returned. A failure while
                    // waiting lands in the catch and comes back as a faulted task.
                    var res = LocalFS.DownloadFile(fileName);
                    res.Result.message = Convert.ToBase64String(Core.Utils.Zip(res.Result.message));
                    
                    tsc.SetResult(answ);
                    return res;
                }
            }
            catch (Exception ex)
            {
                tsc.SetException(ex);
                return tsc.Task;
            }
        }

        /// <summary>
        /// Writes text, or bytes when binaryData is given (fileData is then ignored), under
        /// CacheFolder through LocalFS; a disabled cache yields a completed task with a negative
        /// answer.
        /// </summary>
        public Task<WSWelriLorAnsw> SetFile(string fileName,  string fileData, byte[] binaryData = null)
        {
            TaskCompletionSource<WSWelriLorAnsw> tsc = new TaskCompletionSource<WSWelriLorAnsw>();

            WSWelriLorAnsw answ = new WSWelriLorAnsw();
            answ.isNegative = true;

            if (!IsEnabled)
            {
                tsc.SetResult(answ);
                return tsc.Task;
            }

            try
            {

                // Paths outside /eis/ are kept under the cache folder as they are, where GetFile looks.
                if (fileName.Contains("/eis/"))
                    fileName = fileName.Replace("/eis/", "/");


                // Example: "/eis/sol/a.xml" becomes "/sol/a.xml" and then CacheFolder +
                // "/sol/a.xml"; "sol/a.xml" gets a leading slash first.
                fileName = $"{CacheFolder}{(fileName.StartsWith("/") ? fileName : ("/" + fileName))}";

                return binaryData == null ? LocalFS.UploadFile(fileName, fileData) : LocalFS.UploadFile(fileName, binaryData);
            }
            catch (Exception ex)
            {
                // Synchronous failures, such as a null fileName reaching Contains, come back as a
                // faulted task.
                tsc.SetException(ex);
                return tsc.Task;
            }
        }

        /// <summary>
        /// Unpacks one solution's cache archives into the absolute cache folder; this method does
        /// not check IsEnabled.
        /// </summary>
        public void CacheSolution( string path2solution)
        {
            // The structure is made first so the unpack target and type folders exist even when
            // the read returns nothing.
            CreateCacheFolderStructure();

            FileManager fileManager = new FileManager();
            string path = Path.GetFileName(path2solution);
            // Path.GetFileName yields null or empty for a null, empty or separator-terminated
            // input, and the method then does nothing.
            if (string.IsNullOrEmpty(path))
                    return;


            List<FileManager.FileInfo> fileTable = fileManager.ReadSolutionCache (path, "Eispath", "All", "GetSolutionCache", 0);
            // Entries are unpacked from last to first and the flag is overwritten per entry, so
            // its final value reflects fileTable[0]; an empty table leaves it unchanged.
            for (int i = fileTable.Count - 1; i >= 0; i--)
            {
                try
                {
                    // This local hides the cacheFolder field and holds the absolute, backslash
                    // form of CacheFolder.
                    string cacheFolder = RootDir + CacheFolder.Replace("/", "\\");
                    Core.Utils.UnzipFoldersFromBytes(fileTable[i].BinaryFileData, cacheFolder, "");
                    IsSolutionCacheLoaded = true;
                }
                catch
                {
                    // The failure is reported with a generic message naming the solution; the
                    // caught exception itself is not passed on.
                    Core.Utils.ReportException (new Exception($"Can't download cache for solution: {path2solution}"), null);
                    IsSolutionCacheLoaded = false;
                }
            }
        }

        /// <summary>
        /// Sorts files unpacked flat into the cache folder into their type subfolders, driven by
        /// each .ejmsln file's files list, and returns true only when no file is left at the top
        /// level.
        /// </summary>
        public bool ValidateCacheFolder()
        {
            try
            {
                // Only top-level files are listed; an empty folder returns false without touching
                // the flag, and a missing folder throws into the outer catch.
                string[] files = Directory.GetFiles(RootDir + CacheFolder);
                if (files.Count() > 0)
                {
                    var sln = files.Where(x => x.EndsWith(".ejmsln"));
                    foreach (string file in sln)
                    {
                        if (!String.IsNullOrEmpty(file))
                        {
                            string _file = Path.GetFileName(file);
                            // The solution XML is loaded before the file is moved, so the move
                            // cannot disturb parsing; a malformed file reaches the outer catch and
                            // returns false.
                            XDocument xDocument = XDocument.Load(file);

                            try
                            {
                                // An existing copy in ejmsln is replaced; any failure here is
                                // ignored and the file then stays at the top level, making the
                                // final check fail.
                                if (File.Exists(RootDir + CacheFolder + "\\ejmsln\\" + _file))
                                    File.Delete(RootDir + CacheFolder + "\\ejmsln\\" + _file);
                                File.Move(RootDir + CacheFolder + "\\" + _file, RootDir + CacheFolder + "\\ejmsln\\" + _file);
                            }
                            catch { };

                            // Only the first files element is used, and only its direct children;
                            // without one the method returns false at once, leaving later solution
                            // files unprocessed.
                            XElement xFiles = xDocument.Descendants("files").FirstOrDefault();
                            if (xFiles == null)
                                return false;

                            foreach (XElement xFile in xFiles.Elements())
                            {
                                // A child lacking a path or name attribute throws a
                                // NullReferenceException, which the outer catch turns into a false
                                // result.
                                string path = xFile.Attribute("path").Value;
                                string name = xFile.Attribute("name").Value;
                                // Task entries get their own folder ejmtsk\<name>;
                                // ResolveCachePath throws if name leads outside the cache folder,
                                // which also ends in the outer catch.
                                if (path.EndsWith(".ejmtsk"))
                                {
                                    Directory.CreateDirectory(ResolveCachePath("\\ejmtsk\\" + name));
                                    // The task file is read flat from the top level under the
                                    // file-name part of path.
                                    XDocument xTaskDocument = XDocument.Load(RootDir + CacheFolder + "\\" + Path.GetFileName(path));


                                    // A task document without a root project element is fetched
                                    // again from the server under "/eis" + path and written to the
                                    // path it names.
                                    if (xTaskDocument.Element("project") == null)
                                    {
                                        FileManager fileManager = new FileManager();
                                        List<FileManager.FileInfo> fileTable = fileManager.ReadByList(
                                        new List<FileManager.FileInfo>() { new FileManager.FileInfo() { FileName = $"/eis{path}" } },
                                        FileManager.ProcessMode.AUTO, false, false, false, false, null);
                                        // An empty answer stops processing this solution's
                                        // remaining entries and marks the solution cache as not
                                        // loaded.
                                        if (fileTable.Count == 0)
                                        {
                                            IsSolutionCacheLoaded = false;
                                            break;
                                        }

                                        string Result = "";
                                        FileManager.FileInfo _file2 = fileTable[0];
                                        Result = _file2.FileData;
                                        if (!String.IsNullOrEmpty(Result))
                                        {
                                            string wfTarget = ResolveCachePath(path);
                                            // ResolveCachePath keeps the write inside the cache
                                            // folder; path must begin with a separator because it
                                            // is appended directly.
                                            File.WriteAllText(wfTarget, Result);
                                            XDocument xWFDocumnet = XDocument.Load(wfTarget);
                                            IEnumerable<XElement> features = xWFDocumnet.Descendants("file");
                                            // Every file element at any depth is moved out of the
                                            // top level: task files under ejmtsk\<name>\<path>,
                                            // others to their own path. Failed moves, including
                                            // rejected paths, are skipped silently.
                                            foreach (XElement feature in features)
                                            {
                                                string file2Path = feature.Attribute("path").Value;
                                                string file2Name = feature.Attribute("name").Value;
                                                try
                                                {
                                                    if (file2Path.EndsWith(".ejmtsk"))
                                                        File.Move(RootDir + CacheFolder + "\\" + Path.GetFileName(file2Path), ResolveCachePath("/ejmtsk/" + file2Name + "/" + file2Path));
                                                    else
                                                        File.Move(RootDir + CacheFolder + "\\" + Path.GetFileName(file2Path), ResolveCachePath(file2Path));
                                                }
                                                catch { }
                                            }

                                        }

                                    }

                                    else
                                    {
                                        // Task files go to ejmtsk plus their path, without the
                                        // name level; a missing source file or a failed move
                                        // clears the loaded flag, but the loop continues.
                                        IEnumerable<XElement> features = xTaskDocument.Descendants("file");
                                        foreach (XElement feature in features)
                                        {
                                            string file2Path = feature.Attribute("path").Value;
                                            string file2Name = feature.Attribute("name").Value;
                                            try
                                            {
                                                if (File.Exists(RootDir + CacheFolder + "\\" + Path.GetFileName(file2Path)))
                                                {
                                                    if (file2Path.EndsWith(".ejmtsk"))
                                                        File.Move(RootDir + CacheFolder + "\\" + Path.GetFileName(file2Path), ResolveCachePath("/ejmtsk/" + file2Path));
                                                    else
                                                        File.Move(RootDir + CacheFolder + "\\" + Path.GetFileName(file2Path), ResolveCachePath(file2Path));
                                                }
                                                else
                                                {
                                                    IsSolutionCacheLoaded = false;
                                                }
                                            }
                                            catch
                                            {
                                                IsSolutionCacheLoaded = false;
                                            }
                                        }
                                    }
                                }

                                else
                                {
                                    // Other types are moved by extension: .ejmwf to ejmwf,
                                    // .ejmprfi to ejmprfi, .ejmwfi to ejmwrfi and .ejmxtr to
                                    // comobjs; any other extension stays at the top level and
                                    // makes the result false.
                                    if (path.EndsWith(".ejmwf"))
                                    {
                                        try
                                        {
                                            File.Move(RootDir + CacheFolder + "\\" + Path.GetFileName(path), RootDir + CacheFolder + "\\ejmwf\\" + Path.GetFileName(path));
                                        }
                                        catch { }
                                    } 

                                    if (path.EndsWith(".ejmprfi"))
                                    {
                                        try
                                        {
                                            File.Move(RootDir + CacheFolder + "\\" + Path.GetFileName(path), RootDir + CacheFolder + "\\ejmprfi\\" + Path.GetFileName(path));
                                        }
                                        catch { }
                                    }

                                    if (path.EndsWith(".ejmwfi"))
                                    {
                                        try
                                        {
                                            File.Move(RootDir + CacheFolder + "\\" + Path.GetFileName(path), RootDir + CacheFolder + "\\ejmwrfi\\" + Path.GetFileName(path));
                                        }
                                        catch { }
                                    }

                                    if (path.EndsWith(".ejmxtr"))
                                    {
                                        try
                                        {
                                            File.Move(RootDir + CacheFolder + "\\" + Path.GetFileName(path), RootDir + CacheFolder + "\\comobjs\\" + Path.GetFileName(path));
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }

                    // Success means every top-level file was moved away; a leftover returns false
                    // without changing the flag.
                    var cachedFiles = Directory.GetFiles(RootDir + CacheFolder);
                    if (cachedFiles.Count () == 0)
                    {
                        IsSolutionCacheLoaded = true;
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;

                
            }
            catch { IsSolutionCacheLoaded = false; return false; }
        }

        /// <summary>
        /// Downloads the solutions list archives and unpacks them into SolutionFolder, or into path
        /// when given, then rebuilds SolutionTags; IsEnabled is not checked.
        /// </summary>
        public void DownloadSolutionsCache(string path = "")
        {

            try
            {
                FileManager fileManager = new FileManager();
                List<FileManager.FileInfo> fileTable = fileManager.ReadSolutionCache("/ejmsln",
                                                                                   "Eispath",
                                                                                   "FilesOnly",
                                                                                    "GetFolders",
                                                                                    1);
                for (int i = fileTable.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(path))
                        Core.Utils.UnzipFoldersFromBytes(fileTable[i].BinaryFileData, SolutionFolder, "");
                    else
                        Core.Utils.UnzipFoldersFromBytes(fileTable[i].BinaryFileData, path, "");
                }

                // Tags are always read from SolutionFolder, even when path sent the archives
                // elsewhere.
                ParseAndFillSolutions();
                IsSolutionsCacheLoaded = true;
            }
            catch(Exception ex)
            {
                // A user cancel is reported as it is; any other failure is replaced by a generic
                // message, and the flag is cleared in both cases.
                if(ex is Core.UserCancelException)
                    Core.Utils.ReportException(ex, null);
                else
                     Core.Utils.ReportException(new Exception("Can't download solutions cache"), null);
                IsSolutionsCacheLoaded = false;
            }
        }


        /// <summary>
        /// Starts the download and returns at once; ProcessAnsw sets the loaded flag when the
        /// answer arrives, so the flag stays unchanged until then.
        /// </summary>
        public void DownloadSolutionsCacheAsync(string path = "")
        {
            try
            {
                FileManager fileManager = new FileManager();
                fileManager.ReadSolutionCacheAsync(ProcessAnsw,
                                                                                   "/ejmsln",
                                                                                   "Eispath",
                                                                                   "FilesOnly",
                                                                                    "GetFolders", "N");
            }
            catch (Exception ex)
            {
                if (ex is Core.UserCancelException)
                    Core.Utils.ReportException(ex, null);
                else
                    Core.Utils.ReportException(new Exception("Can't download solutions cache"), null);
                IsSolutionsCacheLoaded = false;
            }
        }

        /// <summary>
        /// Callback for the async download: a negative answer leaves everything as it is; otherwise
        /// the base64 message is decoded, unzipped to bytes and unpacked into SolutionFolder.
        /// </summary>
        void ProcessAnsw(WSWelriLorAnsw res, string path)
        {
            if (res.isNegative)
                return;

            Core.Utils.UnzipFoldersFromBytes(Core.Utils.UnzipToBytes(Convert.FromBase64String(res.message)), SolutionFolder, "");
            IsSolutionsCacheLoaded = true;
        }

        /// <summary>
        /// Calls the cache service directly and waits for it; a negative answer returns false, and
        /// exceptions are not caught here.
        /// </summary>
        public bool DownloadSolutionsCacheSync(string path = "")
        {
            string[] lvLine = { "GetFolders", "/ejmsln", "Eispath", "FilesOnly" };

            var result = WSWelriLor.WSCacheAPI(lvLine, "");

            if (result.Result.isNegative)
                return false;

            // Enables the shared Instance, which is this object only when it was obtained through
            // Instance.
            Instance.EnableCache();

            string strLongResult = result.Result.message;

            // The message is base64 of a zipped archive: decode, unzip to bytes, then unpack. This
            // method neither sets IsSolutionsCacheLoaded nor refreshes SolutionTags.
            byte[] binData = Convert.FromBase64String(strLongResult);
            byte[] tmpBinData = Core.Utils.UnzipToBytes(binData);

            if (String.IsNullOrEmpty(path))
                Core.Utils.UnzipFoldersFromBytes(tmpBinData, RootDir + CacheFolder, "/ejmsln/");
            else
                Core.Utils.UnzipFoldersFromBytes(tmpBinData, path, "");

            return true;
        }

        /// <summary>
        /// Same flow as DownloadSolutionsCache through the silent reader, but it unpacks into the
        /// absolute cache folder by default, skips the tag parse and reports the outcome as a bool.
        /// </summary>
        public bool DownloadSolutionsCacheSilent(string path = "")
        {
            try
            {
                FileManager fileManager = new FileManager();
                List<FileManager.FileInfo> fileTable = fileManager.ReadSolutionCacheSilent("/ejmsln",
                                                                                   "Eispath",
                                                                                   "FilesOnly",
                                                                                    "GetFolders",
                                                                                    1);
                for (int i = fileTable.Count - 1; i >= 0; i--)
                {
                    if (String.IsNullOrEmpty(path))
                        Core.Utils.UnzipFoldersFromBytes(fileTable[i].BinaryFileData, RootDir + CacheFolder, "/ejmsln/");
                    else
                        Core.Utils.UnzipFoldersFromBytes(fileTable[i].BinaryFileData, path, "");
                }

                IsSolutionsCacheLoaded = true;
                return true;
            }
            catch (Exception ex)
            {
                if (ex is Core.UserCancelException)
                    Core.Utils.ReportException(ex, null);
                else
                    Core.Utils.ReportException(new Exception("Can't download solutions cache"), null);
                IsSolutionsCacheLoaded = false;
                return false;
            }
        }


        /// <summary>
        /// Joins relativePath to the absolute cache folder, normalizes it, and throws IOException
        /// unless the result lies inside. The base gets a trailing separator, so "2\x" (giving
        /// ...\eis2\x) is rejected, and an empty relativePath, which resolves to the base without a
        /// separator, throws too; "\ejmtsk\A" passes, "\..\..\x" throws.
        /// </summary>
        private string ResolveCachePath(string relativePath)
        {
            string baseDir = Path.GetFullPath(RootDir + CacheFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(RootDir + CacheFolder + relativePath);
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new IOException($"Path is outside the cache folder: {relativePath}");
            return fullPath;
        }

        /// <summary>
        /// Rebuilds SolutionTags from the .ejmsln files directly in SolutionFolder; on a folder
        /// error the dictionary is left cleared.
        /// </summary>
        private void ParseAndFillSolutions()
        {
            try
            {
                SolutionTags.Clear();
                string[] files = Directory.GetFiles(SolutionFolder);
                foreach (string file in files)
                {
                    if (file.EndsWith(".ejmsln"))
                    {
                                XElement xProject = null;
                                try
                                {
                                    // An unreadable file is skipped rather than stopping the scan.
                                    XDocument xDocument = XDocument.Load(file);
                                    xProject = xDocument.Descendants("project").FirstOrDefault();
                                }
                                catch
                                {}

                                if (xProject != null)
                                {
                                    // Only a non-empty tag attribute adds an entry; splitting
                                    // keeps spaces, so "a, b" gives "a" and " b".
                                    XAttribute xTags = xProject.Attribute("tag");
                                    if (xTags != null && !String.IsNullOrEmpty(xTags.Value))
                                    {
                                        // Remove before Add makes a repeated key replace the old
                                        // entry instead of throwing.
                                        SolutionTags.Remove(Path.GetFileNameWithoutExtension(file));
                                        SolutionTags.Add(System.IO.Path.GetFileNameWithoutExtension(file), xTags.Value.Split(','));
                                    }
                                }
                    }
                }
            }
            catch
            { }
        }
        #endregion

        /// <summary>
        /// Carries the file list of a loaded map cache as event data.
        /// </summary>
        public class MapCacheLoadedEventArgs: EventArgs
        {
            public List<FileManager.FileInfo> files { get; set; }

            public MapCacheLoadedEventArgs()
            {
            }
        }

        /// <summary>
        /// Deletes stale session folders under the cache root.
        /// </summary>
        private class FileCachePurger
        {
            public FileCachePurger()
            {
            }

            /// <summary>
            /// days is added to each subfolder's last write time: with 7, a folder written 8 days
            /// ago gets a limit 1 day past and is deleted, one written 3 days ago is kept. An empty
            /// path does nothing, a missing one throws from GetDirectories, and failed deletes are
            /// ignored.
            /// </summary>
            public void Purge(string path, int days = 7)
            {
                if (!string.IsNullOrEmpty(path))
                {
                    string[] dirs = Directory.GetDirectories(path);
                    if (dirs.Count() > 0)
                    {
                        DateTime now = DateTime.Now;
                        foreach (string dir in dirs)
                        {
                            DateTime dt = Directory.GetLastWriteTime(dir);
                            dt = dt.AddDays(days);
                            if (DateTime.Compare(now, dt) >= 0)
                            {
                                try { Directory.Delete(dir, true); } catch { }
                            }
                        }
                    }
                }
            }

        }
    }
}
