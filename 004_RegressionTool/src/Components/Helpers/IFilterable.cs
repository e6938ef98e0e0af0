using System.Windows;

namespace RegressionTool.Components.Helpers
{
    /// <summary>A grid row that a column filter can show or hide.</summary>
    public interface ISimpleFilterable
    {
        Visibility RecordVisibility { get; set; }
    }

    /// <summary>A grid row that gives the text of its cell in a named column for filtering.</summary>
    public interface IFilterable : ISimpleFilterable
    {
        string GetFilteredValue(string columnName, HeaderItem headerItem);
    }
}
