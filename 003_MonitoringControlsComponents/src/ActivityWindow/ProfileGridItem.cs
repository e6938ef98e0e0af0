namespace MonitoringControls.Components.ActivityWindow
{
    /// <summary>
    /// A profile file of the server's profile folder.
    /// </summary>
    public class ProfileGridItem
    {
        public string Name { get; set; }
        public string Folder { get; set; }
    }
}
