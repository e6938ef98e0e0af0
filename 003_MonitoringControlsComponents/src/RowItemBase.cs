/*
 * Holds the bindable state of one row: two brushes, an enabled flag, visibility, a text mode, a
 * key and value string pair, a bool, an optional date and a DefaultRowItem reference. Every setter
 * stores the new value and then raises PropertyChanged with the property's name through
 * NotifyPropertyChanged, so bound views refresh. No setter compares the old and new values, so
 * assigning an unchanged value still raises the event.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;

namespace MonitoringControls.Components
{
    public class RowItemBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Both brushes start as Transparent rather than null, so a view bound to them draws
        /// nothing visible until a brush is assigned.
        /// </summary>
        Brush brushSet = Brushes.Transparent;
        public Brush BrushSet
        {
            get
            {
                return brushSet;
            }
            set
            {
                brushSet = value;
                // The string passed here must match the property name exactly; a mismatch leaves
                // bindings to BrushSet stale without any error.
                NotifyPropertyChanged("BrushSet");
            }
        }

        Brush brushBorder = Brushes.Transparent;
        public Brush BrushBorder
        {
            get
            {
                return brushBorder;
            }
            set
            {
                brushBorder = value;
                NotifyPropertyChanged("BrushBorder");
            }
        }

        bool _isEnabled = true;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }

        Visibility _visibility = Visibility.Visible;
        public Visibility Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                _visibility = value;
                NotifyPropertyChanged("Visibility");
            }
        }

        DefaultRowItem defItem;
        public DefaultRowItem DefItem
        {
            get
            {
                return defItem;
            }
            set
            {
                defItem = value;
                NotifyPropertyChanged("DefItem");
            }
        }

        ItemTextMode textMode = ItemTextMode.Default;
        public ItemTextMode TextMode
        {
            get
            {
                return textMode;
            }
            set
            {
                textMode = value;
                NotifyPropertyChanged("TextMode");
            }
        }

        string _key;
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                NotifyPropertyChanged("Key");
            }
        }

        /// <summary>
        /// Key and Value start as null, and nothing here checks or trims the strings that are
        /// assigned.
        /// </summary>
        string _value;
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }

        bool _boolvalue = false;
        public bool BoolValue
        {
            get { return _boolvalue; }
            set
            {
                _boolvalue = value;
                NotifyPropertyChanged("BoolValue");
            }
        }
        /// <summary>
        /// The default is new DateTime(), which is DateTime.MinValue (0001-01-01) rather than null,
        /// so a bound date control shows that date until a real value or null is set.
        /// </summary>
        DateTime? _dateValue = new DateTime();
        public DateTime? DateValue
        {
            get { return _dateValue; }
            set
            {
                _dateValue = value;
                NotifyPropertyChanged("DateValue");
            }
        }




        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; with none, the
        /// setters just store the value.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
