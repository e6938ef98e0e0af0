using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using RegressionTool.Components.Helpers;
using TaskDialogInterop;

namespace RegressionTool
{
    /// <summary>
    /// Long region calls run on a background thread while a modal progress dialog is shown; the
    /// dialog closes when the action ends.
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// Returns true when the action finished without error. A failure is thrown to the caller
        /// when throwException is set and reported otherwise. With useCancellation the dialog has a
        /// cancel button, which stops the waiting (the action itself runs on) and gives false, or
        /// an OperationCanceledException when throwException is set.
        /// </summary>
        public static bool ExecuteActionInBackground(Action action, string dialogMessage, string dialogCaption = "Loading", string cancelButtonText = null,
            Window owner = null, bool throwException = false, bool useCancellation = false)
        {
            return Finish(Run(token => action(), dialogMessage, dialogCaption, cancelButtonText, owner, useCancellation), dialogMessage, throwException);
        }

        /// <summary>As above, with the failure handed back instead of thrown or reported.</summary>
        public static bool ExecuteActionInBackground(Action action, string dialogMessage, string dialogCaption, string cancelButtonText, out Exception error)
        {
            error = Run(token => action(), dialogMessage, dialogCaption, cancelButtonText, null, false);
            return error == null;
        }

        /// <summary>As ExecuteActionInBackground with a cancel button that also cancels the action's token.</summary>
        public static bool ExecuteActionInBackgroundCancel(Action<CancellationToken> action, string dialogMessage, string dialogCaption = "Loading", string cancelButtonText = null,
            Window owner = null, bool throwException = false)
        {
            return Finish(Run(action, dialogMessage, dialogCaption, cancelButtonText, owner, true), dialogMessage, throwException);
        }

        private static bool Finish(Exception error, string dialogMessage, bool throwException)
        {
            if (error == null)
                return true;
            if (throwException)
                throw error;
            if (!(error is OperationCanceledException))
                DialogService.ReportException(dialogMessage.TrimEnd('.') + " failed", error);
            return false;
        }

        /// <summary>Runs the action behind the dialog and gives back its failure, or null.</summary>
        private static Exception Run(Action<CancellationToken> action, string dialogMessage, string dialogCaption, string cancelButtonText, Window owner, bool cancellable)
        {
            var cancellation = new CancellationTokenSource();
            Task task = Task.Run(() => action(cancellation.Token));
            // Without a running UI (or off its thread) there is no dialog; the call just waits.
            if (Application.Current?.Dispatcher.CheckAccess() == true)
            {
                TaskDialog.Show(new TaskDialogOptions
                {
                    Owner = owner ?? SolmeNex.Core.Utils.ActiveWindow,
                    Title = dialogCaption,
                    Content = dialogMessage,
                    ShowMarqueeProgressBar = true,
                    EnableCallbackTimer = true,
                    AllowDialogCancellation = false,
                    CustomButtons = cancellable ? new[] { cancelButtonText ?? "&Cancel" } : new string[0],
                    Callback = (dialog, args, data) =>
                    {
                        if (args.Notification != VistaTaskDialogNotification.Timer)
                            return false;
                        // Marking the tick handled with true closes the dialog.
                        args.Notification = VistaTaskDialogNotification.TimerTick;
                        return task.IsCompleted;
                    }
                });
                if (!task.IsCompleted)
                {
                    cancellation.Cancel();
                    return new OperationCanceledException();
                }
            }
            try
            {
                task.Wait();
                return null;
            }
            catch (AggregateException e)
            {
                return e.InnerException;
            }
        }
    }
}
