/*
 * Base class giving subclasses the PropertyChanged event and a NotifyPropertyChanged method that
 * raises it for a named property when anyone subscribes.
 */
namespace RegressionTool.Components.Helpers
{
    public abstract class NotifyPropertyChangedHelper : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
