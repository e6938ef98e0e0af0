/*
 * Delegate types for script bar and script editor gasket events, passing the gasket and routed
 * arguments.
 */
using System.Windows.Controls;
using System.Windows;

namespace CanvasLib.Controls.ScriptBar
{
    public delegate void ScriptBarGasketEvent(ScriptBarGasket sender, RoutedEventArgs e);
    public delegate void ScriptGasketEvent(ScriptEditorGasket sender, RoutedEventArgs e);

}
