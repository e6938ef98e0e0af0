/*
 * Shows the details of one process-tree task. ShowDetails reads the storage's SubTasksData rows
 * for the task's correlation id under a lock, writes each as a key:value line and hands the text
 * to subSteps. It then gathers the FinalStatus texts of OrchestrationDetails rows for the task and
 * its failed descendants and passes them to FinalStatusView. SetDataStorage has to run before
 * ShowDetails, because ShowDetails locks and reads EJMDataStorage, and it gives both child views
 * that same storage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using MonitoringControls.Data;

namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// The details of a task of the process tree: its streams (SubTasksData rows of its correlation
    /// id) in subSteps, and the final status of it and its failed children in FinalStatusView.
    /// </summary>
    public partial class EJMTaskDetailsControl : UserControl
    {
        public DataStorage EJMDataStorage { get; set; }
        public IRequestManager RequestManager { get; set; }

        public EJMTaskDetailsControl()
        {
            // The steps' menu raises the storage's message events itself.
            InitializeComponent();
        }

        public void SetDataStorage(DataStorage storage)
        {
            EJMDataStorage = storage;
            subSteps.SetDataStorage(storage);
            FinalStatusView.SetDataStorage(storage);
        }

        public void SetRequestManager(IRequestManager manager)
        {
            RequestManager = manager;
        }

        /// <summary>
        /// Sets the key order within each step line; a column the table lacks is left out of the
        /// line, not written empty.
        /// </summary>
        static readonly string[] StepColumns = { "msg_stat_id", "file_name", "start_processing_time", "end_processing_time", "no_of_records", "no_of_failed", "msg_stream_title", "processing_status" };

        /// <summary>
        /// One line a stream, "key:value:key:value...", with ':' inside values written as "\3A".
        /// </summary>
        public void ShowDetails(string corrId, EJMProcessGridItem item, TimeSpan timeOffset)
        {
            StringBuilder steps = new StringBuilder();
            // DataStorage.FillTables locks each table while it replaces its rows and columns, so
            // this lock keeps a refresh from changing the rows mid-read. A table absent from the
            // answer has no columns, and the Contains check keeps Select from naming an unknown
            // column.
            lock (EJMDataStorage.SubTasksData)
                if (EJMDataStorage.SubTasksData.Columns.Contains("correlation_id"))
                    foreach (DataRow r in EJMDataStorage.SubTasksData.Select("correlation_id = '" + (corrId ?? "").Replace("'", "''") + "'"))
                        steps.AppendLine(string.Join(":", StepColumns.Where(c => r.Table.Columns.Contains(c))
                            .Select(c => c + ":" + (r[c] as string ?? "").Replace(":", "\\3A"))));
            // A file_name of "a:b" is written as "file_name:a\3Ab", so the ':' separators stay
            // unambiguous; a non-string cell becomes "".
            subSteps.ApplyData(steps.ToString(), timeOffset);

            List<EJMProcessGridItem> failed = item.GetDescendants().Where(x => x != item && x.Status.ToUpper() == "FAILED").ToList();
            // The task's own id is added to its failed descendants' ids, and the set drops
            // duplicates, so each matching row is read once.
            var corrIds = new HashSet<string>(failed.Select(x => x.CorellationID)) { corrId };
            List<string> tsr = new List<string>();
            // Statuses are added in OrchestrationDetails row order, not grouped by task, and rows
            // with an empty FinalStatus are skipped.
            lock (EJMDataStorage.OrchestrationDetails)
                if (EJMDataStorage.OrchestrationDetails.Columns.Contains("FinalStatus"))
                    foreach (DataRow r in EJMDataStorage.OrchestrationDetails.Rows)
                        if (corrIds.Contains(r["CorrelationId"] as string) && !string.IsNullOrEmpty(r["FinalStatus"] as string))
                            tsr.Add((string)r["FinalStatus"]);
            FinalStatusView.InitFinalStatus(item, failed);
            FinalStatusView.ParserTSRToFlowDocument(item, tsr);
        }

        public void Clear()
        {
            subSteps.gridItems.Clear();
            FinalStatusView.FinalStatusBrowser.Document = null;
        }
    }
}
