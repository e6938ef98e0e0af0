namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
    /// <summary>Kind of server a SimpleLoginForm signs in to.</summary>
    public enum ServerType
    {
        Custom,
        JIRA,
        Jenkins,
        Artifactory,
        Bitbucket
    }
}
