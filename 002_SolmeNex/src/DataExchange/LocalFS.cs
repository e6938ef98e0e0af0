/*
 * Performs file and folder operations inside a local storage root and reports each outcome in a
 * WSWelriLorAnsw. Success gives code 0 and isNegative false; failure gives code -1, isNegative
 * true and the exception message. Every operation first takes the shared static mutex, so only one
 * runs at a time across threads, and then maps its relative path through GetStoragePath. The
 * Task-returning methods finish all their work before returning an already completed task. The two
 * callback methods release the mutex before invoking the callback, and the two listing methods
 * also record an offline request item with RequestManager.
 */
using SolmeNex.Core;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SolmeNex.DataExchange
{
    public static class LocalFS
    {
        /// <summary>
        /// Evaluated on every access, so creating or removing those folders changes the root used
        /// by the next call.
        /// </summary>
        public static string TempStorage
        {
            get
            {
                // AppScopeStorage is used only if both it and its brilelin subfolder exist.
                // Otherwise the user's Personal folder is used.
                if(Directory.Exists(ZenraRel.AppScopeStorage) && Directory.Exists(ZenraRel.AppScopeStorageBrilelin))
                {
                    return ZenraRel.AppScopeStorage;
                }
                else
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }                
            }
        }

        /// <summary>
        /// This mutex is unnamed, so it serializes callers only within this process. It belongs to
        /// the thread that acquired it, which is why each method releases it on the same thread,
        /// and that thread may acquire it again while already holding it.
        /// </summary>
        static Mutex mutex = new Mutex();

        /// <summary>
        /// Resolves path relative to storage and rejects anything that resolves outside it. For
        /// example, "/brilelin/../../x" throws UnauthorizedAccessException.
        /// </summary>
        private static string GetStoragePath(string path)
        {
            string storage = TempStorage;
            // Both sides are normalized with GetFullPath for the check, but the unnormalized
            // combined string is returned. With storage C:\S, "/brilelin/a.txt" gives
            // C:\S//brilelin/a.txt, whose full form C:\S\brilelin\a.txt starts with C:\S\ and
            // passes.
            string combined = storage + "/" + path;
            // Trailing separators are trimmed so that appending exactly one separator gives a
            // well-formed prefix, even when storage ends in a slash.
            string root = Path.GetFullPath(storage).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(combined);
            // Requiring a separator after the root keeps sibling folders out: "/../S2/x" resolves
            // to C:\S2\x, which starts with C:\S but not with C:\S\, so it is rejected.
            if (!full.Equals(root, StringComparison.OrdinalIgnoreCase) &&
                !full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Path is outside of local storage: " + path);
            }
            return combined;
        }

        /// <summary>
        /// Lists subfolders first, then files, as one name per line ending with "\n". A path not
        /// starting with "/brilelin/" succeeds with an empty message.
        /// </summary>
        public static void ListFilesAsync(string path, Action<WSWelriLorAnsw, string> action)
        {
            // The caller's path is kept for the request record, because path is replaced by the
            // resolved storage path below; the callback receives the resolved form.
            string temp_path = path;
            // Records whether the mutex was already released. The catch block then neither
            // releases it twice nor reports a failure in the request record or the callback as a
            // listing failure.
            bool released = false;
            mutex.WaitOne();
            WSWelriLorAnsw answer = new WSWelriLorAnsw();
            try
            {                
                answer.message = "";
                // This check is case-sensitive and needs the leading slash: "brilelin/x" is treated
                // as not under brilelin.
                if (path.StartsWith("/brilelin/"))
                {
                    path = GetStoragePath(path);
                    if (!Directory.Exists(path))
                    {
                        // Listing a missing folder under brilelin creates it and returns an empty
                        // listing.
                        Directory.CreateDirectory(path);
                    }
                    DirectoryInfo dirInfo = new DirectoryInfo(path);
                    dirInfo.Attributes = FileAttributes.Normal;

                    DirectoryInfo directory = new DirectoryInfo(path);
                    // Example: a folder holding subfolder Docs and file a.xml yields
                    // "Docs\na.xml\n".
                    foreach (DirectoryInfo folder in directory.GetDirectories())
                    {
                        answer.message += (folder.Name + "\n");
                    }
                    foreach (System.IO.FileInfo file in directory.GetFiles())
                    {
                        answer.message += (file.Name + "\n");
                    }
                }

                answer.isNegative = false;
                answer.code = 0;                

                // Released before recording the request and calling back, so the callback runs
                // without holding the lock.
                mutex.ReleaseMutex();
                released = true;

                RequestManager.Instance.AddRequest(
                    new RequestManager.RequestItem
                    {
                        id = Utils.GenerateUID(),
                        requestType = "offline",
                        eaglePath = temp_path,
                        eagleResponse = answer
                    }
                );

                action(answer, path);

            }
            catch (Exception ex)
            {
                if (released)
                {
                    // Exceptions from the request record or the callback are rethrown unchanged;
                    // the mutex is already released, and the callback is not called a second time.
                    throw;
                }
                answer.code = -1;
                answer.isNegative = true;
                answer.message = ex.Message;

                mutex.ReleaseMutex();

                // On failure the record uses path, which is the resolved storage path if
                // GetStoragePath succeeded before the error and the caller's path otherwise.
                RequestManager.Instance.AddRequest(
                    new RequestManager.RequestItem
                    {
                        id = Utils.GenerateUID(),
                        requestType = "offline",
                        eaglePath = path,
                        eagleResponse = answer
                    }
                );

                action(answer, path);
            }
        }

        /// <summary>
        /// Applies the same listing rules as ListFilesAsync, but the mutex stays held until the
        /// request record is added. The returned task is already completed.
        /// </summary>
        public static Task<WSWelriLorAnsw> ListFiles(string path)
        {
            string temp_path = path;
            mutex.WaitOne();
            var tcs = new TaskCompletionSource<WSWelriLorAnsw>();
            WSWelriLorAnsw answer = new WSWelriLorAnsw();
            try
            {
                answer.message = "";
                if(path.StartsWith("/brilelin/"))
                {
                    path = GetStoragePath(path);
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    DirectoryInfo dirInfo = new DirectoryInfo(path);
                    dirInfo.Attributes = FileAttributes.Normal;

                    DirectoryInfo directory = new DirectoryInfo(path);
                    foreach (DirectoryInfo folder in directory.GetDirectories())
                    {
                        answer.message += (folder.Name + "\n");
                    }
                    foreach (System.IO.FileInfo file in directory.GetFiles())
                    {
                        answer.message += (file.Name + "\n");
                    }
                }                

                answer.isNegative = false;
                answer.code = 0;
                tcs.SetResult(answer);

            }
            catch (Exception ex)
            {
                answer.code = -1;
                answer.isNegative = true;
                answer.message = ex.Message;
                tcs.SetResult(answer);
            }

            RequestManager.Instance.AddRequest(
                new RequestManager.RequestItem
                {
                    id = Utils.GenerateUID(),
                    requestType = "offline",
                    eaglePath = temp_path,
                    eagleResponse = answer
                }
            );
            mutex.ReleaseMutex();
            return tcs.Task;
        }

        /// <summary>
        /// Reads the whole file as text. The callback gets the resolved path, or the caller's path
        /// if resolution itself failed. The lock is released before the callback, as in
        /// ListFilesAsync, and an exception from the callback propagates to the caller.
        /// </summary>
        public static void DownloadFileAsync(string path, Action<WSWelriLorAnsw, string> action)
        {
            bool released = false;
            mutex.WaitOne();
            WSWelriLorAnsw answer = new WSWelriLorAnsw();            
            try
            {                
                answer.message = "";
                path = GetStoragePath(path);
                using (StreamReader sr = new StreamReader(path))
                {
                    answer.code = 0;
                    answer.isNegative = false;
                    answer.message = sr.ReadToEnd();
                }
                answer.isNegative = false;
                answer.code = 0;
                
                mutex.ReleaseMutex();
                released = true;
                action(answer, path);
            }
            catch (Exception ex)
            {
                if (released)
                {
                    throw;
                }
                answer.code = -1;
                answer.isNegative = true;
                answer.message = ex.Message;
                
                mutex.ReleaseMutex();
                action(answer, path);
            }
        }
        /// <summary>
        /// Text read like DownloadFileAsync, but it returns a completed task instead of calling
        /// back. A missing file gives a failure answer carrying the exception message.
        /// </summary>
        public static Task<WSWelriLorAnsw> DownloadFile(string path)
        {
            mutex.WaitOne();
            var tcs = new TaskCompletionSource<WSWelriLorAnsw>();
            WSWelriLorAnsw answer = new WSWelriLorAnsw();
            try
            {                
                path = GetStoragePath(path);
                using (StreamReader sr = new StreamReader(path))
                {
                    answer.code = 0;
                    answer.isNegative = false;
                    answer.message = sr.ReadToEnd();
                }
                tcs.SetResult(answer);
            }
            catch (Exception ex)
            {
                answer.code = -1;
                answer.isNegative = true;
                answer.message = ex.Message;
                tcs.SetResult(answer);
            }
            mutex.ReleaseMutex();

            return tcs.Task;
        }

        /// <summary>
        /// Returns the file's bytes compressed with Utils.ZipFromBytes and encoded as Base64. When
        /// Utils.IsBinary returns false, the answer is returned without any fields being set here.
        /// </summary>
        public static Task<WSWelriLorAnsw> DownloadBinaryFile(string path)
        {
            mutex.WaitOne();
            var tcs = new TaskCompletionSource<WSWelriLorAnsw>();
            WSWelriLorAnsw answer = new WSWelriLorAnsw();
            try
            {
                path = GetStoragePath(path);
                if (Utils.IsBinary(path))
                {
                    using (BinaryReader br = new BinaryReader(File.OpenRead(path)))
                    {
                        answer.code = 0;
                        answer.isNegative = false;
                        // Convert.ToInt32 throws OverflowException for files longer than
                        // int.MaxValue bytes; that exception is caught and reported as a failure
                        // answer.
                        answer.message = Convert.ToBase64String(Utils.ZipFromBytes(br.ReadBytes(Convert.ToInt32(br.BaseStream.Length))));
                        br.Close();
                    }
                }

                tcs.SetResult(answer);
            }
            catch (Exception ex)
            {
                answer.code = -1;
                answer.isNegative = true;
                answer.message = ex.Message;
                tcs.SetResult(answer);
            }
            mutex.ReleaseMutex();

            return tcs.Task;
        }

        /// <summary>
        /// Both paths must resolve inside storage. On success the message is the resolved new path.
        /// File.Move throws when the destination already exists, which gives a failure answer.
        /// </summary>
        public static Task<WSWelriLorAnsw> RenameFile(string oldPath, string newPath)
        {
            mutex.WaitOne();
            var tcs = new TaskCompletionSource<WSWelriLorAnsw>();
            WSWelriLorAnsw answer = new WSWelriLorAnsw();
            try
            {                
                oldPath = GetStoragePath(oldPath);
                newPath = GetStoragePath(newPath);
                File.Move(oldPath, newPath);

                answer.code = 0;
                answer.isNegative = false;
                answer.message = newPath;
                tcs.SetResult(answer);
            }
            catch (Exception ex)
            {
                answer.code = -1;
                answer.isNegative = true;
                answer.message = ex.Message;
                tcs.SetResult(answer);
            }
            mutex.ReleaseMutex();
            return tcs.Task;
        }

        /// <summary>
        /// Same flow as RenameFile, applied to folders; Directory.Move also fails when the
        /// destination already exists.
        /// </summary>
        public static Task<WSWelriLorAnsw> RenameFolder(string oldPath, string newPath)
        {
            mutex.WaitOne();
            var tcs = new TaskCompletionSource<WSWelriLorAnsw>();
            WSWelriLorAnsw answer = new WSWelriLorAnsw();
            try
            {
                oldPath = GetStoragePath(oldPath);
                newPath = GetStoragePath(newPath);
                Directory.Move(oldPath, newPath);

                answer.code = 0;
                answer.isNegative = false;
                answer.message = newPath;
                tcs.SetResult(answer);
            }
            catch (Exception ex)
            {
                answer.code = -1;
                answer.isNegative = true;
                answer.message = ex.Message;
                tcs.SetResult(answer);
            }
            mutex.ReleaseMutex();
            return tcs.Task;
        }

        /// <summary>
        /// Creates the parent folder when needed and clears attributes on that folder and on any
        /// existing file, because writing over a read-only file would throw. An existing file is
        /// overwritten with the new text.
        /// </summary>
        public static Task<WSWelriLorAnsw> UploadFile(string path, string filedata)
        {
            mutex.WaitOne();
            var tcs = new TaskCompletionSource<WSWelriLorAnsw>();
            WSWelriLorAnsw answer = new WSWelriLorAnsw();
            try
            {                
                path = GetStoragePath(path);
                string dirPath = Path.GetDirectoryName(path);
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
                dirInfo.Attributes = FileAttributes.Normal;

                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                }

                File.WriteAllText(path, filedata);
                answer.code = 0;
                answer.isNegative = false;
                answer.message = "";
                tcs.SetResult(answer);
            }
            catch (Exception ex)
            {
                answer.code = -1;
                answer.isNegative = true;
                answer.message = ex.Message;
                tcs.SetResult(answer);
            }
            mutex.ReleaseMutex();
            return tcs.Task;
        }

        /// <summary>
        /// Binary form of the text UploadFile, with the same folder creation and attribute
        /// clearing. Null data throws inside the try and becomes a failure answer.
        /// </summary>
        public static Task<WSWelriLorAnsw> UploadFile(string path, byte[] binaryData)
        {
            mutex.WaitOne();
            var tcs = new TaskCompletionSource<WSWelriLorAnsw>();
            WSWelriLorAnsw answer = new WSWelriLorAnsw();
            try
            {
                path = GetStoragePath(path);
                string dirPath = Path.GetDirectoryName(path);
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
                dirInfo.Attributes = FileAttributes.Normal;

                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                }

                File.WriteAllBytes(path, binaryData);
                answer.code = 0;
                answer.isNegative = false;
                answer.message = "";
                tcs.SetResult(answer);
            }
            catch (Exception ex)
            {
                answer.code = -1;
                answer.isNegative = true;
                answer.message = ex.Message;
                tcs.SetResult(answer);
            }
            mutex.ReleaseMutex();
            return tcs.Task;
        }

        /// <summary>
        /// File.Delete does not throw for a missing file, so deleting a file that does not exist
        /// reports success.
        /// </summary>
        public static Task<WSWelriLorAnsw> DeleteFile(string path)
        {
            mutex.WaitOne();
            var tcs = new TaskCompletionSource<WSWelriLorAnsw>();
            WSWelriLorAnsw answer = new WSWelriLorAnsw();
            try
            {                
                path = GetStoragePath(path);
                File.Delete(path);
                answer.code = 0;
                answer.isNegative = false;
                answer.message = "";
                tcs.SetResult(answer);
            }
            catch (Exception ex)
            {
                answer.code = -1;
                answer.isNegative = true;
                answer.message = ex.Message;
                tcs.SetResult(answer);
            }
            mutex.ReleaseMutex();
            return tcs.Task;
        }

        /// <summary>
        /// Deletes the folder and everything under it. A missing folder throws, which gives a
        /// failure answer.
        /// </summary>
        public static Task<WSWelriLorAnsw> DeleteFolder(string path)
        {
            mutex.WaitOne();
            var tcs = new TaskCompletionSource<WSWelriLorAnsw>();
            WSWelriLorAnsw answer = new WSWelriLorAnsw();
            try
            {
                path = GetStoragePath(path);
                Directory.Delete(path, true);
                answer.code = 0;
                answer.isNegative = false;
                answer.message = "";
                tcs.SetResult(answer);
            }
            catch (Exception ex)
            {
                answer.code = -1;
                answer.isNegative = true;
                answer.message = ex.Message;
                tcs.SetResult(answer);
            }
            mutex.ReleaseMutex();
            return tcs.Task;
        }

        /// <summary>
        /// Creates only the directory part of the resolved path: "/brilelin/a/b/" creates a/b,
        /// while "/brilelin/a/b" creates a. A folder that already exists is left as it is and still
        /// reports success.
        /// </summary>
        public static Task<WSWelriLorAnsw> CreateFolder(string path)
        {
            mutex.WaitOne();
            var tcs = new TaskCompletionSource<WSWelriLorAnsw>();
            WSWelriLorAnsw answer = new WSWelriLorAnsw();
            try
            {                
                path = GetStoragePath(path);
                string dirPath = Path.GetDirectoryName(path);
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
                dirInfo.Attributes = FileAttributes.Normal;
                answer.code = 0;
                answer.isNegative = false;
                answer.message = "";
                tcs.SetResult(answer);
            }
            catch (Exception ex)
            {
                answer.code = -1;
                answer.isNegative = true;
                answer.message = ex.Message;
                tcs.SetResult(answer);
            }
            mutex.ReleaseMutex();
            return tcs.Task;
        }
    }
}
