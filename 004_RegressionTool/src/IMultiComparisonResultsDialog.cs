using System.Collections.Generic;
using RegressionTool.Components;
using RegressionTool.Components.Helpers;
using static RegressionTool.MismatchesProfileParser;

namespace RegressionTool
{
    /// <summary>
    /// A paged grid of a comparison's records, whose records can be checked out for review on the
    /// region and whose profile can be brought up to date with the region's latest.
    /// </summary>
    public interface IMultiComparisonResultsDialog : ComparisonResultsDialog
    {
        event DelimitedComparisonMultiRowDialog.ActionRef<string, MismatchesProfile> onApplyLatestProfile;
        IEnumerable<string> GetAvailableValuesForColumn(string columnName, HeaderItem headerItem);
        void ViewChanged();
        void CheckOutSelectedRecords();
        void CheckOutRecordsByExpressionEditor();
        void CheckInRecords(bool checkInInBackground = true);
        void ApplyLatestProfile(bool reportSuccess = true);
        CommentsLibrary.CommentsLibraryEntry GetCurrentCommentsLibraryEntry();
        void UpdateMappings();
        Dictionary<long, Dictionary<int, HeaderItem>> GetCommentsMapping();
        void ApplyMismatchesProfileToAllRecords();
        void onApplyClicked(bool throwException = false);
        void HyperlinkClick(int displayIndex, HeaderItem headerItem);
    }
}
