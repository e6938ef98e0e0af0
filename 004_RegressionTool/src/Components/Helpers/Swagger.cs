using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolmeNex.Core;
using SolmeNex.DataExchange;

namespace RegressionTool.Components.Helpers
{
    /// <summary>
    /// The region's REST service description (swagger 2.0, served under /eagle/v2): each GET
    /// operation is the extract of one feed type, named by its operationId, at its path.
    /// </summary>
    public class Swagger
    {
        private const string SWAGGER_PATH = "/eagle/v2/swagger.json";

        private class Operation
        {
            public string Resource;
            public List<JObject> Parameters;
        }

        private Dictionary<string, Operation> operations = new Dictionary<string, Operation>();

        /// <summary>Reads the description from the region of the active session; throws when it cannot.</summary>
        public void ReadSwagger()
        {
            WSWelriLorAnsw answer = WSWelriLor.WSSendRequest(ZenraRel.GetProtocol() + "://" + ZenraRel.GetHost() + SWAGGER_PATH, "GET", null, 120000,
                ZenraRel.GetUser(), ZenraRel.GetPwd()).Result;
            if (answer.isNegative)
                throw new Exception("Failed to read swagger. Reason: " + answer.message);
            Parse(JObject.Parse(answer.message));
        }

        /// <summary>Takes the feed types' operations from a swagger 2.0 document.</summary>
        private void Parse(JObject swagger)
        {
            operations = new Dictionary<string, Operation>();
            foreach (JProperty path in ((JObject)swagger["paths"])?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                if (path.Value["get"] is JObject get && (string)get["operationId"] is string feedType)
                {
                    operations[feedType] = new Operation
                    {
                        Resource = path.Name,
                        Parameters = (get["parameters"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>()
                    };
                }
            }
        }

        public IEnumerable<string> ListFeedTypes()
        {
            return operations.Keys.ToList();
        }

        /// <summary>The path of the feed type's resource below /eagle/v2, or null when the service has none.</summary>
        public string GetRESTResourceForFeedType(string feedType)
        {
            return operations.TryGetValue(feedType, out Operation operation) ? operation.Resource : null;
        }

        /// <summary>
        /// The names of the feed type's parameters: the query parameters for a REST call, all of
        /// them for a SOAP request. Empty for a feed type the service does not know.
        /// </summary>
        public List<string> GetParametersList(string feedType, WebServiceTypeEnum serviceType)
        {
            if (!operations.TryGetValue(feedType, out Operation operation))
                return new List<string>();
            return operation.Parameters.Where(p => serviceType == WebServiceTypeEnum.SOAP || (string)p["in"] == "query")
                .Select(p => (string)p["name"]).ToList();
        }
    }
}
