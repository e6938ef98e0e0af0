namespace RegressionTool
{
    /// <summary>The kinds of new test case the designer offers; the ribbon items carry these names.</summary>
    public enum TestCaseType
    {
        Templated,
        Performance,
        PerformanceMC,
        PY_Template,
        EBSHoldings,
        JMSOutbound
    }
}
