/*
 * A bindable set of display and validation options for one panel row. Each setter stores the value
 * and raises PropertyChanged under the property's public name, even when the value is unchanged.
 * By default a field is enabled, required and not hidden. It starts not shared, not read-only and
 * not allowing negatives, with widths and precision at 0. DataMember orders 0–8 fix the sequence
 * of the properties when serialized.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SolmeNex.Controls
{
    public class PanelSettings : INotifyPropertyChanged
    {
        bool _isEnabled = true;
        bool _isShared;
        bool _isValueRequired = true;
        bool _isNotHidden = true;
        bool _isReadOnly;
        /// <summary>
        /// No range is enforced, so nothing keeps the maximum at or above the minimum, and either
        /// may be negative.
        /// </summary>
        int _maximalWidth;
        int _minimalWidth;
        /// <summary>
        /// The value is not checked against any range.
        /// </summary>
        int _precision;
        bool _isNegativeValuesAllowed;

        [DataMember(Order = 0)]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }

        [DataMember(Order = 1)]
        public bool IsValueRequired
        {
            get { return _isValueRequired; }
            set
            {
                _isValueRequired = value;
                NotifyPropertyChanged("IsValueRequired");
            }
        }

        [DataMember(Order = 2)]
        public bool IsShared
        {
            get { return _isShared; }
            set
            {
                _isShared = value;
                NotifyPropertyChanged("IsShared");
            }
        }

        [DataMember(Order = 3)]
        public bool IsNotHidden
        {
            get { return _isNotHidden; }
            set
            {
                _isNotHidden = value;
                NotifyPropertyChanged("IsNotHidden");
            }
        }

        [DataMember(Order = 4)]
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                NotifyPropertyChanged("IsReadOnly");
            }
        }

        [DataMember(Order = 5)]
        public int MaximalWidth
        {
            get { return _maximalWidth; }
            set
            {
                _maximalWidth = value;
                NotifyPropertyChanged("MaximalWidth");
            }
        }

        [DataMember(Order = 6)]
        public int MinimalWidth
        {
            get { return _minimalWidth; }
            set
            {
                _minimalWidth = value;
                NotifyPropertyChanged("MinimalWidth");
            }
        }

        [DataMember(Order = 7)]
        public int Precission
        {
            get { return _precision; }
            set
            {
                _precision = value;
                // The notification string must match the property name exactly as spelled, or
                // bindings to Precission will not refresh.
                NotifyPropertyChanged("Precission");
            }
        }

        [DataMember(Order = 8)]
        public bool IsNegativeValuesAllowed
        {
            get { return _isNegativeValuesAllowed; }
            set
            {
                _isNegativeValuesAllowed = value;
                NotifyPropertyChanged("IsNegativeValuesAllowed");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises only when a handler is attached. The name passed is the public property name.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
