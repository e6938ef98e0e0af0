// Stand-in for the outside Xceed.Wpf.DataGrid library: whether a grid selects rows or cells.
namespace Xceed.Wpf.DataGrid
{
    public enum SelectionUnit { Row, Cell }
}
