// Stand-in for the outside TaskDialogInterop library: how a task dialog was closed.
namespace TaskDialogInterop
{
    public class TaskDialogResult
    {
        public TaskDialogSimpleResult Result { get; set; }
        /// <summary>Index into CustomButtons of the button pressed; null when no custom button closed the dialog.</summary>
        public int? CustomButtonResult { get; set; }
        public bool? VerificationChecked { get; set; }
    }
}
