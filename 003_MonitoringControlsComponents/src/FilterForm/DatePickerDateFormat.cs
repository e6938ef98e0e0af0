using System;

namespace MonitoringControls.Components.FilterForm
{
    /// <summary>
    /// Date formatting of the filter forms' date pickers.
    /// </summary>
    public static class DatePickerDateFormat
    {
        public class DatePickerDateTimeConverter
        {
            /// <summary>
            /// The date in format, or "" when no date is set.
            /// </summary>
            public static string DateTimeToString(string format, DateTime? value)
            {
                return value.HasValue ? value.Value.ToString(format) : "";
            }
        }
    }
}
