/*
 * Lets a user view and change the stored update time of the delta row that belongs to a selected
 * workflow process. On construction the window fills the process list and loads the delta rows
 * from the code_values table into updateDeltaInfo. Choosing a process reads its workflow file,
 * pulls a UID out of its text, and shows the matching row's UPD_DATETIME in the date and time
 * pickers. The save button writes the picked date and time back in SQL Server and Oracle forms and
 * then reloads the rows. GetCurrentDeltaRecord links these steps through curDeltaUID.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using MonitoringControls.Components.EJMComponents;
using MonitoringControls.Components.DebugControl;

using SolmeNex;
using SolmeNex.Core;
using SolmeNex.DataExchange;

namespace MonitoringControls.Components
{
    public partial class DeltaReset : Window
    {
        /// <summary>
        /// Rows with SHORT_DESC and UPD_DATETIME keys; DeltaModeInfo replaces the whole list, and
        /// only when a query returns rows.
        /// </summary>
        List<Dictionary<string, string>> updateDeltaInfo;
        /// <summary>
        /// Stays empty until a process with readable workflow data is selected, so no row matches
        /// before then.
        /// </summary>
        string curDeltaUID = string.Empty;

        public DeltaReset()
        {
            InitializeComponent();
            // The request manager is set before the process list is queried and refreshed, since
            // both calls go through it.
            I2IProcessesControl.SetRequestManager(new MonitoringControls.Communications.RequestManager());
            I2IProcessesControl.GetDeltaModeProcesses();
            I2IProcessesControl.Refres();
            I2IProcessesControl.SelectionChanged += I2IProcessesControl_SelectionChanged;

            updateDeltaInfo = new List<Dictionary<string, string>>();
            DeltaModeInfo();
        }

        string GetDeltaUID(string wrffile)
        {
            // The whole match is captured so that its last colon-separated part, the UID, can be
            // split off later.
            string pattern = @"(I2IProcessUID:taskParameterValue:\w+)";
            string result = string.Empty;
            string[] attrSplit;

            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
            // Only the last match in the file is kept.
            for (Match m = regex.Match(wrffile); m.Success; m = m.NextMatch())
            {
                result = m.Groups[1].Value;
            }

            // With no match the result is empty and this returns an empty string;
            // "I2IProcessUID:taskParameterValue:abc1" yields "abc1".
            attrSplit = result.Split(':');
            return attrSplit[attrSplit.Count() - 1];
        }

        private void I2IProcessesControl_SelectionChanged(object sender, ExistingI2IWorkflowsControl.EWCEventArgs e)
        {
            string Workflowml;

            Workflowml = "/welrilor-2-0_workflows/";
            // Clearing the selection does nothing, so the pickers keep their last values.
            if (!string.IsNullOrEmpty(e.SelectedItem))
            {
                //Get workflow file
                Workflowml += e.SelectedItem;
                FileManager fileManager = new FileManager();
                List<FileManager.FileInfo> filesListToRead = new List<FileManager.FileInfo>()
                        {
                            new FileManager.FileInfo(){FileName=Workflowml}
                        };
                try
                {
                    // A single-entry list is read, and the returned name is checked against the
                    // requested path before its data is used.
                    filesListToRead = fileManager.ReadByList(filesListToRead, FileManager.ProcessMode.AUTO, false, false, false, false);
                    FileManager.FileInfo fileInfo = filesListToRead[0];
                    if (fileInfo.FileName == Workflowml)
                    {

                        if (!string.IsNullOrEmpty(fileInfo.FileData))
                        {
                            curDeltaUID = GetDeltaUID(fileInfo.FileData);
                            DisplayUpdateDate();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Read failures are reported without an owner window instead of closing the
                    // dialog.
                    ErrorsManager.ReportException(ex, (Window)null);
                }
            }
        }

        Dictionary<string, string> GetCurrentDeltaRecord()
        {
            string[] attrSplit;
            foreach (Dictionary<string, string> udi in updateDeltaInfo)
            {
                //SHORT_DESC
                attrSplit = udi["SHORT_DESC"].Split('_');

                // For example, "X_1001_abc" is skipped even when the UID is "abc", while
                // "X_2002_abc" is returned for that UID. The first row that matches wins.
                if (attrSplit[attrSplit.Count() - 2].Trim() == "1001") continue;

                if (string.Compare(curDeltaUID, attrSplit[attrSplit.Count() - 1].Trim()) == 0)
                {
                    return udi;
                }
            }
            return null;
        }
        private void DisplayUpdateDate()
        {
            DateTime date = new DateTime();
            Dictionary<string, string> curDelta = GetCurrentDeltaRecord();
            if (curDelta != null)
            {
                // The stored text must match this exact invariant format or ParseExact throws. The
                // same value then sets both the date picker and the time picker.
                date = DateTime.ParseExact(curDelta["UPD_DATETIME"], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                todate.SelectedDate = date;
                totime.Value = date;
            }
        }
        private void DeltaModeInfo()
        {
            string errorMessage;
            FileManager FileManagerV1 = new FileManager();
            string MsSqlQuery = "Select SHORT_DESC, UPD_DATETIME FROM\r\n                                pace_master.dbo.code_values \r\n                                where \r\n                                CODE_INST=(SELECT INSTANCE FROM pace_master.dbo.codes WHERE short_desc = 'EAGLE I2I DELTA')";
            string OracleQuery = "Select SHORT_DESC, UPD_DATETIME FROM\r\n                                pace_masterdbo.code_values \r\n                                where \r\n                                CODE_INST=(SELECT INSTANCE FROM pace_masterdbo.codes WHERE short_desc = 'EAGLE I2I DELTA')";

            // Retrieving the data
            errorMessage = "";
            // Both dialect texts are sent together, each reading the code_values rows whose
            // CODE_INST is that of the 'EAGLE I2I DELTA' code.
            string sqlResult = FileManagerV1.SendDBRequest(SolmeNex.DataExchange.WSWelriLor.GenerateSqlRequestText(OracleQuery, MsSqlQuery, "EAGLEDBML"), ref errorMessage);
            string sqlError = errorMessage;
            string serverError = string.Empty;

            // On an error or an empty answer the old rows stay in place.
            if (string.IsNullOrEmpty(errorMessage) && !string.IsNullOrEmpty(sqlResult))
            {
                List<Dictionary<string, string>> deltainfo = SolmeNex.DataExchange.WSWelriLor.ParseDBAnswerAsCursor(sqlResult);
                if (deltainfo.Count > 0)
                {
                    updateDeltaInfo.Clear();
                    updateDeltaInfo = deltainfo;
                }
            }
        }
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            string MsSqlUpdateDelta = string.Empty;
            string OracleUpdateDelta = string.Empty;
            Dictionary<string, string> curDelta = GetCurrentDeltaRecord();

            if (curDelta == null)
                return;

            // Nothing is saved unless a row matches and both the date and the time are set.
            if (todate.SelectedDate.HasValue && totime.Value.HasValue)
            {
                // The date part comes from todate and the time part from totime. Together they
                // form one "yyyy-MM-dd HH:mm:ss" string, which is written both as the datetime and
                // as LONG_DESC text.
                string datewithtime = todate.SelectedDate.Value.ToString("yyyy-MM-dd ");
                datewithtime += totime.Value.Value.ToString("HH:mm:ss");

                // Single quotes are doubled so the description stays inside its SQL string
                // literal.
                string description = curDelta["SHORT_DESC"].Trim().Replace("'", "''");
                FileManager FileManagerV1 = new FileManager();

                MsSqlUpdateDelta = @"UPDATE pace_master.dbo.code_values 
                                                SET UPD_DATETIME = CONVERT(DATETIME,'" + datewithtime + @"', 120),
                                                    LONG_DESC = '" + datewithtime + @"'
                                                where 
                                                CODE_INST=(SELECT INSTANCE FROM pace_master.dbo.codes WHERE short_desc = 'EAGLE I2I DELTA')
                                                and  SHORT_DESC ='" + description + @"'";

                OracleUpdateDelta = @"UPDATE pace_masterdbo.code_values 
                                                SET UPD_DATETIME = TO_DATE('" + datewithtime + @"'" + @", 'YYYY-MM-DD HH24:MI:SS'),
                                                    LONG_DESC = '" + datewithtime + @"'
                                                where 
                                                CODE_INST=(SELECT INSTANCE FROM pace_masterdbo.codes WHERE short_desc = 'EAGLE I2I DELTA')
                                                and  SHORT_DESC ='" + description + @"'";

                string errorMessage = "";
                string codeQueryResult;
                codeQueryResult = FileManagerV1.SendDBRequest(SolmeNex.DataExchange.WSWelriLor.GenerateSqlRequestText(OracleUpdateDelta, MsSqlUpdateDelta, "EAGLEDBML"), ref errorMessage);

                // A reload after success lets later lookups see the new time. The pickers
                // themselves are not refreshed.
                if (string.IsNullOrEmpty(errorMessage))
                    DeltaModeInfo();
                else
                    MessageBox.Show(this, errorMessage);
            }
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
