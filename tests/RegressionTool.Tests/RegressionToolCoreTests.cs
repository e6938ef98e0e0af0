/*
 * Unit tests for the tool's in-memory helpers: CRC-32, feed-type mapping, test-state tracking,
 * issue links, the comments library, the mismatches profile parser and merge, progress-status
 * reading, and the string and path utilities in Utils. Each test builds its input inline, as byte
 * strings, XML fragments or JSON lines, and compares the result with exact text, so a change to
 * the formatting of any helper shows up here. The mismatches-profile tests share CellLine and
 * ParseProfile: a profile is a ";tc1" header line followed by one JSON entry per line, and parsing
 * also fills a comments library whose IDs the written profile refers to. Xml turns a fragment into
 * the element the ProgressStatus and Utils readers take.
 */
using System;
using System.Linq;
using System.Text;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors;
using RegressionTool.Editors.DISTestCase;
using RegressionTool.Editors.TemplatedTestCase;
using RegressionTool.Editors.TestCaseTemplates.PythonTransform;
using Xunit;

namespace RegressionTool.Tests
{
    public class RegressionToolCoreTests
    {
        [Fact]
        public void Crc32_GivesTheStandardCheckValue_AndCarriesStateUntilRefreshed()
        {
            // The checksum accumulates across calls: feeding "1234" and then "56789" must give the
            // same value as "123456789" fed in one call, which is the standard CRC-32 check value.
            var crc = new Crc32();
            crc.ComputeChecksum(Encoding.ASCII.GetBytes("1234"));
            crc.ComputeChecksum(Encoding.ASCII.GetBytes("56789"));
            Assert.Equal(0xCBF43926u, crc.GetResult());

            // RefreshCRCValue resets the running value; without it, the second computation would
            // continue from the first result.
            crc.RefreshCRCValue();
            crc.ComputeChecksum(Encoding.ASCII.GetBytes("123456789"));
            Assert.Equal(0xCBF43926u, crc.GetResult());
        }

        // The last pairs of each table are checked too: a repeated key in the static constructor
        // would silently leave the later entries out.
        [Theory]
        [InlineData("EntityList", "_ENTITYLIST_")]
        [InlineData("Issuer", "_ISSUERMI_")]
        [InlineData("FinancialEvent", "_FINANCIALEVENT_")]
        public void FeedTypeConverter_MapsDeleteAndLoadObjectsBothWays(string objectName, string feedType)
        {
            // Each mapping is checked through both action enums, GenerateActionType and
            // ActionType, in the Delete direction for object to feed type and the Load direction
            // for the reverse.
            Assert.Equal(feedType, FeedTypeConverter.ObjectNameToFeedType(objectName, GenerateActionType.Delete));
            Assert.Equal(feedType, FeedTypeConverter.ObjectNameToFeedType(objectName, ActionType.Delete));
            Assert.Equal(objectName, FeedTypeConverter.FeedTypeToObjectName(feedType, GenerateActionType.Load));
            Assert.Equal(objectName, FeedTypeConverter.FeedTypeToObjectName(feedType, ActionType.Load));
        }

        [Fact]
        public void FeedTypeConverter_UnknownNamesGiveNull_ExtractPassesThrough_OtherActionsGiveEmpty()
        {
            // Unknown names give null, extract actions return their input unchanged, and an action
            // with no table (Load for object names, CustomWorkflow for feed types) gives an empty
            // string.
            Assert.Null(FeedTypeConverter.ObjectNameToFeedType("NoSuchObject", GenerateActionType.Delete));
            Assert.Null(FeedTypeConverter.FeedTypeToObjectName("_ISSUER_", GenerateActionType.Load));
            Assert.Equal("ANYEXTRACT", FeedTypeConverter.ObjectNameToFeedType("ANYEXTRACT", GenerateActionType.ExtractCM));
            Assert.Equal("ANYEXTRACT", FeedTypeConverter.FeedTypeToObjectName("ANYEXTRACT", ActionType.Extract));
            Assert.Equal(string.Empty, FeedTypeConverter.ObjectNameToFeedType("EntityList", GenerateActionType.Load));
            Assert.Equal(string.Empty, FeedTypeConverter.FeedTypeToObjectName("_ENTITYLIST_", ActionType.CustomWorkflow));
        }

        [Theory]
        [InlineData("ENTITYEXTRACT", "eagle_wrf_csv_entity_generic")]
        [InlineData("WRHSTRADEEXTRACT", "eagle_wrf_csv_wh_trade")]
        [InlineData("XYZ", null)]
        public void FeedTypeConverter_GivesTheImportWorkflowOfAnExtractFeed(string feedType, string workflow)
        {
            // A feed type with no import workflow gives null.
            Assert.Equal(workflow, FeedTypeConverter.FeedTypeToImportServiceWorkflow(feedType));
        }

        [Fact]
        public void FeedTypeConverter_ListsFeedTypesPerAction()
        {
            var extracts = FeedTypeConverter.GetFeedTypesList(null, GenerateActionType.Extract);
            Assert.Contains("ACCRUEDINCOMEEXTRACT", extracts);
            // The extract list must already be sorted, since it is compared with its own ordered
            // copy.
            Assert.Equal(extracts.OrderBy(x => x), extracts);
            Assert.Contains("FinancialEvent", FeedTypeConverter.GetFeedTypesList(null, ActionType.Load));
            // CustomWorkflow has no feed types at all.
            Assert.Empty(FeedTypeConverter.GetFeedTypesList(null, GenerateActionType.CustomWorkflow));
        }

        [Theory]
        [InlineData("<LOT_EGL_GEN_INTERFACE/>", "WarehouseOpenLotXMLDBAPI")]
        [InlineData("<POS_EGL_GEN_INTERFACE/>", "WarehousePositionXMLDBAPI")]
        [InlineData("<trades><trade><objectType> Trade </objectType></trade></trades>", "Trade")]
        [InlineData("<trades/>", "UNKNOWN")]
        [InlineData("not xml", "UNKNOWN")]
        public void Test_TakesItsObjectTypeFromItsData(string data, string objectType)
        {
            // The object type comes from the data: some root element names map to fixed types,
            // otherwise an objectType element is read and trimmed (" Trade " becomes "Trade").
            // When neither matches, or when the bytes are not XML, the type is UNKNOWN.
            var test = new Test(Encoding.UTF8.GetBytes(data), "t1");
            Assert.Equal(objectType, test.getObjectType());
            Assert.Equal(Test.TestState.INITIAL, test.getState());
        }

        [Fact]
        public void Test_SetState_KeepsThePreviousStateAndTheTime()
        {
            var test = new Test("t1", "Trade", "route");
            var time = new DateTime(2024, 1, 2, 3, 4, 5);
            // Setting LOAD and then POST_LOAD leaves POST_LOAD as the current state and LOAD as
            // the last received one; the log time is that of the later call.
            test.setState(Test.TestState.LOAD, time);
            test.setState(Test.TestState.POST_LOAD, time.AddSeconds(1));
            Assert.Equal(Test.TestState.POST_LOAD, test.getState());
            Assert.Equal(Test.TestState.LOAD, test.getLastReceivedState());
            Assert.Equal(time.AddSeconds(1), test.getLastReceivedLogTime());
        }

        [Fact]
        public void JiraLink_ReadsABrowserLink_AndWritesCredentialsOnlyWithAPassword()
        {
            // A browser link is split around its browse segment into the base URL and the issue
            // key, and Link rebuilds the original.
            var link = new JiraLink("https://tracker.example/browse/P-1");
            Assert.Equal("https://tracker.example", link.Url);
            Assert.Equal("P-1", link.IssueKey);
            Assert.Equal("https://tracker.example/browse/P-1", link.Link);
            // With no password given, the written object has no user.
            Assert.Null(link.BuildLinkObject()["user"]);

            // A link built with a password keeps its user, id and key through BuildLinkObject and
            // the constructor that reads that object.
            var saved = new JiraLink(new JiraLink("https://tracker.example", "P-2", "42", "bob", "secret").BuildLinkObject());
            Assert.Equal("P-2", saved.IssueKey);
            Assert.Equal("42", saved.IssueId);
            Assert.Equal("bob", saved.User);
        }

        [Fact]
        public void CommentsLibrary_ReusesFreedIDs_AndWritesCommentsInIDOrder()
        {
            // IDs 2 and 5 are in use, so the first free ID is 1, the lowest gap, and the maximum
            // is 5.
            var library = new CommentsLibrary("[{\"leftFileID\":\"f1\",\"comments\":[{\"id\":2,\"message\":\"m2\"},{\"id\":5,\"message\":\"m5\"}]}]");
            var entry = library.GetCommentLibraryEntry("f1");
            Assert.Equal(1, entry.GetFirstAvailableID());
            Assert.Equal(5, entry.GetMaximalUsedID());

            // AddComment returns the ID it used, or null when the same message is already stored.
            Assert.Equal(1, entry.AddComment("new"));
            Assert.Null(entry.AddComment("m2"));
            Assert.Equal(5, entry.GetIDByComment("m5"));

            // Deleting frees ID 2 and records the message in DeletedComments, so the next new
            // comment takes 2 rather than 6.
            Assert.True(entry.DeleteComment("m2"));
            Assert.Contains("m2", entry.DeletedComments);
            Assert.Equal(2, entry.AddComment("again"));

            // The library is written ordered by ID, whatever the order the comments were added in.
            Assert.Equal("[{\"leftFileID\":\"f1\",\"comments\":[{\"id\":1,\"message\":\"new\"},{\"id\":2,\"message\":\"again\"},{\"id\":5,\"message\":\"m5\"}]}]",
                library.ToString());
        }

        /// <summary>
        /// A critical-issue cell entry whose COMMENT placeholder each test replaces.
        /// currentCommentID -1 means no library ID has been given yet.
        /// </summary>
        private const string CellLine = "{\"entryType\":\"error\",\"target\":\"cell\",\"testCaseName\":\"tc1\",\"keyValues\":[{\"key\":\"id\",\"value\":\"7\"}]," +
            "\"namePathType\":\"name\",\"mismatchType\":\"diff\",\"node\":\"price\",\"comment\":\"COMMENT\",\"currentCommentID\":-1}";

        private static MismatchesProfileParser ParseProfile(string comment)
        {
            var parser = new MismatchesProfileParser();
            // The ";tc1" line starts the test case's section; the input uses CRLF line ends.
            parser.Parse(";tc1\r\n" + CellLine.Replace("COMMENT", comment) + "\r\n", null, null);
            return parser;
        }

        [Fact]
        public void MismatchesProfileParser_ReadsACellLine_AndWritesItBackWithItsLibraryID()
        {
            var parser = ParseProfile("hello");
            var entry = Assert.Single(parser.Profile.ProfileEntries.Values);
            // "error" reads as CRITICAL_ISSUE and "cell" as CELL.
            Assert.Equal(MismatchesProfileParser.EntryType.CRITICAL_ISSUE, entry.EntryType);
            Assert.Equal(MismatchesProfileParser.TargetType.CELL, entry.TargetType);

            // Writing adds an approvalStatus that is not yet approved, puts the library ID 1 in
            // place of -1, and ends lines with Environment.NewLine rather than the input's CRLF.
            Assert.Equal(";tc1" + Environment.NewLine +
                "{\"entryType\":\"error\",\"target\":\"cell\",\"testCaseName\":\"tc1\",\"keyValues\":[{\"key\":\"id\",\"value\":\"7\"}]," +
                "\"approvalStatus\":{\"isApproved\":\"N\"},\"namePathType\":\"name\",\"mismatchType\":\"diff\",\"node\":\"price\"," +
                "\"comment\":\"hello\",\"currentCommentID\":1}" + Environment.NewLine,
                parser.Profile.ToString());
            Assert.Equal("[{\"leftFileID\":\"tc1\",\"comments\":[{\"id\":1,\"message\":\"hello\"}]}]",
                parser.Profile.CurrentCommentsLibrary.ToString());

            // Deleting a test case removes its entries and its comments library entry as well.
            parser.Profile.Delete("tc1");
            Assert.Empty(parser.Profile.ProfileEntries);
            Assert.Null(parser.Profile.CurrentCommentsLibrary.GetCommentLibraryEntry("tc1"));
        }

        [Fact]
        public void MismatchesProfile_WritesAComparisonConfigurationLineBackAsItWasRead()
        {
            const string line = "{\"entryType\":\"comparisonConfiguration\",\"target\":\"cell\",\"testCaseName\":\"tc1\",\"keys\":[\"id\"]}";
            var parser = new MismatchesProfileParser();
            parser.Parse(";tc1\r\n" + line + "\r\n", null, null);

            // A comparisonConfiguration entry is written back unchanged, with no approvalStatus
            // added.
            Assert.Equal(";tc1" + Environment.NewLine + line + Environment.NewLine, parser.Profile.ToString());
        }

        [Fact]
        public void MismatchesProfile_Merge_LetsTheLeftEntryWin_AndKeepsTheRightNumbering()
        {
            var left = ParseProfile("left text").Profile;
            var right = ParseProfile("right text").Profile;

            // The left entry's text wins, while the right library keeps its numbering: "right
            // text" keeps 1 and "left text" is appended as 2.
            var merged = MismatchesProfileParser.MismatchesProfile.MergeProfiles(left, right, true, null);

            var comment = Assert.Single(Assert.Single(merged.ProfileEntries.Values).Comments.Values);
            Assert.Equal("left text", comment.CurrentCommentMessage);
            Assert.Equal(2, comment.CurrentCommentMessageID);
            Assert.Equal("[{\"leftFileID\":\"tc1\",\"comments\":[{\"id\":1,\"message\":\"right text\"},{\"id\":2,\"message\":\"left text\"}]}]",
                merged.CurrentCommentsLibrary.ToString());
        }

        // Left numbers "a" 1 and "b" 2, right numbers them the other way round: the IDs form a
        // cycle, and each comment must still read its own text from the merged library.
        [Fact]
        public void MismatchesProfile_Merge_KeepsEachCommentWhenTheRightNumberingSwapsTheLeftOne()
        {
            Func<string, string, MismatchesProfileParser.MismatchesProfile> parse = (first, second) =>
            {
                var parser = new MismatchesProfileParser();
                parser.Parse(";tc1\r\n" + CellLine.Replace("COMMENT", first) + "\r\n" +
                    CellLine.Replace("\"7\"", "\"8\"").Replace("COMMENT", second) + "\r\n", null, null);
                return parser.Profile;
            };

            // Left numbers "a" as 1 and "b" as 2, and right does the reverse.
            var merged = MismatchesProfileParser.MismatchesProfile.MergeProfiles(parse("a", "b"), parse("b", "a"), true, null);

            // The messages are sorted before comparing because the order of the dictionary values
            // is not asserted.
            Assert.Equal(new[] { "a", "b" }, merged.ProfileEntries.Values.SelectMany(x => x.Comments.Values)
                .Select(x => x.CurrentCommentMessage).OrderBy(x => x));
        }

        private static System.Xml.XmlElement Xml(string text)
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(text);
            return doc.DocumentElement;
        }

        [Fact]
        public void ProgressStatus_ReadsAStepReport()
        {
            // The lowercase status text maps to State.SUCCESS, and the duration is the end time
            // minus the start time, here 30 seconds.
            var status = new ProgressStatus(Xml("<processing><status>success</status><updateTimestamp>10-20-30</updateTimestamp>" +
                "<message><![CDATA[ok]]></message><startDateTime>2024-01-01-10-00-00</startDateTime><endDateTime>2024-01-01-10-00-30</endDateTime>" +
                "<processingTime>12500</processingTime><numberOfRecords>5</numberOfRecords></processing>"));
            Assert.Equal(ProgressStatus.StatusType.PROCESSING, status.Type);
            Assert.Equal(ProgressStatus.State.SUCCESS, status.Status);
            Assert.Equal("ok", status.Message);
            Assert.Equal(TimeSpan.FromSeconds(30), status.Duration);
            Assert.Equal("5", status.NumberOfRecords);
            // 12.5 s rounds to even.
            Assert.Equal("12s\ntotal records - 5", status.TimeProcessingString);
        }

        [Fact]
        public void ProgressStatus_ReadsComparisonCounts_WithMinusOneForMissingOnes()
        {
            // The unparsable totalMissed value "x" reads as -1, totalMissed feeds LeftOnly and
            // totalExtra feeds RightOnly. The second detailed entry has no comparisonID and is
            // left out.
            var status = new ProgressStatus(Xml("<comparison><status>warning</status><updateTimestamp>10-20-30</updateTimestamp><message/>" +
                "<currentComparisonStatistic><totalDiffs>3</totalDiffs><totalMissed>x</totalMissed></currentComparisonStatistic>" +
                "<currentDetailedComparisonStatistic><detailedComparisonStatistic><comparisonID>c1</comparisonID><totalExtra>4</totalExtra>" +
                "</detailedComparisonStatistic><detailedComparisonStatistic><totalExtra>9</totalExtra></detailedComparisonStatistic>" +
                "</currentDetailedComparisonStatistic></comparison>"));
            Assert.Equal(ProgressStatus.State.WARNING, status.Status);
            Assert.Equal(string.Empty, status.Message);
            Assert.Equal(3, status.CurrentRunSummaryComparisonStatisticalData.Diffs);
            Assert.Equal(-1, status.CurrentRunSummaryComparisonStatisticalData.LeftOnly);
            var detailed = Assert.Single(status.CurrentRunDetailedComparisonStatisticalData);
            Assert.Equal("c1", detailed.Key);
            Assert.Equal(4, detailed.Value.RightOnly);
            // With no prior statistic element present, the prior summary is null rather than a
            // record of -1 values.
            Assert.Null(status.PriorRunSummaryComparisonStatisticalData);
        }

        [Fact]
        public void ProgressStatus_ReadsAMessageGivenAsPlainText()
        {
            // A message given without CDATA is read as plain text.
            var status = new ProgressStatus(Xml("<load><status>failed</status><updateTimestamp>10-20-30</updateTimestamp><message>file not found</message></load>"));
            Assert.Equal("file not found", status.Message);
        }

        [Fact]
        public void ProgressStatus_FindsOnlyDirectChildrenByLowercaseName_AndRejectsUnknownSteps()
        {
            // Only direct children whose name matches the lowercase step name count, so a nested
            // load and a capitalised Load are both missed, and element comes back null.
            Assert.True(ProgressStatus.containsElementForStatusType(ProgressStatus.StatusType.COMPARISON, Xml("<s><load/><comparison/></s>"), out var element));
            Assert.Equal("comparison", element.Name);
            Assert.False(ProgressStatus.containsElementForStatusType(ProgressStatus.StatusType.LOAD, Xml("<s><a><load/></a><Load/></s>"), out element));
            Assert.Null(element);
            // A root element that names no known step makes the constructor throw.
            Assert.Throws<Exception>(() => new ProgressStatus(Xml("<unpack><status>success</status></unpack>")));
        }

        [Fact]
        public void Utils_GivesXPathFormPaths_NumberingOnlyRepeatedNames_AndSkippingTheWrapper()
        {
            // The WelriLor root is left out of the paths, repeated names get zero-based indexes,
            // and names that occur once get no index.
            var root = Xml("<WelriLor><r><a/><a><c/></a><b/></r></WelriLor>");
            var paths = Utils.getPathsInXPathForm(root, null);
            var r = (System.Xml.XmlElement)root.FirstChild;
            Assert.Equal("r", paths[r]);
            Assert.Equal("r/a[0]", paths[r.ChildNodes[0]]);
            Assert.Equal("r/a[1]/c", paths[r.ChildNodes[1].FirstChild]);
            Assert.Equal("r/b", paths[r.ChildNodes[2]]);

            var doc = Xml("<doc><e n=\"x\"><e n=\"y\"/></e></doc>");
            // XMLDBAPI paths are built from each element's n attribute, and the document element
            // is left out.
            var dbPaths = Utils.getXMLDBAPIPathsInXPathForm(doc, "");
            Assert.Equal("x/y", dbPaths[doc.FirstChild.FirstChild]);
        }

        [Fact]
        public void Utils_SplitsCommentsAndDecodesCData()
        {
            // A comment splits at colons into date, message and commenter.
            Utils.splitCommentMessage("3/1/2020:ok:bob", out var date, out var message, out var commenter);
            Assert.Equal(("3/1/2020", "ok", "bob"), (date, message, commenter));
            // With only two parts, the whole string becomes the message and date and commenter
            // stay null.
            Utils.splitCommentMessage("a:b", out date, out message, out commenter);
            Assert.Equal(("a:b", null, null), (message, date, commenter));

            // Surrounding spaces and the CDATA wrapper are removed, and text that has no wrapper
            // is returned as it is.
            Assert.Equal("text", Utils.CDATADecode(" <![CDATA[text]]> "));
            Assert.Equal("plain", Utils.CDATADecode("plain"));
            // Gives null when no element has the name, and otherwise the values of all matching
            // descendants, nested ones included, in document order.
            Assert.Null(Utils.GetValuesOfXmlElementByName(Xml("<a><b/></a>"), "c"));
            Assert.Equal(new[] { "1", "2" }, Utils.GetValuesOfXmlElementByName(Xml("<a><b>1</b><c><b>2</b></c></a>"), "b"));
        }
        [Theory]
        [InlineData(1, "A")]
        [InlineData(26, "Z")]
        [InlineData(27, "AA")]
        [InlineData(702, "ZZ")]
        [InlineData(703, "AAA")]
        public void Utils_NamesExcelColumnsTheSameWayInBothHelpers(int column, string name)
        {
            // Columns are numbered from 1 in base 26 with no zero digit: 27 is AA, 702 (26 × 27)
            // is ZZ, and 703 rolls over to AAA.
            Assert.Equal(name, Utils.FormatDimensionForExcelColumnIndex(column));
            Assert.Equal(name, Utils.GetExcelCellReferenceByColumnNmber(column));
        }

        [Fact]
        public void Utils_KeepsHtmlTagsOfTheReport_AndEscapesTheDataTags()
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml("<trade id=\"1\"><price>5</price></trade>");
            // The report keeps its own HTML head, body and title, while the data's tags are
            // escaped so they show as text.
            string html = Utils.transformXMLToHTML(doc, "Report");
            Assert.Contains("<head>", html);
            Assert.Contains("<body>", html);
            Assert.Contains("<title>Report</title>", html);
            Assert.DoesNotContain("<trade", html);
            Assert.Contains("&lt;trade id=\"1\"&gt;", html);
            Assert.Contains("&lt;/price&gt;", html);
        }

        [Theory]
        [InlineData(@"C:\data\a.txt", @"\\?\C:\data\a.txt")]
        [InlineData(@"\\srv\share\a.txt", @"\\?\UNC\srv\share\a.txt")]
        [InlineData(@"\\?\C:\data", @"\\?\C:\data")]
        public void Utils_PrefixesLongPathsOnce_AndRemovesThePrefixAgain(string path, string prefixed)
        {
            // Prefixing is idempotent: a path that is already prefixed is returned unchanged, and
            // a UNC path drops one leading backslash after the UNC marker.
            Assert.Equal(prefixed, Utils.AddExtendedLengthPathPrefix(path));
            Assert.Equal(prefixed, Utils.AddExtendedLengthPathPrefix(prefixed));
            // Removal undoes either form: the UNC form goes back to its leading double backslash,
            // and the drive form loses its four-character prefix.
            Assert.Equal(path.StartsWith(@"\\?\") ? path.Substring(4) : path, Utils.RemoveExtendedLengthPathPrefix(prefixed));
        }

        [Fact]
        public void Utils_RuleExpressionsRoundTrip_AndRandomIdsAvoidTakenOnes()
        {
            string expression = "a!b<c>'d':\"e\"";
            string encoded = Utils.EncodeRuleExpression(expression);
            // Not plain XML escaping: "!" becomes &amp;, ":" becomes a backslash-escaped code and
            // the double quote becomes &qout;, so DecodeRuleExpression is needed to restore the
            // text.
            Assert.Equal("a&amp;b&lt;c&gt;&apos;d&apos;\\\\5C3A&qout;e&qout;", encoded);
            Assert.Equal(expression, Utils.DecodeRuleExpression(encoded));

            var taken = new System.Collections.Generic.HashSet<string>(
                "ABCDEFGHIJKLMNOPQRSTUVWXYZ012345678".Select(c => c.ToString()));
            // Every uppercase letter and the digits 0 to 8 are taken, and the one-character id
            // returned is "9".
            Assert.Equal("9", Utils.GetRandomId(1, taken));
        }
    }
}
