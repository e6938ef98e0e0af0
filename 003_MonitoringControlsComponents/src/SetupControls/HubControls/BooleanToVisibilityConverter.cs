/*
 * A WPF value converter that turns a boolean into Visible or Hidden (never Collapsed), with the
 * result optionally inverted.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace MonitoringControls.Components.SetupControls.HubControls {
    public class BooleanToVisibilityConverter : IValueConverter {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // For any other target type the input is ignored and Visible is returned.
            if(targetType == typeof(Visibility)) {
                // A null value gives false and therefore Hidden; "True" and "False" strings are
                // parsed.
                bool visible = System.Convert.ToBoolean(value, culture);
                if(InvertVisibility)
                    visible = !visible;
                return visible ? Visibility.Visible : Visibility.Hidden;
            }
            else
                return Visibility.Visible;
            
            
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Bindings that use this converter must be one-way, since converting back always
            // throws.
            throw new InvalidOperationException("Converter cannot convert back.");
        }

        /// <summary>
        /// False by default; when true, true maps to Hidden.
        /// </summary>
        public bool InvertVisibility {
            get;
            set;
        }
        #endregion
    }
}
