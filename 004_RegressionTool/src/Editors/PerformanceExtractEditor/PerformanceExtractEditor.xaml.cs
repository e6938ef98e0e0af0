/*
 * Holds one workflow parameter as a bindable name/value pair of strings. Each setter raises a
 * change notification through the shared helper only when the stored text actually changes.
 */
using System;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Editors.PerformanceExtractEditor
{
    public class WorkflowParameter : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Starting at the empty string, not null, so the default constructor leaves both values
        /// ready to compare and display.
        /// </summary>
        private string _ParameterName = string.Empty;
        public string ParameterName
        {
            get { return _ParameterName; }
            set
            {
                // The null check covers a field previously set to null. Assigning identical text,
                // such as "" over "", raises no event, while assigning null over text does.
                if (_ParameterName == null || !_ParameterName.Equals(value))
                {
                    _ParameterName = value;
                    NotifyPropertyChanged("ParameterName");
                }
            }
        }

        private string _ParameterValue = string.Empty;
        public string ParameterValue
        {
            get { return _ParameterValue; }
            set
            {
                if (_ParameterValue == null || !_ParameterValue.Equals(value))
                {
                    _ParameterValue = value;
                    NotifyPropertyChanged("ParameterValue");
                }
            }
        }

        // Constructor for the WorkflowParameter class with parameters
        public WorkflowParameter(string parameterName, string parameterValue)
        {
            // Going through the setters means non-empty arguments raise notifications during
            // construction.
            this.ParameterName = parameterName;
            this.ParameterValue = parameterValue;
        }

        // Constructor for the WorkflowParameter class with no parameters
        public WorkflowParameter()
        {
        }
    }
}
