using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.SampleResponceForm;
using RegressionTool.Editors.PerformanceExtractEditor;
using RegressionTool.Editors.TestSuites;

namespace RegressionTool.Editors.TestCaseTemplates.EBS_Holdings
{
    /// <summary>
    /// The tab of an EBS holdings test case: the performance extract view (its .xaml) over an
    /// EBSHoldingsTemplate, without the service and request type, which EBS fixes.
    /// </summary>
    public class EBSHoldingsTemplateView : PerformanceExtractTestCaseEditor
    {
        public EBSHoldingsTemplateView() : base(new EBSHoldingsTemplate()) { }

        public EBSHoldingsTemplateView(TestCaseSummary summary, JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, string savePathInRegion = null)
            : base(new EBSHoldingsTemplate(summary, testCaseDefinitionObject, testCaseFolder, savePathInRegion)) { }

        protected override SampleResponseView CreateSampleResponseView()
        {
            return new SampleResponseView(new SampleResponseEBSTemplate_VM(Model.FeedType, new Dictionary<string, string>(Model.Extract.Parameters), Model.Extract.OutputFormat));
        }
    }
}
