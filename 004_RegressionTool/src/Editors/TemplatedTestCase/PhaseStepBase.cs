using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Editors.TemplatedTestCase
{
    /// <summary>What the steps of a templated test case's phases share.</summary>
    public abstract class PhaseStepBase : NotifyPropertyChangedHelper
    {
        /// <summary>Name prefix of the data files that carry the entities' delete-activity messages.</summary>
        protected const string DELETEACTIVITY_MASK = "DELETEACTIVITY_";

        private static readonly XNamespace WELRILOR = "http://www.vendor.example/2011/WelriLor-2-0";

        protected Swagger _Swagger => GlobalConfigs.toolbarInfo.Swagger;

        /// <summary>The parameters as shown in the designer, e.g. A="1", B="2".</summary>
        protected static string GetParametersString(Dictionary<string, string> parameters)
        {
            return parameters == null ? string.Empty : string.Join(", ", parameters.Select(x => $"{x.Key}=\"{x.Value}\""));
        }

        /// <summary>
        /// The WelriLor-2-0 entity transaction (a generic entity, as the data file form offers it)
        /// that deletes the accounting activity of one entity.
        /// </summary>
        protected static string GenerateDeleteActivityMessage(string entityName)
        {
            return new XElement(WELRILOR + "EntityTransaction",
                new XElement(WELRILOR + "genericEntity",
                    new XElement(WELRILOR + "entityId", entityName),
                    new XElement(WELRILOR + "transactionType", "DELETEACTIVITY"))).ToString();
        }
    }
}
