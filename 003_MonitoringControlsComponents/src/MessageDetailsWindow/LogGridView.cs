/*
 * LogGridView adds a raw_view string to CommonGridView, while LogGridItem holds one log entry's
 * text fields and a brush and renders them as one line.
 */
using MonitoringControls.Components.CommonGrid;
using System.Windows.Media;

namespace MonitoringControls.Components.MessageDetailsWindow
{
    public class LogGridView : CommonGridView
    {

        public string raw_view { get;  set; }

   
    }

    public class LogGridItem
    {
        public string severity { get; set; }
        public string task { get; set; }
        public string code { get; set; }
        public string message { get; set; }
        public string message_full { get; set; }
        public string action { get; set; }
        public string localtime { get; set; }
        public string location { get; set; }
        public string location_line { get; set; }

        public SolidColorBrush brush { get; set; }

        public override string ToString()
        {
            return localtime + " - [" + severity + "] " + message_full + (string.IsNullOrEmpty(location) ? "" : " [location -" + location +", line "+ location_line+ "]" );
        }
    }

}
