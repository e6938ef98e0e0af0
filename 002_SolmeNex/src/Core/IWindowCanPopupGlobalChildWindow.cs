namespace SolmeNex.Core
{
    /// <summary>A window that hosts the in-window popups of PopupGlobalChildWindow.</summary>
    public interface IWindowCanPopupGlobalChildWindow
    {
        string GetWindowUID();

        /// <summary>Puts the popup into the window; false when the window cannot take it.</summary>
        bool AddPopupChildWindow(PopupChildWindow popupChildWindow);
    }
}
