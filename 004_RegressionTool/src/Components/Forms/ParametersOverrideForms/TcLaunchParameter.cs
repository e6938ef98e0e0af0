/*
 * Extends a launch parameter with a list of step mappings, which both constructors set to a
 * non-null list.
 */
using System.Collections.Generic;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    /// <summary>A parameter of a test case, with the step parameters it is mapped to.</summary>
    public class TcLaunchParameter : LaunchParameter
    {
        public List<TcParameterMappingRecord> ParameterMapping { get; set; } = new List<TcParameterMappingRecord>();

        public TcLaunchParameter()
        {
        }

        public TcLaunchParameter(string name, string value, IEnumerable<string> availableValues, bool isCustomValueAllowed, string defaultValue, List<TcParameterMappingRecord> parameterMapping)
        {
            Name = name;
            Value = value;
            AvailableValues = availableValues;
            IsCustomValueAllowed = isCustomValueAllowed;
            DefaultValue = defaultValue;
            // A null mapping becomes an empty list. Value is not taken from DefaultValue here;
            // SetDefaultValue does that.
            ParameterMapping = parameterMapping ?? new List<TcParameterMappingRecord>();
        }
    }
}
