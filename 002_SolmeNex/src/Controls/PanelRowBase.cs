/*
 * The common model of one panel row: its type, group, tag name, settings, and a display status
 * with a colour. Each setter raises PropertyChanged with its property name. Subclasses add a
 * DefaultValue as data member 3, filling the gap between TagName (2) and Settings (4).
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace SolmeNex.Controls
{
    /// <summary>
    /// Only properties marked DataMember are serialized, in their Order. Status and StatusColor
    /// carry no mark, so they are not persisted.
    /// </summary>
    [DataContract()]
    public class PanelRowBase : INotifyPropertyChanged
    {
        private string _type = "";
        public string _group = "";
        public string _tagName = "";
        /// <summary>
        /// This stays null until it is assigned or deserialized, so a row can exist without
        /// settings.
        /// </summary>
        public PanelSettings _settings;
        public string _status = "";

        [DataMember(Order = 0)]
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                NotifyPropertyChanged("Type");
            }
        }

        [DataMember(Order = 1)]
        public string Group
        {
            get { return _group; }
            set
            {
                _group = value;
                NotifyPropertyChanged("Group");
            }
        }

        [DataMember(Order = 2)]
        public string TagName
        {
            get { return _tagName; }
            set
            {
                _tagName = value;
                NotifyPropertyChanged("TagName");
            }
        }

        [DataMember(Order = 4)]
        public PanelSettings Settings
        {
            get { return _settings; }
            set
            {
                _settings = value;
                NotifyPropertyChanged("Settings");
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }
        /// <summary>
        /// Starts transparent, so a row shows no status colour until one is set.
        /// </summary>
        private Brush statusColor = Brushes.Transparent;
        public Brush StatusColor
        {
            get { return statusColor; }
            set
            {
                statusColor = value;
                NotifyPropertyChanged("StatusColor");
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This is protected so subclasses can raise the notification for their DefaultValue.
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
