namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
    /// <summary>What a published test is: its info file lies in testcaseinfo, testsuitesinfo or testplandefs.</summary>
    public enum TestEntityType
    {
        TestCase,
        TestSuite,
        TestPlan
    }
}
