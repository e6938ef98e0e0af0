using System.Collections.Generic;
using System.Windows;

namespace RegressionTool.Components.Helpers
{
    /// <summary>
    /// One line of the column statistics table: the match counts of a column, or of the totals.
    /// The "Consolidated matches" line lists the fully matching columns it sums.
    /// </summary>
    public class SumColumnsParameter : NotifyPropertyChangedHelper, ISimpleFilterable
    {
        private Visibility recordVisibility = Visibility.Visible;

        public string ColumnHeader { get; set; }
        public HeaderItem HeaderItem { get; set; }
        public int Level { get; set; }
        public int Total { get; set; }
        public int Match { get; set; }
        public int Unmatched { get; set; }
        public int MatchWithTolerance { get; set; }
        public int MatchPrecisionDiff { get; set; }
        public int MatchWithTolerancePrecisionDiff { get; set; }
        public string PercentMatched { get; set; }
        public float PercentMatchedFloat { get; set; }
        public List<SumColumnsParameter> SumColumnsParameterWithoutMismatch { get; } = new List<SumColumnsParameter>();

        public Visibility RecordVisibility
        {
            get { return recordVisibility; }
            set { recordVisibility = value; NotifyPropertyChanged("RecordVisibility"); }
        }
    }
}
