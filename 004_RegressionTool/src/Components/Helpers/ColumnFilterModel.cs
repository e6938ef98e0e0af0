/*
 * Keeps the filter state of one data grid column. FilterItems holds each offered value, and every
 * change of SearchedText recomputes each item's IsVisible with a case-insensitive substring test.
 * AddFilterItem applies the same test, so new items match the current search. BuildColumnFilter
 * packs the items with the header text and the column's tag into a ColumnFilter; hidden items keep
 * their checked state and still count as checked.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace RegressionTool.Components.Helpers
{
    /// <summary>
    /// State of the filter panel of one grid column: the values offered, which are checked, and the
    /// searched text that narrows the list shown.
    /// </summary>
    public class ColumnFilterModel : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Never null: the setter turns null into an empty string.
        /// </summary>
        private string searchedText = string.Empty;

        /// <summary>
        /// Null when built with the parameterless constructor, and then GetColumnHeader and
        /// GetHeaderItem return null.
        /// </summary>
        public DataGridColumnHeader Header { get; private set; }
        public ObservableCollection<ColumnFilterItem> FilterItems { get; } = new ObservableCollection<ColumnFilterItem>();

        public string SearchedText
        {
            get { return searchedText; }
            set
            {
                // For example, searching "ab" leaves "xABy" visible and hides "xy".
                searchedText = value ?? string.Empty;
                foreach (var item in FilterItems)
                    item.IsVisible = IsSearched(item.Value);
                NotifyPropertyChanged("SearchedText");
            }
        }

        public ColumnFilterModel() { }

        public ColumnFilterModel(DataGridColumnHeader header)
        {
            Header = header;
        }

        private bool IsSearched(string value)
        {
            // An empty search shows every value; a null value is tested as an empty string.
            return searchedText.Length == 0 || (value ?? string.Empty).IndexOf(searchedText, System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>Adds a value; with <paramref name="first"/> it goes to the top of the list.</summary>
        public void AddFilterItem(string value, bool isChecked, bool first, int order = -1)
        {
            // Visibility is set at add time, so items added while a search is active follow it.
            var item = new ColumnFilterItem(value, isChecked, order) { IsVisible = IsSearched(value) };
            if (first)
                FilterItems.Insert(0, item);
            else
                FilterItems.Add(item);
        }

        public void ClearItems()
        {
            FilterItems.Clear();
        }

        public string GetColumnHeader()
        {
            return Header?.Content?.ToString();
        }

        public HeaderItem GetHeaderItem()
        {
            return Header?.Column?.GetValue(DataGridHelper.Tag) as HeaderItem;
        }

        public List<string> GetCheckedValues()
        {
            // Includes checked items that the search currently hides.
            return FilterItems.Where(x => x.IsChecked).Select(x => x.Value).ToList();
        }

        public bool IsAllValuesChecked()
        {
            // An empty list counts as all checked, since All is true on an empty sequence.
            return FilterItems.All(x => x.IsChecked);
        }

        public ColumnFilter BuildColumnFilter()
        {
            // Passes a copy of the list, so later changes to FilterItems do not reach the built
            // filter.
            return new ColumnFilter(FilterItems.ToList(), GetColumnHeader(), GetHeaderItem());
        }
    }
}
