namespace MonitoringControls.Properties
{
    /// <summary>
    /// Names the assembly of the resources in Resources.resx (the TSR viewer's transformer and sample).
    /// </summary>
    public class Resources
    {
    }
}
