/*
 * Describes an awaited data file with a three-valued state and its wait, correlation and timing
 * fields. It also supplies a grid view type for the component and a WPF converter that turns such
 * a state into an icon image. The converter is also a markup extension, so XAML can create it
 * inline, and every such use gets one shared instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MonitoringControls.Components.CommonGrid;

namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// Awaited data file entry.
    /// </summary>
    public class EJMDataFilesItem
    {
        /// <summary>
        /// Current state of EJM.
        /// </summary>
        public enum States
        {
            Expected,
            OnHold,
            Caught
        }

        /// <summary>
        /// StatusToSourceConverterS maps these values to icons.
        /// </summary>
        public States State { get; set; }
        public bool IsSelected { get; set; }

        public string DataMask { get; set; }

        public string WaitBy { get; set; }
        public string WaitBySubProc { get; set; }
        public string WaitByInstance { get; set; }

        public string OriginatingCorrelationId { get; set; }
        public string TargetCorrelationId { get; set; }
        public string TargetSubProcCorrelationId { get; set; }
        public string TargetProcessCorrelationId { get; set; }

        public string EventId { get; set; }

        public bool IsArrival { get; set; }

        public string StartWaitingDt { get; set; }
        public string ArrivalDt { get; set; }
    }

    /// <summary>
    /// Представление для компонента
    /// </summary>
    public class EJMDataFilesControlView : CommonGridView
    {
        /// <summary>
        /// Adds nothing to CommonGridView and only gives this component its own view type.
        /// </summary>
        public EJMDataFilesControlView()
            : base()
        {}
    }

    public class StatusToSourceConverterS : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Created on the first ProvideValue call and shared afterwards.
        /// </summary>
        private static StatusToSourceConverterS _instance;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapImage img = null;
            // An unboxing cast, so a null value throws here instead of yielding no image.
            switch ((EJMDataFilesItem.States)value)
            {
                case EJMDataFilesItem.States.Expected:
                    img = new BitmapImage(new Uri("/MonitoringControls;component/Icons/task_waitdata.png", UriKind.Relative));
                    break;
                case EJMDataFilesItem.States.OnHold:
                    img = new BitmapImage(new Uri("/MonitoringControls;component/Icons/task_unknown.png", UriKind.Relative));
                    break;
                case EJMDataFilesItem.States.Caught:
                    img = new BitmapImage(new Uri("/MonitoringControls;component/Icons/au_fine.png", UriKind.Relative));
                    break;
            }
            // A state outside the three cases leaves img null, so the bound target shows no image.
            return img;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            // Creates the converter once and returns that same object on every later call.
            return _instance ?? (_instance = new StatusToSourceConverterS());
        }
    }
}
