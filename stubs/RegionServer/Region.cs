// Stand-in for the region server's file tree: a folder on this machine. Paths are root-relative with '/';
// folders come as expressions (EXPR#GetDirRoot() + 'dynamic/msgcenter/'), as root names (EisPath) or plain.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RegionServer
{
    public class Region
    {
        /// <summary>Named roots of the region's folder requests.</summary>
        static readonly Dictionary<string, string> Roots = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "EisPath", "dynamic/msgcenter/eis" },
            { "BrilelinPath", "dynamic/msgcenter/brilelin" }
        };

        /// <summary>The folder of the user's files, where a file named without a folder is.</summary>
        public const string UserFiles = "dynamic/msgcenter";

        public string Root { get; }

        public Region(string root)
        {
            Root = Path.GetFullPath(root);
        }

        /// <summary>The root-relative path of name in folder; ".." may not leave the region.</summary>
        public static string Rel(string folder, string name = "")
        {
            folder = folder ?? "";
            if (folder.StartsWith("EXPR#"))
                folder = string.Concat(Regex.Matches(folder, "'([^']*)'").Cast<Match>().Select(m => m.Groups[1].Value));
            else if (Roots.TryGetValue(folder, out string root))
                folder = root;
            var parts = new List<string>();
            foreach (string part in (folder + "/" + name).Replace('\\', '/').Split('/'))
            {
                if (part == "..")
                {
                    if (parts.Count == 0) throw new UnauthorizedAccessException("Outside the region: " + folder + "/" + name);
                    parts.RemoveAt(parts.Count - 1);
                }
                else if (part != "" && part != ".")
                    parts.Add(part);
            }
            return string.Join("/", parts);
        }

        /// <summary>The local path of a root-relative path.</summary>
        public string Full(string rel)
        {
            return Path.Combine(Root, Rel(rel));
        }

        public byte[] Read(string rel)
        {
            string full = Full(rel);
            if (!File.Exists(full)) throw new FileNotFoundException("No such file: " + Rel(rel));
            return File.ReadAllBytes(full);
        }

        public void Write(string rel, byte[] data)
        {
            string full = Full(rel);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllBytes(full, data);
        }

        public void Delete(string rel)
        {
            string full = Full(rel);
            if (Directory.Exists(full)) Directory.Delete(full, true);
            else if (File.Exists(full)) File.Delete(full);
            else throw new FileNotFoundException("No such file or folder: " + Rel(rel));
        }

        /// <summary>Copies or moves a file or folder; the target's folder is made.</summary>
        public void Copy(string source, string target, bool move)
        {
            string from = Full(source), to = Full(target);
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            if (Directory.Exists(from))
            {
                if (move) { Directory.Move(from, to); return; }
                foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                    Write(Rel(target, file.Substring(from.Length)), File.ReadAllBytes(file));
            }
            else if (!File.Exists(from)) throw new FileNotFoundException("No such file or folder: " + Rel(source));
            else if (move) { if (File.Exists(to)) File.Delete(to); File.Move(from, to); }
            else File.Copy(from, to, true);
        }

        /// <summary>The names in a folder, its folders first; a file gives its own name, a missing path nothing.</summary>
        public IEnumerable<string> Names(string rel)
        {
            string full = Full(rel);
            if (File.Exists(full)) return new[] { Path.GetFileName(full) };
            if (!Directory.Exists(full)) return new string[0];
            return Directory.GetDirectories(full).OrderBy(d => d).Concat(Directory.GetFiles(full).OrderBy(f => f)).Select(Path.GetFileName);
        }

        /// <summary>The root-relative paths of the files of a file or folder (with its subfolders unless filesOnly).</summary>
        public IEnumerable<string> Files(string rel, bool filesOnly = false)
        {
            string full = Full(rel);
            if (File.Exists(full)) return new[] { Rel(rel) };
            if (!Directory.Exists(full)) throw new DirectoryNotFoundException("No such file or folder: " + Rel(rel));
            return Directory.GetFiles(full, "*", filesOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories).OrderBy(f => f)
                .Select(f => Rel(rel, f.Substring(full.Length)));
        }

        /// <summary>A zip archive of the files by their entry names.</summary>
        public byte[] Zip(IEnumerable<KeyValuePair<string, string>> entriesAndFiles)
        {
            var memory = new MemoryStream();
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                foreach (var entry in entriesAndFiles)
                    using (Stream s = zip.CreateEntry(entry.Key).Open())
                    {
                        byte[] data = Read(entry.Value);
                        s.Write(data, 0, data.Length);
                    }
            return memory.ToArray();
        }

        /// <summary>Unpacks the archive put at path (entries "estar/tpe/" and the path) over what is there, and removes it.</summary>
        public void Unpack(string path)
        {
            Unzip(Read(path), "estar/tpe/");
            Delete(path);
        }

        /// <summary>Writes the entries of a zip archive, named by their paths after prefix, over what is there.</summary>
        public void Unzip(byte[] archive, string prefix)
        {
            using (var zip = new ZipArchive(new MemoryStream(archive)))
                foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.Name != ""))
                    using (var data = new MemoryStream())
                    {
                        entry.Open().CopyTo(data);
                        Write(entry.FullName.StartsWith(prefix) ? entry.FullName.Substring(prefix.Length) : entry.FullName, data.ToArray());
                    }
        }

        /// <summary>"z64": base64 of zlib data, as the programs' Utils.UnzipToBytes reads it.</summary>
        public static string Z64(byte[] data)
        {
            return Convert.ToBase64String(Ionic.Zlib.ZlibStream.CompressBuffer(data));
        }

        public static string Z64(string text)
        {
            return Z64(Encoding.UTF8.GetBytes(text));
        }

        public static byte[] FromZ64(string z64)
        {
            return Ionic.Zlib.ZlibStream.UncompressBuffer(Convert.FromBase64String(z64));
        }
    }
}
