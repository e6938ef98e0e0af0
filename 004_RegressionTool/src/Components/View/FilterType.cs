namespace RegressionTool.Components.View
{
    /// <summary>Scope of a column filter: none, the rows of the page shown, or every page.</summary>
    public enum FilterType
    {
        None,
        AcrossDataset,
        AcrossAllPages
    }
}
