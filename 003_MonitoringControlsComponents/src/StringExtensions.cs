namespace MonitoringControls.Components
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text without suffix at its end ("a.wrf" gives "a"); other text stays as it is.
        /// </summary>
        public static string TrimEnd(this string text, string suffix)
        {
            return !string.IsNullOrEmpty(suffix) && text.EndsWith(suffix) ? text.Substring(0, text.Length - suffix.Length) : text;
        }
    }
}
