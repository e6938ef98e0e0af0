using System.Windows.Controls;

namespace RegressionTool.Components.Controls
{
    /// <summary>A caption and a one-line text box, as above a spreadsheet, for the text of the rows being copied.</summary>
    public class FormulaBar : DockPanel
    {
        public TextBlock FormulaTextBlock { get; } = new TextBlock { Margin = new System.Windows.Thickness(2), VerticalAlignment = System.Windows.VerticalAlignment.Center };
        public TextBox FormulaTextBox { get; } = new TextBox { Margin = new System.Windows.Thickness(2) };

        public FormulaBar()
        {
            SetDock(FormulaTextBlock, Dock.Left);
            Children.Add(FormulaTextBlock);
            Children.Add(FormulaTextBox);
        }
    }
}
