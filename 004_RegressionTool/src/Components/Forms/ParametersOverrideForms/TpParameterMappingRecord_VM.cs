/*
 * Pairs a test case with one of its parameters for display, and builds the stored record from
 * their ID and name.
 */
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TestSuites;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    /// <summary>A test plan parameter's mapping to one parameter of one of the plan's test cases.</summary>
    public class TpParameterMappingRecord_VM : NotifyPropertyChangedHelper
    {
        public TpParameterMappingRecord Model { get; private set; }
        public TestCaseSummary TestCase { get; private set; }
        public TcLaunchParameter Parameter { get; private set; }
        /// <summary>
        /// A test case Login with parameter UserName shows as "Login / UserName".
        /// </summary>
        public string DisplayText { get { return TestCase.Name + " / " + Parameter.Name; } }

        public TpParameterMappingRecord_VM(TestCaseSummary testCase, TcLaunchParameter parameter)
        {
            TestCase = testCase;
            Parameter = parameter;
            // The record is built once, so it keeps the ID and name from construction time.
            Model = new TpParameterMappingRecord(testCase.ID, parameter.Name);
        }
    }
}
