using Xceed.Wpf.Toolkit;

namespace RegressionTool.Components.Controls
{
    /// <summary>The date and time box of the scheduler forms.</summary>
    public class CustomDateTimeUpDown : DateTimeUpDown
    {
    }
}
