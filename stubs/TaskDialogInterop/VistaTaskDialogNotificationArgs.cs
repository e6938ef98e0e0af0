// Stand-in for the outside TaskDialogInterop library: the arguments of one task dialog notification.
namespace TaskDialogInterop
{
    public class VistaTaskDialogNotificationArgs
    {
        public VistaTaskDialogNotification Notification { get; set; }
        public TaskDialogOptions Config { get; set; }
        /// <summary>Id of the button clicked: 1 OK, 2 Cancel, 6 Yes, 7 No, 8 Close, 500 + index for a custom button.</summary>
        public int ButtonId { get; set; }
        /// <summary>Milliseconds since the dialog was shown.</summary>
        public int TimerTickCount { get; set; }
    }
}
