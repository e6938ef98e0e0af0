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
            PageLayout.CalculateNumberOfPages(left, right, perPage, out int leftPagesCount, out int rightPagesCount, out int leftLastPageNumberOfRecords);

            Assert.Equal(new[] { leftPages, rightPages, onLastLeftPage }, new[] { leftPagesCount, rightPagesCount, leftLastPageNumberOfRecords });
        }
    }
}
