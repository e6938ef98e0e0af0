using System.Collections.Generic;
using System.Linq;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.JenkinsScheduler
{
    /// <summary>
    /// The schedules kept by the Jenkins plugin server of a Jenkins user, and the regions they can
    /// run on.
    /// </summary>
    public class JenkinsScheduler
    {
        public JenkinsUser User { get; private set; }

        public JenkinsScheduler(JenkinsUser user)
        {
            User = user;
        }

        public IEnumerable<RegionItem> LoadAvailableRegions()
        {
            return JenkinsApiHelper.GetListOfAvailableRegions(User).Select(x => new RegionItem(x)).ToList();
        }

        public IEnumerable<JenkinsSchedulerItem> LoadSchedules()
        {
            return JenkinsApiHelper.GetListOfAvailableSchedules(User).Select(x => new JenkinsSchedulerItem(x, this)).ToList();
        }

        public void AddSchedule(JenkinsSchedulerItem item)
        {
            JenkinsApiHelper.AddSchedule(User, item.BuildScheduleObj());
        }

        public void UpdateSchedule(JenkinsSchedulerItem item)
        {
            JenkinsApiHelper.UpdateSchedule(User, item.BuildScheduleObj());
        }

        public void DeleteSchedule(JenkinsSchedulerItem item)
        {
            JenkinsApiHelper.DeleteSchedule(User, item.Name);
        }

        /// <summary>Starts the schedule's test plan now; returns the number of the Jenkins build.</summary>
        public string RunNow(JenkinsSchedulerItem item)
        {
            return JenkinsApiHelper.RunNow(User, item.Name);
        }
    }
}
