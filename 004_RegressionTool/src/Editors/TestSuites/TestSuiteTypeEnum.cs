/*
 * Three test suite kinds; TestSuite, value zero, is the default.
 */
namespace RegressionTool.Editors.TestSuites
{
    public enum TestSuiteTypeEnum
    {
        TestSuite,
        TestPlan,
        Shared
    }
}
