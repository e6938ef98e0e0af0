/*
 * Models one scheduled test run and the regions it can target, translating each between JSON
 * objects and bindable properties. A JenkinsSchedulerItem is filled either empty, from a JObject
 * parsed elsewhere, or by copying another item, and every property setter raises a change
 * notification. Before saving, IsValid gathers all form errors into one string, and
 * BuildScheduleObj writes the properties back under the same keys the JObject constructor reads.
 * RegionItem does the same round trip for a server entry, including its user name and password.
 */
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace RegressionTool.Components.JenkinsScheduler
{
    public class JenkinsSchedulerItem : NotifyPropertyChangedHelper, ICloneable
    {
        #region Properties

        /// <summary>
        /// Set only in the constructors; the copy constructor passes the same scheduler on, so
        /// clones share it.
        /// </summary>
        public JenkinsScheduler Scheduler { get; }

        /// <summary>
        /// Stays null until LoadAvailableRegions runs or the copy constructor copies it from
        /// another item.
        /// </summary>
        public IEnumerable<RegionItem> AvailableRegionItems { get; private set; }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; NotifyPropertyChanged("Name"); }
        }
        private string _Name = string.Empty;

        public RegressionTool.Components.Helpers.JiraLink JiraItem
        {
            get { return _JiraItem; }
            set { _JiraItem = value; NotifyPropertyChanged("JiraItem"); }
        }

        private RegressionTool.Components.Helpers.JiraLink _JiraItem = null;

        public string TestPlanName
        {
            get { return _TestPlanName; }
            set { _TestPlanName = value; NotifyPropertyChanged("TestPlanName"); }
        }

        private string _TestPlanName = string.Empty;

        public string RunProfilePath
        {
            get { return _RunProfilePath; }
            set { _RunProfilePath = value; NotifyPropertyChanged("RunProfilePath"); }
        }

        private string _RunProfilePath = string.Empty;

        public IEnumerable<string> Regions
        {
            get { return _Regions; }
            set { _Regions = value; NotifyPropertyChanged("Regions"); }
        }

        private IEnumerable<string> _Regions = null;

        public CronExpression Cron
        {
            get { return _Cron; }
            set { _Cron = value; NotifyPropertyChanged("Cron"); }
        }

        private CronExpression _Cron = null;
        private string _InitialCron;

        public string NotificationProfilePath
        {
            get { return _NotificationProfilePath; }
            set { _NotificationProfilePath = value; NotifyPropertyChanged("NotificationProfilePath"); }
        }

        public string NotificationProfileId {
            // Yields the file name without folder or extension, e.g. "C:\profiles\daily.json"
            // gives "daily"; empty when no path is set.
            get => !string.IsNullOrEmpty(NotificationProfilePath) ? Path.GetFileNameWithoutExtension(NotificationProfilePath) : string.Empty;
        }

        private string _NotificationProfilePath = string.Empty;

        #endregion

        public JenkinsSchedulerItem(JenkinsScheduler scheduler)
        {
            Scheduler = scheduler;
            // Starts with no regions and a default cron, so IsValid and BuildScheduleObj can run
            // on a fresh item.
            Regions = Enumerable.Empty<string>();
            Cron = new CronExpression();
        }
        
        public JenkinsSchedulerItem(JObject scheduleObj, JenkinsScheduler scheduler)
        {
            Scheduler = scheduler;

            // When scheduleObj is null, Cron and Regions stay null; a missing key also casts to a
            // null string.
            if (scheduleObj != null)
            {
                Name = (string)scheduleObj["schName"];
                TestPlanName = (string)scheduleObj["tpName"];

                string jiraItem = (string)scheduleObj["jiraItem"];

                if (!string.IsNullOrEmpty(jiraItem))
                {
                    JiraItem = new JiraLink("https://tracker.example", jiraItem, null, null, null);
                }

                if (scheduleObj["customParams"] != null)
                {
                    JArray customParams = (JArray)scheduleObj["customParams"];

                    // Each element is cast to JObject; names other than the two below are ignored,
                    // and a repeated name overwrites the earlier value.
                    foreach (JObject item in customParams)
                    {
                        string paramName = (string)item["name"];

                        if (paramName == "DistributionDefinition")
                        {
                            NotificationProfilePath = (string)item["value"];
                        }
                        else if (paramName == "ParameterOverridesProfilePath")
                        {
                            RunProfilePath = (string)item["value"];
                        }
                    }
                }

                string cron = (string)scheduleObj["cron"];
                _InitialCron = cron;
                Cron = new CronExpression(cron);

                JArray regions = (JArray)scheduleObj["regions"];

                if (regions != null)
                {
                    // The Select is deferred, so Regions reads the parsed array again each time it
                    // is enumerated.
                    Regions = regions.Select(x => x.ToString());
                }
            }
        }

        public JenkinsSchedulerItem(JenkinsSchedulerItem item)
        {
            Scheduler = item.Scheduler;
            Name = item.Name;
            // JiraItem and Cron get new instances, while Regions and AvailableRegionItems share
            // the source's references, so Clone gives an edit copy whose link and cron can change
            // without touching the original.
            JiraItem = item.JiraItem != null ? new JiraLink(item.JiraItem) : null;
            TestPlanName = item.TestPlanName;
            RunProfilePath = item.RunProfilePath;
            Regions = item.Regions;
            AvailableRegionItems = item.AvailableRegionItems;
            Cron = item.Cron != null ? (item.Cron.Clone()) as CronExpression : null;
            NotificationProfilePath = item.NotificationProfilePath;
        }

        #region Methods

        public void LoadAvailableRegions()
        {
            // Falls back to an empty sequence when no scheduler was given.
            AvailableRegionItems = Scheduler != null ? Scheduler.LoadAvailableRegions() : Enumerable.Empty<RegionItem>();
        }

        /// <summary>
        /// Check that item form is valid
        /// </summary>
        /// <returns>Error message, if exists, empty string, if vaild</returns>
        public string IsValid()
        {
            string errMessage = string.Empty;

            // Checks run independently and append lines, so one call can report several problems,
            // e.g. a 120-character name containing a space gets both the character and the length
            // message.
            if (string.IsNullOrEmpty(this.Name))
            {
                errMessage += "'Schedule Name' is not specified." + Environment.NewLine;
            }
            else if (Regex.IsMatch(this.Name, @".*[^a-zA-Z0-9_-].*"))
            {
                errMessage += "'Schedule Name' must contain only A-Z, a-z, 0-9, -, _ charaters." + Environment.NewLine;
            }

            // The null check is needed because Name can be null after loading from JSON, while
            // this check still runs when the character check failed.
            if (this.Name != null && this.Name.Length > 100)
            {
                errMessage += "'Schedule Name' can not be longer then 100 characters." + Environment.NewLine;
            }

            if (string.IsNullOrEmpty(this.TestPlanName))
            {
                errMessage += "'Test Plan Name' is not specified." + Environment.NewLine;
            }

            // Checked here because BuildScheduleObj reads JiraItem.IssueKey without a null check.
            if (this.JiraItem == null)
            {
                errMessage += "'Jira Item' is not specified. Please, select test plan from list of available test plans on the region." + Environment.NewLine;
            }

            if (Cron.IsAllDays == false)
            {
                errMessage += "'Day of the Week' is not specified. Need to select at least one day." + Environment.NewLine;
            }

            // Count() enumerates the sequence, so a deferred Regions query runs here.
            if (this.Regions == null || this.Regions.Count() == 0)
            {
                errMessage += "Region address(es) is not specified. Need to select at least one region address." + Environment.NewLine;
            }

            // Callers treat an empty string as valid; each error ends with a newline.
            return errMessage;
        }

        /// <summary>
        /// Writes the same keys the JObject constructor reads, so a loaded item saved unchanged
        /// keeps its fields apart from any custom parameters it ignores; expects JiraItem and Cron
        /// to be set, which IsValid checks.
        /// </summary>
        public JObject BuildScheduleObj()
        {
            JObject schObj = new JObject();

            schObj.Add("schName", this.Name);
            schObj.Add("tpName", this.TestPlanName);
            schObj.Add("jiraItem", JiraItem.IssueKey);

            schObj.Add("cron", this.Cron.BuildCronString());

            JArray customParams = new JArray();

            // Each custom parameter is written only when its path is non-empty, notification
            // profile first.
            if (!string.IsNullOrEmpty(this.NotificationProfilePath))
            {
                JObject notfProfObj = new JObject();
                notfProfObj.Add("name", "DistributionDefinition");
                notfProfObj.Add("value", this.NotificationProfilePath);

                customParams.Add(notfProfObj);
            }

            if (!string.IsNullOrEmpty(this.RunProfilePath))
            {
                JObject runProfObj = new JObject();
                runProfObj.Add("name", "ParameterOverridesProfilePath");
                runProfObj.Add("value", this.RunProfilePath);

                customParams.Add(runProfObj);
            }

            // The customParams key is left out entirely when neither path is set, matching the
            // constructor, which tolerates its absence.
            if (customParams.Any())
            {
                schObj.Add("customParams", customParams);
            }

            // The regions key is always written, as an empty array when Regions is null.
            JArray regsArr = new JArray();

            if (this.Regions != null)
            {
                foreach (string region in this.Regions)
                {
                    regsArr.Add(region);
                }
            }

            schObj.Add("regions", regsArr);

            return schObj;
        }

        #endregion

        public object Clone()
        {
            // Goes through the copy constructor, so the clone has the same sharing rules described
            // there.
            return new JenkinsSchedulerItem(this);
        }
    }

    /// <summary>
    /// One region server entry with its login, read from and written to JSON under matching keys.
    /// </summary>
    public class RegionItem : NotifyPropertyChangedHelper
    {
        #region Properties

        public string Id
        {
            get { return _Id; }
            set { _Id = value; NotifyPropertyChanged("Id"); }
        }

        private string _Id = string.Empty;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; NotifyPropertyChanged("Name"); }
        }

        private string _Name = string.Empty;

        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; NotifyPropertyChanged("UserName"); }
        }

        private string _UserName = string.Empty;

        public string Pwd
        {
            get { return _Pwd; }
            set { _Pwd = value; NotifyPropertyChanged("Pwd"); }
        }

        private string _Pwd = string.Empty;

        #endregion

        public RegionItem()
        {
            // A fresh entry gets a new GUID string as its Id, while the JObject constructor keeps
            // the Id from the data.
            this.Id = Guid.NewGuid().ToString();
        }

        public RegionItem(JObject regionObj)
        {
            // With a null regionObj every field keeps its empty-string default, including Id.
            if (regionObj != null)
            {
                Id = (string)regionObj["id"];
                Name = (string)regionObj["serverName"];
                UserName = (string)regionObj["userName"];
                Pwd = (string)regionObj["password"];
            }
        }

        /// <summary>
        /// Mirrors the keys read by the JObject constructor, so an entry survives a load and save
        /// unchanged; the password is written as stored.
        /// </summary>
        public JObject BuildRegionObj()
        {
            JObject regObj = new JObject();

            regObj.Add("id", this.Id);
            regObj.Add("serverName", this.Name);
            regObj.Add("userName", this.UserName);
            regObj.Add("password", this.Pwd);

            return regObj;
        }
    }
}
