/*
 * Lays out a caption on the left, a check button and a cross button on the right, and a text box
 * filling the space between them. Its three events pass handler registration straight to the inner
 * buttons and text box, so the sender a handler receives is that button or box, not the bar.
 */
using System.Windows.Controls;

namespace RegressionTool.Components.Controls
{
    /// <summary>A caption, a one-line text box and its apply and close buttons, as above a spreadsheet, for the text of the rows being copied.</summary>
    public class FormulaBar : DockPanel
    {
        public TextBlock FormulaTextBlock { get; } = new TextBlock { Margin = new System.Windows.Thickness(2), VerticalAlignment = System.Windows.VerticalAlignment.Center };
        public TextBox FormulaTextBox { get; } = new TextBox { Margin = new System.Windows.Thickness(2) };
        private readonly Button checkButton = new Button { Content = "\u2713", Margin = new System.Windows.Thickness(2) }, closeBarButton = new Button { Content = "\u2715", Margin = new System.Windows.Thickness(2) };

        public event System.Windows.RoutedEventHandler FB_Check_Click { add { checkButton.Click += value; } remove { checkButton.Click -= value; } }
        public event System.Windows.RoutedEventHandler FB_CloseBar_Click { add { closeBarButton.Click += value; } remove { closeBarButton.Click -= value; } }
        public event TextChangedEventHandler FB_TextBox_TextChanged { add { FormulaTextBox.TextChanged += value; } remove { FormulaTextBox.TextChanged -= value; } }

        public FormulaBar()
        {
            // A DockPanel places children in the order they are added and, with LastChildFill on
            // by default, stretches the last one; so the text box is added last to fill the
            // middle, and the close button, docked right before the check button, ends up
            // rightmost.
            SetDock(FormulaTextBlock, Dock.Left);
            SetDock(closeBarButton, Dock.Right);
            SetDock(checkButton, Dock.Right);
            Children.Add(FormulaTextBlock);
            Children.Add(closeBarButton);
            Children.Add(checkButton);
            Children.Add(FormulaTextBox);
        }
    }
}
