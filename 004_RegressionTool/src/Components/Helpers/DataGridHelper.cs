using System.Windows;

namespace RegressionTool.Components.Helpers
{
    /// <summary>Attached property that ties a grid column to the HeaderItem it shows.</summary>
    public static class DataGridHelper
    {
        public static readonly DependencyProperty Tag = DependencyProperty.RegisterAttached("Tag", typeof(object), typeof(DataGridHelper));
    }
}
