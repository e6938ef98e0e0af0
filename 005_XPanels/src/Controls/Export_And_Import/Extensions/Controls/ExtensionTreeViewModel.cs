namespace XPanels.Controls.Export_And_Import.Extensions.Controls
{
    /// <summary>
    /// A top-level (category) node of the migration tree.
    /// </summary>
    public class ExtensionTreeViewModel
    {
        public ExtItem child { get; }

        public ExtensionTreeViewModel(ExtItem child)
        {
            this.child = child;
        }
    }
}
