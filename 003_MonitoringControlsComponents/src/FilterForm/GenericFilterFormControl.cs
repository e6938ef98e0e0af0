/*
 * Code-behind for a filter panel in an expander that is its own binding source. Applying collapses
 * the expander unless pinned, raises OnApply and re-arms a timer that repeats OnApply on an
 * interval. When ZenraRel.serverTimeZone and ZenraRel.boxBDType are both set, a one-minute timer
 * keeps timer_dateTime at server time. Other handlers clear a clicked FilterFormItem, reset an
 * autocomplete box that picks its first entry, and toggle a header against the expander.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SolmeNex;
using SolmeNex.Core;
using SolmeNex.Controls;


namespace MonitoringControls.Components.FilterForm
{
  /// <summary>
  /// Логика взаимодействия для GenericFilterFormControl.xaml
  /// </summary>
  public partial class GenericFilterFormControl : UserControl, INotifyPropertyChanged
  {
    public event EventHandler OnApply;

    public GenericFilterFormControl()
    {
      // Set before InitializeComponent so the XAML's bindings resolve against this control.
      DataContext = this;
      InitializeComponent();
      if (!string.IsNullOrEmpty(ZenraRel.serverTimeZone) && !string.IsNullOrEmpty(ZenraRel.boxBDType))
        RunClock();
    }
    
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();      
    }

    private void expander_Collapsed(object sender, RoutedEventArgs e)
    {
      header.Visibility = Visibility.Visible;
    }

    private void expander_Expanded(object sender, RoutedEventArgs e)
    {
        // The null check guards against this firing before header is assigned.
        if (header != null) header.Visibility = Visibility.Collapsed;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        ProcessRefresh();
    }

    private void ProcessRefresh()
    {
        // IsChecked is read through .Value, so the pin toggle must hold a non-null state here.
        if (!PinBtn.IsChecked.Value)
        {
            expander.IsExpanded = false;
        }

        // OnApply fires first, then RunScheduledUpdate restarts the periodic timer so the next
        // automatic apply counts from this manual one.
        if (OnApply != null) OnApply(this, new EventArgs());
        RunScheduledUpdate();
    }
    
    #region ValidationProperties

    private TimeSpan currentOffset = new TimeSpan();

    public DateTime timer_dateTime;
    DispatcherTimer timer;

    public void RunClock()
    {
      TimeSpan serverOffset;
      // Only the Hours and Minutes parts of the offset are used: "05:30" gives UTC plus 5 h 30
      // min, "-03:00" gives UTC minus 3 h.
      if (TimeSpan.TryParse(ZenraRel.serverTimeZone, out serverOffset))
      {
        DateTime utcTime = DateTime.UtcNow;
        var localOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);

        // Local minus server offset, part by part: local +02:00 and server +03:00 give -1 h.
        currentOffset = new TimeSpan(localOffset.Hours - serverOffset.Hours, localOffset.Minutes - serverOffset.Minutes,
          0);

        timer_dateTime = utcTime.AddHours(serverOffset.Hours).AddMinutes(serverOffset.Minutes);

        DateTime timerDateMinHour = new DateTime(timer_dateTime.Year, timer_dateTime.Month, timer_dateTime.Day,
          timer_dateTime.Hour, timer_dateTime.Minute, timer_dateTime.Second);

        DateTime timerDateMaxHour = new DateTime(timer_dateTime.Year, timer_dateTime.Month, timer_dateTime.Day,
          timer_dateTime.Hour, timer_dateTime.Minute, timer_dateTime.Second);

        timerDateMinHour = timerDateMinHour.AddMinutes(-timerDateMinHour.Minute);
        timerDateMaxHour = timerDateMaxHour.AddMinutes(-timerDateMaxHour.Minute).AddMinutes(59);

        timer = new DispatcherTimer();
        // Attaching Tick after Start still catches the first tick, which comes a full minute
        // later.
        timer.Interval = TimeSpan.FromMinutes(1);
        timer.Start();
        timer.Tick += new EventHandler((s, a) =>
        {
          // Recomputed from UtcNow on each tick rather than adding a minute, so timer drift does
          // not accumulate.
          DateTime serverCurrentTime = DateTime.UtcNow.AddHours(serverOffset.Hours).AddMinutes(serverOffset.Minutes);
          timer_dateTime = serverCurrentTime;

          if (!expander.IsExpanded)
          {
          }

          this.InvalidateVisual();
        });
      }
    }
        #endregion
    
    #region Scheduled update

        private int SchInterval = 0;

        private DispatcherTimer ScheduleTimer;

        private void RunScheduledUpdate()
        {

            if (ScheduleTimer == null)
            {
                ScheduleTimer = new DispatcherTimer();
                ScheduleTimer.Tick += new EventHandler((sender, e) =>
                {
                    // Stopping around OnApply makes the next interval count from when the handlers
                    // finish.
                    ScheduleTimer.Stop();

                    if (OnApply != null) OnApply(this, new EventArgs());

                    ScheduleTimer.Start();

                });

            }
            ScheduleTimer.Stop();
            // SchInterval is in seconds; at 0, its initial value, the timer stays stopped after
            // this call.
            ScheduleTimer.Interval = new TimeSpan(0, 0, 0, SchInterval, 0);
            if (SchInterval > 0) ScheduleTimer.Start();
        }
  
    internal string GetRequest()
    {
      StringBuilder sb = new StringBuilder();


      return sb.ToString();
    }
  
    #endregion
    
    #region Clear

        private void btnClean_Click(object sender, RoutedEventArgs e)
        {
            ClearFilter();
        }

        public void ClearFilter()
        {
          
        }

    #endregion

        #region INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private void TimeZonePicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void expander_PreviewKeyDown(object sender, KeyEventArgs e)
        {
          // Return while the expander is open does nothing here; any other key is passed to this
          // control's OnKeyDown.
          if (e.Key == Key.Return && ((sender as Expander).IsExpanded))
          {
          }
          else
            base.OnKeyDown(e);
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
          var textBlock = sender as TextBlock;

          if (textBlock != null)
          {
            // Only a text block whose DataContext is a FilterFormItem clears anything; that item's
            // ClearFilter override decides what is reset.
            var viewModel = textBlock.DataContext as FilterFormItem;

            if (viewModel != null)
            {
              viewModel.ClearFilter();
            }
          }
          
        }

        private void IWSAutocompleatBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          var box = sender as IWSAutocompleatBox;

          if (box != null)
          {
            // Picking index 0 resets the box to no selection; the SelectionChanged this triggers
            // sees -1 and leaves it alone.
            if (box.SelectedIndex == 0)
            {
              box.SelectedIndex = -1;
            }
          }
        }
  }
}
