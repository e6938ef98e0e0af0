/*
 * Chains two dialogs: the accounting events come first, and the workflow parameters form opens
 * only after the events dialog's Apply. The callback then receives both results, and cancelling
 * either dialog skips it.
 */
using RegressionTool.Components.Forms;
using System;
using System.Collections.Generic;

namespace RegressionTool.Editors.TemplatedTestCase
{
    /// <summary>Edits an accounting processing step: its events, then its workflow parameters.</summary>
    public static class AccountingProcessingParametersView
    {
        public static void ShowDialog(AccountingEventsModel model, Dictionary<string, string> parameters, Action<AccountingEventsModel, Dictionary<string, string>> apply)
        {
            AccountingEventsView.ShowSTAREventsDialog(model, events =>
                CustomWorkflowParametersForm.ShowDialog(parameters, edited => apply?.Invoke(events, edited)));
        }
    }
}
