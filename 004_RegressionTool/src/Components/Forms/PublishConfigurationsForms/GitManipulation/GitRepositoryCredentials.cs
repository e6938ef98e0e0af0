/*
 * Holds a user name and password that are set once in the constructor and read only afterwards,
 * for the credentials callbacks of remote operations.
 */
namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    /// <summary>User name and password for a git remote.</summary>
    public class GitRepositoryCredentials
    {
        public string UserName { get; private set; }
        public string Password { get; private set; }

        public GitRepositoryCredentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }
    }
}
