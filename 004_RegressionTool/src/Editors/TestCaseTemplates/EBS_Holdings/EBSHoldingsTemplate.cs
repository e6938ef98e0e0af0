using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Editors.PerformanceExtractEditor;
using RegressionTool.Editors.TestSuites;

namespace RegressionTool.Editors.TestCaseTemplates.EBS_Holdings
{
    /// <summary>
    /// A performance extract test case of an EBS holdings interface: its SOAP requests go to the
    /// rule service (the EBS service), the interface name being the feed type. Saved as a
    /// performance_extract test case with the template type "EBS".
    /// </summary>
    public class EBSHoldingsTemplate : PerformanceExtractModel
    {
        public const string EBS = "EBS";

        public EBSHoldingsTemplate() { }

        public EBSHoldingsTemplate(TestCaseSummary summary, JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, string savePathInRegion)
            : base(summary, testCaseDefinitionObject, testCaseFolder, savePathInRegion) { }

        /// <summary>The launch parameters of any EBS test case, without defaults.</summary>
        public static IEnumerable<TcLaunchParameter> GetHardcodedParameters()
        {
            return BuildLaunchParameters(new[] { EBS }, null);
        }

        public override IEnumerable<string> Services => new[] { EBS };
        public override bool IsServiceSelectable => false;
        public override string Service => EBS;

        /// <summary>The EBS interfaces of the region; none when they cannot be read, which is reported.</summary>
        public override IEnumerable<string> AvailableObjectNames
        {
            get
            {
                Dictionary<string, bool> interfaces = null;
                Utils.ExecuteActionInBackground(() => interfaces = Utils.LoadInterfacesList(), "Loading EBS interfaces...");
                return interfaces?.Keys ?? Enumerable.Empty<string>();
            }
        }

        protected override string TemplateType => EBS;
        protected override string RequestNamespace => "http://www.elderen.com/eagle_default_ruleservice";

        public override Dictionary<string, string> GetRequestParameters()
        {
            return new Dictionary<string, string>(Extract.Parameters) { ["OutputFormat"] = Extract.OutputFormat.ToString(), ["FeedType"] = FeedType, ["ActionType"] = EBS };
        }
    }
}
