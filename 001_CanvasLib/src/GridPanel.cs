/*
 * Builds a WPF user control around an XSpreadSheet grid that belongs to a canvas shape, and lays
 * out its columns from the shape's type and the panel's content direction. The constructor stores
 * the parent shape, size and direction and then runs grid setup. ResolveColumnsSettings, or the
 * older ResolveObsoleteColumnsSettings, builds an ordered map of ColumnSettings. SetColumns then
 * applies that map to the spreadsheet's column metrics by position, so the order of entries
 * decides which sheet column each setting reaches. Assigning Extension reapplies row settings over
 * the extension block and redraws the sheet.
 */
using CanvasLib.CanvasObject;
using SolmeNex.Controls;
using SolmeNex.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Xceed.Wpf.Toolkit;
using XSpreadSheet;
using XSpreadSheet.Grid;
using XSpreadSheet.Tests;

namespace CanvasLib
{
	/// <summary>
	/// Simple Grid panel
	/// </summary>
	public partial class GridPanel : System.Windows.Controls.UserControl, IFixedDrawObject
	{
		#region constructors

		/// <summary>
		/// Creates new grid panel.
		/// </summary>
		/// <param name="parent">Parent shape.</param>
		/// <param name="width">Panel width.</param>
		/// <param name="height">Panel height.</param>
		/// <param name="rowHeight">Default rows height.</param>
		/// <param name="direction">Grid direction.</param>
		public GridPanel(Shape parent, double width, double height, double rowHeight, ShapeGrid.x_content_direction direction = ShapeGrid.x_content_direction.IN)
		{
			// ParentShape is assigned first because the column resolvers read its IsReadOnly flag,
			// type and canvas context.
			ParentShape = parent;
			Height = height;
			Width = width;

			// Freezing the highlight brush makes it unmodifiable, which lets one shared instance
			// be used for painting without change tracking.
			hi_bg.Freeze();

			// Direction is stored before setupGrid runs, so any read of it during setup sees the
			// constructor argument and not the field's default value.
			this.direction = direction;
			this.setupGrid();
		}

		/// <summary>
		/// Resolves columns based on type.
		/// </summary>
		/// <returns>Columns settings based on type.</returns>
		internal OrderedDictionary ResolveColumnsSettings()
		{
			// A read-only parent shape turns off editing for every column built here. Individual
			// cases below may still lock single columns even when the shape is editable.
			bool EnablePanelEdit = true;
			if (ParentShape.IsReadOnly)
			{
				EnablePanelEdit = false;
			}

			// OrderedDictionary keeps insertion order, and SetColumns maps position to sheet
			// column, not key to column. Because "11" (Type) is inserted after "3", keys and
			// positions differ from there on: Type is sheet column 4, Description 5 and Exclude 6.
			// The direction tests show Expression except for OUT and give it intellisense only for
			// IN, while Value and Alias are hidden for IN.
			var baseColumns = new OrderedDictionary
			{
				{ "0", new ColumnSettings { Caption = "Name", Width = 141, IsEditable = EnablePanelEdit } },
				{ "1", new ColumnSettings { Caption = "Expression", Width = 121, IsVisible = direction != ShapeGrid.x_content_direction.OUT, IsIntellisenseEnabled = direction == ShapeGrid.x_content_direction.IN, IsEditable = EnablePanelEdit } },
				{ "2", new ColumnSettings { Caption = "Value", Width = 121, IsVisible = direction != ShapeGrid.x_content_direction.IN, IsEditable = EnablePanelEdit } },
				{ "3", new ColumnSettings { Caption = "Alias", Width = 121, IsVisible = direction != ShapeGrid.x_content_direction.IN, IsEditable = EnablePanelEdit } },
                { "11", new ColumnSettings { Caption = "Type", Width = 121, IsEditable = false, IsVisible = false} },
                { "4", new ColumnSettings { Caption = "Description", Width = 300, IsEditable = EnablePanelEdit } },
				{ "5", new ColumnSettings { Caption = "Exclude", Width = 80, IsVisible = false, IsComboBoxEnabled = true, IsEditable = EnablePanelEdit } }
			};

			// Only IN panels get the five extra columns. An IN panel therefore has 12 entries,
			// with "6".."10" at positions 7 to 11, while other directions have 7 entries.
			if (direction == ShapeGrid.x_content_direction.IN)
			{
				var inColumn = new OrderedDictionary
				{
					{ "6", new ColumnSettings { Caption = "ContentType", IsEditable = EnablePanelEdit } },
					{ "7", new ColumnSettings { Caption = "ExecuteOn", IsEditable = EnablePanelEdit } },
					{ "8", new ColumnSettings { Caption = "Scope", IsEditable = EnablePanelEdit } },
					{ "9", new ColumnSettings { Caption = "RowsToInclude", Width = 150, IsIntellisenseEnabled = true, IsEditable = EnablePanelEdit } },
					{ "10", new ColumnSettings { Caption = "ConditionToInclude", Width = 150, IsIntellisenseEnabled = true, IsEditable = EnablePanelEdit } }
				};
				// Each pass finds the i-th key by enumerating the entries and takes the value by
				// index. The entries are added in their original order, keeping ContentType
				// through ConditionToInclude together at the end.
				for (int i = 0; i < inColumn.Count; i++)
				{
					baseColumns.Add(inColumn.Cast<DictionaryEntry>().ElementAt(i).Key.ToString(), inColumn[i]);
				}
			}
			if (ParentShape != null)
			{
				// IOT receiver worksheets show only ExecuteOn and a narrow "Condition" column
				// among the IN-only columns. Keys "6".."10" only exist for IN direction, so this
				// block applies to IN panels only.
				if (direction == ShapeGrid.x_content_direction.IN &&
					ParentShape.ctx != null && ParentShape.type == EShapeTypes.SubType.xReceiver &&
                    (ParentShape.ctx as IDrawingCanvas).GetWorksheet() != null &&
                    (ParentShape.ctx as IDrawingCanvas).GetWorksheet().xtype == SolmeNex.Interfaces.WorkSheetType.IOTReceiver)
                {
					(baseColumns["5"] as ColumnSettings).IsVisible = false;
					(baseColumns["6"] as ColumnSettings).IsVisible = false;
					(baseColumns["7"] as ColumnSettings).IsVisible = true;
					(baseColumns["8"] as ColumnSettings).IsVisible = false;
					(baseColumns["9"] as ColumnSettings).IsVisible = false;
					(baseColumns["10"] as ColumnSettings).Caption = "Condition";
					(baseColumns["10"] as ColumnSettings).Width = 50;
				}
                // On a Python-based canvas, ExecuteOn and ConditionToInclude are hidden. The null
                // checks rely on the OrderedDictionary indexer returning null for a missing key,
                // which skips these lines on non-IN panels that lack "7" and "10".
                if (ParentShape.ctx is DrawingCanvas && ((DrawingCanvas)ParentShape.ctx).PythonBased)
                {
                    if (baseColumns["7"] != null)
                        (baseColumns["7"] as ColumnSettings).IsVisible = false;
                    if (baseColumns["10"] != null)
                        (baseColumns["10"] as ColumnSettings).IsVisible = false;
                }

                // The per-type switch runs after the IOT and Python adjustments, so wherever a
                // case touches the same column it overrides them. Keys "6" to "10" exist only for
                // IN panels, so cases that touch them rely on the panel having IN direction.
                switch (ParentShape.type)
				{
					case EShapeTypes.SubType.xXSLTSource:
					case EShapeTypes.SubType.xXSLTReceiver:
						// For XSLT source or receiver shapes on an XSLT worksheet, ContentType,
						// ExecuteOn, Scope and RowsToInclude are hidden. ConditionToInclude stays
						// visible.
						if (direction == ShapeGrid.x_content_direction.IN &&
						   (ParentShape.ctx as DrawingCanvas).myws.IsXSLT)
						{
							(baseColumns["6"] as ColumnSettings).IsVisible = false;
							(baseColumns["7"] as ColumnSettings).IsVisible = false;
							(baseColumns["8"] as ColumnSettings).IsVisible = false;
							(baseColumns["9"] as ColumnSettings).IsVisible = false;
						}
						break;
					// Interface-out shapes drop Value and Alias and keep Name, Expression (unless
					// OUT) and Description.
					case EShapeTypes.SubType.xIncludeInterfaceOut:
						(baseColumns["2"] as ColumnSettings).IsVisible = false;
						(baseColumns["3"] as ColumnSettings).IsVisible = false;
						break;
					// Global variable sources hide Value and Description and make Alias read-only,
					// even when the shape itself is editable.
					case EShapeTypes.SubType.xGlobalVarsSource:
						(baseColumns["2"] as ColumnSettings).IsVisible = false;
						(baseColumns["3"] as ColumnSettings).IsEditable = false;
						(baseColumns["4"] as ColumnSettings).IsVisible = false;
						break;
					// Input parameter panels hide Value, Alias and Description.
					case EShapeTypes.SubType.xInParams:
						//omit fixed columns
						(baseColumns["2"] as ColumnSettings).IsVisible = false;
						(baseColumns["3"] as ColumnSettings).IsVisible = false;
						(baseColumns["4"] as ColumnSettings).IsVisible = false;
						break;
					// Output parameter panels widen Name and Expression to 151 and hide every
					// later column. On an IN panel this leaves only Name and Expression showing.
					case EShapeTypes.SubType.xOutParams:
						//omit fixed columns
						(baseColumns["0"] as ColumnSettings).Width = 151;
						(baseColumns["1"] as ColumnSettings).Width = 151;
						(baseColumns["4"] as ColumnSettings).IsVisible = false;
						(baseColumns["5"] as ColumnSettings).IsVisible = false;
						(baseColumns["6"] as ColumnSettings).IsVisible = false;
						(baseColumns["7"] as ColumnSettings).IsVisible = false;
						(baseColumns["8"] as ColumnSettings).IsVisible = false;
						(baseColumns["9"] as ColumnSettings).IsVisible = false;
						(baseColumns["10"] as ColumnSettings).IsVisible = false;
                        (baseColumns["11"] as ColumnSettings).IsVisible = false;
                        break;
                    // Streaming output hides Name and widens Expression to 300. Of the IN-only
                    // columns it keeps only ConditionToInclude, renamed "Condition" and narrowed
                    // to 50.
                    case EShapeTypes.SubType.xStreamingOutput:
                        //omit fixed columns
                        (baseColumns["0"] as ColumnSettings).IsVisible = false;
                        (baseColumns["1"] as ColumnSettings).Width = 300;
                        (baseColumns["4"] as ColumnSettings).IsVisible = false;
                        (baseColumns["5"] as ColumnSettings).IsVisible = false;
                        (baseColumns["6"] as ColumnSettings).IsVisible = false;
                        (baseColumns["7"] as ColumnSettings).IsVisible = false;
                        (baseColumns["8"] as ColumnSettings).IsVisible = false;
                        (baseColumns["9"] as ColumnSettings).IsVisible = false;
                        (baseColumns["10"] as ColumnSettings).Caption = "Condition";
                        (baseColumns["10"] as ColumnSettings).Width = 50;
                        (baseColumns["11"] as ColumnSettings).IsVisible = false;
                        break;
                    // External XSLT parameters hide Value and make Alias read-only, matching the
                    // global-variables case but keeping Description.
                    case EShapeTypes.SubType.xXSLTExternalParams:
						(baseColumns["2"] as ColumnSettings).IsVisible = false;
						(baseColumns["3"] as ColumnSettings).IsEditable = false;
						break;
					// General XSLT parameters fix Name at width 225 and read-only and hide Alias.
					// Clearing IsExpression on Description makes SetColumns give that column a
					// plain decoration scheme.
					case EShapeTypes.SubType.xXSLTGeneralParams:
						//omit fixed columns
						(baseColumns["0"] as ColumnSettings).Width = 225;
						(baseColumns["0"] as ColumnSettings).IsEditable = false;
						(baseColumns["3"] as ColumnSettings).IsVisible = false;
						(baseColumns["4"] as ColumnSettings).IsExpression = false;
						(baseColumns["4"] as ColumnSettings).Width = 235;
						break;
					// Join data-set panels relabel Value as "Sample Data" and hide Alias and
					// Description.
					case EShapeTypes.SubType.xTranslatorJoinDataSet:
						(baseColumns["2"] as ColumnSettings).Caption = "Sample Data";
						(baseColumns["3"] as ColumnSettings).IsVisible = false;
						(baseColumns["4"] as ColumnSettings).IsVisible = false;
						break;
					// Join key panels hide Name and show Expression as "Key Expression". They also
					// hide Description and all IN-only columns.
					case EShapeTypes.SubType.xTranslatorJoinKeys:
						(baseColumns["0"] as ColumnSettings).IsVisible = false;
						(baseColumns["1"] as ColumnSettings).Caption = "Key Expression";
						(baseColumns["4"] as ColumnSettings).IsVisible = false;
						(baseColumns["6"] as ColumnSettings).IsVisible = false;
						(baseColumns["7"] as ColumnSettings).IsVisible = false;
						(baseColumns["8"] as ColumnSettings).IsVisible = false;
						(baseColumns["9"] as ColumnSettings).IsVisible = false;
						(baseColumns["10"] as ColumnSettings).IsVisible = false;
						break;
					// Join result panels hide Expression and Description. They force Alias and the
					// Exclude combo-box column visible, overriding the direction-based defaults.
					case EShapeTypes.SubType.xTranslatorJoinResult:
						(baseColumns["1"] as ColumnSettings).IsVisible = false;
						(baseColumns["3"] as ColumnSettings).IsVisible = true;
						(baseColumns["4"] as ColumnSettings).IsVisible = false;
						(baseColumns["5"] as ColumnSettings).IsVisible = true;
						(baseColumns["6"] as ColumnSettings).IsVisible = false;
						(baseColumns["7"] as ColumnSettings).IsVisible = false;
						(baseColumns["8"] as ColumnSettings).IsVisible = false;
						(baseColumns["9"] as ColumnSettings).IsVisible = false;
						(baseColumns["10"] as ColumnSettings).IsVisible = false;
						break;
				}
			}

			// The caller gets a fresh dictionary each time, so changing it does not affect later
			// calls.
			return baseColumns;
		}

		/// <summary>
		/// Resolves columns based on type.
		/// </summary>
		/// <returns>Columns settings based on type.</returns>
		internal OrderedDictionary ResolveObsoleteColumnsSettings()
		{
			// Same read-only rule as ResolveColumnsSettings: a read-only parent disables editing
			// for all columns.
			bool EnablePanelEdit = true;
			if (ParentShape.IsReadOnly)
			{
				EnablePanelEdit = false;
			}

			// This layout has no Type column, so every key equals its position: Description is
			// column 4 and the IN-only columns are 6 to 10. Description here is 301 wide rather
			// than 300.
			var baseColumns = new OrderedDictionary
			{
				{ "0", new ColumnSettings { Caption = "Name", Width = 141, IsEditable = EnablePanelEdit } },
				{ "1", new ColumnSettings { Caption = "Expression", Width = 121, IsVisible = direction != ShapeGrid.x_content_direction.OUT, IsIntellisenseEnabled = direction == ShapeGrid.x_content_direction.IN, IsEditable = EnablePanelEdit } },
				{ "2", new ColumnSettings { Caption = "Value", Width = 121, IsVisible = direction != ShapeGrid.x_content_direction.IN, IsEditable = EnablePanelEdit } },
				{ "3", new ColumnSettings { Caption = "Alias", Width = 121, IsVisible = direction != ShapeGrid.x_content_direction.IN, IsEditable = EnablePanelEdit } },
				{ "4", new ColumnSettings { Caption = "Description", Width = 301, IsEditable = EnablePanelEdit } },
				{ "5", new ColumnSettings { Caption = "Exclude", Width = 80, IsVisible = false, IsComboBoxEnabled = true, IsEditable = EnablePanelEdit } }
			};

			if (direction == ShapeGrid.x_content_direction.IN)
			{
				var inColumn = new OrderedDictionary
				{
					{ "6", new ColumnSettings { Caption = "ContentType", IsEditable = EnablePanelEdit } },
					{ "7", new ColumnSettings { Caption = "ExecuteOn", IsEditable = EnablePanelEdit } },
					{ "8", new ColumnSettings { Caption = "Scope", IsEditable = EnablePanelEdit } },
					{ "9", new ColumnSettings { Caption = "RowsToInclude", Width = 150, IsIntellisenseEnabled = true, IsEditable = EnablePanelEdit } },
					{ "10", new ColumnSettings { Caption = "ConditionToInclude", Width = 150, IsIntellisenseEnabled = true, IsEditable = EnablePanelEdit } }
				};
				// Copies the IN-only entries in order, exactly as ResolveColumnsSettings does.
				for (int i = 0; i < inColumn.Count; i++)
				{
					baseColumns.Add(inColumn.Cast<DictionaryEntry>().ElementAt(i).Key.ToString(), inColumn[i]);
				}
			}
			// Unlike ResolveColumnsSettings, there is no IOT receiver, Python or XSLT worksheet
			// handling here, and no cases for input, output or streaming parameters.
			if (ParentShape != null)
			{
				switch (ParentShape.type)
				{
					case EShapeTypes.SubType.xIncludeInterfaceOut:
						(baseColumns["2"] as ColumnSettings).IsVisible = false;
						(baseColumns["3"] as ColumnSettings).IsVisible = false;
						break;
					case EShapeTypes.SubType.xGlobalVarsSource:
						(baseColumns["2"] as ColumnSettings).IsVisible = false;
						(baseColumns["3"] as ColumnSettings).IsEditable = false;
						(baseColumns["4"] as ColumnSettings).IsVisible = false;
						break;
					case EShapeTypes.SubType.xXSLTExternalParams:
						(baseColumns["2"] as ColumnSettings).IsVisible = false;
						(baseColumns["3"] as ColumnSettings).IsEditable = false;
						break;
					// Description keeps IsExpression at its default here, so the plain decoration
					// scheme is not applied in this layout.
					case EShapeTypes.SubType.xXSLTGeneralParams:
						//omit fixed columns
						(baseColumns["0"] as ColumnSettings).Width = 225;
						(baseColumns["0"] as ColumnSettings).IsEditable = false;
						(baseColumns["3"] as ColumnSettings).IsVisible = false;
						(baseColumns["4"] as ColumnSettings).Width = 235;
						break;
					case EShapeTypes.SubType.xTranslatorJoinDataSet:
						(baseColumns["2"] as ColumnSettings).Caption = "Sample Data";
						(baseColumns["3"] as ColumnSettings).IsVisible = false;
						(baseColumns["4"] as ColumnSettings).IsVisible = false;
						break;
					case EShapeTypes.SubType.xTranslatorJoinKeys:
						(baseColumns["0"] as ColumnSettings).IsVisible = false;
						(baseColumns["1"] as ColumnSettings).Caption = "Key Expression";
						(baseColumns["4"] as ColumnSettings).IsVisible = false;
						(baseColumns["6"] as ColumnSettings).IsVisible = false;
						(baseColumns["7"] as ColumnSettings).IsVisible = false;
						(baseColumns["8"] as ColumnSettings).IsVisible = false;
						(baseColumns["9"] as ColumnSettings).IsVisible = false;
						(baseColumns["10"] as ColumnSettings).IsVisible = false;
						break;
					case EShapeTypes.SubType.xTranslatorJoinResult:
						(baseColumns["1"] as ColumnSettings).IsVisible = false;
						(baseColumns["3"] as ColumnSettings).IsVisible = true;
						(baseColumns["4"] as ColumnSettings).IsVisible = false;
						(baseColumns["5"] as ColumnSettings).IsVisible = true;
						(baseColumns["6"] as ColumnSettings).IsVisible = false;
						(baseColumns["7"] as ColumnSettings).IsVisible = false;
						(baseColumns["8"] as ColumnSettings).IsVisible = false;
						(baseColumns["9"] as ColumnSettings).IsVisible = false;
						(baseColumns["10"] as ColumnSettings).IsVisible = false;
						break;
				}
			}

			return baseColumns;
		}
		#endregion constructors

		/// <summary>
		/// Applies column settings to the spreadsheet columns.
		/// </summary>
		/// <param name="settings">Columns settings.</param>
		internal void SetColumns(OrderedDictionary settings)
		{
			// Setting i is applied to sheet column i. For example, on an IN panel from
			// ResolveColumnsSettings, key "4" (Description) lands on column 5.
			for (int col = 0; col < settings.Count; col++)
			{
				ColumnSettings column = settings[col] as ColumnSettings;
				var spreadSheet = (this.Content as XSpreadSheet.XSpreadSheetCtrl).SpreadSheet;
				var metrics = (GenericMetrics)spreadSheet.MetricCols;

				// An empty caption leaves the column's existing header text in place.
				if (!string.IsNullOrEmpty(column.Caption))
					metrics.SetCaption(col, column.Caption);

				// A negative width leaves the current width unchanged. Entries built without an
				// explicit Width depend on ColumnSettings' default for this test.
				if (column.Width >= 0)
					spreadSheet.MetricCols.SetWidth(col, column.Width);

				// Visibility and editability are set both ways on every call, so reapplying a
				// layout fully replaces the earlier state of these flags.
				if (column.IsVisible)
					metrics.UnHide(col);
				else
					metrics.Hide(col);

				if (column.IsEditable)
					metrics.EnableEdit(col);
				else
					metrics.DisableEdit(col);

				// The combo box is only switched on here. A column that had it enabled earlier
				// keeps it when a later layout leaves the flag false.
				if (column.IsComboBoxEnabled)
					metrics.SetComboBoxEnable(col, LineMetric.ComboBoxEnabledValues_Line.Enabled);

				// Non-expression columns get a new, empty decoration scheme, replacing whatever
				// highlighting the column had.
				if (!column.IsExpression)
					metrics.SetDecorationScheme(col, new CodeBoxControl.Decorations.DecorationScheme());

				metrics.SetIntellisenseEnabled(col, column.IsIntellisenseEnabled);
				// Limit is set to the number of configured columns, for example 12 for a full IN
				// layout or 7 for other directions.
				metrics.Limit = settings.Count;
			}
		}


		protected string additionalSchema = "";

        protected bool isSetCellValueWithOutFiredEvent = false;

        System.Windows.Controls.ContextMenu contextMenu;

        /// <summary>
        /// Fixed tab identifiers. The mask prefix below is meant to be joined with a suffix rather
        /// than used alone.
        /// </summary>
        public const string _SimpleTabUid = "default_simple";
        public const string _AllTabUid = "default_all";
        public const string _MappedTabUid = "default_mapped";
        public const string _UnmappedTabUid = "default_unmapped";

        private const string _FilterByMaskTabUidPrefix = "default_mask_";
        private const string _Overlay = "use_overlay";
        private const string _MainXSLT = "main_xslt";

        protected System.Windows.Media.Brush hi_bg = new System.Windows.Media.BrushConverter().ConvertFromString("#3380fb76") as System.Windows.Media.SolidColorBrush;
		protected XDocument xd;
        /// <summary>
        /// Set only in the constructor here. It drives which base columns are visible and whether
        /// the IN-only columns exist.
        /// </summary>
        ShapeGrid.x_content_direction direction;

        #region Properties

        /// <summary>
        /// Extension Settings for Repeater Node
        /// </summary>
        private XExtension _extension = null;
		public XExtension Extension {
			get {
				return this._extension; 
			}
			set {
				this._extension = value;
				// Row settings are applied only when an extension is present. Assigning null just
				// clears the reference and leaves rows as they are.
				if (this._extension != null) // Need to make available only when extention container is available.
				{
					// t_end is the last row of the extension block. For rowPos 10 and 6 content
					// items, t_end is 15: rows 13 and 14 get extension-row settings, row 15 gets
					// new-item settings, and rows 10 to 12 are left untouched.
					int t_end = this._extension.rowPos + this._extension.Content.Count - 1;
					for (int r = this._extension.rowPos + 3; r < t_end; r++)
					{
							this.SetSettingsForExtensionRow(r);
					}
					// The last row is handled apart from the loop, which stops before t_end. The
					// sheet is then invalidated so the new row settings are redrawn.
					this.SetSettingsForNewItemRow(t_end);
					(this.Content as XSpreadSheet.XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();
				}
			}
		}

        /// <summary>
        /// A nullable cache: null means no value has been stored yet, as distinct from a stored
        /// false.
        /// </summary>
        protected bool? _cachedIsWelriLorExt = null;
		protected string _cachedContentType = null;

		public Shape ParentShape { get; set; }

		private string _cachedType;
		private string _cachedPanelName;
		private string _cachedPanelType;

		/// <summary>
		/// Starts empty for each panel instance.
		/// </summary>
		List<string> aliasesList = new List<string>();

		private string ext_node_name = "customExtensions";
		EventHandler OnCompose;
		private bool _IsInExpandProcess;

		/// <summary>
		/// Keyed by a string, each entry holds a flat list of cells, while cacheItems below holds a
		/// list of rows of cells per key.
		/// </summary>
		public Dictionary<string, List<DataCell>> collapsedCells = new Dictionary<string, List<DataCell>>();

		public Dictionary<string, List<List<DataCell>>> cacheItems = new Dictionary<string, List<List<DataCell>>>();

		#endregion Properties

		#region
		/// <summary>
		/// Starts false for each new panel.
		/// </summary>
		bool IsFilterSet = false;
        #endregion Properties

        #region Events

        /// <summary>
        /// Occurs on horizontal scroll.
        /// </summary>
        public event ScrollerEventHandler OnScroll;

        /// <summary>
        /// Occurs on click on row - double on text cells, single on tree cells.
        /// </summary>
        public event GridRowClickHandler OnRowClick;

        /// <summary>
        /// Routed event handlers are raised for tree node collapse and expand, alongside the
        /// row-click and scroll events above.
        /// </summary>
        public event System.Windows.RoutedEventHandler OnNodeCollapsed;
        public event System.Windows.RoutedEventHandler OnNodeExpanded;

        #endregion Events
	}
}
