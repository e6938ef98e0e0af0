/*
 * Turns selected grid rows into key expressions and hands them to a CheckOutFunc delegate.
 * CheckOut sends such an expression to the server and decodes the answer into the user's records
 * and other users' records, marking them on the current page. After a successful check-out the
 * conditions and expression text are stored in the caller's Forms.Expression, which is the single
 * active check-out: a non-empty ExpressionString means one is open and must be checked in before
 * another. StartTimer arms the expiry timer from configuration, Expired asks the user what to do
 * when it fires, and CheckIn stops the timer and clears the stored expression.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.View;
using Core = SolmeNex.Core;

namespace RegressionTool.Components.ComparisonDialogs
{
    /// <summary>
    /// Check-out and check-in of comparison records on the region server, shared by the paged grid
    /// dialogs; each dialog keeps its own checked-out records and expression.
    /// </summary>
    public static class LiveWorksheetCheckOut
    {
        /// <summary>
        /// Returns true when the check-out succeeded; on false, error holds the text that is shown
        /// to the user.
        /// </summary>
        public delegate bool CheckOutFunc(string expression, out string error);

        /// <summary>
        /// Checks out the unmatched rows among the selected cells as one expression: each row's
        /// keys are joined with AND, and the rows with OR. No request is sent when nothing is
        /// selected, when no selected row is unmatched, or when more than 250 rows are selected.
        /// Rows held by another user, and an already open expression, each need the user's
        /// confirmation first.
        /// </summary>
        public static void CheckOutSelectedRecords(DataGridView paramsDataGrid, Forms.Expression expression, Action<bool> CheckInRecords, CheckOutFunc CkeckOut)
        {
            if (paramsDataGrid.parametersDataGrid.SelectedCells.Count() == 0)
            {
                DialogService.ReportWarning("No records are selected for check-out", "");
                return;
            }
            string error = string.Empty;
            // A row appears once for each selected cell, so Distinct leaves one entry per row
            // item. Matched records are dropped, and so are cells whose item isn't a ListItem,
            // because the null from ?. becomes false through ?? false.
            var itemsToCheckOut = paramsDataGrid.parametersDataGrid.SelectedCells.Where(x => !(x.Item as ComparisonDialogHelper.ListItem)?.IsMatchedRecord ?? false).Select(x => x.Item as ComparisonDialogHelper.ListItem).Distinct().ToList();
            // These DisplayIndex values are the numbers listed in the warning below.
            var itemsAlreadyCheckedOut = itemsToCheckOut.Where(x => x.IsCheckedOutRecordByAnotherUser).Select(x => x.DisplayIndex.ToString()).ToList();
            // This happens when every selected row is matched; it returns silently, unlike an
            // empty selection, which gets a warning.
            if (itemsToCheckOut.Count == 0)
            {
                return;
            }
            // The limit counts distinct rows, not selected cells.
            if (itemsToCheckOut.Count > 250)
            {
                DialogService.ReportWarning("At most 250 records can be checked-out at once", "");

                return;
            }

            if (itemsAlreadyCheckedOut.Count > 0)
            {
                // CustomButtonResult counts the custom buttons from zero, so 1 is Cancel. Any
                // other result, including a null result, goes on with the check-out.
                var confirmation = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions()
                {
                    CustomButtons = new string[] { "&OK", "&Cancel" },
                    Content = "Rows with the following numbers are checked out by another user:\n" + String.Join(", ", itemsAlreadyCheckedOut.ToArray()),
                    Owner = Core.Utils.ActiveWindow,
                    Title = "Warning",
                    MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Warning
                });
                if (confirmation?.CustomButtonResult == 1)
                {
                    return;
                }
            }

            // Only one expression may be open at a time. The user either stops here and keeps the
            // old one, or lets it be checked in through CheckInRecords(false) before the new
            // request is sent.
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
            // Builds one row's key conditions from its key-tag items and returns them. It resets
            // the shared expressionString and then reuses it as a buffer. It also adds to
            // conditions, a single flat list for all rows: each row's first key is marked OR and
            // the rest AND, which mirrors the string's OR-between-rows, AND-within-row shape.
            Func<ComparisonDialogHelper.ListItem, string> generateExpressionString = (ComparisonDialogHelper.ListItem itm) => 
            {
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

            // The compound assignment reads the old expressionString and picks its separator
            // before the call resets that variable, so nothing already appended is lost. For
            // example, rows {A=1,B=2} and {A=3,B=4} give "PK_A" = "1" AND "PK_B" = "2" OR "PK_A" =
            // "3" AND "PK_B" = "4".
            foreach (var itm in itemsToCheckOut)
            {
                expressionString += (string.IsNullOrEmpty(expressionString)? "" : " OR ") + generateExpressionString(itm);
            }

            // The request runs behind a progress window. A false CheckOutFunc result is thrown as
            // an exception carrying its error text, and when the helper returns false that
            // exception's message is reported. The expression is only changed after CkeckOut
            // returns true, so a failed request leaves the previous state of the Expression object
            // in place.
            if (!Utils.ExecuteActionInBackground(() =>
            {
                var checkOutError = string.Empty;
                if (!CkeckOut(expressionString, out checkOutError))
                {
                    throw new Exception(checkOutError);
                }
                expression.Conditions = conditions;
                expression.ExpressionString = expressionString;
                expression.ReadOnlyMode = true;
            }, "Check-out in progress...", "Check-Out", null, out checkInException))
            {
                DialogService.ReportException("Check-Out failed", checkInException.Message, "");
            }
        }
        /// <summary>
        /// Checks out a single row: its key columns are joined with AND, and every condition is
        /// marked AND. On success the grid gets black text and becomes editable; on failure the
        /// grid is left unchanged.
        /// </summary>
        public static void CheckOutRecord(ComparisonDialogHelper.ListItem itm, System.Windows.Controls.DataGrid dg, Forms.Expression expression, Action<bool> CheckInRecords, CheckOutFunc CkeckOut)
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
            // This follows the same pattern as the multi-row check-out: the error text is thrown
            // inside the background action, and the Expression is updated only after a successful
            // request.
            if (!Utils.ExecuteActionInBackground(() =>
            {
                var checkOutError = string.Empty;
                 if (!CkeckOut(expressionString, out checkOutError))
                 {
                     throw new Exception(checkOutError);
                 }
                 expression.Conditions = conditions;
                 expression.ExpressionString = expressionString;
                 expression.ReadOnlyMode = true;
             }, "Check-out in progress...", "Check-Out", null, out checkInException))
            {
                DialogService.ReportException("Check-Out failed", checkInException.Message, "");
            }
            else
            {
                // Only this single-row path unlocks the grid for editing; CheckOutSelectedRecords
                // leaves the grid's look and read-only state alone.
                dg.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                dg.IsReadOnly = false;
            }
        }
        /// <summary>
        /// Reads both times from configuration in seconds and returns them in milliseconds. For
        /// example, 600 s becomes 600000 ms, which is also used as the timer interval. A missing
        /// configuration file is ignored, and whatever values a new Configs holds are used instead.
        /// An expiration time of zero makes the Interval setter throw.
        /// </summary>
        public static void StartTimer(System.Timers.Timer checkOutTimer, out int сheckoutExpirationTime, out int сheckoutConfirmationTime)
        {
            Configs configs = new Configs();
            try
            {
                configs.ReadConfigs();
            }
            catch (FileNotFoundException)
            {
            }
            сheckoutExpirationTime = configs.comparisonResultCheckoutExpirationTime *1000;
            сheckoutConfirmationTime = configs.comparisonResultCheckoutExpireConfirmationTime * 1000;
            checkOutTimer.Interval = сheckoutExpirationTime;
            checkOutTimer.Start();
        }
        /// <summary>
        /// A negative answer returns false with the server's message as error. Otherwise both
        /// record dictionaries are cleared before the payload is read, so afterwards they hold only
        /// this answer's records. An empty payload, or a status other than FAILED or SUCCESS,
        /// returns true with nothing marked and no timer started.
        /// </summary>
        public static bool CheckOut(string runCorrelationID, string testCaseId, string comparisonID, string expression, Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> userCheckedOutRecords, Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> otherUsersCheckedOutRecords, DataGridView paramsDataGrid, Action startCheckOutTimer, out string error)
        {
            error = string.Empty;

            var answ = LiveWorksheetHelper.CheckOutAnsw(runCorrelationID, testCaseId, comparisonID, expression);
            if (answ.isNegative)
            {
                error = answ.message;
                return false;
            }

            try
            {
                // The payload is decoded from Base64, unpacked by Core.Utils.UnzipToBytes and then
                // read as UTF-8 JSON.
                byte[] data = Convert.FromBase64String(answ.message);
                string decodedString = Encoding.UTF8.GetString(Core.Utils.UnzipToBytes(data));
                userCheckedOutRecords.Clear();
                otherUsersCheckedOutRecords.Clear();
                if (!string.IsNullOrEmpty(decodedString))
                {
                    var obj = JObject.Parse(decodedString);
                    JObject status = (JObject)obj["statusItem"];
                    if ((string)status["status"] == "FAILED")
                    {
                        // Reason code 1 is answered with intersections. Each intersection's
                        // records go into otherUsersCheckedOutRecords under the user it names, and
                        // each intersection adds one line with its expression and user to error.
                        // Any other failure code reports only reasonDescription.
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
                                for (int j = 0; j < records.Count; j++)
                                {
                                    // Each record is stored under itself, so a later equal record
                                    // replaces the earlier entry.
                                    var dr = new ComparisonDialogHelper.DataRecord(ReadKeyValues((JArray)records[j], keyIdentifiers), (string)intersection["user"]);
                                    otherUsersCheckedOutRecords[dr] = dr;
                                }
                                // This is called once per intersection, each time with all records
                                // gathered so far.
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
                        // A successful answer's records belong to the current user. They are
                        // marked on the page, and the expiry timer is started only after that.
                        JObject additionalObj = (JObject)obj["additionalData"];
                        JArray keyIdentifiers = (JArray)additionalObj["keyIdentifiers"];
                        JArray records = (JArray)additionalObj["records"];
                        for (int i = 0; i < records.Count; i++)
                        {
                            var dr = new ComparisonDialogHelper.DataRecord(ReadKeyValues((JArray)records[i], keyIdentifiers), Core.ZenraRel.GetUser());
                            userCheckedOutRecords[dr] = dr;
                        }
                        paramsDataGrid.CheckOutRecordsInCurrPage(userCheckedOutRecords);
                        startCheckOutTimer();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while decoding or reading the answer leads to a check-in request for
                // the whole comparison, whose answer is ignored, and the check-out counts as
                // failed.
                error = "Failed to process check-out request. Reason: " + e.Message;
                LiveWorksheetHelper.CheckInAnsw(runCorrelationID, testCaseId, comparisonID);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a record's key map, new for each record because each DataRecord keeps its own map
        /// and is also used as its own dictionary key. Each value refers to its key definition through
        /// keyRef, which matches an "id" in keyIdentifiers; the key's "l" and "r" names form the
        /// HeaderItem used to look up the record.
        /// </summary>
        static SortedDictionary<HeaderItem, string> ReadKeyValues(JArray record, JArray keyIdentifiers)
        {
            var keyValues = new SortedDictionary<HeaderItem, string>();
            for (int k = 0; k < record.Count; k++)
            {
                var item = (JObject)record[k];
                // A keyRef with no matching id gives null here, and the next line then throws.
                // Inside CheckOut, that exception ends in its catch as a failed check-out.
                var keyIdentifier = keyIdentifiers.Children<JObject>().FirstOrDefault(o => o["id"] != null && (int)o["id"] == (int)item["keyRef"]);
                var keyObj = (JObject)keyIdentifier["key"];
                keyValues[new HeaderItem((string)keyObj["l"], (string)keyObj["r"])] = (string)item["value"];
            }
            return keyValues;
        }

        /// <summary>
        /// Opens the expression editor on the given key columns; a saved expression is checked out
        /// and, on success, handed to onCheckedOut read-only and the editor closes.
        /// </summary>
        public static void CheckOutByExpressionEditor(List<HeaderItem> pkHeaders, Forms.Expression expression, CheckOutFunc CkeckOut, Action<Forms.Expression> onCheckedOut)
        {
            // The editor gets a new Expression that shares the current conditions and read-only
            // state. It has one column per key, named PK_ plus the key's left header, which is the
            // same naming the conditions above use.
            var view = new Forms.CheckoutExpressionsView(new Forms.Expression { Columns = pkHeaders.ToDictionary(x => "PK_" + x.LeftPhysicalHeader), Conditions = expression.Conditions, ReadOnlyMode = expression.ReadOnlyMode });
            view.SaveForm += edited =>
            {
                // After a failed check-out the editor stays open, so the expression can be changed
                // and saved again.
                if (CkeckOut(edited.ExpressionString, out string error))
                {
                    edited.ReadOnlyMode = true;
                    onCheckedOut(edited);
                    System.Windows.Window.GetWindow(view).Close();
                }
                else
                {
                    DialogService.ReportException("Check-Out failed", error, "");
                }
            };
            DialogService.ShowDialog(view, new WindowOptions { Title = "Check-Out by Expression" });
        }

        /// <summary>
        /// Checks in every record of the comparison, in the background behind a progress window or
        /// in place. A failure is reported and returns false.
        /// </summary>
        public static bool CheckIn(string runCorrelationID, string testCaseId, string comparisonID, bool checkInInBackground)
        {
            Exception error = null;
            Action checkIn = () =>
            {
                if (!Utils.CheckIn(runCorrelationID, testCaseId, comparisonID, out string checkInError))
                {
                    throw new Exception(checkInError);
                }
            };
            // Both paths end with any failure stored in error, so the single report below covers
            // them.
            if (checkInInBackground)
            {
                Utils.ExecuteActionInBackground(checkIn, "Check-in in progress...", "Check-In", null, out error);
            }
            else
            {
                try { checkIn(); } catch (Exception e) { error = e; }
            }
            if (error != null)
            {
                DialogService.ReportException("Check-In failed", error.Message, "");
            }
            return error == null;
        }

        /// <summary>
        /// Stops the expiry timer and checks the records in; on success the user's check-out and
        /// its expression are forgotten and the page is shown again.
        /// </summary>
        public static void CheckIn(string runCorrelationID, string testCaseId, string comparisonID, bool checkInInBackground, System.Timers.Timer checkOutTimer, Forms.Expression expression, Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> userCheckedOutRecords, Action showPage)
        {
            // The timer is stopped before the request and is not restarted if the check-in fails.
            checkOutTimer.Stop();
            if (CheckIn(runCorrelationID, testCaseId, comparisonID, checkInInBackground))
            {
                userCheckedOutRecords.Clear();
                // Clearing ExpressionString lets the next check-out go ahead without the prompt
                // about an open expression.
                expression.Conditions = new ObservableCollection<Forms.Condition>();
                expression.ExpressionString = string.Empty;
                expression.ReadOnlyMode = false;
                showPage();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread. The timer is stopped first so
        /// it can't fire again while the prompt is open, and the dialog is shown on the UI thread
        /// through the dispatcher. The user may extend the check-out or check in now; without an
        /// answer the records are checked in when the confirmation time runs out.
        /// </summary>
        public static void Expired(System.Timers.Timer checkOutTimer, Forms.Expression expression, int сheckoutExpirationTime, int сheckoutConfirmationTime, Action startCheckOutTimer, Action<bool> CheckInRecords)
        {
            checkOutTimer.Stop();
            string path = expression.ExpressionString;
            // Dispatcher.Invoke is synchronous, so the timer's thread waits until the dialog has
            // closed and its answer has been handled.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TaskDialogInterop.TaskDialogResult tdResult;
                TaskDialogInterop.TaskDialogOptions options = new TaskDialogInterop.TaskDialogOptions
                {
                    Owner = Core.Utils.ActiveWindow,
                    Title = "Warning",
                    MainInstruction = "Checkout Expiration",
                    Content = "The check-out on expression '" + path + "' will expire in "
                                + (сheckoutConfirmationTime / 1000)
                                + " seconds.\nClick Extend Checkout to continue editing for "
                                + (сheckoutExpirationTime / 1000.0) + " additional secondes.\nClick Check In to perform a check-in now.",
                    CustomButtons = new[] { "  Extend Checkout  ", "Check-In" },
                    AllowDialogCancellation = false,
                    MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Warning,
                    Callback = (dialog, args, callbackData) => taskDialog_Callback(dialog, args, expression, сheckoutExpirationTime, сheckoutConfirmationTime, CheckInRecords),
                    EnableCallbackTimer = true
                };

                tdResult = TaskDialogInterop.TaskDialog.Show(options);

                // Button 0, Extend Checkout, restarts the timer through startCheckOutTimer, and a
                // failure there is reported. Button 1, Check-In, calls CheckInRecords(true).
                if (tdResult.CustomButtonResult == 0)
                {
                    try
                    {
                        startCheckOutTimer();
                    }
                    catch (Exception exception)
                    {
                        DialogService.ReportException("Failed to extend check-out", exception);
                    }
                }

                else if (tdResult.CustomButtonResult == 1)
                {
                    CheckInRecords(true);
                }
            }));
        }

        /// <summary>
        /// Called on the dialog's timer notifications because EnableCallbackTimer is set, with
        /// TimerTickCount giving the milliseconds since the dialog opened. It counts down the
        /// confirmation time in the dialog's content. At one second left it closes the dialog,
        /// checks the records in and shows a warning.
        /// </summary>
        private static bool taskDialog_Callback(TaskDialogInterop.IActiveTaskDialog dialog, TaskDialogInterop.VistaTaskDialogNotificationArgs args, Forms.Expression expression, int сheckoutExpirationTime, int сheckoutConfirmationTime, Action<bool> CheckInRecords)
        {
            bool shouldCancel
                = false;   // Don't cancel the dialog when the timer gets to zero.
            switch (args.Notification)
            {
                case TaskDialogInterop.VistaTaskDialogNotification.Timer:
                    // For example, a confirmation time of 30000 ms after 12400 ms of ticks gives
                    // 30 - 12 = 18 seconds left.
                    int remainingTime = сheckoutConfirmationTime / 1000 - TimeSpan.FromMilliseconds(args.TimerTickCount).Seconds;
                    // At exactly one second left, the dialog is closed through its normal-button
                    // command with 1, CheckInRecords(false) runs and an expiry warning is shown,
                    // all on the UI thread.
                    if (remainingTime == 1)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            string path = expression.ExpressionString;
                            ((TaskDialogInterop.TaskDialogViewModel)dialog).NormalButtonCommand.Execute(1);
                            CheckInRecords(false);
                            DialogService.ReportWarning("The check-out on expression '" + path + "' has expired", "");

                        }));
                        return true;
                    }
                    else
                        dialog.SetContent(
                            string.Format("The check-out on expression '" + expression.ExpressionString + "' will expire in "
                                            + (remainingTime) + " seconds.\nClick Extend Checkout to continue editing for "
                                            + (сheckoutExpirationTime / 1000.0) + " additional seconds.\nClick Check In to perform a check-in now.")
                        );
                    break;
                default:
                    // Do nothing
                    break;
            }
            return shouldCancel;
        }
    }
}
