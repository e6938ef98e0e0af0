/*
 * Window that pairs a MessageDetailsGrid with a message log view over one shared DataStorage. The
 * argument constructor gives the storage to both, titles the window and requests the first page
 * for a stat id. Each row then selected in the grid is handed to the log view. Two nested
 * converters size and shift tab headers from a ContentPresenter's measured size.
 */
using MonitoringControls.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;


namespace MonitoringControls.Components.MessageDetailsWindow
{
    public partial class MessageDetailsWindow : Window
    {
        /// <summary>
        /// Offset given to the argument constructor and passed on to the log view; it stays zero
        /// when the parameterless constructor is used.
        /// </summary>
        TimeSpan timeOffset;
        public MessageDetailsWindow()
        {
            InitializeComponent();
        }

        public DataStorage EJMDataStorage { get; set; }

        public void SetDataStorage(DataStorage storage)
        {
            EJMDataStorage = storage;
            messageLogView.SetDataStorage(storage);
            messageDetailsGrid.SetDataStorage(storage);
        }


        /// <summary>
        /// SetDataStorage runs before ShowDetails, so the grid already holds the storage it reads
        /// paging totals from.
        /// </summary>
        public MessageDetailsWindow(string msg_stat_id, string streamName, DataStorage ds, TimeSpan ts)
        {
            InitializeComponent();
            SetDataStorage(ds);
            timeOffset = ts;
            Title = "Message Details " + streamName + " (" + msg_stat_id + ")";
            messageDetailsGrid.ShowDetails(msg_stat_id, ds, timeOffset, true, 1);

        }

        private void messageDetailsGrid_SelectionChanged(object sender, MessageDetailsGrid.MsgDetailsGridEventArgs e)
        {
                messageLogView.ShowDetails(e.SelectedItem.msg_detail_id.ToString(), e.SelectedItem.reference_no , timeOffset, e);
        }

        /// <summary>
        /// Applies a detail id filter to the grid. Null or empty input is ignored, and non-numeric
        /// text makes Convert.ToInt32 throw.
        /// </summary>
        public void SetFilter(string msgDetailID)
        {
            if (!string.IsNullOrEmpty(msgDetailID))
            {
                messageDetailsGrid.SetMsgDetailFilter(Convert.ToInt32(msgDetailID));
            }
        }


        public class ContentToPathConverter : MarkupExtension, IValueConverter
        {
            private static ContentToPathConverter _instance;
            private static readonly ContentToPathConverter value = new ContentToPathConverter();
            public static ContentToPathConverter Value
            {
                get { return value; }
            }
            /// <summary>
            /// Builds a tab outline from the presenter's size scaled by 1.2, with 10 as the minimum
            /// for each side. Example: a 50 by 20 presenter gives width 60 and height 24, and the
            /// outline ends at (91.2, 0).
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                double height = 10;
                double width = 10;

                if (value != null)
                {
                    var element = (ContentPresenter)value;
                    height = element.ActualHeight > 10 ? 1.2 * element.ActualHeight : 10;
                    width = element.ActualWidth > 10 ? 1.2 * element.ActualWidth : 10;
                }

                var pscPath = new PathSegmentCollection(4);
                pscPath.Add(new LineSegment(new Point(1, 0.7 * height), true)); //add right corner of the tab
                pscPath.Add(new BezierSegment(new Point(1, 0.9 * height), new Point(0.1 * height, height), new Point(0.2 * height, height), true));
                pscPath.Add(new LineSegment(new Point(width, height), true));
                pscPath.Add(new BezierSegment(new Point(width + 0.6 * height, height), new Point(width + height, 0), new Point(width + height * 1.3, 0), true)); //add right corner of the tab
                return pscPath;
            }
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// XAML markup use gets one lazily created instance, which is reused for every later
            /// use.
            /// </summary>
            public override object ProvideValue(IServiceProvider serviceProvider)
            {
                return _instance ?? (_instance = new ContentToPathConverter());
            }
        }

        public class ContentToMarginConverter : IValueConverter
        {
            private static readonly ContentToMarginConverter value = new ContentToMarginConverter();
            public static ContentToMarginConverter Value
            {
                get { return value; }
            }
            /// <summary>
            /// Returns a negative right margin equal to the presenter's height, which pulls the
            /// right edge in by that amount. The value must be a ContentPresenter or the cast
            /// throws.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return new Thickness(0, 0, -((ContentPresenter)value).ActualHeight, 0);
            }
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
