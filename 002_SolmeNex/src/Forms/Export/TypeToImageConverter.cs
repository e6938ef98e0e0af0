/*
 * Picks a tree icon from a file name's extension and loads it as a BitmapImage from resources in
 * the SolmeNex assembly. Non-string values get the plain file icon. .wrf and .prf get the workflow
 * icon, .map the file icon, .pkg the package icon and .xsl the XSLT icon. Any other string gets
 * the task icon.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace SolmeNex.Forms.Export
{
    public class TypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string src = @"/SolmeNex;component/icons/tree_file.png";
            if (value is string)
            {
                string tValue = value as string;
                
                // EndsWith(string) compares with the current culture and is case-sensitive, so
                // "A.WRF" falls through to the task icon.
                if( tValue.EndsWith(".wrf") || tValue.EndsWith(".prf") )
                    src = @"/SolmeNex;component/icons/tree_workflow.png";
                else
                if (tValue.EndsWith(".map") )
                    src = @"/SolmeNex;component/icons/tree_file.png";
                else
                if( tValue.EndsWith(".pkg") )
                    src = @"/SolmeNex;component/icons/tree_pkg.png";
                else
                if( tValue.EndsWith(".xsl") )
                    src = @"/SolmeNex;component/icons/tree_xslttranslator.png";
                else
                    src = @"/SolmeNex;component/icons/tree_task.png";
            }
            BitmapImage bmp = new BitmapImage();
            // A new image is built on every call; UriSource has to be set between BeginInit and
            // EndInit for the BitmapImage to use it.
            bmp.BeginInit();
            // A pack URI pointing at resources embedded in the SolmeNex assembly; src must begin
            // with '/'.
            bmp.UriSource = new System.Uri("pack://application:,,," + src);
            bmp.EndInit();
            return bmp;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns false for any input instead of throwing.
            return false;
        }
    }
}
