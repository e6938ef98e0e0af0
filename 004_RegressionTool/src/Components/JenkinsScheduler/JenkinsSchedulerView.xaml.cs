/*
 * Shows the Jenkins user's schedules in a grid and lets them be added, edited, deleted and started
 * now, all through the one JenkinsScheduler made in the constructor. Each server call runs through
 * Utils.ExecuteActionInBackground, and the grid is reloaded or a result shown only when that
 * returns true. Adding and editing share one form, whose Apply callback saves and then reloads the
 * grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.JenkinsScheduler
{
    /// <summary>
    /// The Jenkins Scheduler tab: the schedules the plugin server keeps for the user, which can be
    /// added, edited, deleted and started at once.
    /// </summary>
    public partial class JenkinsSchedulerView : UserControl
    {
        private readonly JenkinsScheduler _Scheduler;

        public JenkinsSchedulerView(JenkinsUser user)
        {
            _Scheduler = new JenkinsScheduler(user);
            InitializeComponent();
            // The first load waits for Loaded so the grid exists before the background call; it
            // runs again on any later Loaded.
            Loaded += (s, e) => RefreshSchedules();
        }

        private JenkinsSchedulerItem_VM SelectedSchedule { get { return SchedulesGrid.SelectedItem as JenkinsSchedulerItem_VM; } }

        private void RefreshSchedules()
        {
            IEnumerable<JenkinsSchedulerItem> schedules = null;
            // schedules is filled inside the lambda and read only when the call returns true, so a
            // failed load leaves the old rows in place.
            if (Utils.ExecuteActionInBackground(() => schedules = _Scheduler.LoadSchedules(), "Loading list of schedules...", "Loading"))
                SchedulesGrid.ItemsSource = schedules.Select(x => new JenkinsSchedulerItem_VM(x)).ToList();
        }

        /// <summary>Shows the schedule form; applying it runs <paramref name="save"/> on the schedule and reloads the list.</summary>
        private void ShowScheduleForm(JenkinsSchedulerItem_VM viewModel, Action<JenkinsSchedulerItem> save)
        {
            // Apply is set here for both add and edit, so whichever save is passed, a successful
            // save reloads the grid.
            viewModel.Apply = item =>
            {
                if (Utils.ExecuteActionInBackground(() => save(item), "Saving schedule...", "Loading"))
                    RefreshSchedules();
            };
            DialogService.ShowDialog(new JenkinsSchedulerItemView(viewModel), new WindowOptions { Title = "Jenkins Schedule" });
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshSchedules();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            ShowScheduleForm(new JenkinsSchedulerItem_VM(_Scheduler), _Scheduler.AddSchedule);
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // The form edits a clone of the selected model, so closing it without applying leaves
            // the grid's row untouched.
            if (SelectedSchedule != null)
                ShowScheduleForm(new JenkinsSchedulerItem_VM((JenkinsSchedulerItem)SelectedSchedule.Model.Clone()), _Scheduler.UpdateSchedule);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            var schedule = SelectedSchedule;
            // The && chain stops early: nothing is deleted without a selected row and a yes
            // answer, and the list reloads only after the delete succeeds.
            if (schedule != null && DialogService.YesNoDialogResult($"Delete schedule '{schedule.Name}'?")
                && Utils.ExecuteActionInBackground(() => _Scheduler.DeleteSchedule(schedule.Model), "Deleting schedule...", "Loading"))
                RefreshSchedules();
        }

        private void RunNow_Click(object sender, RoutedEventArgs e)
        {
            var schedule = SelectedSchedule;
            // build is set by the background action and reported only when that action returns
            // true.
            string build = null;
            if (schedule != null && Utils.ExecuteActionInBackground(() => build = _Scheduler.RunNow(schedule.Model), "Starting test plan...", "Loading"))
                DialogService.ReportSuccess($"Schedule '{schedule.Name}' started", $"Jenkins build {build}");
        }
    }
}
