/*
 * Checks how the SolmeNex layer builds DB request XML, packs worksheet text, maps and parses panel
 * paths, stores local files, raises list events and runs web-service requests. ServeOnce answers
 * exactly one HTTP request on a free loopback port and hands back what it received. SignIn stores
 * that host and a user in a session named "test" and makes it active. Together they let the
 * DB-request tests make a real HTTP exchange and then check the path, Authorization header and
 * body the listener saw. The local-storage test swaps the static storage root and puts the old one
 * back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using SolmeNex.Serialization;
using Xunit;

namespace RegressionTool.Tests
{
    public class SolmeNexTests
    {
        [Fact]
        public void GenerateEventRequestWithBindsSendsOnlyTheRequestBlock()
        {
            // With useBinds true, the query and its bind values go only in a REQUEST block. The
            // value "A&B" holds a markup character, so the test can see it escaped in VAL.
            string request = SQLRequests.GenerateEventRequest(SubMsgTypeEnum.GET_MODULE_VERSION, "select 1",
                inputPars: new[] { new SQLBindInputParameter("componentName", "S", "A&B") }, useBinds: true);

            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?><EagleDBMLRequest version=\"2\"><REQUEST>", request);
            // No EVENT block is written when binds are used.
            Assert.DoesNotContain("<EVENT>", request);
            Assert.Contains("<SUB_MSG_TYPE>GET_MODULE_VERSION</SUB_MSG_TYPE><INPUT_PAR><PAR><TAG>componentName</TAG><VAL>A&amp;B</VAL></PAR></INPUT_PAR>", request);
            // The result format is the last element before the root closes.
            Assert.EndsWith("<RESULTFORMAT>EAGLEDBML</RESULTFORMAT></EagleDBMLRequest>", request);
        }

        [Fact]
        public void GenerateEventRequestWithoutBindsEmbedsTheEscapedBindTemplate()
        {
            // Without binds, the query text "select a<b" is embedded in an EVENT block's IMPL
            // element, and its '<' must come out escaped.
            string request = SQLRequests.GenerateEventRequest(SubMsgTypeEnum.GET_MODULE_VERSION, "select a<b", useBinds: false);

            Assert.Contains("<EagleDBMLRequest version=\"2\"><EVENT><MSG_TYPE>REGRESSION_TOOL</MSG_TYPE><SUB_MSG_TYPE>GET_MODULE_VERSION</SUB_MSG_TYPE>", request);
            Assert.Contains("<IMPL DRIVER=\"OLEDB\" SQLTYPE=\"SQL\">select a&lt;b</IMPL>", request);
            // Both blocks are present, and the EVENT block comes first in the text.
            Assert.True(request.IndexOf("</EVENT>") < request.IndexOf("<REQUEST>"));
        }

        [Fact]
        public void SqlBindParameterSendsAFlagAsOneOrZero()
        {
            // A boolean bind value becomes the text "1" or "0".
            Assert.Equal("1", new SQLBindInputParameter("isOnMonday", "I", true).Value);
            Assert.Equal("0", new SQLBindInputParameter("isOnMonday", "I", false).Value);
        }

        [Theory]
        [InlineData("")]
        [InlineData("text with ünïcode and\nlines")]
        public void PackStringRoundTrips(string text)
        {
            // Both empty text and text with non-ASCII letters and a newline must come back
            // unchanged after packing and unpacking.
            Assert.Equal(text, WorksheetSerializer.UnpackString(WorksheetSerializer.PackString(text)));
        }

        [Fact]
        public void UnpackStringGivesBackTextThatIsNoPackedData()
        {
            // Input that is not in packed form is returned as it is rather than failing.
            Assert.Equal("plain {json}", WorksheetSerializer.UnpackString("plain {json}"));
        }

        /// <summary>
        /// A leading "tpe/dynamic" segment maps to ".." and keeps any leading slash or backslash.
        /// The last row shows that the segment is left alone when it does not start the path.
        /// </summary>
        [Theory]
        [InlineData("/tpe/dynamic/a/b.xml", "/../a/b.xml")]
        [InlineData("tpe/dynamic/x", "../x")]
        [InlineData(@"\tpe\dynamic\x", @"\..\x")]
        [InlineData("other/tpe/dynamic/x", "other/tpe/dynamic/x")]
        public void PanelPathsMapBothWays(string visible, string real)
        {
            Assert.Equal(real, EaglePanelManager.GetRealPathToPanel(visible));
            // The reverse mapping is checked only for rows where the path changed.
            if (visible != real) Assert.Equal(visible, EaglePanelManager.GetVisiblePathToPanel(real));
        }

        [Theory]
        [InlineData("a..b")]
        [InlineData("ab/../x")]
        public void PanelPathsWithoutLeadingDotsStayAsTheyAre(string real)
        {
            // A ".." that is not at the start of the path is not turned into the visible segment.
            Assert.Equal(real, EaglePanelManager.GetVisiblePathToPanel(real));
        }

        [Fact]
        public void PanelEndingInAGroupMarkerParses()
        {
            // A panel text with nothing after its name but a trailing NEWGROUP marker still
            // parses. The result is an empty element named after NAME.
            Assert.True(EaglePanelManager.ParsePanel("NAME:P\n\nNEWGROUP===", out string xml));
            Assert.Equal("<P></P>", xml);
        }

        [Fact]
        public void PanelValueTagIdKeepsApostrophesAndMarkup()
        {
            // A row's valuetagid becomes the XRWNodename attribute of an XRWElement. Reading the
            // attribute back through XElement.Parse shows that the apostrophe, ampersand and angle
            // brackets survive as the original text.
            Assert.True(EaglePanelManager.ParsePanel("NAME:P\n\nNEWROW---\nx\tvaluetagid\tO'Brien & <Co>", out string xml));
            Assert.Equal("O'Brien & <Co>", (string)System.Xml.Linq.XElement.Parse(xml).Element("XRWElement").Attribute("XRWNodename"));
        }

        [Fact]
        public void PanelDefaultValueKeepsMarkupCharacters()
        {
            // A defaultvalue row becomes the element's text. Its markup characters are escaped in
            // the XML, so parsing gives them back unchanged.
            Assert.True(EaglePanelManager.ParsePanel("NAME:P\n\nNEWROW---\nx\tvaluetagid\tv\nx\tdefaultvalue\ta<b & c", out string xml));
            Assert.Equal("a<b & c", System.Xml.Linq.XElement.Parse(xml).Element("XRWElement").Value);
        }

        [Theory]
        [InlineData(null, "WarehouseTransaction", true)]
        [InlineData("IssuerOrganization", null, true)]
        [InlineData("WarehousePosition", "EntityTransaction", false)]
        public void AutoConvertToXmldbapiIsAllowedForWarehouseTransactionsAndIssuers(string name, string type, bool allowed)
        {
            // Either argument can allow the conversion: WarehouseTransaction as the type with a
            // null name, or IssuerOrganization as the name with a null type. The third row's pair
            // allows neither.
            Assert.Equal(allowed, WelriLorManager.IsAutoConvertToXmldbapiAllowed(name, type));
        }

        [Fact]
        public void AutoConvertToXmldbapiIsTheDefaultForWarehousePositionsAndLots()
        {
            // Only the name argument decides the default. The lower-camel "warehouseOpenLot"
            // qualifies, while WarehousePosition passed as the type does not.
            Assert.True(WelriLorManager.IsAutoConvertToXmldbapiDefault("WarehousePosition", null));
            Assert.True(WelriLorManager.IsAutoConvertToXmldbapiDefault("warehouseOpenLot", "x"));
            Assert.False(WelriLorManager.IsAutoConvertToXmldbapiDefault(null, "WarehousePosition"));
        }

        [Fact]
        public void RequestStringSharesTheReferenceRootAndLeavesUserWithoutXslt()
        {
            // The SMF base uses the ReferenceTransaction root and appends an xslt query parameter.
            // The USER base has its own root and an empty TagXSLT.
            var smf = WelriLorManager.GetRequestString("SecurityMaster", WelriLorManager.WelriLorBase.SMF);
            var user = WelriLorManager.GetRequestString("UserGroup", WelriLorManager.WelriLorBase.USER);

            Assert.Equal("ReferenceTransaction", smf.RootType);
            Assert.Equal("securityMaster", smf.SubstitutionElement);
            Assert.Equal("&xslt=transform-smf-2.xsl", smf.TagXSLT);
            Assert.Equal("UserAdministrationTransaction", user.RootType);
            Assert.Equal("", user.TagXSLT);
        }

        [Fact]
        public void LocalStoreRoundTripsAFileAndRefusesPathsOutsideIt()
        {
            // A new temp folder becomes the storage root so the file calls touch nothing else.
            // AppScopeStorage is static, so its earlier value is kept for the finally block.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string old = ZenraRel.AppScopeStorage;
            try
            {
                ZenraRel.AppScopeStorage = root;
                // Only this folder is created up front. The "a" folder in the paths below is not
                // created here, so the upload succeeding shows it makes that folder itself.
                Directory.CreateDirectory(ZenraRel.AppScopeStorageBrilelin);

                Assert.False(LocalFS.UploadFile("/brilelin/a/x.txt", "content").Result.isNegative);
                Assert.Equal("content", LocalFS.DownloadFile("/brilelin/a/x.txt").Result.message);
                Assert.False(LocalFS.RenameFile("/brilelin/a/x.txt", "/brilelin/a/y.txt").Result.isNegative);
                // ListFiles puts a newline after each name: one file reads "y.txt\n" and an empty
                // folder reads "".
                Assert.Equal("y.txt\n", LocalFS.ListFiles("/brilelin/a/").Result.message);
                Assert.False(LocalFS.DeleteFile("/brilelin/a/y.txt").Result.isNegative);
                Assert.Equal("", LocalFS.ListFiles("/brilelin/a/").Result.message);

                // A path whose ".." segments climb above the storage root gets a negative answer
                // with an explanatory message instead of file content.
                WSWelriLorAnsw outside = LocalFS.DownloadFile("/brilelin/../../x").Result;
                Assert.True(outside.isNegative);
                Assert.Contains("outside of local storage", outside.message);
            }
            finally
            {
                ZenraRel.AppScopeStorage = old;
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void EventListRaisesBeforeAndAfterAChangeButNotThroughTheBaseList()
        {
            var list = new EventList<int>();
            var seen = new List<string>();
            list.BeforeListChanged += (s, e) => seen.Add("before " + e.ListChangedType);
            list.ListChanged += (s, e) => seen.Add("after " + e.ListChangedType);

            // Adding 2 through the base List<int> type raises no events. The four entries checked
            // therefore come from the adds of 1 and 3, each a before/after pair.
            list.Add(1);
            ((List<int>)list).Add(2);
            list.Add(3);
            // Move(0, 2) takes the first item and puts it at index 2, so [1, 2, 3] becomes [2, 3,
            // 1]. Whatever events Move raises are not checked.
            list.Move(0, 2);

            Assert.Equal(new[] { "before ItemAdded", "after ItemAdded", "before ItemAdded", "after ItemAdded" }, seen.GetRange(0, 4));
            Assert.Equal(new[] { 2, 3, 1 }, list);
        }

        /// <summary>Serves one request on this machine with answer; returns the task giving the request's path, authorization and body.</summary>
        internal static Task<string[]> ServeOnce(string answer, out string host)
        {
            // Binding to port 0 lets the system pick a free port. The probe is stopped at once so
            // the HttpListener can take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            host = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            // HttpListener prefixes must end in "/".
            listener.Prefixes.Add("http://" + host + "/");
            listener.Start();
            // GetContext blocks until a request arrives, so the wait runs on a pool thread. The
            // caller gets a task it can read after sending its own request.
            return Task.Run(() =>
            {
                HttpListenerContext ctx = listener.GetContext();
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                // Setting an exact length and turning keep-alive off lets the client read exactly
                // the answer before the connection closes.
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.KeepAlive = false;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
                // The listener stops after this one request, so each test needs its own ServeOnce.
                listener.Stop();
                // Index 0 is the path, 1 the Authorization header (null if none was sent), and 2
                // the body.
                return new[] { ctx.Request.Url.AbsolutePath, ctx.Request.Headers["Authorization"], body };
            });
        }

        internal static void SignIn(string host)
        {
            // Host, user "u" and password "p" are stored under the session name "test". Activating
            // that session makes later requests use them.
            ZenraRel.SetHost(host, "test");
            ZenraRel.SetUser("u", "test");
            ZenraRel.SetPwd("p", "test");
            ZenraRel.ActivateSession("test");
        }

        [Fact]
        public void DBRequestGoesAsATaskToTheSessionsServerAndGivesTheCursorBack()
        {
            string host;
            // The answer wraps an escaped dbResponse in a string element with status SUCCESS.
            // ParseDBAnswerAsCursor below reads the answer that SendDBRequest returns.
            var served = ServeOnce("<WelriLor xmlns='http://www.elderen.com/2011/WelriLor-2-0'><status>SUCCESS</status><string>" +
                "&lt;dbResponse&gt;&lt;record&gt;&lt;cursor&gt;&lt;columns&gt;&lt;col id='VERSION'/&gt;&lt;/columns&gt;&lt;row&gt;&lt;VERSION&gt;7.1&lt;/VERSION&gt;&lt;/row&gt;" +
                "&lt;/cursor&gt;&lt;/record&gt;&lt;/dbResponse&gt;</string></WelriLor>", out host);
            SignIn(host);

            string answer = SQLRequests.SendDBRequest(SubMsgTypeEnum.GET_MODULE_VERSION, "",
                inputParams: new[] { new SQLBindInputParameter("componentName", "S", "ART") }, useBinds: true);

            // The cursor's one row gives VERSION 7.1.
            Assert.Equal("7.1", WSWelriLor.ParseDBAnswerAsCursor(answer)[0]["VERSION"]);
            // Result waits for the listener task, so the request details are read only after the
            // exchange ended.
            string[] request = served.Result;
            Assert.Equal(WSWelriLor.WebService, request[0]);
            // The header is Basic authentication over the base64 of "u:p" from SignIn.
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("u:p")), request[1]);
            // The body names ExecuteDBRequest as the stream and carries the request XML escaped
            // once more. That is why its TAG and VAL elements appear as &lt;…&gt;.
            Assert.Contains("<name>StreamName</name><dataType>S</dataType><value>ExecuteDBRequest</value>", request[2]);
            Assert.Contains("&lt;TAG&gt;componentName&lt;/TAG&gt;&lt;VAL&gt;ART&lt;/VAL&gt;", request[2]);
        }

        [Fact]
        public void DBRequestRefusedByTheServerThrowsItsError()
        {
            string host;
            // The served task is not kept, because only the thrown error is checked.
            ServeOnce("<WelriLor xmlns='http://www.elderen.com/2011/WelriLor-2-0'><status>FAILED</status><errorMessage>ORA-00942</errorMessage></WelriLor>", out host);
            SignIn(host);

            // A FAILED status becomes a plain Exception whose Message is the errorMessage text.
            var error = Assert.Throws<Exception>(() => SQLRequests.SendDBRequest(SubMsgTypeEnum.GET_MODULE_VERSION, "", useBinds: true));
            Assert.Equal("ORA-00942", error.Message);
        }

        [Fact]
        public void LoadDataFieldValuesAsksForTheDatabaseAndTableGiven()
        {
            string host;
            var served = ServeOnce("[]", out host);
            SignIn(host);
            // The REST repository location is pointed at the same listener, which answers with an
            // empty JSON array.
            SolmeNex.DataExchange.REST.RestRepositorySettings.Current().Location = "http://" + host;

            // The call is not awaited. served.Result below still blocks until the listener has got
            // the request.
            new SolmeNex.DataExchange.REST.MetadataRepository().LoadDataFieldValuesAsync("db", "tbl", true);

            // The database and table become path segments, and true is sent as "1".
            Assert.Equal("/ext/rest/api/core/metadata/db/tbl/1", served.Result[0]);
        }

        [Fact]
        public void ParseDBAnswerAsCursorReadsRowsByColumnId()
        {
            string answer = "<!DOCTYPE dbResponse SYSTEM 'dbresponse.dtd'><dbResponse><record><cursor><columns><col id='NAME'/><col id='ID'/></columns>" +
                "<row><NAME>a</NAME><ID>1</ID></row><row><NAME>b</NAME></row></cursor></record></dbResponse>";

            // Column names come from the col ids. The second row has no ID element.
            var rows = WSWelriLor.ParseDBAnswerAsCursor(answer);

            Assert.Equal(2, rows.Count);
            Assert.Equal("a", rows[0]["NAME"]);
            Assert.Equal("1", rows[0]["ID"]);
            // A column missing from a row reads as an empty string, not a missing key.
            Assert.Equal("", rows[1]["ID"]);
            // Text that is not XML gives an empty list rather than an exception.
            Assert.Empty(WSWelriLor.ParseDBAnswerAsCursor("<not xml"));
        }
    }
}
