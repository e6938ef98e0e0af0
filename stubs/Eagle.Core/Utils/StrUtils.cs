// Stand-in for Eagle.Core.Utils.StrUtils of the maker's core library: text to and from streams.
using System.IO;
using System.Text;

namespace Eagle.Core.Utils
{
    public static class StrUtils
    {
        public static Stream StringUTF8ToStream(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text ?? ""));
        }

        /// <summary>The whole stream as UTF-8 text, read from its start.</summary>
        public static string StreamToString(Stream stream)
        {
            stream.Position = 0;
            return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
        }
    }
}
