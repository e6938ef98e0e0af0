// Stand-in for the outside TaskDialogInterop library: the callback a task dialog calls on each notification.
namespace TaskDialogInterop
{
    public delegate bool TaskDialogCallback(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData);
}
