namespace RegressionTool.Editors.TestCaseTemplates.JMSTemplates
{
    // this represents the service/server to interact with
    public enum JMSServiceType
    {
        /// <summary>
        /// Default value is MC, the first member.
        /// </summary>
        MC,
        MC2
    }
}
