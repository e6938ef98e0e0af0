using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Xml.XPath;
using Ionic.Zlib;

namespace SolmeNex.Core
{
    public static class Utils
    {
        // Kept as object so the class loads where WPF is absent.
        static object subActiveWindow;

        /// <summary>The window popups and messages of a sub-application go over (set by its main window).</summary>
        public static Window SubActiveWindow
        {
            get { return subActiveWindow as Window; }
            set { subActiveWindow = value; }
        }

        /// <summary>The active window of the application, else its main window; null without an application.</summary>
        public static Window ActiveWindow
        {
            get
            {
                Application app = Application.Current;
                return app?.Dispatcher.Invoke(() => app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? app.MainWindow);
            }
        }

        public static void ReportException(Exception ex, Window owner = null)
        {
            ErrorsManager.ReportException(ex, owner);
        }

        public static void ReportException(string message, Window owner = null)
        {
            ErrorsManager.ReportException(new SimpleException(message), owner);
        }

        /// <summary>Cache of the DB stored procedures: owner, package, procedures.</summary>
        public static Dictionary<string, Dictionary<string, List<string>>> AvailableSPobBox;

        #region Compression: zlib streams, as the server sends and takes them in base64

        public static byte[] Zip(string text)
        {
            return ZlibStream.CompressString(text ?? "");
        }

        public static byte[] ZipFromBytes(byte[] data)
        {
            return ZlibStream.CompressBuffer(data);
        }

        public static byte[] UnzipToBytes(byte[] data)
        {
            return ZlibStream.UncompressBuffer(data);
        }

        public static string Unzip(byte[] data)
        {
            return ZlibStream.UncompressString(data);
        }

        /// <summary>Extracts every entry of a zip archive under folder + prefix, keeping the entry paths.</summary>
        public static void UnzipFoldersFromBytes(byte[] zip, string folder, string prefix)
        {
            using (var z = Ionic.Zip.ZipFile.Read(new MemoryStream(zip)))
                z.ExtractAll(folder + prefix, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
        }

        /// <summary>
        /// Extracts the entries of a zip archive under folder, each at the path of paths that it
        /// stands for: the same path, else the same file name; an entry with neither keeps its own.
        /// </summary>
        public static void UnzipFilesFromCacheWithSavingPaths(byte[] zip, string folder, List<string> paths)
        {
            using (var z = Ionic.Zip.ZipFile.Read(new MemoryStream(zip)))
                foreach (var e in z.Entries.Where(e => !e.IsDirectory))
                {
                    string name = e.FileName.TrimStart('/');
                    string path = paths.FirstOrDefault(p => p.TrimStart('/') == name)
                        ?? paths.FirstOrDefault(p => Path.GetFileName(p) == Path.GetFileName(name)) ?? name;
                    string target = Path.Combine(folder, path.TrimStart('/'));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (var fs = File.Create(target)) e.Extract(fs);
                }
        }

        /// <summary>
        /// The files of a zip archive: FileFolder is the entry's folder with '\' separators after
        /// a leading '\' (e.g. "\meta\bind"), FileData the content read as UTF-8 text.
        /// </summary>
        public static List<DataExchange.FileManager.FileInfo> UnzipBinaryFileToList(byte[] zip)
        {
            using (var z = Ionic.Zip.ZipFile.Read(new MemoryStream(zip)))
                return z.Entries.Where(e => !e.IsDirectory).Select(e =>
                {
                    var data = new MemoryStream();
                    e.Extract(data);
                    string name = e.FileName.Replace('/', '\\');
                    int sep = name.LastIndexOf('\\');
                    return new DataExchange.FileManager.FileInfo
                    {
                        FileFolder = "\\" + (sep < 0 ? "" : name.Substring(0, sep)).TrimStart('\\'),
                        FileName = name.Substring(sep + 1),
                        BinaryFileData = data.ToArray(),
                        FileData = Encoding.UTF8.GetString(data.ToArray())
                    };
                }).ToList();
        }

        #endregion

        /// <summary>True when the data holds a zero byte within its first 8000 bytes, as text never does.</summary>
        public static bool IsBinary(byte[] data)
        {
            return data.Take(8000).Contains((byte)0);
        }

        public static bool IsBinary(string path)
        {
            using (var fs = File.OpenRead(path))
            {
                var buf = new byte[8000];
                int n = fs.Read(buf, 0, buf.Length);
                return IsBinary(buf.Take(n).ToArray());
            }
        }

        public static string GenerateUID()
        {
            long rv = 1;
            // Multiplies the 16 GUID bytes each plus one, letting the long overflow and wrap, then
            // subtracts the current ticks; the result is not guaranteed unique.
            foreach (byte b in Guid.NewGuid().ToByteArray()) rv *= b + 1;
            return string.Format("{0:x}", rv - DateTime.Now.Ticks).ToUpper();
        }

        /// <summary>An object stored in the old format (the hex text of its SilverlightSerializer form), which the stand-in does not read: default.</summary>
        public static T Deserialize<T>(string hex)
        {
            try
            {
                byte[] bytes = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
                return Serialization.SilverlightSerializer.Deserialize<T>(bytes);
            }
            catch
            {
                return default(T);
            }
        }

        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            for (DependencyObject p = child == null ? null : VisualTreeHelper.GetParent(child); p != null; p = VisualTreeHelper.GetParent(p))
                if (p is T) return (T)p;
            return null;
        }

        #region XML text

        public static string ReplaceDOCTYPEinXML(string inputXML)
        {
            string xml = inputXML;
            if (string.IsNullOrEmpty(xml)) return xml;
            // A DOCTYPE declaration is removed.
            if (inputXML.IndexOf("<!DOCTYPE") > -1)
            {
                Regex r = new Regex("(<!DOCTYPE)[^\\[>]+[>]");
                xml = r.Replace(inputXML, "");
            }

            return xml;
        }

        public static string XMLEncode(string s)
        {
            return s?.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        public static string XMLDecode(string s)
        {
            return s?.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }

        /// <summary>Wraps s in a CDATA section; a "]]>" inside is split over two sections.</summary>
        public static string CDATAEncode(string s)
        {
            return s == null ? null : "<![CDATA[" + s.Replace("]]>", "]]]]><![CDATA[>") + "]]>";
        }

        /// <summary>The text of CDATA sections joined, or of XML-encoded text when s is no CDATA section.</summary>
        public static string CDATADecode(string s)
        {
            if (s == null) return null;
            string t = s.Trim();
            if (!t.StartsWith("<![CDATA[") || !t.EndsWith("]]>")) return XMLDecode(s);
            return t.Substring(9, t.Length - 12).Replace("]]]]><![CDATA[>", "]]>");
        }

        /// <summary>Takes the XML comments off CDATA sections: "&lt;!--&lt;![CDATA[x]]&gt;--&gt;" gives "&lt;![CDATA[x]]&gt;".</summary>
        public static string UncommentCDATATag(string s)
        {
            s = Regex.Replace(s, @"<!--\s*(<!\[CDATA\[)", "$1");
            return Regex.Replace(s, @"(\]\]>)\s*-->", "$1");
        }

        /// <summary>The XML indented, or the text unchanged when it is no XML.</summary>
        public static string MakeXMLFormatting(string xml)
        {
            try
            {
                return XDocument.Parse(xml).ToString();
            }
            catch
            {
                return xml;
            }
        }

        #endregion

        /// <summary>
        /// Reads the parameters "!taskParameterName:NAME:taskParameterValue:VALUE!..." with their
        /// values decoded. A record that is not of four ':' parts is skipped; a repeated name keeps
        /// its last value.
        /// </summary>
        public static SortedDictionary<string, string> ParseTagValueParams(string text)
        {
            var result = new SortedDictionary<string, string>();
            foreach (string record in (text ?? "").Split('!'))
            {
                string[] p = record.Split(':');
                if (p.Length == 4)
                    result[p[1]] = XMLDecode(p[3]).Replace("\\5C21", "!").Replace("\\5C3A", ":");
            }
            return result;
        }

        /// <summary>Reads "name:value:name:value..." into a dictionary; a value's "\5C3A" stands for ':'.</summary>
        public static Dictionary<string, string> ParseTagValueString(string text)
        {
            var result = new Dictionary<string, string>();
            string[] p = (text ?? "").Split(':');
            for (int i = 0; i + 1 < p.Length; i += 2)
                result[p[i]] = p[i + 1].Replace("\\5C3A", ":");
            return result;
        }

        public static class XmlXPath
        {
            /// <summary>The elements the XPath selects in node.</summary>
            public static List<XElement> Select(XNode node, string xpath)
            {
                return node.XPathSelectElements(xpath).ToList();
            }
        }

        /// <summary>base64 of a zip archive holding each file (name, UTF-8 text).</summary>
        public static string CreateBase64ZipStringFromFiles(Dictionary<string, string> files)
        {
            using (var zip = new Ionic.Zip.ZipFile())
            using (var data = new MemoryStream())
            {
                foreach (var f in files) zip.AddEntry(f.Key, f.Value, Encoding.UTF8);
                zip.Save(data);
                return Convert.ToBase64String(data.ToArray());
            }
        }

        /// <summary>The two images side by side: first at (x1, y1), second after it at (x2, y2) from its right edge.</summary>
        public static BitmapImage MergeTwoImages(BitmapSource first, BitmapSource second, int x1, int y1, int x2, int y2)
        {
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawImage(first, new Rect(x1, y1, first.Width, first.Height));
                dc.DrawImage(second, new Rect(x1 + first.Width + x2, y2, second.Width, second.Height));
            }
            var target = new RenderTargetBitmap((int)Math.Ceiling(x1 + first.Width + x2 + second.Width), (int)Math.Ceiling(Math.Max(y1 + first.Height, y2 + second.Height)), 96, 96, PixelFormats.Pbgra32);
            target.Render(visual);
            var png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(target));
            var data = new MemoryStream();
            png.Save(data);
            data.Position = 0;
            var result = new BitmapImage();
            result.BeginInit();
            result.CacheOption = BitmapCacheOption.OnLoad;
            result.StreamSource = data;
            result.EndInit();
            return result;
        }

        /// <summary>True when both XPaths are the same once replaceStr is replaced by replaceToStr in each.</summary>
        public static bool CompareXPaths(string xpath1, string xpath2, string replaceStr, string replaceToStr)
        {
            Func<string, string> norm = x => string.IsNullOrEmpty(replaceStr) || x == null ? x : x.Replace(replaceStr, replaceToStr ?? "");
            return norm(xpath1) == norm(xpath2);
        }

        /// <summary>An error text when alias is no name of letters, digits and '_' not starting with a digit; else "".</summary>
        public static string IsValidAlias(string alias)
        {
            return Regex.IsMatch(alias ?? "", "^[A-Za-z_][A-Za-z0-9_]*$") ? ""
                : "Alias '" + alias + "' must consist of letters, digits and '_' and must not start with a digit";
        }

        /// <summary>The characters of name that a file name cannot hold; "" when there are none.</summary>
        public static string IsValidFilename(string name)
        {
            return new string((name ?? "").Where(c => Path.GetInvalidFileNameChars().Contains(c)).Distinct().ToArray());
        }
    }
}
