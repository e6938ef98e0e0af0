namespace RegressionTool.Components.Workbench
{
    /// <summary>Data type of a dataset element; its index in the type list follows this order.</summary>
    public enum DataTypeEnum
    {
        CHARACTER,
        NUMERIC,
        DATE
    }
}
