using System.Windows;
using System.Windows.Controls;

namespace XSpreadSheet.Controls
{
    /// <summary>
    /// The strip that holds the tabs of a GridTabPanel: the tabs stand side by side from the left,
    /// each as wide as its header; the ScrollViewer around the panel scrolls them.
    /// </summary>
    public class ScrollableTabPanel : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0, height = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
                width += child.DesiredSize.Width;
                height = System.Math.Max(height, child.DesiredSize.Height);
            }
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Arrange(new Rect(x, 0, child.DesiredSize.Width, finalSize.Height));
                x += child.DesiredSize.Width;
            }
            return finalSize;
        }
    }
}
