namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
    /// <summary>A user name and password kept in the Windows credential store under a target name.</summary>
    public class Credential
    {
        public string UserName { get; private set; }
        public string Password { get; private set; }

        public Credential(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }
    }
}
