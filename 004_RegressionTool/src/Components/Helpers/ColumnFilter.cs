/*
 * Keeps the set of values a column may show and hides every record whose value for that column is
 * not in the set. Constructors fill the set from plain strings, from checked filter items, or from
 * a single value. Values can be added or removed afterwards. IsFiltred asks an IFilterable for its
 * value in the stored column and header, and ApplyFilter uses that result to set each record's
 * visibility.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RegressionTool.Components.Helpers
{
    public class ColumnFilter
    {
        public HashSet<string> FilteredValues { get; private set; } = new HashSet<string>();
        public HeaderItem ColumnHeaderItem { get; private set; } = null;
        public string ColumnName { get; private set; } = string.Empty;

        public ColumnFilter(IEnumerable<string> values, string columnName, HeaderItem headerItem = null)
        {
            if (values != null)
                foreach (string value in values)
                    FilteredValues.Add(value);
            ColumnName = columnName;
            ColumnHeaderItem = headerItem;
        }

        /// <summary>
        /// Only items that are checked and have a non-empty value are added, so unchecked or blank
        /// entries never take part in the filter.
        /// </summary>
        public ColumnFilter(List<ColumnFilterItem> items, string columnName, HeaderItem headerItem = null)
        {
            if (items != null)
                foreach (ColumnFilterItem item in items)
                    if (item.IsChecked && !string.IsNullOrEmpty(item.Value))
                        FilteredValues.Add(item.Value);
            ColumnName = columnName;
            ColumnHeaderItem = headerItem;
        }

        public ColumnFilter(string value, string columnName, HeaderItem headerItem = null)
        {
            FilteredValues.Add(value);
            ColumnName = columnName;
            ColumnHeaderItem = headerItem;
        }


        public void AddFiltredValue(string value)
        {
            FilteredValues.Add(value);
        }

        public void RemoveFiltredValue(string value)
        {
            FilteredValues.Remove(value);
        }

        /// <summary>
        /// A null input is compared as an empty string, so it matches only when an empty string is
        /// one of the filter's values.
        /// </summary>
        public bool IsFiltered(string inputValue)
        {
            return FilteredValues.Any(x => x.Equals(inputValue ?? string.Empty));
        }

        public bool IsFiltred(IFilterable item)
        {
            // The record is asked for its value using this filter's column name and header item,
            // with null treated as an empty string, as in IsFiltered.
            return FilteredValues.Any(x => x.Equals(item.GetFilteredValue(ColumnName, ColumnHeaderItem) ?? string.Empty));
        }

        public bool CompareFilters(ColumnFilter filter)
        {
            // This is a subset test and not a test for equality: it is true when every value here
            // also appears in the other filter. An empty filter therefore matches any other
            // filter.
            if (FilteredValues.All(x => filter.FilteredValues.Any(y => y.Equals(x))))
                return true;
            return false;
        }

        /// <param name="values">Values witch all must be included in the filter</param>
        /// <returns>True if all values given are included in the filter</returns>
        public bool HasAllValues(IEnumerable<string> values)
        {
            // Checks the opposite direction from CompareFilters: every given value must be in this
            // filter. An empty input gives true.
            return values.All(x => FilteredValues.Any(y => y.Equals(x)));
        }

        public void ApplyFilter(IEnumerable<IFilterable> collection)
        {
            // A null collection is ignored; otherwise each record is set to Visible or Collapsed,
            // so records hidden by an earlier filter are shown again if they match.
            if (collection != null)
                foreach (IFilterable x in collection)
                    x.RecordVisibility = IsFiltred(x) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
