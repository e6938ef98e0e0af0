using System.Collections.Generic;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    /// <summary>A test case or test plan that can be run with its parameters overridden.</summary>
    public interface IRunnableWithOverrides
    {
        string CurrentName { get; }
        IEnumerable<RunProfileRecord> RunProfiles { get; set; }
        IEnumerable<LaunchParameter> GetLaunchParameters();
        /// <summary>Adds a saved run profile to the info file of the test case or plan.</summary>
        void UpdateInfoFile(string newProfilePath);
    }

    /// <summary>A test case that can be run with its parameters overridden.</summary>
    public interface IRunnableWithOverridesTc : IRunnableWithOverrides
    {
        string TestCaseID { get; }
        TcExternalInterface ExternalInterface { get; }
    }
}
