namespace RegressionTool.Components.Workbench
{
    /// <summary>A dataset or matching editor of the workbench, as the main window's toolbar drives it.</summary>
    public interface WorkbenchWindow
    {
        /// <summary>True for a core definition, which can be saved only under another name.</summary>
        bool IsCore { get; set; }
        void RefreshDataset();
        void RestoreFileOrder();
    }
}
