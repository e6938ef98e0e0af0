/*
 * Declares the contract for a log output: each print or println call passes text, optionally a WPF
 * colour, the target time zone and whether to leave out the timestamp.
 */
using System.Windows.Media;

namespace RegressionTool
{
    /// <summary>A log output: timestamped text lines, coloured where the writer shows colour.</summary>
    interface OutputWriter
    {
        void print(string text, Color color, string targetTimeZone, bool omitTimestamp = false);
        void print(string text, string targetTimeZone, bool omitTimestamp = false);
        void println(string text, Color color, string targetTimeZone, bool omitTimestamp = false);
        void println(string text, string targetTimeZone, bool omitTimestamp = false);
        /// <summary>
        /// This is the only overload that takes no text.
        /// </summary>
        void println(string targetTimeZone, bool omitTimestamp = false);
        void saveToFile(string fileName);
    }
}
