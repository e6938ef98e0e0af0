/*
 * Handler delegates for grid row click and row change events, whose argument types come through
 * the static imports.
 */
using System.Windows.Controls;
using static CanvasLib.Editors.GridEditor.GridBoxManager;
using static XSpreadSheet.WS_Control;

namespace CanvasLib
{
    public delegate void GridRowClickHandler(object sender, GridRowClickEventArgs e);
    public delegate void GridRowChangedEventHandler(object sender, GridRowChangedEventArgs e);
}
