/*
 * Two extract destination choices; APP_SERVER, value zero, is the default.
 */
namespace RegressionTool.Editors.TestCaseTemplates.JMSTemplates
{
    public enum ExtractDestinationEnum
    {
        APP_SERVER,
        JMS_DESTINATION
    }
}
