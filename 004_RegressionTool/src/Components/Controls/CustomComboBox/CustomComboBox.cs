/*
 * Lists items that implement IGrouping by their DisplayText, under group headers taken from
 * GroupName. When ItemsSource changes, a GroupName group description is added to the source's
 * default collection view, unless the view cannot group or already has a grouping, which is then
 * kept as it is.
 */
using System.Collections;
using System.Windows.Controls;
using System.Windows.Data;

namespace RegressionTool.Components.Controls.CustomComboBox
{
    /// <summary>
    /// A combo box listing IGrouping items under their group names, each by its display text.
    /// </summary>
    public class CustomComboBox : ComboBox
    {
        public CustomComboBox()
        {
            DisplayMemberPath = nameof(IGrouping.DisplayText);
            GroupStyle.Add(System.Windows.Controls.GroupStyle.Default);
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            // The default view is shared by all controls bound to the same collection, so they see
            // this grouping too.
            var view = newValue != null ? CollectionViewSource.GetDefaultView(newValue) : null;
            if (view != null && view.CanGroup && view.GroupDescriptions.Count == 0)
                view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(IGrouping.GroupName)));
        }
    }
}
