/*
 * Defines a grid view that derives from CommonGridView and adds no behavior of its own, plus a
 * name and value pair item for detail rows.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.EJMComponents
{
    public class DetailsGridView:CommonGrid.CommonGridView
    {
        public DetailsGridView()
        {
        }
    }
    public class DetailsGridItem
    {
        public string name { get; set; }
        public string value { get; set; }
        public DetailsGridItem(string name,string value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
