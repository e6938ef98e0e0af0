namespace RegressionTool.Components.Helpers
{
    /// <summary>One value offered in a column's filter list.</summary>
    public class ColumnFilterItem : NotifyPropertyChangedHelper
    {
        private bool isChecked;
        private bool isVisible = true;

        public string Value { get; private set; }
        /// <summary>Place of a checked value among the checked ones; -1 when not given.</summary>
        public int Order { get; private set; }

        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; NotifyPropertyChanged("IsChecked"); }
        }

        /// <summary>False while the searched text hides the value.</summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; NotifyPropertyChanged("IsVisible"); }
        }

        public ColumnFilterItem(string value, bool isChecked, int order = -1)
        {
            Value = value;
            this.isChecked = isChecked;
            Order = order;
        }
    }
}
