// Stand-in for the outside Xceed.Wpf.DataGrid library: a grid column showing the item member FieldName.
namespace Xceed.Wpf.DataGrid
{
    public class Column
    {
        public string FieldName { get; set; }
        public string Title { get; set; }
        /// <summary>Position of the column in its grid.</summary>
        public int Index { get; internal set; }
    }
}
