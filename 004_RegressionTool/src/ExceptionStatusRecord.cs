/*
 * Holds one bindable row: a status label, its current count, the change against a prior count, and
 * display hints for a cell background brush and a hyperlink flag. Each setter stores its value,
 * then raises a change notification with the property's name so bound views refresh. One
 * constructor takes the change directly; the other derives it from nullable counts.
 */
using RegressionTool.Components.Helpers;
using System.Windows;
using System.Windows.Media;

namespace RegressionTool
{
    public class ExceptionStatusRecord : NotifyPropertyChangedHelper
    {
        private string status;

        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                NotifyPropertyChanged("Status");
            }
        }
        
        private int statusValue;

        public int StatusValue
        {
            get { return statusValue; }
            set
            {
                statusValue = value;
                NotifyPropertyChanged("StatusValue");
            }
        }

        private int difference;
        /// <summary>
        /// Starts transparent until a caller assigns a brush.
        /// </summary>
        private SolidColorBrush valueCellBackground = new SolidColorBrush(Colors.Transparent);
        private bool isHyperlink;

        public int Difference
        {
            get { return difference; }
            set
            {
                difference = value;
                NotifyPropertyChanged("Difference");
            }
        }

        public SolidColorBrush ValueCellBackground
        {
            get { return valueCellBackground; }
            set
            {
                valueCellBackground = value;
                NotifyPropertyChanged("ValueCellBackground");
            }
        }
        public bool IsHyperlink
        {
            get { return isHyperlink; }
            set
            {
                isHyperlink = value;
                NotifyPropertyChanged("IsHyperlink");
            }
        }

        /// <summary>
        /// Parameter names match the properties, so the this. prefix picks the property.
        /// </summary>
        public ExceptionStatusRecord(string Status, int StatusValue, int Difference = -1)
        {
            this.Status = Status;
            this.StatusValue = StatusValue;
            this.Difference = Difference;
        }

        public ExceptionStatusRecord(string status, int? currentStatusValue, int? priorStatusValue)
        {
            Status = status;
            // A missing current count is stored as -1.
            StatusValue = currentStatusValue ?? -1;
            // The result is -1 if either count is null or the prior count is -1. Otherwise it is
            // current minus prior, floored at 0. For example, prior 5 and current 3 give 0, and
            // prior 3 and current 5 give 2.
            Difference = priorStatusValue.HasValue && currentStatusValue.HasValue && priorStatusValue != -1 ? currentStatusValue.Value - priorStatusValue.Value < 0 ? 0 : currentStatusValue.Value - priorStatusValue.Value : -1;
        }
    }
}
