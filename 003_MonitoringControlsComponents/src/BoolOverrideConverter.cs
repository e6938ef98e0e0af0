/*
 * Picks a row's checked state from three bound values: the RowItemBase, an override flag and the
 * CheckBox. A true flag, or a row already in Override mode, greys the row's fill and border, sets
 * Override and returns the flag. Otherwise the brushes turn transparent, the mode returns to
 * Default and the row's BoolValue is returned. Convert changes the row as a side effect, and
 * ConvertBack returns an empty array.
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
    public class BoolOverrideConverter : MarkupExtension, IMultiValueConverter
    {
        BoolOverrideConverter _instance;

        #region IMultiValueConverter Members
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var _value = false;
            var _OriginalSource = values[0] as RowItemBase;
            if (_OriginalSource == null) return _value;

            var _tMode = _OriginalSource.TextMode;
            _value = _OriginalSource.BoolValue;
            // A null or non-bool binding value is treated as false.
            var textValue = values[1] is bool && (bool)values[1];
            var originalSOurce = values[2] as CheckBox;
            // Without a CheckBox in the third slot the row's BoolValue is returned and its brushes
            // and mode are left as they are.
            if (originalSOurce == null) return _value;

            // Override mode keeps this branch taken, so a row in Override returns the flag even
            // when the flag is false: flag false with mode Override returns false, not BoolValue.
            if (textValue || _tMode== Components.ItemTextMode.Override)
            {
                _OriginalSource.BrushSet = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                _OriginalSource.BrushBorder = new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush;
                _OriginalSource.TextMode = Components.ItemTextMode.Override;
                return textValue;
            }
            else
            {
                _OriginalSource.BrushBorder = Brushes.Transparent;
                _OriginalSource.BrushSet = Brushes.Transparent;
                _OriginalSource.TextMode = Components.ItemTextMode.Default;
                return _value;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,System.Globalization.CultureInfo culture)
        {
            return new object[0];
        }
        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // _instance belongs to the extension object, so each XAML use creates one new
            // converter on its first call and returns that one afterwards.
            return _instance ?? (_instance = new BoolOverrideConverter());
        }
    }
}
