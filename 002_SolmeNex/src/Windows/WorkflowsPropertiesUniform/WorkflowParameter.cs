/*
 * Holds one key/value string pair and raises PropertyChanged whenever either is assigned, so bound
 * views can follow edits.
 */
using System.ComponentModel;

namespace SolmeNex.Windows.WorkflowsPropertiesUniform
{
    public class WorkflowParameter : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string key;
        private string value;

        /// <summary>
        /// Assigns through the properties, but no handler can be attached yet, so nothing is
        /// notified here.
        /// </summary>
        public WorkflowParameter(string key=null, string value=null)
        {
            Key = key;
            Value = value;
        }

        public string Key
        {
            get { return key; }
            set { key = value; NotifyPropertyChanged(nameof(Key)); }
        }

        public string Value
        {
            get { return value; }
            // The field shares the setter parameter's name, hence this.value; each set notifies,
            // even with an unchanged value.
            set { this.value = value; NotifyPropertyChanged(nameof(Value)); }
        }
    }
}
