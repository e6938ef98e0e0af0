/*
 * Loads and shows the details of one scheduled run inside a WPF user control. A caller passes a
 * name and a start/end window to ShowDetails, which shifts the window by a time offset and sends
 * an XML-wrapped SQL query through RequestManager. The reply callback parses the first returned
 * row into a key/value grid and an XML preview. If that row holds a SCHEDULE_RUN_ID, it sends a
 * second query keyed by that id, and that reply fills the sub-steps grid and raises ItemsLoaded.
 * The offset that ShowDetails stores is shared by both stages: it is subtracted from outgoing
 * times and added back to every time read from a reply. RequestManager must be set before
 * ShowDetails, because GetEventChilds calls it without a null check.
 */
using SolmeNex;
using SolmeNex.Core;
using MonitoringControls.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;

namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// Interaction logic for EJMStarEventTaskDetailsControl.xaml
    /// </summary>
    public partial class EJMStarEventTaskDetailsControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Both boxes start visible; the error box stays visible until ShowDetails or a sub-steps
        /// reply hides it.
        /// </summary>
        private Visibility _loaderVisibility = Visibility.Visible;
        private Visibility _errorBoxVisibility = Visibility.Visible;

        private string _errorBoxDescr = "";
        private string _loadBoxDescr = "";

        /// <summary>
        /// Single collection that is reused for every run: ShowDetails binds it to dataGridDetails,
        /// EventDetailsGridSelectionChanged refills it and Clear empties it, so the grid updates
        /// through collection notifications without being rebound.
        /// </summary>
        private ObservableCollection<DetailsGridItem> detailItems = new ObservableCollection<DetailsGridItem>();

        //Configuration Properties
        public IRequestManager RequestManager { get; set; }
        /// <summary>
        /// Has the same effect as assigning the RequestManager property directly.
        /// </summary>
        public void SetRequestManager(IRequestManager rm)
        {
            RequestManager = rm;
        }

        public DataStorage EJMDataStorage { get; set; }
        /// <summary>
        /// Has the same effect as assigning EJMDataStorage directly.
        /// </summary>
        public void SetDataStorage(DataStorage storage)
        {
            EJMDataStorage = storage;
        }

        /// <summary>
        /// Set on every ShowDetails call. Only its Hours and Minutes components are applied
        /// anywhere below, so any days or seconds in the TimeSpan have no effect on the shifted
        /// times.
        /// </summary>
        private TimeSpan timeOffset;

        public EJMStarEventTaskDetailsControl()
        {
            InitializeComponent();
            // Makes the control its own binding source, so XAML bindings to LoaderVisibility,
            // ErrorBoxDescr and the other properties resolve against this instance.
            this.DataContext = this;
        }

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises only when a subscriber exists. Each property passes its own name as a literal, so
        /// renaming a property also requires editing its string.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public Visibility LoaderVisibility
        {
            get { return _loaderVisibility; }
            set
            {
                _loaderVisibility = value;
                this.NotifyPropertyChanged("LoaderVisibility");
            }
        }
        public Visibility ErrorBoxVisibility
        {

            get { return _errorBoxVisibility; }
            set
            {
                _errorBoxVisibility = value;
                this.NotifyPropertyChanged("ErrorBoxVisibility");
            }
        }
        public string ErrorBoxDescr
        {
            get { return _errorBoxDescr; }
            set
            {
                _errorBoxDescr = value;
                this.NotifyPropertyChanged("ErrorBoxDescr");
            }
        }
        public string LoadBoxDescr
        {
            get { return _loadBoxDescr; }
            set
            {
                _loadBoxDescr = value;
                this.NotifyPropertyChanged("LoadBoxDescr");
            }
        }
        /// <summary>
        /// Sets the text before making the box visible, so the box never appears showing stale
        /// text.
        /// </summary>
        private void ShowError(string error)
        {
            ErrorBoxDescr = error;
            ErrorBoxVisibility = Visibility.Visible;
        }
        private void HideError()
        {
            ErrorBoxVisibility = Visibility.Collapsed;
        }
        #endregion

        #region Construcion Handlers
        /// <summary>
        /// Only STARSTEP and STARJOB clear the previous grids and reset to the first tab; any other
        /// event type keeps the existing rows until the replies replace them. Worked example with a
        /// 1:30 offset: a start of 12:00:00 is sent as 10:30:00 in yyyy-MM-dd HH:mm:ss form, and
        /// ParseStarData adds the 1:30 back when it displays the times.
        /// </summary>
        public void ShowDetails(string name, string start, string end, EventType type, TimeSpan ts)
        {
            if (type == EventType.STARSTEP)
            {
                Clear();
                tabControl.SelectedIndex = 0;
                tabControl.Tag = "> EagleAccountingJobName:      " + name;
            }
            else if (type == EventType.STARJOB)
            {
                Clear();
                tabControl.SelectedIndex = 0;
            }

            timeOffset = ts;

            dataGridDetails.ItemsSource = detailItems;
            // The loader is collapsed and then made visible again, so it ends up visible; the
            // reply callbacks are what collapse it.
            LoaderVisibility = Visibility.Collapsed;
            HideError();
            LoaderVisibility = Visibility.Visible;

            string iname = name;

            // DateTime.Parse uses the current culture and throws FormatException on unparsable
            // text; there is no try block here, so that exception reaches the caller before any
            // request is sent.
            DateTime tmp = DateTime.Parse(start);
            tmp = tmp.AddHours(-timeOffset.Hours);
            tmp = tmp.AddMinutes(-timeOffset.Minutes);
            string istart = tmp.ToString("yyyy-MM-dd HH:mm:ss");

            tmp = DateTime.Parse(end);
            tmp = tmp.AddHours(-timeOffset.Hours);
            tmp = tmp.AddMinutes(-timeOffset.Minutes);
            string iend = tmp.ToString("yyyy-MM-dd HH:mm:ss");

            // The query filters on the schedule name with the shifted window, and its reply is
            // handled by ShowAsyncCompletedS.
            GetEventChilds(iname, istart, iend);
            LoadBoxDescr = "Loading step details for " + name;

        }

        //Set the Selected differentiated in each Event Type
        public void SetSelected(string name, int index)
        {
            // Selects the sub-step row at index only when that row's event_type equals name. An
            // index beyond the item count is ignored, and any exception, such as one from a
            // negative index, is swallowed.
            try
            {
                if (subSteps.dataGrid.Items.Count > index)
                {
                    StarSubStepsGridItem tmp = (subSteps.dataGrid.Items[index] as StarSubStepsGridItem);
                    if (tmp != null && tmp.event_type.Equals(name))
                        subSteps.dataGrid.SelectedItem = subSteps.dataGrid.Items[index];
                }
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the details grid as eleven label/value rows in a fixed order; the labels are
        /// displayed exactly as written here.
        /// </summary>
        private void EventDetailsGridSelectionChanged(StarDetailsGridItem itm)
        {
            detailItems.Clear();
            detailItems.Add(new DetailsGridItem("Schedule Name", itm.name));
            detailItems.Add(new DetailsGridItem("Run Status", itm.run_status));
            detailItems.Add(new DetailsGridItem("Exec Status", itm.exec_status));
            detailItems.Add(new DetailsGridItem("Start Date/Time", itm.start_date));
            detailItems.Add(new DetailsGridItem("End Date/Time", itm.end_date));
            detailItems.Add(new DetailsGridItem("Status Data", itm.status_data));
            detailItems.Add(new DetailsGridItem("Submitted By", itm.run_by));
            detailItems.Add(new DetailsGridItem("Entities Compleated", itm.entities_completed));
            detailItems.Add(new DetailsGridItem("Total Number Of Entities", itm.total_no_of_entities));
            detailItems.Add(new DetailsGridItem("Enity List Name", itm.entiti_list_name));
            detailItems.Add(new DetailsGridItem("SQ Instance", itm.sq_instance));
        }
        #endregion

        #region Child Request Events

        /// <summary>
        /// Doubles single quotes so the value stays inside a quoted SQL literal, for example a'b
        /// becomes a''b; null is returned unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Passes only an optional minus sign, digits and an optional decimal fraction: "42" and
        /// "-3.5" pass unchanged, while "4 2" or "" becomes the literal NULL in the query.
        /// </summary>
        private static string SqlNumber(string value)
        {
            return value != null && Regex.IsMatch(value, @"^-?\d+(\.\d+)?$") ? value : "NULL";
        }

        /// <summary>
        /// Builds the run-lookup request. The name is matched exactly, and the starting time must
        /// fall between startT and endD inclusive.
        /// </summary>
        internal string GetStarDetailRequest(string name, string startT = "", string endD = "")
        {
            // Quotes are doubled first and the result is then XML-escaped, because the name sits
            // inside an IMPL element's text. For example, a'b becomes a''b and then
            // a&apos;&apos;b, which an XML parser reads back as a''b. startT and endD are only
            // quote-doubled.
            name = System.Security.SecurityElement.Escape(SqlText(name));
            startT = SqlText(startT);
            endD = SqlText(endD);
            // The same query is written twice, once for each DRIVER value, with different table
            // prefixes and column lists. A change to the filter has to be made in both IMPL
            // elements.
            return @"<?xml version=""1.0"" encoding=""UTF-8""?><EagleDBMLRequest version=""2""><EVENT><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><IMPL DRIVER=""OCI"" SQLTYPE=""SQL"">SELECT sr.*, s.NAME, s.DATAFILE FROM msgcenter_dbo.SCHEDULE_RUN sr inner join msgcenter_dbo.SCHEDULE s on s.SCHEDULE_ID = sr.SCHEDULE_ID where s.Name = '" + name + "' and sr.STARTING_TIME between '" + startT + "' and '" + endD + "'</IMPL><IMPL DRIVER=\"OLEDB\" SQLTYPE=\"SQL\">SELECT sr.schedule_run_id, sr.sq_instance, sr.entities_completed, sr.run_status, sr.total_no_of_entities, sr.status_data, sr.run_by, sr.exec_status, sr.starting_time,sr.ending_time, sr.enity_list_name, s.name, s.datafile FROM msgcenter.dbo.schedule_run sr inner join msgcenter.dbo.schedule s on s.schedule_id = sr.schedule_id where s.name = '" + name + "' and sr.starting_time between '" + startT + "' and '" + endD + "'</IMPL><INPUT_PAR></INPUT_PAR><RESULT_PAR></RESULT_PAR></EVENT><REQUEST><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><INPUT_PAR></INPUT_PAR></REQUEST></EagleDBMLRequest>";
        }
        /// <summary>
        /// The run id goes into the query unquoted, so it is passed through SqlNumber rather than
        /// SqlText.
        /// </summary>
        internal string GetStarSubStepsRequest(string instance)
        {
            instance = SqlNumber(instance);
            return @"<?xml version=""1.0"" encoding=""UTF-8""?><EagleDBMLRequest version=""2""><EVENT><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><IMPL DRIVER=""OCI"" SQLTYPE=""SQL"">SELECT ses.*,ss.* FROM msgcenter_dbo.SCHEDULE_EVENT_SUMMARY ses INNER JOIN msgcenter_dbo.SCHEDULE_STEP ss ON ses.SCHEDULE_STEP_ID = ss.SCHEDULE_STEP_ID WHERE ses.SCHEDULE_RUN_ID = " + instance + "</IMPL><IMPL DRIVER=\"OLEDB\" SQLTYPE=\"SQL\">SELECT ses.STATUS_DATA,ses.SCHEDULE_STEP_ID,ses.STARTING_TIME,ses.END_STATUS,ses.ENDING_TIME,ses.EVENT_STATUS,ss.RESULT_GROUP,ss.PROFILE_OWNER FROM msgcenter.dbo.SCHEDULE_EVENT_SUMMARY ses INNER JOIN msgcenter.dbo.SCHEDULE_STEP ss ON ses.SCHEDULE_STEP_ID = ss.SCHEDULE_STEP_ID WHERE ses.SCHEDULE_RUN_ID = " + instance + "</IMPL><INPUT_PAR></INPUT_PAR><RESULT_PAR></RESULT_PAR></EVENT><REQUEST><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><INPUT_PAR></INPUT_PAR></REQUEST></EagleDBMLRequest>";
        }

        /// <summary>
        /// The first parameter becomes the s.NAME filter value in GetStarDetailRequest. The reply
        /// goes to ShowAsyncCompletedS.
        /// </summary>
        public void GetEventChilds(string instance, string startT, string endT)
        {
            Action<string, bool> callback = this.ShowAsyncCompletedS;
            string request = GetStarDetailRequest(instance, startT, endT);
            RequestManager.WSRequestAsync(MonitoringRequestDefinitions.GenerateWSDBRequest(request), "", "DB Request", callback, "dbResponse", "");
        }

        /// <summary>
        /// Called from ParseStarData with the SCHEDULE_RUN_ID of the first returned row; its reply
        /// goes to ShowAsyncCompletedSS.
        /// </summary>
        public void GetStarChilds(string instance)
        {
            Action<string, bool> callback = this.ShowAsyncCompletedSS;
            string request = GetStarSubStepsRequest(instance);
            RequestManager.WSRequestAsync(MonitoringRequestDefinitions.GenerateWSDBRequest(request), "", "DB Request", callback, "dbResponse", "");
        }

        /// <summary>
        /// A false flag means res is error text, which is shown in the error box. On success, the
        /// reply is parsed only if it contains the substring "row", so an empty result just hides
        /// the loader. This path leaves the error box as it is. A null res makes Contains throw;
        /// the exception is reported and the loader stays visible.
        /// </summary>
        private void ShowAsyncCompletedS(string res, bool flag)
        {
            if (!flag)
            {
                LoaderVisibility = Visibility.Collapsed;
                ShowError(res);
                return;
            }

            try
            {
                String mdres = res;
                if (mdres.Contains("row"))
                {
                    ParseStarData(mdres);
                }
                LoaderVisibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Utils.ReportException(ex);
            }

        }

        /// <summary>
        /// Unlike ShowAsyncCompletedS, this path also hands the raw reply to JobDef.ApplyData
        /// before the grid parse, and it hides the error box after a successful reply.
        /// </summary>
        private void ShowAsyncCompletedSS(string res, bool flag)
        {
            if (!flag)
            {
                LoaderVisibility = Visibility.Collapsed;
                ShowError(res);
                return;
            }

            try
            {
                String mdres = res;
                if (mdres.Contains("row"))
                {
                    JobDef.ApplyData(mdres);
                    ParseStarSubStepsData(mdres);
                }
                LoaderVisibility = Visibility.Collapsed;
                HideError();
            }
            catch (Exception ex)
            {
                Utils.ReportException(ex);
            }
        }

        //Details parser
        private void ParseStarData(String data)
        {
            // Reads only the first row element anywhere in the reply. Column names are
            // upper-cased, so matching ignores case, and any column not listed here is ignored.
            // The sub-steps request and the details grid update happen only when a SCHEDULE_RUN_ID
            // value was found.
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return;
                }
                XDocument gatewayData = XDocument.Parse(data);

                StarDetailsGridItem ev = new StarDetailsGridItem();
                IEnumerable<XElement> rows = gatewayData.Root.Descendants("row");
                XElement firstRow = rows.FirstOrDefault();
                string instance = "";
                if (firstRow != null)
                {
                    IEnumerable<XElement> rowData = firstRow.Nodes().OfType<XElement>();
                    foreach (XElement row in rowData)
                    {
                        string ename = row.Name.LocalName.ToUpper();
                        if (ename == "SCHEDULE_RUN_ID")
                        {
                            instance = row.Value;
                        }
                        else if (ename == "DATAFILE")
                        {
                            // The column text still holds entity-escaped markup after parsing, so
                            // only &gt; and &lt; are turned back into angle brackets before the
                            // text is pretty-printed for the preview box.
                            previewCM.Text = MakeXMLFormatting(row.Value.Replace("&gt;", ">").Replace("&lt;", "<"));

                        }
                        else if (ename == "SQ_INSTANCE")
                        {
                            ev.sq_instance = row.Value;
                        }
                        else if (ename == "ENTITIES_COMPLETED")
                        {
                            ev.entities_completed = row.Value;
                        }
                        else if (ename == "RUN_STATUS")
                        {
                            // The code "1" is shown as Finished; any other value, for example "0",
                            // is shown as it is.
                            ev.run_status = row.Value.Equals("1") ? "Finished" : row.Value;
                        }
                        else if (ename == "TOTAL_NO_OF_ENTITIES")
                        {
                            ev.total_no_of_entities = row.Value;
                        }
                        else if (ename == "STATUS_DATA")
                        {
                            ev.status_data = row.Value;
                        }
                        else if (ename == "RUN_BY")
                        {
                            ev.run_by = (row.Value);
                        }
                        else if (ename == "EXEC_STATUS")
                        {
                            ev.exec_status = GetStatusDef(row.Value);
                        }
                        else if (ename == "ENITY_LIST_NAME")
                        {
                            ev.entiti_list_name = row.Value;
                        }
                        else if (ename == "NAME")
                        {
                            ev.name = row.Value;
                        }
                        else if (ename == "STARTING_TIME")
                        {
                            // A time that fails to parse throws here. The catch at the end of the
                            // method then abandons the whole row, so neither the sub-steps request
                            // nor the details grid update runs.
                            DateTime tmp = DateTime.Parse(row.Value);
                            tmp = tmp.AddHours(timeOffset.Hours);
                            tmp = tmp.AddMinutes(timeOffset.Minutes);
                            ev.start_date = tmp.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else if (ename == "ENDING_TIME")
                        {
                            DateTime tmp = DateTime.Parse(row.Value);
                            tmp = tmp.AddHours(timeOffset.Hours);
                            tmp = tmp.AddMinutes(timeOffset.Minutes);
                            ev.end_date = tmp.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                    if (!string.IsNullOrEmpty(instance))
                    {
                        // The sub-steps request is sent before the details grid is filled, and
                        // both run only when the run id was present.
                        GetStarChilds(instance);
                        this.EventDetailsGridSelectionChanged(ev);
                        
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.ReportException(ex);
            }
        }

        /// <summary>
        /// Clears the sub-steps grid first, so an empty or failing reply leaves it empty. Column
        /// names are compared case-sensitively here, unlike in ParseStarData. Rows without a
        /// non-empty RESULT_GROUP are dropped. ItemsLoaded fires only after every row parses; a
        /// parse exception skips the event, but the sort still runs.
        /// </summary>
        private void ParseStarSubStepsData(String data)
        {
            try
            {
                subSteps.ClearData();

                if (string.IsNullOrEmpty(data))
                {
                    return;
                }
                XDocument gatewayData = XDocument.Parse(data);

                IEnumerable<XElement> rows = gatewayData.Root.Descendants("row");
                foreach (XElement row in rows)
                {
                    StarSubStepsGridItem ev = new StarSubStepsGridItem();
                    IEnumerable<XElement> rowData = row.Nodes().OfType<XElement>();
                    foreach (XElement rData in rowData)
                    {
                        string ename = rData.Name.LocalName;
                        if (ename == "RESULT_GROUP")
                            ev.event_type = rData.Value;
                        else if (ename == "ENDING_TIME")
                        {
                            // The offset added back here mirrors the subtraction done in
                            // ShowDetails, so the displayed times use the caller's time base.
                            DateTime tmp = DateTime.Parse(rData.Value);
                            tmp = tmp.AddHours(timeOffset.Hours);
                            tmp = tmp.AddMinutes(timeOffset.Minutes);
                            ev.end_date = tmp.ToString("yyyy-MM-dd HH:mm:ss");

                        }
                        else if (ename == "EVENT_STATUS")
                            ev.status = rData.Value;
                        else if (ename == "STARTING_TIME")
                        {
                            DateTime tmp = DateTime.Parse(rData.Value);
                            tmp = tmp.AddHours(timeOffset.Hours);
                            tmp = tmp.AddMinutes(timeOffset.Minutes);
                            ev.start_date = tmp.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else if (ename == "END_STATUS")
                            ev.end_status = GetStatusDef(rData.Value);
                        else if (ename == "STATUS_DATA")
                            ev.status_data = rData.Value;
                    }
                    if (!string.IsNullOrEmpty(ev.event_type))
                    {
                        subSteps.AddItem(ev);
                    }

                }
                // The event is raised by invoking the CLR delegate directly, so only handlers
                // attached with += receive it; ItemsLoadedEvent is not passed to RaiseEvent here.
                if (ItemsLoaded != null)
                {
                    ItemsLoaded(this, new ItemsLoadedEventArgs());
                }

            }
            catch (Exception ex)
            {
                Utils.ReportException(ex);
            }

            // Sits outside the try, so it runs even when parsing failed. The start_date values use
            // the yyyy-MM-dd HH:mm:ss form, so a text ordering of them is also chronological.
            subSteps.dataGrid.Sort(new SortDescription("start_date", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Matches exact, case-sensitive codes: "ND" and "D" map to different texts, and "nd" is
        /// returned unchanged. Any unknown code, including null, is returned as it was passed.
        /// </summary>
        private String GetStatusDef(string code)
        {
            string retVal = "";
            switch (code)
            {
                case "TE":
                    retVal = "TEC Submitted Report Error";
                    break;
                case "TD":
                    retVal = "Distribution error for TEC Submitted report";
                    break;
                case "TN":
                    retVal = "No data for TEC Submitted report";
                    break;
                case "T":
                    retVal = "Success for TEC Submitted report";
                    break;
                case "E":
                    retVal = "Error on a STAR schedule event";
                    break;
                case "D":
                    retVal = "Distribution error on a STAR schedule event";
                    break;
                case "ND":
                    retVal = "No data on a STAR Schedule event";
                    break;
                case "S":
                    retVal = "Success on a STAR Schedule event";
                    break;
                case "RE":
                    retVal = "Error on a Transfer event";
                    break;
                case "R":
                    retVal = "Success on a Transfer event";
                    break;
                case "PE":
                    retVal = "Error on a Purge&Archive event";
                    break;
                case "P":
                    retVal = "Success on a Purge&Archive event";
                    break;
                case "ME":
                    retVal = "Error on a Star Manager event";
                    break;
                case "M":
                    retVal = "Success on a Star Manager event";
                    break;
                default:
                    retVal = code;
                    break;
            }

            return retVal;
        }
        #endregion

        #region Utils
        /// <summary>
        /// Empties all three views that ShowDetails refills. The bindings and the stored time
        /// offset are left untouched.
        /// </summary>
        internal void Clear()
        {
            subSteps.ClearData();
            JobDef.ClearData();
            detailItems.Clear();
        }
        /// <summary>
        /// Pretty-prints markup for the preview and returns null, empty or unparsable input
        /// unchanged. When the text is not a single XML document but starts with "&lt;", it is
        /// wrapped in a temporary re1 root so that several top-level elements can be parsed, and
        /// the wrapper is cut off again afterward.
        /// </summary>
        private String MakeXMLFormatting(String xml)
        {
            if (!string.IsNullOrEmpty(xml))
            {

                StringBuilder sb = new StringBuilder();

                try
                {
                    XDocument doc = XDocument.Parse(xml);

                    XmlWriterSettings xws = new XmlWriterSettings();
                    // Omitting the declaration keeps a <?xml ...?> header out of the preview text.
                    xws.OmitXmlDeclaration = true;
                    xws.Indent = true;
                    xws.NewLineOnAttributes = false;
                    using (XmlWriter xw = XmlWriter.Create(sb, xws))
                    {
                        doc.Save(xw);
                        // Closing the writer flushes its buffered output into sb before sb is
                        // read.
                        xw.Close();
                    }
                    return sb.ToString();
                }
                catch
                {

                    try
                    {
                        if (!xml.StartsWith("<"))
                        {
                            return xml;
                        }
                        // Text that does not start with "<", such as plain words, was returned
                        // just above, because wrapping it would only produce a text node.
                        XDocument doc = XDocument.Parse("<re1>" + xml + "</re1>");

                        XmlWriterSettings xws = new XmlWriterSettings();
                        xws.OmitXmlDeclaration = true;
                        xws.Indent = true;
                        xws.NewLineOnAttributes = false;
                        using (XmlWriter xw = XmlWriter.Create(sb, xws))
                        {
                            doc.Save(xw);
                            xw.Close();
                        }
                        // With the default two-space indent and a carriage-return plus line-feed
                        // newline, the output starts with "<re1>", a newline and two spaces, which
                        // is 5+2+2=9 characters. It ends with a newline and "</re1>", which is
                        // 2+6=8 characters, so 17 characters are removed in total. The inner lines
                        // keep one extra two-space indent.
                        return sb.ToString().Substring(9, sb.Length - 17);
                    }
                    catch
                    {
                        return xml;
                    }
                }
            }
            else return xml;
        }

        #endregion

        #region Events
        //Event Definition

        public class ItemsLoadedEventArgs : RoutedEventArgs
        {
            /// <summary>
            /// The RoutedEvent property is not set, so the arguments carry no routed-event identity
            /// when they are passed through the plain ItemsLoaded event.
            /// </summary>
            public ItemsLoadedEventArgs() { }
        }
        /// <summary>
        /// The signature matches both the plain ItemsLoaded event and the registration of
        /// ItemsLoadedEvent.
        /// </summary>
        public delegate void ItemsLoadedEventHandler(object sender, ItemsLoadedEventArgs e);

        // Routed Event Definitions
        public static readonly RoutedEvent ItemsLoadedEvent = EventManager.RegisterRoutedEvent("ItemsLoaded", RoutingStrategy.Bubble, typeof(ItemsLoadedEventHandler), typeof(EJMStarEventTaskDetailsControl));

        // Custom Event Accessor
        public event ItemsLoadedEventHandler ItemsLoaded;

        #endregion
    }
}
