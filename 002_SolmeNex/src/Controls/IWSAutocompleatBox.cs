using System.Windows.Controls;

namespace SolmeNex.Controls
{
    /// <summary>An editable combo box that finds its items as the user types (items are IWSAutocompleatBoxItem or strings).</summary>
    public class IWSAutocompleatBox : ComboBox
    {
        public IWSAutocompleatBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = true;
            StaysOpenOnEdit = true;
        }
    }
}
