// Stand-in for the outside TaskDialogInterop library: what a task dialog tells its callback.
// Created, Timer (every tick while EnableCallbackTimer is set), ButtonClicked and Destroyed come from
// the dialog; the callback sets one of the others to say it handled a tick.
namespace TaskDialogInterop
{
    public enum VistaTaskDialogNotification { Created, Timer, ButtonClicked, Destroyed, TaskDialogCreated, TimerTick, TickCountUpdate, UpdateContent, TDN_VERIFICATION }
}
