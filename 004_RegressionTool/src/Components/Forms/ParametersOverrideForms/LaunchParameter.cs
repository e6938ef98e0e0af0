using System.Collections.Generic;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    /// <summary>
    /// A parameter a run can override: its value, the value it takes when none is given, and the
    /// values offered (only those when custom values are not allowed).
    /// </summary>
    public class LaunchParameter : NotifyPropertyChangedHelper
    {
        private string name;
        private string value;
        private string description;
        private string defaultValue;
        private IEnumerable<string> availableValues;
        private bool isCustomValueAllowed = true;
        private bool isEndpoint;

        public string Name { get { return name; } set { name = value; NotifyPropertyChanged(nameof(Name)); } }
        public string Value { get { return value; } set { this.value = value; NotifyPropertyChanged(nameof(Value)); } }
        public string Description { get { return description; } set { description = value; NotifyPropertyChanged(nameof(Description)); } }
        public string DefaultValue { get { return defaultValue; } set { defaultValue = value; NotifyPropertyChanged(nameof(DefaultValue)); } }
        public IEnumerable<string> AvailableValues { get { return availableValues; } set { availableValues = value; NotifyPropertyChanged(nameof(AvailableValues)); } }
        public bool IsCustomValueAllowed { get { return isCustomValueAllowed; } set { isCustomValueAllowed = value; NotifyPropertyChanged(nameof(IsCustomValueAllowed)); } }
        /// <summary>True when the values are endpoint names, which are saved under their keys.</summary>
        public bool IsEndpoint { get { return isEndpoint; } set { isEndpoint = value; NotifyPropertyChanged(nameof(IsEndpoint)); } }

        public void SetDefaultValue()
        {
            Value = DefaultValue;
        }
    }
}
