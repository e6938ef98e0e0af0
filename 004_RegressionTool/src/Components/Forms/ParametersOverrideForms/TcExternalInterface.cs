using System.Collections.Generic;
using System.Linq;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    /// <summary>The parameters a test case lets its runs override.</summary>
    public class TcExternalInterface
    {
        public List<TcLaunchParameter> Parameters { get; private set; }
        public bool HasParameters { get { return Parameters.Any(); } }

        public TcExternalInterface() : this(Enumerable.Empty<TcLaunchParameter>())
        {
        }

        public TcExternalInterface(IEnumerable<TcLaunchParameter> parameters)
        {
            Parameters = new List<TcLaunchParameter>(parameters);
        }

        /// <summary>
        /// Every parameter needs a name of its own, and without custom values its default value
        /// must be one of the available values.
        /// </summary>
        public bool IsValid(out string error)
        {
            var errors = new List<string>();
            foreach (var parameter in Parameters)
            {
                if (string.IsNullOrEmpty(parameter.Name))
                    errors.Add("A parameter has no name.");
                else if (Parameters.Count(x => x.Name == parameter.Name) > 1)
                    errors.Add($"Parameter '{parameter.Name}' is defined more than once.");
                if (!parameter.IsCustomValueAllowed && !string.IsNullOrEmpty(parameter.DefaultValue) && !(parameter.AvailableValues ?? Enumerable.Empty<string>()).Contains(parameter.DefaultValue))
                    errors.Add($"Default value of parameter '{parameter.Name}' is not one of its available values.");
            }
            error = string.Join(System.Environment.NewLine, errors.Distinct());
            return errors.Count == 0;
        }
    }
}
