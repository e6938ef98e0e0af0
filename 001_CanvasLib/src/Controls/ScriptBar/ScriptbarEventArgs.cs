/*
 * Routed event arguments for the script bar that carry an IsEditProgress flag, false unless set.
 */
using System.Windows;

namespace CanvasLib.Controls.ScriptBar
{
    public class ScriptbarEventArgs : RoutedEventArgs
    {
        public ScriptbarEventArgs()
            : base()
        {
        }

        public bool IsEditProgress = false;

    }
}
