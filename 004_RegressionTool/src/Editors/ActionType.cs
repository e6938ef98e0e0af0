using System;

namespace RegressionTool.Editors
{
    /// <summary>What a legacy test case's workflow step does; saved by name in the definition.</summary>
    public enum ActionType
    {
        Delete,
        Load,
        Extract,
        CustomWorkflow,
        Compare
    }

    public static class ActionTypeConverter
    {
        /// <summary>Reads a saved action type name; a name no member has gives CustomWorkflow.</summary>
        public static ActionType GetActionType(string name)
        {
            return Enum.TryParse(name, out ActionType actionType) ? actionType : ActionType.CustomWorkflow;
        }
    }
}
