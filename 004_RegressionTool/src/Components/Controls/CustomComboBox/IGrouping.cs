namespace RegressionTool.Components.Controls.CustomComboBox
{
    /// <summary>An item of a CustomComboBox: the group it is listed under and its texts.</summary>
    public interface IGrouping
    {
        string GroupName { get; }
        string DisplayText { get; }
        string SelectedValueText { get; }
        string ToolTipText { get; }
    }
}
