/*
 * Declares a list view type for the tag-value grid that inherits all behaviour from CommonGridView
 * unchanged.
 */
using System.Windows;
using System.Windows.Controls;

using MonitoringControls.Components.CommonGrid;

namespace MonitoringControls.Components.TagValueGrid
{
    public class TagValueListView : CommonGridView
    {
        public TagValueListView() : base()
        {
        }
    }
}
