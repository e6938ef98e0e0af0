using System;

namespace RegressionTool.Components.ComparisonDialogs
{
    /// <summary>
    /// Page layout of the paged grid dialogs: the left records fill the first pages and the
    /// right-only records follow, beginning in the free rows of the last left page.
    /// </summary>
    public static class PageLayout
    {
        /// <summary>
        /// leftLastPageNumberOfRecords is the number of left records on the last left page; with no
        /// left records it is a full page, so the right records begin on page 0.
        /// </summary>
        public static void CalculateNumberOfPages(int leftCount, int rightCount, int recordsPerPage, out int leftPagesCount, out int rightPagesCount, out int leftLastPageNumberOfRecords)
        {
            leftPagesCount = (leftCount + recordsPerPage - 1) / recordsPerPage;
            leftLastPageNumberOfRecords = leftCount - (leftPagesCount - 1) * recordsPerPage;
            int rightOnLaterPages = Math.Max(0, rightCount - (recordsPerPage - leftLastPageNumberOfRecords));
            rightPagesCount = (rightOnLaterPages + recordsPerPage - 1) / recordsPerPage;
        }
    }
}
