/*
 * Holds the active filter items and raises a FilterItems change notification when the whole
 * collection is replaced; adding or removing items raises only the collection's own events.
 */
using SolmeNex.Core;
using System.Collections.ObjectModel;

namespace MonitoringControls.Components.FilterForm
{
    public class ActivityFilterViewModel : ActivityBase
    {
        #region FilterItems property

        public ObservableCollection<ActivityFilterItem> FilterItems
        {
            get { return filterItems; }
            set
            {
                filterItems = value;
                Notify("FilterItems");
            }
        }

        private ObservableCollection<ActivityFilterItem> filterItems = new ObservableCollection<ActivityFilterItem>();
        
        #endregion
    }
}
