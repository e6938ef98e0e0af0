// Stand-in for the outside Xceed.Wpf.Toolkit library: how a date and time box shows its value.
namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat { FullDateTime, LongDate, LongTime, ShortDate, ShortTime, Custom }
}
