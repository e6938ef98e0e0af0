/*
 * Test suite categories with Description labels; same as TestCaseCategory plus a Regression
 * member.
 */
using System.ComponentModel;

namespace RegressionTool.Editors.TestSuites
{
    public enum TestSuiteCategory
    {
        [Description("")]
        NONE,
        [Description("Functional")]
        Functional,
        [Description("Performance")]
        Performance,
        [Description("Regression")]
        Regression
    }
}
