/*
 * Holds a metric's tolerance: a base value, a tolerance type and two margins.
 */
using RegressionTool.Components.Helpers;

namespace RegressionTool.Editors.PerformanceTestCase
{
    public class ToleranceRecord : NotifyPropertyChangedHelper
    {
        public ToleranceRecord(string name)
        {
            MetricName = name;
        }

        public ToleranceRecord(ToleranceRecord record)
        {
            CopyValues(record);
        }

        /// <summary>
        /// Copies every field, the name included, so an existing record can take another's values
        /// in place.
        /// </summary>
        public void CopyValues(ToleranceRecord record)
        {
            MetricName = record.MetricName;
            BaseValue = record.BaseValue;
            ToleranceType = record.ToleranceType;
            LeftMargin = record.LeftMargin;
            RightMargin = record.RightMargin;
        }

        public string MetricName { get; set; }
        public double BaseValue { get; set; } = 0d;

        private ToleranceTypeEnum _ToleranceType = ToleranceTypeEnum.Absolute;

        public ToleranceTypeEnum ToleranceType
        {
            get { return _ToleranceType; }
            set
            {
                _ToleranceType = value;
                // Only this property raises a change notification; changes to the others are not
                // announced to bindings.
                NotifyPropertyChanged(nameof(ToleranceType));
            }
        }

        /// <summary>
        /// The defaults span the whole range of double.
        /// </summary>
        public double LeftMargin { get; set; } = double.NegativeInfinity;
        public double RightMargin { get; set; } = double.PositiveInfinity;
    }
}
