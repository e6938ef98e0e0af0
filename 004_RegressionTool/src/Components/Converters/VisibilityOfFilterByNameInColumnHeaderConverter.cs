using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace RegressionTool.Components.Converters
{
    public class VisibilityOfFilterByNameInColumnHeaderConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Returns true only for a GridViewColumnHeader whose content text is "Test Plan Name", or
        /// a DataGridColumnHeader whose content text is "Name". It returns false for null content
        /// and for any other value. The result is a bool, not a Visibility. Every markup use shares
        /// one instance.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var headerIfBugGridView = value as GridViewColumnHeader;
            if (headerIfBugGridView == null)
            {
                // The GridView header is checked first. Anything that is neither header type,
                // including null, gives false.
                if (value is DataGridColumnHeader)
                {
                    var headerIfArtifactDataGrid = value as DataGridColumnHeader;
                    // The comparison is exact and case-sensitive, so "name" gives false.
                    return (headerIfArtifactDataGrid.Content != null) && (headerIfArtifactDataGrid.Content.ToString() == "Name");
                }
                else
                    return false;
            }

            return (headerIfBugGridView.Content != null) && (headerIfBugGridView.Content.ToString() == "Test Plan Name");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static VisibilityOfFilterByNameInColumnHeaderConverter _instance;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new VisibilityOfFilterByNameInColumnHeaderConverter());
        }
    }
}
