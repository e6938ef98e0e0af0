using Newtonsoft.Json.Linq;

namespace RegressionTool.Components.Helpers
{
    /// <summary>A JIRA project as listed by /rest/api/2/project.</summary>
    public class JiraProject
    {
        public string Key { get; private set; }

        public JiraProject(JObject project)
        {
            Key = (string)project["key"];
        }
    }
}
