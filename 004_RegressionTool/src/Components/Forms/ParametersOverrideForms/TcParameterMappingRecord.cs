namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    /// <summary>Where a test case parameter goes: a parameter of one step of the test case.</summary>
    public class TcParameterMappingRecord
    {
        public string Step { get; private set; }
        public string ParameterName { get; private set; }

        public TcParameterMappingRecord(string step, string parameterName)
        {
            Step = step;
            ParameterName = parameterName;
        }
    }
}
