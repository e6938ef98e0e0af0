/*
 * Tests for the comparison dialog helpers: page layout arithmetic, status summary rows, and
 * readers for the comparison result XML and for the dataset and matching definition files. The
 * readers fill collections passed in by the caller, so each test creates empty dictionaries and
 * sets, calls once and inspects what was added. The definition test writes two temporary JSON
 * files, reads them, and deletes them before asserting.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.ComparisonDialogs;
using Xunit;

namespace RegressionTool.Tests
{
    public class GridDialogsTests
    {
        // Left records fill the first pages; right-only records begin in the free rows of the
        // last left page, so a page never holds more than recordsPerPage rows.
        [Theory]
        [InlineData(4, 3, 3, 2, 1, 1)]  // last left page holds 1 left and 2 right, 1 right on page 3
        [InlineData(4, 2, 3, 2, 0, 1)]  // the right records fit the last left page
        [InlineData(6, 1, 3, 2, 1, 3)]  // a full last left page pushes the right records on
        [InlineData(0, 5, 3, 0, 2, 3)]  // no left records: the right ones start on page 0
        [InlineData(0, 0, 1000, 0, 0, 1000)]
        public void CalculateNumberOfPagesSharesTheLastLeftPageWithTheRightRecords(int left, int right, int perPage, int leftPages, int rightPages, int onLastLeftPage)
        {
            // Trace of the first row: 4 left records over pages of 3 give 2 left pages with 1 on
            // the last; its 2 free rows take 2 of the 3 right records, leaving 1 for one right
            // page. With no left records the last-page count equals recordsPerPage, so no rows are
            // shared.
            PageLayout.CalculateNumberOfPages(left, right, perPage, out int leftPagesCount, out int rightPagesCount, out int leftLastPageNumberOfRecords);

            Assert.Equal(new[] { leftPages, rightPages, onLastLeftPage }, new[] { leftPagesCount, rightPagesCount, leftLastPageNumberOfRecords });
        }

        [Fact]
        public void StatusRowsCountEachExceptionStatusAndTheDoneShare()
        {
            // SOMETHING_ELSE is not counted; the five rows come in a fixed order whatever the
            // input order.
            var statuses = StatusMetrics.ForExceptionStatuses(new[] { "TRIAGE", "TRIAGE", "RESOLVED", "SOMETHING_ELSE" });
            // Trace: 2 of 3 gives approved 2, unapproved 3 - 2 = 1, total 3 and 2 / 3 shown as
            // 66.67 % with two decimals.
            var counts = StatusMetrics.ForCounts("Approved Records", "Unapproved Records", "Percentage Approved", 2, 3, true);

            Assert.Equal(new[] { "Resolved:1", "Ignore:0", "Known Issue:0", "Triage:2", "Not Reviewed:0" }, statuses.Select(x => x.NameParameter + ":" + x.ValueParameter));
            // In this case only the rows with a nonzero count are hyperlinks.
            Assert.Equal(new[] { true, false, false, true, false }, statuses.Select(x => x.IsHyperlink));
            Assert.Equal(new[] { "2", "1", "3", "66.67 %" }, counts.Select(x => x.ValueParameter));
            // With zero records the share is 0.00 % rather than a division error.
            Assert.Equal("0.00 %", StatusMetrics.ForCounts("a", "b", "c", 0, 0, false)[3].ValueParameter);
        }

        [Fact]
        public void ReadComparisonResultMapsRightToLeftAndFillsTheRecordSets()
        {
            var doc = new XmlDocument();
            // lineMappings holds key:value pairs, each ending in ';', and the trailing separator
            // adds no entry; the other elements hold comma separated line numbers.
            doc.LoadXml("<test><lineMappings>3:5;4:6;</lineMappings><leftDuplicateRecords>1,2</leftDuplicateRecords><unmatchedRecords>4</unmatchedRecords></test>");
            var mappings = new Dictionary<int, int>();
            var sets = Enumerable.Range(0, 6).Select(x => new HashSet<int>()).ToArray();

            // The six sets are filled by position: leftDuplicateRecords goes to the first and
            // unmatchedRecords to the fifth.
            bool newEngine = ComparisonDefinitions.ReadComparisonResult(doc.DocumentElement, mappings, sets[0], sets[1], sets[2], sets[3], sets[4], sets[5]);

            Assert.True(newEngine);
            Assert.Equal(new Dictionary<int, int> { { 3, 5 }, { 4, 6 } }, mappings);
            Assert.Equal(new[] { 1, 2 }, sets[0]);
            Assert.Equal(new[] { 4 }, sets[4]);
            // An empty lineMappings element makes the call return false.
            doc.LoadXml("<test><lineMappings/></test>");
            Assert.False(ComparisonDefinitions.ReadComparisonResult(doc.DocumentElement, new Dictionary<int, int>(), sets[0], sets[1], sets[2], sets[3], sets[4], sets[5]));
        }

        [Fact]
        public void DefinitionsGiveTypedColumnsAndTheCompareAndShowListsOnlyTogether()
        {
            string dataset = Path.GetTempFileName(), matching = Path.GetTempFileName();
            var dataTypes = new JArray(new JObject { ["header"] = "d", ["type"] = "date", ["formatDetails"] = "yyyy" }, new JObject { ["header"] = "n", ["type"] = "Numeric" });
            // dataTypes is stored as a JSON string inside formatProperties, not as an array, so
            // the reader has to parse it a second time.
            File.WriteAllText(dataset, new JObject { ["formatProperties"] = new JObject { ["xpathRecord"] = "/r", ["dataTypes"] = dataTypes.ToString() } }.ToString());
            // Json.NET accepts the single quotes. toCompare is given without a show list, and the
            // assertions expect both sets to stay empty.
            File.WriteAllText(matching, "{ 'leftKeys': ['id'], 'toCompare': ['n'] }");
            var types = new Dictionary<string, Utils.Data>();
            HashSet<string> keys = new HashSet<string>(), compared = new HashSet<string>(), shown = new HashSet<string>();

            Assert.Equal("/r", (string)ComparisonDefinitions.ReadDataset(dataset, types)["xpathRecord"]);
            ComparisonDefinitions.ReadMatching(matching, keys, compared, shown);
            File.Delete(dataset);
            File.Delete(matching);

            // Type names come back upper-cased, and a missing formatDetails becomes an empty
            // string.
            Assert.Equal(new[] { "d:DATE:yyyy", "n:NUMERIC:" }, types.Select(x => x.Key + ":" + x.Value.dataType + ":" + x.Value.formatDetails));
            Assert.Equal(new[] { "id" }, keys);
            Assert.Empty(compared);
            Assert.Empty(shown);
        }
    }
}
