// Stand-in for the outside TaskDialogInterop library: what a task dialog shows.
using System.Windows;

namespace TaskDialogInterop
{
    public class TaskDialogOptions
    {
        public Window Owner { get; set; }
        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string Content { get; set; }
        public string ExpandedInfo { get; set; }
        public bool ExpandedByDefault { get; set; }
        public bool ExpandToFooter { get; set; }
        public string VerificationText { get; set; }
        public VistaTaskDialogIcon MainIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public string[] CustomButtons { get; set; }
        /// <summary>Lets Esc or the window's close box close the dialog.</summary>
        public bool AllowDialogCancellation { get; set; }
        public bool ShowProgressBar { get; set; }
        public bool ShowMarqueeProgressBar { get; set; }
        public bool EnableCallbackTimer { get; set; }
        public TaskDialogCallback Callback { get; set; }
        public object CallbackData { get; set; }
    }
}
