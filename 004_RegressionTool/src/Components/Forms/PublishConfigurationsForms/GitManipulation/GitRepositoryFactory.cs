/*
 * Abstract entry point for getting an IGitRepository, either by cloning a remote or opening an
 * existing local directory.
 */
namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    internal abstract class GitRepositoryFactory
    {
        public abstract IGitRepository Clone(string sourceUrl, string workDirPath, GitRepositoryCloneOptions options);

        public abstract IGitRepository Open(string repoDirPath);
    }
}
