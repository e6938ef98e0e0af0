/*
 * Source control systems a link can name; Git is the only one.
 */
namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
    public enum SourceControl
    {
        Git
    }
}
