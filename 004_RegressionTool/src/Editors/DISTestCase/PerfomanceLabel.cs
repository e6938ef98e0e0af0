using RegressionTool.Components.Helpers;

namespace RegressionTool.Editors.DISTestCase
{
    /// <summary>A runs and users pair that can be dropped on performance extracts.</summary>
    public class PerfomanceLabel : NotifyPropertyChangedHelper
    {
        private string _DisplayLabel;

        public int RunsCount { get; set; }
        public int UsersCount { get; set; }

        /// <summary>E.g. "10 runs x 5 users"; empty when neither is set.</summary>
        public string DisplayLabel { get => _DisplayLabel; set { _DisplayLabel = value; NotifyPropertyChanged(nameof(DisplayLabel)); } }

        public PerfomanceLabel(int runsCount, int usersCount)
        {
            RunsCount = runsCount;
            UsersCount = usersCount;
            DisplayLabel = (runsCount == 0 && usersCount == 0) ? string.Empty : $"{runsCount} runs x {usersCount} users";
        }
    }
}
