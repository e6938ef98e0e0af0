using Newtonsoft.Json.Linq;

namespace RegressionTool.Components.Helpers
{
    /// <summary>A component of a JIRA project as listed by /rest/api/2/project/{key}/components.</summary>
    public class JiraComponent
    {
        public string Id { get; private set; }

        public JiraComponent(JObject component)
        {
            Id = (string)component["id"];
        }
    }
}
