/*
 * A panel row whose default value is a boolean, starting false and serialized as member 3, between
 * the base's TagName and Settings.
 */
using System.Runtime.Serialization;

namespace SolmeNex.Controls
{
    public class PanelCheckBoxItem : PanelRowBase
    {
        public bool _defaultValue = false;

        [DataMember(Order = 3)]
        public bool DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value;
                NotifyPropertyChanged("DefaultValue");
            }
        }
    }
}
