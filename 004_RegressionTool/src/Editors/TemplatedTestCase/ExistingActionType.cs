namespace RegressionTool.Editors.TemplatedTestCase
{
    /// <summary>
    /// A subset of GenerateActionType with matching names in the same order.
    /// </summary>
    public enum ExistingActionType
    {
        // system actions in a listing
        Delete,
        AccountingSetup,
        Load,
        AccountingProcessing,
        Extract,
        CustomWorkflow
    }
}
