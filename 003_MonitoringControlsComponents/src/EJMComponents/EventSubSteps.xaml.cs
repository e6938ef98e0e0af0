/*
 * Code-behind for a user control that shows event sub-steps in a data grid. The grid is bound to
 * an observable collection, so adding or clearing items updates the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// Interaction logic for EventSubSteps.xaml
    /// </summary>
    public partial class EventSubSteps : UserControl
    {
        private Dictionary<string, string> eventTypes = new Dictionary<string, string>();
        readonly ObservableCollection<EventSubStepsGridItem> gridItems = new ObservableCollection<EventSubStepsGridItem>();

        public EventSubSteps()
        {
            DataContext = this;
            InitializeComponent();
            // The grid displays the same collection that ClearData and AddDataItem change.
            dataGrid.ItemsSource = gridItems;
        }

        internal void ApplyData(string data, bool star = false)
        {
            // Asks the grid to sort ascending by start_date.
            dataGrid.Sort(new System.ComponentModel.SortDescription("start_date", System.ComponentModel.ListSortDirection.Ascending));
        }

        public void ClearData()
        {
            gridItems.Clear();
        }

        public void AddDataItem(EventSubStepsGridItem itm)
        {
           gridItems.Add(itm);
        }


    }
}
