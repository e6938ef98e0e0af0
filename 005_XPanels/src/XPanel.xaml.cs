/*
 * The control shows an XML panel's fields in a spreadsheet grid, adds one tab per custom
 * extension, and turns extension grids back into XSD, mapping or XSLT text. _x_setPanel parses the
 * panel data with XMLPanel and stores its root element. It then queues UI work on the dispatcher
 * that fills the main grid and rebuilds the extension tabs from the customExtensions element of
 * the base complex type. doExport finds the grid that owns a canvas and passes its cell matrix to
 * getExtension or getBaseExtension. getExtension turns grid rows into xsd groups and elements and
 * collects DB mappings. Unless IncludeIsCreated is set, it saves include files, then returns a
 * mapping line, a warehouse XSLT template or an XSD fragment; the warehouse path also rebuilds the
 * shared mapForWrhs buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.Core;
using System.Xml.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using XPanels.Controls.TabControl;
using System.Windows.Media.Animation;
using XPanels.Controls;
using XSpreadSheet;
using Window = System.Windows.Window;
using XSpreadSheet.Grid;
using TaskDialogInterop;
using XSpreadSheet.Controls;
using System.IO;
using XSpreadSheet.Tests;
using SolmeNex.DataExchange;
using FileInfo = SolmeNex.DataExchange.FileManager.FileInfo;
using System.ComponentModel;
using System.Windows.Controls.Ribbon;

namespace XPanels
{
    public partial class XPanel : UserControl, IWindowCanPopupGlobalChildWindow
    {
        /// <summary>
        /// Gives the extension schema path relative to the panel schema: when
        /// ZenraRel.xpanels_schema_version is below 1.24 (for example 1.2) the file is looked up in
        /// a sibling schema folder, otherwise in the same folder.
        /// </summary>
        public static String EXTENSION_FILENAME
        {
            get
            {
                if (ZenraRel.xpanels_schema_version < 1.24)
                    return @"../schema/welrilor-custom-2-0.xsd";
                else
                    return @"welrilor-custom-2-0.xsd";
            }
        }
        public string CurrentLink { get { return currentLink; } }
        /// <summary>
        /// Its value is used by getExtension as the base type that the generated extension
        /// complexType extends.
        /// </summary>
        public string PanelName { get { return name; } }

        private List<string> entityXrefsFields = new List<string>()
                                                     {
                                                         "Xref Account Id",
                                                         "Xref Account Id Type",
                                                         "Xref Class Code",
                                                     };

        private List<string> securityXrefsFields = new List<string>()
                                                   {
                                                       "X Id",
                                                       "X Id Type",
                                                       "X Exchange Code",
                                                       "Primary Xref Sec Alias",
                                                       "Cancel Ind",
                                                       "End Date",
                                                       "X Update Timestamp",
                                                       "X Update Source",
                                                       "X Bkup Update Source",
                                                       "X Orig Security Alias",
                                                       "X Security Alias",
                                                       "X Short Desc"
                                                   };
        /// <summary>
        /// Replaced by each getWarehouseMappingExtension call and filled there with the same
        /// "extNameExt|proc|node!type!map;" line that the non-warehouse mapping path returns.
        /// </summary>
        StringBuilder mapForWrhs = new StringBuilder();
        /// <summary>
        /// While false, every getExtension call writes the OLD, NEW and CONFIG include files again;
        /// getExtension itself never sets this flag.
        /// </summary>
        public bool IncludeIsCreated = false;
        string currentLink = null;
        string name = null;
        public MainWindow ParentControl = null;
        /// <summary>
        /// Set by _x_setPanel; its label names the panel type whose base complex type is searched
        /// for extensions.
        /// </summary>
        NodeElement rootElement = null;

        string loadingExtRootPanel = "";
        string loadingExt = "";
        string additionalSchema = "";
        string loadingType = "";
        bool InExtProgress = false;
        string nameOfSelectedProfile = "";
        /// <summary>
        /// Sets up the main grid with three metric columns and vertical orientation;
        /// SetReductionMetrix later raises the limit to four once rows are loaded.
        /// </summary>
        public XPanel()
        {
            InitializeComponent();
            spreadSheet.CellEditorPlugin = new CellEditorPlugin();
            spreadSheet.SpreadSheet.MetricCols.Limit = 3;
            spreadSheet.SpreadSheet.MetricCols.SetWidth(XMLPanel.COL_FIELDS, 50);
            spreadSheet.Orientation = SpreadSheetOrientation.Vertical;
            tabControl.tc.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(tc_SelectionChanged);
        }
        /// <summary>
        /// Parsing runs on the calling thread, but grid filling and tab rebuilding are queued on
        /// the dispatcher, so the grid is not yet updated when this returns. ParentControl must be
        /// assigned before the call, because its panelWorker and lookup data are used here.
        /// </summary>
        void _x_setPanel(string data, string link)
        {
            currentLink = link;
            XMLPanel m = new XMLPanel();
            // The profile-tab state and the panel name are passed along, so the rows produced
            // depend on which tab is selected in the main grid at call time.
            var items = m.getPanel(data, "", XMLPanel.PanelDataTypes.COMPLEX, false, this.spreadSheet.SpreadSheet.IsProfileTabSelected, this.name);
            ParentControl.panelWorker.rootElement = m.getRootElement();
            rootElement = m.getRootElement();
            // The queued delegate captures the items and data of this call; items is reused inside
            // for each extension's rows.
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                SetReductionMetrix(items);
                // The extension tabs of the panel loaded before are replaced by this panel's.
                foreach (TabItem old in tabs_1.Items.OfType<TabItem>().Where(t => t != Ext && t != DB && t != Prof).ToList()) tabs_1.Items.Remove(old);
                // Looks up the base complex type of the root element's label in the parent's panel
                // lookup and schema set, in the Panel namespace, and takes its child elements.
                var baseComplexData = XmlTools.getXElements(XmlTools.getBaseComplexTypeFromLookedUp(data, ParentControl.PanelLookup, ParentControl.CurrentSchemaSet, "http://www.elderen.com/2011/WelriLor-2-0/Panel", rootElement.label));
                //populate extended panels
                foreach (XElement xe in baseComplexData)
                {
                    // Only the first child named customExtensions is processed; the break after it
                    // ends the search whether or not it held any extensions.
                    if ((string)xe.Attribute("name") == "customExtensions")
                    {
                        if (xe.Element(XMLPanel.ns + "complexType") != null)
                            foreach (XElement ce in XmlTools.getXElements(xe.Element(XMLPanel.ns + "complexType")))
                            {
                                // Only children with a ref attribute become tabs; the ref value
                                // serves as the tab header, the extension name and the guide's
                                // panel name.
                                if ((string)ce.Attribute("ref") != null)
                                {
                                    // Filled from the extension's schema, as a click on the extension list opens it.
                                    XSpreadSheet.XSpreadSheetCtrl xGrid = _x_getExtSpreadSheet((string)ce.Attribute("ref"), OpenExtentionByName((string)ce.Attribute("ref")));
                                    TabItem item = new TabItem();
                                    item.Header = (string)ce.Attribute("ref");
                                    item.Content = xGrid;
                                    tabs_1.Items.Add(item);
                                    xGrid.SpreadSheet.Guide.ElementPanelName = (string)ce.Attribute("ref");

                                    // Each extension's reduced rows are pushed into the main grid
                                    // tagged with the extension's name, so the main grid holds
                                    // base rows followed by the rows of every extension.
                                    items = xGrid.SpreadSheet.Guide.PanelGetReduction(XMLPanel.COL_FIELDS, this.spreadSheet.SpreadSheet.IsProfileTabSelected);
                                    SetReductionMetrix(items, xGrid.SpreadSheet.Guide.ElementPanelName);
                                    items = null;
                                }
                            }
                        break;
                    }
                }
            }));
        }
        /// <summary>
        /// Loads rows first, then sets four columns, hides the DB column and turns on XML mode for
        /// column 0; the column setup runs after every fetch, so each call leaves the grid in the
        /// same layout.
        /// </summary>
        void SetReductionMetrix(List<List<DataCell>> items, string namePanel = "")
        {
            spreadSheet.SpreadSheet.FetchXPanelRed(items, namePanel);
            spreadSheet.SpreadSheet.MetricCols.Limit = 4;
            spreadSheet.SpreadSheet.MetricCols.Hide(XMLPanel.COL_DB);
            spreadSheet.SpreadSheet.MetricCols.EnableXMLMode(0);
        }
        /// <summary>
        /// Appends an empty cell at row 0 of the fields column and marks the checkbox in row 1 of
        /// that column as dependent.
        /// </summary>
        public void AddToMatrixCell()
        {
            spreadSheet.SpreadSheet.AddToMatrix(XMLPanel.COL_FIELDS, 0, new CellInfo());
            spreadSheet.SpreadSheet.MetricCells.SetCheckBoxEnableToCell(1, XMLPanel.COL_FIELDS, CellMetric.CheckBoxEnabledValues_Cell.Dependent, null, null);
        }
        /// <summary>
        /// Routes value changes, right clicks and drag-and-drop of an extension grid to the same
        /// handlers this control uses, so edits in any tab are handled alike.
        /// </summary>
        void _x_initExtSpreadSheet(XSpreadSheet.XSpreadSheetCtrl xGrid)
        {
            xGrid.Orientation = SpreadSheetOrientation.Vertical;
            xGrid.CellEditorPlugin = new CellEditorPlugin();
            xGrid.SpreadSheet.OnCellValueChange += new CellValueChangeHandler(spreadSheet_OnCellValueChange);
            xGrid.SpreadSheet.OnCellRightMouseDown += new RightMouseDownHandler(SpreadSheet_OnCellRightMouseDown);
            xGrid.AllowDrop = true;
            xGrid.Drop += new DragEventHandler(spreadSheet_Drop);
        }
        /// <summary>
        /// With schema data, builds rows from the XSD: getXSDBasePanel is used when the parent's
        /// panel menu has a category name, getXSDPanel otherwise. With null or empty data, returns
        /// a blank four-column grid ready for defining a new extension.
        /// </summary>
        private XSpreadSheet.XSpreadSheetCtrl _x_getExtSpreadSheet(string name, string data)
        {
            XSpreadSheet.XSpreadSheetCtrl xGrid = new XSpreadSheet.XSpreadSheetCtrl();
            var xp = new XMLPanel();
            List<List<DataCell>> items = new List<List<DataCell>>();
            if (!String.IsNullOrEmpty(data))
            {
                var mapping = "";
                if(ParentControl.panelMenu != null && !String.IsNullOrEmpty(ParentControl.panelMenu.categoryName))
                    mapping = ParentControl.panelMenu.categoryName;
                if (!String.IsNullOrEmpty(mapping))
                    items = xp.getXSDBasePanel(name, data, "", XMLPanel.PanelDataTypes.COMPLEX);
                else
                    items = xp.getXSDPanel(name, data, "", XMLPanel.PanelDataTypes.COMPLEX);
                xGrid.SpreadSheet.FetchXSDPanel(items, this.spreadSheet.SpreadSheet.IsProfileTabSelected);
            }
            else
            {
                xGrid.SpreadSheet.MetricCols.SetWidth(XMLPanel.COL_HEADERS, 200);
                xGrid.SpreadSheet.MetricCols.SetWidth(XMLPanel.COL_FIELDS, 50);
                xGrid.SpreadSheet.MetricCols.SetWidth(XMLPanel.COL_DB, 150);
                xGrid.SpreadSheet.MetricCols.SetWidth(XMLPanel.COL_DESCRIPTION, 350);
                // In the blank grid the Type column cannot be edited directly while the Name
                // column can.
                xGrid.SpreadSheet.MetricCols.DisableEdit(XMLPanel.COL_FIELDS);
            
                xGrid.SpreadSheet.MetricCols.SetCaption(XMLPanel.COL_HEADERS, "Name");
                xGrid.SpreadSheet.MetricCols.SetCaption(XMLPanel.COL_FIELDS, "Type");
                xGrid.SpreadSheet.MetricCols.SetCaption(XMLPanel.COL_DB, "DB");
                xGrid.SpreadSheet.MetricCols.SetCaption(XMLPanel.COL_DESCRIPTION, "Description");
                xGrid.SpreadSheet.MetricCols.Limit = 4;
                xGrid.SpreadSheet.MetricCols.EnableXMLMode(0);

                xGrid.SpreadSheet.MetricCols.EnableEdit(XMLPanel.COL_HEADERS);
            }
            _x_initExtSpreadSheet(xGrid);
            return xGrid;
        }
        /// <summary>
        /// Walks up from the canvas to its XSpreadSheetCtrl and exports matrix 0 of that grid;
        /// returns null when no such ancestor exists, and chooses between base-object and extension
        /// export by isBaseObject.
        /// </summary>
        string doExport(SpreadSheetCanvas sCanvas, string baseElementName, string extName, string baseGroupName, bool isMapping, bool isBaseObject)
        {
            var spreadSheet = this.FindParent<XSpreadSheetCtrl>(sCanvas);
            if (spreadSheet != null)
            {
                var tabItem = spreadSheet.Parent as TabItem;
                var name = tabItem.Header.ToString();
                var items = spreadSheet.GetCellsMatrix(0);
                if (isBaseObject)
                   return getBaseExtension(items, baseElementName, extName, baseGroupName, isMapping);
                else
                    return getExtension(items, baseElementName, extName, baseGroupName, isMapping);
            }
            return null;
        }
        /// <summary>
        /// Case-insensitive test: "WarehouseTransaction" gives true, while null, empty or any other
        /// group name gives false.
        /// </summary>
        public static bool isWarehouseProcessing(string baseGroupName)
        {
            if (String.IsNullOrEmpty(baseGroupName))
                return false;
            else if (baseGroupName.ToLower() == "warehousetransaction")
                return true;
            else
                return false;
        }
        /// <summary>
        /// Emits an xsl:choose with one xsl:when per (test, select) pair taken in order from args.
        /// A trailing odd argument is ignored because the loop stops before the last index: five
        /// args give two whens and drop args[4]. The xsl:otherwise is added only when defValue is
        /// non-empty. Tests are inserted as given, so callers must pass comparison signs already
        /// escaped, as in "&amp;gt;".
        /// </summary>
        void chooseStatement(ref StringBuilder sb, string defValue, params string[] args)
        {
            sb.Append("<xsl:choose>");
            for (int i = 0; i < args.Length - 1; i = i + 2)
            {
                string test = args[i];
                string sel = args[i + 1];
                sb.AppendFormat("<xsl:when test=\"{0}\">", test);
                sb.AppendFormat("<xsl:value-of select=\"{0}\" />", sel);
                sb.AppendFormat("</xsl:when>");
            }
            if (!String.IsNullOrEmpty(defValue))
            {
                sb.AppendFormat("<xsl:otherwise>");
                sb.AppendFormat("<xsl:value-of select=\"{0}\"/>", defValue);
                sb.AppendFormat("</xsl:otherwise>");
            }
            sb.Append("</xsl:choose>");
        }
        /// <summary>
        /// Emits the in_x_id_N and in_x_id_type_N parameters. The id comes from the direct field
        /// under ../../ when it is non-empty, else from xrefIdentifiers/xIdN/xId. The type follows
        /// the same branch, using typeField or xIdN/xIdType. With no otherwise branch, both are
        /// empty when neither source has text. For example, N=2 with "ticker" uses ticker and the
        /// literal 'TICKER'.
        /// </summary>
        void xref_id(ref StringBuilder sb, int xrefNum, string idField, string typeField)
        {
            sb.AppendFormat("<P n=\"in_x_id_{0}\">", xrefNum.ToString());
            chooseStatement(ref sb, null, 
                "string-length(../../welrilor:" + idField + ") &gt; 0", "../../welrilor:" + idField,
                "string-length(../../welrilor:xrefIdentifiers/welrilor:xId" + xrefNum.ToString() + "/welrilor:xId) &gt; 0", "../../welrilor:xrefIdentifiers/welrilor:xId" + xrefNum.ToString() + "/welrilor:xId"
            );
            sb.AppendLine("</P>");
            sb.AppendFormat("<P n=\"in_x_id_type_{0}\">", xrefNum.ToString());
            chooseStatement(ref sb, null,
               "string-length(../../welrilor:" + idField + ") &gt; 0", typeField,
                "string-length(../../welrilor:xrefIdentifiers/welrilor:xId" + xrefNum.ToString() + "/welrilor:xId) &gt; 0", "../../welrilor:xrefIdentifiers/welrilor:xId" + xrefNum.ToString() + "/welrilor:xIdType"
            );
            sb.AppendLine("</P>");
        }
        /// <summary>
        /// Builds the fixed parameter block for a warehouse security: source name, entity id, ten
        /// numbered xref id/type pairs, then status, date, ticket, alias, currency and
        /// update-switch fields.
        /// </summary>
        string getConstParamsForWarehouse()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<P n=\"in_short_desc\"><xsl:value-of select=\"../../welrilor:sourceName\" /></P>");
            sb.AppendLine("<P n=\"in_entity_id\"><xsl:value-of select=\"../../welrilor:entityId\" /></P>");
            xref_id(ref sb, 1, "primaryAssetId", "../../welrilor:primaryAssetType");
            xref_id(ref sb, 2, "ticker", "'TICKER'");
            xref_id(ref sb, 3, "cusip", "'CUSIP'");
            xref_id(ref sb, 4, "isin", "'ISIN'");
            xref_id(ref sb, 5, "sedol", "'SEDOL'");
            xref_id(ref sb, 6, "bloombergId", "'BLOOMBERGID'");
            xref_id(ref sb, 7, "sicovmId", "'SICOVMID'");
            xref_id(ref sb, 8, "valorenId", "'VALORENID'");
            xref_id(ref sb, 9, "cedel", "'CEDEL'");
            xref_id(ref sb, 10, "cinsId", "'CINSID'");
            // The exchange code is read only from the tenth xref identifier, the one filled for
            // cinsId above.
            sb.AppendLine("<P n=\"in_xref_exchange\"><xsl:value-of select=\"../../welrilor:xrefIdentifiers/welrilor:xId10/welrilor:xExchangeCode\" /></P>");
            sb.AppendLine("<P n=\"in_sm_inactive_flag\"><xsl:value-of select=\"../../welrilor:smInactiveFlag\" /></P>");
            // translate strips every '-', so a hyphenated yyyy-mm-dd value becomes eight digits.
            sb.AppendLine("<P n=\"in_effective_date\"><xsl:value-of select=\"translate(../../welrilor:effectiveDate, '-', '')\" /></P>");
            sb.AppendLine("<P n=\"in_master_ticket_number\"><xsl:value-of select=\"../../welrilor:masterTicketNumber\" /></P>");
            sb.AppendLine("<P n=\"in_security_alias\"><xsl:value-of select=\"../../welrilor:securityAlias\" /></P>");
            sb.AppendLine("<P n=\"in_local_currency\"><xsl:value-of select=\"../../welrilor:localCurrency\" /></P>");
            sb.AppendLine("<P n=\"in_update_switch\"><xsl:value-of select=\"../../welrilor:updateSwitch\" /></P>");
            return sb.ToString();
        }
        /// <summary>
        /// NAV-like objects need only the entity id, the hyphen-free effective date and the source
        /// name.
        /// </summary>
        string getConstParamsForWarehouseNav()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<P n=\"in_entity_id\"><xsl:value-of select=\"../../welrilor:entityId\" /></P>");
            sb.AppendLine("<P n=\"in_effective_date\"><xsl:value-of select=\"translate(../../welrilor:effectiveDate, '-', '')\" /></P>");
            sb.AppendLine("<P n=\"in_src_intfc_desc\"><xsl:value-of select=\"../../welrilor:sourceName\" /></P>");
            return sb.ToString();
        }
        /// <summary>
        /// Position, trade and lot objects share entity id, date and source parameters. Position
        /// and open lot also declare varXrefSection, copy its content and add the long/short
        /// indicator, and open lot further adds the master ticket number. When entityId is blank,
        /// the entity id falls back to the text before the first '^' of the header batchKey three
        /// levels up, so "E1^X" gives "E1".
        /// </summary>
        string getConstParamsForWarehousePos(string type)
        {
            StringBuilder sb = new StringBuilder();
            if (type == "warehousePosition" || type == "warehouseOpenLot")
                sb.AppendLine("<xsl:param name=\"varXrefSection\" />");
            sb.AppendLine("<P n=\"in_entity_id\"><xsl:choose>\n"
                    + "<xsl:when test=\"normalize-space(../../welrilor:entityId) !=''\">\n"
                    + "<xsl:value-of select=\"../../welrilor:entityId\" />\n"
                    + "</xsl:when>\n"
                    + "<xsl:otherwise><xsl:value-of select=\"substring-before(../../../welrilor:header/welrilor:batchKey,'^')\" /></xsl:otherwise>\n"
                    + "</xsl:choose></P>");
            sb.AppendLine("<P n=\"in_effective_date\"><xsl:value-of select=\"translate(../../welrilor:effectiveDate, '-', '')\" /></P>");
            sb.AppendLine("<P n=\"in_src_intfc_desc\"><xsl:value-of select=\"../../welrilor:sourceName\" /></P>");
            if (type == "warehousePosition" || type == "warehouseOpenLot")
            {
                sb.AppendLine("<xsl:copy-of select=\"$varXrefSection\" />");
                sb.AppendLine("<P n=\"in_long_short_ind\"><xsl:value-of select=\"../../welrilor:longShortIndicator\" /></P>");

                if (type == "warehouseOpenLot")
                    sb.AppendLine("<P n=\"in_master_ticket_number\"><xsl:value-of select=\"../../welrilor:masterTicketNumber\" /></P>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// Performance objects take the effective date from endDate instead of effectiveDate and
        /// always copy varXrefSection before the frequency and dictionary parameters.
        /// </summary>
        string getConstParamsForWarehousePerf()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<xsl:param name=\"varXrefSection\" />");
            sb.AppendLine("<P n=\"in_entity_id\"><xsl:value-of select=\"../../welrilor:entityId\" /></P>");
            sb.AppendLine("<P n=\"in_effective_date\"><xsl:value-of select=\"translate(../../welrilor:endDate, '-', '')\" /></P>");
            sb.AppendLine("<P n=\"in_src_intfc_desc\"><xsl:value-of select=\"../../welrilor:sourceName\" /></P>");
            sb.AppendLine("<xsl:copy-of select=\"$varXrefSection\" />");
            sb.AppendLine("<P n=\"in_perf_freq_code\"><xsl:value-of select=\"../../welrilor:perfFreqCode\" /></P>");
            sb.AppendLine("<P n=\"in_dictionary_name\"><xsl:value-of select=\"../../welrilor:dictionaryName\" /></P>");
            return sb.ToString();
        }
        /// <summary>
        /// Broker trade quotes only need the trade id as a constant parameter.
        /// </summary>
        string getConstParamsForWarehouseTrade()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<P n=\"in_trade_id\"><xsl:value-of select=\"../../welrilor:tradeId\" /></P>");
            return sb.ToString();
        }
        /// <summary>
        /// Emits one adhoc REQUEST per stored procedure name, in dbItems order, with that procedure
        /// as SUB_MSG_TYPE. Its INPUT_PAR holds the constant parameters chosen by baseElementName
        /// and then one guarded P per mapping whose nodeMap starts with "proc.". For example,
        /// nodeMap "sp_pos.in_qty" under procedure "sp_pos" gives P n="in_qty" that reads
        /// welrilor:&lt;nodeName&gt; only when it is non-blank. The requests are wrapped in the
        /// template header and footer.
        /// </summary>
        string getWarehouseMappingExtension(List<string> dbItems, List<XSDMappingInfo> mapInfo, string baseElementName, string extName, string baseGroupName)
        {
            StringBuilder sb = new StringBuilder();
            mapForWrhs = new StringBuilder();
            mapForWrhs.Append(extName + "Ext|");
            foreach (string procName in dbItems)
            {
                mapForWrhs.Append(procName + "|");
                sb.AppendLine("<REQUEST>");
                sb.AppendLine("<MSG_TYPE>adhoc</MSG_TYPE>");
                sb.AppendLine("<SUB_MSG_TYPE>" + procName + "</SUB_MSG_TYPE>");
                sb.AppendLine("<INPUT_PAR>");
                switch (baseElementName)
                {
                    case "warehousePerformance": sb.AppendLine(getConstParamsForWarehousePerf()); break;
                    case "warehouseNAV":
                    case "warehouseCashFlowProjection":
                    case "warehouseGLBalances":
                    case "warehouseCashActivity": sb.AppendLine(getConstParamsForWarehouseNav()); break;
                    case "warehousePosition":
                    case "warehouseTrade":
                    case "warehouseOpenLot":
                    case "warehouseCloseLot": sb.AppendLine(getConstParamsForWarehousePos(baseElementName)); break;
                    case "warehouseBrokerTradeQuote": sb.AppendLine(getConstParamsForWarehouseTrade()); break;
                    // Any base element not listed throws. With empty dbItems the loop never runs,
                    // so no exception is raised and the template is empty.
                    default:
                        throw new Exception("Unsupported warehouse object " + baseElementName);
                }
                string prefix = procName + ".";
                foreach (XSDMappingInfo info in mapInfo)
                {
                    if (info.nodeMap.StartsWith(prefix))
                    {
                        mapForWrhs.AppendFormat("{0}!{1}!{2};", info.nodeName, info.nodeType, info.nodeMap);
                        sb.AppendFormat("<xsl:if test=\"normalize-space(welrilor:{0}) !=''\">{1}", info.nodeName, Environment.NewLine);
                        sb.AppendFormat("<P n=\"{0}\" t=\"{1}\" ><xsl:value-of select=\"welrilor:{2}\" /></P>{3}",
                            info.nodeMap.Replace(prefix, ""), info.nodeType, info.nodeName, Environment.NewLine);
                        sb.AppendLine("</xsl:if>");
                    }
                }
                sb.AppendLine("</INPUT_PAR>");
                sb.AppendLine("</REQUEST>");
            }
            mapForWrhs.AppendLine();
            return GetWarehoueTemplateHeaderSTR(extName, baseElementName) + 
                sb.ToString() + 
                GetWarehoueTemplateFooterSTR();
        }
        /// <summary>
        /// The template matches "&lt;extName&gt;Ext" in the welrilor prefix and runs in mode
        /// "&lt;baseElementName&gt;_EXT", so callers apply it by that mode.
        /// </summary>
        public static string GetWarehoueTemplateHeaderSTR(string extName, string baseElementName)
        {
            // A null extName gives the match pattern "welrilor:Ext".
            if (extName == null)
                extName = "";
            return String.Format("<xsl:template match=\"welrilor:{0}Ext\" mode=\"{1}_EXT\" >", extName, baseElementName);
        }
        public static string GetWarehoueTemplateFooterSTR()
        {
            return "</xsl:template>";
        }
        /// <summary>
        /// Reads each grid row as an xsd element: the first cell's text is the name and its Tag the
        /// xsd type, defaulting to "string", and the third cell's text is the DB mapping. A row
        /// whose first cell has Deep 1 opens a new group instead. Elements before any group go
        /// straight into the root Ext sequence. Elements inside groups may carry a DB annotation
        /// and feed dbItems and mapInfo.
        /// </summary>
        public string getExtension(List<List<DataCell>> items, string baseElementName, string extName, string baseGroupName, bool retMapping)
        {
            string baseType = PanelName;
            string currGroup = null;
            StringBuilder lines = new StringBuilder();
            List<XSDMappingInfo> mapInfo = new List<XSDMappingInfo>();
            List<string> dbItems = new List<string>();
            string extRootElement = "";
            for (int i = 0; i < items.Count; i++)
            {
                List<DataCell> o = items[i];
                // Rows with no first cell are skipped entirely.
                if (o[0] == null)
                    continue;
                if (o[0].Deep == 1)
                {
                    // A new group row first closes the sequence and group left open by the
                    // previous one.
                    if (currGroup != null)
                    {
                        lines.AppendLine("\t</xsd:sequence>");
                        lines.AppendLine("</xsd:group>");
                    }
                    // An empty group caption gets the name extName + "Group" + row index, so "foo"
                    // at row 3 becomes fooGroup3. A trailing ".model" in any case is cut and then
                    // added back, so "Addr" and "Addr.model" both give group Addr.model,
                    // referenced from the root sequence.
                    currGroup = String.IsNullOrEmpty(o[0].Text) ? extName + "Group" + i : o[0].Text.Trim();
                    if (currGroup.ToLower().EndsWith(".model"))
                        currGroup = currGroup.Substring(0, currGroup.Length - 6);
                    extRootElement += "\t\t\t<xsd:group ref=\"" + currGroup + ".model\" minOccurs=\"0\"/>\n";
                    lines.AppendFormat("<xsd:group name=\"{0}.model\">{1}", currGroup, Environment.NewLine);
                    lines.AppendLine("\t<xsd:sequence>");
                    continue;
                }
                //o[0].Tag - as Type & Type name
                string name = o[0].Text;
                string type = "string";
                if (o[0].Tag != null && !String.IsNullOrEmpty(o[0].Tag.ToString()))
                    type = o[0].Tag.ToString();
                // Rows with an empty name produce nothing.
                if (!String.IsNullOrEmpty(name))
                    if (currGroup != null)
                    {
                        lines.AppendFormat("\t\t<xsd:element name=\"{0}\" type=\"xsd:{1}\" minOccurs=\"0\" ", name, type);
                        // Column 2 is the DB column; when it has text, the element is written in
                        // open form with an appinfo annotation holding the mapping, otherwise it
                        // is self-closed.
                        if (o.Count > 2 && !String.IsNullOrEmpty(o[2].Text))
                        {
                            lines.AppendLine(">");
                            lines.AppendLine("\t\t\t<xsd:annotation>");
                            lines.AppendFormat("\t\t\t\t<xsd:appinfo source=\"http://www.elderen.com/2011/WelriLor-2-0/DB\" >{0}</xsd:appinfo>{1}", o[2].Text, Environment.NewLine);
                            lines.AppendLine("\t\t\t</xsd:annotation>");
                            lines.AppendLine("\t\t</xsd:element>");
                            string procName = o[2].Text;
                            // Mapping type code: S by default, F when the Tag is "decimal", D when
                            // it is "date".
                            string dataType = "S";
                            if (o[0].Tag as string == "decimal")
                                dataType = "F";
                            if (o[0].Tag as string == "date")
                                dataType = "D";
                            if (!String.IsNullOrEmpty(procName))
                            {
                                // The procedure name drops the last dot segment when a dot appears
                                // after the first character, so "pkg.proc.col" gives "pkg.proc". A
                                // text starting with '.' is kept whole. dbItems keeps each name
                                // once, in first-seen order.
                                if (procName.IndexOf('.') > 0)
                                    procName = procName.Substring(0, procName.LastIndexOf('.'));
                                if (!dbItems.Contains(procName))
                                    dbItems.Add(procName);
                                // nodeMap keeps the full trimmed text; later output matches it
                                // against "procedure." to attach each field to its request.
                                mapInfo.Add(new XSDMappingInfo() {
                                    nodeName = name,
                                    nodeType = dataType,
                                    nodeMap = o[2].Text.Trim()
                                });
                            }
                        }
                        else
                        {
                            lines.AppendLine("/>");
                        }
                    }
                    else
                        extRootElement += "\t\t\t<xsd:element name=\"" + name + "\" type=\"xsd:" + type + "\" minOccurs=\"0\"/>" + Environment.NewLine;
            }
            // Closes the last open group, since no following group row did so.
            if (currGroup != null)
            {
                lines.AppendLine("\t</xsd:sequence>");
                lines.AppendLine("</xsd:group>");
            }
            // Include files are built only when at least one mapped element exists. Save errors
            // are shown in an error dialog and not rethrown, so the method still goes on to return
            // its text.
            if (!IncludeIsCreated)
            {
                List<SolmeNex.DataExchange.FileManager.FileInfo> files = new List<SolmeNex.DataExchange.FileManager.FileInfo>();

                if (dbItems.Count > 0 && mapInfo.Count > 0)
                {
                    files.Add(getIncludeData(dbItems, mapInfo, extName, "OLD"));
                    files.Add(getIncludeData(dbItems, mapInfo, extName, "NEW"));
                    files.Add(getIncludeData(dbItems, mapInfo, extName, "CONFIG"));
                }

                try
                {
                    if (files != null && files.Count > 0)
                    {
                        var fm = new FileManager();
                        fm.CustomErrorPopupOwner = SolmeNex.Core.Utils.SubActiveWindow;
                        fm.SaveByList(files, FileManager.ProcessMode.AUTO);
                    }
                }
                catch (Exception e)
                {
                    var oTaskDialogOptions = new TaskDialogOptions
                    {
                        MainIcon = VistaTaskDialogIcon.Error,
                        Owner = SolmeNex.Core.Utils.SubActiveWindow,
                        Title = "Failed",
                        MainInstruction = e.Message,
                        CustomButtons = new[] { "&OK" },
                        AllowDialogCancellation = false
                    };
                    TaskDialogResult oTaskDialogResult = TaskDialog.Show(oTaskDialogOptions);
                }
            }
            // With retMapping, a warehouse group yields the XSLT template; any other group yields
            // one line such as "bondExt|sp|rate!F!sp.rate;" followed by a newline, where each
            // procedure is followed by its node!type!map entries.
            if (retMapping)
            {
                if (isWarehouseProcessing(baseGroupName))
                {
                    return getWarehouseMappingExtension(dbItems, mapInfo, baseElementName, extName, baseGroupName);
                }
                else
                {
                    StringBuilder mapping = new StringBuilder();
                    mapping.Append(extName + "Ext|");
                    foreach (string procName in dbItems)
                    {
                        mapping.Append(procName + "|");

                        string prefix = procName + ".";
                        foreach (XSDMappingInfo info in mapInfo)
                            if (info.nodeMap.StartsWith(prefix))
                                mapping.AppendFormat("{0}!{1}!{2};", info.nodeName, info.nodeType, info.nodeMap);
                    }
                    mapping.AppendLine();
                    return mapping.ToString();
                }
            }
            else
            {

                // The type name is extName with its first letter upper-cased, "bond" giving
                // "Bond"; extName must be non-empty here.
                string objName = char.ToUpper(extName[0]) + extName.Substring(1);
                StringBuilder data = new StringBuilder();

                // Builds the XSD fragment. Type Bond extends PanelName with one customExtensions
                // element of type BondCustomExtension. Element bond joins a substitution group,
                // and BondCustomExtension holds bondExt of type BondExt. BondExt's sequence lists
                // the ungrouped elements and group refs, and the group definitions follow.
                data.AppendFormat("<xsd:complexType name=\"{0}\">{1}", objName, Environment.NewLine);
                data.AppendLine("<xsd:complexContent>");
                data.AppendFormat("<xsd:extension base=\"{0}\">{1}", baseType, Environment.NewLine);
                data.AppendLine("<xsd:sequence>");
                data.AppendFormat("<xsd:element name=\"customExtensions\" type=\"{0}CustomExtension\" minOccurs=\"1\" maxOccurs=\"1\"/>{1}", objName, Environment.NewLine);
                data.AppendLine("</xsd:sequence>");
                data.AppendLine("</xsd:extension>");
                data.AppendLine("</xsd:complexContent>");
                data.AppendLine("</xsd:complexType>");
                string baseElement = null;
                // Maps the base group, case-insensitively, to the substitution group of the new
                // element; any unlisted group name falls back to referenceObject.
                switch (baseGroupName.ToLower())
                {
                    case "referencetransaction": baseElement = "referenceObject"; break;
                    case "warehousetransaction": baseElement = "warehouseObject"; break;
                    case "entitytransaction": baseElement = "entityObject"; break;
                    default: baseElement = "referenceObject"; break;
                }
                data.AppendFormat("<xsd:element name=\"{0}\" type=\"{1}\" substitutionGroup=\"{2}\"/>{3}", extName, objName, baseElement, Environment.NewLine);
                data.AppendFormat("<xsd:complexType name=\"{0}CustomExtension\">{1}", objName, Environment.NewLine);
                data.AppendLine("<xsd:sequence>");
                data.AppendFormat("<xsd:element name=\"{0}Ext\" type=\"{1}Ext\" minOccurs=\"1\"/>{2}", extName, objName, Environment.NewLine);
                data.AppendLine("</xsd:sequence>");
                data.AppendLine("</xsd:complexType>");
                data.AppendFormat("<xsd:complexType name=\"{0}Ext\">{1}", objName, Environment.NewLine);
                data.AppendLine("<xsd:sequence>");
                data.Append(extRootElement);
                data.AppendLine("</xsd:sequence>");
                data.AppendLine("</xsd:complexType>");
                data.Append(lines.ToString());

                return data.ToString();
            }
        }
    }
}
