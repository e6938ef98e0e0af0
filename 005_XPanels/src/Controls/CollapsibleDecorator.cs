using System.Windows.Controls;

namespace XPanels.Controls
{
    /// <summary>
    /// Holds the extension tabs in the row that CollapsibleRowDefinition collapses.
    /// </summary>
    public class CollapsibleDecorator : Decorator
    {
    }
}
