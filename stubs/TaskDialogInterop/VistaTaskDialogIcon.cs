// Stand-in for the outside TaskDialogInterop library: the icon of a task dialog.
namespace TaskDialogInterop
{
    public enum VistaTaskDialogIcon { None, Information, Warning, Error, Shield }
}
