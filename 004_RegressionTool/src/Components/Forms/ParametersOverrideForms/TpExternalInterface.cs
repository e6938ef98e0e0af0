/*
 * Reads test plan parameters from a JSON object's "parameters" array and writes them back in the
 * same shape through each parameter's Serialize.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    /// <summary>The parameters a test plan lets its runs override.</summary>
    public class TpExternalInterface
    {
        public List<TpLaunchParameter> Parameters { get; private set; } = new List<TpLaunchParameter>();

        public TpExternalInterface()
        {
        }

        public TpExternalInterface(JObject interfaceObj)
        {
            // A missing or non-array "parameters" value leaves the list empty. Each element must
            // be a JSON object, or the cast throws.
            if (interfaceObj["parameters"] is JArray parameters)
                Parameters.AddRange(parameters.Select(x => new TpLaunchParameter((JObject)x)));
        }

        public JObject Serialize()
        {
            return new JObject { { "parameters", new JArray(Parameters.Select(x => x.Serialize())) } };
        }
    }
}
