using System.Collections.Generic;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.Forms
{
    /// <summary>How a condition joins the ones before it in a check-out expression.</summary>
    public enum ConditionType
    {
        AND,
        OR
    }

    /// <summary>
    /// One comparison of a check-out expression, such as ("PK_Id" = "42", with the parentheses
    /// opened before and closed after it.
    /// </summary>
    public class Condition : NotifyPropertyChangedHelper
    {
        private string propertyName = string.Empty;
        private string operatorType = "=";
        private string conditionType = string.Empty;
        private string value = string.Empty;
        private List<string> values = new List<string>();
        private int leftParenthesesCount;
        private int rightParenthesesCount;

        public string PropertyName { get { return propertyName; } set { propertyName = value; NotifyPropertyChanged(nameof(PropertyName)); } }
        public string OperatorType { get { return operatorType; } set { operatorType = value; NotifyPropertyChanged(nameof(OperatorType)); } }
        /// <summary>"AND" or "OR"; empty for the first condition.</summary>
        public string ConditionType { get { return conditionType; } set { conditionType = value; NotifyPropertyChanged(nameof(ConditionType)); } }
        public string Value { get { return value; } set { this.value = value; NotifyPropertyChanged(nameof(Value)); } }
        /// <summary>The values of the column offered for Value.</summary>
        public List<string> Values { get { return values; } set { values = value; NotifyPropertyChanged(nameof(Values)); } }
        public int LeftParenthesesCount { get { return leftParenthesesCount; } set { leftParenthesesCount = value; NotifyPropertyChanged(nameof(LeftParenthesesCount)); } }
        public int RightParenthesesCount { get { return rightParenthesesCount; } set { rightParenthesesCount = value; NotifyPropertyChanged(nameof(RightParenthesesCount)); } }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(PropertyName) && !string.IsNullOrEmpty(OperatorType) && Value != null
                && LeftParenthesesCount >= 0 && RightParenthesesCount >= 0;
        }

        /// <summary>The condition as the region reads it, for example (("PK_Id" = "42").</summary>
        public string getConditionString()
        {
            return new string('(', LeftParenthesesCount) + "\"" + PropertyName + "\" " + OperatorType + " \"" + Value + "\"" + new string(')', RightParenthesesCount);
        }
    }
}
