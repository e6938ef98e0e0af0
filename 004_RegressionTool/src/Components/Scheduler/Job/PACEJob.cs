namespace RegressionTool.Components.Scheduler.Job
{
    /// <summary>A job of the region's process scheduler that test plans can be attached to.</summary>
    public class PACEJob
    {
        public string Instance { get; private set; }
        public string Name { get; private set; }

        public PACEJob(string instance, string name)
        {
            Instance = instance;
            Name = name;
        }
    }
}
