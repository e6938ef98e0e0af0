namespace XPanels {
    
    
    public partial class XPanel : System.Windows.Controls.UserControl, SolmeNex.Core.IWindowCanPopupGlobalChildWindow, System.Windows.Markup.IComponentConnector {
    }
}

namespace XPanels.Controls.ExcelArea {
    
    
    /// <summary>
    /// Chooses whether the export opens a new workbook or an existing one.
    /// </summary>
    public enum PriorityForOpen {
        
        NEW,
        
        OLD,
    }
    
    /// <summary>
    /// Selects which panel data goes to the spreadsheet: everything, only extensions, or only
    /// profiles.
    /// </summary>
    public enum ExportType {
        
        ALL,
        
        EXTENSION,
        
        PROFILE,
    }
}

namespace XPanels.Controls.TabControl {
    
    /// <summary>
    /// Contents of a TabItem, which holds a object,
    /// should implement IItemContent interface.
    /// </summary>
    public interface IItemContent {
        
        event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
        
        event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Untyped, so implementers decide what history they keep.
        /// </summary>
        object changesHistory {
            get;
            set;
        }
        
        /// <summary>
        /// Reports whether the content has unsaved changes.
        /// </summary>
        bool IsContentChanged();
    }
}
