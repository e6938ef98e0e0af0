using XSpreadSheet.Controls;

namespace XPanels.Controls
{
    /// <summary>
    /// The editor plug-in of the panel grids; they name no custom editor, so cells are edited with
    /// the grid's own text box.
    /// </summary>
    public class CellEditorPlugin : CellEditorBase
    {
    }
}
