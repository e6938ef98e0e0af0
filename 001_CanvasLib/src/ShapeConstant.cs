/*
 * A constant node on the canvas with no input slots and one output area named "result", drawn in
 * the simple window style. Both constructors force the constant subtype and rebuild that single
 * output, so no slot names need to be saved. The hit-test overrides split the shape horizontally
 * into a body region, a narrow delete strip near the right edge and an output region that starts
 * 70 units in. FocusSet allows the name to be edited only while the shape has no outgoing
 * relations, and it gives the canvas a script editor whose changes only update Expression.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SolmeNex.Serialization;
using System.Windows;
using SolmeNex.Core;
using CanvasLib.Controls.ScriptBar;
using System.IO;
using System.Windows.Media.Imaging;

namespace CanvasLib
{
    public class ShapeConstant : Shape
    {
        public override void GetObjectData(CustomSerializationInfo info)
        {
            // Replaces the stored type name with the runtime full name; unlike the code shape, no
            // output names are added, because the constructor always recreates "result".
            base.GetObjectData(info);
            info.Remove("InternalType");
            info.Add("InternalType", GetType().FullName);
        }

        public ShapeConstant(Canvas ctx, CustomSerializationInfo info)
          : base(ctx, info)
        {
            // The subtype is forced regardless of what the stored data holds.
            type = EShapeTypes.SubType.xFxConst;
            inSlotAreas.Clear();
            outSlotAreas.Clear();
            // Any stored slot counts are ignored; the shape is always rebuilt with a single
            // "result" output.
            outSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.OUT, "result"));
        }

        public ShapeConstant(Canvas ctx, double x, double y)
          : base(ctx, x, y)
        {
            type = EShapeTypes.SubType.xFxConst;

            // The title comes from the canvas, which makes it unique based on the constant type's
            // base name.
            title = (this.ctx as IDrawingCanvas).GetUniqueTitle(EShapeTypes.GetTypeInfo(EShapeTypes.SubType.xFxConst).NameBase, this);
            height = 22;
            out_slots_min = 1;
            // With this header height, the output-area test below starts 3 units above y for
            // shapes built here.
            _head_height = -3;
            inSlotAreas.Clear();
            outSlotAreas.Clear();
            outSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.OUT, "result"));
            CreateHeaderIcon();
        }

        //--------------------------------------------------------------

        protected override void CreateHeaderIcon()
        {
            header_icon = new Image();
            var pathString = EShapeTypes.GetTypeInfo(type).Icon_pathString;

            // Uses a 17 by 17 vector path when the type info has path data and old icons are not
            // requested; otherwise it shows an embedded bitmap instead of one from the type info.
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
                    Height = 17,
                };
                header_vector_icon.IsHitTestVisible = false;
                header_icon.Visibility = Visibility.Collapsed;
            }
            else
            {
                header_icon.Visibility = Visibility.Visible;
                String imgstr = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAgY0hSTQAAeiYAAICEAAD6AAAAgOgAAHUwAADqYAAAOpgAABdwnLpRPAAAABh0RVh0U29mdHdhcmUAUGFpbnQuTkVUIHYzLjM2qefiJQAAAV5JREFUOE/tk90rg1Ecx/c/uZAUSmmlpoZIlJJZKyJJXIyivNUoWvJaG9rwWNiyGJJNtOdCG2XDRnvGo7ALz5aZ+jrnjLk5/4Dyu/98305Hpfq/3AJXtw+wO89gEbyYtR1i0rIH05wLI9NbGJwS0DduQ8+oFa79U3BnWyXwz31kPqEk3/GceEP88RU3dzIuQjGIwSh03Sa+gNXhY3yGwMlUmsAKJAJf3z8hGJIgBiLwiWE0tA/zBebtRwxWUtRZgVZnRHFVG/LUTcQ5Ai+BPb5LVOv7+QJmq4fBLyS2JCdIbOocg5/Eps4Udh2cQ9PYyxeYWNhhnSU521nbbETJdwIKOwm87vajrK6TLzA2s404hUlnNlggmotNnQW3iOXNExRVtvIFhsyObOwwXfu3M4Wp8wqBF9eOUaDR8wXo+9KFaw0DLD7tqq7vQmlNB3MtrDAgv7wFSxu7fIG/+6e+ADP/NQsezLeWAAAAAElFTkSuQmCC";
                byte[] buffer = System.Convert.FromBase64String(imgstr);
                using (MemoryStream stream = new MemoryStream(buffer, 0, buffer.Length))
                {
                    BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                    image.BeginInit();
                    image.StreamSource = stream;
                    // OnLoad reads the whole stream during EndInit, so disposing the stream at the
                    // end of the using block leaves the image intact.
                    image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    image.EndInit();
                    header_icon.Source = image; 
                }
            }
        }

        public override void AlignHeightBySlots()
        {
            //we don't need anything since it is a single-slot shape
        }

        //--------------------------------------------------------------
        //контроль попадания в тело фигуры по проекции курсора
        public override bool ContainHead(double mx, double my)
        {
            if (isParentCollapsed())
                return false;

            // The body spans from the left edge to 20 units short of the right edge over the full
            // height, with strict bounds.
            if (mx > x && mx < x + width - 20)
                if (my > y && my < y + height)
                    return true;

            return false;
        }

        //--------------------------------------------------------------
        //контроль попадания в деле́тер по проекции курсора
        public override bool ContainDeliter(double mx, double my)
        {
            if (isParentCollapsed())
                return false;

            // This 10-unit strip, 30 to 20 units from the right edge, also falls within the
            // ContainHead range, so the order in which a caller checks the two decides which one
            // applies.
            if (mx > x + width - 30 && mx < x + width - 20)
                if (my > y && my < y + height)
                    return true;

            return false;
        }
        public override bool containsInSlotArea(double mx, double my)
        {
            // Always false, because the shape has no input slots to accept incoming links.
            return false;
        }
        public override bool containsOutSlotArea(double mx, double my)
        {
            if (isParentCollapsed())
                return false;

            // The output region runs from 70 units in to the right edge, from y + _head_height
            // down to the bottom.
            if (mx > x + 70 && mx < x + width)
                if (my > y + _head_height && my < y + height)
                    return true;

            return false;
        }

        //--------------------------------------------------------------
        //конкретный выходной слот по проекции курсора
        public override int GetOutSlotIdx(double mx, double my)
        {
            if (isParentCollapsed())
                return -1;

            // The horizontal test covers the full width; each area then decides by the vertical
            // position alone, and -1 means collapsed or no match.
            if (mx > x && mx < x + width)
            {
                for (int i = 0; i < outSlotAreas.Count; ++i)
                {
                    if (outSlotAreas[i].ContainFull(my))
                        return i;
                }
            }
            return -1;
        }

        //--------------------------------------------------------------
        public override void draw()
        {
            // The icon is rebuilt on every draw; there are no input areas, and no comment is
            // drawn.
            CreateHeaderIcon();
            DrawHelper.DrawSimpleShapeWindow(this, this.title);

            //слоты
            for (int i = 0; i < outSlotAreas.Count; ++i)
                outSlotAreas[i].draw();

            drawOutSlotsPointers();
            drawValidationIcon();
            drawCondition();
        }

        //--------------------------------------------------------------
        protected override void FocusSet(bool value)
        {
            if (!value)
                return;

            StackPanel wrp = new StackPanel();
            wrp.Children.Add(PropsHelper.GetHeader("CONSTANT"));
            List<List<FrameworkElement>> data = new List<List<FrameworkElement>>();

            List<FrameworkElement> entry;

            // Renaming is blocked once outgoing relations exist, and a read-only line with the
            // reason is shown instead.
            if (!HasOutgoingRelations())
            {
                entry = PropsHelper.GetEditablePropLine("Name", title);
                (entry[1] as TextBox).TextChanged += (sender, e) =>
                {
                    // Each keystroke writes the title and refreshes the canvas.
                    title = (sender as TextBox).Text;
                    (this.ctx as IDrawingCanvas).Refresh();
                };
            }
            else
                entry = PropsHelper.GetReadOnlyPropLine("Name", title, "Object has outgoing connections!");
            
            data.Add(entry);

            //----------------------------
            wrp.Children.Add(PropsHelper.GetPropGrid(data));
            (this.ctx as IDrawingCanvas).props_win_content.Content = wrp;
            //--------------------------
            ScriptEditorGasket sed = new ScriptEditorGasket() { ScriptValue = Expression, owner = this };
            // Changes only set Expression; the canvas is not asked to rebuild connections here.
            sed.OnChange += (ScriptEditorGasket sender, RoutedEventArgs e) =>
            {
                Expression = sender.ScriptValue;
            };
            (this.ctx as IDrawingCanvas).SetScriptGasket(sed);
        }
    }
}
