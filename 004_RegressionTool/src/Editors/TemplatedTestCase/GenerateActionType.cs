/*
 * Lists the system actions a generated test scenario can contain.
 */
namespace RegressionTool.Editors.TemplatedTestCase
{
    public enum GenerateActionType
    {
        // system actions in a test scenario
        Delete,
        AccountingSetup,
        Load,
        AccountingProcessing,
        Extract,
        ExtractCM,
        Zip,
        UnZip,
        Copy,
        SQL,
        MessageStream,
        STAREvent,
        CustomWorkflow
    }
}
