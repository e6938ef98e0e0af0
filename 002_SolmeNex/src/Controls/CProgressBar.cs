using System.Windows.Controls;

namespace SolmeNex.Controls
{
    /// <summary>The busy indicator shown while data loads: a running progress bar.</summary>
    public class CProgressBar : ProgressBar
    {
        public CProgressBar()
        {
            IsIndeterminate = true;
            MinHeight = 4;
        }
    }
}
