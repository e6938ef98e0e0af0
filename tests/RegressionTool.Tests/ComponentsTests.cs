/*
 * Exercises the component layer: comparison details and their JSON forms, cron and schedule
 * models, launch parameter checks, link and header helpers, file parsers, and the REST helpers.
 * The REST tests talk to ServeOnce, a loopback HttpListener that answers one request and then
 * stops. Each test reads back the method, path, Authorization header and body it received through
 * the returned task. Parser tests write their input to a fresh temp file through WriteTempFile.
 * Every test builds its own objects and its own server, so none depends on another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.JenkinsScheduler;
using Xunit;

namespace RegressionTool.Tests
{
    public class ComponentsTests
    {
        [Fact]
        public void LegacyComparisonDetail_MapsOldTypesToSidesAndWritesTheOldKeys()
        {
            // The seven-argument constructor takes the older compare type and file kinds. As the
            // assertions show, "ItoO" puts a dataset on the left, and "Preprocessing TSR" puts a
            // TSR file from a setup step on the right.
            var detail = new ComparisonDetail("C1", "ItoO", "in.csv", "Preprocessing TSR", "out.tsr", new List<string>(), "match.json");

            Assert.Equal(FileSourceEnum.Dataset, detail.LeftFileSource);
            Assert.Equal(FileTypeEnum.TSR, detail.RightFileType);
            Assert.Equal(FileSourceEnum.SetupStep, detail.RightFileSource);

            // Passing true asks for the old key names, so each older value comes back as the same
            // string it went in as.
            var json = detail.ToJSONObject(true);
            Assert.Equal("ItoO", (string)json["compareType"]);
            Assert.Equal("in.csv", (string)json["incomingFileName"]);
            Assert.Equal("out.tsr", (string)json["preprocessingTaskTSR"]);
            Assert.Equal("match.json", (string)json["matchingDefinition"]);
        }

        [Fact]
        public void ComparisonDetail_OldFormatRejectsSidesItHasNoKeyFor()
        {
            // There is no old-format key for a processing step on the left paired with a reporting
            // step on the right. Assert.Throws<Exception> matches only the exact type, so a
            // derived exception such as ArgumentException would fail this test, and the same holds
            // for the other Throws<Exception> checks below.
            var detail = new ComparisonDetail("C1", FileTypeEnum.Raw, FileSourceEnum.ProcessingStep, "left", FileTypeEnum.Raw,
                FileSourceEnum.ReportingStep, "right", new List<string>(), null, new HashSet<string>(), false);

            Assert.Throws<Exception>(() => detail.ToJSONObject(true));
        }

        [Fact]
        public void ChecksumComparisonDetail_WritesOnlyTheRightSide()
        {
            // The checksum constructor fills only the right side. In the new format (false), the
            // JObject indexer gives C# null only when a key is missing, so leftFileTaskName must
            // be left out rather than written as JSON null.
            var detail = new ComparisonDetail("C2", ChecksumCalculationAlgorithmEnum.CRC32, "cbf43926", FileTypeEnum.Extract, FileSourceEnum.ReportingStep, "extract");

            var json = detail.ToJSONObject(false);
            Assert.Equal("COMPARE_CHECKSUMS", (string)json["comparisonPolicy"]);
            Assert.Equal("CRC32", (string)json["checksumCalculationAlgorithm"]);
            Assert.Equal("extract", (string)json["rightFileTaskName"]);
            Assert.Null(json["leftFileTaskName"]);
        }

        [Theory]
        [InlineData("", ComparisonPolicyEnum.COMPARE_FILES, "l", "r", null, "Comparison ID can not be empty")]
        [InlineData("C", ComparisonPolicyEnum.COMPARE_FILES, "", "r", null, "Left File/Task Name can not be empty")]
        [InlineData("C", ComparisonPolicyEnum.COMPARE_CHECKSUMS, "", "r", null, "Target checksum can not be empty")]
        [InlineData("C", ComparisonPolicyEnum.COMPARE_CHECKSUMS, "", "", "x", "Right File/Task Name can not be empty")]
        [InlineData("C", ComparisonPolicyEnum.COMPARE_CHECKSUMS, "", "r", "x", "")]
        public void ComparisonDetail_IsValidReportsTheFirstBrokenRule(string id, ComparisonPolicyEnum policy, string left, string right, string checksum, string expected)
        {
            // Each row breaks at most one rule. The last row passes with an empty left name, so
            // under COMPARE_CHECKSUMS the left side is not required, while a checksum and a right
            // name are.
            var detail = new ComparisonDetail { ComparisonID = id, Policy = policy, LeftFileTaskName = left, RightFileTaskName = right, TargetChecksum = checksum };

            // The boolean result and the message must agree: true goes with an empty message, and
            // false goes with the text of the broken rule.
            Assert.Equal(expected == "", detail.IsValid(out string error));
            Assert.Equal(expected, error);
        }

        [Theory]
        [InlineData("30 6 * * 1-5", "30 6 * * 1,2,3,4,5", null)]
        [InlineData("0 22 * * SUN,SAT", "0 22 * * 0,6", null)]
        [InlineData("15 2 * * 0-7", "15 2 * * *", true)]
        [InlineData("5 1 * * *", "5 1 * * *", true)]
        public void CronExpression_ReadsDaysAndWritesThemBack(string cron, string expected, bool? isAllDays)
        {
            // Days are normalized when written back: the range 1-5 becomes a comma list, and the
            // names SUN,SAT become 0,6. 0-7 covers every day, so IsAllDays is true and the field
            // is written as *. IsAllDays stays null when the days are a proper subset.
            var expression = new CronExpression(cron);

            Assert.Equal(expected, expression.BuildCronString());
            Assert.Equal(isAllDays, expression.IsAllDays);
        }

        [Fact]
        public void CronExpression_ClearingAllDaysIsSeenAndKeptByTheClone()
        {
            // Clearing IsAllDays and then setting one weekday gives an explicit day list. The
            // clone is taken before Wednesday is cleared, so it keeps 3. The original is left with
            // no days, and IsAllDays stays false rather than going back to all days.
            var expression = new CronExpression("0 12 * * *") { IsAllDays = false };
            expression.Wednesday = true;
            var clone = (CronExpression)expression.Clone();
            expression.Wednesday = false;

            Assert.False(expression.IsAllDays);
            Assert.Equal("0 12 * * 3", clone.BuildCronString());
            // A cron string with only four fields makes the constructor throw FormatException.
            Assert.Throws<FormatException>(() => new CronExpression("0 12 * *"));
        }

        [Fact]
        public void TestCaseInterface_RejectsRepeatedNamesAndDefaultsOutsideTheValues()
        {
            // Two rules break at once. Endpoint's default C is outside its values A and B, with
            // custom values not allowed, and Users appears twice. Both messages must be in the one
            // error string, so validation gathers every problem instead of stopping at the first.
            var parameters = new[]
            {
                new TcLaunchParameter { Name = "Endpoint", AvailableValues = new[] { "A", "B" }, IsCustomValueAllowed = false, DefaultValue = "C" },
                new TcLaunchParameter { Name = "Users", DefaultValue = "5" },
                new TcLaunchParameter { Name = "Users" },
            };

            Assert.False(new TcExternalInterface(parameters).IsValid(out string error));
            Assert.Contains("'Endpoint' is not one of its available values", error);
            Assert.Contains("'Users' is defined more than once", error);
            // The single Users entry is valid on its own: a default with no list of available
            // values is accepted.
            Assert.True(new TcExternalInterface(new[] { parameters[1] }).IsValid(out error));
        }

        /// <summary>
        /// A server on this machine that answers one request with the given status and body, and
        /// hands back what it was sent.
        /// </summary>
        internal static (string url, Task<(string method, string path, string auth, string body)> request) ServeOnce(HttpStatusCode status, string body)
        {
            // Binding to port 0 lets the operating system pick a free port. The probe stops at
            // once so that HttpListener can claim that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            // HttpListener prefixes must end with a slash. The URL handed back has none, so
            // callers append paths such as /api/repositories themselves.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The listener is started before the task, so a request sent as soon as ServeOnce
            // returns is queued, not refused. GetContext then blocks a pool thread until that one
            // request arrives.
            var request = Task.Run(() =>
            {
                var context = listener.GetContext();
                // The body is read in full before the answer is written, so the test sees all the
                // client sent; a GET gives an empty string.
                string sent = new StreamReader(context.Request.InputStream).ReadToEnd();
                var result = (context.Request.HttpMethod, context.Request.RawUrl, context.Request.Headers["Authorization"], sent);
                byte[] answer = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = (int)status;
                // With a content length set and keep-alive off, the client can read the body to
                // its end and the connection closes after it.
                context.Response.ContentLength64 = answer.Length;
                context.Response.KeepAlive = false;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
                // The listener stops after one answer, so a second request to the same URL gets no
                // reply. Each test calls ServeOnce for its own server.
                listener.Stop();
                return result;
            });
            // Reading request.Result blocks until the single request has been served, so a test
            // whose code under test never calls the server waits there.
            return ($"http://127.0.0.1:{port}", request);
        }

        [Fact]
        public void Artifactory_ListsOnlyLocalRepositories()
        {
            // The body uses unquoted keys and single quotes, which Json.NET parses. The type is
            // matched without regard to case: LOCAL and local are kept and remote is dropped, and
            // the server's order is kept.
            var server = ServeOnce(HttpStatusCode.OK, "[{key:'libs',type:'LOCAL'},{key:'mirror',type:'remote'},{key:'data',type:'local'}]");

            var repositories = ArtifactoryRestApiHelper.GetAvailableRepositories(server.url, "Basic abc");

            Assert.Equal(new[] { "libs", "data" }, repositories);
            // One tuple comparison checks the method, the path, the Authorization header and the
            // empty body.
            Assert.Equal(("GET", "/api/repositories", "Basic abc", ""), server.request.Result);
        }

        [Fact]
        public void Artifactory_ErrorStatusFailsTheListing()
        {
            var server = ServeOnce(HttpStatusCode.Unauthorized, "{}");

            // A 401 answer must fail the listing with a message that carries the reason phrase.
            var error = Assert.Throws<Exception>(() => ArtifactoryRestApiHelper.GetAvailableRepositories(server.url, "Basic abc"));
            Assert.Contains("Reason: Unauthorized", error.Message);
        }

        [Theory]
        [InlineData(HttpStatusCode.Created, true)]
        [InlineData(HttpStatusCode.OK, false)]
        public void Artifactory_DeploySendsTheEscapedFileNameAndNeedsCreated(HttpStatusCode status, bool deployed)
        {
            // Only 201 Created counts as deployed, and 200 OK throws. The request is sent in both
            // cases, so the check after this branch applies to both rows.
            var server = ServeOnce(status, "{}");

            if (deployed)
                Assert.True(ArtifactoryRestApiHelper.DeployArtifact(server.url, "Basic abc", "repo", "dir/a b+c.zip", Encoding.UTF8.GetBytes("content")));
            else
                Assert.Throws<Exception>(() => ArtifactoryRestApiHelper.DeployArtifact(server.url, "Basic abc", "repo", "dir/a b+c.zip", Encoding.UTF8.GetBytes("content")));
            // The file name is escaped part by part: the space becomes %20 and the plus becomes
            // %2B, while the slash between dir and the name stays a path separator.
            Assert.Equal(("PUT", "/repo/dir/a%20b%2Bc.zip", "Basic abc", "content"), server.request.Result);
        }

        private static string WriteTempFile(string content)
        {
            // A GUID in the name gives each parser test its own file.
            string path = Path.Combine(Path.GetTempPath(), "rt-parser-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void DelimitedParser_SplitsQuotedAndEmptyFields()
        {
            // The input holds a header, a quoted field that contains the separator, an empty last
            // field and a doubled quote. The last line has no trailing newline yet still counts,
            // which gives 4 records, and "x""y" reads as x"y.
            var parser = new DelimitedParser(WriteTempFile("h1,h2\nc,\"d,e\"\na,\n\"x\"\"y\",z"), "\n", ",");
            parser.CreateRecordsMarkup();

            Assert.Equal(4, parser.RecordCount);
            Assert.Equal(new[] { "h1", "h2" }, parser.GetRecord(0));
            Assert.Equal(new[] { "c", "d,e" }, parser.GetRecord(1));
            Assert.Equal(new[] { "a", "" }, parser.GetRecord(2));
            Assert.Equal(new[] { "x\"y", "z" }, parser.GetRecord(3));
        }

        [Fact]
        public void DelimitedParser_ReadsMultiCharacterSeparators()
        {
            // Both separators are longer than one character. The trailing \r\n ends the second
            // record without making a third, empty one, so the count is 2.
            var parser = new DelimitedParser(WriteTempFile("a||b\r\nc||d\r\n"), "\r\n", "||");
            parser.CreateRecordsMarkup();

            Assert.Equal(2, parser.RecordCount);
            Assert.Equal(new[] { "c", "d" }, parser.GetRecord(1));
        }

        [Fact]
        public void TagvalueParser_GivesEachRecordAsTagsAndValues()
        {
            // Records are split on the newline, pairs on |, and tag from value on =. Records may
            // carry different tags, as the second one adds extra.
            var parser = new TagvalueParser(WriteTempFile("id=1|name=A\nid=2|name=B|extra=x"), "\n", "|", "=");
            parser.CreateRecordsMarkup();

            Assert.Equal(2, parser.RecordCount);
            var record = parser.GetRecord(1);
            Assert.Equal("2", record["id"]);
            Assert.Equal("B", record["name"]);
            Assert.Equal("x", record["extra"]);
        }

        [Fact]
        public void JSONParser_FindsTheRecordsAtThePathAndFlattensThem()
        {
            // The path /items/ picks the array under items and skips meta, giving 2 records. Keys
            // get an occurrence index in brackets, and nested levels are joined by /, so
            // tags[0]/[1] is the second element of the first tags. String values keep their JSON
            // escapes, so A\"q stays A\"q, while 1 and true come back as text.
            var parser = new JSONParser(WriteTempFile("{\"meta\":{\"n\":2},\"items\":[{\"id\":1,\"name\":\"A\\\"q\",\"tags\":[\"t1\",\"t2\"]},{\"id\":2,\"sub\":{\"v\":true}}]}"), "/items/");
            parser.CreatePagesMarkup();

            Assert.Equal(2, parser.RecordCount);
            var first = parser.GetParsedRecord(0);
            var second = parser.GetParsedRecord(1);
            // Keys come back in document order.
            Assert.Equal(new[] { "id[0]", "name[0]", "tags[0]/[0]", "tags[0]/[1]" }, first.Keys);
            Assert.Equal("1", first["id[0]"]);
            Assert.Equal("A\\\"q", first["name[0]"]);
            Assert.Equal("t2", first["tags[0]/[1]"]);
            Assert.Equal("true", second["sub[0]/v[0]"]);
        }

        [Fact]
        public void DelimitedParser_KeepsAnEmptyFirstRecordAndFindsASeparatorAfterACarriageReturn()
        {
            // The file starts with \r\n, so record 0 is empty and reads as one empty field. The
            // lone \r after a,b stays in record 1 and must not hide the \r\n that follows it,
            // which gives 3 records.
            var parser = new DelimitedParser(WriteTempFile("\r\na,b\r\r\nc,d"), "\r\n", ",");
            parser.CreateRecordsMarkup();

            Assert.Equal(3, parser.RecordCount);
            Assert.Equal(new[] { "" }, parser.GetRecord(0));
            Assert.Equal(new[] { "c", "d" }, parser.GetRecord(2));
        }

        [Fact]
        public void TagvalueParser_KeepsAnEmptyFirstRecordAndFindsASeparatorAfterACarriageReturn()
        {
            // This is the same layout as the delimited case. Here the empty first record gives an
            // empty tag map, not an entry with an empty key.
            var parser = new TagvalueParser(WriteTempFile("\r\nid=1\r\r\nid=2"), "\r\n", "|", "=");
            parser.CreateRecordsMarkup();

            Assert.Equal(3, parser.RecordCount);
            Assert.Empty(parser.GetRecord(0));
            Assert.Equal("2", parser.GetRecord(2)["id"]);
        }

        [Fact]
        public void JSONParser_GivesScalarRecordsWhole()
        {
            // A plain value in the array gets no key of its own. Each such record holds one entry
            // under the empty-string key, with a number given as its text.
            var parser = new JSONParser(WriteTempFile("{\"items\":[\"abc\",42]}"), "/items/");
            parser.CreatePagesMarkup();

            Assert.Equal("abc", parser.GetParsedRecord(0)[""]);
            Assert.Equal("42", parser.GetParsedRecord(1)[""]);
        }

        [Fact]
        public void XMLParser_GivesRecordsWholeFromAFileWithAByteOrderMark()
        {
            string path = WriteTempFile("");
            // The file is written again with a UTF-8 byte order mark. It holds a character outside
            // the Basic Multilingual Plane and a CDATA section whose content ends in ], just
            // before the ]]> that closes it.
            File.WriteAllText(path, "<records><record><a>\U0001F600<![CDATA[x]]]></a></record><record><a>2</a></record></records>", new UTF8Encoding(true));
            // XMLParser is internal to the program's assembly.
            var type = typeof(DelimitedParser).Assembly.GetType("RegressionTool.Components.Parsers.XMLParser");
            // Reflection builds the parser from the path, the record element name and false. A
            // renamed member therefore fails at run time, not at compile time.
            var parser = Activator.CreateInstance(type, path, "record", false);
            type.GetMethod("CreatePagesMarkup").Invoke(parser, null);

            Assert.Equal(2, type.GetProperty("RecordCount").GetValue(parser));
            // Each record comes back as its exact source text, without the byte order mark and
            // with the CDATA kept rather than unwrapped.
            Assert.Equal("<record><a>\U0001F600<![CDATA[x]]]></a></record>", type.GetMethod("GetRecordContent").Invoke(parser, new object[] { 0 }));
            Assert.Equal("<record><a>2</a></record>", type.GetMethod("GetRecordContent").Invoke(parser, new object[] { 1 }));
        }

        [Theory]
        [InlineData("", "https://g/r/src/dev/a/b/estar/tpe/dynamic/msgcenter/auto_tester/testcaseinfo/TC1.cfg")]
        [InlineData("release", "https://g/r/src/release/a/b/estar/tpe/dynamic/msgcenter/auto_tester/testcaseinfo/TC1.cfg")]
        public void SourceControlLink_PointsAtTheTestCaseFileOfTheBranch(string targetBranch, string expected)
        {
            // The path argument a\\b\ (doubled, then trailing backslash) shows up in Link as a/b.
            // An empty target branch keeps the source branch dev in the file link, while a given
            // one takes its place.
            var link = new SourceControlLink("https://g/r", "dev", "a\\\\b\\", targetBranch, "", "");

            Assert.Equal(expected, link.GetSCMLink("TC1"));
            Assert.Equal("https://g/r/src/dev/a/b", link.Link);
        }

        [Fact]
        public void SourceControlLink_ReadsLegacyLinksAndWritesCredentialsOnlyWhenGiven()
        {
            // An object with repositoryOwner and repository counts as legacy, and its Url is built
            // as url/owner/repository/ with a trailing slash.
            var legacy = new SourceControlLink(JObject.Parse("{url:'https://host',repositoryOwner:'team',repository:'cfg',branch:'main',path:'p'}"));
            Assert.True(legacy.IsLegacy);
            Assert.Equal("https://host/team/cfg/", legacy.Url);

            // The written object always has type Git. user is left out when no credentials were
            // given, while the six-argument form with a user and a password writes user.
            var written = legacy.BuildLinkObject();
            Assert.Equal("Git", (string)written["type"]);
            Assert.Null(written["user"]);
            var withPassword = new SourceControlLink("u", "b", "p", "", "bob", "secret").BuildLinkObject();
            Assert.Equal("bob", (string)withPassword["user"]);
            // A null JObject makes the constructor throw ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new SourceControlLink(null));
        }

        [Fact]
        public void Jenkins_RunNowAsksThePluginServerAndGivesTheBuildNumber()
        {
            var server = ServeOnce(HttpStatusCode.OK, "{status:'success',buildNumber:'7'}");

            // A success answer gives buildNumber back as the string 7. The request is a GET on
            // /ci-api/schedule/{name}/runNow.
            Assert.Equal("7", JenkinsApiHelper.RunNow(server.url, "Basic abc", "S1"));
            Assert.Equal(("GET", "/ci-api/schedule/S1/runNow", "Basic abc", ""), server.request.Result);
        }

        [Theory]
        [InlineData("{status:'failed',message:'busy'}", "busy")]
        [InlineData("{status:'queued'}", "Unexpected status 'queued'")]
        [InlineData("{}", "Status node is missing")]
        public void Jenkins_RunNowFailsOnAnAnswerThatIsNoSuccess(string answer, string reason)
        {
            // Any status other than success fails. failed passes the server's message through, an
            // unknown status is named in the message, and a missing status node gets its own text.
            var server = ServeOnce(HttpStatusCode.OK, answer);

            var error = Assert.Throws<Exception>(() => JenkinsApiHelper.RunNow(server.url, "Basic abc", "S1"));
            Assert.Contains(reason, error.Message);
        }

        [Fact]
        public void Jenkins_AddScheduleSendsNoParametersAndEmptyRegionsWhenNoneAreGiven()
        {
            var server = ServeOnce(HttpStatusCode.OK, "{status:'success'}");

            // With an empty parameter dictionary and null regions, the body must leave
            // customParams out, yet still send regions as an empty array.
            JenkinsApiHelper.AddSchedule(server.url, "Basic abc", "S1", "P-1", "0 6 * * *", new Dictionary<string, string>(), null);

            var sent = server.request.Result;
            Assert.Equal(("POST", "/ci-api/schedule"), (sent.method, sent.path));
            var body = JObject.Parse(sent.body);
            Assert.Null(body["customParams"]);
            Assert.Empty((JArray)body["regions"]);
            Assert.Equal("0 6 * * *", (string)body["cron"]);
        }

        [Fact]
        public void JenkinsSchedule_IsReadFromThePluginServerAndWrittenBackTheSame()
        {
            // The read side uses short key names, and the cron range 1-5 is written back as a
            // comma list, as CronExpression does.
            var read = JObject.Parse("{schName:'S1',tpName:'Plan',jiraItem:'P-1',cron:'30 6 * * 1-5',regions:['r1','r2'],customParams:[{name:'DistributionDefinition',value:'d.json'},{name:'ParameterOverridesProfilePath',value:'p.cfg'}]}");
            var item = new JenkinsSchedulerItem(read, null);

            Assert.Equal("", item.IsValid());
            var written = item.BuildScheduleObj();
            Assert.Equal("30 6 * * 1,2,3,4,5", (string)written["cron"]);
            Assert.Equal("P-1", (string)written["jiraItem"]);
            Assert.Equal(new[] { "r1", "r2" }, ((JArray)written["regions"]).Select(x => (string)x));
            Assert.Equal(2, ((JArray)written["customParams"]).Count);
        }

        [Theory]
        [InlineData("", "'Schedule Name' is not specified.")]
        [InlineData("a b", "must contain only A-Z")]
        public void JenkinsSchedule_IsValidNamesTheBrokenRules(string name, string expected)
        {
            // The cast picks the constructor overload that takes a JenkinsScheduler. A fresh item
            // with a bad name and IsAllDays cleared breaks three rules at once, and IsValid
            // returns all of their messages in one string, which the test checks by substring.
            var item = new JenkinsSchedulerItem((JenkinsScheduler)null) { Name = name };
            item.Cron.IsAllDays = false;

            string errors = item.IsValid();
            Assert.Contains(expected, errors);
            Assert.Contains("'Day of the Week' is not specified", errors);
            Assert.Contains("Region address(es) is not specified", errors);
            // A name of 101 characters goes over the length limit of 100.
            Assert.Contains("can not be longer then 100", new JenkinsSchedulerItem((JenkinsScheduler)null) { Name = new string('a', 101) }.IsValid());
        }

        [Fact]
        public void Jira_ActualLinkTakesTheKeyAndIdTheServerReports()
        {
            // The server reports a different key than the one asked for: OLD-5 was requested and
            // NEW-5 came back. The link must follow the reported key and id.
            var server = ServeOnce(HttpStatusCode.OK, "{id:'10042',key:'NEW-5'}");

            var link = JIRARestApiHelper.GetActualJiraLink(server.url, "bob", "enc", "Basic abc", "OLD-5");

            // Only the key field is requested, through ?fields=key.
            Assert.Equal(("GET", "/rest/api/2/issue/OLD-5?fields=key", "Basic abc", ""), server.request.Result);
            Assert.Equal("NEW-5", link.IssueKey);
            Assert.Equal("10042", link.IssueId);
            Assert.Equal(server.url + "/browse/NEW-5", link.Link);
        }

        [Fact]
        public void Jira_ActualLinkFailsOnAnErrorStatus()
        {
            var server = ServeOnce(HttpStatusCode.NotFound, "{errorMessages:['no issue']}");

            // A 404 must fail with a message that starts with the fixed prefix; the server's
            // errorMessages text is not checked.
            var error = Assert.Throws<Exception>(() => JIRARestApiHelper.GetActualJiraLink(server.url, "bob", "enc", "Basic abc", "OLD-5"));
            Assert.StartsWith("Failed to actual issue id", error.Message);
        }

        [Fact]
        public void HeaderItem_IsTheSameColumnByItsNamesAndOrdersByThem()
        {
            // Equality and hashing rest on the first two names only: the eight extra values and
            // the nulls make no difference, while a null second name gives a different key.
            var byNames = new Dictionary<HeaderItem, string> { { new HeaderItem("Id", "ID", "a", "b", "c", "d", "e", "f", "g", "h"), "x" } };
            Assert.Equal("x", byNames[new HeaderItem("Id", "ID", null, null)]);
            Assert.False(byNames.ContainsKey(new HeaderItem("Id", null, null, null)));

            // A null first name sorts first, and the rest sort by first name, so (a, z) comes
            // before (b, a) whatever the second name is.
            var sorted = new SortedDictionary<HeaderItem, int> { { new HeaderItem("b", "a"), 1 }, { new HeaderItem("a", "z"), 2 }, { new HeaderItem(null, "a"), 3 } };
            Assert.Equal(new[] { 3, 2, 1 }, sorted.Values);

            var order = new Dictionary<string, int> { { "L", 4 } };
            // OrderedRank takes the first name's rank from the first dictionary when it is there
            // (L gives 4). Otherwise it takes the second name's rank from the second dictionary (R
            // gives 7).
            Assert.Equal(4, new HeaderItem("L", "R", order, new Dictionary<string, int> { { "R", 7 } }).OrderedRank);
            Assert.Equal(7, new HeaderItem("X", "R", order, new Dictionary<string, int> { { "R", 7 } }).OrderedRank);
        }

        [Fact]
        public void ColumnFilter_KeepsCheckedValuesOnly_AndComparesByInclusion()
        {
            // Only checked, non-empty values are kept: B is unchecked, and the empty string is
            // dropped even though it is checked.
            var filter = new ColumnFilter(new List<ColumnFilterItem> { new ColumnFilterItem("A", true), new ColumnFilterItem("B", false), new ColumnFilterItem("", true) }, "Status");

            Assert.Equal(new[] { "A" }, filter.FilteredValues);
            Assert.True(filter.IsFiltered("A"));
            // A null value is never filtered in.
            Assert.False(filter.IsFiltered(null));
            // CompareFilters works in one direction: it is true when the argument's values include
            // all of this filter's values. So {A} against {A, C} is true, and the reverse is
            // false.
            Assert.True(filter.CompareFilters(new ColumnFilter(new[] { "A", "C" }, "Status")));
            Assert.False(new ColumnFilter(new[] { "A", "C" }, "Status").CompareFilters(filter));
            Assert.True(new ColumnFilter(new[] { "A", "C" }, "Status").HasAllValues(new[] { "C" }));
        }

        [Theory]
        [InlineData("user:Fixed at 10:AM", "Fixed at 10:am")]
        [InlineData("user:Fixed", "Fixed")]
        [InlineData("no author", "no author")]
        public void ComparisonDialogHelper_CommentForLinkDropsTheAuthorAndLowersTheTime(string comment, string expected)
        {
            // The text before the first colon is dropped as the author, and AM in the rest becomes
            // am. A comment with no colon comes back unchanged.
            Assert.Equal(expected, RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper.DisplayCommentForLink(comment));
        }
    }
}
