using System.Net;
using RegressionTool.Components.Forms.PublishConfigurationsForms;

namespace RegressionTool.Components.Helpers
{
    /// <summary>The JIRA calls that JIRARestApiHelper lets another implementation make.</summary>
    public interface IJIRARestApiHelper
    {
        void SetReleaseNoteForTestPlan(IUser user, string issue, string releaseNote, CookieContainer cookies = null);
    }

    /// <summary>The default implementation: the REST calls of JIRARestApiHelper.</summary>
    public class JIRAHelperWrapper : IJIRARestApiHelper
    {
        public void SetReleaseNoteForTestPlan(IUser user, string issue, string releaseNote, CookieContainer cookies = null)
        {
            JIRARestApiHelper.SetReleaseNoteForTestPlanDefault(user, issue, releaseNote, cookies);
        }
    }
}
