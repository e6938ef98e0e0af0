using System.Collections.Generic;

namespace SolmeNex.Controls
{
    /// <summary>
    /// Names the XSLT grids share: the node name that marks a choice (its legs follow it) and the
    /// general parameters of an XSLT template with the values each takes. The marker and the values
    /// are assumed; no source names them.
    /// </summary>
    public static class XSLTObjects
    {
        public const string CHOICE_LEG_NODE_IND = "xsl:choose";

        public enum GeneralTemplateParams { WriteLogs, FailOnBranchError, DefaultOutgoingMessageHandling }

        public class GeneralTemplateParam
        {
            public string Description { get; set; }
            public List<string> AvailableValues { get; set; }
        }

        public static readonly Dictionary<GeneralTemplateParams, GeneralTemplateParam> GeneralTemplateParamsDictionary = new Dictionary<GeneralTemplateParams, GeneralTemplateParam>
        {
            { GeneralTemplateParams.WriteLogs, new GeneralTemplateParam { Description = "Write the transformation logs", AvailableValues = new List<string> { "true", "false" } } },
            { GeneralTemplateParams.FailOnBranchError, new GeneralTemplateParam { Description = "Fail the whole template when a branch fails", AvailableValues = new List<string> { "true", "false" } } },
            { GeneralTemplateParams.DefaultOutgoingMessageHandling, new GeneralTemplateParam { Description = "What is done with an outgoing message no branch handles", AvailableValues = new List<string> { "Send", "Skip" } } }
        };
    }
}
