/*
 * Declares the named child elements of the XPanel user control, two enumerations in the ExcelArea
 * namespace, and the contract that tab item content has to meet. The XPanel fields are only
 * declared here and are assigned in the other part of the partial class, so they stay null until
 * that code runs. The interface pairs before-change and after-change property events with a
 * history object and a check for unsaved changes.
 */
namespace XPanels {
    
    
    /// <summary>
    /// The elements that InitializeComponent (XPanel.Layout.cs) builds by hand.
    /// </summary>
    public partial class XPanel : System.Windows.Controls.UserControl, SolmeNex.Core.IWindowCanPopupGlobalChildWindow {
        private bool _contentLoaded;
        /// <summary>
        /// These fields are internal rather than private, so any code in the same assembly can
        /// reach the panel's elements, not just XPanel itself.
        /// </summary>
        internal System.Windows.Controls.Grid MainGrid;
        internal System.Windows.Controls.TextBlock panelName;
        internal System.Windows.Controls.ProgressBar pbForExportProgress;
        internal System.Windows.Controls.TextBlock textProgress;
        internal XSpreadSheet.XSpreadSheetCtrl spreadSheet;
        internal System.Windows.Controls.Border shadow;
        internal XPanels.Controls.RingProgressBar prgRing;
        internal System.Windows.Controls.TextBlock prgBlock;
        internal System.Windows.Controls.GridSplitter grSplitter;
        internal XPanels.Controls.CollapsibleRowDefinition splitExt;
        internal XPanels.Controls.CollapsibleDecorator extendedGridDecorator;
        internal XPanels.Controls.TabControl.IDETabs tabControl;
        internal System.Windows.Controls.TabControl tabs_1;
        internal System.Windows.Controls.TabItem Ext;
        internal System.Windows.Controls.TabItem DB;
        internal System.Windows.Controls.TabItem Prof;
        internal System.Windows.Controls.StackPanel extensionList;
        internal System.Windows.Controls.StackPanel profilesList;
        internal XPanels.Controls.DBListTables dBListTables1;
        internal System.Windows.Controls.TextBox tb_extPreview;
        internal System.Windows.Controls.Border NeedFix;
    }
}

namespace XPanels.Controls.ExcelArea {
    
    
    /// <summary>
    /// No values are given, so NEW is 0 and OLD is 1, and an unset PriorityForOpen therefore means
    /// NEW.
    /// </summary>
    public enum PriorityForOpen {
        
        NEW,
        
        OLD,
    }
    
    /// <summary>
    /// ALL is 0, so a default ExportType means ALL rather than EXTENSION or PROFILE.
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
        /// The history is typed as object, so each implementer picks its own representation and
        /// callers must cast it.
        /// </summary>
        object changesHistory {
            get;
            set;
        }
        
        bool IsContentChanged();
    }
}
