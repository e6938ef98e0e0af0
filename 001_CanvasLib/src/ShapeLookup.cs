/*
 * Defines a lookup node on a drawing canvas. It has named input and output slots, a free-text
 * Source, and type-specific options kept as strings in dataStore. The node is created either
 * fresh, with one IN_0 input and three status outputs, or from saved data, where fillParams
 * rebuilds the slot tables from rows of DataCells. Saving runs the other way: Slots2Cells turns
 * the slot tables back into the same three-cell rows. Focusing the node builds a property panel
 * whose edit handlers write straight into the node's fields and dataStore.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using SolmeNex.Serialization;
using XSpreadSheet.Tests;
using SolmeNex.Core;

namespace CanvasLib
{
	public class ShapeLookup : ShapeMultiExpression
	{				
		/// <summary>
		/// Edited from the "Source" line of the property panel and saved under the key "source".
		/// </summary>
		public string Source;
		protected string _serializedSubFunction = "";
		protected bool _visibility = true;
		private double expanded_height = 240;
		private double expanded_width = 360;

		/// <summary>
		/// Restores a saved node: slot rows come from "base_data_in" and "base_data_out", which
		/// fillParams reads only when they are row lists. The condition marker is placed 7 units
		/// left of the shape's x.
		/// </summary>
		public ShapeLookup (Canvas ctx, CustomSerializationInfo info) : base (ctx, info)
		{
			dataStore["exchangeType"] = type.ToString();
			fillParams(info.GetObject("base_data_in"), info.GetObject("base_data_out"));
			_visibility = info.GetBool("_visibility");
			Source = info.GetString("source");
			_serializedSubFunction = info.GetString("_serializedSubFunction");
			IsConditionAllowed = true;
			_conditionObject = new DrawObject(this.ctx, x - 7, y, "");
			_head_height = 20;
		}

		/// <summary>
		/// Builds a new node with one input slot, IN_0, and three output slots: LOOKUP_STATUS,
		/// STATUS and STATUS_MESSAGE.
		/// </summary>
		public ShapeLookup (Canvas ctx, double x, double y, EShapeTypes.SubType type) : base (ctx, x, y, type, 
			new List<string>() { "IN_0" }, new List<string>() { "LOOKUP_STATUS", "STATUS", "STATUS_MESSAGE" })
		{
			dataStore["exchangeType"] = this.type.ToString();
			IsConditionAllowed = true;
			_conditionObject = new DrawObject(this.ctx, this.x - 7, this.y, "");
			UpdateSize();
		}

		/// <summary>
		/// Adds fixed padding after the base layout, and the slot-label width follows the padded
		/// width. For example, a base width of 200 becomes 230, giving a label width of 80.
		/// </summary>
		public override void UpdateSize ()
		{
			base.UpdateSize();
			height += 15;
			width += 30;
			_SlotNameLabelWidth = width - 150;
		}

		/// <summary>
		/// Creates the header icon before base.draw. The settings icon is built afterwards, so it
		/// sits on top of the base drawing.
		/// </summary>
		public override void draw()
		{
			CreateHeaderIcon();
			base.draw();
			icon_settings = new Image();
			string vectorIconDefinition = EShapeTypes.GetTypeInfo(type).Icon_pathString;
			// Uses the vector path only when the type defines one and the old-icon setting is off;
			// otherwise the bitmap header icon is shown.
			if (!string.IsNullOrEmpty(vectorIconDefinition) && !IWSConfig.useOldIcon) {
				header_vector_icon = new Path()
				{
					Data = Geometry.Parse(vectorIconDefinition),
					Fill = Brushes.Black,
					Stroke = Brushes.Black,
					StrokeThickness = 0.3,
					Stretch = Stretch.Uniform,
					Width = 17,
					Height = 15,
				};				
				header_vector_icon.IsHitTestVisible = false;
			} else {
				header_icon.Visibility = Visibility.Visible;
			}
			// Embedded image data used for the settings button in the bottom-left corner of the
			// shape.
			string base64 = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAACKElEQVR4nI2ST0jUQRTHv29mVDQ7RBBEFwmEKGkL2qBc02gFIypBqEslRZ066MWg6NolOwRhdO1kdO1UiSc7qGUYmoJ/2qDaDkFpm+5v3sx7HXYFhRV9t3nD9zPvfb9D2GZ1ZLO7ARjr3CX2/umb4WEFALsdcbatNWWdmyGiFlW9BUXY39CQWszlxmgrcevJExeMsVeMoa71fVV9zsw33VaAGIJEhPMAcqraCABElAfQrarJlgD2STMUTlU/qgoAAoimiXAMwOAGQEd7lqx114moJimuPmOfYOVvYYHZf1aRcwrcAVALoIWICIQmBwDtp9sOVlVXD4jIE1XtV9U6Y2y+rn5nj4j2FvJ/igAJgAdamgFkzFVjzBC1ZZrJWnvGWPu6fLfBK18sXi4sL80lxVW/Wvg3aZ29JyJpV1XVM/v120+nIn1RNS0xEogUwGRZnFJVAnCtdkf9OxV5GGvCHhFZmv+R17UXKHM8PQEgVT4/BqGvNIj2Q9Fb7s+OjI0fqmSyYe+7mP1vZg/2yeDI6LiMjI4JJ8kgswezX/FJ0pk+3FTxzzhm/wLArtLG2nnkQONEKT5/EUQAUEfAyw/TM0crAgLzEIBfgJ5VxV2oZgAgkrQQgQB6C+B9JTEAOBG5rxIzItpRTuHU+hSMoQEi82ozgJmaX9QYYyGwn4oh3AjslwP7JIbQHdh/ijHmpxa+6GaADcY07ttLEsNtALXGukdz3/ObCtfqPwWRHBFtFV7KAAAAAElFTkSuQmCC";
			BitmapImage img = new BitmapImage();
			byte[] binaryImage = System.Convert.FromBase64String(base64);
			using (var stream = new System.IO.MemoryStream(binaryImage, 0, binaryImage.Length))
			{
				img.BeginInit();
				img.StreamSource = stream;
				// OnLoad decodes the whole image during EndInit, so the bitmap stays valid after
				// the using block disposes the memory stream.
				img.CacheOption = BitmapCacheOption.OnLoad;
				img.EndInit();
				icon_settings.Source = img;
			}
			icon_settings.Cursor = Cursors.Hand;
			ToolTipService.SetToolTip(icon_settings, "Settings");
			// Clicking the settings icon asks the canvas to open this node's exchange-property
			// view. The canvas is expected to implement IDrawingCanvas.
			icon_settings.PreviewMouseLeftButtonDown += (sender, e) => {
				IDrawingCanvas dc = this.ctx as IDrawingCanvas;
				dc.ShowExchangeProperties(this);

			};
			// The icon is placed 22 units above the bottom edge and 6 units in from the left edge.
			Canvas.SetTop(icon_settings, y + height - 22);
			Canvas.SetLeft(icon_settings, x + 6);
			DrawHelper.AddToCanvas(ctx, icon_settings);
			if (header_vector_icon != null)
			{
				header_vector_icon.IsHitTestVisible = false;
				Canvas.SetTop(header_vector_icon, y + 3);
				Canvas.SetLeft(header_vector_icon, x + 3);
				header_icon.Cursor = Cursors.Hand;
				DrawHelper.AddToCanvas(ctx, header_vector_icon);
			}
		}

		/// <summary>
		/// Runs only when the node gains focus, and replaces the canvas property window with a new
		/// panel each time.
		/// </summary>
		protected override void FocusSet(bool value) {
			if (!value) 
				return;

			// Get propety grid
			var frame = new StackPanel();
			frame.Children.Add(PropsHelper.GetHeader(EShapeTypes.GetTypeInfo(type).Title));

			var gridLines = new List<List<FrameworkElement>>();
			List<FrameworkElement> line;
			// The name can be edited only while the node has no outgoing relations; otherwise it
			// is shown read-only with a note.
			if (!HasOutgoingRelations())
			{
				line = PropsHelper.GetEditablePropLine("Name", title);
				((line[1] as TextBox)).TextChanged += (sender, e) => {
					this.title = (sender as TextBox).Text;
					(this.ctx as IDrawingCanvas).Refresh();
				};
			}
			else line = PropsHelper.GetReadOnlyPropLine("Name", title, "Object has outgoing connections!");
			gridLines.Add(line);
			// Source
			line = PropsHelper.GetEditablePropLine("Source", this.Source);
			(line[1] as TextBox).TextChanged += (sender, e) =>
			{
				this.Source = (sender as TextBox).Text;
			};
			gridLines.Add(line);
			frame.Children.Add(PropsHelper.GetPropGrid(gridLines));
			frame.Children.Add(PropsHelper.GetLimiter());			
			frame.Children.Add(PropsHelper.GetPropGrid(GetDefaultFocusSetProperties()));
			frame.Children.Add(PropsHelper.GetLimiter());
			// Additional parameters
			gridLines = new List<List<FrameworkElement>>();
			// Each extra option is stored in dataStore as text. Checkboxes write "YES" or "NO" on
			// click.
			if (type == EShapeTypes.SubType.xRunPanel)
			{
				bool? isChecked;
				// - FORCEADDTAGS
				line = PropsHelper.GetEditablePropLine("Force Add Tags", checkDataStoreParam("FORCEADDTAGS") ? dataStore["FORCEADDTAGS"] : "");
				(line[1] as TextBox).TextChanged += (sender, e) => {
					dataStore["FORCEADDTAGS"] = (sender as TextBox).Text;
				};
				gridLines.Add(line);
				// - PANELMESSAGEMAP
				line = PropsHelper.GetEditablePropMuliLine("Panel Message Map", checkDataStoreParam("PANELMESSAGEMAP") ? dataStore["PANELMESSAGEMAP"] : "");
				(line[1] as TextBox).TextChanged += (sender, e) =>
				{
					dataStore["PANELMESSAGEMAP"] = (sender as TextBox).Text;
				};
				gridLines.Add(line);
				// - GENERATEEVENTID
				if (checkDataStoreParam("GENERATEEVENTID")) isChecked = dataStore["GENERATEEVENTID"] == "YES" ? true : false;
				else isChecked = true;
				line = PropsHelper.GetEditableCheckBox("Generate Event ID", isChecked);
				(line[1] as CheckBox).Click += (sender, e) => {
					if ((sender as CheckBox).IsChecked.HasValue && (sender as CheckBox).IsChecked.Value == true)
						dataStore["GENERATEEVENTID"] = "YES";
					else
						dataStore["GENERATEEVENTID"] = "NO";
				};
				gridLines.Add(line);
				// - EXECUTEPANEL
				if (checkDataStoreParam("EXECUTEPANEL")) isChecked = dataStore["EXECUTEPANEL"] == "YES" ? true : false;
				else isChecked = false;
				line = PropsHelper.GetEditableCheckBox("Execute Panel", isChecked);
				(line[1] as CheckBox).Click += (sender, e) => {
					if ((sender as CheckBox).IsChecked.HasValue && (sender as CheckBox).IsChecked.Value == true)
						dataStore["EXECUTEPANEL"] = "YES";
					else
						dataStore["EXECUTEPANEL"] = "NO";
				};
				gridLines.Add(line);
				// - RUNSCRIPTONCE
				if (checkDataStoreParam("RUNSCRIPTONCE")) isChecked = dataStore["RUNSCRIPTONCE"] == "YES" ? true : false;
				else isChecked = false;
				line = PropsHelper.GetEditableCheckBox("Run Scripts Once", isChecked);
				(line[1] as CheckBox).Click += (sender, e) => {
					if ((sender as CheckBox).IsChecked.HasValue && (sender as CheckBox).IsChecked.Value == true) 
						dataStore["RUNSCRIPTONCE"] = "YES";
					else 
						dataStore["RUNSCRIPTONCE"] = "NO";
				};
				gridLines.Add(line);
			}
			else if (type == EShapeTypes.SubType.xDataLookup) {
				bool? isChecked;
				// - FORCEADDTAGS
				line = PropsHelper.GetEditablePropLine("Force Add Tags", checkDataStoreParam("FORCEADDTAGS") ? dataStore["FORCEADDTAGS"] : "");
				(line[1] as TextBox).TextChanged += (sender, e) => {
					dataStore["FORCEADDTAGS"] = (sender as TextBox).Text;
				};
				gridLines.Add(line);
				// - REUSERESULTS
				if (checkDataStoreParam("REUSERESULTS")) isChecked = dataStore["REUSERESULTS"] == "YES" ? true : false;
				else isChecked = false;
				line = PropsHelper.GetEditableCheckBox("Reuse results", isChecked);
				(line[1] as CheckBox).Click += (sender, e) => {
					if ((sender as CheckBox).IsChecked.HasValue && (sender as CheckBox).IsChecked.Value == true) dataStore["REUSERESULTS"] = "YES";
					else dataStore["REUSERESULTS"] = "NO";
				};
				gridLines.Add(line);
			}
			// The extra grid is added only for the two subtypes above; other types get no extra
			// section.
			if (gridLines.Count > 0) {
				frame.Children.Add(PropsHelper.GetPropGrid(gridLines));
			}
			(this.ctx as IDrawingCanvas).props_win_content.Content = frame;
			(this.ctx as IDrawingCanvas).SetScriptGasket(new CanvasLib.Controls.ScriptBar.ScriptEditorGasket());
		}

		/// <summary>
		/// Treats a key with an empty value the same as a missing key. For example, GENERATEEVENTID
		/// = "" falls back to the default of checked.
		/// </summary>
		private bool checkDataStoreParam(string name)
		{
			if (dataStore.ContainsKey(name) && !string.IsNullOrEmpty(dataStore[name]))
				return true;

			return false;
		}

		/// <summary>
		/// Each row needs at least three cells: name, expression and tooltip. Rows are numbered 0,
		/// 1, 2 in list order. Output rows ignore the expression cell. A slot table is replaced
		/// only when its argument is a row list, and sizes and slot areas are then rebuilt from
		/// both tables.
		/// </summary>
		public void fillParams(object base_data_in, object base_data_out = null)
		{			
			int idx = 0;
			if (base_data_in is List<List<DataCell>>)
			{
				_inSlotAreasInfo = new SortedDictionary<int, SlotAreaInfo>();
				foreach (List<DataCell> cellList in base_data_in as List<List<DataCell>>)
				{
					_inSlotAreasInfo.Add(idx, new SlotAreaInfo { Direction = DrawSlotArea.slot_direction_e.IN, Number = idx, Name = cellList[0].Text, Expression = cellList[1].Text, ToolTip = cellList[2].Text });
					idx++;
				}
			}						
			idx = 0;
			if (base_data_out is List<List<DataCell>>)
			{
				_outSlotAreasInfo = new SortedDictionary<int, SlotAreaInfo>();
				foreach (List<DataCell> cellList in base_data_out as List<List<DataCell>>)
				{
					_outSlotAreasInfo.Add(idx, new SlotAreaInfo { Direction = DrawSlotArea.slot_direction_e.OUT, Number = idx, Name = cellList[0].Text, ToolTip = cellList[2].Text });
					idx++;
				}
			}
			UpdateSize();
			GenerateSlotsAreasByInfo();
		}

		public override void GetObjectData (CustomSerializationInfo info)
		{
			base.GetObjectData (info);
			info.Remove ("InternalType");
			// Saves the type name with ShapeLookup replaced by ShapeGridLookup, for example
			// CanvasLib.ShapeLookup becomes CanvasLib.ShapeGridLookup. Header height is saved as
			// 40 in place of the base value.
			info.Add ("InternalType", GetType ().FullName.Replace("ShapeLookup", "ShapeGridLookup"));
			info.Remove ("_head_height");
			info.Add ("_head_height", 40d);
			// Slot rows are written only when a table is non-empty, so a load finds no row list
			// and keeps its existing slot tables.
			if (InSlotAreasInfo.Count != 0) info.Add("base_data_in", Slots2Cells(InSlotAreasInfo));
			if (OutSlotAreasInfo.Count != 0) info.Add("base_data_out", Slots2Cells(OutSlotAreasInfo));
			// Always writes true and the fixed expanded sizes of 240 by 360, whatever the current
			// field values are.
			info.Add ("_visibility", true);
			info.Add ("expanded_height", expanded_height);
			info.Add ("expanded_width", expanded_width);
			info.Add ("source", Source);
			info.Add ("_serializedSubFunction", _serializedSubFunction);
		}

		/// <summary>
		/// Reverses fillParams. Each slot becomes a row of name, expression and tooltip cells,
		/// emitted in ascending slot-number order because the dictionary is sorted.
		/// </summary>
		private List<List<DataCell>> Slots2Cells(SortedDictionary<int, SlotAreaInfo> dict) {
			List<List<DataCell>> result = new List<List<DataCell>>();
			foreach(SlotAreaInfo sa in dict.Values) {
				List<DataCell> line = new List <DataCell>();
				line.Add(new DataCell {Text = sa.Name});
				line.Add(new DataCell {Text = sa.Expression});
				line.Add(new DataCell {Text = sa.ToolTip});
				result.Add(line);
			}
			return result;
		}
	}
}
