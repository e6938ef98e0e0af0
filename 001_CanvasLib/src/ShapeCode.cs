/*
 * A canvas node for a code block: it has one input slot area and any number of named output slot
 * areas. The output labels are saved through the custom serialization info, and the shape is
 * redrawn from scratch on each draw call. The serialization constructor rebuilds the slots from
 * the counts and names written by GetObjectData, while the position constructor starts with a
 * single input area and no outputs. SetOutSlots matches the output areas against a list of
 * colon-wrapped variable names and then resizes the shape. FocusSet fills the canvas property
 * panel and gives the canvas a script editor; editor changes write Expression and then ask the
 * canvas to rebuild connections from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SolmeNex.Core;
using System.IO;
using System.Windows;
using SolmeNex.Serialization;
using CanvasLib.Controls.ScriptBar;
using System.Windows.Media.Imaging;

namespace CanvasLib
{
    public class ShapeCode : Shape
    {

        //--------------------------------------------------------------
        public override void GetObjectData(CustomSerializationInfo info)
        {
            // The base entries are written first, then the stored type name is replaced with the
            // runtime full name, so a subclass is recorded as itself rather than as the base type.
            base.GetObjectData(info);
            info.Remove("InternalType");
            info.Add("InternalType", GetType().FullName);
            // Labels are stored in outSlotAreas order, and the info constructor pairs them back
            // with slots by index, so this order must match the slot order.
            List<string> outvarsNames = new List<string>();
            foreach (DrawSlotArea o in outSlotAreas)
                outvarsNames.Add(o.label);
            info.Add("outvars_name", outvarsNames);
        }

        //--------------------------------------------------------------
        public ShapeCode(Canvas ctx, CustomSerializationInfo info) : base(ctx, info)
        {
            // Falls back to the code subtype when the stored data carries no subtype.
            if (type == EShapeTypes.SubType.no_type)
                type = EShapeTypes.SubType.xTranslatorCode;
            // Drops whatever slot areas the base constructor produced, so the areas are rebuilt
            // only from the stored counts below.
            inSlotAreas.Clear();
            outSlotAreas.Clear();
            int inAreaCount = info.GetInt32("inSlotAreas");
            // Every restored input area gets the label "vars"; stored input labels are not read.
            for (int i = 0; i < inAreaCount; ++i)
                inSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.IN, "vars"));

            // The i-th stored name becomes the label of the i-th output slot, so the count and the
            // name list must come from the same GetObjectData call.
            var outAreas = info["outvars_name"] as string[];
            int outAreaCount = info.GetInt32("outSlotAreas");
            for (int i = 0; i < outAreaCount; ++i)
            {
                string outarea_name = outAreas[i];
                outSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.OUT, outarea_name));
            }
            // The icon and the condition slot are set up after the slot areas exist, matching the
            // order used in the position constructor.
            CreateHeaderIcon();
            EnableConditionSlot();
        }

        /// <summary>
        /// A new shape starts 180 wide with 20-unit slots, one "vars" input and no outputs.
        /// </summary>
        public ShapeCode(Canvas ctx, double x, double y)
          : base(ctx, x, y)
        {
            width = 180;
            _slot_height = 20;
            type = EShapeTypes.SubType.xTranslatorCode;
            title = "Code";
            inSlotAreas.Clear();
            outSlotAreas.Clear();
            inSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.IN, "vars"));
            // With one input, no outputs and 20-unit slots, the height becomes _head_height + 4 +
            // 20 + 2, that is _head_height + 26.
            AlignHeightBySlots();
            CreateHeaderIcon();
            EnableConditionSlot();
        }

        //--------------------------------------------------------------
        protected override void CreateHeaderIcon()
        {
            // A fresh Image is created on every call, and draw calls this each time.
            header_icon = new Image();
            var pathString = EShapeTypes.GetTypeInfo(type).Icon_pathString;

            // Vector path data from the type info is preferred unless the config asks for old
            // icons; the bitmap image is then collapsed so only the path shows.
            if (!string.IsNullOrEmpty(pathString) && !IWSConfig.useOldIcon)
            {
                header_vector_icon = new System.Windows.Shapes.Path()
                {
                    Data = Geometry.Parse(pathString),
                    Fill = Brushes.Black,
                    Stroke = Brushes.Black,
                    StrokeThickness = 0.3,
                    Stretch = Stretch.Uniform,
                    Width = 17,
                    Height = 15,
                };
                header_vector_icon.IsHitTestVisible = false;
                header_icon.Visibility = Visibility.Collapsed;
            }
            else
            {
                header_icon.Visibility = Visibility.Visible;
                // Without usable path data, the icon is decoded from the base64 bitmap in the type
                // info, and nothing is set if that string is empty.
                var base64Icon = EShapeTypes.GetTypeInfo(type).Icon_base64String;
                if (!string.IsNullOrEmpty(base64Icon))
                {
                    Byte[] imageBytes = System.Convert.FromBase64String(base64Icon);
                    using (MemoryStream stream = new MemoryStream(imageBytes, 0, imageBytes.Length))
                    {
                        BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                        image.BeginInit();
                        image.StreamSource = stream;
                        // OnLoad makes the bitmap read the whole stream during EndInit, which is
                        // why the stream can be disposed when the using block ends.
                        image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        image.EndInit();
                        header_icon.Source = image;
                    }
                }
            }
        }

        //--------------------------------------------------------------
        //контроль попадания в тело фигуры по проекции курсора
        public override bool ContainHead(double mx, double my)
        {
            if (isParentCollapsed())
                return false;

            // The header strip is hit across the full width; all bounds are strict, so the exact
            // edges do not count.
            if (mx > x && mx < x + width)
                if (my > y && my < y + _head_height)
                    return true;

            // Below the header, only the middle is body: with x = 0 and width = 180, a hit needs
            // 20 < mx < 160, which leaves 20 units on each side for the slots.
            if (mx > x + 20 && mx < x + width - 20)
                if (my > y && my < y + height)
                    return true;

            return false;
        }

        //--------------------------------------------------------------
        public override void AlignHeightBySlots()
        {
            // Height follows the larger slot column, for example 1 input and 3 outputs with
            // 20-unit slots gives _head_height + 4 + 60 + 2.
            height = _head_height + 4 + Math.Max(inSlotAreas.Count, outSlotAreas.Count) * _slot_height + 2;
            // The first input area is stretched over the whole body below the header; this indexes
            // element 0, so at least one input area must exist.
            inSlotAreas[0].owner_slot_height = height - _head_height;
        }

        //--------------------------------------------------------------
        public override void draw()
        {
            CreateHeaderIcon();

            DrawHelper.DrawFormaterShapeWindow(this, this.title);

            for (int i = 0; i < inSlotAreas.Count; ++i)
                inSlotAreas[i].draw();
            for (int i = 0; i < outSlotAreas.Count; ++i)
                outSlotAreas[i].draw();

            drawInSlotsPointers();
            drawOutSlotsPointers();
            drawValidationIcon();
            drawCondition();

            if  (!string.IsNullOrEmpty(Description))
            {
                drawComment();
            }


            // Input labels are centred vertically in the input area's span (owner height minus
            // slot height, halved, plus 3) and placed 22 units in from the left edge.
            for (int j = 0; j < inSlotAreas.Count; ++j)
            {
                TextBlock tb = new TextBlock
                {
                    FontFamily = new System.Windows.Media.FontFamily("Arial,Helvetica,sans-serif"),
                    Text = inSlotAreas[j].label,
                    FontSize = 8,
                };
                Canvas.SetTop(tb, y + _head_height + (inSlotAreas[j].owner_slot_height - inSlotAreas[j].slot_height) / 2 + 3);
                Canvas.SetLeft(tb, x + 22);
                DrawHelper.AddToCanvas(ctx, tb);
            }

            // Output labels sit 5 units below each slot's top offset and start at the horizontal
            // middle of the shape.
            for (int j = 0; j < outSlotAreas.Count; ++j)
            {
                TextBlock tb = new TextBlock
                {
                    FontFamily = new System.Windows.Media.FontFamily("Arial,Helvetica,sans-serif"),
                    Text = outSlotAreas[j].label,
                    FontSize = 8,
                    TextAlignment = TextAlignment.Right
                };
                Canvas.SetTop(tb, outSlotAreas[j].getTopOffset(j) + 5);
                Canvas.SetLeft(tb, x + width / 2);
                DrawHelper.AddToCanvas(ctx, tb);
            }
        }

        /// <summary>
        /// Draws the description as wrapped, centred text above the shape, with a small bitmap
        /// marker at the top centre.
        /// </summary>
        protected virtual void drawComment()
        {
            //let it be here
            Point pt = new Point(x + width / 2, y);

            TextBlock tb = new TextBlock()
            {
                Text = this.Description,
                FontSize = 9,
                FontFamily = new System.Windows.Media.FontFamily("Lucida Sans,Lucida Grande,Arial,Helvetica,sans-serif")
            };
            
            tb.Width = width;
            tb.TextAlignment = TextAlignment.Center;
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.TextWrapping = TextWrapping.Wrap;
            DrawHelper.AddToCanvas(ctx, tb);

            Canvas.SetLeft(tb, x);
            // SetBottom counts from the canvas bottom, so ctx.Height - y + 8 puts the text's lower
            // edge 8 units above the shape: with a canvas height of 1000 and y = 300, the bottom
            // offset is 708 and the text ends at 292.
            Canvas.SetBottom(tb, ctx.Height - y + 8);
            

            Image commentClue = new Image();

            //image is here
            String imgstr = "iVBORw0KGgoAAAANSUhEUgAAAAcAAAAICAYAAAA1BOUGAAAAGUlEQVR42mNgIAH8ZyAX/CdLBzrGqYCwnQAn6wr2W1VkMQAAAABJRU5ErkJggg==";
            byte[] buffer = System.Convert.FromBase64String(imgstr);
            using (MemoryStream stream = new MemoryStream(buffer, 0, buffer.Length))
            {
                BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                //метод кеширования (принудительная загрузка)
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.EndInit();
                commentClue.Source = image;
            }

            commentClue.RenderTransform = null;
            // The marker is offset 3 left of centre and 8 above the top edge.
            Canvas.SetLeft(commentClue, pt.X - 3);
            Canvas.SetTop(commentClue, pt.Y - 8);
            DrawHelper.AddToCanvas(ctx, commentClue);
        }

        /// <summary>
        /// Expects entries wrapped as ":name:" and removes matched entries from the caller's
        /// collection, so after the loop it holds only names with no slot yet.
        /// </summary>
        public void SetOutSlots(ObservableCollection<string> vars)
        {
            // Walks from the end so that deleting slot i leaves the indexes of the slots not yet
            // visited unchanged.
            for (int i = outSlotAreas.Count - 1; i >= 0; --i)
            {
                // For example, with outputs a, b and vars ":b:", ":c:", the canvas is asked to
                // delete slot a, ":b:" is dropped from vars, and the leftover ":c:" becomes a new
                // slot labelled c.
                if (!vars.Contains(":" + outSlotAreas[i].label + ":"))
                    (this.ctx as IDrawingCanvas).Shape_OnSlotDeliter(this, new Shape.slotAreaInfo_t { direction = DrawSlotArea.slot_direction_e.OUT, idx = i });
                else
                    vars.Remove(":" + outSlotAreas[i].label + ":");
            }
            foreach (string v in vars)
                outSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.OUT, v.Replace(":", "").Trim()));

            AlignHeightBySlots();
        }


        //--------------------------------------------------------------
        protected override void FocusSet(bool value)
        {
            // The property panel and script editor are only built when the shape gains focus.
            if (!value)
                return;

            StackPanel wrp = new StackPanel();

            //----------------------------
            List<List<FrameworkElement>> data = new List<List<FrameworkElement>>();
            // Name is shown as a plain property line, while Comment below gets an editable line.
            List<FrameworkElement> entry = PropsHelper.GetPropLine("Name", title);

            data.Add(entry);

            entry = PropsHelper.GetEditablePropLine("Comment", Description);

            (entry[1] as TextBox).TextChanged += (sender, e) =>
            {
                // Each text change updates Description and refreshes the canvas, so the comment
                // above the shape is redrawn as the user types.
                Description = (sender as TextBox).Text;
                (this.ctx as IDrawingCanvas).Refresh();
            };


            data.Add(entry);

            //----------------------------
            wrp.Children.Add(PropsHelper.GetPropGrid(data));
            (this.ctx as IDrawingCanvas).props_win_content.Content = wrp;
            //--------------------------
            ScriptEditorGasket sed = new ScriptEditorGasket() { ScriptValue = Expression, owner = this };
            // Expression is assigned before the canvas rebuilds connections, so the rebuild sees
            // the new script text.
            sed.OnChange += (ScriptEditorGasket sender, RoutedEventArgs e) =>
           {
               Expression = sender.ScriptValue;
               (this.ctx as IDrawingCanvas).SetConnectionsByExpression(this);
           };
            (this.ctx as IDrawingCanvas).SetScriptGasket(sed);

        }

        public override string getExportData()
        {
            return base.getExportData();
        }
    }
}
