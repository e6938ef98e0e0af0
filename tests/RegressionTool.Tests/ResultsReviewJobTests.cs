using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SolmeNex.Core.Managers;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;
using Xunit;

namespace RegressionTool.Tests
{
    public class ResultsReviewJobTests
    {
        // The two-sided dialog opens an .html result by reading the HTML report back as
        // FileBasedTreeGridWriter does: the escaped data tags are turned back, then the HTML
        // wrappers dropped. The page itself is well-formed, a diff comment holding data shown
        // whole as text.
        [Fact]
        public void XmlDiffTurnedIntoHtmlIsReadBackWithItsDataAndATrailingComment()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<trades><trade name=\"A&amp;B\"><!--Node is different. Value in incoming is (4 & <5)--><price>5 &lt; 6 &amp; 7</price></trade><!--Missed: trade 2--></trades>");

            string html = Utils.transformXMLToHTML(doc, "Comparison results");
            var page = new XmlDocument();
            page.LoadXml(html);
            var htmlDoc = new XmlDocument();
            htmlDoc.LoadXml(html.Replace("&lt;", "<").Replace("&gt;", ">"));
            XmlDocument results = Utils.transformHTMLToXML(htmlDoc);

            Assert.Contains("<!--Node is different. Value in incoming is (4 & <5)-->", page.DocumentElement.InnerText);
            Assert.Equal("A&B", results.SelectSingleNode("/trades/trade/@name").Value);
            Assert.Equal("5 < 6 & 7", results.SelectSingleNode("/trades/trade/price").InnerText);
            Assert.Equal("Missed: trade 2", results.SelectNodes("//comment()").Cast<XmlNode>().Last().Value);
            Assert.Equal(2, results.SelectNodes("//comment()").Count);
        }

        // Delimited, JSON and XML keep a filter picked in the grid; removing it applies the
        // remaining ones again, or shows all records when none remain.
        [Fact]
        public void FilterAcrossPagesIsKeptReplacedAndRemoved()
        {
            var filters = new MultiColumnFilter();
            var calls = new List<string>();

            PagedGrid.AddAndApplyFilter(filters, new ColumnFilter(new[] { "Unmatched" }, "Status"), filter => calls.Add("apply " + filter.ColumnName), () => calls.Add("reapply"));
            PagedGrid.AddAndApplyFilter(filters, new ColumnFilter(new[] { "x" }, "PK_id"), filter => calls.Add("apply " + filter.ColumnName), () => calls.Add("reapply"));
            PagedGrid.AddAndApplyFilter(filters, new ColumnFilter(new[] { "Left only" }, "Status"), filter => calls.Add("apply " + filter.ColumnName), () => calls.Add("reapply"));

            Assert.Equal(new[] { "apply Status", "apply PK_id", "reapply" }, calls);
            Assert.Equal(new[] { "Left only" }, filters.GetColumnFilter("Status").FilteredValues);

            Assert.True(PagedGrid.ClearFilter(filters, "Status", () => calls.Add("reapply"), () => calls.Add("show all")));
            Assert.False(PagedGrid.ClearFilter(filters, "Status", () => calls.Add("reapply"), () => calls.Add("show all")));
            Assert.True(PagedGrid.ClearFilter(filters, "PK_id", () => calls.Add("reapply"), () => calls.Add("show all")));

            Assert.Equal(new[] { "reapply", "show all" }, calls.Skip(3));
            Assert.True(filters.IsEmpty);
        }

        // A column filtered across all pages offers its values with the other filters applied but
        // not its own, so what its filter hides can be checked again; the records stay filtered by all.
        [Fact]
        public void AFilteredColumnOffersTheValuesItsOwnFilterHides()
        {
            var records = new[] { Tuple.Create("Unmatched", "1"), Tuple.Create("Matched", "1"), Tuple.Create("Left only", "2") };
            var shown = records.ToList();
            var filters = new MultiColumnFilter();
            Action<ColumnFilter> apply = filter => shown = shown.Where(r => filter.IsFiltered(filter.ColumnName == "Status" ? r.Item1 : r.Item2)).ToList();
            PagedGrid.AddAndApplyFilter(filters, new ColumnFilter(new[] { "Unmatched" }, "Status"), apply, () => { });
            PagedGrid.AddAndApplyFilter(filters, new ColumnFilter(new[] { "1" }, "PK_id"), apply, () => { });

            var offered = PagedGrid.ValuesToOffer(filters, "Status", () => shown.Select(r => Tuple.Create(r.Item1, (int?)null, (int?)null)), () => shown = records.ToList(), apply);

            Assert.Equal(new[] { new KeyValuePair<string, bool>("Unmatched", true), new KeyValuePair<string, bool>("Matched", false) }, offered);
            Assert.Equal(new[] { records[0] }, shown);
        }

        // The comment statistics of the paged dialogs: a record counts as commented only when
        // every comment of it is filled in; a right-only record is numbered after the left file.
        [Fact]
        public void CommentStatisticsCountARecordOnlyWhenAllItsCommentsAreFilledIn()
        {
            var comments = new[]
            {
                Tuple.Create("checked", (HeaderItem)null, (int?)1, (int?)null), Tuple.Create("", (HeaderItem)null, (int?)1, (int?)null),
                Tuple.Create("checked", (HeaderItem)null, (int?)2, (int?)5), Tuple.Create("checked", (HeaderItem)null, (int?)null, (int?)3)
            };

            Assert.Equal(new Dictionary<int, bool> { { 1, false }, { 2, true }, { 13, true } }, StatusMetrics.CommentedRecords(comments, 10));
        }

        // Two Applies on the sample's comparison, each sending only its updates with a comments library numbered
        // afresh (as after the first Apply's upload), are done at once; the latest revision read holds both comments.
        [Fact]
        public void CommentsOfTwoAppliesBothStandInTheLatestProfileRevision()
        {
            var server = RegionServerJobTests.ServeCopy(out string address, out string folder);
            try
            {
                IWSLoginManager.SignIn("region", address, "admin", "secret").Wait();
                const string run = "5b7e0c1a-2f4d-4c3b-9e61-0a8d7c5f3e21";
                foreach (var record in new[] { Tuple.Create("1", "rounding"), Tuple.Create("2", "late fee") })
                {
                    var updates = new MismatchesProfileParser.MismatchesProfile();
                    var entry = new MismatchesProfileParser.ProfileEntry(MismatchesProfileParser.EntryType.KNOWN_ISSUE, MismatchesProfileParser.TargetType.ROW, "amounts", new SortedDictionary<string, string> { { "ID", record.Item1 } });
                    entry.AddComment(new MismatchesProfileParser.Comment(updates.GetOrAddCurrentCommentsLibraryEntry("amounts"), updates.GetOrAddPriorCommentsLibraryEntry("amounts"),
                        MismatchesProfileParser.NamePathType.NAME, MismatchesProfileParser.MismatchType.DIFF, "AMOUNT", record.Item2, null, "100", "150"));
                    updates.AddEntry(entry, false);
                    Utils.CreateMismatchesProfileRevisionBackground(run, "Sample_TC", "amounts", updates, out string requestId, out _, out _, 120000, 1, false, null, null);
                    Assert.Null(requestId);
                }

                var latest = Utils.GetMismatchesProfileRevisionBackground(run, "Sample_TC", "amounts", "", out _, out _, out int? revision);

                Assert.Equal(2, revision);
                Assert.Equal(new[] { "1 rounding", "2 late fee" }, latest.ProfileEntries.Keys.Select(e => e.KeyValues["ID"] + " " + e.Comments.Single().Value.CurrentCommentMessage).OrderBy(s => s));
            }
            finally
            {
                server.Stop();
                Directory.Delete(folder, true);
            }
        }

        // A comment is "date:message:user", the date an ISO time or the M/d/yyyy the grids write.
        [Fact]
        public void CommentMessageSplitsAfterTheDate()
        {
            Utils.splitCommentMessage("2023-04-24T18:15:14.517Z: Some message: John Doe", out string date, out string message, out string commenter);
            Assert.Equal(new[] { "2023-04-24T18:15:14.517Z", " Some message", " John Doe" }, new[] { date, message, commenter });

            Utils.splitCommentMessage("4/24/2023:5 rows late:jdoe", out date, out message, out commenter);
            Assert.Equal(new[] { "4/24/2023", "5 rows late", "jdoe" }, new[] { date, message, commenter });
        }
    }
}
