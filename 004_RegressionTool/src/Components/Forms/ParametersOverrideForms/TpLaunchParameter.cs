using Newtonsoft.Json.Linq;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    public class TpLaunchParameter : LaunchParameter
    {
        #region Properties

        public IEnumerable<TpParameterMappingRecord> Mapping
        {
            get { return _Mapping; }
            set
            {
                _Mapping = value;
                NotifyPropertyChanged(nameof(Mapping));
            }
        }
        /// <summary>
        /// Starts empty rather than null, so Any/All/Select on Mapping work before any mapping is
        /// assigned.
        /// </summary>
        private IEnumerable<TpParameterMappingRecord> _Mapping = Enumerable.Empty<TpParameterMappingRecord>();

        #endregion

        #region Constructors

        public TpLaunchParameter()
        {
        }

        public TpLaunchParameter(JObject paramObj)
        {
            Deserialize(paramObj);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks whether this parameter contains mapping to some physical test parameter on any test case from the list
        /// </summary>
        /// <param name="testCases">List of test cases to check</param>
        /// <returns>'TRUE' if there is no mapping for any of passed test cases</returns>
        public bool IsNotMappedOnAnyCase(IEnumerable<TestCaseSummary> testCases)
        {
            if (testCases == null) { throw new ArgumentNullException(nameof(testCases)); }
            return IsNotMappedOnAnyCase(testCases.Select(x => x.TestCaseID));
        }

        /// <summary>
        /// Checks whether this parameter contains mapping to some physical test parameter on any test case from the list
        /// </summary>
        /// <param name="testCaseIds">List of test case IDs to check</param>
        /// <returns>'TRUE' if there is no mapping for any of passed test cases</returns>
        public bool IsNotMappedOnAnyCase(IEnumerable<string> testCaseIds)
        {
            if (testCaseIds == null) { throw new ArgumentNullException(nameof(testCaseIds)); }

            // With no mapping at all the parameter counts as unmapped, even for an empty ID list.
            if (!Mapping.Any())
            {
                return true;
            }

            // True only when no mapping record refers to any of the given IDs; a single matching
            // record makes it false.
            return Mapping.All(x => !testCaseIds.Contains(x.TestCaseId));
        }

        /// <summary>
        /// Provides representation of object's internal state in the JSON object
        /// </summary>
        public JObject Serialize()
        {
            JObject obj = new JObject();

            obj.Add("name", Name);
            obj.Add("availableValues", new JArray(AvailableValues.Select(x => GetActualValue(x))));
            obj.Add("defaultValue", GetActualValue(DefaultValue));
            obj.Add("isCustomValueAllowed", IsCustomValueAllowed);
            JArray jArray = new JArray(Mapping.Select(x => x.Serialize()));
            obj.Add("mapping", jArray);
            obj.Add("description", Description);
            obj.Add("isEndpoint", IsEndpoint);


            return obj;
        }

        /// <summary>
        /// Restore object's internal state from the given JSON object
        /// </summary>
        public void Deserialize(JObject paramObject)
        {
            if (paramObject == null) { throw new ArgumentNullException(nameof(paramObject)); }

            // A missing "isEndpoint" key reads as false. It is set first because GetUserValue
            // below depends on it to translate the stored values.
            IsEndpoint = paramObject["isEndpoint"] != null ? (bool)paramObject["isEndpoint"] : false;
            Name = paramObject["name"].ToString();
            // The Select is lazy, so the endpoint lookup runs each time AvailableValues is
            // enumerated, not once at load.
            AvailableValues = (paramObject["availableValues"] as JArray).Select(x => GetUserValue(x.ToString()));
            DefaultValue = GetUserValue(paramObject["defaultValue"].ToString());
            IsCustomValueAllowed = (bool)paramObject["isCustomValueAllowed"];
            // Also lazy: every enumeration of Mapping builds new record objects from the JSON.
            Mapping = (paramObject["mapping"] as JArray).Select(x => new TpParameterMappingRecord(x as JObject));
            Description = paramObject["description"].ToString();
        }

        /// <summary>
        /// Copies everything except Name and Description. Mapping and AvailableValues are shared by
        /// reference, not cloned.
        /// </summary>
        internal void NotFullCopy(TpLaunchParameter model)
        {
            if (model == null) { throw new ArgumentNullException(nameof(model)); }

            AvailableValues = model.AvailableValues;
            DefaultValue = model.DefaultValue;
            IsCustomValueAllowed = model.IsCustomValueAllowed;
            Mapping = model.Mapping;
            IsEndpoint = model.IsEndpoint;
        }
        /// <summary>
        /// For endpoint parameters, turns a display value back into its endpoint key before saving.
        /// Values that are not found pass through unchanged.
        /// </summary>
        private string GetActualValue(string value)
        {
            if (IsEndpoint) {
                if (GlobalConfigs.toolbarInfo.Details.AvailableEndpoints.ContainsValue(value))
                {
                    // If several keys map to the same value, the first one found is saved.
                    return GlobalConfigs.toolbarInfo.Details.AvailableEndpoints.FirstOrDefault(y => y.Value == value).Key;
                }
                else
                {
                    return value;
                }
            }
            else
            {
                return value;
            }
        }
        /// <summary>
        /// The reverse of GetActualValue: turns a stored endpoint key into its display value, and
        /// leaves unknown keys as they are.
        /// </summary>
        private string GetUserValue(string value)
        {
            if (IsEndpoint)
            {
                if (GlobalConfigs.toolbarInfo.Details.AvailableEndpoints.ContainsKey(value))
                {
                    return GlobalConfigs.toolbarInfo.Details.AvailableEndpoints[value];
                }
                else
                {
                    return value;
                }
            }
            else
            {
                return value;
            }
        }

        #endregion
    }
}
