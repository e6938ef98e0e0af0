/*
 * Draws one connection slot of a workflow shape: a small slot rectangle at a position computed
 * from the owner's geometry and the slot index. Beside it goes a transparent hit rectangle sized
 * to the measured label, on the left of the slot for OUT slots and on the right otherwise. The
 * label is measured with FormattedText and trimmed to an optional maximum width, and a tooltip
 * shows the full label when trimming shortened it. When a click handler is given, the hit
 * rectangle calls it and passes double clicks and button releases on to the drawing canvas.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CanvasLib
{
    public class DrawSlotAreaWorkflow : DrawSlotArea
    {
        public string Href { get; set; }

        public DrawSlotAreaWorkflow(Shape owner, slot_direction_e direction, string label, double owner_slot_height = -1)
            : base(owner, direction, label, owner_slot_height)
        {
            slot_height = BUTTON_HEIGHT;
        }

        public override double getTopOffset(int idx = -1)
        {
            int index = idx;
            // -1 means use getIndex(); an explicit index is also stored in this.idx.
            if (index == -1)
                index = getIndex();
            else
                this.idx = index;

            // Slots are stacked owner_slot_height apart, starting 3 pixels below the header and
            // shifted by top_offset_additional, with no hidden-row or scroll correction as in the
            // grid variant.
            return owner.y + owner._head_height + 3 + owner_slot_height * index + top_offset_additional;
        }

        protected override double getLeftOffset()
        {
            // OUT slots, and every slot of a full-sized owner, sit at the left edge; the others
            // sit at the right edge, inset by the button width.
            if (direction == slot_direction_e.OUT || owner.fullsized)
                return owner.x + SHAPE_MARGIN * 0.5;
            else
                return owner.x + owner.width - BUTTON_HEIGHT - SHAPE_MARGIN * 0.5;
        }

        protected override double getWidth()
        {
            return BUTTON_HEIGHT;
        }

        public override void draw(int idx = -1, bool deletable = false, MouseButtonEventHandler txtLabel_PreviewMouseDown_Handler = null, double maxLabelWidth = double.NaN)
        {
            _contain_deliter = deletable;

            // Calc col placement, centered vertically alongside owner
            slots_top_offset = getTopOffset(idx);
            double left = getLeftOffset();

            // Calc placement for this specific slot
            slot_margin = getMargin();
            top_offset = slots_top_offset + slot_margin;

            Point pnt = new Point(left, top_offset);
            // The slot rectangle is placed at the computed point and added to the owner's canvas
            // before the label area.
            System.Windows.Shapes.Rectangle slot = DrawHelper.GetSmallSlotArea(this, getWidth(), slot_height);
            Canvas.SetTop(slot, pnt.Y);
            Canvas.SetLeft(slot, pnt.X);
            DrawHelper.AddToCanvas(owner.ctx, slot);

            FormattedText labelFormattedText = new FormattedText(
               label,
               CultureInfo.CurrentUICulture,
               FlowDirection.LeftToRight,
               new Typeface("Lucida Sans,Lucida Grande,Arial,Helvetica,sans-serif"),
               10,
               Brushes.Black
            )
            {
                Trimming = TextTrimming.CharacterEllipsis
            };

            double oldWidth = labelFormattedText.Width;
            // Equals is used because NaN == NaN is false, while NaN.Equals(NaN) is true; NaN means
            // no width limit. A negative limit is raised to 0.
            if (!maxLabelWidth.Equals(double.NaN))
                labelFormattedText.MaxTextWidth = Math.Max(maxLabelWidth, 0);
            // The measured width drops only when the ellipsis trimming cut the text, and only then
            // is the tooltip needed.
            bool isToolTipActivated = Math.Round(oldWidth) > Math.Round(labelFormattedText.Width);
            double width = Math.Round(labelFormattedText.Width);
            // Transparent rectangle the width of the label, used as the clickable label area; its
            // Tag carries the label text.
            System.Windows.Shapes.Rectangle UpGroungRectangleOfSlotName = new System.Windows.Shapes.Rectangle()
            {
                Tag = label,
                Height = slot_height,
                Width = width,
                Fill = Brushes.Transparent,
                Cursor = txtLabel_PreviewMouseDown_Handler == null ? null : Cursors.Hand
            };
            if (!string.IsNullOrEmpty(label) & isToolTipActivated)
                ToolTipService.SetToolTip(UpGroungRectangleOfSlotName, label);

            if (txtLabel_PreviewMouseDown_Handler != null)
            {
                UpGroungRectangleOfSlotName.MouseLeftButtonDown += txtLabel_PreviewMouseDown_Handler;
                // Every double click and every release is forwarded to the canvas, so canvas-level
                // handling still sees these mouse events.
                MouseButtonEventHandler doubleClickHandler = (object s, MouseButtonEventArgs e) =>
                {
                    // Single clicks go only to the given handler.
                    if (e.ClickCount > 1)
                        (owner.ctx as CanvasObject.DrawingCanvas).RaiseEvent(e);
                };
                UpGroungRectangleOfSlotName.MouseLeftButtonDown += doubleClickHandler;
                MouseButtonEventHandler mouseUpHandler = (object s, MouseButtonEventArgs e) =>
                {
                    (owner.ctx as CanvasObject.DrawingCanvas).RaiseEvent(e);
                };
                UpGroungRectangleOfSlotName.MouseLeftButtonUp += mouseUpHandler;
            }


            
            Canvas.SetTop(UpGroungRectangleOfSlotName, pnt.Y);
            // Leaves a 7-pixel gap between slot and label area. Example: a slot at X = 50 with a
            // 40-pixel label gives an OUT label area at X = 3.
            Canvas.SetLeft(UpGroungRectangleOfSlotName, direction == slot_direction_e.OUT ?
                pnt.X - width - 7 :
                pnt.X + getWidth() + 7);
            DrawHelper.AddToCanvas(owner.ctx, UpGroungRectangleOfSlotName);
            // The slot itself gets the full label as tooltip whenever the label is non-empty,
            // trimmed or not.
            if (!string.IsNullOrEmpty(label))
                ToolTipService.SetToolTip(slot, label);

        }
    }
}
