/*
 * Shows the fields of a selected record as name/value rows. ApplyData rebuilds the observable list
 * bound to the list view from the first given row, sorts it by name and restores the previous
 * selection by name. Column names come from the DataStorage set through SetDataStorage, which must
 * happen before ApplyData receives rows. A context menu item copies its tag text to the clipboard.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Windows;
    using System.Windows.Controls;

using MonitoringControls.Data;
using MonitoringControls.Components.CommonGrid;
using SolmeNex.Profile;

namespace MonitoringControls.Components.TagValueGrid
{
    /// <summary>
    /// Класс блока отображения тегов и входящих/исходящих данных.
    /// </summary>
    public partial class TagValueGrid : UserControl
    {
        public DataStorage EJMDataStorage { get; set; }
        public void SetDataStorage(DataStorage storage)
        {
            EJMDataStorage = storage;
        }

        public class TVDataItem
        {
            /// <summary>
            /// Наименование тэга
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Значение тегу
            /// </summary>
            public string Value { get; set; }
        }

        public ObservableCollection<TVDataItem> gridItems = new ObservableCollection<TVDataItem>();

        #region Construction and initialization

        public TagValueGrid()
        {
            InitializeComponent();
            
            this.tagValueListView.ItemsSource = gridItems;
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Showing details of the item we have selected.
        /// </summary>
        /// <param name="result2">Rows of the selected item</param>
        public void ApplyData(DataRow[] result2)
        {
            // The selected name is captured before Clear, which removes the selected item, so it
            // can be reselected after the rebuild.
            var name = "";
            if (this.tagValueListView.SelectedItem != null && this.tagValueListView.SelectedItem is TVDataItem)
                name = (this.tagValueListView.SelectedItem as TVDataItem).Name;

            gridItems.Clear();

            //Показ Данных
            if (result2.Length != 0)
            {
                // Adds one row per column of OrchestrationDetails, valued from result2[0] only,
                // and each such column must exist in that row's table as a string. For example,
                // columns Id and State give two rows.
                foreach (DataColumn col in EJMDataStorage.OrchestrationDetails.Columns)
                    gridItems.Add(new TVDataItem() {Name = col.ColumnName, Value = result2[0].Field<string>(col.ColumnName)});
            }

            this.tagValueListView.Sort(new SortDescription("Name", ListSortDirection.Ascending));

            if (!String.IsNullOrEmpty(name))
            {
                // If several items share the name, the last match ends up selected.
                foreach (TVDataItem item in this.tagValueListView.Items)
                    if (item.Name == name)
                        this.tagValueListView.SelectedItem = item;
            }
        }

        #endregion

        #region ContextMenu

        // Обработка щелчка по пункту меню на копирование в буфер обмена
        void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null) return;
            string str = item.Tag as string;
            // Nothing is copied when the sender is not a MenuItem or its Tag is not a non-empty
            // string.
            if (String.IsNullOrEmpty(str)) return;
            Clipboard.Clear();
            Clipboard.SetText(str, TextDataFormat.UnicodeText);
        }

        #endregion
    }
}
