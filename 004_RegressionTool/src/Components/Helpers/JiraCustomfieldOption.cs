using Newtonsoft.Json.Linq;

namespace RegressionTool.Components.Helpers
{
    /// <summary>The chosen option of a JIRA select custom field.</summary>
    public class JiraCustomfieldOption
    {
        public string Id { get; private set; }
        public string Value { get; private set; }

        public JiraCustomfieldOption(JObject option)
        {
            Id = (string)option["id"];
            Value = (string)option["value"];
        }
    }
}
