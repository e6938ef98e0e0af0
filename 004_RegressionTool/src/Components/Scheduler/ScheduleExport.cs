using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace RegressionTool.Components.Scheduler
{
    /// <summary>
    /// One schedule as Export writes it and Import reads it: the fields the schedule editor saves,
    /// named as Scheduler.Schedule names them, without the region's instance and schedule profile.
    /// A file holds one JSON object a schedule, in an array.
    /// </summary>
    public class ScheduleExport
    {
        public string ScheduleName { get; set; }
        public string TestPlanName { get; set; }
        public string RunProfilePath { get; set; }
        public string NotificationProfilePath { get; set; }
        public string NotificationProfileId { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime StopTime { get; set; }
        public bool RunContinuously { get; set; }
        /// <summary>The repeat interval in seconds.</summary>
        public double EveryTime { get; set; }
        public int FromTime { get; set; }
        public bool IsOnMonday { get; set; }
        public bool IsOnTuesday { get; set; }
        public bool IsOnWednesday { get; set; }
        public bool IsOnThursday { get; set; }
        public bool IsOnFriday { get; set; }
        public bool IsOnSaturday { get; set; }
        public bool IsOnSunday { get; set; }
        public bool AllowConcurrentRuns { get; set; }

        public static void Write(string path, List<ScheduleExport> schedules)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(schedules, Formatting.Indented));
        }

        public static List<ScheduleExport> Read(string path)
        {
            return JsonConvert.DeserializeObject<List<ScheduleExport>>(File.ReadAllText(path)) ?? new List<ScheduleExport>();
        }
    }
}
