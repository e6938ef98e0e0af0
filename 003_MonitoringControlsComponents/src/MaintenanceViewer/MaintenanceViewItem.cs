/*
 * Holds one maintenance entry's string fields for data binding, plus a change-notification helper
 * and a per-item string dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MonitoringControls.Components.MaintenanceViewer
{
    public class MaintenanceViewItem :  INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given property name, and does nothing when no handler is
        /// attached.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public string correlation_id { get; set; }
        public string name { get; set; }
        public string last_run_date { get; set; }
        public string instance { get; set; }
        private Dictionary<string, string> winstances = new Dictionary<string, string>();
        /// <summary>
        /// Has no setter and always returns the same dictionary, so callers edit its entries in
        /// place.
        /// </summary>
        public Dictionary<string, string> WInstances
        {
            get
            {
                return winstances;
            }
        }
    }
}
