/*
 * Holds one date filter value, where DateTime.MinValue means no date; clearing resets it to that
 * value and raises a Date change notification.
 */
using System;

namespace MonitoringControls.Components.FilterForm
{
    public class DateFilterFormItem:FilterFormItem
    {
        public DateTime Date
        {
            get { return _date; }
            set 
            {
                _date = value;
                OnPropertyChanged("Date");
            }
            }

        private DateTime _date = DateTime.MinValue;

        public override void ClearFilter()
        {
            base.ClearFilter();
            Date = DateTime.MinValue;            
        }
    }
}
