namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    /// <summary>Credentials and progress callback of a fetch, pull or push.</summary>
    public abstract class GitRemoteOptions
    {
        public GitRepositoryCredentials Credentials { get; set; }
        public ProgressHandler ProgressHandler { get; set; }
    }

    public class GitFetchOptions : GitRemoteOptions
    {
        /// <summary>Drops the remote branches that the remote no longer has.</summary>
        public bool Prune { get; set; }
    }

    public class GitPullOptions : GitRemoteOptions
    {
    }

    public class GitPushOptions : GitRemoteOptions
    {
    }
}
