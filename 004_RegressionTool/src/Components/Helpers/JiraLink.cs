/*
 * Holds a JIRA issue link and its credentials. Link builds the browser address from the server URL
 * and the issue key. The JObject constructor reads the same url, key and id names that
 * BuildLinkObject writes, so a built object can be read back. The string constructor fills only
 * Url and IssueKey; the other properties keep their empty defaults.
 */
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.PublishConfigurationsForms;

namespace RegressionTool.Components.Helpers
{
    /// <summary>A link from a test to its JIRA issue; Link opens the issue in the browser.</summary>
    public class JiraLink : IExternalLink
    {
        private const string BROWSE = "/browse/";

        public string Url { get; } = string.Empty;
        public string IssueKey { get; } = string.Empty;
        public string IssueId { get; } = string.Empty;
        public string User { get; } = string.Empty;
        public string EncryptedPassword { get; } = string.Empty;

        /// <summary>
        /// A Url of "X" and the key "KEY-1" give "X/browse/KEY-1".
        /// </summary>
        public string Link => Url + BROWSE + IssueKey;
        public string DisplayText => IssueKey;

        public JiraLink(string url, string issueKey, string issueId, string user, string encryptedPassword)
        {
            // Null arguments become empty strings, so no property of a link built this way is
            // null.
            Url = url ?? string.Empty;
            IssueKey = issueKey ?? string.Empty;
            IssueId = issueId ?? string.Empty;
            User = user ?? string.Empty;
            EncryptedPassword = encryptedPassword ?? string.Empty;
        }

        /// <summary>Reads a browser link to the issue, such as https://server/browse/KEY-1.</summary>
        public JiraLink(string link)
        {
            // The last "/browse/" is used. A link without it is kept whole as Url, with an empty
            // key.
            int browse = link.LastIndexOf(BROWSE);
            Url = browse < 0 ? link : link.Substring(0, browse);
            IssueKey = browse < 0 ? string.Empty : link.Substring(browse + BROWSE.Length);
        }

        /// <summary>
        /// A missing user or password in the object becomes an empty string through the main
        /// constructor.
        /// </summary>
        public JiraLink(JObject linkObject)
            : this((string)linkObject["url"], (string)linkObject["key"], (string)linkObject["id"], (string)linkObject["user"], (string)linkObject["password"])
        {
        }

        public JiraLink(JiraLink link) : this(link.Url, link.IssueKey, link.IssueId, link.User, link.EncryptedPassword)
        {
        }

        public JObject BuildLinkObject()
        {
            JObject obj = new JObject { { "type", "JIRA" }, { "url", Url }, { "key", IssueKey }, { "id", IssueId } };
            // Credentials are written only with a password, as the other links do.
            if (!string.IsNullOrEmpty(EncryptedPassword))
            {
                obj.Add("user", User);
                obj.Add("password", EncryptedPassword);
            }
            return obj;
        }
    }
}
