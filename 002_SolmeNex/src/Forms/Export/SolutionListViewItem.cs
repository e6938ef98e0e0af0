namespace SolmeNex.Forms.Export
{
    /// <summary>A solution offered by the export form; the checked ones are exported.</summary>
    public class SolutionListViewItem
    {
        /// <summary>File name of the solution in the solutions cache, e.g. "wf1.ejmsln".</summary>
        public string FileName { get; set; }
        public bool IsChecked { get; set; }
    }
}
