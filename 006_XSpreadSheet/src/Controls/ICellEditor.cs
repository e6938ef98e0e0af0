/*
 * Declares one read-write flag for cell editors to implement.
 */
namespace XSpreadSheet.Controls {
    public interface ICellEditor {
        bool IsAutoWidthByContentEnabled { get; set; }
    }
}
