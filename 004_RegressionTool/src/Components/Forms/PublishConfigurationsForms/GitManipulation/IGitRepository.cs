using System.ComponentModel;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    /// <summary>A local git repository the tool publishes configurations into.</summary>
    public interface IGitRepository : INotifyPropertyChanged
    {
        string Description { get; set; }
        /// <summary>The branch publications go to unless another is chosen.</summary>
        string MainBranch { get; set; }
        string WorkingDirectory { get; }
        /// <summary>The URL of the origin remote.</summary>
        string Url { get; }
        /// <summary>Whether the working directory held a repository when last checked.</summary>
        bool LastIsValidStatus { get; }
        /// <summary>The branches of the origin remote, as fetched last.</summary>
        System.Collections.Generic.IEnumerable<string> RemoteBranches { get; }
        void UpdateIsValidStatus();
    }
}
