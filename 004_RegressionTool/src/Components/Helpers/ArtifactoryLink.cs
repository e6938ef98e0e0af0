/*
 * Describes a link to a folder in an Artifactory repository and can recreate that link from JSON
 * or save it back. ArtifactoryUser adds repository listing to User, passing its server URL and
 * authorization to the REST helper. An ArtifactoryLink is built either from such a user plus a
 * repository and path, or from a JSON object. BuildLinkObject writes the same keys that the JSON
 * constructor reads, so a link can be stored and loaded again.
 */
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.PublishConfigurationsForms;

namespace RegressionTool.Components.Helpers
{
    public class ArtifactoryUser : User
    {
        public ArtifactoryUser(string name, System.DateTime date) : base(name, date)
        {
        }

        public ArtifactoryUser(string serverUrl, string name, string password) : base(serverUrl, name, password) { }

        /// <summary>
        /// Forwards the inherited ServerURL and Authorization to the REST helper; the optional
        /// cookie container is passed through unchanged and may be null.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetAllRepositories(System.Net.CookieContainer cookies = null)
        {
            return ArtifactoryRestApiHelper.GetAvailableRepositories(ServerURL, Authorization, cookies);
        }
    }

    public class ArtifactoryLink : IDataFilesStorageLink, IExternalLink
    {
        public string Url { get; private set; } = string.Empty;
        public string User { get; } = string.Empty;
        public string EncryptedPassword { get; } = string.Empty;
        public string RepositoryName { get; private set; } = string.Empty;
        public string PathInRepository { get; private set; } = string.Empty;

        public string Link
        {
            get
            {
                string path = PathInRepository.Replace("\\", "/");
                path = path.StartsWith("/") ? path.Substring(1) : path;
                path = path.EndsWith("/") ? path.Substring(0, path.Length - 1) : path;
                return Url + "/" + RepositoryName + "/" + path + "/";
            }
        }
        public string DisplayText { get => "Artifactory Link"; }
        public DataFilesStorage Type { get => DataFilesStorage.Artifactory; }


        public ArtifactoryLink(ArtifactoryUser user, string repositoryName, string pathInRepository)
        {
            Url = user.ServerURL;
            RepositoryName = repositoryName;
            PathInRepository = pathInRepository;
            User = user.Name;
            EncryptedPassword = user.EncryptedPassword;
        }

        /// <summary>
        /// Reads the keys written by BuildLinkObject; a key that is absent or null becomes an empty
        /// string, so a link saved without credentials loads with an empty User and
        /// EncryptedPassword.
        /// </summary>
        public ArtifactoryLink(JObject linkObject)
        {
            Url = (string)linkObject["url"] ?? string.Empty;
            RepositoryName = (string)linkObject["repository"] ?? string.Empty;
            PathInRepository = (string)linkObject["path"] ?? string.Empty;
            User = (string)linkObject["user"] ?? string.Empty;
            EncryptedPassword = (string)linkObject["password"] ?? string.Empty;
        }

        public JObject BuildLinkObject()
        {
            JObject obj = new JObject();
            obj.Add("type", "Artifactory");
            obj.Add("url", Url);
            obj.Add("repository", RepositoryName);
            obj.Add("path", PathInRepository);
            // User and password are written as a pair, and only when an encrypted password exists;
            // otherwise the user name is not saved either.
            if (!string.IsNullOrEmpty(EncryptedPassword))
            {
                obj.Add("user", User);
                obj.Add("password", EncryptedPassword);
            }
            return obj;
        }
    }
}
