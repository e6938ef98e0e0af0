namespace RegressionTool
{
    /// <summary>A global element of a web service's schema.</summary>
    public class GlobalElement
    {
    }
}
