/*
 * Declares the row item kinds that ViewModelTemplateSelector tells apart by type. Most add nothing
 * to RowItemBase. CheckBoxRowItem adds DefValue, whose setter raises a change notification on
 * every set, even when the value is unchanged.
 */
using System.Windows;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace MonitoringControls.Components
{
    public class CheckBoxRowItem : RowItemBase {

        private bool _defvalue = false;
        public bool DefValue { 
            get { return _defvalue; }
            set {
                _defvalue = value;
                NotifyPropertyChanged("DefValue");
            }
        }
    }

    public class DefaultRowItem : RowItemBase { }

    public class ComboBoxRowItem : RowItemBase { }

    public class DateRowItem : RowItemBase { }

    public class DefaultCheckBoxItem : DefaultRowItem { }

    public class DefaultDateRowItem : DefaultRowItem { }
}
