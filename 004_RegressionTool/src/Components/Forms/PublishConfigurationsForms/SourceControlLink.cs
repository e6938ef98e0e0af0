/*
 * Holds a Git repository location (URL, branch, path in the repository, target branch and
 * credentials) and turns it into browse URLs or a JSON object. It is built either from plain
 * values or from a JSON object in one of two shapes: one with "url", "repositoryOwner" and
 * "repository" that are joined into the URL and marked legacy, or one with "repositoryUrl".
 * BuildLinkObject always writes the "repositoryUrl" shape, so a legacy object written back out
 * uses the newer format. Link and GetSCMLink each normalize the path the same way before joining
 * it to the URL.
 */
using Newtonsoft.Json.Linq;
using RegressionTool.PRIVARARegressionTool.Utilities;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
    public class SourceControlLink : ISourceControlLink, IExternalLink
    {
        /// <summary>
        /// Backslashes become slashes first, so mixed separators collapse together too. Example:
        /// "\tests\\suite\" becomes "/tests//suite/", then "/tests/suite/", then "tests/suite",
        /// giving Url + "/src/" + BranchName + "/tests/suite".
        /// </summary>
        public string Link { get {
                string linkPathInRepoFolder = PathInRepository.Replace("\\", "/");
                linkPathInRepoFolder = Regex.Replace(linkPathInRepoFolder, @"\/{2,}", "/");
                // remove the start slash.
                linkPathInRepoFolder = linkPathInRepoFolder.StartsWith("/") ? linkPathInRepoFolder.Substring(1) : linkPathInRepoFolder;
                //  remove the end slash.
                linkPathInRepoFolder = linkPathInRepoFolder.EndsWith("/") ? linkPathInRepoFolder.Substring(0, linkPathInRepoFolder.Length - 1) : linkPathInRepoFolder;


                return Url + "/src/" + BranchName + "/" + linkPathInRepoFolder ;
           
            }  }
        public SourceControl Type { get { return SourceControl.Git; } }
        public string DisplayText { get { return "Source Control Link"; ; } }

        public string Url { get; private set; } = string.Empty;
        public string BranchName { get; private set; } = string.Empty;
        public string TargetBranch { get; set; } = string.Empty;
        public string PathInRepository { get; private set; } = string.Empty;
        public string User { get;  } = string.Empty;
        public string EncryptedPassword { get; } = string.Empty;


        /// <summary>
        /// indicates the link was read from the old link format.
        /// </summary>
        public bool IsLegacy { get; private set; } = false;

        /// <summary>
        /// Values are stored as given; Link, BuildLinkObject and GetSCMLink call Replace on
        /// PathInRepository, so it must not be null.
        /// </summary>
        public SourceControlLink(string repositoryUrl, string branchName, string pathInRepository, string targetBranch, string userName, string encryptedPassword)
        {
            this.Url = repositoryUrl;
            this.BranchName = branchName;
            this.PathInRepository = pathInRepository;
            this.TargetBranch = targetBranch;
            this.User = userName;
            this.EncryptedPassword = encryptedPassword;
        }

        public SourceControlLink(JObject scmLinkObject)
        {
            Ensure.ArgumentNotNull(scmLinkObject, nameof(scmLinkObject));

            if (scmLinkObject["url"] != null)
            {
                // old link.
                var baseUrl = ((string)scmLinkObject["url"]) ?? string.Empty;
                var owner = ((string)scmLinkObject["repositoryOwner"]) ?? string.Empty;
                var repositoryName = ((string)scmLinkObject["repository"]) ?? string.Empty;
                this.Url = baseUrl + "/" + owner + "/" + repositoryName + "/";
                this.IsLegacy = true;
            }
            else
            {
                this.Url = ((string)scmLinkObject["repositoryUrl"]) ?? string.Empty;
            }


                // These keys are shared by both shapes; a missing key becomes an empty string.
                this.PathInRepository = ((string)scmLinkObject["path"]) ?? string.Empty;
                this.TargetBranch = ((string)scmLinkObject["targetBranch"]) ?? string.Empty;

                this.BranchName = ((string)scmLinkObject["branch"]) ?? string.Empty;

            
            this.User = ((string)scmLinkObject["user"] ?? string.Empty);
            this.EncryptedPassword = (string)scmLinkObject["password"] ?? string.Empty;
        }

        /// <summary>
        /// Type is written as "Git". The path gets the same slash normalization as Link, but its
        /// leading and trailing slashes are kept.
        /// </summary>
        public JObject BuildLinkObject()
        {
            JObject scmLinkObject = new JObject();
            scmLinkObject.Add("type", this.Type.ToString());
            scmLinkObject.Add("repositoryUrl", this.Url);
            scmLinkObject.Add("branch", this.BranchName);
            string linkPathInRepoFolder = PathInRepository.Replace("\\", "/");
            linkPathInRepoFolder = Regex.Replace(linkPathInRepoFolder, @"\/{2,}", "/");
            scmLinkObject.Add("path", linkPathInRepoFolder);
            scmLinkObject.Add("targetBranch", TargetBranch);

            
            // The user is written only together with a non-empty password, so a user without a
            // password is not written.
            if (!string.IsNullOrEmpty(EncryptedPassword))
            {
                scmLinkObject.Add("user", this.User);
                scmLinkObject.Add("password", EncryptedPassword);
            }

            return scmLinkObject;
        }

        public string GetSCMLink(string testCaseName)
        {
            string linkPathInRepoFolder = PathInRepository.Replace("\\", "/");
            linkPathInRepoFolder = Regex.Replace(linkPathInRepoFolder, @"\/{2,}", "/");
            // ensure the start slash.
            linkPathInRepoFolder = linkPathInRepoFolder.StartsWith("/") ? linkPathInRepoFolder :  "/" +  linkPathInRepoFolder;
            //  remove the end slash.
            linkPathInRepoFolder = linkPathInRepoFolder.EndsWith("/") ? linkPathInRepoFolder.Substring(0, linkPathInRepoFolder.Length - 1) : linkPathInRepoFolder;

            // A non-empty TargetBranch wins; for example, BranchName "dev" with TargetBranch
            // "main" links into "main".
            string branchForEnd = string.IsNullOrEmpty(this.TargetBranch) ? this.BranchName :this.TargetBranch;

            // The path was given a leading slash above, so it joins the branch with no extra
            // separator before the fixed folder and the "<testCaseName>.cfg" file name.
            return Url + "/src/" + branchForEnd + linkPathInRepoFolder + @"/estar/tpe/dynamic/msgcenter/auto_tester/testcaseinfo/" + testCaseName + ".cfg";
         }
    }
}
