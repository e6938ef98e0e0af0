// Stand-in for Eagle.Core.Communication.RequestParamsDirManager of the maker's core library: an
// operation on the server's file tree (read, list, test, delete, rename, move, copy, write).
using System.Collections.Generic;
using System.IO;

namespace Eagle.Core.Communication
{
    public class RequestParamsDirManager : RequestParamsKeyValue
    {
        /// <summary>Content written by CreateFile and AppendFile.</summary>
        public MemoryStream PostStream { get; } = new MemoryStream();
        public bool UseMfcISAPI { get; set; }

        public RequestParamsDirManager()
        {
            path = "/tpe/ext/request/dirmanager.dll?";
        }

        void Op(string cmd, params string[] kv)
        {
            SetKeyValue("cmd", cmd);
            for (int i = 0; i < kv.Length; i += 2) SetKeyValue(kv[i], kv[i + 1]);
        }

        static string Flag(bool b) { return b ? "1" : "0"; }

        public void OpenFile(string root, string folder, string name, bool recursive, bool zip, string format, bool binary, bool silent)
        {
            Op("OpenFile", "root", root, "folder", folder, "name", name, "zip", Flag(zip), "format", format, "binary", Flag(binary));
        }

        public void OpenFile(string root, string folder, IList<string> names, bool recursive, bool zip, string format, bool binary, bool silent)
        {
            Op("OpenFile", "root", root, "folder", folder, "zip", Flag(zip), "format", format, "binary", Flag(binary));
            foreach (string n in names) SetKeyValue("name", n);
        }

        public void FileList(string root, string folder, bool recursive) { Op("FileList", "root", root, "folder", folder, "recursive", Flag(recursive)); }
        public void FileListExt(string root, string folder, bool recursive) { Op("FileListExt", "root", root, "folder", folder, "recursive", Flag(recursive)); }
        public void FileExists(string root, string folder, string name, bool silent) { Op("FileExists", "root", root, "folder", folder, "name", name); }
        public void DirExists(string root, string folder, bool silent) { Op("DirExists", "root", root, "folder", folder); }
        public void DeleteFile(string root, string folder, string name, string mode, bool silent) { Op("DeleteFile", "root", root, "folder", folder, "name", name, "mode", mode); }
        public void DeleteDir(string root, string folder, bool silent) { Op("DeleteDir", "root", root, "folder", folder); }
        public void RenameFile(string root, string folder, string oldName, string newName, bool silent) { Op("RenameFile", "root", root, "folder", folder, "name", oldName, "newname", newName); }
        public void RenameDir(string root, string folder, string oldName, string newName, bool silent) { Op("RenameDir", "root", root, "folder", folder, "name", oldName, "newname", newName); }

        public void MoveFile(string srcRoot, string srcFolder, string dstRoot, string dstFolder, string name, string mode, bool overwrite, bool silent)
        {
            Op("MoveFile", "root", srcRoot, "folder", srcFolder, "dstroot", dstRoot, "dstfolder", dstFolder, "name", name, "mode", mode, "overwrite", Flag(overwrite));
        }

        public void MoveDir(string srcRoot, string dstRoot, string srcFolder, string dstFolder, bool overwrite, bool silent)
        {
            Op("MoveDir", "root", srcRoot, "folder", srcFolder, "dstroot", dstRoot, "dstfolder", dstFolder, "overwrite", Flag(overwrite));
        }

        public void CopyFile(string srcRoot, string srcFolder, string dstRoot, string dstFolder, string baseFolder, string name, bool overwrite, bool silent)
        {
            Op("CopyFile", "root", srcRoot, "folder", srcFolder, "dstroot", dstRoot, "dstfolder", dstFolder, "basefolder", baseFolder, "name", name, "overwrite", Flag(overwrite));
        }

        public void AppendFile(string root, string folder, string name, bool silent) { Op("AppendFile", "root", root, "folder", folder, "name", name); }
        public void CreateFile(string root, string folder, string name, bool silent) { Op("CreateFile", "root", root, "folder", folder, "name", name); }
        public void CreateDir(string root, string folder, string name, bool silent) { Op("CreateDir", "root", root, "folder", folder, "name", name); }

        protected internal override void BuildRequest(EagleSession session)
        {
            // ToArray still works once a writer has closed the stream.
            byte[] content = PostStream.ToArray();
            if (content.Length > 0) postStream = new MemoryStream(content);
            base.BuildRequest(session);
        }
    }
}
