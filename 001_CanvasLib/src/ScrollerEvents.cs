/*
 * Handler delegate type for scroll events, carrying the sender and ScrollEventArgs.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CanvasLib
{
    public delegate void ScrollerEventHandler(object sender, ScrollEventArgs e);
}
