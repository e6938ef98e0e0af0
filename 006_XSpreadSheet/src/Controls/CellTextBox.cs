/*
 * A CodeBox used as a cell editor through ICellEditor. Its auto-width-by-content flag defaults to
 * true and is only stored here.
 */
#region using

using System.Windows;
using System.Windows.Controls;
using XSpreadSheet;
using CodeBoxControl;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

#endregion

namespace XSpreadSheet.Controls {
    public class CellTextBox : CodeBox, ICellEditor {
        public bool IsAutoWidthByContentEnabled {
            get {
                return _IsAutoWidthEnabled;
            }
            set {
                _IsAutoWidthEnabled = value;
            }
        }

        private bool _IsAutoWidthEnabled = true;
    }
}
