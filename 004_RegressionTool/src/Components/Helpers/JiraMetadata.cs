using Newtonsoft.Json.Linq;

namespace RegressionTool.Components.Helpers
{
    /// <summary>The answer of /rest/api/2/issue/createmeta: the projects and issue types an issue can be created in.</summary>
    public class JiraMetadata
    {
        public JArray Projects { get; private set; }

        public JiraMetadata(JObject metadata)
        {
            Projects = (JArray)metadata["projects"];
        }
    }
}
