using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Newtonsoft.Json.Linq;
using SolmeNex.Core;
using SolmeNex.Core.Managers;
using Xunit;

namespace RegressionTool.Tests
{
    /// <summary>
    /// The programs' own sign-in and region code against the stand-in region server (stubs/RegionServer),
    /// started here on 127.0.0.1 and serving its shipped folder, the session pointed at it as sign-in does.
    /// </summary>
    public class RegionServerJobTests : IDisposable
    {
        readonly RegionServer.Server server;
        readonly string address;

        public RegionServerJobTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new RegionServer.Server(address + "/", RegionServer.Program.DefaultFolder, null);
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// The stand-in started on a free 127.0.0.1 port and serving a copy of its shipped folder, for a job that writes
        /// there; address has no closing slash.
        /// </summary>
        internal static RegionServer.Server ServeCopy(out string address, out string folder)
        {
            string source = RegionServer.Program.DefaultFolder;
            folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            foreach (string f in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(folder + f.Substring(source.Length)));
                File.Copy(f, folder + f.Substring(source.Length));
            }
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new RegionServer.Server(address + "/", folder, null);
            server.Start();
            return server;
        }

        [Fact]
        public void SignInReadsTheRegionsSettingsAndTheRegionDialogListsItsRuns()
        {
            IWSLoginManager.SignIn("region", address, "admin", "secret").Wait();
            Assert.Equal("ORACLE", ZenraRel.boxBDType);
            Assert.Equal("00:00", ZenraRel.serverTimeZone);
            Assert.Equal(1.24, ZenraRel.xpanels_schema_version);

            // The back-end version (Configs.ReadRegionConfig) is one that lists runs (revision 130 on).
            Assert.Equal("1.0.0.166", Utils.GetModuleVersion(GlobalConfigs.ART_BACK_END_COMPONENT_NAME));

            JArray days = Utils.GetListOfRuns(null);

            Assert.Equal("2026-01-01", (string)days[0]["runDate"]);
            JObject run = (JObject)days[0]["runs"][0];
            Assert.Equal("5b7e0c1a-2f4d-4c3b-9e61-0a8d7c5f3e21", (string)run["correlationID"]);
            Assert.Equal("Sample_TP", (string)run["testPlanName"]);
            Assert.Equal("COMPLETED", (string)run["runStatus"]);
            Assert.Equal("2026-01-01-10-00-00", (string)run["startDate"]);
        }

        // The results tree opens the shipped result as the viewer downloads it: the run's files, the compared
        // file in its subfolder, read as the results table and the delimited comparison read them.
        [Fact]
        public void TheSampleResultDownloadsWithItsComparedFileAndOneMismatch()
        {
            IWSLoginManager.SignIn("region", address, "admin", "secret").Wait();
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                Utils.GetInitialFilesForRunAndSave("5b7e0c1a-2f4d-4c3b-9e61-0a8d7c5f3e21", folder, out _, out _, out _, throwException: true);

                var progress = new XmlDocument();
                progress.Load(Path.Combine(folder, GlobalConfigs.PROGRESS_STATUSES_FILE_NAME));
                Assert.True(ProgressStatus.containsElementForStatusType(ProgressStatus.StatusType.COMPARISON, (XmlElement)progress.GetElementsByTagName("progressStatus")[0], out XmlElement comparison));
                Assert.Equal(1, new ProgressStatus(comparison).CurrentRunDetailedComparisonStatisticalData["amounts"].NotReviewed);
                JObject summary = Utils.getSummaryObjectForComparison(JObject.Parse(File.ReadAllText(Path.Combine(folder, GlobalConfigs.SUMMARY_NAME))), "Sample_TC", "amounts", null, null);
                Assert.Equal("delimited", (string)summary["format"]);
                Assert.All(new[] { (string)summary["planDetailsFileName"], (string)summary["reportingFileName"], summary["leftDatasetName"] + ".json", summary["matchingDefinition"] + ".json" },
                    name => Assert.True(File.Exists(Path.Combine(folder, name)), name));
                Assert.Equal(new[] { "ID,AMOUNT", "1,100", "2,200" }, File.ReadAllLines(Path.Combine(folder, "baseline", "Sample_TC", (string)summary["originalFileName"])));

                // A region without run listing or the file operations API: the run's folder is found in the results storage
                // location by its id, as RunResults.NameOf finds it, and brought down whole (RunResults.Download).
                string older = Path.Combine(folder, "older");
                string name = Assert.Single(SolmeNex.DataExchange.Tester.GetFilesList("data/msgcenter/auto_tester/results/", "EXPR#GetDirRoot()"), f => f.Contains("_5b7e0c1a-2f4d-4c3b-9e61-0a8d7c5f3e21_"));
                SolmeNex.DataExchange.Tester.ExportFromRegion("data/msgcenter/auto_tester/results/" + Path.GetFileNameWithoutExtension(name), older, "EXPR#GetDirRoot()");
                Assert.True(File.Exists(Path.Combine(older, GlobalConfigs.PROGRESS_STATUSES_FILE_NAME)));
                Assert.Equal(new[] { "ID,AMOUNT", "1,100", "2,200" }, File.ReadAllLines(Path.Combine(older, "baseline", "Sample_TC", (string)summary["originalFileName"])));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
