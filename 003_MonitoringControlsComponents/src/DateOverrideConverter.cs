/*
 * Works out a date row's shown value and look from the RowItemBase, an override text and the
 * DatePicker, writing brushes, TextMode and Value back to the row as it goes. Non-empty text that
 * matches the picked date, or an empty picker, greys the row and marks it Override. Text that
 * differs from the picked date copies that date into Value and marks the row Custom. Empty text
 * follows the picker: a picked date is copied into Value, and an empty picker resets the row to
 * Default. ConvertBack ignores its input.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Windows.Threading;

namespace MonitoringControls.Components
{
    public class DateOverrideConverter : MarkupExtension, IMultiValueConverter
    {
        DateOverrideConverter _instance;

        #region IMultiValueConverter Members
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var _value = "";
            var _OriginalSource = values[0] as RowItemBase;
            if (_OriginalSource == null) {
                try {
                    // Parsing an empty string always throws, so without a row item the result is
                    // always an empty string.
                    return DateTime.Parse(_value);
                }
                catch {
                    return _value;
                }
            }

            var _tMode = _OriginalSource.TextMode;
            // _tMode holds the mode from before this call; the final return tests that value, not
            // the one set below.
            _value     = _OriginalSource.Value;
            var textValue = values[1] as string;
            var datePickerValue = values[2] as DatePicker;

            if(datePickerValue == null)
            {
                try
                {
                    // Without a DatePicker the row's Value is returned as a DateTime when it
                    // parses, else as the raw string.
                    return DateTime.Parse(_value);
                }
                catch
                {
                    return _value;
                }
            }

            // Text equal to the picked date, formatted as yyyy/MM/dd, or an empty picker, marks
            // the row as overridden and grey. SelectedDate.Value is read here only when a date
            // is selected.
            if (!string.IsNullOrEmpty(textValue) && ((datePickerValue.SelectedDate.HasValue && textValue.Equals(datePickerValue.SelectedDate.Value.ToString("yyyy/MM/dd"))) || string.IsNullOrEmpty(datePickerValue.Text)))
            {
                _OriginalSource.BrushSet = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                _OriginalSource.BrushBorder = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                _OriginalSource.TextMode = ItemTextMode.Override;
            }
            else if (!string.IsNullOrEmpty(textValue) && !textValue.Equals(datePickerValue.SelectedDate.Value.ToString("yyyy/MM/dd")))
            {
                (values[0] as RowItemBase).Value = datePickerValue.SelectedDate.Value.ToString("yyyy/MM/dd");
                _OriginalSource.BrushSet = Brushes.White;
                _OriginalSource.BrushBorder = new BrushConverter().ConvertFromString("#FFDADCDD") as Brush;
                _OriginalSource.TextMode = ItemTextMode.Custom;
            }
            else if (!string.IsNullOrEmpty(datePickerValue.Text))
            {
                _OriginalSource.BrushBorder = new BrushConverter().ConvertFromString("#FFDADCDD") as Brush;
                _OriginalSource.BrushSet = Brushes.White;
                
                (values[0] as RowItemBase).TextMode = (values[0] as RowItemBase).TextMode;
                (values[0] as RowItemBase).Value = datePickerValue.SelectedDate.Value.ToString("yyyy/MM/dd");

                try
                {
                    return datePickerValue.SelectedDate;
                }
                catch
                {
                    return datePickerValue.Text;
                }
            }
            else 
            {
                // Reached when both the override text and the picker are empty; the row goes back
                // to Default with its Value unchanged.
                _OriginalSource.BrushBorder = new BrushConverter().ConvertFromString("#FFDADCDD") as Brush;
                _OriginalSource.BrushSet = Brushes.White;

                (values[0] as RowItemBase).TextMode = ItemTextMode.Default;
                (values[0] as RowItemBase).Value = _value;

                return _value;
            }

            // Only the Override and Custom branches get here. Empty text, or a row already Custom
            // on entry, returns the row's stored Value; otherwise the override text is returned.
            if (string.IsNullOrEmpty(textValue) || _tMode == ItemTextMode.Custom)
            {
                return _value;
            }
            else
            {
                return textValue;
            }            
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,System.Globalization.CultureInfo culture)
        {
            // Returns two empty strings whatever value comes back.
            return new[] { "", ""};
        }
        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new DateOverrideConverter());
        }
    }
}
