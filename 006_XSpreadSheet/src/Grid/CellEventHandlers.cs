namespace XSpreadSheet.Grid
{
    public delegate void CellEditHandler(object sender, CellEditEventArgs e);

    public delegate void CellValueChangeHandler(object sender, CellValueChangeEventArgs e);

    public delegate void CellKeyEventHandler(object sender, CellKeyEventArgs e);

    /// <summary>
    /// Single-click handlers take DblClickEventArgs as well, so both click kinds share one argument
    /// type.
    /// </summary>
    public delegate void ClickHandler(object sender, DblClickEventArgs e);

    public delegate void DblClickHandler(object sender, DblClickEventArgs e);

    public delegate void FocusPointChangeHandler(object sender, FocusPointChangeEventArgs e);

    /// <summary>
    /// Tells how a cell edit ended, set by the key that closed the editor.
    /// </summary>
    public enum CellEditResult
    {
        Confirmed = 1   // Enter Key
        , Cancelled = 2 // Esc key 
    }

    public delegate void RightMouseDownHandler(object sender, CellEditEventArgs e);

    /// <summary>
    /// Selects which coordinate of an SPoint is meant.
    /// </summary>
    public enum SPointInfo
    {
        /// <summary>
        /// Column
        /// </summary>
        column
        /// <summary>
        /// Row
        /// </summary>
        , row
    }

    /// <summary>
    /// Sort state of a column
    /// </summary>
    public enum SortColumnState
    {
	
        /// <summary>
        /// No sort order is set.
        /// </summary>
        Initial = 0

        /// <summary>
        /// Descending order
        /// </summary>
        , DESC = 1

        /// <summary>
        /// Ascending order
        /// </summary>
        , ASC = 2

        /// <summary>
        /// Undefined state.
        /// </summary>
        , Undefined = 0x0010

        /// <summary>
        /// Another name of Initial.
        /// </summary>
        , NotSorted = Initial
    }

    /// <summary>
    /// Raised when a column's sort state changes.
    /// </summary>
    public delegate void SortHandler(object sender, SortEventArgs e);

    /// <summary>
    /// Raised when the visible cell range changes.
    /// </summary>
    public delegate void ViewportChangeHandler (object sender, ViewportChangeEventArgs e);
}
