using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;

namespace RegressionTool.Editors.DISTestCase
{
    /// <summary>Edits the extracts of an extract step in a dialog holding the multi-extract form.</summary>
    public static class MultiExtractForm
    {
        /// <summary>On Apply, hands back the edited extracts and the step's parameters, with the defaults added where missing.</summary>
        public static void ShowDialog(ComplexExtract extractModel, Dictionary<string, string> parameters, Action<ComplexExtract, Dictionary<string, string>> apply,
            Dictionary<string, string> defaultParameters)
        {
            var form = new PerformanceMultiExtractForm(extractModel ?? new ComplexExtract());
            form.SaveForm += (s, e) =>
            {
                var result = new Dictionary<string, string>(parameters ?? new Dictionary<string, string>());
                foreach (var parameter in defaultParameters ?? new Dictionary<string, string>())
                    if (!result.ContainsKey(parameter.Key)) result[parameter.Key] = parameter.Value;
                apply?.Invoke(form.GetExtractModel(), result);
            };
            DialogService.ShowDialog(form, new WindowOptions { Title = "Extracts", SizeType = WindowOptions.SizeTypeEnum.OwnerRelative, Width = 0.8, Height = 0.8 });
        }
    }
}
