/*
 * Groups a collection of RowItemBase rows under a key and a type string, raising PropertyChanged
 * with the member's name whenever any of the three is reassigned.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace MonitoringControls.Components
{
    public class RunWizardItemBase : INotifyPropertyChanged
    {
        string _key;
        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
                NotifyPropertyChanged("Key");
            }
        }

        string _type;
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                NotifyPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Reassigning Value raises PropertyChanged, but adding or removing rows in the existing
        /// collection is reported only by the collection's own CollectionChanged event; the
        /// collection starts as null.
        /// </summary>
        ObservableCollection<RowItemBase> _value;
        public ObservableCollection<RowItemBase> Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
