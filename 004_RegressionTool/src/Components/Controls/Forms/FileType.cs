namespace RegressionTool.Components.Controls.Forms
{
    /// <summary>Static: a local file shipped with the test case. Dynamic: a file named in the region, fetched at run time.</summary>
    public enum FileType
    {
        Static,
        Dynamic
    }
}
