using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolmeNex.Core;

namespace SolmeNex.DataExchange
{
    /// <summary>Blocking file transfers with the region server; a negative answer throws.</summary>
    public static class Tester
    {
        /// <summary>The folder the exports start from (a server folder expression).</summary>
        public const string RegionRoot = "EXPR#GetDirRoot() + 'dynamic/msgcenter/'";

        static WSWelriLorAnsw Check(WSWelriLorAnsw answer)
        {
            if (answer.isNegative) throw new RemoteServerException(answer.message);
            return answer;
        }

        public static void SaveFile(string folder, string path, byte[] data)
        {
            Check(WSWelriLor.WSUploadFile(path, folder, Convert.ToBase64String(Utils.ZipFromBytes(data))).Result);
        }

        public static byte[] RequestFile(string folder, string file)
        {
            return Utils.UnzipToBytes(Convert.FromBase64String(Check(WSWelriLor.WSDownloadFile(file, folder).Result).message));
        }

        /// <summary>The names in folder + path.</summary>
        public static List<string> GetFilesList(string path, string folder)
        {
            return Check(WSWelriLor.WSListFiles(path, folder).Result).message.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>Copies the server folder remotePath (under root, by default RegionRoot) with its subfolders into localPath.</summary>
        public static void ExportFromRegion(string remotePath, string localPath, string root = RegionRoot)
        {
            WSWelriLorAnsw answer = Check(WSWelriLor.WSDownloadFolder(remotePath, root, "All").Result);
            // The entries are named by the folder asked and the path below it.
            string folder = remotePath.TrimEnd('/') + "/";
            using (var zip = Ionic.Zip.ZipFile.Read(new MemoryStream(Utils.UnzipToBytes(Convert.FromBase64String(answer.message)))))
                foreach (var entry in zip.Entries.Where(e => !e.IsDirectory))
                {
                    string target = Path.Combine(localPath, entry.FileName.Substring(entry.FileName.IndexOf(folder) + folder.Length));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (var file = File.Create(target)) entry.Extract(file);
                }
        }
    }
}
