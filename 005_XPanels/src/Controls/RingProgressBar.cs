using SolmeNex.Controls;

namespace XPanels.Controls
{
    /// <summary>
    /// The running progress indicator of the panel's waiting block.
    /// </summary>
    public class RingProgressBar : CProgressBar
    {
    }
}
