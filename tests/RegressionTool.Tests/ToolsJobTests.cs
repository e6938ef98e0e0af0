/*
 * Tests for job-level behaviour of the regression tool: loading Jenkins schedules and editing
 * their cron, round trips of notification profiles and entries, turning a new destination into
 * FTP, loading destinations from region config, and exporting and re-importing schedules. Some
 * tests stand up a one-shot HTTP server or a served copy of a region folder. Those tests stop the
 * server and delete what they wrote in a finally block, so a failed assertion leaves nothing
 * behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.DestinationManagerForms.Models;
using RegressionTool.Components.Forms.DestinationManagerForms.ViewModels;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.JenkinsScheduler;
using RegressionTool.Components.NotificationProfilesForms.Models;
using RegressionTool.Components.Scheduler;
using Xunit;

namespace RegressionTool.Tests
{
    public class ToolsJobTests
    {
        [Fact]
        public void JenkinsScheduleList_FieldsItCannotReadAreOpenedAndSavedUnchanged()
        {
            // The one-shot server answers a single request with three schedules: one with a
            // weekday range, one with a step minute and an H hour, and one with H as the day of
            // week.
            var server = ComponentsTests.ServeOnce(HttpStatusCode.OK,
                "[{schName:'S1',tpName:'Plan',jiraItem:'P-1',cron:'H 6 * * 1-5',regions:['r1']}," +
                "{schName:'S2',tpName:'Plan',jiraItem:'P-1',cron:'*/15 H * * *',regions:['r1']}," +
                "{schName:'S3',tpName:'Plan',jiraItem:'P-1',cron:'0 12 1 * H',regions:['r1']}]");
            var scheduler = new JenkinsScheduler(new JenkinsUser(server.url, "u", "p", server.url));

            // The asserts below show that the range 1-5 comes back expanded to 1,2,3,4,5, while
            // fields holding a step or H are kept as written.
            var schedules = scheduler.LoadSchedules().ToList();

            Assert.Equal("/ci-api/allSchedules", server.request.Result.path);
            // The editor works on a clone, which Apply saves.
            Assert.Equal(new[] { "H 6 * * 1,2,3,4,5", "*/15 H * * *", "0 12 1 * H" }, schedules.Select(x => (string)((JenkinsSchedulerItem)x.Clone()).BuildScheduleObj()["cron"]));
            // A number typed into the editor replaces the kept text, and so does a day chosen.
            schedules[1].Cron.Minute = 5;
            Assert.Equal("5 H * * *", schedules[1].Cron.BuildCronString());
            schedules[2].Cron.Sunday = false;
            // Clearing Sunday turns the kept H day into an explicit list of the six remaining
            // days, 1 to 6.
            Assert.Equal("0 12 1 * 1,2,3,4,5,6", schedules[2].Cron.BuildCronString());
        }

        [Fact]
        public void NotificationProfile_WithAModeOtherThanAllIsSavedUnchanged()
        {
            // The entry carries a mode other than ALL together with its own condition, and both
            // must survive the clone and build.
            var read = new NotificationProfile(JObject.Parse(
                "{id:'p1',userDescription:'Nightly',createdBy:'u',creationDate:'60',entries:[" +
                "{destination:'d1',type:'DETAILED_REPORT',mode:'FAILED_ONLY',condition:'ON_FAILURE'}]}"));

            // The editor works on a clone, whose values are copied back on Apply before saving.
            var saved = read.Clone().BuildjObj();

            var entry = (JObject)((JArray)saved["entries"])[0];
            Assert.Equal("FAILED_ONLY", (string)entry["mode"]);
            Assert.Equal("ON_FAILURE", (string)entry["condition"]);
            Assert.Equal("DETAILED_REPORT", (string)entry["type"]);
        }

        [Fact]
        public void NotificationEntry_ModeChosenInTheEditorReplacesTheOneRead()
        {
            // Only a mode is read here, with no condition.
            var entry = new NotificationProfileEntry(JObject.Parse("{destination:'d1',mode:'FAILED_ONLY'}"));

            entry.ReportMode = ReportMode.ALL;

            Assert.Equal("ALL", (string)entry.BuildjObj()["mode"]);
            // The condition is derived from the chosen mode: ALL yields ALWAYS even though none
            // was read.
            Assert.Equal("ALWAYS", (string)entry.BuildjObj()["condition"]);
        }

        [Fact]
        public void Destination_NewEntryTurnedToFtpKeepsTheServerTypedAndNeedsNoDirectory()
        {
            // Add starts every destination as an email entry; the user picks FTP and leaves the directory blank.
            var vm = new DestinationEntry_VM(new EmailDestinationEntry()) { Type = DestinationType.FTP, UserDescription = "Reports", Server = "host" };
            // The FTP user is set on the nested model, and the password comes from the GetPassword
            // callback rather than a property.
            vm.FtpEntry.Model.User = "admin";
            vm.GetPassword += () => "secret";

            var entry = vm.GetModel();

            // An empty string from IsValid means no error, so a blank directory is accepted.
            Assert.Equal("", entry.IsValid());
            Assert.Equal("Reports (ftp://admin@host/)", entry.Description);
        }

        [Fact]
        public void Destinations_OneInBothTheBaseAndTheCustomConfigStillLoad()
        {
            var server = RegionServerJobTests.ServeCopy(out string address, out string folder);
            try
            {
                // Sign-in must finish before destinations are loaded from the region.
                SolmeNex.Core.Managers.IWSLoginManager.SignIn("region", address, "admin", "secret").Wait();
                string record = "<COL TAG=\"destination_d1_type\" EXPRESSION=\"'EMAIL'\" USERDESCRIPTION=\"'Reports'\"/>";
                string dir = Path.Combine(folder, "dynamic/msgcenter/welrilor-2-0_custom_cm");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "w_config.inc"), record);
                // The custom config repeats the same tag with another description.
                File.WriteAllText(Path.Combine(dir, "w_config_custom.inc"), record.Replace("Reports", "Edited"));

                // Single proves the tag found in both files yields one entry, not a duplicate.
                var entry = Assert.Single(DestinationManager.LoadDestinationsManager().Entries);

                // The base file's description is the one loaded.
                Assert.Equal("Reports", entry.UserDescription);
            }
            finally
            {
                server.Stop();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Schedules_ExportedAndImportedAgainKeepTheirFields()
        {
            // A fresh GUID in the name keeps parallel runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), "rt-schedules-" + Guid.NewGuid().ToString("N") + ".json");
            var exported = new ScheduleExport
            {
                ScheduleName = "Nightly_1", TestPlanName = "Plan", RunProfilePath = "p/run.cfg",
                NotificationProfilePath = "dynamic/msgcenter/auto_tester/distributiondefs/n1.cfg", NotificationProfileId = "n1",
                IsEnabled = false, StartTime = new DateTime(2026, 1, 2, 3, 4, 5), StopTime = new DateTime(2026, 1, 2, 23, 0, 0),
                RunContinuously = true, EveryTime = 5400, FromTime = 1, IsOnMonday = true, IsOnTuesday = false, IsOnWednesday = true,
                IsOnThursday = false, IsOnFriday = true, IsOnSaturday = false, IsOnSunday = true, AllowConcurrentRuns = true
            };
            try
            {
                // The second export sets only a name, so default values must round-trip too.
                ScheduleExport.Write(path, new List<ScheduleExport> { exported, new ScheduleExport { ScheduleName = "Other" } });

                var file = JArray.Parse(File.ReadAllText(path));
                Assert.Equal(2, file.Count);
                // The written JSON has no Instance key.
                Assert.Null(file[0]["Instance"]);
                var imported = ScheduleExport.Read(path);
                Assert.Equal(new[] { "Nightly_1", "Other" }, imported.Select(x => x.ScheduleName));
                // Every public property is compared by reflection, so any property added to
                // ScheduleExport is checked without changing this test.
                foreach (var property in typeof(ScheduleExport).GetProperties())
                    Assert.Equal(property.GetValue(exported), property.GetValue(imported[0]));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
