/*
 * Positions connection slots beside the rows of a grid shape, one slot per row. getTopOffset maps
 * a row index to a vertical position, skipping hidden rows of the spreadsheet and following
 * scrollTopOffset. draw only recomputes positions and sets wasDraw when the slot falls inside the
 * visible band of the owner. ContainFull and GetY then use those values for hit testing and for
 * clamping.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using XSpreadSheet;

namespace CanvasLib
{
    public class DrawSlotAreaGrid : DrawSlotArea
    {
        protected bool isConnectable;
        /// <summary>
        /// Subtracted in getTopOffset so slots move with the scrolled rows.
        /// </summary>
        public double scrollTopOffset = 0;
        /// <summary>
        /// Reset at each draw, so ContainFull returns false until a draw finds the slot inside the
        /// visible band.
        /// </summary>
        protected bool wasDraw = false;
        public DrawSlotAreaGrid(Shape owner, slot_direction_e direction, string label = "", bool isConnectable = true, double owner_slot_height = -1)
            : base(owner, direction, label, owner_slot_height)
        {
            slot_height = BUTTON_HEIGHT;
            this.isConnectable = isConnectable;
        }

        public override double getTopOffset(int idx = -1)
        {
            int index = idx;
            // -1 means use getIndex(); an explicit index is also stored in this.idx, which
            // ContainFull reads later.
            if (index == -1)
                index = getIndex();
            else
                this.idx = index;



            int hidden = 0;
            if (owner is ShapeGrid)
            {
                // Counts the hidden rows above this one so they take no height. Example: index 5
                // with rows 1 and 3 hidden places the slot at visible position 3, that is 3 ×
                // owner_slot_height below the slot-area top before scrolling.
                hidden = ((owner as ShapeGrid).content.Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.HiddenList.Where(row => row.Key < index && row.Value).Count();
            }


            return owner.y + owner._head_height + owner._toolbar_height + owner._tab_panel_height + owner._slotareas_top_offset + (owner_slot_height * (index - hidden) - scrollTopOffset);
        }

        protected override double getLeftOffset()
        {
            if (direction == slot_direction_e.OUT || owner.fullsized)
                return owner.x + SHAPE_MARGIN * 0.5;
            else
                return owner.x + owner.width - BUTTON_HEIGHT - SHAPE_MARGIN * 0.5;
        }

        protected override double getWidth()
        {
            return BUTTON_HEIGHT;
        }

        public override void draw(int idx = -1, bool deletable = false, MouseButtonEventHandler txtLabel_PreviewMouseDown_Handler = null)
        {
            wasDraw = false;

            _contain_deliter = deletable;

            // Calc col placement, centered vertically alongside owner
            slots_top_offset = getTopOffset(idx);
            double width = getWidth();
            double left = getLeftOffset();

            // Calc placement for this specific slot
            slot_margin = getMargin();
            top_offset = slots_top_offset + slot_margin;

            if (!isConnectable) return;
            // The slot lies above the header and toolbar, so it is scrolled out of view and not
            // marked as drawn.
            if (top_offset + getHeight() < owner.y + owner._head_height + owner._toolbar_height) return;

            // The slot reaches the bottom button strip of the owner, so it is also left unmarked.
            if (top_offset + getHeight() >= owner.y + owner.height - BUTTON_HEIGHT) return;

            wasDraw = true;

        }

        internal override bool ContainFull(double my)
        {
            if (!isConnectable || !wasDraw) return false;
            // A hidden row has no slot position to hit.
            if (owner is ShapeGrid && ((owner as ShapeGrid).content.Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.IsHidden(idx)) return false;
            var ay = getTopOffset(idx);
            return my >= ay && my <= ay + getHeight();
        }

        internal override double GetY()
        {
            double c = base.GetY();
            // The lower bound starts below the header, the toolbar, the slot-area offset, the tab
            // panel and 13 more pixels. The header counts only when the owner is a ShapeGrid that
            // is not collapsed. The upper bound is 10 pixels above the footer.
            double min = owner.y + ((owner is ShapeGrid && ((ShapeGrid)owner).IsVisibile != Visibility.Collapsed) ? owner._head_height : 0) + owner._toolbar_height + owner._slotareas_top_offset + owner._tab_panel_height + 13;
            double max = owner.y + owner.height - owner._footer_height - 10;
            return c <= min ? min : c >= max ? max : c;
        }
    }
}
