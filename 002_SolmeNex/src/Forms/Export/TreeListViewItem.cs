using System.Collections.ObjectModel;

namespace SolmeNex.Forms.Export
{
    /// <summary>A file of an export package as the export form shows it: name, kind (extension) and the files under it.</summary>
    public class TreeListViewItem
    {
        public string Name { get; set; }
        public string FileType { get; set; }
        public ObservableCollection<TreeListViewItem> Childs { get; set; }
    }
}
