// Stand-in for the outside TaskDialogInterop library: the standard button sets of a task dialog.
namespace TaskDialogInterop
{
    public enum TaskDialogCommonButtons { None, OK, OKCancel, YesNo, YesNoCancel, Close }
}
