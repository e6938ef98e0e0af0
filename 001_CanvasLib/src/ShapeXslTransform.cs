/*
 * Defines an XSL-transform node on the drawing canvas with exactly one input slot, "value", and
 * one output slot, "result". Both constructors replace the base slots with these two. Two
 * dataStore settings decide where data flows: sourceFormat ("Data" or "File") and resultFormat
 * ("Variable" or "File"). Drawing, slot hit-testing and the property panel all read these same
 * settings, so a slot is hidden and unreachable while its side uses a file. Changing a setting in
 * the panel also removes or rebuilds the node's canvas connections.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CanvasLib.CanvasObject;
using SolmeNex.Serialization;
using SolmeNex.Core;
using CanvasLib.Controls.ScriptBar;
using SolmeNex.Profile;
using XSpreadSheet.Grid;

namespace CanvasLib
{
	public class ShapeXslTransform : ShapeExpression
	{
		public override string title {
			get
			{
				return base.title;
			}
			set
			{
				// Spaces are turned into underscores on every assignment, so "My Transform" is
				// stored as "My_Transform". Other whitespace is kept.
				base.title = value.Replace(' ', '_');
			}
		}

		public override void GetObjectData(CustomSerializationInfo info)
		{
			base.GetObjectData(info);
			info.Remove("InternalType");
			// Replaces the base entry with this class's own full type name.
			info.Add("InternalType", GetType().FullName);
		}

		/// <summary>
		/// Keeps the saved title but rebuilds the slots from scratch, so the saved slot layout is
		/// replaced by the fixed value/result pair.
		/// </summary>
		public ShapeXslTransform(Canvas ctx, CustomSerializationInfo info)
			: base(ctx, info) {
			type = EShapeTypes.SubType.xTranslatorXSLTransform;

			inSlotAreas.Clear();
			outSlotAreas.Clear();

			inSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.IN, "value"));
			outSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.OUT, "result"));
			AlignHeightBySlots();

			CreateHeaderIcon();

			EnableConditionSlot();
		}

		public ShapeXslTransform(Canvas ctx, double x, double y)
			: base(ctx, x, y)
		{
			type = EShapeTypes.SubType.xTranslatorXSLTransform;
			// Asks the canvas for a title built from the type's NameBase that does not clash with
			// other shapes.
			title = GetDrawingCanvas().GetUniqueTitle(EShapeTypes.GetTypeInfo(EShapeTypes.SubType.xTranslatorXSLTransform).NameBase, this);

			inSlotAreas.Clear();
			outSlotAreas.Clear();

			inSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.IN, "value"));
			outSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.OUT, "result"));
			AlignHeightBySlots();

			CreateHeaderIcon();

			EnableConditionSlot();
		}

		/// <summary>
		/// Chooses a 17-by-17 vector icon when one is defined and the old-icon setting is off.
		/// Otherwise it uses a 14-by-14 bitmap. If no bitmap exists, it returns and leaves
		/// header_icon unchanged.
		/// </summary>
		protected override void CreateHeaderIcon()
		{
			string vectorIconDefinition = EShapeTypes.GetTypeInfo(type).Icon_pathString;
			if (!string.IsNullOrEmpty(vectorIconDefinition) && !IWSConfig.useOldIcon)
			{					
				header_vector_icon = new Path()
				{
					Data = Geometry.Parse(vectorIconDefinition),
					Fill = Brushes.Black,
					Stroke = Brushes.Black,
					StrokeThickness = 0.3,
					Stretch = Stretch.Uniform,
					Width = 17,
					Height = 17,
				};				
				header_vector_icon.IsHitTestVisible = false;
			}
			else
			{
				BitmapImage iconBitSource = EShapeTypes.GetTypeIcon(EShapeTypes.GetTypeInfo(type));
				if (iconBitSource == null) return;

				header_icon = new Image()
				{
					Source = iconBitSource,
					Width = 14,
					Height = 14,
				};
			}
		}

		/// <summary>
		/// Returns the index of the first input slot whose full area contains my, when mx lies
		/// between x and the slots' middle line. It returns -1 when the parent is collapsed or the
		/// source is a file.
		/// </summary>
		public override int GetInSlotIdx(double mx, double my) {
			if (isParentCollapsed() || (dataStore.GetDefaultedValue("sourceFormat", "Data") != "Data"))
				return -1;

			if (mx > x && mx < _slotAreasMiddle) {
				for (var i = 0; i < inSlotAreas.Count; i++) {
					if (inSlotAreas[i].ContainFull(my))
						return i; 
				}
			}
			return -1;
		}

		/// <summary>
		/// Mirrors the input test on the right half, from the middle line to x + width, and rejects
		/// hits when the result goes to a file.
		/// </summary>
		public override int GetOutSlotIdx(double mx, double my) {
			if (isParentCollapsed() || (dataStore.GetDefaultedValue("resultFormat", "Variable") != "Variable"))
				return -1;

			if (mx > _slotAreasMiddle && mx < (x + width)) {
				for (var i = 0; i < outSlotAreas.Count; i++) {
					if (outSlotAreas[i].ContainFull(my))
						return i; 
				}
			}
			return -1;
		}

		public override void draw()
		{
			CreateHeaderIcon();
			DrawHelper.DrawFormaterShapeWindow(this, title);
			// Slots and their pointers are drawn only in data and variable modes, matching the hit
			// tests above.
			if (dataStore.GetDefaultedValue("sourceFormat", "Data") == "Data")
			{
				for (var i = 0; i < inSlotAreas.Count; i++) inSlotAreas[i].draw();
				drawInSlotsPointers();
			}
			if (dataStore.GetDefaultedValue("resultFormat", "Variable") == "Variable")
			{
				for (var i = 0; i < outSlotAreas.Count; i++) outSlotAreas[i].draw();
				drawOutSlotsPointers();
			}
			drawValidationIcon();
			drawCondition();
			if (!string.IsNullOrEmpty(Description)) drawComment();
		}

		protected override void FocusSet(bool value) {
			if (!value) 
				return;

			var frame = new StackPanel();			
			var gridLines = new List<List<FrameworkElement>>();
			List<FrameworkElement> line;
			if (!HasOutgoingRelations())
			{
				line = PropsHelper.GetEditablePropLine("Name", title);
				((line[1] as TextBox)).TextChanged += (sender, e) => { 
					this.title = (sender as TextBox).Text; 
					this.GetDrawingCanvas().Refresh(); 
				};
			}
			else line = PropsHelper.GetReadOnlyPropLine("Name", title, "Object has outgoing connections!");
			gridLines.Add(line);
			if (IsConditionAllowed)
			{
				line = PropsHelper.GetEditableCodeBoxLine("Condition", ConditionExpression);
				(line[1] as TextBox).TextChanged += (sender, e) =>
				{
					ConditionExpression = (sender as TextBox).Text;
				};
				gridLines.Add(line);
			}
			// Comment
			line = PropsHelper.GetEditablePropLine("Comment", Description);
			(line[1] as TextBox).TextChanged += (sender, e) => {
				Description = (sender as TextBox).Text;
				this.GetDrawingCanvas().Refresh();
			};
			gridLines.Add(line);
			// Select stylesheet
			var solFolder = SolmeNex.Profile.ProfileDataModel.Instance.solName;
			// The stylesheet browser opens in the solution's rule folder, or in the profile's
			// solution name when no rule folder is set.
			var ruleFolder = ((DrawingCanvas)this.ctx).SolutionDef.RuleFolder;
			var resTypes = new Dictionary<string, string> { { "*.xsl;*.xslt", "eXtensible Stylesheet" }, { "*.*", "All Files" } };
			line = PropsHelper.GetBrowsePropLine("Stylesheet", dataStore.GetDefaultedValue("stylesheet", ""), resTypes, string.IsNullOrEmpty(ruleFolder) ? solFolder : ruleFolder);
			(((line[1] as Grid).Children[0] as TextBox)).TextChanged += (sender, e) =>
			{
				dataStore["stylesheet"] = (sender as TextBox).Text;
			};
			gridLines.Add(line);
			// SourceFileName
			line = PropsHelper.GetEditableCodeBoxLine("Source File Name", dataStore.GetDefaultedValue("file", ""));
			var srcFileNameBox = (line[1] as TextBox);
			// Each file-name box is enabled only while its matching combo is set to "File", and
			// the combo handlers keep this in sync.
			if (dataStore.GetDefaultedValue("sourceFormat", "Data") == "Data") srcFileNameBox.IsEnabled = false;
			srcFileNameBox.TextChanged += (sender, e) => {
				dataStore["file"] = (sender as TextBox).Text;
			};
			gridLines.Add(line);
			// ResultFileName
			line = PropsHelper.GetEditableCodeBoxLine("Result File Name", dataStore.GetDefaultedValue("resultFileName", ""));
			var resFileNameBox = (line[1] as TextBox);
			if (dataStore.GetDefaultedValue("resultFormat", "Variable") == "Variable") resFileNameBox.IsEnabled = false;
			resFileNameBox.TextChanged += (sender, e) => {
				dataStore["resultFileName"] = (sender as TextBox).Text;
			};
			gridLines.Add(line);
			// Source
			line = PropsHelper.GetCombobox("Source", dataStore.GetDefaultedValue("sourceFormat", "Data"), new List<string>() { "File", "Data" });
			var srcSourceCombo = (line[1] as ComboBox);
			srcSourceCombo.SelectionChanged += (sender, e) => {
				if (e.AddedItems.Count > 0) dataStore["sourceFormat"] = (e.AddedItems[0] as string);
				// Switching the source to "File" destroys every incoming connection. Switching
				// back to "Data" re-derives the connections from the expression.
				srcFileNameBox.IsEnabled = dataStore["sourceFormat"] == "File";
				if (dataStore["sourceFormat"] != "Data")
					this.inSlots.ForEach(conn => this.GetDrawingCanvas().destroyConnection(conn, this));
				else
					this.GetDrawingCanvas().SetConnectionsByExpression(this);
				this.GetDrawingCanvas().Refresh();
			};
			gridLines.Add(line);
			// Result
			line = PropsHelper.GetCombobox("Result", dataStore.GetDefaultedValue("resultFormat", "Variable"), new List<string>() { "File", "Variable" });		
			var resSourceCombo = (line[1] as ComboBox);		
			resSourceCombo.SelectionChanged += (sender, e) => {
				if (e.AddedItems.Count > 0) dataStore["resultFormat"] = (e.AddedItems[0] as string);
				resFileNameBox.IsEnabled = dataStore["resultFormat"] == "File";
				// Switching the result to "File" destroys this node's outgoing connections.
				// Switching back to "Variable" resets connections across the whole canvas.
				if (dataStore["resultFormat"] != "Variable")
					this.outSlots.ForEach(conn => this.GetDrawingCanvas().destroyConnection(conn, this));
				else
					this.GetDrawingCanvas().ResetAllConnections();
				this.GetDrawingCanvas().Refresh();
			};
			gridLines.Add(line);
			// Stylesheet parameters
			line = PropsHelper.GetEditableGridLine("XSL Parameters", WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(dataStore.GetDefaultedValue("xslParameters", (string)null), true));
			var xslParamsGrid = (line[1] as ComboBox);
			xslParamsGrid.DropDownClosed += (sender, e) => {
				var grid = (sender as ComboBox);
				if (grid != null && grid.Tag is CanvasLib.Controls.Forms.GridProperties)
					dataStore["xslParameters"] = WorksheetSerializer.SerializeObject(((CanvasLib.Controls.Forms.GridProperties)grid.Tag).Values);
			};
			gridLines.Add(line);
			frame.Children.Add(PropsHelper.GetPropGrid(gridLines));
			this.GetDrawingCanvas().props_win_content.Content = frame;
			// Edits in the script editor replace Expression and then re-derive this node's
			// connections from the new text.
			var gasket = new ScriptEditorGasket() { ScriptValue = this.Expression, owner = this };
			gasket.OnChange += (sender, e) => {
				this.Expression = sender.ScriptValue;
				this.GetDrawingCanvas().SetConnectionsByExpression(this);
			};
			this.GetDrawingCanvas().SetScriptGasket(gasket);
		}
	}
}
