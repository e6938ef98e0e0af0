/*
 * Test case modules, each carrying a Description label; NONE, with an empty label, is the zero
 * default.
 */
using System.ComponentModel;

namespace RegressionTool.Editors.TestSuites
{
    public enum TestCaseModule
    {
        [Description("")]
        NONE,
        [Description("Templated")]
        templated,
        [Description("MC/MC2 Performance")]
        performance_extract,
        [Description("Generic Performance")]
        performance,
        /// <summary>
        /// Shares the label Templated with templated, so mapping a label back to a member cannot
        /// tell them apart.
        /// </summary>
        [Description("Templated")]
        advancedTemplated,
        [Description("EBS")]
        EBS,
        [Description("JMS Outbound")]
        JMS_OUTBOUND,
        [Description("Python Transform")]
        pythonTransform
    }
}
