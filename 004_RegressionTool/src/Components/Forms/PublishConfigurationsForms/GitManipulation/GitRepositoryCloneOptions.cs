/*
 * Carries the optional credentials and progress callback handed to a clone operation.
 */
namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    public class GitRepositoryCloneOptions
    {
        public GitRepositoryCredentials Credentials { get; set; }

        public ProgressHandler ProgressHandler { get; set; }
    }
}
