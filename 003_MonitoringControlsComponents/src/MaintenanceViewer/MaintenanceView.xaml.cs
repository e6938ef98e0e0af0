/*
 * A WPF control that lists orchestration requests whose correlation id matches a pattern built
 * from the filter form's spoke SSID, delta-based UID and feed type fields. DoRequest builds an XML
 * database request with GetRequest, stores its text in _lastRequest and sends it asynchronously.
 * ShowAsyncCompleted only goes on when its path argument equals _lastRequest, and ParseData then
 * groups the result rows by CORRELATION_ID into grid items. The first DoRequest also asks for the
 * database instance name, which is shown as a hint. A right-click on a row builds a context menu
 * whose entries open update dialogs, each gated by a user-manager permission flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Linq;
using SolmeNex;
using SolmeNex.Core;
using SolmeNex.Controls;
using SolmeNex.DataExchange;
using System.Windows.Input;
using MonitoringControls.Components.FilterForm;
using System.Windows.Media.Imaging;

namespace MonitoringControls.Components.MaintenanceViewer
{
    public partial class MaintenanceView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing collection for the grid. ParseData clears and refills it on each successful
        /// response, so rows from one query never mix with rows from another.
        /// </summary>
        public ObservableCollection<MaintenanceViewItem> gridItems = new ObservableCollection<MaintenanceViewItem>();
        ObservableCollection<String> streams = new ObservableCollection<String>();
        public Dictionary<String, String> streamInfo = new Dictionary<string, string>();

        /// <summary>
        /// Raised by the property setters below. The constructor sets DataContext to this control,
        /// so XAML bindings to these properties follow the changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public class MaintenanceViewGridEventArgs : EventArgs
        {
            public MaintenanceViewItem SelectedItem { get; set; }
        }
        public delegate void SelectionChangedHandler(object sender, MaintenanceViewGridEventArgs e);

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }


        #region Declarations
        /// <summary>
        /// Shown while a request is in flight. DoRequest sets it to Visible and ShowAsyncCompleted
        /// collapses it.
        /// </summary>
        private Visibility _loaderVisibility = Visibility.Collapsed;
        public Visibility LoaderVisibility
        {
            get { return _loaderVisibility; }
            set { _loaderVisibility = value; NotifyPropertyChanged("LoaderVisibility"); }
        }

        private Visibility _errorBoxVisibility = Visibility.Collapsed;
        public Visibility ErrorBoxVisibility
        {
            get { return _errorBoxVisibility; }
            set { _errorBoxVisibility = value; NotifyPropertyChanged("ErrorBoxVisibility"); }
        }

        /// <summary>
        /// Starts Visible so a placeholder shows until the first request. DoRequest and InitData
        /// collapse it, and nothing in this class shows it again.
        /// </summary>
        private Visibility _startBoxVisibility = Visibility.Visible;
        public Visibility StartBoxVisibility
        {
            get { return _startBoxVisibility; }
            set { _startBoxVisibility = value; NotifyPropertyChanged("StartBoxVisibility"); }
        }

        private String _errorBoxDescr = "";
        public String ErrorBoxDescr
        {
            get { return _errorBoxDescr; }
            set { _errorBoxDescr = value; NotifyPropertyChanged("ErrorBoxDescr"); }
        }

        private String _loadBoxDescr = "";
        public String LoadBoxDescr
        {
            get { return _loadBoxDescr; }
            set { _loadBoxDescr = value; NotifyPropertyChanged("LoadBoxDescr"); }
        }

        private void HideError()
        {
            ErrorBoxVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The text is set before the box is made visible, so the box never appears with the
        /// previous message.
        /// </summary>
        private void ShowError(String error)
        {
            ErrorBoxDescr = error;
            ErrorBoxVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Difference between the local UTC offset and the server time zone. The time zone picker
        /// handler recomputes it, and it is exposed read-only through TimeOffset.
        /// </summary>
        private TimeSpan timeOffset = new TimeSpan();
        public TimeSpan TimeOffset
        {
            get
            {
                return timeOffset;
            }
        }

        /// <summary>
        /// Suggestions offered by the feed type autocomplete box. The text the user picks becomes
        /// the last segment of the correlation id LIKE pattern in GetRequest.
        /// </summary>
        private List<String> FeedTypes = new List<string>()
        { 
            "WRHSPOSITION",
            "WRHSTRADE",
            "WRHSOPENLOT",
            "WRHSCLOSELOT",
            "WRHSCASHACTIVITY",
            "WRHSNAV",
            "WRHSPERFORMANCE",
            "WRHSPENDINGTRADES",
            "WRHSNAVMULTI",
            "WRHSGLDETAILPOSTING",
            "WRHSCSTDACTIVITY",
            "WRHSCSTDBALANCE",
            "WRHSBROKTRDQUOTE",
            "WRHSCASHFLOWPROJ",
            "WRHSSPDDELTALOG",
            "REFTRADEQUOTES",
            "CLIENT",
            "CLIENTCOMM",
            "ENTITYACCPERIODS",
            "ENTITYACCBASIS",
            "ENTITYMANAGERREL",
            "ENTITYBANKREL",
            "ENTITYCOMPOSITELIST",
            "ENTITYCOMPOSITE",
            "ENTITYMANAGER",
            "ENTITYXREF",
            "ENTITYLISTLIST",
            "ENTITYLIST",
            "ENTITY",
            "REFGIPSDISCLOSURE",
            "REFGIPSCOMPOSITE",
            "SMF",
            "GLACTIVITY",
            "ACCOUNTINGTRADE",
            "FINANCIALEVENT",
            "TRADEDCA",
            "GENCORPACTIONS",
            "VOLCAELECTION",
            "CODE",
            "CODETRAN",
            "CODEVAL",
            "RPTTIMESTAMPS",
            "EXCEPTIONDEF",
            "REFCALENDAR",
            "CALBUSINESSDATES",
            "REFCALENDARHOLIDAY",
            "SETTLEDCA",
            "SUBSCRIBEREEDEM",
            "DAILYYIELDMILLRATE",
            "CASHJOURNAL",
            "UNSETTLEDTRANSACTIONS",
            "ENTITYENTITLEMENTLIST",
            "FORWARDPOINTS",
            "REALIZEDGAINLOSS",
            "CONSEARNEDINCOME",
            "FACTOR",
            "DICTIONARY",
            "ACCRUEDINCOME",
            "YIELDCURVE",
            "INTRADAYNAV",
            "NAVFORNASDAQ",
            "GENISSUER",
            "ISSUERREL",
            "ISSUERROLE",
            "ISSUERORG",
            "ISSUERRATING",
            "GENISSUEANALYTIC",
            "ISSUEEXCHANGEPRICE",
            "ISSUEPRICE",
            "ISSUEFXRATE",
            "ISSUEFXPCRATE",
            "ISSUEVARRATE",
            "RATINGS",
            "REFTIMESERIES",
            "CASHPROJECTIONS",
            "DEMANDLIST",
            "XREF",
            "SCHEDULE",
            "SECURITYOVERRIDES",
            "RULECONTRACTCASH",
            "RULECCSETTLEMENT",
            "RULEEARNTHRU",
            "RULEBASISPROC",
            "RULEBUWITHHOLDING",
            "RULEMONTHENDDATE",
            "RULEAMORTSCHDL",
            "RULEACCOUNTING",
            "RULEPRIMCOSTBASIS"
        };
        #endregion

        /// <summary>
        /// Sets up the shared filter form for this view. Only the spoke SSID, delta-based UID and
        /// feed type inputs are left visible, and its buttons, expander and time zone picker are
        /// wired to this control's request and header logic.
        /// </summary>
        public MaintenanceView()
        {
            InitializeComponent();

            // Makes the Visibility and description properties bindable from the control's own
            // XAML.
            DataContext = this;

            dataGrid.ItemsSource = gridItems;
            // The filter form is shared with other views. Panels for date ranges, streams, task
            // status and ids that this query does not use are hidden.
            filterFormControl.onlyactive_chk.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.AutoRefreshPanel.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.StreamsPanel.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.FromDate.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.FromTime.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.ToDate.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.ToTime.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.busIdPanel.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.corIdPanel.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.procNamePanel.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.spokeSSIDPanel.Visibility = System.Windows.Visibility.Visible;
            filterFormControl.deltaBasedUIDPanel.Visibility = System.Windows.Visibility.Visible;
            filterFormControl.feedTypePanel.Visibility = System.Windows.Visibility.Visible;
            filterFormControl.streamCategory.Visibility = System.Windows.Visibility.Collapsed;

            // Refresh re-runs the query only. Apply goes through OnApply, which also rebuilds the
            // header text.
            filterFormControl.refreshBtn.Click += (sender, e) =>
            {
                DoRequest();
            };
            // Collapsing the expander rebuilds the one-line summary of the current filter values.
            filterFormControl.expander.Collapsed += (sender, e) =>
            {
                SetHeader();
            };
            filterFormControl.btnApply.Click += OnApply;
            filterFormControl.TaskStatusPanel.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.busIdPanel.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.corIdPanel.Visibility = System.Windows.Visibility.Collapsed;

            // Index 0 of the picker means local time, so timeOffset becomes local offset minus
            // server offset. Any other index sets it to zero. For example, local +02:00 and a
            // server value of "01:00" give one hour.
            filterFormControl.TimeZonePicker.SelectionChanged += (s, e) =>
            {
                ComboBox cb = s as ComboBox;
                if (cb == null) return;
                try
                {
                    TimeSpan curOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                    // A serverTimeZone that TimeSpan.Parse rejects throws. The empty catch below
                    // then keeps the previous timeOffset.
                    var sTimeZone = TimeSpan.Parse(ZenraRel.serverTimeZone);

                    if (cb.SelectedIndex == 0)
                    {
                        timeOffset = new TimeSpan(curOffset.Hours - sTimeZone.Hours, curOffset.Minutes - sTimeZone.Minutes, 0);
                    }
                    else
                    {
                        timeOffset = new TimeSpan();
                    }
                }
                catch
                { }
            };

            // With a threshold of 1, suggestions appear after a single typed character. The box is
            // cleared first so its entries are exactly the FeedTypes list.
            filterFormControl.feedTypeBox.Threshold = 1;
            filterFormControl.feedTypeBox.ClearItems();
            foreach (var item in FeedTypes)
            {
                filterFormControl.feedTypeBox.AddItem(new AutoCompleteEntry(item, new string[0]));
            }

            dataGrid.ItemsSource = gridItems;
        }

        /// <summary>
        /// Guards InitData so its first-load work runs once, however many times it is called.
        /// </summary>
        bool onStart = false;
        /// <summary>
        /// Makes DoRequest send the instance-name query only on its first call, whether that call
        /// comes from InitData, Refresh or the refresh button.
        /// </summary>
        bool isFirstTime = true;
        /// <summary>
        /// Runs the query and rebuilds the header. The header shows the filter values at call time,
        /// not when the response arrives.
        /// </summary>
        public void Refresh()
        {
            DoRequest();
            SetHeader();
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// First-load entry point. Later calls do nothing, so callers can invoke it on every
        /// activation.
        /// </summary>
        public void InitData()
        {
            if (!onStart)
            {
                onStart = true;
                DoRequest();
                StartBoxVisibility = System.Windows.Visibility.Collapsed;
                SetHeader();
            }
        }

        #region Requests
        /// <summary>
        /// Builds the XML request that carries the same correlation id query for two database
        /// drivers. Both IMPL elements embed the identical LIKE condition derived from the three
        /// filter boxes.
        /// </summary>
        internal string GetRequest()
        {
            string condition = "";
            string deltaBsedUID = filterFormControl.deltaBsedUIDBox.Text;
            string spokeSSID = filterFormControl.spokeSSIDBox.Text;
            string feedType = filterFormControl.feedTypeBox.Text;
            // Asterisks are dropped because % is the wildcard here. Single quotes are doubled so
            // they stay inside the SQL string literal.
            deltaBsedUID = deltaBsedUID.Replace("*", "").Replace("'", "''");
            spokeSSID = spokeSSID.Replace("*", "").Replace("'", "''");
            feedType = feedType.Replace("*", "").Replace("'", "''");
            // Pattern segments are added only for non-empty inputs. Spoke SSID "ABC" and feed type
            // "NAV" with an empty UID give " LIKE 'GWDELTA%ABC%NAV%'". All three empty give " LIKE
            // 'GWDELTA%'". UID "X" alone gives " LIKE 'GWDELTA%X%'".
            condition = " LIKE 'GWDELTA" + (string.IsNullOrEmpty(spokeSSID) ? "%" : "%" + spokeSSID + "%") + (string.IsNullOrEmpty(deltaBsedUID) ? "" : deltaBsedUID + "%") + (string.IsNullOrEmpty(feedType) ? "'" : feedType + "%'");
            // The pattern goes into XML element text, so XML special characters are escaped. The
            // quotes around the literal become &apos; here and are restored when the request XML
            // is read.
            condition = System.Security.SecurityElement.Escape(condition);

            // The percent signs are rewritten after XML escaping, depending on the box version
            // prefix. For "15", 'GWDELTA%' becomes 'GWDELTA%25'. For "13", it becomes
            // 'GWDELTA%2525'. Any other or empty version leaves them as they are.
            if (!string.IsNullOrEmpty(ZenraRel.boxVersion) && ZenraRel.boxVersion.StartsWith("15"))
            {
                condition = condition.Replace("%", "%25");
            }
            else if (!string.IsNullOrEmpty(ZenraRel.boxVersion) && ZenraRel.boxVersion.StartsWith("13"))
            {
                condition = condition.Replace("%", "%2525");
            }

            // Each IMPL selects one row per request parameter, joined across the queue, request
            // definition and parameter tables. ParseData later regroups these rows per correlation
            // id.
            string _req = @"<?xml version=""1.0"" encoding=""UTF-8""?><EagleDBMLRequest version=""2""><EVENT><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><IMPL DRIVER=""OCI"" SQLTYPE=""SQL"">SELECT "
                                  + @" t.correlation_id as CORRELATION_ID, t.INSTANCE as INSTANCE, p.PARAMETER_NAME as PARAMETER_NAME, p.PARAMETER_VALUE as PARAMETER_VALUE FROM"
                                  + @" PACE_MASTERDBO.ORCH_QUEUE o, PACE_MASTERDBO.ORCH_REQUEST_DEF t,PACE_MASTERDBO.ORCH_REQUEST_PARAMS p WHERE o.orch_req_def_instance=t.instance AND p.orch_instance=t.instance"
                                  + @" AND  t.correlation_id " + condition + @"</IMPL>"
                                  + @"<IMPL DRIVER=""OLEDB"" SQLTYPE=""SQL"">SELECT "
                                  + @" t.correlation_id as CORRELATION_ID, t.INSTANCE as INSTANCE,  p.PARAMETER_NAME as PARAMETER_NAME, p.PARAMETER_VALUE as PARAMETER_VALUE FROM"
                                  + @" PACE_MASTER.DBO.ORCH_QUEUE o, PACE_MASTER.DBO.ORCH_REQUEST_DEF t,PACE_MASTER.DBO.ORCH_REQUEST_PARAMS p WHERE o.orch_req_def_instance=t.instance AND p.orch_instance=t.instance"
                                  + @" AND  t.correlation_id " + condition + @"</IMPL>"
                                  + @"<INPUT_PAR></INPUT_PAR><RESULT_PAR></RESULT_PAR></EVENT><REQUEST><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><INPUT_PAR></INPUT_PAR></REQUEST></EagleDBMLRequest>";
                              
            return _req;
        }

        /// <summary>
        /// Asks the database for its instance name, with one statement per driver.
        /// ShowAsyncCompletedSpokeSSID reads the first INSTANCE element of the answer.
        /// </summary>
        internal string GetSpokeSSIDRequest()
        {
            string _req = @"<?xml version=""1.0"" encoding=""UTF-8""?><EagleDBMLRequest version=""2""><EVENT><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><IMPL DRIVER=""OCI"" SQLTYPE=""SQL"">SELECT "
                                  + @" INSTANCE FROM v$thread</IMPL>"
                                  + @"<IMPL DRIVER=""OLEDB"" SQLTYPE=""SQL"">SELECT "
                                  + @" @@SERVICENAME as INSTANCE</IMPL>"
                                  + @"<INPUT_PAR></INPUT_PAR><RESULT_PAR></RESULT_PAR></EVENT><REQUEST><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><INPUT_PAR></INPUT_PAR></REQUEST></EagleDBMLRequest>";

            return _req;
        }

        #endregion

        #region Events
        /// <summary>
        /// Clears the lookup text box held in a Border beside the clicked image in the same
        /// DockPanel. It stops at the first Border that has no child.
        /// </summary>
        private void ClearFilterImg_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DockPanel dp = (sender as Image).Parent as DockPanel;
            UIElementCollection childs = dp.Children;
            if (childs == null) return;
            foreach (var item in childs)
            {
                if (item is Border)
                {
                    Border b = item as Border;
                    if (b.Child == null) return;
                    (b.Child as LookUpTextBox).Text = "";
                }
            }
        }

        #endregion

        #region Actions
        /// <summary>
        /// Rebuilds the filter summary shown in the collapsed form header. It reads the three
        /// filter boxes, the selected time zone label and the form's timer time formatted as
        /// yyyy-MM-dd HH:mm.
        /// </summary>
        void SetHeader()
        {
            FilterFormControl ffc = filterFormControl;
            string tmpStr = "";
            tmpStr += " DeltaBasedUID='" + filterFormControl.deltaBsedUIDBox.Text + "';";
            tmpStr += " FeedType='" + ffc.feedTypeBox.Text + "';";
            tmpStr += " Spoke SID='" + ffc.spokeSSIDBox.Text + "';";
            tmpStr += "    ShowTimeAs='" + filterFormControl.TimeZonePicker.SelectionBoxItem.ToString() + "';";
            tmpStr += " ServerTime='" + filterFormControl.timer_dateTime.ToString("yyyy-MM-dd HH:mm") + "';";
            ffc.headerText.Text = tmpStr;
        }
        #endregion
      
        #region Async requests
        /// <summary>
        /// Resets the UI to a loading state before sending. The loader stays visible until
        /// ShowAsyncCompleted runs.
        /// </summary>
        public void DoRequest()
        {
            if (StartBoxVisibility == System.Windows.Visibility.Visible)
                StartBoxVisibility = System.Windows.Visibility.Collapsed;
            HideError();
            LoaderVisibility = System.Windows.Visibility.Visible;
            Action<WSWelriLorAnsw, String> cb = ShowAsyncCompleted;
            String _request = GetRequest();
            // Stores the exact request text so that ShowAsyncCompleted can drop responses whose
            // path does not match the latest request.
            _lastRequest = _request;
            LoadBoxDescr = "Getting maintance info";
            WSWelriLor.WSSendDBRequestAsync(_request, cb, "");
            // The instance-name query has its own callback and needs no staleness check, so it is
            // sent once, independently of the main query.
            if (isFirstTime)
            {
                Action<WSWelriLorAnsw, String> cb2 = ShowAsyncCompletedSpokeSSID;
                String spid = GetSpokeSSIDRequest();
                WSWelriLor.WSSendDBRequestAsync(spid, cb2, "");
                isFirstTime = false;
            }
        }

        /// <summary>
        /// A negative answer leaves the hint panel hidden. A positive one shows the panel even when
        /// the answer holds no INSTANCE element.
        /// </summary>
        private void ShowAsyncCompletedSpokeSSID(WSWelriLorAnsw res, String path)
        {
            if (res.isNegative)
            {
                // do nothing
            }
            else
            {
                filterFormControl.SpokeSIDHintPanel.Visibility = System.Windows.Visibility.Visible;
                // Parse errors here are not caught in this method, unlike in ShowAsyncCompleted.
                XDocument doc = XDocument.Parse(res.message);
                XElement spid = doc.Descendants("INSTANCE").FirstOrDefault();
                if (spid != null)
                {
                    // Upper-cased so the hint reads the way users would type the spoke SSID into
                    // the pattern.
                    filterFormControl.SpokeSIDHintBox.Text = spid.Value.ToUpper();
                    SetHeader();
                }
            }
        }

        private String _lastRequest = "";
        /// <summary>
        /// Completion handler for the main query. It hands the result XML to ParseData and reports
        /// failures without leaving the loader on screen.
        /// </summary>
        private void ShowAsyncCompleted(WSWelriLorAnsw res, String path)
        {
            // The error box and loader are reset before the staleness check, so every response
            // collapses the loader, including one that is then dropped.
            HideError();
            LoaderVisibility = Visibility.Collapsed;

            // A path different from the stored request text ends processing here, so the grid
            // keeps its current rows.
            if (path != _lastRequest) return;
            if (res.isNegative)
            {
                ShowError(res.message);
            }
            else
            {
                try
                {
                    var msg = res.message;
                    ParseData(msg);
                    SetHeader();
                }
                catch (Exception e)
                {
                    Utils.ReportException(e, null);
                }
            }
        }

        /// <summary>
        /// Turns the result XML into one grid item per correlation id. Empty input returns before
        /// the grid is cleared, so the previous rows stay.
        /// </summary>
        private void ParseData(String data)
        {
            try
            {
                if (String.IsNullOrEmpty(data))
                {
                    return;
                };

                // Clearing happens before parsing. If the XML is malformed, the outer catch
                // reports it and the grid is left empty.
                gridItems.Clear();
                XDocument doc = XDocument.Parse(data);
                System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"(?:""(?<text>[^""]*)"")|(?:'(?<text>[^']*)')", System.Text.RegularExpressions.RegexOptions.None);
                var tasks = doc.Root.Descendants("row");

                // Each correlation id groups all of its parameter rows, one row per PARAMETER_NAME
                // and PARAMETER_VALUE pair.
                var groups = doc.Root.Descendants("row")
                    .GroupBy(x => (String)x.Element("CORRELATION_ID"))
                    .ToList();

                foreach (var group in groups)
                {
                    MaintenanceViewItem vi = new MaintenanceViewItem();
                    var corId = group.Key;
                    vi.correlation_id = corId;
                    // Display name is the correlation id with "GWDELTA_" removed. For example,
                    // "GWDELTA_AB_NAV" shows as "AB_NAV".
                    vi.name = corId.Replace("GWDELTA_", "");
                    foreach (var item in group)
                    {
                        try
                        {
                            var parameterName = item.Descendants("PARAMETER_NAME").FirstOrDefault();
                            var parameterValue = item.Descendants("PARAMETER_VALUE").FirstOrDefault();
                            var instance = item.Descendants("INSTANCE").FirstOrDefault();
                            // Every row carries INSTANCE, and the last row read in the group sets
                            // the value that is kept.
                            if (instance != null)
                            {
                                vi.instance = instance.Value;
                            }
                            // Parameters ending in _NEXT are skipped entirely. Only LAST_RUN_DATE
                            // and names ending in _INSTANCE are kept.
                            if (parameterName.Value.EndsWith("_NEXT"))
                            {
                                continue;
                            }
                            if (parameterName.Value.Equals("LAST_RUN_DATE"))
                            {
                                vi.last_run_date = parameterValue.Value;
                            }
                            else if (parameterName.Value.EndsWith("_INSTANCE"))
                            {
                                if (parameterName != null && parameterValue != null)
                                {
                                    // A repeated _INSTANCE name makes Add throw. The surrounding
                                    // catch then drops just that row.
                                    vi.WInstances.Add(parameterName.Value, parameterValue.Value);
                                }
                            }
                        }
                        catch { }
                    }
                    // Groups whose rows gave no INSTANCE value are left out of the grid.
                    if(!string.IsNullOrEmpty(vi.instance))
                    gridItems.Add(vi);
                }
                // Sorts by correlation_id ascending, then refreshes so the new order and items are
                // drawn.
                dataGrid.Sort(new System.ComponentModel.SortDescription("correlation_id", System.ComponentModel.ListSortDirection.Ascending));
                dataGrid.Items.Refresh();
            }
            catch (Exception e)
            {
                Utils.ReportException(e, null);
            }
        }

        #endregion

        /// <summary>
        /// Builds a row-specific context menu at right-click time. The menu is cleared first, so a
        /// click outside any row shows no menu.
        /// </summary>
        private void DataGrid_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            dataGrid.ContextMenu = null;
            int _currentRowIndex = -1;
            ListViewItem lvItem = null;
            try
            {
                // Reaches the scroll content presenter through the grid's template: its first
                // child Border, then that Border's ScrollViewer. A different template makes these
                // casts throw, and the catch leaves no menu.
                var scroll = (ScrollViewer)VisualTreeHelper.GetChild(((Border)VisualTreeHelper.GetChild(dataGrid, 0)), 0);
                var scrollContentPresenter = (ScrollContentPresenter)scroll.Template.FindName("PART_ScrollContentPresenter", scroll);
                Point p = e.GetPosition(scrollContentPresenter);

                for (int i = 0; i < dataGrid.Items.Count; i++)
                {
                    // Only rows that have a generated container are tested. Rows with no container
                    // give null and are skipped.
                    lvItem = dataGrid.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (lvItem != null)
                    {
                        // The row hit is the first container whose layout slot contains the click
                        // point, measured relative to the content presenter.
                        if (LayoutInformation.GetLayoutSlot(lvItem).Contains(p))
                        {
                            _currentRowIndex = i;
                            break;
                        }
                    }
                }
                if (_currentRowIndex != -1)
                {
                    if (lvItem != null)
                    {
                        // Both menu items carry the row item in Tag, so the click handlers know
                        // which row to update.
                        MaintenanceViewItem vi = lvItem.Content as MaintenanceViewItem;
                        ContextMenu cm = new ContextMenu();
                        MenuItem mi = new MenuItem()
                        {
                            Header = "Update Last Run Date...",
                            Tag = vi,
                            Icon = new Image
                            {
                                Source = new BitmapImage(new Uri("/MonitoringControls;component/Icons/Reset_32.png", UriKind.Relative))
                            }
                        };
                        mi.Click += SetLastRunDateMItem_Click;
                        cm.Items.Add(mi);
                        mi = new MenuItem()
                        {
                            Header = "Update Instance...",
                            Tag = vi,
                            Icon = new Image
                            {
                                Source = new BitmapImage(new Uri("/MonitoringControls;component/Icons/UpdateDatabase_32.png", UriKind.Relative))
                            }
                        };
                        mi.Click += SetInstanceMItem_Click;
                        cm.Items.Add(mi);
                        dataGrid.ContextMenu = cm;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The handler removes itself before refreshing so that the closed window keeps no
        /// reference back to this view. The refresh then reloads the grid to show the new value.
        /// </summary>
        void Um_Closed(object sender, EventArgs e)
        {
            Window w = sender as Window;
            w.Closed -= Um_Closed;
            this.Refresh();
        }

        /// <summary>
        /// Opens the last-run-date dialog for the row item stored in the menu item's Tag, sized and
        /// centred on the active window.
        /// </summary>
        private void SetLastRunDateMItem_Click(object sender, RoutedEventArgs e)
        {
            // Access is refused only when a supported user manager returns "NO" for the flag. Any
            // other value, or no user manager, lets the action proceed.
            if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported
                && ZenraRel.IWSUserManager["IWS_ALLOW_UPDATE_LAST_DATETIME"] == "NO")
            {
                Utils.ReportException("User " + ZenraRel.GetUser(null) + " has no permissions to Update Last DateTime. Please contact your System Administrator.", null);
                return;
            }
            var mi = sender as MenuItem;
            var vi = mi.Tag as MaintenanceViewItem;
            // The dialog receives the row's instance and last run date from ParseData.
            MaintanceUpdateControl uv = new MaintanceUpdateControl(vi.instance, vi.last_run_date, 3);
            uv.Owner = Utils.ActiveWindow;
            uv.Height = 180;
            uv.Width = 420;
            uv.Icon = (mi.Icon as Image).Source;
            uv.Title = "Update Last Run Date...";
            uv.ResizeMode = ResizeMode.NoResize;
            uv.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Subscribed before ShowDialog, which blocks until the dialog closes. Um_Closed
                // then refreshes the grid.
                uv.Closed += Um_Closed;
            uv.ShowDialog();
        }

        /// <summary>
        /// Opens the instance editor with the whole row item, under the same permission rule as the
        /// last-run-date action but with its own flag.
        /// </summary>
        private void SetInstanceMItem_Click(object sender, RoutedEventArgs e)
        {
            if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported
                && ZenraRel.IWSUserManager["IWS_ALLOW_UPDATE_INSTANCE"] == "NO")
            {
                Utils.ReportException("User " + ZenraRel.GetUser(null) + " has no permissions to Update Instance. Please contact your System Administrator.", null);
                return;
            }
            var mi = sender as MenuItem;
            var vi = mi.Tag as MaintenanceViewItem;
            MaintenanceInstanceUpdate mu = new MaintenanceInstanceUpdate(vi);
            mu.Owner = Utils.ActiveWindow;
            mu.Height = 300;
            mu.Width = 500;
            mu.Icon = (mi.Icon as Image).Source;
            mu.Title = "Update Instance...";
            mu.ResizeMode = ResizeMode.NoResize;
            mu.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            mu.ShowDialog();
        }

        /// <summary>
        /// Opens the insert dialog, which takes no row item, under the same permission rule with
        /// the insert flag. The icon is loaded from an absolute pack URI instead of the menu item's
        /// image.
        /// </summary>
        private void InsertLastdateTime_Click(object sender, RoutedEventArgs e)
        {
            if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported
                && ZenraRel.IWSUserManager["IWS_ALLOW_INSERT_LAST_DATETIME"] == "NO")
            {
                Utils.ReportException("User " + ZenraRel.GetUser(null) + " has no permissions to Insert Last DateTime. Please contact your System Administrator.", null);
                return;
            }
            MaintenanceInsertLastDateTimeView uv = new MaintenanceInsertLastDateTimeView();
            uv.Owner = Utils.ActiveWindow;
            uv.Height = 180;
            uv.Width = 400;
            uv.Icon = new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/load_32.png", UriKind.RelativeOrAbsolute));
            uv.ResizeMode = ResizeMode.NoResize;
            uv.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            uv.ShowDialog();
        }
    }
}
