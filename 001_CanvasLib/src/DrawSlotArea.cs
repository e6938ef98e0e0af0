/*
 * Lays out and hit-tests one row of a shape's slot column. The vertical place comes from the
 * slot's index in the owner's in or out list, times owner_slot_height, below the header and
 * toolbar. The horizontal place comes from the direction alone. draw records the offsets and
 * whether the slot is deletable, and ContainDeliter reads that flag, so the delete cross only
 * answers hits after a draw with deletable set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace CanvasLib
{
    /// <summary>
    /// One connection slot of a shape: a band of owner_slot_height in the slot column of its side,
    /// in slots on the left half and out slots on the right half of the shape.
    /// </summary>
    public class DrawSlotArea
    {
        /// <summary>
        /// INPUT and left are other names of IN, OUTPUT and right of OUT.
        /// </summary>
        public enum slot_direction_e { IN, OUT, INPUT = IN, OUTPUT = OUT, left = IN, right = OUT }

        public const double BUTTON_HEIGHT = 10;
        public const double SHAPE_MARGIN = 6;
        const double DELITER_SIZE = 8;

        public Shape owner;
        public string label;
        public int idx = -1;
        public slot_direction_e direction;
        public double slot_height;
        public double owner_slot_height;
        public double top_offset;
        public double slots_top_offset;
        public double slot_margin;
        public double top_offset_additional = 0;
        protected bool _contain_deliter = false;
        public bool IsGlowed = false;

        /// <summary>
        /// owner_slot_height -1 takes the owner's slot height.
        /// </summary>
        public DrawSlotArea(Shape owner, slot_direction_e direction, string label = "", double owner_slot_height = -1)
        {
            this.owner = owner;
            this.direction = direction;
            this.label = label;
            this.owner_slot_height = owner_slot_height < 0 ? owner._slot_height : owner_slot_height;
            // The box is 4 units shorter than its row, which leaves 2 above and below it (see
            // getMargin); a row of 20 gives a 16-high box.
            slot_height = this.owner_slot_height - 4;
        }

        bool IsOut { get { return direction == slot_direction_e.OUT; } }

        public int getIndex()
        {
            // The position in the owner's list wins. A slot not in the list falls back to the last
            // index stored by getTopOffset, or to 0.
            int i = (IsOut ? owner.outSlotAreas : owner.inSlotAreas).IndexOf(this);
            return i < 0 ? (idx < 0 ? 0 : idx) : i;
        }

        public virtual double getTopOffset(int idx = -1)
        {
            int index = idx;
            // Passing an index also stores it in idx, so later GetY and ContainFull calls reuse
            // it; -1 asks the owner's list.
            if (index == -1)
                index = getIndex();
            else
                this.idx = index;
            // Example: owner.y 100, head 20, toolbar 0, row height 20 and index 2 give 100 + 20 +
            // 0 + 2 + 40 = 162, plus top_offset_additional.
            return owner.y + owner._head_height + owner._toolbar_height + 2 + owner_slot_height * index + top_offset_additional;
        }

        protected virtual double getLeftOffset()
        {
            // Out slots start at the middle of the shape.
            return IsOut ? owner.x + owner.width / 2 : owner.x;
        }

        protected virtual double getWidth()
        {
            return owner.width / 2;
        }

        public virtual double getHeight()
        {
            return slot_height;
        }

        public virtual double getMargin()
        {
            return (owner_slot_height - slot_height) / 2;
        }

        /// <summary>
        /// Y of the middle of the slot, where lines attach.
        /// </summary>
        internal virtual double GetY()
        {
            return getTopOffset(idx) + getMargin() + getHeight() / 2;
        }

        internal virtual bool ContainFull(double my)
        {
            double top = getTopOffset(idx);
            // The whole row counts as a hit, margins included, not just the drawn box.
            return my >= top && my <= top + owner_slot_height;
        }

        internal virtual bool ContainFull(Point p)
        {
            double left = getLeftOffset();
            return p.X >= left && p.X <= left + getWidth() && ContainFull(p.Y);
        }

        /// <summary>
        /// The delete cross sits at the outer end of a deletable slot.
        /// </summary>
        internal virtual bool ContainDeliter(double mx)
        {
            if (!_contain_deliter) return false;
            double dx = DeliterX();
            return mx >= dx && mx <= dx + DELITER_SIZE;
        }

        internal bool ContainDeliter(Point p)
        {
            return ContainDeliter(p.X) && ContainFull(p.Y);
        }

        double DeliterX()
        {
            // Example: owner.x 0 and width 100 put an out slot at 50 with width 50, so the cross
            // spans 89 to 97; an in slot's cross starts 3 in from its left edge.
            return IsOut ? getLeftOffset() + getWidth() - DELITER_SIZE - 3 : getLeftOffset() + 3;
        }

        public virtual void draw(int idx = -1, bool deletable = false, MouseButtonEventHandler txtLabel_PreviewMouseDown_Handler = null)
        {
            // NaN stands for the default label width.
            draw(idx, deletable, txtLabel_PreviewMouseDown_Handler, double.NaN);
        }

        /// <summary>
        /// Box, label (at most maxLabelWidth wide unless NaN) and, on a deletable slot, the delete cross.
        /// </summary>
        public virtual void draw(int idx, bool deletable, MouseButtonEventHandler txtLabel_PreviewMouseDown_Handler, double maxLabelWidth)
        {
            // Stored so that ContainDeliter tests the cross only when the last draw showed it.
            _contain_deliter = deletable;
            slots_top_offset = getTopOffset(idx);
            slot_margin = getMargin();
            top_offset = slots_top_offset + slot_margin;
            double left = getLeftOffset();

            Rectangle slot = DrawHelper.GetSmallSlotArea(this, getWidth(), slot_height);
            Canvas.SetTop(slot, top_offset);
            Canvas.SetLeft(slot, left);
            DrawHelper.AddToCanvas(owner.ctx, slot);

            if (!string.IsNullOrEmpty(label))
            {
                TextBlock tb = new TextBlock()
                {
                    Text = label,
                    FontSize = 10,
                    Width = double.IsNaN(maxLabelWidth) ? getWidth() - DELITER_SIZE - 6 : System.Math.Max(maxLabelWidth, 0),
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    TextAlignment = IsOut ? TextAlignment.Right : TextAlignment.Left,
                    IsHitTestVisible = txtLabel_PreviewMouseDown_Handler != null
                };
                if (txtLabel_PreviewMouseDown_Handler != null)
                {
                    tb.Cursor = Cursors.Hand;
                    tb.PreviewMouseDown += txtLabel_PreviewMouseDown_Handler;
                }
                Canvas.SetTop(tb, top_offset);
                // In labels are shifted past the cross column on the left; out labels start 3 in
                // and are right-aligned, so they end before the cross.
                Canvas.SetLeft(tb, IsOut ? left + 3 : left + DELITER_SIZE + 3);
                DrawHelper.AddToCanvas(owner.ctx, tb);
            }

            if (deletable)
            {
                // The cross is centred vertically in the box: with a 16-high box it starts (16 -
                // 8) / 2 = 4 below top_offset.
                DrawHelper.AddToCanvas(owner.ctx, DrawHelper.GetCross(DeliterX(), top_offset + (slot_height - DELITER_SIZE) / 2, DELITER_SIZE));
            }
        }
    }
}
