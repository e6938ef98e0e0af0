/*
 * Hosts a spreadsheet-style grid (a GridPanel wrapping an XSpreadSheetCtrl) inside a canvas shape,
 * with a connection slot on each row on the IN side, the OUT side or both. One constructor builds
 * a new shape from a subtype, giving it a default title and size and optionally seeding it from
 * task settings or from the parent worksheet. The other constructor rebuilds a saved shape from
 * the keys that GetObjectData writes. Three pieces of state carry data between saving and loading:
 * content, gridColumnsSettings (the ordered column layout) and overlayList (named cell matrices).
 * For XSLT sources and receivers on STREAM worksheets, the shape stores a base grid plus one
 * overlay per overlay name and shows the overlay for the current name; other shapes store their
 * cells directly, and on load the saved columns are aligned with the current layout.
 */
#region Using Directives

using System;
using System.Xml.Linq;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;

using Newtonsoft.Json.Serialization;

using SolmeNex.Interfaces;
using SolmeNex.Serialization;
using SolmeNex.Core;

using XSpreadSheet.Tests;


using Xceed.Wpf.Toolkit;

#endregion

namespace CanvasLib
{
    /// <summary>
    /// Shape object, which initially will be of type Grid based Control
    /// </summary>
    public partial class ShapeGrid : Shape, IDataSourceFormSource
    {
        /// <summary>
        /// Raised from the Return-key handler that CreateContent installs on the spreadsheet. The
        /// event arguments carry the row, the column, the direction, the cell expression and the
        /// alias.
        /// </summary>
        public event GridRowClickHandler OnRowClick;

        /// <summary>
        /// Shape content control
        /// </summary>
        public GridPanel content = null;

        /// <summary>
        /// Alternate content if the required data can't be captured through data grid.
        /// </summary>
        protected FrameworkElement alternative_content = null;
        private string _cachedDeserializedDataSettings = null;
        private Dictionary<string, string> _cachedDataSettings = null;

        /// <summary>
        /// Created in both constructors right after initShape, before the content exists.
        /// </summary>
        private ShapeGrid.Drawer _drawer;
        /// <summary>
        /// The size of the shape when expanded. It is saved by GetObjectData and restored first in
        /// the deserializing constructor, where a stored 0 falls back to the current height or
        /// width.
        /// </summary>
        protected double expanded_height;
        protected double expanded_width;
        private const string AmpersandMark = "_U+0026_";
        private XSpreadSheet.Grid.FocusPointChangeHandler mappingControlsCellUpdateHandler;
        private XSpreadSheet.Controls.GridTabPanel.TabSelectedEventHandler mappingControlsTabUpdateHandler;
        private List<int> battingOrderIdx;
        private List<int> assetResolutionOptionsIdx;

        /// <summary>
        /// Changing the flag re-resolves the column settings and reapplies them to the grid.
        /// Assigning the value it already has does nothing.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    updateColumnSettings();
                }
            }
        }

        /// <summary>
        /// Get spreadsheet control
        /// </summary>
        /// <returns>SpreadSheet XSpreadSheetCtr</returns>
        public XSpreadSheet.XSpreadSheetCtrl GetSpreadSheetCtrl()
        {
            // Returns null if the panel hosts some other control, and throws if content has not
            // been created yet.
            return content.Content as XSpreadSheet.XSpreadSheetCtrl;
        }

        /// <summary>
        /// Returns True if the Shape allow and has AlternateContent
        /// </summary>
        protected Boolean hasAlternativeContent = false;
        
        /// <summary>
        /// override serialization
        /// </summary>
        /// <param name="info"></param>
        public override void GetObjectData(CustomSerializationInfo info)
        {
            dataStore.Remove("settingsFromTask"); //on save, remove settings form task. No way to save in case of changes!
            base.GetObjectData(info);
            info.Remove("InternalType");
            info.Add("InternalType", this.GetType().FullName);
            info.Add("direction", direction);
            // The flag is true only for XSLT source or receiver shapes on a STREAM-restricted
            // worksheet. With no worksheet, the null-conditional comparison yields false and the
            // default grid path is used.
            bool isXSLTEJMSTR = (this.ctx as IDrawingCanvas).GetWorksheet()?.xRestriction == WorkSheetRestriction.STREAM && (type == EShapeTypes.SubType.xXSLTSource || type == EShapeTypes.SubType.xXSLTReceiver);

            if (content != null)
            {
                if (!isXSLTEJMSTR) // default grid data
                {
                    List<List<DataCell>> base_data = content.GetBaseData(-1, false, true);
                    // While the shape is collapsed, its values live in the TextBox, so they are
                    // appended as extra rows.
                    if (hasAlternativeContent && IsVisibile == Visibility.Collapsed && alternative_content != null && alternative_content is TextBox)
                    {
                        // serialization of this shape type requires a different storage and save translation logic
                        string[] valuess = (alternative_content as TextBox).Text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries); // need to get content from the alternative panel             
                        // Each non-empty comma-separated token becomes a row of seven cells with
                        // the token in the second cell (index 1). For example, "a,,b" gives two
                        // rows, "a" and "b", because empty entries are dropped.
                        for (int i = 0; i < valuess.Length; i++)
                        {
                            List<DataCell> cell_containers = new List<DataCell>();
                            cell_containers.Add(new DataCell());
                            cell_containers.Add(new DataCell() { Text = valuess[i] });
                            cell_containers.Add(new DataCell());
                            cell_containers.Add(new DataCell());
                            cell_containers.Add(new DataCell());
                            cell_containers.Add(new DataCell());
                            cell_containers.Add(new DataCell());
                            base_data.Add(cell_containers);
                        }
                    }
                    info.Add("base_data", base_data);
                    // The overlay list is written only when it is non-empty. On load, a missing
                    // key leaves the field's initial empty dictionary in place.
                    if (overlayList.Count > 0)
                        info.Add("overlay_list", overlayList);

                    /* Serializing WelriLor XML extension */
                    if (content.IsWelriLor && content.IsWelriLorExt)
                    {
                        info.Add("Extension", content.Extension);
                    }
                }
                else // grid based on overlay 
                {
                    // Stream mode saves the unmodified base grid, plus the current cells as the
                    // overlay for the active overlay name. An empty name is stored as "UNDEFINED",
                    // and the constructor looks it up with the same mapping.
                    info.Add("base_data", content.GetBase());
                    var overlayNameToSave = string.IsNullOrEmpty(GetOverlayName()) ? "UNDEFINED" : GetOverlayName();
                    // Removing and then adding is an overwrite, so the entry for this overlay name
                    // always ends up holding the latest content.GetOverlay() result.
                    if (overlayList.ContainsKey(overlayNameToSave))
                    {
                        overlayList.Remove(overlayNameToSave);
                        overlayList.Add(overlayNameToSave, content.GetOverlay());
                    }
                    else // no existing
                        overlayList.Add(overlayNameToSave, content.GetOverlay());

                    info.Add("overlay_list", overlayList);
                }

            }

            // Collapsed cells are saved only when the content exists. The constructor restores
            // them only when the stored object is a Dictionary<string, List<DataCell>>.
            if (content != null) info.Add("collapsedCells", content.collapsedCells);
            info.Add("gridColumnsSettings", gridColumnsSettings);

            // Visibility is stored as a bool rather than the enum. The constructor collapses the
            // shape only when the key is present and false, so files without the key load as
            // visible.
            if (this._visibility == Visibility.Visible) info.Add("_visibility", true);
            else info.Add("_visibility", false);

            //Repeating Cells
            try
            {

                // Each repeat cell is encoded as "row-column", for example "4-2". The constructor
                // splits on '-' and calls SetIsRepeat for each pair. Any exception here is
                // swallowed, which leaves "repeat_lst" unset.
                List<string> repeat_cells_lst = new List<string>();
                if (content != null)
                {
                    SortedDictionary<int, XSpreadSheet.Grid.CellMetric> metrics = (content.Content as XSpreadSheet.XSpreadSheetCtrl).SpreadSheet.MetricCells.GetDefinedMetrics();
                    foreach (var m in metrics)
                        if (m.Value.IsRepeat) repeat_cells_lst.Add(m.Value.rowIndex + "-" + m.Value.columnIndex);                    
                }
                info.Add("repeat_lst", repeat_cells_lst);
            }
            catch { }

            
            // These sizes are written last and unconditionally. The constructor reads them before
            // anything else to size the shape.
            info.Add("expanded_height", expanded_height);
            info.Add("expanded_width", expanded_width);
        }

        /// <summary>
        /// Only runs when both the content and a settings dictionary exist. The current grid is
        /// re-resolved into column settings, which then replace the stored ones, and the grid is
        /// rebuilt from them.
        /// </summary>
        private void updateColumnSettings()
        {
            if (content != null && gridColumnsSettings != null)
            {
                gridColumnsSettings = content.ResolveColumnsSettings(); // check new column names / data to old (save user inputs)
                content.SetColumns(gridColumnsSettings); // restructure data grid
            }

        }

        /// <summary>
        /// An ordered map whose keys are column names. Their order matches the cell order in each
        /// row of base_data, which is what lets the constructor map a saved cell position to a
        /// column.
        /// </summary>
        private OrderedDictionary gridColumnsSettings = new OrderedDictionary();

        /// <summary>
        /// Keyed by overlay name. An empty name is stored as "UNDEFINED". Entries are filled only
        /// in the stream-mode XSLT paths of saving and loading, and read through
        /// GetOverlayMatrixByName.
        /// </summary>
        private Dictionary<string, List<List<DataCell>>> overlayList = new Dictionary<string, List<List<DataCell>>>(); //contains differences between base_data and user data.

        /// <summary>
        /// Represents the shape direction, by default is both
        /// </summary>
        public x_content_direction direction = x_content_direction.BOTH; //what is the shape direction

        /// <summary>
        /// Constructor - initializes an instance of this class from XML input
        /// </summary>
        /// <param name="ctx">Canvas context</param>
        /// <param name="info">Serialization info</param>
        public ShapeGrid(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            //initial handling of the old worksheets.
            expanded_height = info.GetDouble("expanded_height");
            // The expanded size is read before initShape because height and width must already
            // hold it when the content height is derived below.
            expanded_width = info.GetDouble("expanded_width");
            if (expanded_height == 0) //fallback for old generated files
                expanded_height = height;
            if (expanded_width == 0)
                expanded_width = width;
            // The shape always starts expanded. A saved collapsed state is applied later through
            // IsVisibile.
            height = expanded_height;
            width = expanded_width;
            initShape(type);

            _drawer = new ShapeGrid.Drawer(this);
            // The slot lists are emptied here and rebuilt with the right direction by
            // CreateContent.
            inSlotAreas.Clear();
            outSlotAreas.Clear();

            direction = (x_content_direction)info.GetInt32("direction");
            // These titles overwrite whatever title the base constructor loaded. The listed
            // parameter-like subtypes keep the loaded title unchanged.
            switch (type)
            {
                case EShapeTypes.SubType.xIncludeInterfaceOut:
                    title = "Inbound";
                    break;
                case EShapeTypes.SubType.xIncludeInterfaceIn:
                    title = "Outbound";
                    break;
                case EShapeTypes.SubType.xXSLTExternalParams:
                case EShapeTypes.SubType.xXSLTGeneralParams:
                case EShapeTypes.SubType.xInParams:
                case EShapeTypes.SubType.xOutParams:
                case EShapeTypes.SubType.xGlobalVarsSource:
                case EShapeTypes.SubType.xTranslatorJoinDataSet:
                case EShapeTypes.SubType.xTranslatorJoinResult:
                case EShapeTypes.SubType.xTranslatorJoinKeys:
                case EShapeTypes.SubType.xStreamingOutput:
                    break;
                default:
                    if (direction == x_content_direction.IN)
                        if (string.IsNullOrEmpty(info.GetString("title")))
                            title = "Destination";
                        else
                            title = info.GetString("title");
                    else if (direction == x_content_direction.OUT)
                    {
                        // For a source, only the part from the last backslash is kept, including
                        // the backslash. For example, "C:\data\in.xml" becomes "Source: \in.xml",
                        // and a title without a backslash becomes plain "Source".
                        string t = title;
                        if (!string.IsNullOrEmpty(title) && title.LastIndexOf("\\") >= 0)
                            title = "Source: " + t.Substring(t.LastIndexOf("\\"));
                        else
                            title = "Source";
                    }
                    break;
            }
            // Shapes saved with an Unknown subtype are upgraded to receiver or source by
            // direction. A BOTH-direction shape stays Unknown. The title switch above has already
            // run with the old subtype.
            if (direction == x_content_direction.IN && type == EShapeTypes.SubType.Unknown)
                type = EShapeTypes.SubType.xReceiver;
            if (direction == x_content_direction.OUT && type == EShapeTypes.SubType.Unknown)
                type = EShapeTypes.SubType.xSource;


            /* Setting default parameters, from legacy construct method. */
            /* ----------------------------------------------------------*/
            int content_height = (int)(expanded_height - _head_height - _footer_height);

            // CreateContent must come first: it assigns content, and the cell boxes, the collapsed
            // cells and the column resolution below all dereference it.
            CreateContent(content_height);

            CreateComboBoxesInCells();

            CreateEnumBoxesInCells();


            // The key is checked with GetObject first, so an older file that lacks it does not
            // reach GetBool.
            if (info.GetObject("_visibility") != null && !info.GetBool("_visibility"))
                IsVisibile = Visibility.Collapsed;
            /* -------------------------------------------------------*/

            CreateHeaderIcon();

            AddRowContextMenu();

            //if existing content wired up then restore it
            object base_data = info.GetObject<List<List<DataCell>>>("base_data");
            // The saved collapsed-cell map replaces the panel's own only when it deserializes to
            // the expected type.
            var collapsedCells = info.GetObject("collapsedCells") as Dictionary<string, List<DataCell>>;

            if (collapsedCells != null) this.content.collapsedCells = collapsedCells;

            // newCols is the column layout the freshly created grid has now. The saved settings
            // are compared with it below.
            var newCols = content.ResolveColumnsSettings();
            var deserialized = info.GetObject("gridColumnsSettings") as OrderedDictionary;
            // Older files stored the settings as a generic OrderedDictionary<string,
            // ColumnSettings>. Its entries are copied, in index order, into a non-generic
            // OrderedDictionary so that both formats are handled the same way afterwards.
            if (deserialized == null && info.GetObject("gridColumnsSettings") is OrderedDictionary<string, GridPanel.ColumnSettings>)
            {
                deserialized = new OrderedDictionary();
                var obs = info.GetObject("gridColumnsSettings") as OrderedDictionary<string, GridPanel.ColumnSettings>;
                for (var i = 0; i < obs.Count; i++) {
                    deserialized.Add(obs.KeyOfIndex(i), obs[i]);
                }
            }
            gridColumnsSettings = deserialized ?? content.ResolveObsoleteColumnsSettings(); //if deserialized == null then try to old serialization, if not - keep new gridColumnsSettings

            if (base_data != null)  //the content can contain no data so check for records before reading
            {
                try {
                    if (base_data is List<List<DataCell>>)
                    {
                        List<List<DataCell>> data = base_data as List<List<DataCell>>;
                        // For each saved column no longer in the current layout, the cell at that
                        // position is removed from every row, last position first. Example: saved [A, B, C] and current
                        // [A, C] drop index 1 from each row.
                        for (var i = gridColumnsSettings.Count - 1; i >= 0; i--)
                            if (!newCols.Contains(gridColumnsSettings.Cast<DictionaryEntry>().ElementAt(i).Key.ToString()))
                            {
                                foreach (var row in data)
                                    row.RemoveAt(i);
                            }

                        // Each current column that the saved layout lacks gets an empty cell
                        // inserted at its index, first position first. Continuing the example,
                        // saved [A, C] and current [A, C, D] insert an empty cell at index 2.
                        for (var i = 0; i < newCols.Count; i++)
                            if (!gridColumnsSettings.Contains(newCols.Cast<DictionaryEntry>().ElementAt(i).Key.ToString()))
                            {
                                foreach (var row in data)
                                    row.Insert(i, new DataCell());
                            }

                        // After alignment, the row cells follow newCols, so that layout becomes
                        // the stored settings and is applied to the grid before the cells are
                        // composed into it.
                        gridColumnsSettings = newCols;
                        content.SetColumns(newCols);

                        content.ProcessFormat();

                        // General XSLT parameters are loaded through their own setter. Every other
                        // subtype composes the cells and then calls Reset to add checkboxes,
                        // refresh filters and scroll to the top.
                        if (type == EShapeTypes.SubType.xXSLTGeneralParams)
                            SetXSLTGenParamsGrid(data);
                        else
                        {
                            content.ComposeByCells(data);
                            Reset();
                        }


                    }
                    else if (base_data is string && !string.IsNullOrEmpty(base_data as string))
                    {
                        string welrilor = "";
                        string additionalSchema = "";
                        if (dataStore.ContainsKey("additionalSchema"))
                        {
                            additionalSchema = dataStore["additionalSchema"];
                        }
                        welrilor = base_data as string;
                        XDocument welrilor_XML = XDocument.Parse(welrilor);

                        content.ComposeByXML(welrilor_XML, additionalSchema, false);


                    }
                    // This is the same stream condition GetObjectData uses. In this mode, the
                    // cells shown are the overlay for the current name, not the raw base data.
                    if ((this.ctx as IDrawingCanvas).GetWorksheet()?.xRestriction == WorkSheetRestriction.STREAM && (type == EShapeTypes.SubType.xXSLTSource || type == EShapeTypes.SubType.xXSLTReceiver))
                    {
                        object overlays = info.GetObject<Dictionary<string, List<List<DataCell>>>>("overlay_list");
                        // An empty overlay name is looked up under "UNDEFINED". On save,
                        // GetObjectData applies the same mapping.
                        var overlayNameToApply = string.IsNullOrEmpty(GetOverlayName()) ? "UNDEFINED" : GetOverlayName();
                        
                        // Files saved before overlays existed only have base data. That data
                        // becomes the overlay for the active name unless one is already present.
                        if (overlays == null) // got base_data only
                        {
                            if (!overlayList.ContainsKey(overlayNameToApply))
                                overlayList.Add(overlayNameToApply, base_data as List<List<DataCell>>);
                        }
                        else // got base_data and overlay list
                        {
                            if (overlays is Dictionary<string, List<List<DataCell>>>) // new implementation
                            {                                
                                // process desired overlay / check for error
                                string[] expectetOverlayNames = (this.ctx as IDrawingCanvas).GetWorksheet().xNamesOverlay;
                                // The loaded dictionary replaces the field. Each overlay name that
                                // the worksheet lists but the file lacks is added, pointing at the
                                // same base_data list rather than a copy.
                                overlayList = overlays as Dictionary<string, List<List<DataCell>>>;
                                if (expectetOverlayNames != null)
                                    foreach (string removed in expectetOverlayNames)
                                    {
                                        if (!overlayList.ContainsKey(removed))
                                            if((overlays as Dictionary<string, List<List<DataCell>>>).ContainsKey(removed))
                                                overlayList.Add(removed, (overlays as Dictionary<string, List<List<DataCell>>>)[removed]);
                                            else
                                                overlayList.Add(removed, base_data as List<List<DataCell>>); 
                                    }
                                
                            }
                            else
                            {   //impossible scenario
                                if (!overlayList.ContainsKey(overlayNameToApply))
                                    overlayList.Add(overlayNameToApply, base_data as List<List<DataCell>>);
                            }


                        }

                        // in a rare case, you can reference a spreadsheet that does not have the appropriate overlay - fixup always
                        if (overlayList.ContainsKey(overlayNameToApply))
                        {
                            List<List<DataCell>> overlayMatrix = overlayList[overlayNameToApply];
                            content.ComposeByCells(overlayMatrix, true);
                        }
                        else //fallback
                            content.ComposeByCells(base_data as List<List<DataCell>>, true);
                    }
                    else
                    {
                        // ensure that the overlays are always set...
                        object overlays = info.GetObject<Dictionary<string, List<List<DataCell>>>>("overlay_list");
                        if (overlays != null)
                            overlayList = overlays as Dictionary<string, List<List<DataCell>>>;
                    }
                    
                }
                catch { }
            }

            
            //Deserializaing Extension for WelriLor output & saving Status to extension object.
            object xtension = info.GetObject("Extension");
            if (xtension != null)
            {
                content.Extension = xtension as XExtension;
            }

            /* Setting default parameters, from legacy construct method. */
            /* ----------------------------------------------------------*/
            content.Height = content_height;
            /* -------------------------------------------------------*/
                        
            //Repeat cell Serialization
            try
            {
                // Each entry "row-column" is split on '-' and parsed. For example, "4-2" marks row
                // 4, column 2 as repeating. A malformed entry throws into the empty catch, which
                // also skips the repaint below.
                object repeats = info.GetObject("repeat_lst");
                if (repeats is List<string>)
                {
                    foreach (string cell_str in (repeats as List<string>))
                    {
                        if (string.IsNullOrEmpty(cell_str)) continue;
                        string[] cols_str = cell_str.Split(new char[] { '-' });

                        this.GetSpreadSheetCtrl().SpreadSheet.MetricCells.SetIsRepeat(int.Parse(cols_str[0]), int.Parse(cols_str[1]), true);
                    }                    
                }

                this.GetSpreadSheetCtrl().SpreadSheet.InvalidateVisual();

            }
            catch { }
        
            // The shape is validated again every time the spreadsheet is fetched, both for the
            // cells composed above and for later reloads.
            this.GetSpreadSheetCtrl().SpreadSheet.SpreadSheetFetched +=new EventHandler((object c, EventArgs d) => {
                this.Validate();
            });

            // A condition slot is added only to receivers on a normalization-definition worksheet
            // whose canvas is not Python-based.
            if (this.type == EShapeTypes.SubType.xReceiver
                && (this.ctx as IDrawingCanvas).GetWorksheet() != null
                && (this.ctx as IDrawingCanvas).GetWorksheet().xtype == WorkSheetType.NormalizationDefinition
                && !(this.ctx as IDrawingCanvas).PythonBased)
                this.EnableConditionSlot();
        }       


        /// <summary>
        /// Constructor - initializes an instance of this class
        /// </summary>
        /// <param name="ctx">Canvas Context</param>
        /// <param name="x">X position </param>
        /// <param name="y">Y position</param>
        /// <param name="dir">Direction of content</param>
        public ShapeGrid(Canvas ctx, double x, double y, x_content_direction dir, EShapeTypes.SubType type)
            : base(ctx, x, y, "")
        {
            // The direction and subtype are set before initShape and CreateContent, because the
            // slot areas and the title switch depend on them.
            direction = dir;
            this.type = type;
            initShape(type);

            _drawer = new ShapeGrid.Drawer(this);
            inSlotAreas.Clear();
            outSlotAreas.Clear();

            /* Default Parameters */
            /*--------------------*/
            title = "";
            // The defaults are a 400 content height and a 358 width; the switch below overrides
            // them per subtype. allowTaskGrid controls whether task settings may seed the grid,
            // and autoSwitchForGenParams controls whether data may be pulled from the parent
            // worksheet.
            int content_height = 400;
            width = 358;
            bool allowTaskGrid = false;
            bool autoSwitchForGenParams = false;
            switch (type)
            {
                case EShapeTypes.SubType.xIncludeInterfaceOut:
                    title = "Inbound";
                    width = 190;
                    break;
                case EShapeTypes.SubType.xGlobalVarsSource:
                    title = "Global Vars Source";
                    width = 190;
                    break;
                case EShapeTypes.SubType.xInParams:
                    title = "Input Parameters";
                    width = 190;
                    allowTaskGrid = true;
                    break;
                case EShapeTypes.SubType.xOutParams:
                    title = "Worfklow Parameters";
                    break;
                case EShapeTypes.SubType.xStreamingOutput:
                    title = "Custom output";
                    width = 405;
                    content_height = 97;
                    break;
                case EShapeTypes.SubType.xIncludeInterfaceIn:
                    title = "Outbound";
                    width = 310;
                    break;
                case EShapeTypes.SubType.xXSLTExternalParams:
                    title = "External Params";
                    width = 310;
                    break;
                case EShapeTypes.SubType.xXSLTGeneralParams:
                    title = "XSLT General Params";
                    width = 607;
                    content_height = 180;
                    autoSwitchForGenParams = true;
                    break;
                case EShapeTypes.SubType.xTranslatorJoinDataSet:
                    title = "DataSet";
                    width = 310;
                    content_height = 200;
                    break;
                case EShapeTypes.SubType.xTranslatorJoinResult:
                    title = "Result";
                    width = 410;
                    break;
                case EShapeTypes.SubType.xTranslatorJoinKeys:
                    title = "Keys";
                    width = 200;
                    content_height = 200;
                    break;
                case EShapeTypes.SubType.xXSLTSource:
                    title = "Source";
                    break;
                default:
                    if (direction == x_content_direction.IN)
                        title = "Destination";
                    else if (direction == x_content_direction.OUT)
                        title = "Source";

                    // Only the first shape of a given subtype on the canvas may take its grid from
                    // task settings. All returns true on an empty shape list.
                    if ((this.ctx as IDrawingCanvas).shapes.All(s => s.type != type))
                        allowTaskGrid = true;

                    break;
            }
            // The total height is the header plus the content plus the footer. For example, the
            // XSLT general params subtype with a 21 header and a 21 footer gets 21 + 180 + 21 =
            // 222.
            height = this._head_height + content_height + this._footer_height;
            /* -------------------------------------------------------*/

            CreateContent(content_height);

            // PreFillData runs on the freshly created grid before any task settings are applied,
            // so those settings can override it.
            PreFillData();

            CreateHeaderIcon();

            AddRowContextMenu();

            // If task settings exist, they are applied before the cell boxes are created, so the
            // boxes are built on the final cells.
            bool usingSettingsFromTask = false;
            string sett = "";
            if (allowTaskGrid)
            {
                usingSettingsFromTask = TryToGetSettingsFromTask(out sett);
                if (usingSettingsFromTask)
                {
                    //if saving global schema by double clicking it - we need to save it to settings
                    var ws = (this.ctx as IDrawingCanvas).GetWorksheet();
                    // The settings are also kept in dataStore under "settings", but only when the
                    // worksheet file name contains ".ejmstr".
                    if (ws != null && !string.IsNullOrEmpty(ws.fileName) && ws.fileName.Contains(".ejmstr")) dataStore["settings"] = sett;
                    ApplyGridFromTask(sett);
                }
            }

            CreateComboBoxesInCells();
            CreateCheckBoxesInCells();
            CreateEnumBoxesInCells();

            // The parent worksheet is used only when task settings did not populate the grid. The
            // column count passed to FetchSpreadSheet is the length of the longest row. For
            // example, rows of 2, 5 and 3 cells give 5 columns and 3 rows.
            if (!usingSettingsFromTask && autoSwitchForGenParams)
            {
                switch (type)
                {
                    case EShapeTypes.SubType.xXSLTGeneralParams:
                        List<List<DataCell>> data_for_params;
                        if (TryToGetBaseDataFromParentWS(this.type, out data_for_params))
                        {
                            int maxRowLength = data_for_params.Select((row) => row.Count).ToList().Max();
                            (this.content.Content as XSpreadSheet.XSpreadSheetCtrl).SpreadSheet.FetchSpreadSheet(data_for_params, maxRowLength, data_for_params.Count);
                        }
                        break;
                }
            }

            // The column layout is captured after the grid is filled. It is the baseline that
            // IsReadOnly changes and later saves work from.
            gridColumnsSettings = content.ResolveColumnsSettings();
            this.GetSpreadSheetCtrl().SpreadSheet.SpreadSheetFetched += new EventHandler((object c, EventArgs d) => {
                this.Validate();
            });

            if (this.type == EShapeTypes.SubType.xReceiver
                && (this.ctx as IDrawingCanvas).GetWorksheet() != null
                && (this.ctx as IDrawingCanvas).GetWorksheet().xtype == WorkSheetType.NormalizationDefinition
                && !(this.ctx as IDrawingCanvas).PythonBased)
                this.EnableConditionSlot();

            // On a Python-based canvas, the first receiver shape cannot be deleted: it is marked
            // this way only when no shape already on the canvas is a receiver.
            if(this.type == EShapeTypes.SubType.xReceiver &&
                (this.ctx as IDrawingCanvas).PythonBased &&
                (this.ctx as IDrawingCanvas).shapes.All(s => s.type != EShapeTypes.SubType.xReceiver)
                )
                this.AllowDelete = false;

        }


        /// <summary>
        ///  When a shape reset the scroll bars and make visible the first row.
        /// </summary>
        public void Reset()
        {
            // The grid is reformatted before the checkboxes and enum boxes are rebuilt. Then the
            // filters are refreshed and the scroll position is reset so the first row is visible.
            content.ProcessFormat();

            CreateCheckBoxesInCells();
            ResetEnumBoxes();

            content.UpdateFiltersState();
            content.ResetScroll();
        }

        /// <summary>
        /// The settings string is a serialized string-to-string dictionary. If WorksheetSerializer
        /// returns null, Utils.Deserialize is tried instead. Any exception, including an XML parse
        /// error, is swallowed, leaving the grid as it was.
        /// </summary>
        protected void ApplyGridFromTask(string sett)
        {
            try
            {
                var colSettings = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(sett) ?? Utils.Deserialize<Dictionary<string, string>>(sett);
                if (colSettings != null)
                {
                    // For input parameters, the "data" entry is a serialized list of strings. Each
                    // string becomes a one-cell row, and the list is fetched as a single column.
                    if (this.type == EShapeTypes.SubType.xInParams)
                    {
                        if (colSettings.ContainsKey("data"))
                        {
                            var datalist = WorksheetSerializer.DeserializeObject<List<string>>(colSettings["data"]);

                            if (datalist != null)
                            {
                                var data = new List<List<DataCell>>();
                                foreach (string dataitem in datalist)
                                    data.Add(new List<DataCell>() { new DataCell() { Text = dataitem } });

                                (this.GetSpreadSheetCtrl()).SpreadSheet.FetchSpreadSheet(data, 1, data.Count);
                            }
                        }
                    }
                    else if (colSettings.ContainsKey("xmlResult"))
                    {
                        string welrilor = "";
                        string additionalSchema = "";
                        

                        if (colSettings.ContainsKey("additionalSchema"))
                            additionalSchema = colSettings["additionalSchema"];

                        // The XML result is stored packed and is unpacked before parsing. Any
                        // "additionalSchema" entry is passed along to SetSource.
                        welrilor = WorksheetSerializer.UnpackString(colSettings["xmlResult"]);
                        XDocument welrilor_XML = XDocument.Parse(welrilor);
                        string additionalTtitle = "";
                        
                        // For a source, the file name is cut to the part from its last backslash,
                        // or kept whole if there is none. For example, "C:\x\a.xsd" becomes
                        // "\a.xsd". Destinations get an empty title, and a missing key falls back
                        // to the current title.
                        if (colSettings.ContainsKey("fileName"))
                        {
                            additionalTtitle = colSettings["fileName"];
                            if (!string.IsNullOrEmpty(additionalTtitle))
                            {
                                if (direction == x_content_direction.OUT)
                                {
                                    additionalTtitle = additionalTtitle.Substring(Math.Max(0, additionalTtitle.LastIndexOf("\\")));
                                }
                                else
                                {
                                    additionalTtitle = "";
                                }
                            }
                        }
                        else
                            additionalTtitle = title;

                        this.SetSource(welrilor_XML, additionalTtitle, additionalSchema, colSettings);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, or null when the name is unknown. An
        /// empty overlay name is stored as "UNDEFINED", so callers must use that key.
        /// </summary>
        public List<List<DataCell>> GetOverlayMatrixByName(string overlayName)
        {
            if(this.overlayList.ContainsKey(overlayName))
                return this.overlayList[overlayName];
            return null;
        }

        private double lastOffset = -1; //for binding data!
        private Boolean isRefreshdone = true;

        

        /// <summary>
        /// GetObjectData saves this field as a bool under "_visibility".
        /// </summary>
        protected Visibility _visibility = Visibility.Visible;
        protected double collapsed_height = 20;
        protected double collapsed_width = 180;

        /// <summary>
        /// Create XSSheetControl as content
        /// </summary>
        /// <param name="contentheight">Content control height</param>
        protected void CreateContent(int contentheight)
        {
            // The content is narrower than the shape by one resize border on each side, and the
            // left margin set below offsets it by one border.
            double cont_width = width - 2 * resizeBorderSize;
            if (hasAlternativeContent)
            {
                // The TextBox is created only when alternative content is enabled. It is 2 units
                // narrower than the content, has a fixed height of 22, and is tagged with this
                // shape.
                alternative_content = new TextBox
                {
                    TextAlignment = TextAlignment.Left,
                    Padding = new Thickness(1, 1, 1, 1),
                    Margin = new Thickness(1, 1, 1, 1),
                    FontSize = 10.0,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                    BorderThickness = new Thickness(1),
                    Width = cont_width - 2,
                    Height = 22,
                    Tag = this,
                };
            }

            content = new GridPanel(this, cont_width, contentheight, _slot_height, direction); //first and last slot area for every row

            content.ParentShape = this;

            content.Margin = new Thickness(resizeBorderSize, 0, 0, 0);

            if (content.Content != null && content.Content is XSpreadSheet.XSpreadSheetCtrl)
            {
                (content.Content as XSpreadSheet.XSpreadSheetCtrl).SpreadSheet.CellKeyUpEventListener += new XSpreadSheet.Grid.CellKeyEventHandler((object sender, XSpreadSheet.Grid.CellKeyEventArgs e) =>
                {
                    // Return without Ctrl on columns 1, 3, 9 or 10 is taken over as a row click.
                    // It is marked handled so the spreadsheet does not process the key itself.
                    if (e.OriginEvent.Key == System.Windows.Input.Key.Return && (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                    {
                        if (e.ColInd == 1 || e.ColInd == 3 || e.ColInd == 9 || e.ColInd == 10)
                        {
                            e.Handled = true;

                            GridRowClickEventArgs n_args = new GridRowClickEventArgs();
                            n_args.rowIdx = e.RowInd;
                            n_args.colIdx = e.ColInd;
                            if (direction == x_content_direction.IN)
                                n_args.dir = GridRowClickEventArgs.x_row_direction.IN;
                            else
                                n_args.dir = GridRowClickEventArgs.x_row_direction.OUT;

                            // The row is read as a map from column index to text. The expression
                            // comes from the pressed column and the alias from column 3, and
                            // either stays unset when that cell is absent.
                            SortedDictionary<int, string> row_values = (sender as XSpreadSheet.Grid.SpreadSheetCanvas).GetRowFromMatrix(e.RowInd);
                            if (row_values.ContainsKey(n_args.colIdx))
                                n_args.expression = row_values[n_args.colIdx];

                            if (row_values.ContainsKey(3))
                                n_args.alias = row_values[3];

                            n_args.spreadSheet = sender as XSpreadSheet.XSpreadSheetCtrl;
                            n_args.isDblClick = false;

                            OnRowClick(this, n_args);
                        }
                    }
                });
            }
            // The scroll and row-click events are wired on every new panel.
            content.OnScroll += new ScrollerEventHandler(Grid_OnScroll);
            content.OnRowClick += content_OnRowClick;

            // The slot lists are cleared so that repeated calls do not keep stale slots.
            inSlotAreas.Clear();
            outSlotAreas.Clear();

            // A fixed 3000 slot areas are created for each enabled side. BOTH gets 3000 IN and
            // 3000 OUT slots.
            for (int i = 0; i < 3000; i++)
            {
                if (direction == x_content_direction.IN || direction == x_content_direction.BOTH)
                    inSlotAreas.Add(new DrawSlotAreaGrid(this, DrawSlotArea.slot_direction_e.IN, "value"));
                if (direction == x_content_direction.OUT || direction == x_content_direction.BOTH)
                    outSlotAreas.Add(new DrawSlotAreaGrid(this, DrawSlotArea.slot_direction_e.OUT, "value"));
            }
        }

        /// <summary>
        /// Heights per visibility state. Collapsing keeps the 21 header but zeroes the toolbar, the
        /// footer and the slot-area top offset; the tab panel is 0 in both states.
        /// </summary>
        protected ShapeSizeStates Sizes = new ShapeSizeStates()
        {
            head_height = new Dictionary<Visibility, double>()
            {
                {Visibility.Visible, 21},
                {Visibility.Collapsed, 21}
            },
            toolbar_height = new Dictionary<Visibility, double>() {
                {Visibility.Visible, 30},
                {Visibility.Collapsed, 0}
            },
            tab_panel_height = new Dictionary<Visibility, double>() {
                {Visibility.Visible, 0},
                {Visibility.Collapsed, 0}
            },
            slotareas_top_offset = new Dictionary<Visibility, double>() {
                {Visibility.Visible, 21},
                {Visibility.Collapsed, 0}
            },
            footer_height = new Dictionary<Visibility, double>()
            {
                {Visibility.Visible, 21},
                {Visibility.Collapsed, 0}
            }
        };
    }
}
