using Newtonsoft.Json.Linq;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
    /// <summary>A link from a test to an outside system, saved in the test's definition as JSON.</summary>
    public interface IExternalLink
    {
        JObject BuildLinkObject();
    }
}
