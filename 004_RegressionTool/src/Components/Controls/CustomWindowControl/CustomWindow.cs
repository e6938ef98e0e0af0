using System.Windows;

namespace RegressionTool.Components.Controls.CustomWindowControl
{
    /// <summary>The window that hosts the tool's dialogs and forms.</summary>
    public class CustomWindow : Window
    {
    }
}
