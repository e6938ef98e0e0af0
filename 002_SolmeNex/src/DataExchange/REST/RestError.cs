using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace SolmeNex.DataExchange.REST
{
    /// <summary>
    /// Represents REST error details
    /// </summary>
    public class RestError
    {
        /// <summary>
        /// Get or sets exception message
        /// </summary>
        public string ExceptionMessage { get; set; }

        /// <summary>
        /// Get or sets exception type
        /// </summary>
        public string ExceptionType { get; set; }
        /// <summary>
        /// Get or sets error message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Get or sets error stack trace
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// Returns the first word ending in .LOG in upper case, without the extension, for example
        /// "see ab12.log" gives "AB12"; returns an empty string when no match is found.
        /// </summary>
        public static string ErrorAppserverLogFileName(string errorMessage)
        {
            string result = string.Empty;
            try
            {
                //Search for filename
                Match extractedFilename = Regex.Match(errorMessage, @"[A-Z0-9]+\.LOG", RegexOptions.IgnoreCase);
                if (extractedFilename.Success)
                {
                    if (extractedFilename.Groups.Count > 0 && (extractedFilename.Groups[0] != null))
                        result = extractedFilename.Groups[0].Value.ToString();

                    // Replace strips every ".LOG" in the name, not just the trailing one.
                    result = result.ToUpper().Replace(".LOG", "");
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to the debug output, and the empty result is returned
                // instead.
                Debug.WriteLine(ex.Message);
            }
            return result;
        }
    }
}
