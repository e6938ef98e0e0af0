/*
 * Checks sign-in and the polling of a run's files against a small HTTP server on the loopback
 * address, which answers each request by matching text in its body. Serve picks a free port,
 * starts an HttpListener and answers from a background task; Cursor and RunFiles build those
 * answers in the envelope the client reads. The sign-in tests call ZenraRel.Reset first, and
 * Dispose calls it again and deletes the temp folder the run-following test downloads into.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SolmeNex.Core;
using SolmeNex.Core.Managers;
using Xunit;

namespace RegressionTool.Tests
{
    /// <summary>The program's start (sign-in) and following a run's results, against a region server on this machine.</summary>
    public class StartAndRunsJobTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder name; the
        /// "N" format gives 32 hex digits with no hyphens.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            ZenraRel.Reset();
            // Only the run-following test writes into the folder, so the other tests may end with
            // no folder to delete.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// Serves requests on 127.0.0.1: each answer is the first of answers whose key the request's
        /// body contains, or the next one in turn for a null key. Gives the host and the bodies seen.
        /// </summary>
        static string Serve(List<KeyValuePair<string, string>> answers, List<string> bodies)
        {
            // Binding to port 0 lets the system choose a free port; the probe is stopped at once
            // so the HttpListener can take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string host = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + host + "/");
            listener.Start();
            // Keyed answers stay in the list and can answer any number of requests; only null-key
            // answers are removed, and the loop keeps listening while the list is not empty.
            Task.Run(() =>
            {
                while (answers.Count > 0)
                {
                    // Blocks until the next request arrives.
                    HttpListenerContext ctx = listener.GetContext();
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    // The test thread reads this list while the loop adds to it on another thread.
                    lock (bodies) bodies.Add(body);
                    // The first entry in list order wins. With two RunFiles answers, both
                    // null-keyed, the first poll gets the IN_PROGRESS archive, which is then
                    // removed, and the second poll gets the SUCCESS one.
                    int i = answers.FindIndex(a => a.Key == null || body.Contains(a.Key));
                    string answer = i < 0 ? "<WelriLor><status>FAILED</status><errorMessage>unknown request</errorMessage></WelriLor>" : answers[i].Value;
                    if (i >= 0 && answers[i].Key == null) answers.RemoveAt(i);
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    // Sends a fixed length and closes the connection after each answer, so every
                    // request opens a fresh connection.
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.KeepAlive = false;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
                listener.Stop();
            });
            return host;
        }

        static KeyValuePair<string, string> Cursor(string request, string column, string value)
        {
            // Builds a SUCCESS envelope whose string element holds an escaped dbResponse with one
            // column and one row. For example, Cursor("EAGLE_AUTH_GET_DB_VERSION", "VERSION_INFO",
            // "19c") is what the sign-in test later reads back as DbVersion "19c".
            return new KeyValuePair<string, string>(request, "<WelriLor xmlns='http://www.elderen.com/2011/WelriLor-2-0'><status>SUCCESS</status><string>" +
                "&lt;dbResponse&gt;&lt;record&gt;&lt;cursor&gt;&lt;columns&gt;&lt;col id='" + column + "'/&gt;&lt;/columns&gt;&lt;row&gt;&lt;" + column + "&gt;" + value +
                "&lt;/" + column + "&gt;&lt;/row&gt;&lt;/cursor&gt;&lt;/record&gt;&lt;/dbResponse&gt;</string></WelriLor>");
        }

        /// <summary>An answer to GET_INITIAL_FILES_FOR_RUN: the run's files zipped, packed as the server packs them.</summary>
        static KeyValuePair<string, string> RunFiles(params string[] namesAndTexts)
        {
            // The arguments come in pairs: an entry name at each even index and its text after it.
            // leaveOpen keeps the stream readable after disposing the archive, which is what
            // writes the zip's central directory.
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                for (int i = 0; i < namesAndTexts.Length; i += 2)
                    using (var writer = new StreamWriter(archive.CreateEntry(namesAndTexts[i]).Open()))
                        writer.Write(namesAndTexts[i + 1]);
            // The null key makes each archive answer exactly one request, in the order given.
            return new KeyValuePair<string, string>(null, "<WelriLor xmlns='http://www.elderen.com/2011/WelriLor-2-0'><status>SUCCESS</status><base64Binary>" +
                Convert.ToBase64String(SolmeNex.Core.Utils.ZipFromBytes(zip.ToArray())) + "</base64Binary></WelriLor>");
        }

        [Fact]
        public void StartSignsInWhileNoUserIsSignedInAndReadsTheServersSettings()
        {
            ZenraRel.Reset();
            Assert.True(IWSLoginManager.SignInNeeded);
            // The time-zone answer of this server has no offset column.
            string host = Serve(new List<KeyValuePair<string, string>>
            {
                Cursor("EAGLE_AUTH_GET_TIME_ZONE", "DBTYPE", "ORACLE"), Cursor("EAGLE_AUTH_GET_DB_VERSION", "VERSION_INFO", "19c"),
                Cursor("EAGLE_AUTH_GET_MCBOX_VERSION", "VERSION", "7.2"), Cursor("EAGLE_AUTH_GET_READ_ONLY", "SYS_VALUE", "Y"),
                Cursor("EAGLE_AUTH_GET_RAW_SERVICE_FLAG", "IS_RS_SETUP", "1"), Cursor("EAGLE_AUTH_INIT_WELRILOR_INFO", "VERSION", "2.5"),
            }, new List<string>());

            IWSLoginManager.SignIn("start", "http://" + host, "bob", "secret").Wait();

            Assert.False(IWSLoginManager.SignInNeeded);
            Assert.Equal("start", ZenraRel.SSID);
            Assert.Equal(host, ZenraRel.GetHost());
            Assert.Equal("bob", ZenraRel.user);
            Assert.Equal("00:00", ZenraRel.serverTimeZone);
            Assert.Equal("ORACLE", ZenraRel.boxBDType);
            Assert.Equal("19c", ZenraRel.DbVersion);
            Assert.Equal("7.2", ZenraRel.boxVersion);
            Assert.True(ZenraRel.isReadOnlyModeEnabled);
            Assert.True(ZenraRel.IS_RS_SETUP);
            Assert.Equal(2.5, ZenraRel.xpanels_schema_version);
            ZenraRel.isReadOnlyModeEnabled = false;
        }

        [Fact]
        public void RefusedSignInClosesTheSessionSoTheStartStillSignsIn()
        {
            ZenraRel.Reset();
            // These are recorded so the test can check afterwards that the earlier session is
            // active again.
            string before = ZenraRel.SSID, beforeHost = ZenraRel.GetHost();
            string host = Serve(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("EAGLE_AUTH_GET_TIME_ZONE", "<WelriLor><status>FAILED</status><errorMessage>wrong password</errorMessage></WelriLor>"),
            }, new List<string>());

            // Wait wraps the task's failure in an AggregateException, so the server's error
            // message is read from the inner exception.
            var failure = Assert.Throws<AggregateException>(() => IWSLoginManager.SignIn("start", "http://" + host, "bob", "bad").Wait());

            Assert.Contains("wrong password", failure.GetOriginalException().Message);
            Assert.True(IWSLoginManager.SignInNeeded);
            Assert.Null(ZenraRel.GetSesssion("start"));
            // The session active before (a region already signed in to) is the active one again.
            Assert.Equal(before, ZenraRel.SSID);
            Assert.Equal(beforeHost, ZenraRel.GetHost());
        }

        [Fact]
        public void FollowingARunDownloadsItsFilesAgainIntoTheSameFolderAtEachPoll()
        {
            var bodies = new List<string>();
            // Both answers are null-keyed and used in turn: the first poll gets the in-progress
            // state, the second gets success plus a results file in a subfolder.
            SolmeNexTests.SignIn(Serve(new List<KeyValuePair<string, string>>
            {
                RunFiles("progress_statuses.xml", "<progressStatuses><status>IN_PROGRESS</status></progressStatuses>", "run-log.log", "started\n"),
                RunFiles("progress_statuses.xml", "<progressStatuses><status>SUCCESS</status></progressStatuses>", "run-log.log", "started\nfinished\n",
                    "comparisons/I-to-O_results.xml", "<results/>"),
            }, bodies));

            Utils.GetInitialFilesForRunAndSave("corr-1", folder, out string message, out string details, out int? code, throwException: true);
            Assert.Contains("IN_PROGRESS", File.ReadAllText(Path.Combine(folder, "progress_statuses.xml")));
            // This second poll writes into the same folder. The log read back afterwards equals
            // the second archive's text, not the two archives joined.
            Utils.GetInitialFilesForRunAndSave("corr-1", folder, out message, out details, out code, throwException: true);

            Assert.Contains("SUCCESS", File.ReadAllText(Path.Combine(folder, "progress_statuses.xml")));
            Assert.Equal(new[] { "started", "finished" }, File.ReadAllLines(Path.Combine(folder, "run-log.log")));
            Assert.Equal("<results/>", File.ReadAllText(Path.Combine(folder, "comparisons", "I-to-O_results.xml")));
            // One request per poll, each naming the request type and the run's id.
            Assert.Equal(2, bodies.Count);
            Assert.All(bodies, b => Assert.Contains("GET_INITIAL_FILES_FOR_RUN", b));
            Assert.All(bodies, b => Assert.Contains("corr-1", b));
        }
    }
}
