/*
 * Two run wizard item types over RunWizardItemBase. RunWizardItem adds FeedType and FeedOrder,
 * each setter storing the value and raising a change notification under the property's name. Their
 * backing fields are public, so writing a field directly raises no notification.
 */
using System.Windows;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit;

namespace MonitoringControls.Components
{
    public class RunWizardItem : RunWizardItemBase
    {
        public string _feedType;
        public string FeedType
        {
            get { return _feedType;  }
            set {
                _feedType = value;
                NotifyPropertyChanged("FeedType");
            }
        }

        public string _feedOrder;
        public string FeedOrder {
            get { return _feedOrder; }
            set {
                _feedOrder = value;
                NotifyPropertyChanged("FeedOrder");
            }
        }
    }

    public class DefaultRunWizardItem : RunWizardItemBase
    {
    }
}
