namespace RegressionTool.Editors.DISTestCase
{
    /// <summary>The service an extract request goes to; its number is what test case definitions store.</summary>
    public enum ServiceType
    {
        MessageCenter,
        ExtractService
    }
}
