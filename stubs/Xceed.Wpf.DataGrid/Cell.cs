// Stand-in for the outside Xceed.Wpf.DataGrid library: one cell of a row, a text box bound to the
// item's member named by its column; it is read-only until BeginEdit.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class Cell : ContentControl
    {
        private readonly TextBox _box;

        public Cell(Column column, object item)
        {
            _box = new TextBox { IsReadOnly = true, MinWidth = 80, BorderThickness = new Thickness(0, 0, 1, 1) };
            _box.SetBinding(TextBox.TextProperty, new Binding(column.FieldName) { Source = item, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.Explicit });
            _box.MouseDoubleClick += (s, e) => BeginEdit();
            _box.LostKeyboardFocus += (s, e) => EndEdit();
            Content = _box;
        }

        public bool IsBeingEdited => !_box.IsReadOnly;

        public void BeginEdit()
        {
            _box.IsReadOnly = false;
            _box.Focus();
            _box.SelectAll();
        }

        public void EndEdit()
        {
            if (!IsBeingEdited) return;
            _box.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            _box.IsReadOnly = true;
        }
    }
}
