/*
 * Test case categories, each with a Description label; NONE's label is empty.
 */
using System.ComponentModel;

namespace RegressionTool.Editors.TestSuites
{
    public enum TestCaseCategory
    {
        [Description("")]
        NONE,
        [Description("Functional")]
        Functional,
        [Description("Performance")]
        Performance
    }
}
