// Stand-in for the outside Xceed.Wpf.Toolkit library: a time box (here the up-down box showing the time).
namespace Xceed.Wpf.Toolkit
{
    public class TimePicker : DateTimeUpDown
    {
        public TimePicker()
        {
            Format = DateTimeFormat.ShortTime;
        }
    }
}
