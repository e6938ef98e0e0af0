// Stand-in for the outside Xceed.Wpf.DataGrid library: a grid of items (a list box whose rows hold one
// editable cell a column), with the current item and column that keyboard navigation works on.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridControl : ListBox
    {
        public ObservableCollection<Column> Columns { get; } = new ObservableCollection<Column>();

        /// <summary>Columns are always the ones declared; nothing is made from the items.</summary>
        public bool AutoCreateColumns { get; set; }

        public SelectionUnit SelectionUnit { get; set; }

        public object CurrentItem { get; set; }

        public Column CurrentColumn { get; set; }

        public new event EventHandler<DataGridSelectionChangedEventArgs> SelectionChanged;

        public DataGridControl()
        {
            Columns.CollectionChanged += (s, e) => { for (int i = 0; i < Columns.Count; i++) Columns[i].Index = i; };
            base.SelectionChanged += (s, e) => SelectionChanged?.Invoke(this, new DataGridSelectionChangedEventArgs
            {
                SelectionInfos = new List<SelectionInfo> { new SelectionInfo { AddedItems = e.AddedItems, RemovedItems = e.RemovedItems } }
            });
        }

        protected override DependencyObject GetContainerForItemOverride() => new Row();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is Row;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((Row)element).Build(this, item);
        }

        public DependencyObject GetContainerFromItem(object item) => item == null ? null : ItemContainerGenerator.ContainerFromItem(item);

        public void BringItemIntoView(object item)
        {
            if (item != null) ScrollIntoView(item);
        }
    }
}
