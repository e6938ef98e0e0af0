namespace RegressionTool.Editors.DISTestCase
{
    /// <summary>How a performance extract is requested.</summary>
    public enum RequestType
    {
        REST,
        SOAP,
        ExtractorWorkflow
    }
}
