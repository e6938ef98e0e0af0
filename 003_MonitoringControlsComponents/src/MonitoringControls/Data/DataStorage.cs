using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using MonitoringControls.Communications;
using SolmeNex.Windows.WorkflowsPropertiesUniform.Data;

namespace MonitoringControls.Data
{
    /// <summary>
    /// The store of the orchestration tables of the monitoring screen. A refresh runs the GetEJMTasks
    /// monitor query through the request manager, fills the tables from the answer's rows and raises
    /// DataUpdateCompleted. The tables are also the lock objects of their readers.
    /// </summary>
    public class DataStorage
    {
        public const string HARDCODED_SUB_MSG_TYPE = "EJM_TASKS";

        public DataTable Orchestration = new DataTable("Orchestration");
        public DataTable OrchestrationDetails = new DataTable("OrchestrationDetails");
        public DataTable SubTasksData = new DataTable("SubTasksData");
        public DataTable ExpectedData = new DataTable("ExpectedData");
        public DataTable OnHoldData = new DataTable("OnHoldData");
        /// <summary>
        /// The task parameters of each task row, one column a parameter, keyed by correlationId.
        /// </summary>
        public DataTable StepDetailsCache = new DataTable("StepDetailsCache");

        public bool IsRequestInProgress { get; private set; }
        bool tablesLoaded;
        IRequestManager requestManager;

        public event EventHandler<ResultEventArg> DataUpdateCompleted;
        public event Action OnRefreshProcessesRequested;
        public event Action<string, string, DataStorage> OnShowMessageDetails;
        public event Action<string, string, DataStorage> OnShowFailedMessageDetails;
        public event Action<string, string, string, string, DataStorage> OnShowFileStatistic;

        public DataStorage()
        {
            StepDetailsCache.Columns.Add("correlationId");
        }

        public void SetRequestManager(IRequestManager manager)
        {
            requestManager = manager;
        }

        public bool IsTablesLoaded()
        {
            return tablesLoaded;
        }

        /// <summary>
        /// Sends the monitor API request ("GetEJMTasks~user~start date~end date~HHmm~HHmm"); the answer
        /// fills the tables. An empty request (a date or time missing) fails at once.
        /// </summary>
        public void DoRequest(string apiRequest)
        {
            if (string.IsNullOrEmpty(apiRequest))
            {
                RaiseDataUpdateCompleted(false, "Set the start and end of the period to request.");
                return;
            }
            IsRequestInProgress = true;
            requestManager.WSRequestAsync(MonitoringRequestDefinitions.GenerateMonitorAPIRequestText(apiRequest.Split('~'), ""), "",
                "Loading EJM processes", ApplyAnswer, "base64Binary");
        }

        /// <summary>
        /// A failed request hands on its message; an answer fills the tables.
        /// </summary>
        void ApplyAnswer(string answer, bool ok)
        {
            IsRequestInProgress = false;
            if (!ok)
            {
                RaiseDataUpdateCompleted(false, answer);
                return;
            }
            try
            {
                FillTables(answer);
                RaiseDataUpdateCompleted(true, "");
            }
            catch (Exception e)
            {
                RaiseDataUpdateCompleted(false, "Unreadable answer: " + e.Message);
            }
        }

        void RaiseDataUpdateCompleted(bool success, string message)
        {
            DataUpdateCompleted?.Invoke(this, new ResultEventArg { Success = success, Message = message });
        }

        /// <summary>
        /// The answer holds one element a table, named after it, with one "row" element a row whose
        /// child elements are the columns. A table missing from the answer is left empty.
        /// </summary>
        public void FillTables(string answer)
        {
            XElement root = XDocument.Parse(answer).Root;
            foreach (DataTable table in new[] { Orchestration, OrchestrationDetails, SubTasksData, ExpectedData, OnHoldData })
            {
                XElement source = root.Element(table.TableName);
                lock (table)
                    FillTable(table, source == null ? Enumerable.Empty<XElement>() : source.Elements("row"));
            }
            lock (StepDetailsCache)
                StepDetailsCache.Clear();
            tablesLoaded = true;
        }

        /// <summary>
        /// Replaces the rows and columns of table by the rows given; each child element of a row is a
        /// text column of its name.
        /// </summary>
        public static void FillTable(DataTable table, IEnumerable<XElement> rows)
        {
            table.Clear();
            table.Columns.Clear();
            List<XElement> list = rows.ToList();
            foreach (string name in list.SelectMany(r => r.Elements()).Select(c => c.Name.LocalName).Distinct())
                table.Columns.Add(name);
            foreach (XElement row in list)
            {
                DataRow dr = table.NewRow();
                foreach (XElement col in row.Elements())
                    dr[col.Name.LocalName] = col.Value;
                table.Rows.Add(dr);
            }
        }

        /// <summary>
        /// "A;1!RemoteFileName;in.dat" gives A=1 and RemoteFileName=in.dat. A part without ';' is
        /// skipped and a repeated key keeps its last value.
        /// </summary>
        public static Dictionary<string, string> ParseTaskParam(string taskParams)
        {
            var result = new Dictionary<string, string>();
            foreach (string part in (taskParams ?? "").Split('!'))
            {
                int i = part.IndexOf(';');
                if (i > 0)
                    result[part.Substring(0, i)] = part.Substring(i + 1);
            }
            return result;
        }

        /// <summary>
        /// Puts the task parameters of rows (OrchestrationDetails rows of corrId) into StepDetailsCache,
        /// once for each correlation id.
        /// </summary>
        public void GetStepDetailsCache(DataRow[] rows, string corrId)
        {
            lock (StepDetailsCache)
            {
                if (StepDetailsCache.Select("correlationId = '" + (corrId ?? "").Replace("'", "''") + "'").Length > 0)
                    return;
                foreach (DataRow row in rows)
                {
                    var pars = ParseTaskParam(row.Table.Columns.Contains("TaskParams") ? row["TaskParams"] as string : null);
                    foreach (string key in pars.Keys.Where(k => !StepDetailsCache.Columns.Contains(k)))
                        StepDetailsCache.Columns.Add(key);
                    DataRow dr = StepDetailsCache.NewRow();
                    dr["correlationId"] = corrId;
                    foreach (var p in pars)
                        dr[p.Key] = p.Value;
                    StepDetailsCache.Rows.Add(dr);
                }
            }
        }

        /// <summary>
        /// Empties the cache and fills it again for every task of OrchestrationDetails.
        /// </summary>
        public void ReinitFullStepDetailsCache()
        {
            lock (StepDetailsCache)
                StepDetailsCache.Clear();
            if (!OrchestrationDetails.Columns.Contains("CorrelationId"))
                return;
            DataRow[] rows;
            lock (OrchestrationDetails)
                rows = OrchestrationDetails.Select();
            foreach (var group in rows.GroupBy(r => r["CorrelationId"] as string))
                GetStepDetailsCache(group.ToArray(), group.Key);
        }

        public void RiseOnShowMessageDetailsChanged(string msgStatId, string msgDetailId = null)
        {
            OnShowMessageDetails?.Invoke(msgStatId, msgDetailId, this);
        }

        public void RiseOnShowFailedMessageDetailsChanged(string msgStatId, string msgDetailId)
        {
            OnShowFailedMessageDetails?.Invoke(msgStatId, msgDetailId, this);
        }

        public void RiseOnShowFileStatisticChanged(string start, string end, string msgStatId, string corrId)
        {
            OnShowFileStatistic?.Invoke(start, end, msgStatId, corrId, this);
        }

        public void RiseOnRefreshProcessesRequested()
        {
            OnRefreshProcessesRequested?.Invoke();
        }
    }
}
