namespace RegressionTool.Components.Controls.Forms
{
    /// <summary>Kind of file on one side of a comparison detail.</summary>
    public enum FileTypeEnum
    {
        Raw,
        TSR,
        Extract
    }
}
