/*
 * Handles record check-out, applying the latest profile, switching between the mismatches-only and
 * unfiltered views, and building the per-column value lists used for column filtering. Check-out
 * work is handed to LiveWorksheetCheckOut, with this class's methods and fields passed in as
 * callbacks and targets. The filter builders walk the filtered left record IDs and then the
 * filtered right-only IDs. Each row yields a tuple of the display value, the 1-based left row
 * number and the 1-based right row number. They index the list copies of the filtered sets by
 * position, so the sets and lists must be rebuilt together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.View;
using Core = SolmeNex.Core;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for JSONGridComparisonDialog.xaml
    /// </summary>
    public partial class JSONGridComparisonDialog : UserControl, IMultiComparisonResultsDialog
    {
        public void CheckOutSelectedRecords()
        {
            // CheckInRecords and CkeckOut are passed as callbacks, so the shared helper drives the
            // check-in and check-out of the selected rows through this dialog's own state.
            LiveWorksheetCheckOut.CheckOutSelectedRecords(paramsDataGrid, expression, CheckInRecords, CkeckOut);
        }
        public void checkOutRecord(ComparisonDialogHelper.ListItem itm, System.Windows.Controls.DataGrid dg)
        {
            LiveWorksheetCheckOut.CheckOutRecord(itm, dg, expression, CheckInRecords, CkeckOut);
        }
        public bool CkeckOut(string expression, out string error)
        {
            // Returns the helper's success flag, with any failure text in error.
            // startCheckOutTimer is passed along so the helper can start the expiry timer as part
            // of the check-out.
            return LiveWorksheetCheckOut.CheckOut(runCorrelationID, testCaseId, comparisonID, expression, userCheckedOutRecords, otherUsersCheckedOutRecords, paramsDataGrid, startCheckOutTimer, out error);
        }
        private void startCheckOutTimer()
        {
            // The helper writes the expiration and confirmation times straight into this dialog's
            // fields through out parameters.
            LiveWorksheetCheckOut.StartTimer(checkOutTimer, out сheckoutExpirationTime, out сheckoutConfirmationTime);
        }
        public void ApplyLatestProfile(bool reportSuccess = true)
        {
            // err stays null unless the background helper reports an exception, and the success
            // message below depends on that.
            Exception err = null;
            if (!Utils.ExecuteActionInBackground(() =>
            {
                // The work runs through the UI dispatcher because onApplylatestProfile changes
                // controls such as warning panels, while the helper shows the progress caption.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    onApplylatestProfile();
                });
            }, "Applying latest profile...", "Operation in Progress", null, out err))
            {
                DialogService.ReportException("Failed to apply latest profile", err.Message, "");
            }

            if (reportSuccess && err == null)
            {
                DialogService.ReportSuccess("Applying latest profile successfully completed", "");
            }
        }

        private void onApplylatestProfile()
        {
            // The profile is passed by ref, so the handler may replace currentProfile before it is
            // applied to every record.
            onApplyLatestProfile?.Invoke(comparisonID, ref currentProfile);

            ApplyMismatchesProfileToAllRecords();

            // If dashboard metrics are still loading, shown by a busy worker and a disabled
            // refresh button, that load is cancelled instead of marking the data as stale.
            if (asyncWorker.IsBusy && BtnRefreshMetrics.IsEnabled == false)
            {
                cancelLoadingDashboardMetrics();
            }
            else
            {
                // Comment and approval data that are already loaded now describe the old profile,
                // so warnings are shown. Only the comment case sets isOutdated.
                if (allComments != null)
                {
                    dpCommentStatusWarning.Visibility = Visibility.Visible;
                    isOutdated = true;
                }

                if (allApprovalStatusRecords != null)
                {
                    dpExcAprStatusWarning.Visibility = Visibility.Visible;
                }

                // isDirty is cleared only on this branch, not when metrics loading was cancelled.
                isDirty = false;
            }
        }

        public void ViewChanged()
        {
            startWithMismatchesOnly = GlobalConfigs.toolbarInfo.IsMismatchesOnly;

            // A mismatches-only toolbar state gets the default filter; any other state removes all
            // filters.
            if (startWithMismatchesOnly)
            {
                SetDefaultFilter();
            }
            else
            {
                ClearFilters();
            }
        }

        private void ResetFilteredRecords()
        {
            // Rebuilds the unfiltered state. For example, with RecordCount 3 and right-only IDs
            // {5}, this gives left {0,1,2} and right-only {5}.
            filteredLeftRecordIDs = new SortedSet<int>();
            filteredRightOnlyRecordIDs = new SortedSet<int>();
            for (int i = 0, n = leftJSONParser.RecordCount; i < n; i++)
            {
                filteredLeftRecordIDs.Add(i);
            }
            foreach (var rID in rightOnlyRecordIDs)
            {
                filteredRightOnlyRecordIDs.Add(rID);
            }

            // The sorted list copies give the value builders position-based access in ascending ID
            // order.
            filteredLeftRecordIDsList = filteredLeftRecordIDs.ToList();
            filteredRightOnlyRecordIDsList = filteredRightOnlyRecordIDs.ToList();
        }

        #region Filter

        public void RemoveFilterAcrossAllPages(ColumnFilterModel model) => PagedGrid.RemoveFilterAcrossAllPages(paramsDataGrid, FilterAcrossAllPages, model, ClearFilter);

        /// <summary>
        /// The reset action restores every record, recomputes the page count from the reset sets,
        /// and then builds page 0, in that order.
        /// </summary>
        public bool ClearFilter(string columnName) => PagedGrid.ClearFilter(FilterAcrossAllPages, columnName, ReapplyAllFilters, () =>
        {
            ResetFilteredRecords();
            CalculateNumberOfPages();
            BuildViewForPage(0);
        });

        private List<Tuple<string, int?, int?>> GetColumnValues(string columnName, HeaderItem headerItem)
        {
            List<Tuple<string, int?, int?>> retList = null;
            // Fixed column names are matched exactly first, then name prefixes are checked in
            // order. A column with no known prefix returns null.
            if (columnName == "Status")
            {
                retList = GetStatusValues();
            }
            else if (columnName == "L Row#")
            {
                retList = GetLeftRowValues();
            }
            else if (columnName == "R Row#")
            {
                retList = GetRightRowValues();
            }
            else if (columnName == "Exception Status")
            {
                retList = GetExceptionStatusValues();
            }
            else if (columnName == "Approval Status")
            {
                retList = GetApprovalStatusValues();
            }
            else
            {
                if (columnName.StartsWith("LEFT") || columnName.StartsWith("DISPLAY_LEFT"))
                {
                    retList = GetLeftValues(headerItem);
                }
                else if (columnName.StartsWith("RIGHT") || columnName.StartsWith("DISPLAY_RIGHT"))
                {
                    retList = GetRightValues(headerItem);
                }
                else if (columnName.StartsWith("DIFF"))
                {
                    retList = GetDiffValues(headerItem);
                }
                else if (columnName.StartsWith("Comment"))
                {
                    retList = GetCommentValues(headerItem);
                }
                else if (columnName.StartsWith("PK"))
                {
                    retList = GetPKValues(headerItem);
                }
                else
                {
                    return null;
                }
            }
            return retList;
        }

        private List<HeaderItem> getPKHeadersList()
        {

            List<HeaderItem> PK_HeaderItems = new List<HeaderItem>();
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Grid columns belong to the UI thread, so they are read inside Dispatcher.Invoke.
                // Any header starting with "PK" counts as a key column, and the "as" cast adds
                // null when no HeaderItem tag is attached.
                foreach (DataGridColumn dgc in paramsDataGrid.parametersDataGrid.Columns)
                {
                    if (dgc.Header.ToString().StartsWith("PK"))
                    {
                        var hdrItem = dgc.GetValue(DataGridHelper.Tag) as HeaderItem;
                        PK_HeaderItems.Add(hdrItem);
                    }
                }
            });
            return PK_HeaderItems;
        }

        private List<Tuple<string, int?, int?>> GetStatusValues()
        {
            List<Tuple<string, int?, int?>> retList = new List<Tuple<string, int?, int?>>();

            string statusValue = string.Empty;
            bool hasLeft, hasRight, hasLeftDuplicates, hasLeftNonUniqueJoins, isLeftOnly, isUnmatched, isMatchedWithinTolerance;
            for (int i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                int recordIndexInLeft = filteredLeftRecordIDsList[i];
                hasLeftDuplicates = leftDuplicateRecordsIDs.Contains(recordIndexInLeft);
                hasLeftNonUniqueJoins = leftNonUniqueJoins.Contains(recordIndexInLeft);
                isLeftOnly = leftOnlyRecordIDs.Contains(recordIndexInLeft);
                // When calculateStatusInOldWay is set, the unmatched and within-tolerance checks
                // are skipped, so any paired record without duplicate or join issues reports
                // "Matched".
                isUnmatched = calculateStatusInOldWay ? false : unmatchedRecordsIDs.Contains(recordIndexInLeft);
                isMatchedWithinTolerance = calculateStatusInOldWay ? false : matchedWithinToleranceRecordsIDs.Contains(recordIndexInLeft);
                // The left-to-right mapping is only read for records that have a right
                // counterpart.
                int recordIndexInRight = isLeftOnly ? -1 : leftToRightRecordsMapping[recordIndexInLeft];
                hasLeft = true;
                hasRight = !isLeftOnly;
                // Precedence is Duplicate, then Non-unique join, then Left only, then Unmatched,
                // then within tolerance. For example, a record in both the duplicate and left-only
                // sets reports "Duplicate".
                statusValue = hasLeftDuplicates ? "Duplicate" : hasLeftNonUniqueJoins ? "Non-unique join" : hasLeft && !hasRight ? "Left only" : !hasLeft && hasRight ? "Right only" : isUnmatched ? "Unmatched" : isMatchedWithinTolerance ? "Matched within tolerance" : "Matched";
                // Row numbers are 1-based. Left index 0 mapped to right index 7 gives (status, 1,
                // 8), and a left-only record gets a null right row.
                retList.Add(new Tuple<string, int?, int?>(statusValue, recordIndexInLeft + 1, isLeftOnly ? (int?)null : recordIndexInRight + 1));
            }

            for (int i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
            {
                int recordIndexInRightOnly = filteredRightOnlyRecordIDsList[i];
                // Right-only records are checked against the right-side duplicate and join sets,
                // so they can only end up as Duplicate, Non-unique join or Right only.
                hasLeftDuplicates = rightDuplicateRecordsIDs.Contains(recordIndexInRightOnly);
                hasLeftNonUniqueJoins = rightNonUniqueJoins.Contains(recordIndexInRightOnly);
                isUnmatched = false;
                isMatchedWithinTolerance = false;
                hasLeft = false;
                hasRight = true;
                statusValue = hasLeftDuplicates ? "Duplicate" : hasLeftNonUniqueJoins ? "Non-unique join" : hasLeft && !hasRight ? "Left only" : !hasLeft && hasRight ? "Right only" : isUnmatched ? "Unmatched" : isMatchedWithinTolerance ? "Matched within tolerance" : "Matched";
                // Right-only rows have no left row number.
                retList.Add(new Tuple<string, int?, int?>(statusValue, null, recordIndexInRightOnly + 1));
            }
            return retList;
        }

        private string GetStatusValueInFilteredLeftRecord(int index)
        {
            string statusValue = string.Empty;
            bool isLeftOnly, hasLeftDuplicates, hasLeftNonUniqueJoins, isUnmatched, isMatchedWithinTolerance, hasRight;
            // index is a position in the filtered list, not a record ID.
            int recordIndexInLeft = filteredLeftRecordIDsList[index];
            hasLeftDuplicates = leftDuplicateRecordsIDs.Contains(recordIndexInLeft);
            hasLeftNonUniqueJoins = leftNonUniqueJoins.Contains(recordIndexInLeft);
            isLeftOnly = leftOnlyRecordIDs.Contains(recordIndexInLeft);
            isUnmatched = calculateStatusInOldWay ? false : unmatchedRecordsIDs.Contains(recordIndexInLeft);
            isMatchedWithinTolerance = calculateStatusInOldWay ? false : matchedWithinToleranceRecordsIDs.Contains(recordIndexInLeft);
            hasRight = !isLeftOnly;
            return hasLeftDuplicates ? "Duplicate" : hasLeftNonUniqueJoins ? "Non-unique join" : !hasRight ? "Left only" : isUnmatched ? "Unmatched" : isMatchedWithinTolerance ? "Matched within tolerance" : "Matched";

        }

        private List<Tuple<string, int?, int?>> GetExceptionStatusValues()
        {
            // The key headers are read once per call and reused for every record.
            var pk_headerItemsList = getPKHeadersList();
            List<Tuple<string, int?, int?>> retList = new List<Tuple<string, int?, int?>>();
            string hdrTagValue = string.Empty;
            string statusValue = string.Empty;
            // A single dictionary is reused for all records and cleared before each one, so each
            // HeaderItem is added only once per record.
            SortedDictionary<HeaderItem, string> currKeyHeadersToValuesDict = new SortedDictionary<HeaderItem, string>();
            for (int i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                int recordIndexInLeft = filteredLeftRecordIDsList[i];
                bool isLeftOnly = leftOnlyRecordIDs.Contains(recordIndexInLeft);
                var currLeftRec = leftJSONParser.GetParsedRecord(recordIndexInLeft);
                int recordIndexInRight = isLeftOnly ? -1 : leftToRightRecordsMapping[recordIndexInLeft];
                // Left-only records get an empty right record, so the lookups below find nothing.
                var currRightRec = recordIndexInRight != -1 ? rightJSONParser.GetParsedRecord(recordIndexInRight) : new Dictionary<string, string>();
                currKeyHeadersToValuesDict.Clear();
                foreach (HeaderItem hdrItm in pk_headerItemsList)
                {
                    hdrTagValue = string.Empty;
                    // The left header is used when present. The right header is used only when the
                    // left one is empty. If TryGetValue misses, hdrTagValue becomes null rather
                    // than empty.
                    if (!string.IsNullOrEmpty(hdrItm.LeftHeader))
                    {
                        currLeftRec.TryGetValue(hdrItm.LeftHeader, out hdrTagValue);
                    }
                    else if (!string.IsNullOrEmpty(hdrItm.RightHeader))
                    {
                        // if all null, leave as empty
                        if (recordIndexInRight != -1)
                        {
                            currRightRec.TryGetValue(hdrItm.RightHeader, out hdrTagValue);
                        }
                    }
                    currKeyHeadersToValuesDict.Add(hdrItm, hdrTagValue);
                }
                // Passes the position i rather than the record ID, to match how
                // GetStatusValueInFilteredLeftRecord indexes the filtered list.
                string currStatus = GetStatusValueInFilteredLeftRecord(i);

               
                // Matched rows map to fixed status constants. All other rows have their exception
                // status looked up from their key-column values.
                if (currStatus == "Matched within tolerance" || currStatus == "Matched")
                {
                    statusValue = currStatus == "Matched within tolerance" ? "MATCHED_WITHIN_TOLERANCE" : "MATCHED";
                }
                else
                {
                    statusValue = GetExceptionStatus(currKeyHeadersToValuesDict);
                }
                retList.Add(new Tuple<string, int?, int?>(statusValue, recordIndexInLeft + 1, isLeftOnly ? (int?)null : recordIndexInRight + 1));
            }
            for (int i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
            {
                int recordIndexInRightOnly = filteredRightOnlyRecordIDsList[i];
                var currRightRec = rightJSONParser.GetParsedRecord(recordIndexInRightOnly);
                currKeyHeadersToValuesDict.Clear();
                foreach (HeaderItem hdrItm in pk_headerItemsList)
                {
                    hdrTagValue = string.Empty;
                    // Right-only rows have no left side, so only right headers supply key values
                    // and left-only key columns stay empty.
                    if (!string.IsNullOrEmpty(hdrItm.RightHeader) && recordIndexInRightOnly != -1)
                    {
                        currRightRec.TryGetValue(hdrItm.RightHeader, out hdrTagValue);
                    }
                    currKeyHeadersToValuesDict.Add(hdrItm, hdrTagValue);
                }
                statusValue = GetExceptionStatus(currKeyHeadersToValuesDict);
                retList.Add(new Tuple<string, int?, int?>(statusValue, null, recordIndexInRightOnly + 1));
            }
            return retList;
        }
        #endregion
    }
}
