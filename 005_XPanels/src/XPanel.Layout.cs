/*
 * Builds the panel's whole visual tree in code and holds the static paths, the feed-name map and
 * the caches that every panel shares. The top row is a header with the caption and the export
 * progress controls. Below it, a work area holds the spreadsheet with a waiting overlay drawn over
 * it, then a splitter, then a collapsible area with the extension tabs and the Extensions, DB and
 * Profiles tabs. Popup windows requested through the window interface are added to the same root
 * grid. A right-click on the spreadsheet builds a fresh menu for Excel export and for expanding or
 * collapsing models. The export runs on a worker task, and the progress helpers push their changes
 * back onto the UI thread through the dispatcher.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using XPanels.Controls;
using System.Threading.Tasks;
using TaskDialogInterop;
using XSpreadSheet.Tests;
using System.Diagnostics;
using XSpreadSheet.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using XPanels.Controls.ExcelArea;
using XPanels.Controls.TabControl;
using System.IO.Compression;
using System.Xml.Linq;
using log4net;
using System.Windows.Threading;
using System.Text.RegularExpressions;

namespace XPanels
{
    public partial class XPanel : UserControl, SolmeNex.Core.IWindowCanPopupGlobalChildWindow
    {
        public static readonly String PATH_TO_EXT_SAVE = "/eis/xpanels/";

        public static readonly String PATH_TO_EXT_FILE_1_0 = "welrilor/schema/welrilor-custom.xsd";

        public static readonly String PATH_TO_EXT_FILE_1_1 = "welrilor/extension/welrilor-custom.xsd";

        public static readonly String PATH_TO_EXT_FILE_1_2 = "welrilor/schema/welrilor-custom-2-0.xsd";
        public static readonly String PATH_TO_EXT_BASE_FILE_1_2 = "welrilor/schema/welrilor-extension-2-0.xsd";
        public static readonly String PATH_TO_EXT_BASE_FILE_1_1 = "welrilor/extension/welrilor-ext-2-0.xsd";
        public static readonly String PATH_TO_MAIN_FILE = "welrilor/schema/welrilor-main-2-0.xsd";
        /// <summary>
        /// GetAllExtensionsForAllPanels_ExtensionFolder lists this folder and builds each file path
        /// by plain concatenation with a listed entry, so the trailing slash is what separates
        /// folder and file name.
        /// </summary>
        public static readonly String PATH_TO_BOX_EXT = "../../dynamic/welrilor/extension/";
        public static readonly String PATH_TO_PANEL_SAVE_WAREHOUSE = "welrilor/extension/";

        /// <summary>
        /// WConfigData appends "version.txt" directly to this path to read the profile version, so
        /// it must keep its trailing slash.
        /// </summary>
        public static readonly String PATH_TO_PROFILE = "../../dynamic/msgcenter/profile/extracts/";

        public static readonly String PATH_TO_INCLUDE = "customer/extensions/";

        /// <summary>
        /// Maps the display name of a feed to its extract type code. It is static, so every panel
        /// shares it. Lookups go by display name, and two display names may share one code, so do
        /// not invert this map without handling repeated values.
        /// </summary>
        public static Dictionary<string, string> NameFeedTypes = new Dictionary<string, string>
        {
            { "Generic Entity", "ENTITYEXTRACT" },
            { "Entities In List", "ENTITYLISTLISTEXTRACT" },
            { "Entity Accounting Basis", "ENTITYACCBASISEXTRACT" },
            { "Entity Accounting Periods", "ENTITYACCPERIODSEXTRACT" },
            { "Entity Bank Relationship", "ENTITYBANKRELEXTRACT" },
            { "Entity Manager", "ENTITYMANAGEREXTRACT" },
            { "Entity Manager Relationship", "ENTITYMANAGERRELEXTRACT" },
            { "Accounting Rule", "RULEACCOUNTINGEXTRACT" },
            { "Amortization Schedule Rule", "RULEAMORTSCHDLEXTRACT" },
            { "Backup Withholding Rule", "RULEBUWITHHOLDINGEXTRACT" },
            { "Basis Processing Rule", "RULEBASISPROCEXTRACT" },
            { "Contract Cash Rule", "RULECONTRACTCASHEXTRACT" },
            { "Contractual Cash Settlement Rule", "RULECCSETTLEMENTEXTRACT" },
            { "Earn Thru Rule", "RULEEARNTHRUEXTRACT" },
            { "Month End Date Rule", "RULEMONTHENDDATEEXTRACT" },
            { "Primary Mixed Cost Basis Rule", "RULEPRIMCOSTBASISEXTRACT" },
            { "Generic SMF", "SMFEXTRACT" },
            { "SMF Identifiers", "XREFEXTRACT" },
            { "Schedule", "SCHEDULEEXTRACT" },
            { "Run Time Stamps", "RPTTIMESTAMPS" },
            { "Code Translation", "CODETRANEXTRACT" },
            { "Code Value", "CODEVALEXTRACT" },
            { "Code Category", "CODEEXTRACT" },
            { "Exchange Price", "ISSUEEXCHANGEPRICEEXTRACT" },
            { "Issue Price", "ISSUEPRICEEXTRACT" },
            { "Issue Fx Rate", "ISSUEFXRATEEXTRACT" },
            { "Issue Variable Rate", "ISSUEVARRATEEXTRACT" },
            { "Generic Issue Analytic", "GENISSUEANALYTICEXTRACT" },
            { "Issue Fx Pc Rate", "ISSUEFXPCRATEEXTRACT" },
            { "Issuer Relationship", "ISSUERRELEXTRACT" },
            { "Issuer Role", "ISSUERROLEEXTRACT" },
            { "Issuer Organization", "ISSUERORGEXTRACT" },
            { "Issuer Rating", "ISSUERRATINGEXTRACT" },
            { "Issuer", "GENISSUEREXTRACT" },
            { "Calendar", "REFCALENDAREXTRACT" },
            { "Calendar Holiday", "REFCALENDARHOLIDAYEXTRACT" },
            { "Calendar Business Dates", "CALBUSINESSDATESEXTRACT" },
            { "GIPS Composite", "REFGIPSCOMPOSITEEXTRACT" },
            { "Time Series\t", "REFTIMESERIESEXTRACT" },
            { "Error Definition", "EXCEPTIONDEFEXTRACT" },
            { "Benchmark Assignment", "BENCHMARKASSIGNMENT" },
            { "Voluntary CA Election", "VOLCAELECTIONEXTRACT" },
            { "Yield Curve", "YIELDCURVEEXTRACT" },
            { "Client", "CLIENTEXTRACT" },
            { "Rating", "RATINGSEXTRACT" },
            { "Client Communication", "CLIENTCOMMEXTRACT" },
            { "Warehouse Cash Activity", "WRHSCASHACTIVITYEXTRACT" },
            { "Warehouse Performance", "WRHSPERFORMANCEEXTRACT" },
            { "Warehouse Close Lot", "WRHSCLOSELOTEXTRACT" },
            { "Warehouse Position", "WRHSPOSITIONEXTRACT" },
            { "Warehouse Open Lot", "WRHSOPENLOTEXTRACT" },
            { "Warehouse Trade", "WRHSTRADEEXTRACT" },
            { "Warehouse NAV", "WRHSNAVEXTRACT" },
            { "Cash Projections", "CASHPROJECTIONSEXTRACT" },
            { "Traded Cash Activity", "TRADEDCAEXTRACT" },
            { "Custody Restriction Activity", "WRHSCSTDACTIVITYEXTRACT" },
            { "Custody Restriction Balance", "WRHSCSTDBALANCEEXTRACT" },
            { "Warehouse Broker Trade Quote", "WRHSBROKTRDQUOTEEXTRACT" },
            { "Warehouse GL Balances", "WRHSGLDETAILPOSTINGEXTRACT" },
            { "Warehouse NAV Multi", "WRHSNAVMULTIEXTRACT" },
            { "Warehouse Pending Trade", "WRHSPENDINGTRADESEXTRACT" },
            { "Warehouse NAV Month End", "WRHSNAVMONTHENDEXTRACT" },
            { "Entity Xref", "ENTITYXREFEXTRACT" },
            { "Entity Peer Group Ranking", "ENTITYPEERGROUPRANKINGEXTRACT" },
            { "Consolidated Earned Income", "CONSEARNEDINCOMEEXTRACT" },
            { "Time Series", "REFTIMESERIESEXTRACT" },
            { "GIPS Disclosures", "REFGIPSDISCLOSUREEXTRACT" },
            { "Composite Entity List", "ENTITYCOMPOSITELISTEXTRACT" },
            { "Generic CA", "GENCORPACTIONSEXTRACT" },
            { "General Ledger Activity", "GLACTIVITYEXTRACT" },
            { "Settled Cash Activity", "SETTLEDCAEXTRACT" },
            { "Subscribe Redeem", "SUBSCRIBEREEDEMEXTRACT" },
            { "Daily Yield Mill Rate", "DAILYYIELDMILLRATEEXTRACT" },
            { "Accounting Cash Journal", "CASHJOURNALEXTRACT" },
            { "Unsettled Transactions", "UNSETTLEDTRANSACTIONSEXTRACT" },
            { "Realized Gain Loss", "REALIZEDGAINLOSSEXTRACT" },
            { "Distribution Activity", "DISTRIBUTIONACTEXTRACT" },
            { "Working Trial Balance", "WORKINGTRIALBALANCEEXTRACT" },
            { "Unapproved Variation Margin", "UNAPPROVEDVARMARGINEXTRACT" },
            { "Accounting Intraday NAV", "INTRADAYNAVEXTRACT" },
            { "Accounting NAV for NASDAQ", "NAVFORNASDAQEXTRACT" }
        };

        /// <summary>
        /// Same file name as the last segment of PATH_TO_EXT_FILE_1_0 and PATH_TO_EXT_FILE_1_1.
        /// </summary>
        public static readonly String OLD_EXTENSION_FILENAME = "welrilor-custom.xsd";

        /// <summary>
        /// Static fields are shared by every XPanel instance in the process, not kept per panel.
        /// </summary>
        private static bool IsSchemaFixed = false;

        private static Dictionary<string, List<string>> _extensionList = null;

        /// <summary>
        /// Profile cache shared by all panels.
        /// </summary>
        private static Dictionary<string, string> cacheProfileList = new Dictionary<string, string>();

        /// <summary>
        /// The _contentLoaded guard makes repeated calls do nothing. Every control field used
        /// elsewhere (panelName, prgRing, prgBlock, shadow, extensionList, tabControl, splitExt) is
        /// created here, so this must run before setPanel or the waiting-block methods touch them.
        /// The shadow overlay is added to the same grid cell as the spreadsheet but after it, which
        /// puts it on top and lets it cover the sheet while waiting. The lower area sits in the
        /// splitExt row, which tc_SelectionChanged shows only while the extension tabs have items.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded) return;
            _contentLoaded = true;

            MainGrid = new Grid();
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
            panelName = new TextBlock { Margin = new Thickness(5) };
            pbForExportProgress = new ProgressBar { Width = 150, Height = 16, Visibility = Visibility.Hidden };
            textProgress = new TextBlock { Margin = new Thickness(5), Visibility = Visibility.Hidden };
            header.Children.Add(panelName);
            header.Children.Add(pbForExportProgress);
            header.Children.Add(textProgress);
            NeedFix = new Border { Visibility = Visibility.Collapsed };
            header.Children.Add(NeedFix);
            MainGrid.Children.Add(header);

            Grid workArea = new Grid();
            Grid.SetRow(workArea, 1);
            splitExt = new CollapsibleRowDefinition();
            workArea.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            workArea.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            workArea.RowDefinitions.Add(splitExt);
            MainGrid.Children.Add(workArea);

            spreadSheet = new XSpreadSheet.XSpreadSheetCtrl();
            spreadSheet.PreviewMouseRightButtonUp += spreadSheet_PreviewMouseRightButtonUp;
            workArea.Children.Add(spreadSheet);

            prgRing = new RingProgressBar { Visibility = Visibility.Hidden };
            prgBlock = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Visibility = Visibility.Hidden };
            StackPanel waitingBlock = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            waitingBlock.Children.Add(prgRing);
            waitingBlock.Children.Add(prgBlock);
            shadow = new Border { Child = waitingBlock };
            workArea.Children.Add(shadow);

            grSplitter = new GridSplitter
            {
                Height = 5,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ResizeDirection = GridResizeDirection.Rows
            };
            Grid.SetRow(grSplitter, 1);
            workArea.Children.Add(grSplitter);

            extendedGridDecorator = new CollapsibleDecorator();
            Grid.SetRow(extendedGridDecorator, 2);
            workArea.Children.Add(extendedGridDecorator);

            Grid extendedGrid = new Grid();
            extendedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            extendedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            extendedGridDecorator.Child = extendedGrid;

            tabControl = new IDETabs();
            extendedGrid.Children.Add(tabControl);

            tabs_1 = new TabControl();
            Grid.SetColumn(tabs_1, 1);
            extendedGrid.Children.Add(tabs_1);

            Ext = new TabItem { Header = "Extensions" };
            DockPanel extPanel = new DockPanel();
            StackPanel extButtons = new StackPanel { Orientation = Orientation.Horizontal };
            DockPanel.SetDock(extButtons, Dock.Top);
            Button addExtension = new Button { Content = "Add", Margin = new Thickness(2) };
            addExtension.Click += b_addExtension_click;
            Button refreshExtension = new Button { Content = "Refresh", Margin = new Thickness(2) };
            refreshExtension.Click += b_refreshExtension_click;
            extButtons.Children.Add(addExtension);
            extButtons.Children.Add(refreshExtension);
            extPanel.Children.Add(extButtons);
            extensionList = new StackPanel();
            extPanel.Children.Add(new ScrollViewer { Content = extensionList });
            Ext.Content = extPanel;
            tabs_1.Items.Add(Ext);

            DB = new TabItem { Header = "DB" };
            Grid dbGrid = new Grid();
            dbGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dbGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dBListTables1 = new DBListTables();
            dbGrid.Children.Add(dBListTables1);
            tb_extPreview = new TextBox
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            Grid.SetColumn(tb_extPreview, 1);
            dbGrid.Children.Add(tb_extPreview);
            DB.Content = dbGrid;
            tabs_1.Items.Add(DB);

            Prof = new TabItem { Header = "Profiles" };
            DockPanel profPanel = new DockPanel();
            StackPanel profButtons = new StackPanel { Orientation = Orientation.Horizontal };
            DockPanel.SetDock(profButtons, Dock.Top);
            Button setNameToProfile = new Button { Content = "Set name", Margin = new Thickness(2) };
            setNameToProfile.Click += b_setNameToProfile_click;
            Button refreshProfile = new Button { Content = "Refresh", Margin = new Thickness(2) };
            refreshProfile.Click += b_refreshProfile_click;
            profButtons.Children.Add(setNameToProfile);
            profButtons.Children.Add(refreshProfile);
            profPanel.Children.Add(profButtons);
            profilesList = new StackPanel();
            profPanel.Children.Add(new ScrollViewer { Content = profilesList });
            Prof.Content = profPanel;
            tabs_1.Items.Add(Prof);

            Content = MainGrid;
        }

        private void twRed_OnFinish(object sender, RoutedEventArgs e)
        {
            // The finished dialog passes the profile name as the sender, not as event data.
            string profileName = sender as string;

            // The child window closes before validation, so it closes even when the name is
            // rejected.
            ParentControl.subWindow.Close();

            // A null or empty name leaves the header and the saved panel unchanged.
            if (String.IsNullOrEmpty(profileName)) return;

            // All spaces are removed, so "My Profile" is saved as "MyProfile".
            profileName = profileName.Replace(" ", "");

            // Names with fewer than two characters after space removal are ignored without any
            // message.
            if (profileName.Length < 2) return;

            // The header is rebuilt from scratch. For example, an entered "My Profile" ends as
            // "Profile name : MyProfile" before the save starts.
            panelName.Text = "Profile name";
            panelName.Text += " : " + profileName;

            // Saving runs only after the header shows the new name.
            SaveSelectedPanel(null, false);
        }

        /// <summary>
        /// Handle popup window requests - required by IWindowCanPopupGlobalChildWindow interface
        /// </summary>
        public bool AddPopupChildWindow(SolmeNex.Core.PopupChildWindow popChildWnd)
        {
            // No grid row is set here, so the child's own attached Grid properties place it, and
            // with none it lands in row 0. Being added last, it is drawn above the existing
            // children. The result is always true.
            MainGrid.Children.Add(popChildWnd);

            return true;
        }

        public bool AddCustomPopupWindow(UIElement popupCustomPopupWnd)
        {
            // Same placement rule as AddPopupChildWindow, and it also always reports success.
            MainGrid.Children.Add(popupCustomPopupWnd);

            return true;
        }

        public String GetWindowUID()
        {
            // FrameworkElement.Name is an empty string unless a name has been assigned to this
            // panel.
            return Name;
        }

        public double GetActualWidth()
        {
            // ActualWidth and ActualHeight stay 0 until WPF has laid the control out at least
            // once.
            return ActualWidth;
        }

        public double GetActualHeight()
        {
            return ActualHeight;
        }

        /// <summary>
        /// Turns an underscore-separated caption into lower camel case. Underscores are dropped and
        /// the character after one is upper-cased. All other characters are lower-cased. For
        /// example, "ABC_DEF" gives "abcDef", "_x" gives "X", and "a__b" gives "aB".
        /// </summary>
        public static String makeName(String capt)
        {
            // String.Copy throws ArgumentNullException when capt is null.
            String l_str_capt = String.Copy(capt);
            String l_str_result = "";

            // Starting as null means the first character is lower-cased unless an underscore comes
            // before it, e.g. "Abc" gives "abc".
            String l_issym = null;

            for (int i = 0; i < l_str_capt.Length; i++)
            {
                // Each character is turned into a one-character string, so the comparisons here
                // are string comparisons.
                if (l_str_capt[i]+"" == "_")
                {
                    // A run of underscores only sets the flag again, which is why "a__b" still
                    // upper-cases just the "b".
                    l_issym = "_";
                    continue;
                }
                // l_issym holds the previous character, or "_" right after an underscore.
                if (l_issym == "_")
                {
                    l_str_result += (l_str_capt[i] + "").ToUpper();
                }
                else
                {
                    l_str_result += (l_str_capt[i] + "").ToLower();
                }

                // Any other character clears the underscore flag, so only the first character
                // after an underscore run is upper-cased.
                l_issym = l_str_capt[i] + ""; // Save the symbol
            }
            return l_str_result;
        }

        /// <summary>
        /// Walks up the visual tree starting from the parent of child. The child itself is never
        /// returned. The result is null when no ancestor of type T exists.
        /// </summary>
        public T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            // This check also ends the recursion. Once the root is passed, GetParent yields null
            // and the next call returns null here.
            if (child == null) return null;

            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject != null && parentObject is T)
                return (T)parentObject;

            // Recursion depth equals the number of ancestors walked before a match or the root.
            return FindParent<T>(parentObject);
        }

        private void spreadSheet_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The menu is rebuilt on every right-click, so the enabled and visible states reflect
            // the current panel and tab.
            var contextMenu = new ContextMenu();

            // The menu has two top entries, "Export to Excel" and "Models", with two sub-items
            // each, built below and assembled at the end.
            MenuItem exportToExcel = new MenuItem();
            exportToExcel.Header = "Export to Excel";

            MenuItem models = new MenuItem();
            models.Header = "Models";

            MenuItem exportAll = new MenuItem();
            // ParentControl and its panelWorker are dereferenced directly, so a right-click before
            // the parent is attached would fail here.
            exportAll.Header = "All elements";
            // Every action needs a loaded panel. When panelWorker.name is empty, the items are
            // disabled.
            exportAll.IsEnabled = !String.IsNullOrEmpty(ParentControl.panelWorker.name);
            exportAll.Click += (sender1, ee) =>
            {
                ExportDataToExcel();
            };

            MenuItem exportOnlySelected = new MenuItem();
            exportOnlySelected.Header = "Only checked elements";
            // The checked-elements export only makes sense on the profile tab, so it is hidden
            // elsewhere.
            exportOnlySelected.Visibility = spreadSheet.SpreadSheet.IsProfileTabSelected ? Visibility.Visible : Visibility.Collapsed;
            exportOnlySelected.IsEnabled = !String.IsNullOrEmpty(ParentControl.panelWorker.name);
            exportOnlySelected.Click += (sender2, eee) =>
            {
                // The checked fields are passed as a comma-joined list of their DB mapping values,
                // for example "COL_A,COL_B".
                var resMapDB = getMainDBMapping();

                // An empty mapping means no field is checked, so a warning is shown and no export
                // starts.
                if (resMapDB.Count > 0)
                {
                    ExportDataToExcel(String.Join(",", resMapDB.Values.ToArray()));
                }
                else
                {
                    // AllowDialogCancellation is false and OK is the only button, so the dialog
                    // can only be closed with OK.
                    TaskDialog.Show(new TaskDialogOptions()
                    {
                        Owner = this.ParentControl,
                        Title = "Excel",
                        MainIcon = VistaTaskDialogIcon.Warning,
                        MainInstruction = "You have not selected elements. Please, select elements for export to excel.",
                        CustomButtons = new[] { "&OK" },
                        AllowDialogCancellation = false
                    });
                }
            };

            MenuItem expandAll = new MenuItem();
            expandAll.Header = "Expand All";
            expandAll.IsEnabled = !String.IsNullOrEmpty(ParentControl.panelWorker.name);
            expandAll.Click += (sender2, e3) =>
            {
                ExpandCollapse("Expand");
            };

            MenuItem collapseAll = new MenuItem();
            collapseAll.Header = "Collapse All";
            collapseAll.IsEnabled = !String.IsNullOrEmpty(ParentControl.panelWorker.name);
            collapseAll.Click += (sender2, e3) =>
            {
                ExpandCollapse("Collapse");
            };

            exportToExcel.Items.Add(exportAll);
            exportToExcel.Items.Add(exportOnlySelected);

            models.Items.Add(expandAll);
            models.Items.Add(collapseAll);

            contextMenu.Items.Add(exportToExcel);
            contextMenu.Items.Add(models);

            // A ContextMenu opened this way uses its default MousePoint placement and appears at
            // the cursor.
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Only rows that have children are touched. Each child of such a row is expanded or
        /// collapsed under its parent.
        /// </summary>
        public async void ExpandCollapse(string typeAction)
        {
            // Only two levels are walked: a column's child rows and their direct children. Deeper
            // descendants are reached only through what Expand and Collapse do themselves.
            foreach (var col in spreadSheet.SpreadSheet.MetricCols.columns)
            {
                foreach (var childRow in col.Value.children)
                {
                    if (childRow.Value.children.Count > 0)
                    {
                        foreach (var ch in childRow.Value.children)
                        {
                            // The match is exact and case-sensitive, so "Expand" expands and every
                            // other string, including "expand", collapses.
                            if (typeAction == "Expand")
                                col.Value.Expand(childRow.Value, ch.Value); //Exapnd
                            else
                                col.Value.Collapse(childRow.Value, ch.Value);
                        }
                    }
                }
            }

            // The grid is redrawn once, after all rows have changed, not after each row.
            spreadSheet.Invalidate();
        }

        /// <summary>
        /// With data null, the whole grid is exported. Otherwise data is the comma-joined DB
        /// mapping list built by the context menu, passed on to FillRange.
        /// </summary>
        private async void ExportDataToExcel(string data = null)
        {
            // The start time is kept only for the elapsed-time trace. Debug.WriteLine produces
            // output only in builds that define DEBUG.
            DateTime started = DateTime.Now;
            Debug.WriteLine("Started, old: " + started);

            // Building the panel and filling Excel run on a worker thread so the UI stays
            // responsive.
            await Task.Run(() =>
            {
                // The worker rebuilds its grid before it is read below, so the export reflects the
                // current sheet rather than an earlier build.
                ParentControl.panelWorker.BuildPanel(false);
                List<List<DataCell>> grid = new List<List<DataCell>>();
                // On the profile tab only fields filtered by DB mapping are exported. Otherwise
                // the full grid is exported.
                if (!spreadSheet.SpreadSheet.IsProfileTabSelected) grid = ParentControl.panelWorker.grid;
                else grid = ParentControl.panelWorker.FiltredGridByDBMapping();

                if (grid != null)
                {
                    // Excel is opened only when the worker reports a valid result. A null grid
                    // exports nothing.
                    ExcelWorker excelWorker = new ExcelWorker(ExportType.ALL);
                    // The panel name and transaction type are passed along with the optional
                    // column filter, so the filled range carries the current panel's identity.
                    excelWorker.FillRange(grid, ParentControl.panelWorker.name,
                        ParentControl.panelWorker.transactionType, data);
                    if (excelWorker.IsValid) excelWorker.OpenExcelApplication();
                }
            }).ContinueWith(t =>
            {
                // The continuation runs whether the task succeeded or faulted. Only the faulted
                // case shows a message.
                if (t.IsFaulted)
                {
                    // The exception here is the task's AggregateException, so its message is the
                    // wrapper's message.
                    MessageBox.Show(t.Exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // The elapsed time is logged in both the success and the fault case.
                DateTime ended = DateTime.Now;
                Debug.WriteLine("Ended, old: " + (ended - started));
            });
        }

        /// <summary>
        /// The call is marshalled through Dispatcher.Invoke so it can be made from background
        /// threads. It blocks until the UI thread applies the change.
        /// </summary>
        private void VisabilityChanging(Visibility visibility)
        {
            this.Dispatcher.Invoke(() =>
            {
                // All four progress controls always share one visibility, so the ring and its text
                // block are shown or hidden together with the export bar.
                pbForExportProgress.Visibility = visibility;
                prgRing.Visibility = visibility;
                textProgress.Visibility = visibility;
                prgBlock.Visibility = visibility;
            });
        }

        private void EditTextProgressBar(string text)
        {
            // The text is set synchronously on the UI thread for the same reason.
            this.Dispatcher.Invoke(() =>
            {
                // The lambda returns the assigned text, so the value-returning Invoke overload is
                // used. Its result is ignored.
                return textProgress.Text = text;
            });
        }
    }
}
