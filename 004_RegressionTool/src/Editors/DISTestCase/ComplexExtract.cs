using RegressionTool.Components.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace RegressionTool.Editors.DISTestCase
{
    /// <summary>
    /// The extracts of one extract step and how they are requested: by the generic extract workflow, a REST call or a
    /// SOAP call, optionally as a performance measurement.
    /// </summary>
    public class ComplexExtract
    {
        public const string GENERIC_EXTRACT_WRF = "eagle_wrf_generic_extract";
        public const string REST_EXTRACT_WRF = "eagle_autotest_rest_call";
        public const string SOAP_EXTRACT_WRF = "eagle_autotest_soap_call_wrf";

        public List<SimpleExtract> Extracts { get; set; } = new List<SimpleExtract>();
        public RequestType RequestType { get; set; } = RequestType.ExtractorWorkflow;
        public bool IsPerformance { get; set; }

        public string WorkflowName => RequestType == RequestType.REST ? REST_EXTRACT_WRF
            : RequestType == RequestType.SOAP ? SOAP_EXTRACT_WRF : GENERIC_EXTRACT_WRF;

        public ComplexExtract() { }

        public ComplexExtract(RequestType requestType, bool isPerformance, IEnumerable<SimpleExtract> extracts)
        {
            RequestType = requestType;
            IsPerformance = isPerformance;
            Extracts = extracts.ToList();
        }

        /// <summary>Reads the request type from the step's workflow; extracts with users are measured.</summary>
        public ComplexExtract(string workflowName, IEnumerable<SimpleExtract> extracts)
            : this(workflowName == REST_EXTRACT_WRF ? RequestType.REST : workflowName == SOAP_EXTRACT_WRF ? RequestType.SOAP : RequestType.ExtractorWorkflow,
                  extracts.Any(x => x.UsersCount > 0), extracts)
        {
        }

        /// <summary>
        /// The workflow parameters of the step. A single extract of the generic workflow passes its own parameters.
        /// Otherwise the extracts are numbered: ExtractsCount, then for each n Extract{n}_Name, _FeedType, _OutputFormat,
        /// the REST resource or the SOAP service, sync and timeout, the performance counts, and its own parameters.
        /// </summary>
        public Dictionary<string, string> GenerateExtractsParameters(Swagger swagger)
        {
            if (RequestType == RequestType.ExtractorWorkflow && !IsPerformance && Extracts.Count == 1)
                return new Dictionary<string, string>(Extracts[0].Parameters);

            var parameters = new Dictionary<string, string> { ["ExtractsCount"] = Extracts.Count.ToString() };
            for (int i = 0; i < Extracts.Count; i++)
            {
                var extract = Extracts[i];
                var prefix = $"Extract{i + 1}_";
                parameters[prefix + "Name"] = extract.Name;
                parameters[prefix + "FeedType"] = extract.FeedType;
                parameters[prefix + "OutputFormat"] = extract.OutputFormat.ToString();
                if (RequestType == RequestType.REST)
                    parameters[prefix + "Resource"] = swagger?.GetRESTResourceForFeedType(extract.FeedType);
                else if (RequestType == RequestType.SOAP)
                {
                    parameters[prefix + "Service"] = extract.ServiceType.ToString();
                    parameters[prefix + "Sync"] = extract.IsSync ? "Y" : "N";
                    parameters[prefix + "ExtractWaitTimeout"] = extract.ExtractWaitTimeout.ToString();
                }
                if (IsPerformance)
                {
                    parameters[prefix + "Runs"] = extract.RunsCount.ToString();
                    parameters[prefix + "Users"] = extract.UsersCount.ToString();
                    parameters[prefix + "RampUpPeriod"] = extract.RampUpPeriod.ToString();
                }
                foreach (var parameter in extract.Parameters.Where(x => x.Key != "FeedType"))
                    parameters[prefix + parameter.Key] = parameter.Value;
            }
            return parameters;
        }
    }
}
