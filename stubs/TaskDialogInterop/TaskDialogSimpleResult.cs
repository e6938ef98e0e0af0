// Stand-in for the outside TaskDialogInterop library: which standard button closed a task dialog.
namespace TaskDialogInterop
{
    public enum TaskDialogSimpleResult { None, Ok, Cancel, Yes, No, Close }
}
