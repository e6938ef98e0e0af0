/*
 * Decides whether a context-menu item is shown. The converter parameter names the menu, and the
 * item is Visible only when the bound value has the type that menu works on or, for
 * "LiveWorksheet", when the global toolbar settings allow it. One shared instance serves as a
 * markup extension.
 */
using RegressionTool.Components.ComparisonDialogs;
using static RegressionTool.Components.Forms.CommentsLibraryEditor;
using RegressionTool.Components.Scheduler;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace RegressionTool.Components.Converters
{
    public class VisibilityToMenuItemOfEditCellConverter : MarkupExtension, IValueConverter
    {
        private static VisibilityToMenuItemOfEditCellConverter _instance;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each branch calls parameter.ToString(), so a null parameter throws; an unknown
            // parameter or a mismatched value type ends in Collapsed.
            if(parameter.ToString().Equals("Delimited") && value is ComparisonDialogHelper.ListItem)
            {
                return Visibility.Visible;
            }
            else if (parameter.ToString().Equals("DelimitedSingle") && value is ComparisonDialogHelper.DelimitedItem)
            {
                return Visibility.Visible;
            }
            else if (parameter.ToString().Equals("StatusesMenu") && value is ComparisonDialogHelper.ListItem)
            {
                return Visibility.Visible;
            }
            else if (parameter.ToString().Equals("Schedule") && value is Scheduler.Scheduler.Schedule)
            {
                return Visibility.Visible;
            }
            else if (value is ComparisonDialogHelper.DelimitedItem && parameter.ToString().Equals("CopyColumn"))
            {
                return Visibility.Visible;
            }
            else if (parameter.ToString().Equals("CommentsLibraryEditor") && value is Comment)
            {
                return Visibility.Visible;
            }
            else if (parameter.ToString().Equals("LiveWorksheet") && GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet)
            {
                return Visibility.Visible;
            }
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new VisibilityToMenuItemOfEditCellConverter());
        }
    }
}
