namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
    /// <summary>A signed-in user of a server: where it is and the Authorization header to send.</summary>
    public interface IUser
    {
        string ServerURL { get; }
        string Authorization { get; }
    }
}
