/*
 * Multi-binding converter that decides whether a control is enabled for a file type. value[0] must
 * be an ObservableCollection of TreeListViewItem and value[1] a non-empty file-type string. The
 * result is true when that type equals some item's FileType at the top level, among children or
 * among grandchildren; deeper descendants are never searched.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace SolmeNex.Forms.Export
{
    public class ItemToEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            string sFileType = value[1] as string;
            // A null or empty type returns false before the collection is read.
            if (String.IsNullOrEmpty(sFileType))
                return false;

            ObservableCollection<TreeListViewItem> collection = value[0] as ObservableCollection<TreeListViewItem>;
            if (collection == null)
                return false;

            foreach (TreeListViewItem item in collection)
            {
                if (item.Childs != null)
                {
                    // String Equals is an exact, case-sensitive ordinal comparison, so ".PKG" does
                    // not match ".pkg".
                    if (item.Childs.Any(x => x.FileType.Equals(sFileType)) == true)
                        return true;
                    else
                        foreach (TreeListViewItem child in item.Childs)
                        {
                            if (child.Childs != null)
                            {
                                if (child.Childs.Any(x => x.FileType.Equals(sFileType)) == true)
                                    return true;
                            }
                        }
                }
            }


            // Top-level items are checked only after every nested branch has been searched; this
            // order changes how far the loop runs but not the result.
            if (collection.Any(x => x.FileType.Equals(sFileType)) == true)
                return true;

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
