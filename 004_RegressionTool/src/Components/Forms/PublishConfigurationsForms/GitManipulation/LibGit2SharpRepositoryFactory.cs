/*
 * Git-library implementation of the repository factory: cloning goes to
 * LibGit2SharpRepository.Clone with the same arguments, and opening wraps the given directory in a
 * new LibGit2SharpRepository.
 */
namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    internal class LibGit2SharpRepositoryFactory : GitRepositoryFactory
    {
        public override IGitRepository Clone(string sourceUrl, string workDirPath, GitRepositoryCloneOptions options)
        {
            return LibGit2SharpRepository.Clone(sourceUrl, workDirPath, options);
        }

        public override IGitRepository Open(string repoDirPath)
        {
            return new LibGit2SharpRepository(repoDirPath);
        }
    }
}
