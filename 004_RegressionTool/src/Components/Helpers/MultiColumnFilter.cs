using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RegressionTool.Components.Helpers
{
    /// <summary>
    /// The filters set on the columns of one grid, one a column. A row stays visible only when
    /// every filter keeps it.
    /// </summary>
    public class MultiColumnFilter
    {
        private readonly List<ColumnFilter> filters = new List<ColumnFilter>();

        public IEnumerable<ColumnFilter> Filters { get { return filters; } }
        public bool IsEmpty { get { return filters.Count == 0; } }

        public bool ContainsFilter(string columnName)
        {
            return GetColumnFilter(columnName) != null;
        }

        public ColumnFilter GetColumnFilter(string columnName)
        {
            return filters.FirstOrDefault(x => x.ColumnName == columnName);
        }

        /// <summary>Adds the filter; with <paramref name="replace"/> it takes the place of the column's earlier one.</summary>
        public void AddFilter(ColumnFilter filter, bool replace = false)
        {
            if (replace)
                RemoveFilter(filter.ColumnName);
            filters.Add(filter);
        }

        public void RemoveFilter(string columnName)
        {
            filters.RemoveAll(x => x.ColumnName == columnName);
        }

        /// <summary>
        /// A new column's filter narrows the rows still visible; a filter replacing an earlier one
        /// of its column makes every filter run again from all rows.
        /// </summary>
        public void AddAndApplyFilter(ColumnFilter filter, IEnumerable<IFilterable> items, bool replace)
        {
            bool existed = ContainsFilter(filter.ColumnName);
            AddFilter(filter, replace);
            if (existed)
            {
                ReapplyAllFilters(items);
            }
            else if (items != null)
            {
                foreach (var item in items.Where(x => x.RecordVisibility == Visibility.Visible && !filter.IsFiltred(x)))
                    item.RecordVisibility = Visibility.Collapsed;
            }
        }

        public void ReapplyAllFilters(IEnumerable<IFilterable> items)
        {
            if (items == null)
                return;
            foreach (var item in items)
                item.RecordVisibility = filters.All(x => x.IsFiltred(item)) ? Visibility.Visible : Visibility.Collapsed;
        }

        public void RemoveAndReapplyFilters(string columnName, IEnumerable<IFilterable> items)
        {
            RemoveFilter(columnName);
            ReapplyAllFilters(items);
        }

        /// <summary>Drops every filter and shows all rows again.</summary>
        public void ClearFilters(IEnumerable<IFilterable> items = null)
        {
            filters.Clear();
            ReapplyAllFilters(items);
        }

        /// <summary>
        /// The distinct values of a column among the rows that all the other columns' filters keep,
        /// so the values hidden by this column's own filter are offered too.
        /// </summary>
        public IEnumerable<string> GetAvailableValues(string columnName, HeaderItem headerItem, IEnumerable<IFilterable> items)
        {
            return items.Where(item => filters.All(x => x.ColumnName == columnName || x.IsFiltred(item)))
                .Select(x => x.GetFilteredValue(columnName, headerItem)).Distinct();
        }
    }
}
