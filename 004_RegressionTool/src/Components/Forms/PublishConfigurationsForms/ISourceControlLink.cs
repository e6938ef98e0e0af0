namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
    /// <summary>A link to where a test's files are kept in source control.</summary>
    public interface ISourceControlLink : IExternalLink
    {
    }
}
