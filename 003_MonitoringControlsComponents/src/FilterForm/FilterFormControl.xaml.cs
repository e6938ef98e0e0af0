/*
 * A WPF filter panel that collects a date and time range and other criteria, shows them as a
 * one-line summary while its expander is collapsed, and raises OnApply so a host can query with
 * the current values. The constructor seeds the pickers from ZenraRel.serverTime. When both a
 * server time zone and boxBDType are set, RunClock works out the offset between the client and
 * server zones, runs a server clock that updates every minute, and records the defaults that
 * ClearFilter restores. Applying, by button or by Return inside the open expander, collapses the
 * panel and fires OnApply once. RunScheduledUpdate then arms a timer that keeps firing OnApply at
 * the chosen refresh interval. GetRequest and GetRequestAPI turn the current range into an XML
 * request or a tilde-separated string, and the TimeZonePicker index decides whether the pickers
 * show client or server time.
 */
using SolmeNex;
using SolmeNex.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MonitoringControls.Components.FilterForm
{
    /// <summary>
    /// Interaction logic for FilterFormControl.xaml
    /// </summary>
    public partial class FilterFormControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Clock timer created by RunClock; each tick refreshes timer_dateTime and the server clock
        /// text.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Server wall-clock time, computed as UTC plus the server offset. It stays
        /// DateTime.MinValue until RunClock succeeds, so the header then prints 0001-01-01 00:00 as
        /// ServerTime.
        /// </summary>
        public DateTime timer_dateTime;
        public string SelectedCorId
        {
            get { return (string)GetValue(SelectedCorIdProperty); }
            set { SetValue(SelectedCorIdProperty, value); }
        }
        /// <summary>
        /// Registered with no metadata, so the default is null and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty SelectedCorIdProperty = DependencyProperty.Register("SelectedCorId", typeof(string), typeof(FilterFormControl));
        public string SelectedBusId
        {
            get { return (string)GetValue(SelectedBusIdProperty); }
            set { SetValue(SelectedBusIdProperty, value); }
        }
        public static readonly DependencyProperty SelectedBusIdProperty = DependencyProperty.Register("SelectedBusId", typeof(string), typeof(FilterFormControl));

        /// <summary>
        /// Created lazily on the first apply and reused afterwards, so only one Tick handler is
        /// ever attached.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer ScheduleTimer;
        public event EventHandler OnApply;

        private ObservableCollection<string> CorIdList { get; set; }
        private ObservableCollection<string> BusIdList { get; set; }

        /// <summary>
        /// Values that ClearFilter restores. They start from the pickers' initial state and are
        /// overwritten by RunClock and by TimeZonePicker changes.
        /// </summary>
        DateTime defaultFromDate = DateTime.MinValue;
        DateTime defaultToDate = DateTime.MinValue;
        DateTime defaultFromTime = DateTime.MinValue;
        DateTime defaultToTime = DateTime.MinValue;
        /// <summary>
        /// Client UTC offset minus server offset, built from separate hour and minute parts. For
        /// example, a client at 02:00 and a server at 05:30 give -3 h -30 min. Adding it converts
        /// server time to client time, and subtracting it converts back.
        /// </summary>
        TimeSpan currentOffset = TimeSpan.Zero;
        /// <summary>
        /// Auto-refresh period in seconds; 0 means no scheduled refresh.
        /// </summary>
        int SchInterval = 0;

        public FilterFormControl()
        {
            // Set before InitializeComponent so that XAML bindings resolve against this control.
            DataContext = this;
            InitializeComponent();
            fromdate.SelectedDate = ZenraRel.serverTime;
            todate.SelectedDate = ZenraRel.serverTime;

            // These reads need all four pickers to hold values at this point, because .Value on an
            // empty nullable throws.
            defaultFromDate = fromdate.SelectedDate.Value;
            defaultToDate = todate.SelectedDate.Value;
            defaultFromTime = fromtime.Value.Value;
            defaultToTime = totime.Value.Value;

            // Without both settings no clock runs, currentOffset stays zero and the defaults keep
            // today's picker values.
            if (!string.IsNullOrEmpty(ZenraRel.serverTimeZone) && !string.IsNullOrEmpty(ZenraRel.boxBDType))
            {
                RunClock();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Builds the summary for a panel that starts collapsed, since no Collapsed event has
            // run yet to fill it in.
            if (!expander.IsExpanded)
                SetHeader();
        }

        private void expander_Collapsed(object sender, RoutedEventArgs e)
        {
            header.Visibility = Visibility.Visible;
            SetHeader();
        }

        /// <summary>
        /// Builds the collapsed summary as a series of Label='value'; pairs. A date uses the
        /// picker's typed text if that text parses, and otherwise the SelectedDate formatted as
        /// yyyy-MM-dd. For example, a from time of 08:05 gives " From Date='&lt;date&gt; 08:05';".
        /// </summary>
        private void SetHeader()
        {

            DateTime fromdateTmp = DateTime.MinValue, todateTmp = DateTime.MinValue;
            string sfromDate = "";
            string stoDate = "";
            if (DateTime.TryParse(fromdate.Text, out fromdateTmp))
            {
                sfromDate = fromdate.Text;
            }
            else
            {
              sfromDate = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", fromdate.SelectedDate);
            }

            if (DateTime.TryParse(todate.Text, out todateTmp))
            {
                stoDate = todate.Text;
            }
            else
            {
                stoDate = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", todate.SelectedDate);
            }

            StringBuilder sb = new StringBuilder();
            // Requires SelectedValue to be a ComboBoxItem. The item text "Date" selects the range
            // fields, and any other item selects Last N Minutes.
            if ((querybasedon.SelectedValue as ComboBoxItem).Content.ToString() == "Date")
            {
                sb.Append(" From Date='" + sfromDate + " " + fromtime.Value.GetValueOrDefault().ToString("HH:mm") + "';");
                sb.Append(" To Date='" + stoDate + " " + totime.Value.GetValueOrDefault().ToString("HH:mm") + "';");
            }
            else
            {
                sb.Append(" Last N Minutes='" + lastnminutes.Text + "';");
            }

            if (AutoRefreshPanel.Visibility == Visibility.Visible)
                sb.Append(" Auto Refresh='" + refresh.Text + "';");

            // Only panels that are currently visible contribute. Most of the later entries also
            // need non-empty text.
            if (busIdPanel.Visibility == Visibility.Visible)
                sb.Append(" BusTaskID='" + busIdBox.Text + "';");

            if (corIdPanel.Visibility == Visibility.Visible)
                sb.Append(" CorID='" + corrIdBox.Text + "';");

            if (TaskStatusBox.Visibility == Visibility.Visible)
            {
                // An unchecked box adds nothing, while a checked or indeterminate box adds
                // OnlyActiveProcesses.
                if (onlyactive_chk.IsChecked ?? true)
                    sb.Append(" OnlyActiveProcesses='Yes';");
            }

            if (!string.IsNullOrEmpty(streams.Text) && StreamsPanel.Visibility == Visibility.Visible)
                sb.Append(" Stream='" + streams.Text + "';");

            if (!string.IsNullOrEmpty(procNameBox.Text) && procNamePanel.Visibility == Visibility.Visible)
                sb.Append(" Process Name='" + procNameBox.Text + "';");

            if (!string.IsNullOrEmpty(msgStatIdBox.Text) && msgStatIdPanel.Visibility == Visibility.Visible)
                sb.Append(" Msg Stat ID='" + msgStatIdBox.Text + "';");

            if (!string.IsNullOrEmpty(recordToStartBox.Text) && recordToStart.Visibility == Visibility.Visible)
                sb.Append(" Records To Start='" + recordToStartBox.Text + "';");

            if (!string.IsNullOrEmpty(noOfRecordsBox.Text) && noOfRecords.Visibility == Visibility.Visible)
                sb.Append(" No Of Records='" + noOfRecordsBox.Text + "';");

            if (!string.IsNullOrEmpty(processingstatus.Text) && ProcessingStatus.Visibility == Visibility.Visible)
                sb.Append(" Processing Status='" + processingstatus.Text + "';");        

            if (!string.IsNullOrEmpty(streamCategoryBox.Text) && streamCategory.Visibility == Visibility.Visible)
                sb.Append(" Stream Category='" + streamCategoryBox.Text + "';");

            if (!string.IsNullOrEmpty(maxrecord.Text) && MaxRecord.Visibility == Visibility.Visible)
                sb.Append(" Max Records='" + maxrecord.Text + "';");

            // ShowTimeAs and ServerTime are added whatever the visibility of the other panels.
            sb.Append("    ShowTimeAs='" + (TimeZonePicker.SelectionBoxItem.ToString()) + "';");
            sb.Append(" ServerTime='" + timer_dateTime.ToString("yyyy-MM-dd HH:mm") + "';");

            // The 500-record note survives a rebuild only if the previous text already ended with
            // it. Because it is appended again, it stays on later rebuilds too.
            if (headerText.Text.EndsWith("The number of records is limited by 500."))
                sb.Append("           The number of records is limited by 500.");

            headerText.Text = sb.ToString();

        }
        /// <summary>
        /// Public entry point so a host can refresh the summary after changing fields or the header
        /// text.
        /// </summary>
        public void UpdateHeader()
        {
            SetHeader();
        }

        private void expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Guards against the event firing before the header element is available.
            if (header != null)
                header.Visibility = Visibility.Collapsed;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ProcessRefresh();
        }

        /// <summary>
        /// The order matters. Collapsing first builds the summary through expander_Collapsed,
        /// OnApply then runs the query, and re-arming the schedule last makes the next automatic
        /// refresh come a full interval after this manual one.
        /// </summary>
        private void ProcessRefresh()
        {
            expander.IsExpanded = false;
            if (OnApply != null)
                OnApply(this, EventArgs.Empty);
            RunScheduledUpdate();
        }
        /// <summary>
        /// Does nothing unless ZenraRel.serverTimeZone parses as a TimeSpan such as "05:30".
        /// Otherwise no offset, defaults or clock are set up here.
        /// </summary>
        public void RunClock()
        {
            TimeSpan target;
            if(TimeSpan.TryParse(ZenraRel.serverTimeZone, out target))
            {
                DateTime utc = DateTime.UtcNow;
                TimeSpan clientTimeZone = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                currentOffset = new TimeSpan(clientTimeZone.Hours - target.Hours, clientTimeZone.Minutes - target.Minutes, 0);
                // Server time is UTC shifted by the parsed hours and minutes. The DateTime keeps
                // Kind Utc, but it holds server wall-clock time.
                timer_dateTime = utc.AddHours(target.Hours).AddMinutes(target.Minutes);
                clockBox_2.Text = "Server Time: " + timer_dateTime.ToString("yyyy-MM-dd HH:mm");

                DateTime sFrom = new DateTime(timer_dateTime.Year, timer_dateTime.Month, timer_dateTime.Day, timer_dateTime.Hour, timer_dateTime.Minute, timer_dateTime.Second);
                // Rounds down to the start of the current hour and keeps the seconds, so 14:37:12
                // becomes 14:00:12.
                sFrom = sFrom.AddMinutes(-sFrom.Minute);

                // Index 0 shows client time: the start of the server hour is converted to client
                // time, and the end is 23:59 on the local day. Any other index shows server time,
                // with the end at 23:59 of the server day.
                if(TimeZonePicker.SelectedIndex == 0)
                {
                    fromtime.Value = sFrom.AddHours(currentOffset.Hours).AddMinutes(currentOffset.Minutes);
                    totime.Value = DateTime.Parse("23:59");
                }
                else
                {
                    fromtime.Value = sFrom;
                    totime.Value = sFrom.Date.AddHours(23).AddMinutes(59);
                }
                // The date pickers take their dates from the time values, so each date matches its
                // time.
                fromdate.SelectedDate = fromtime.Value;
                todate.SelectedDate = totime.Value;

                defaultFromDate = fromdate.SelectedDate.Value;
                defaultToDate = todate.SelectedDate.Value;
                // The default from-time is midnight of the from date and the default to-time is
                // 23:59 of the to date. ClearFilter therefore restores a whole day rather than the
                // start-of-hour value set above.
                defaultFromTime = fromtime.Value.Value.AddHours(-fromtime.Value.Value.Hour).AddMinutes(-fromtime.Value.Value.Minute);
                defaultToTime = totime.Value.Value.AddHours(-totime.Value.Value.Hour).AddMinutes(-totime.Value.Value.Minute).AddHours(23).AddMinutes(59);
                clockBox_3.Text = "Server Time Zone: UTC" + ZenraRel.serverTimeZone;
                // The first tick comes one minute after start, so until then the clock shows the
                // value computed above.
                timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromMinutes(1);
                timer.Start();

                timer.Tick += delegate (object s, EventArgs a) 
                {
                    // Each tick recomputes from UtcNow instead of adding a minute, so timer drift
                    // never builds up. Only the clock and timer_dateTime change, not the pickers.
                    DateTime sinner = DateTime.UtcNow.AddHours(target.Hours).AddMinutes(target.Minutes);
                    clockBox_2.Text = "Server Time: " + sinner.ToString("yyyy-MM-dd HH:mm");
                    this.timer_dateTime = sinner;
                    this.InvalidateVisual();
                };
            }
        }

        private void RunScheduledUpdate()
        {
            // Preset indexes map to seconds: 0 is off, then 10, 30, 60 and 3000. Other input is
            // typed text read as minutes, so "5" gives 300 seconds, and non-numeric or values
            // below 1 give 0, which means off.
            switch (refresh.SelectedIndex)
            {
                case 0:
                    SchInterval = 0;
                    break;
                case 1:
                    SchInterval = 10;
                    break;
                case 2:
                    SchInterval = 30;
                    break;
                case 3:
                    SchInterval = 60;
                    break;
                case 4:
                    SchInterval = 3000;
                    break;
                default:
                    int.TryParse(refresh.Text, out SchInterval);
                    if (SchInterval < 1) SchInterval = 0;
                    SchInterval *= 60;
                    break;
            }

            if (ScheduleTimer == null)
            {
                //Initialized the refresh timer
                ScheduleTimer = new System.Windows.Threading.DispatcherTimer();
                ScheduleTimer.Tick += (object sender, EventArgs e) =>
                {
                    // Stopping and restarting around OnApply resets the interval, so the next
                    // refresh is measured from when the handler finishes.
                    ScheduleTimer.Stop();
                    if (OnApply != null)
                        OnApply(this, EventArgs.Empty);
                    ScheduleTimer.Start();
                };
            }
            // Stops before changing the interval and restarts only for a positive period, so
            // choosing off leaves the timer stopped.
            ScheduleTimer.Stop();
            ScheduleTimer.Interval = new TimeSpan(0, 0, 0, SchInterval, 0);
            if (SchInterval > 0) ScheduleTimer.Start();
        }

        /// <summary>
        /// Builds the XML query from the pickers as shown, with no time-zone shift. Dates use
        /// yyyy-MM-dd and times use HHmm, so 08:05 becomes "0805". An empty time picker falls back
        /// to 0001-01-01 00:00 and gives "0000".
        /// </summary>
        internal string GetRequest()
        {
            StringBuilder sbGenrerator = new StringBuilder();
            sbGenrerator.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sbGenrerator.AppendLine("<EagleDBMLRequest version=\"2\">");
            sbGenrerator.AppendLine("<RESULTFORMAT>EAGLEDBML</RESULTFORMAT>");
            sbGenrerator.AppendLine("<REQUEST>");
            sbGenrerator.AppendLine("<MSG_TYPE>ORCH_QUERY</MSG_TYPE>");
            sbGenrerator.AppendLine("<SUB_MSG_TYPE>" + MonitoringControls.Data.DataStorage.HARDCODED_SUB_MSG_TYPE + "</SUB_MSG_TYPE>");
            sbGenrerator.AppendLine("<INPUT_PAR>");
            sbGenrerator.AppendLine("<PAR><TAG>return_duplicates</TAG><VAL>Y</VAL></PAR>");
            sbGenrerator.AppendLine("<PAR><TAG>tag944</TAG><VAL>" + ZenraRel.GetUser() + "</VAL></PAR>");
            sbGenrerator.AppendLine("<PAR><TAG>start_date</TAG><VAL>" + DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", fromdate.SelectedDate) + "</VAL></PAR>");
            sbGenrerator.AppendLine("<PAR><TAG>end_date</TAG><VAL>" + DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", todate.SelectedDate) + "</VAL></PAR>");
            sbGenrerator.AppendLine("<PAR><TAG>start_time</TAG><VAL>" + fromtime.Value.GetValueOrDefault().ToString("HHmm") + "</VAL></PAR>");
            sbGenrerator.AppendLine("<PAR><TAG>end_time</TAG><VAL>" + totime.Value.GetValueOrDefault().ToString("HHmm") + "</VAL></PAR>");
            sbGenrerator.AppendLine("</INPUT_PAR>");
            sbGenrerator.AppendLine("</REQUEST>");
            sbGenrerator.AppendLine("</EagleDBMLRequest>");

            return sbGenrerator.ToString();
        }

        public string GetRequestAPI()
        {
            // An empty string tells the caller that the range is incomplete.
            if (fromtime.Value == null || totime.Value == null || fromdate.SelectedDate == null || todate.SelectedDate == null)
                return "";

            // In client-time mode the date of each date picker is combined with the time of day
            // from its time picker. Subtracting currentOffset then gives server time, and both the
            // date and the time are taken from the shifted value. For example, 01:00 on day D with
            // an offset of +3 h becomes 22:00 on day D-1.
            if(TimeZonePicker.SelectedIndex == 0)
            {
                DateTime fromdate = this.fromdate.SelectedDate.Value;
                DateTime fromFullDateTime = fromdate.AddHours(-fromdate.Hour).AddMinutes(-fromdate.Minute).AddSeconds(-fromdate.Second).AddHours(fromtime.Value.Value.Hour).AddMinutes(fromtime.Value.Value.Minute).AddSeconds(fromtime.Value.Value.Second);

                DateTime todate = this.todate.SelectedDate.Value;
                DateTime toFullDateTime = todate.AddHours(-todate.Hour).AddMinutes(-todate.Minute).AddSeconds(-todate.Second).AddHours(totime.Value.Value.Hour).AddMinutes(totime.Value.Value.Minute).AddSeconds(totime.Value.Value.Second);

                string[] request = new string[] {
                    "GetEJMTasks",
                    ZenraRel.GetUser(),
                    DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", fromFullDateTime.AddHours(-currentOffset.Hours).AddMinutes(-currentOffset.Minutes)),
                    DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", toFullDateTime.AddHours(-currentOffset.Hours).AddMinutes(-currentOffset.Minutes)),
                    fromFullDateTime.AddHours(-currentOffset.Hours).AddMinutes(-currentOffset.Minutes).ToString("HHmm"),
                    toFullDateTime.AddHours(-currentOffset.Hours).AddMinutes(-currentOffset.Minutes).ToString("HHmm")
                };

                // The fields, joined by "~", are the literal GetEJMTasks, the user, the start
                // date, the end date, the start time and the end time.
                return string.Join("~", request);
                

            }
            else
            {
                // In server-time mode the pickers already hold server time. Typed date text is
                // used when it parses, and otherwise the SelectedDate is used.
                DateTime sfromDate = DateTime.MinValue, stoDate = DateTime.MinValue;

                string sfromDateSTR = "";
                string stoDateSTR = "";
                if (DateTime.TryParse(fromdate.Text, out sfromDate))
                {
                    sfromDateSTR = sfromDate.ToString("yyyy-MM-dd");
                }
                else
                {
                    sfromDateSTR = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", fromdate.SelectedDate);
                }

                if (DateTime.TryParse(todate.Text, out stoDate))
                {
                    stoDateSTR = stoDate.ToString("yyyy-MM-dd");
                }
                else
                {
                    stoDateSTR = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", todate.SelectedDate);
                }


                string[] request = new string[] {
                    "GetEJMTasks",
                    ZenraRel.GetUser(),
                    sfromDateSTR,
                    stoDateSTR,
                    (fromtime.Value?.ToString("HHmm")),
                    (totime.Value?.ToString("HHmm"))
                };

                return string.Join("~", request);
            }
        }

        private void btnClean_Click(object sender, RoutedEventArgs e)
        {
            ClearFilter();
        }

        /// <summary>
        /// Resets the range to the stored defaults, empties the text fields, moves each combo box
        /// to its first item and sets max records to 500, then rebuilds the summary. Resetting
        /// querybasedon runs QueryBasedOn_SelectionChanged when the index actually changes.
        /// </summary>
        public void ClearFilter()
        {
            int recordSet = 500;
            todate.SelectedDate = defaultToDate;
            fromdate.SelectedDate = defaultFromDate;

            totime.Value = defaultToTime;
            fromtime.Value = defaultFromTime;

            busIdBox.Text = "";
            procNameBox.Text = "";
            pforileNameBox.Text = "";
            fileNameBox.Text = "";
            msgStatIdBox.Text = "";
            recordToStartBox.Text = "";
            corrIdBox.Text = "";
            noOfRecordsBox.Text = "";
            streamCategoryBox.Text = "";

            spokeSSIDBox.Text = "";
            deltaBsedUIDBox.Text = "";
            feedTypeBox.Text = "";

            TaskStatusBox.SelectedIndex = 0;
            processingstatus.SelectedIndex = 0;
            querybasedon.SelectedIndex = 0;
            orderdatabycolumn.SelectedIndex = 0;
            orderdirection.SelectedIndex = 0;
            maxrecord.Value = recordSet;
            batchDBox.Text = "";
            schemaDBox.Text = "";
            SetHeader();
        }

        #region NotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name only when a listener is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Converts the range shown in the pickers between client and server time whenever the zone
        /// choice changes. It stops early if any picker is empty, or if the time still has year 1,
        /// which marks an unset DateTime.
        /// </summary>
        private void TimeZonePicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!fromtime.Value.HasValue || !totime.Value.HasValue || !fromdate.SelectedDate.HasValue || !todate.SelectedDate.HasValue)
                return;
            if (fromtime.Value.Value.Year == 1)
                return;
            var comb = sender as ComboBox;
            if (comb == null)
                return;
            // Rebuilding from the separate parts drops any milliseconds.
            DateTime fullDateTimeFrom = new DateTime(fromdate.SelectedDate.Value.Year, fromdate.SelectedDate.Value.Month, fromdate.SelectedDate.Value.Day, fromtime.Value.Value.Hour, fromtime.Value.Value.Minute, fromtime.Value.Value.Second);
            DateTime fullDateTimeTo = new DateTime(todate.SelectedDate.Value.Year, todate.SelectedDate.Value.Month, todate.SelectedDate.Value.Day, totime.Value.Value.Hour, totime.Value.Value.Minute, totime.Value.Value.Second);

            // Index 0 adds currentOffset to go from server time to client time, and any other
            // index subtracts it. The default dates move to the local or server day, but the
            // default times stay unchanged.
            if (comb.SelectedIndex == 0)
            {
                defaultFromDate = DateTime.Now;
                defaultToDate= DateTime.Now;
                fromtime.Value = fullDateTimeFrom.AddHours(currentOffset.Hours).AddMinutes(currentOffset.Minutes);
                totime.Value = fullDateTimeTo.AddHours(currentOffset.Hours).AddMinutes(currentOffset.Minutes);
            }
            else
            {
                defaultFromDate = timer_dateTime;
                defaultToDate = timer_dateTime;
                fromtime.Value = fullDateTimeFrom.AddHours(-currentOffset.Hours).AddMinutes(-currentOffset.Minutes);
                totime.Value = fullDateTimeTo.AddHours(-currentOffset.Hours).AddMinutes(-currentOffset.Minutes);
            }
            // The date pickers follow the shifted times, so a range that crosses midnight also
            // moves to the new date.
            fromdate.SelectedDate = fromtime.Value;
            todate.SelectedDate = totime.Value;
        }

        private void expander_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return inside the open expander applies the filter. Marking the event handled stops
            // it from being processed any further.
            if (e.Key == Key.Return && (sender as Expander).IsExpanded)
            {
                Keyboard.Focus(this);
                this.Focus();
                ProcessRefresh();
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Swaps between the date and time fields and the Last N Minutes field, using the same
        /// "Date" check as SetHeader. It requires the selected value to be a ComboBoxItem.
        /// </summary>
        private void QueryBasedOn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selection = sender as ComboBox;
            ComboBoxItem selectedItem = selection.SelectedValue as ComboBoxItem;
            if (selectedItem.Content.ToString() == "Date")
            {
                FromDate.Visibility = Visibility.Visible;
                FromTime.Visibility = Visibility.Visible;
                ToDate.Visibility = Visibility.Visible;
                ToTime.Visibility = Visibility.Visible;
                LastNMinutes.Visibility = Visibility.Collapsed;
            }
            else
            {
                FromDate.Visibility = Visibility.Collapsed;
                FromTime.Visibility = Visibility.Collapsed;
                ToDate.Visibility = Visibility.Collapsed;
                ToTime.Visibility = Visibility.Collapsed;
                LastNMinutes.Visibility = Visibility.Visible;
            }

           
        }
    }
}
