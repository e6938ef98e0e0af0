/*
 * Keeps a stack of open windows so every modal window and task dialog shown here is owned by the
 * window on top. SetMainParent seeds the stack with the root window. ShowDialog pushes each modal
 * window before showing it, and the Closed handler pops it, so nested dialogs stack and unwind in
 * order. Prompts, warnings and error reports build TaskDialogInterop options, and most of them go
 * through ShowMessage, which attaches the top window as owner and shows the dialog on the
 * application dispatcher.
 */
using RegressionTool.Components.Controls.CustomWindowControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RegressionTool.Components.Helpers
{
    public static class DialogService
    {
        /// <summary>
        /// The top entry owns new dialogs; the bottom entry is the window given to SetMainParent.
        /// </summary>
        private static readonly Stack<Window> _parents = new Stack<Window>();
        private static readonly IDictionary<Type, Type> _windows = new Dictionary<Type, Type>();

        /// <summary>
        /// Wraps the view in a CustomWindow and applies props when it is not null. The Window
        /// overload then sets the owner from the stack again and copies the owner's icon.
        /// </summary>
        public static bool? ShowDialog(System.Windows.Controls.UserControl view, WindowOptions props)
        {
            var window = new CustomWindow
            {
                Content = view
            };

            if (_parents.Any())
            {
                window.Owner = _parents.Peek();
            }

            props?.ApplyOptions(window);

            return ShowDialog(window);
        }

        /// <summary>
        /// Pushing before ShowDialog makes this window the owner of anything it opens while it is
        /// modal; WindowClosed pops it again. Returns the window's DialogResult.
        /// </summary>
        public static bool? ShowDialog(Window window)
        {
            if (_parents.Any())
            {
                window.Owner = _parents.Peek();
                window.Icon = window.Owner.Icon;
            }

            window.Closed += WindowClosed;
            _parents.Push(window);

            return window.ShowDialog();
        }

        /// <summary>
        /// Returns true only for Yes, and a null result counts as No. Peek is unconditional, so the
        /// stack must hold a window, or Stack.Peek throws InvalidOperationException.
        /// </summary>
        public static bool YesNoDialogResult(string mainMessage, 
            string title = "Information", TaskDialogInterop.VistaTaskDialogIcon icon = TaskDialogInterop.VistaTaskDialogIcon.Information, string details = null)
        {
            var options = new TaskDialogInterop.TaskDialogOptions
            {
                Owner = _parents.Peek(),
                Title = title,
                MainInstruction = mainMessage,
                MainIcon = icon,
                AllowDialogCancellation = false,
                CommonButtons = TaskDialogInterop.TaskDialogCommonButtons.YesNo
            };
            // Details, when given, go into the expanded area, which is shown in the footer and
            // open by default.
            if(!string.IsNullOrEmpty(details))
            {
                options.ExpandedInfo = details;
                options.ExpandToFooter = true;
                options.ExpandedByDefault = true;
            }
            var result = TaskDialogInterop.TaskDialog.Show(options);

            if (result == null)
                return false;

            return result.Result == TaskDialogInterop.TaskDialogSimpleResult.Yes;
        }

        /// <summary>
        /// Content lists each message on its own line, e.g. messages A and B give the heading, then
        /// A, then B. The expanded text repeats each message followed by the stack traces of its
        /// inner chain.
        /// </summary>
        public static void ReportExceptions(string mainMessage, IEnumerable<Exception> exceptions)
        {
            string content = "One or more errors occured:" + System.Environment.NewLine + string.Join(System.Environment.NewLine, exceptions.Select(x=>x.Message));

            var exInfo = string.Empty;
            foreach(var ex in exceptions)
            {
                var inners = GetInnerExceptionsInfo(ex);

                exInfo += $"{ex.Message}{System.Environment.NewLine}{inners.stakeTrace}{System.Environment.NewLine}";
            }

            ReportException(mainMessage, content, exInfo);
        }

        /// <summary>
        /// An AggregateException is unwrapped so each of its inner exceptions is listed. Otherwise
        /// content is the message plus the chained stack traces, and the expanded text is the
        /// innermost message.
        /// </summary>
        public static void ReportException(string mainMessage, Exception ex)
        {
            if (ex is AggregateException && (ex as AggregateException).InnerExceptions != null)
            {
                ReportExceptions(mainMessage, (ex as AggregateException).InnerExceptions);
                return;
            }

            var stake = GetInnerExceptionsInfo(ex);

            string content = string.IsNullOrEmpty(stake.stakeTrace) ? ex.Message : $"{ ex.Message}{System.Environment.NewLine}{stake.stakeTrace}";

            ReportException(mainMessage, content, stake.innerExc);
        }

        /// <summary>
        /// Walks InnerException to the end of the chain and appends each level's stack trace on a
        /// new line. The returned message is the deepest inner exception's, or empty when ex has no
        /// inner exception.
        /// </summary>
        private static (string stakeTrace, string innerExc) GetInnerExceptionsInfo(Exception ex)
        {
            var exInfo = ex;
            var stakeTrace = ex.StackTrace;
            var innerExcMsg = string.Empty;

            while (exInfo.InnerException != null)
            {
                exInfo = exInfo.InnerException;
                stakeTrace += $"{System.Environment.NewLine}{exInfo.StackTrace}";
                innerExcMsg = exInfo.Message;
            }

            return (stakeTrace, innerExcMsg);
        }

        public static void ReportException(string mainMessage, string details = "", string errorDetails = "")
        {
            Func<TaskDialogInterop.IActiveTaskDialog, TaskDialogInterop.VistaTaskDialogNotificationArgs, object, bool> callback = (dialog, args, callbackData) =>
            {
                // Button id 500 copies the text: main instruction, then content and expanded info
                // when present, each after a blank line. Any other button returns false, so the
                // dialog closes.
                if (args.ButtonId == 500)
                {
                    //the string to be copied to the Clipboard
                    string errorMsg = args.Config.MainInstruction;
                    if (!string.IsNullOrEmpty(args.Config.Content))
                    {
                        errorMsg += Environment.NewLine + Environment.NewLine + args.Config.Content;
                    }
                    if (!string.IsNullOrEmpty(args.Config.ExpandedInfo))
                    {
                        errorMsg += Environment.NewLine + Environment.NewLine + args.Config.ExpandedInfo;
                    }
                    Clipboard.SetText(errorMsg);

                    //do not close the TaskDialog when this button is pressed
                    return true;
                }

                return false;
            };

            var options = new TaskDialogInterop.TaskDialogOptions
            {
                CustomButtons = new[] { "  &Copy to Clipboard  ", "&OK" },
                MainInstruction = mainMessage,
                Content = details,
                MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Error,
                Callback = callback.Invoke,
                Title = "Error"
            };

            if(!string.IsNullOrEmpty(errorDetails))
            {
                options.ExpandedInfo = errorDetails;
            }

            ShowMessage(options);
        }

        public static void ReportWarning(Exception ex)
        {
            ReportWarning(ex.Message, "");
        }

        public static void ReportWarning(string mainMessage, Exception ex)
        {
            ReportWarning(mainMessage, ex.Message);
        }

        /// <summary>
        /// Both exception overloads end here, with a single OK button and a warning icon.
        /// </summary>
        public static void ReportWarning(string mainMessage, string details = "")
        {
            var options = new TaskDialogInterop.TaskDialogOptions
            {
                CustomButtons = new[] { "&OK" },
                MainInstruction = mainMessage,
                Content = details,
                MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Warning,
                Title = "Warning"
            };
            
            ShowMessage(options);
        }

        public static void ReportSuccess(string mainMessage, string details = "")
        {
            var options = new TaskDialogInterop.TaskDialogOptions
            {
                CustomButtons = new[] { "&OK" },
                MainInstruction = mainMessage,
                Content = details,
                MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Information,
                Title = "Success"
            };

            ShowMessage(options);
        }

        public static void ShowInfo(string mainMessage, string details = "")
        {
            var options = new TaskDialogInterop.TaskDialogOptions
            {
                CustomButtons = new[] { "&OK" },
                MainInstruction = mainMessage,
                Content = details,
                MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Information,
                Title = "Info"
            };
            ShowMessage(options);
        }
        
        /// <summary>
        /// Unlike the other helpers, it sets no buttons and discards the result.
        /// </summary>
        public static void ShowMessage(string mainMessage, string details, string title, TaskDialogInterop.VistaTaskDialogIcon icon)
        {
            var options = new TaskDialogInterop.TaskDialogOptions
            {
                Title = title,
                MainInstruction = mainMessage,
                Content = details,
                MainIcon = icon
            };
            ShowMessage(options);
        }

        /// <summary>
        /// Dispatcher.Invoke blocks until the dialog closes, so a caller on a background thread
        /// still gets the result synchronously.
        /// </summary>
        public static TaskDialogInterop.TaskDialogResult ShowMessage(TaskDialogInterop.TaskDialogOptions options)
        {
            if (_parents.Any())
            {
                options.Owner = _parents.Peek();
            }

            TaskDialogInterop.TaskDialogResult result = null;

            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { result = TaskDialogInterop.TaskDialog.Show(options); }));
            
            return result;
        }

        /// <summary>
        /// Must run before YesNoDialogResult or GetActiveWindow, which peek without checking for an
        /// empty stack.
        /// </summary>
        public static void SetMainParent(Window window)
        {
            //pop all parents
            _parents.Clear();
            _parents.Push(window);
        }
        public static Window GetActiveWindow()
        {
            return _parents.Peek();
        }
        /// <summary>
        /// Assumes the closing window is on top, which holds while modal windows close in reverse
        /// order of opening. A DataContext that implements IDisposable is disposed after the pop.
        /// </summary>
        private static void WindowClosed(object sender, EventArgs e)
        {
            var window = (Window) sender;
            window.Closed -= WindowClosed;
            _parents.Pop();

            if (!(window.DataContext is IDisposable))
                return;

            ((IDisposable) window.DataContext).Dispose();
        }
    }
}
