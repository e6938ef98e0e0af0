using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SolmeNex.Controls
{
    /// <summary>
    /// An editable combo box whose items are loaded in the background: ShowProgress marks the box busy
    /// until HideProgress or SetItems; typing filters the items the drop-down offers.
    /// </summary>
    public class LookupComboBox : ComboBox
    {
        private List<string> _items = new List<string>();

        public LookupComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
            AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new TextChangedEventHandler((s, e) => Filter()));
        }

        public void SetItems(IEnumerable<string> items)
        {
            _items = new List<string>(items);
            HideProgress();
            Filter();
        }

        public void ShowProgress()
        {
            IsEnabled = false;
            Cursor = System.Windows.Input.Cursors.Wait;
        }

        public void HideProgress()
        {
            IsEnabled = true;
            Cursor = null;
        }

        private void Filter()
        {
            string text = Text ?? "";
            if (SelectedItem as string == text) return;
            ItemsSource = _items.FindAll(i => i.IndexOf(text, System.StringComparison.OrdinalIgnoreCase) >= 0);
            if (IsKeyboardFocusWithin && HasItems) IsDropDownOpen = true;
        }
    }
}
