using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Ionic.Zip;
using SolmeNex.Core;

namespace MonitoringControls.Communications
{
    /// <summary>
    /// Turns a raw server answer into the text its caller reads, by the base type the caller asked for.
    /// </summary>
    public static class MonitoringRequestParser
    {
        /// <summary>
        /// "string": the answer as it came. "base64Binary": base64 data, unzipped when it is a zip (first
        /// entry) or inflated when it is zlib data, read as UTF-8 without a byte order mark. "dbResponse": the same, or plain XML; an ERROR element in it is the error.
        /// error is empty on success.
        /// </summary>
        public static string ParseRequest(string raw, out string error, string baseType)
        {
            error = "";
            if (string.IsNullOrEmpty(raw))
            {
                error = "The server returned an empty answer.";
                return "";
            }
            if (baseType == "string")
                return raw;

            string text;
            try
            {
                byte[] data = Convert.FromBase64String(raw.Trim());
                if (data.Length > 3 && data[0] == 'P' && data[1] == 'K')
                    data = UnzipFirstEntry(data);
                else if (data.Length > 2 && data[0] == 0x78 && (data[0] * 256 + data[1]) % 31 == 0)
                    data = Utils.UnzipToBytes(data);
                text = Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
            }
            catch (FormatException)
            {
                if (baseType == "base64Binary")
                {
                    error = "The answer is not base64Binary data.";
                    return "";
                }
                text = raw;
            }

            if (baseType == "dbResponse")
            {
                Match match = Regex.Match(text, @"<ERROR>([\s\S]*?)</ERROR>");
                if (match.Success)
                {
                    error = match.Groups[1].Value;
                    return "";
                }
            }
            return text;
        }

        static byte[] UnzipFirstEntry(byte[] zip)
        {
            using (ZipFile file = ZipFile.Read(new MemoryStream(zip)))
            using (MemoryStream result = new MemoryStream())
            {
                foreach (ZipEntry entry in file)
                {
                    if (entry.IsDirectory) continue;
                    entry.Extract(result);
                    break;
                }
                return result.ToArray();
            }
        }
    }
}
