using System.Windows.Forms.Integration;

namespace SolmeNex.Controls
{
    /// <summary>A property grid (the Windows Forms one, hosted) that edits the public properties of SelectedObject.</summary>
    public class CustomPropertyGrid : WindowsFormsHost
    {
        private readonly System.Windows.Forms.PropertyGrid _grid = new System.Windows.Forms.PropertyGrid { ToolbarVisible = false };

        public CustomPropertyGrid()
        {
            Child = _grid;
        }

        public object SelectedObject
        {
            get { return _grid.SelectedObject; }
            set { _grid.SelectedObject = value; }
        }
    }
}
