namespace RegressionTool.Components.Helpers
{
    /// <summary>Filter state of the column menu (ColumnMenuView), which is not tied to a grid header.</summary>
    public class SimpleColumnFilter_VM : ColumnFilterModel
    {
    }
}
