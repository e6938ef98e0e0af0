/*
 * Declares three event handler delegate signatures: click and synchro-changes use their own
 * argument types, while redraw uses WPF routed event arguments.
 */
using System.Windows;
using System.Windows.Controls;

namespace CanvasLib.Objects
{
    public delegate  void DrawAreaClickHandler(object sender, DrawAreaClickEventArgs e);
    public delegate void RedrawHandler(object sender, RoutedEventArgs e);
    public delegate void SynchroChangesHandler(object sender, SynchroChangesEventArgs e);
}
