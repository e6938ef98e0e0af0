using System.Windows.Media;

namespace MonitoringControls.Components.Dashboard.PieChart
{
    /// <summary>
    /// Defines interface which allows to select color for pie chart items dynamically
    /// </summary>
    public interface IColorSelector
    {
        /// <summary>
        /// index is the item's position, so brushes can be chosen per position.
        /// </summary>
        Brush SelectBrush(object item, int index);
    }
}
