/*
 * A name/value line whose ValueParameter and IsHyperlink setters raise property change
 * notifications; NameParameter raises none. The int constructor stores the number as text, so 12
 * becomes "12".
 */
namespace RegressionTool.Components.Helpers
{
    /// <summary>One name/value line of a summary table; a hyperlink line opens the rows it counts.</summary>
    public class SumParameter : NotifyPropertyChangedHelper
    {
        private string valueParameter;
        private bool isHyperlink;

        public string NameParameter { get; set; }

        public string ValueParameter
        {
            get { return valueParameter; }
            set { valueParameter = value; NotifyPropertyChanged("ValueParameter"); }
        }

        public bool IsHyperlink
        {
            get { return isHyperlink; }
            set { isHyperlink = value; NotifyPropertyChanged("IsHyperlink"); }
        }

        public SumParameter(string name, string value)
        {
            NameParameter = name;
            // The field is set directly, so construction raises no notification.
            valueParameter = value;
        }

        public SumParameter(string name, int value) : this(name, value.ToString())
        {
        }
    }
}
