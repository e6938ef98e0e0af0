/*
 * Binding converter that shows a path with forward slashes by replacing every backslash, e.g.
 * "dir\sub\a.txt" becomes "dir/sub/a.txt"; null passes through unchanged, and converting back
 * throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SolmeNex.Forms.Export
{
    public class FileNameConverter : IValueConverter
    {
        const double c_IndentSize = 19.0;
        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
                return (value as string).Replace('\\','/');
            else
                return null;
        }

        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
