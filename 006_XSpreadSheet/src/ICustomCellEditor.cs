using System.Windows.Shapes;
using XSpreadSheet.Grid;

namespace XSpreadSheet
{
    /// <summary>
    /// Class for defining the orientation of search buttons. Buttons may be situated on the left or right sides of the input field.
    /// </summary>
    public enum SpreadSheetOrientation{
        /// <summary>
        /// Buttons are situated on the left sides of the input field.
        /// </summary>
        Left = 1,
        /// <summary>
        /// Buttons are situated on the right sides of the input field.
        /// </summary>
        Right = 2,
        /// <summary>
        /// Buttons are not shown.
        /// </summary>
        None = 0,
        /// <summary>
        /// The bars stay where they are.
        /// </summary>
        Vertical = 3,
        /// <summary>
        /// Layouts the panel grids ask for. Like Vertical they leave the bars where they are; as
        /// row number orientation, neither Left nor Right, they show no row numbers.
        /// </summary>
        Horizontal = 4,
        TopDown = 5,
        BottomUp = 6,
    }
    /// <summary>
    /// Contract for a spreadsheet host that offers search, filter and a custom cell editor.
    /// </summary>
    public interface IXSpreadSheetCtrl
    {
        /// <summary>
        /// SpreadSheetCanvas suported by this Spreadsheet.
        /// </summary>
        SpreadSheetCanvas SpreadSheet { get; }
        /// <summary>
        /// Searches next apperance of the text received from the search input field, shifting the focus.
        /// </summary>
        /// <param name="text">Text to be searched.</param>
        void searchNext(string text);

        /// <summary>
        /// Searches previous apperance of the text received from the search input field, shifting the focus.
        /// </summary>
        /// <param name="text">Text to be searched.</param>
        void searchPrevious(string text);

        /// <summary>
        /// Filters view by the text received from the search input field.
        /// </summary>
        /// <param name="text">Text tu use as filer argument.</param>
        void filter(string text);

        /// <summary>
        /// Raised when the settings button is pressed; implementers forward it to their listeners.
        /// </summary>
        void FireSettingsButtonMouseDownListener(object o, System.Windows.RoutedEventArgs e);
        /// <summary>
        /// The cell currently being edited by the custom editor.
        /// </summary>
        SPoint CellEdit_cell { get; set; }
        /// <summary>
        /// Value of the cell when editing started, so a cancel can restore it.
        /// </summary>
        string CellEdit_initial_value { get; set; }

        /// <summary>
        /// Size of the cell the editor is attached to, used to size and place the editor.
        /// </summary>
        double Linked_Cell_width { get; set; }
        double Linked_Cell_height { get; set; }        

        /// <summary>
        /// Trigger to finish the edit activity of a cell (ICell.Text).
        /// </summary>
        /// <param name="text">Text to be applied in the ICell.Text object</param>
        void FinishCustomCellEdit(string text);

        /// <summary>
        /// Closes the active editor.
        /// </summary>
        void CancelCustomCellEdit();

        /// <summary>
        /// Handle the user drags to resize the custom editor.
        /// </summary>
        Polygon ResizeEditorButton { get; }
        
    }
}
