/*
 * Holds one mapping as a test case ID and a parameter name, and converts it to and from a JSON
 * object with the keys testCaseId and parameterName.
 */
using Newtonsoft.Json.Linq;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    /// <summary>Where a test plan parameter goes: a parameter of one of the plan's test cases.</summary>
    public class TpParameterMappingRecord
    {
        public string TestCaseId { get; private set; }
        public string ParameterName { get; private set; }

        public TpParameterMappingRecord(string testCaseId, string parameterName)
        {
            TestCaseId = testCaseId;
            ParameterName = parameterName;
        }

        /// <summary>
        /// A missing key casts to null, so a partial object gives a record with a null field rather
        /// than an error.
        /// </summary>
        public TpParameterMappingRecord(JObject recordObj) : this((string)recordObj["testCaseId"], (string)recordObj["parameterName"])
        {
        }

        public JObject Serialize()
        {
            return new JObject { { "testCaseId", TestCaseId }, { "parameterName", ParameterName } };
        }
    }
}
