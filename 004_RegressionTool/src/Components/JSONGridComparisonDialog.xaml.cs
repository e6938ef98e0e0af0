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
            if (paramsDataGrid.parametersDataGrid.SelectedCells.Count() == 0)
            {
                DialogService.ReportWarning("No records are selected for check-out", "");
                return;
            }
            string error = string.Empty;
            // A row spans several selected cells, so Distinct keeps one entry per row. Only
            // unmatched rows are checked out, and a cell whose item is not a ListItem is skipped.
            var itemsToCheckOut = paramsDataGrid.parametersDataGrid.SelectedCells.Where(x => !(x.Item as ComparisonDialogHelper.ListItem)?.IsMatchedRecord ?? false).Select(x => x.Item as ComparisonDialogHelper.ListItem).Distinct().ToList();
            // These are the 1-based display numbers shown to the user in the conflict warning.
            var itemsAlreadyCheckedOut = itemsToCheckOut.Where(x => x.IsCheckedOutRecordByAnotherUser).Select(x => x.DisplayIndex.ToString()).ToList();
            if (itemsToCheckOut.Count == 0)
            {
                return;
            }
            // The server request is capped at 250 records. An empty selection of unmatched rows
            // returns silently above, without a warning.
            if (itemsToCheckOut.Count > 250)
            {
                DialogService.ReportWarning("At most 250 records can be checked-out at once", "");

                return;
            }

            if (itemsAlreadyCheckedOut.Count > 0)
            {
                var confirmation = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions()
                {
                    CustomButtons = new string[] { "&OK", "&Cancel" },
                    Content = "Rows with the following numbers are checked out by another user:\n" + String.Join(", ", itemsAlreadyCheckedOut.ToArray()),
                    Owner = Core.Utils.ActiveWindow,
                    Title = "Warning",
                    MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Warning
                });
                // CustomButtonResult is the index into CustomButtons, so 1 means "&Cancel".
                // Closing the dialog without a choice gives null and continues with the check-out.
                if (confirmation?.CustomButtonResult == 1)
                {
                    return;
                }
            }

            // Only one check-out expression may be active at a time. The previous one must be
            // checked in before a new one is requested; declining aborts the whole operation.
            if (!string.IsNullOrEmpty(expression.ExpressionString))
            {
                if(!DialogService.YesNoDialogResult("Another check-out with expression '" + expression.ExpressionString + "' has already been made earlier and hasn't been checked in.\nIt is only possible to have 1 active check-out expression\nat a time.\nDo you want to check-in the previous check-out now?"))
                {
                    return;
                }
                CheckInRecords(false);
            }

            Exception checkInException = null;
            var expressionString = string.Empty;
            var conditions = new ObservableCollection<Forms.Condition>();
            Func<ComparisonDialogHelper.ListItem, string> generateExpressionString = (ComparisonDialogHelper.ListItem itm) => 
            {
                // This assigns the captured outer variable. That is safe only because line 99 has
                // already read the outer value before calling this lambda.
                expressionString = string.Empty;
                foreach (ComparisonDialogHelper.DelimitedItem di in itm.Items.Values)
                {
                    if (di.IsKeyTag)
                    {
                        String hdrTag = di.Header.LeftPhysicalHeader;
                        conditions.Add(new Forms.Condition()
                        {
                            PropertyName = "PK_" + hdrTag,
                            OperatorType = "=",
                            ConditionType = string.IsNullOrEmpty(expressionString) ? Forms.ConditionType.OR.ToString() : Forms.ConditionType.AND.ToString(),
                            Value = di.OriginalValue
                        });
                        expressionString += (string.IsNullOrEmpty(expressionString) ? "" : " AND ") + "\"PK_" + hdrTag + "\" = \"" + di.OriginalValue + "\"";
                    }
                }
                return expressionString;
            };

            foreach (var itm in itemsToCheckOut)
            {
                // The outer value, and whether it is empty, are read before the lambda resets
                // expressionString, so this line appends " OR " plus the new group to the earlier
                // text. Splitting it into separate statements would lose the earlier groups. With
                // two records keyed by A and B, the result is "PK_A" = "1" AND "PK_B" = "2" OR
                // "PK_A" = "3" AND "PK_B" = "4".
                expressionString += (string.IsNullOrEmpty(expressionString)? "" : " OR ") + generateExpressionString(itm);
            }

            // The expression state is updated only after CkeckOut succeeds. A failure is thrown as
            // an exception so that ExecuteActionInBackground reports it through its out parameter,
            // and the state from the earlier check-in is left unchanged.
            if (!Utils.ExecuteActionInBackground(() =>
            {
                var checkOutError = string.Empty;
                if (!CkeckOut(expressionString, out checkOutError))
                {
                    throw new Exception(checkOutError);
                }
                this.expression.Conditions = conditions;
                this.expression.ExpressionString = expressionString;
                this.expression.ReadOnlyMode = true;
            }, "Check-out in progress...", "Check-Out", out checkInException))
            {
                DialogService.ReportException("Check-Out failed", checkInException.Message, "");
            }
        }
        /// <summary>
        /// This checks out one row. Every key condition is ANDed, and on success the given grid is
        /// made editable and shown in black.
        /// </summary>
        public void checkOutRecord(ComparisonDialogHelper.ListItem itm, System.Windows.Controls.DataGrid dg)
        {
            if (!string.IsNullOrEmpty(expression.ExpressionString))
            {
                if (!DialogService.YesNoDialogResult("Another check-out with expression '" + expression.ExpressionString + "' has already been made earlier and hasn't been checked in.\nIt is only possible to have 1 active check-out expression\nat a time.\nDo you want to check-in the previous check-out now?"))
                {
                    return;
                }
                CheckInRecords(false);
            }
            Exception checkInException = null;
            var expressionString = string.Empty;
            var conditions = new ObservableCollection<Forms.Condition>();
            foreach (ComparisonDialogHelper.DelimitedItem di in itm.Items.Values)
            {
                if (di.IsKeyTag)
                {
                    String hdrTag = di.Header.LeftPhysicalHeader;
                    expressionString += (string.IsNullOrEmpty(expressionString) ? "" : " AND ") + "\"PK_" + hdrTag + "\" = \"" + di.OriginalValue + "\"";
                    conditions.Add(new Forms.Condition()
                    {
                        PropertyName = "PK_" + hdrTag,
                        OperatorType = "=",
                        ConditionType = Forms.ConditionType.AND.ToString(),
                        Value = di.OriginalValue
                    });
                }
            }
            if (!Utils.ExecuteActionInBackground(() =>
            {
                var checkOutError = string.Empty;
                 if (!CkeckOut(expressionString, out checkOutError))
                 {
                     throw new Exception(checkOutError);
                 }
                 this.expression.Conditions = conditions;
                 this.expression.ExpressionString = expressionString;
                 this.expression.ReadOnlyMode = true;
             }, "Check-out in progress...", "Check-Out", out checkInException))
            {
                DialogService.ReportException("Check-Out failed", checkInException.Message, "");
            }
            else
            {
                dg.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                dg.IsReadOnly = false;
            }
        }
        /// <summary>
        /// The server answer is Base64 text of zipped UTF-8 JSON. Both checked-out record maps are
        /// cleared before parsing, so an empty decoded string leaves them empty and still returns
        /// true.
        /// </summary>
        public bool CkeckOut(string expression, out string error)
        {
            error = string.Empty;

            var answ = LiveWorksheetHelper.CheckOutAnsw(runCorrelationID, this.testCaseId, comparisonID, expression);
            if (answ.isNegative)
            {
                error = answ.message;
                return false;
            }

            try
            {
                byte[] data = Convert.FromBase64String(answ.message);
                string decodedString = Encoding.UTF8.GetString(Core.Utils.UnzipToBytes(data));
                this.userCheckedOutRecords.Clear();
                this.otherUsersCheckedOutRecords.Clear();
                if (!string.IsNullOrEmpty(decodedString))
                {
                    var obj = JObject.Parse(decodedString);
                    JObject status = (JObject)obj["statusItem"];
                    // A FAILED status returns false. Reason code 1 means the request overlaps
                    // other users' check-outs: their records are collected and marked on the
                    // current page, and each overlapping expression and user is appended to the
                    // error. Any other code reports only reasonDescription.
                    if ((string)status["status"] == "FAILED")
                    {
                        if ((int)status["reasonCode"] == 1)
                        {
                            error = "Following conflicts have been detected during check-out:";
                            JObject additionalObj = (JObject)obj["additionalData"];
                            JArray intersections = (JArray)additionalObj["intersections"];
                            JArray keyIdentifiers = (JArray)additionalObj["keyIdentifiers"];
                            for (int i = 0; i < intersections.Count; i++)
                            {
                                JObject intersection = (JObject)intersections[i];
                                JArray records = (JArray)intersection["records"];
                                // keyValues is rebuilt for every record, because each DataRecord
                                // keeps its own key map and is also used as its own dictionary
                                // key.
                                SortedDictionary<HeaderItem, string> keyValues = null;
                                for (int j = 0; j < records.Count; j++)
                                {
                                    keyValues = new SortedDictionary<HeaderItem, string>();
                                    JArray record = (JArray)records[j];
                                    for (int k = 0; k < record.Count; k++)
                                    {
                                        var item = (JObject)record[k];
                                        // Each value refers to its key definition through keyRef,
                                        // which matches an "id" in keyIdentifiers. The key's "l"
                                        // and "r" names form the HeaderItem used to look up the
                                        // record.
                                        var keyIdentifier = keyIdentifiers.Children<JObject>().FirstOrDefault(o => o["id"] != null && (int)o["id"] == (int)item["keyRef"]);
                                        var keyObj = (JObject)keyIdentifier["key"];
                                        keyValues[new HeaderItem((string)keyObj["l"], (string)keyObj["r"])] = (string)item["value"];
                                    }
                                    var dr = new ComparisonDialogHelper.DataRecord(keyValues, (string)intersection["user"]);
                                    otherUsersCheckedOutRecords[dr] = dr;
                                }
                                paramsDataGrid.CheckOutRecordsByOtherUsersInCurrPage(otherUsersCheckedOutRecords);
                                error += "\nExpression: " + (string)intersection["expression"] + " by '" + (string)intersection["user"] + "'.";
                            }
                        }
                        else
                        {
                            error = (string)status["reasonDescription"] + ".";
                        }
                        return false;
                    }
                    else if ((string)status["status"] == "SUCCESS")
                    {
                        JObject additionalObj = (JObject)obj["additionalData"];
                        JArray keyIdentifiers = (JArray)additionalObj["keyIdentifiers"];
                        JArray records = (JArray)additionalObj["records"];
                        SortedDictionary<HeaderItem, string> keyValues;
                        for (int i = 0; i < records.Count; i++)
                        {
                            keyValues = new SortedDictionary<HeaderItem, string>();
                            JArray record = (JArray)records[i];
                            for (int j = 0; j < record.Count; j++)
                            {
                                var item = (JObject)record[j];
                                var keyIdentifier = keyIdentifiers.Children<JObject>().FirstOrDefault(o => o["id"] != null && (int)o["id"] == (int)item["keyRef"]);
                                var keyObj = (JObject)keyIdentifier["key"];
                                keyValues[new HeaderItem((string)keyObj["l"], (string)keyObj["r"])] = (string)item["value"];
                            }
                            // Records that are checked out successfully are attributed to the
                            // current user. The expiration timer starts only on this path.
                            var dr = new ComparisonDialogHelper.DataRecord(keyValues, Core.ZenraRel.GetUser());
                            userCheckedOutRecords[dr] = dr;
                        }
                        paramsDataGrid.CheckOutRecordsInCurrPage(userCheckedOutRecords);
                        startCheckOutTimer();
                    }
                }
            }
            catch (Exception e)
            {
                error = "Failed to process check-out request. Reason: " + e.Message;
                LiveWorksheetHelper.CheckInAnsw(runCorrelationID, testCaseId, comparisonID);
                return false;
            }
            return true;
        }
        private void startCheckOutTimer()
        {
            // When the config file is missing, the freshly constructed Configs instance is used as
            // it is.
            try
            {
                configs = new Configs();
                configs.ReadConfigs();
            }
            catch (FileNotFoundException)
            {
            }
            // The configured times are in seconds, and the timer interval is in milliseconds; for
            // example, 600 becomes 600000.
            сheckoutExpirationTime = configs.comparisonResultCheckoutExpirationTime *1000;
            сheckoutConfirmationTime = configs.comparisonResultCheckoutExpireConfirmationTime * 1000;
            checkOutTimer.Interval = сheckoutExpirationTime;
            checkOutTimer.Start();
        }
        public void ApplyLatestProfile(bool reportSuccess = true)
        {
            Exception err = null;
            // Profile application touches UI state, so the background action only marshals it back
            // to the dispatcher thread.
            if (!Utils.ExecuteActionInBackground(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    onApplylatestProfile();
                });
            }, "Applying latest profile...", "Operation in Progress", out err))
            {
                DialogService.ReportException("Failed to apply latest profile", err.Message, "");
            }

            // err is null only when the background action completed without an exception, so
            // success is never reported after a failure.
            if (reportSuccess && err == null)
            {
                DialogService.ReportSuccess("Applying latest profile successfully completed", "");
            }
        }

        private void onApplylatestProfile()
        {
            onApplyLatestProfile?.Invoke(comparisonID, ref currentProfile);

            ApplyMismatchesProfileToAllRecords();

            // If dashboard metrics are still loading with refresh disabled, loading is cancelled.
            // Otherwise the comment and approval status data already loaded are now outdated, so
            // their warnings are shown.
            if (asyncWorker.IsBusy && BtnRefreshMetrics.IsEnabled == false)
            {
                cancelLoadingDashboardMetrics();
            }
            else
            {
                if (allComments != null)
                {
                    dpCommentStatusWarning.Visibility = Visibility.Visible;
                    isOutdated = true;
                }

                if (allApprovalStatusRecords != null)
                {
                    dpExcAprStatusWarning.Visibility = Visibility.Visible;
                }

                isDirty = false;
            }
        }

        public void ViewChanged()
        {
            startWithMismatchesOnly = GlobalConfigs.toolbarInfo.IsMismatchesOnly;

            if (startWithMismatchesOnly)
            {
                SetDefaultFilter();
            }
            else
            {
                ClearFilters();
            }
        }

        /// <summary>
        /// With no filter, the set holds every left record index from 0 to RecordCount - 1 and
        /// every right-only record. The list copies keep the same sorted order so that callers can
        /// address rows by position.
        /// </summary>
        private void ResetFilteredRecords()
        {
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

            filteredLeftRecordIDsList = filteredLeftRecordIDs.ToList();
            filteredRightOnlyRecordIDsList = filteredRightOnlyRecordIDs.ToList();
        }

        #region Filter

        public void RemoveFilterAcrossAllPages(ColumnFilterModel model)
        {
            if (FilterAcrossAllPages.ContainsFilter(model.GetColumnHeader()))
            {
                var savedFilter = this.FilterAcrossAllPages.GetColumnFilter(model.GetColumnHeader());
                // If the saved filter already accepts every value checked in the model, dropping
                // it only removes the filter. Otherwise the rows must be recomputed through
                // ClearFilter.
                if (savedFilter.HasAllValues(model.GetCheckedValues()))
                {
                    paramsDataGrid.PreparationForFiltering(FilterType.None, model.Header.Column);
                    FilterAcrossAllPages.RemoveFilter(model.GetColumnHeader());
                }
                else
                {
                    paramsDataGrid.PreparationForFiltering();
                    ClearFilter(model.GetColumnHeader());
                }

                paramsDataGrid.ColumnsWithFilters.Remove(model.GetColumnHeader());
            }
        }

        public bool ClearFilter(string columnName)
        {
            if (FilterAcrossAllPages.ContainsFilter(columnName))
            {
                FilterAcrossAllPages.RemoveFilter(columnName);

                // Remaining filters are reapplied from scratch. When none remain, the full record
                // set is restored and the view returns to the first page.
                if (!FilterAcrossAllPages.IsEmpty)
                {
                    ReapplyAllFilters();
                }
                else
                {
                    ResetFilteredRecords();
                    CalculateNumberOfPages();
                    BuildViewForPage(0);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each tuple holds the cell value, the 1-based left row number and the 1-based right row
        /// number. The right row number is null for left-only rows, and the left row number is null
        /// for right-only rows. An unrecognised column returns null.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetColumnValues(string columnName, HeaderItem headerItem)
        {
            List<Tuple<string, int?, int?>> retList = null;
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
            // Grid columns belong to the UI thread. Callers such as the value builders may run on
            // another thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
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
                isUnmatched = calculateStatusInOldWay ? false : unmatchedRecordsIDs.Contains(recordIndexInLeft);
                isMatchedWithinTolerance = calculateStatusInOldWay ? false : matchedWithinToleranceRecordsIDs.Contains(recordIndexInLeft);
                // -1 marks a left-only record, which has no right counterpart in the mapping.
                int recordIndexInRight = isLeftOnly ? -1 : leftToRightRecordsMapping[recordIndexInLeft];
                hasLeft = true;
                hasRight = !isLeftOnly;
                // The order of precedence is Duplicate, Non-unique join, Left only, Right only,
                // Unmatched, Matched within tolerance, Matched. For example, a duplicate left-only
                // row reports "Duplicate". When calculateStatusInOldWay is set, every other paired
                // row reports "Matched".
                statusValue = hasLeftDuplicates ? "Duplicate" : hasLeftNonUniqueJoins ? "Non-unique join" : hasLeft && !hasRight ? "Left only" : !hasLeft && hasRight ? "Right only" : isUnmatched ? "Unmatched" : isMatchedWithinTolerance ? "Matched within tolerance" : "Matched";
                retList.Add(new Tuple<string, int?, int?>(statusValue, recordIndexInLeft + 1, isLeftOnly ? (int?)null : recordIndexInRight + 1));
            }

            for (int i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
            {
                int recordIndexInRightOnly = filteredRightOnlyRecordIDsList[i];
                // The "Left" names are reused here, but they test the right-side duplicate and
                // non-unique join sets. A right-only row is therefore Duplicate, Non-unique join
                // or Right only, and never Unmatched or Matched.
                hasLeftDuplicates = rightDuplicateRecordsIDs.Contains(recordIndexInRightOnly);
                hasLeftNonUniqueJoins = rightNonUniqueJoins.Contains(recordIndexInRightOnly);
                isUnmatched = false;
                isMatchedWithinTolerance = false;
                hasLeft = false;
                hasRight = true;
                statusValue = hasLeftDuplicates ? "Duplicate" : hasLeftNonUniqueJoins ? "Non-unique join" : hasLeft && !hasRight ? "Left only" : !hasLeft && hasRight ? "Right only" : isUnmatched ? "Unmatched" : isMatchedWithinTolerance ? "Matched within tolerance" : "Matched";
                retList.Add(new Tuple<string, int?, int?>(statusValue, null, recordIndexInRightOnly + 1));
            }
            return retList;
        }

        /// <summary>
        /// index is a position in filteredLeftRecordIDsList, not a record ID. The precedence order
        /// here must match GetStatusValues so that the two columns agree.
        /// </summary>
        private string GetStatusValueInFilteredLeftRecord(int index)
        {
            string statusValue = string.Empty;
            bool isLeftOnly, hasLeftDuplicates, hasLeftNonUniqueJoins, isUnmatched, isMatchedWithinTolerance, hasRight;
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
            var pk_headerItemsList = getPKHeadersList();
            List<Tuple<string, int?, int?>> retList = new List<Tuple<string, int?, int?>>();
            string hdrTagValue = string.Empty;
            string statusValue = string.Empty;
            // The dictionary is reused and cleared for each record. That is possible because
            // GetExceptionStatus consumes it before the next iteration.
            SortedDictionary<HeaderItem, string> currKeyHeadersToValuesDict = new SortedDictionary<HeaderItem, string>();
            for (int i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                int recordIndexInLeft = filteredLeftRecordIDsList[i];
                bool isLeftOnly = leftOnlyRecordIDs.Contains(recordIndexInLeft);
                var currLeftRec = leftJSONParser.GetParsedRecord(recordIndexInLeft);
                int recordIndexInRight = isLeftOnly ? -1 : leftToRightRecordsMapping[recordIndexInLeft];
                var currRightRec = recordIndexInRight != -1 ? rightJSONParser.GetParsedRecord(recordIndexInRight) : new Dictionary<string, string>();
                currKeyHeadersToValuesDict.Clear();
                foreach (HeaderItem hdrItm in pk_headerItemsList)
                {
                    hdrTagValue = string.Empty;
                    // Key values are taken from the left record when the header has a left side,
                    // and from the right record only when it has a right side alone.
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
                    // Add is used on a cleared dictionary, so duplicate PK header items would
                    // throw.
                    currKeyHeadersToValuesDict.Add(hdrItm, hdrTagValue);
                }
                string currStatus = GetStatusValueInFilteredLeftRecord(i);

               
                // Matched rows get fixed codes without a lookup. Every other status is resolved
                // from the record's key values.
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
                    // For right-only rows, only headers with a right side can have a value;
                    // headers with only a left side stay empty.
                    hdrTagValue = string.Empty;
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
