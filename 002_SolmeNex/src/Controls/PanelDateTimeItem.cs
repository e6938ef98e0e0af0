/*
 * A panel row whose default value is held as text, starting empty and serialized as member 3,
 * between TagName and Settings.
 */
using System.Runtime.Serialization;

namespace SolmeNex.Controls
{
    public class PanelDateTimeItem : PanelRowBase
    {
        public string _defaultValue = "";
        [DataMember(Order = 3)]
        public string DefaultValue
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
