namespace MonitoringControls.Components.FilterForm
{
    public enum ActivityFilterBy { Comments }

    public enum ActivityFilterConditionBy { Contains }

    /// <summary>
    /// One row of the activity filter form: field, condition and value; IsApplied once Apply took it.
    /// </summary>
    public class ActivityFilterItem : ActivityBase
    {
        bool isApplied;
        string filterValue;
        ActivityFilterBy filterBy;
        ActivityFilterConditionBy filterCondition;

        public bool IsApplied { get { return isApplied; } set { isApplied = value; Notify("IsApplied"); } }
        public string FilterValue { get { return filterValue; } set { filterValue = value; Notify("FilterValue"); } }
        public ActivityFilterBy FilterBy { get { return filterBy; } set { filterBy = value; Notify("FilterBy"); } }
        public ActivityFilterConditionBy FilterCondition { get { return filterCondition; } set { filterCondition = value; Notify("FilterCondition"); } }
    }
}
