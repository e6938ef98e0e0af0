// Stand-in for the outside TaskDialogInterop library: shows task dialogs (modal; Show returns when
// the dialog closes, ticking the options' callback meanwhile).
using System.Windows;

namespace TaskDialogInterop
{
    public static class TaskDialog
    {
        public static TaskDialogResult Show(TaskDialogOptions options) => new TaskDialogViewModel(options).ShowDialog();

        public static TaskDialogSimpleResult ShowMessage(Window owner, string messageText, string caption, TaskDialogCommonButtons buttons, VistaTaskDialogIcon icon)
            => Show(new TaskDialogOptions { Owner = owner, Title = caption, Content = messageText, CommonButtons = buttons, MainIcon = icon, AllowDialogCancellation = true }).Result;
    }
}
