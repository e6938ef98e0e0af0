using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
    /// <summary>A link to where a test's data files are stored.</summary>
    public interface IDataFilesStorageLink : IExternalLink
    {
        DataFilesStorage Type { get; }
    }
}
