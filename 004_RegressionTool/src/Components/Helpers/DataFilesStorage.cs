/*
 * Names the storage location kinds for data files; Artifactory is the only one.
 */
namespace RegressionTool.Components.Helpers
{
    public enum DataFilesStorage
    {
        Artifactory
    }
}
