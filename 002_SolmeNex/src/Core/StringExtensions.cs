using SolmeNex.Serialization;

namespace SolmeNex.Core
{
    public static class StringExtensions
    {
        /// <summary>s without the leading prefix, e.g. "tpe/a".TrimStart("tpe/") is "a"; s unchanged when it does not start with it.</summary>
        public static string TrimStart(this string s, string prefix)
        {
            return !string.IsNullOrEmpty(prefix) && s.StartsWith(prefix) ? s.Substring(prefix.Length) : s;
        }

        /// <summary>The object serialized in s, as WorksheetSerializer.DeserializeObject reads it.</summary>
        public static T DeserializeObject<T>(this string s, bool tryHex = true) where T : class
        {
            return WorksheetSerializer.DeserializeObject<T>(s, tryHex);
        }

        /// <summary>A text coming from a workflow (WRF) with its escaped ':', '!' and '|' restored.</summary>
        public static string WrfDecode(this string s)
        {
            return EJMExprExtensionMethods.ToolkitControlsExtensions.DecoreCharacters(s);
        }
    }
}
