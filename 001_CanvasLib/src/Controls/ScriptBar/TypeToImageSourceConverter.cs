/*
 * Converts a completion item's type string into its list icon for WPF bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace CanvasLib.Controls.ScriptBar
{
  public class TypeToImageSourceConverter : IValueConverter
  {
    /// <summary>
    /// "fx", "alias", "var" and "exch_var" map to images packed in the CanvasLib assembly. Null or
    /// any other string returns null, so no icon shows, and a non-string value throws on the cast.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string type = (string)value;
      BitmapImage bmpImage = null;
      switch (type)
      {
        case "fx":
          bmpImage = new BitmapImage(new Uri(@"pack://application:,,,/CanvasLib;component/Images/methpub_obj.png", UriKind.RelativeOrAbsolute));
          break;
        case "alias":
          bmpImage = new BitmapImage(new Uri(@"pack://application:,,,/CanvasLib;component/Images/field_protected_obj.png", UriKind.RelativeOrAbsolute));
          break;
        case "var":
          bmpImage = new BitmapImage(new Uri(@"pack://application:,,,/CanvasLib;component/Images/field_public_obj.png", UriKind.RelativeOrAbsolute));
          break;
        case "exch_var":
          bmpImage = new BitmapImage(new Uri(@"pack://application:,,,/CanvasLib;component/Images/field_default_obj.png", UriKind.RelativeOrAbsolute));
          break;
        default:
          break;
      }
      return bmpImage;
    }

    /// <summary>
    /// One-way only: converting back always throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
