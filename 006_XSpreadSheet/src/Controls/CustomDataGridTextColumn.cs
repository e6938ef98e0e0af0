/*
 * Shows each text cell as the base column's TextBlock with a hand cursor over it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace XSpreadSheet.Controls
{
    public class CustomDataGridTextColumn : DataGridTextColumn
    {
        public object Owner = null;
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var output = base.GenerateElement(cell, dataItem) as TextBlock;
            output.Cursor = Cursors.Hand;
            return output;
        }
    }
}
