// Stand-in for the outside TaskDialogInterop library: what a callback may change on an open task dialog.
namespace TaskDialogInterop
{
    public interface IActiveTaskDialog
    {
        void SetWindowTitle(string title);
        void SetMainInstruction(string text);
        void SetContent(string text);
        void SetExpandedInformation(string text);
        void SetProgressBarPosition(int position);
        void SetProgressBarRange(int minimum, int maximum);
        void SetProgressBarMarquee(bool marquee, int speed);
    }
}
