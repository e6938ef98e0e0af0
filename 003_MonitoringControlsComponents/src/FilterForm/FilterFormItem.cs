/*
 * Describes one bindable filter field: a display name, the target property's name, type and format
 * as strings, a hint and a command. Every setter stores the value and then raises PropertyChanged
 * with that property's name, without checking whether the value changed. ClearFilter is a virtual
 * reset hook that subclasses override to drop their own value.
 */
using SolmeNex;
using System.ComponentModel;
using SolmeNex.Controls;

namespace MonitoringControls.Components.FilterForm
{
    public class FilterFormItem : INotifyPropertyChanged
    {
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        public string PropertyName
        {
            get { return _propertyName; }
            set
            {
                _propertyName = value;
                OnPropertyChanged("PropertyName");
            }
        }
        public string PropertyType
        {
            get { return _propertyType; }
            set
            {
                _propertyType = value;
                OnPropertyChanged("PropertyType");
            }
        }
        public string PropertyFormat
        {
            get { return _propertyFormat; }
            set
            {
                _propertyFormat = value;
                OnPropertyChanged("PropertyFormat");
            }
        }

        public string Hint
        {
            get { return _hint; }
            set
            {
                _hint = value;
                OnPropertyChanged("Hint");
            }
        }
        public DelegateCommand Command
        {
            get { return _Command; }
            set 
            {
                _Command = value;
                OnPropertyChanged("Command");
            }
        }

        private DelegateCommand _Command;
        /// <summary>
        /// The string fields start empty rather than null, so bindings read an empty string until a
        /// value is assigned; the command starts null.
        /// </summary>
        private string _name = string.Empty;
        private string _propertyName = string.Empty;
        private string _propertyType = string.Empty;
        private string _propertyFormat = string.Empty;
        private string _hint = string.Empty;

        /// <summary>
        /// Does nothing here; DateFilterFormItem overrides it, calls this first and then resets its
        /// own date.
        /// </summary>
        public virtual void ClearFilter()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
