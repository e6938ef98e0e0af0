// Stand-in for the outside Xceed.Wpf.Toolkit library: a date and time box (here the up-down box).
namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : DateTimeUpDown
    {
    }
}
