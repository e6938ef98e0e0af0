/*
 * Comparison modes for JMS checks; NONE, value zero, is the default.
 */
namespace RegressionTool.Editors.TestCaseTemplates.JMSTemplates
{
    public enum JMSCompareType
    {
        NONE,
        STATUS,
        BASELINE
    }
}
