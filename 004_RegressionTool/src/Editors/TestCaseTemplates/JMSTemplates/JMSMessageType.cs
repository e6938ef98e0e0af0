/*
 * Three JMS message kinds; RTR, value zero, is the default.
 */
namespace RegressionTool.Editors.TestCaseTemplates.JMSTemplates
{
    public enum JMSMessageType
    {
        RTR,
        EML_WTI,
        Message
    }
}
