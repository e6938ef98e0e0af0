using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// A workflow gateway (fork, join, merge, decision ...), drawn as a rhomb. Lines come in at its
    /// left corner and go out at its right corner; a click on the left half starts a line into it,
    /// on the right half a line out of it. Each branch of a decision has its own out slot number.
    /// </summary>
    public class ShapeRhomb : Shape
    {
        const double SIZE = 60;

        public ShapeRhomb(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            width = height = SIZE;
        }

        public ShapeRhomb(Canvas ctx, double x, double y, EShapeTypes.SubType type)
            : base(ctx, x, y)
        {
            this.type = type;
            width = height = SIZE;
            if (ctx is IDrawingCanvas)
                title = (ctx as IDrawingCanvas).GetUniqueTitle(EShapeTypes.GetTypeInfo(type).NameBase, this);
        }

        public override void AlignHeightBySlots()
        {
            height = SIZE;
        }

        public override Point GetInPoint(int toIdx)
        {
            return isParentCollapsed() ? parentContainer.GetInPoint(toIdx) : new Point(x - 7, y + height / 2);
        }

        public override Point GetOutPoint(int fromIdx)
        {
            return isParentCollapsed() ? parentContainer.GetOutPoint(fromIdx) : new Point(x + width + 5, y + height / 2);
        }

        public override bool ContainHead(double mx, double my)
        {
            return !isParentCollapsed() && mx > x + width / 4 && mx < x + width * 3 / 4 && my > y && my < y + height;
        }

        public override int GetInSlotIdx(double mx, double my)
        {
            return !isParentCollapsed() && mx > x && mx <= x + width / 4 && my > y && my < y + height ? 0 : -1;
        }

        public override int GetOutSlotIdx(double mx, double my)
        {
            if (isParentCollapsed() || !(mx >= x + width * 3 / 4 && mx < x + width && my > y && my < y + height)) return -1;
            return type == EShapeTypes.SubType.xGatewayDecision ? outSlots.Count : 0;
        }

        public override void draw()
        {
            Path rhomb = DrawHelper.GetRhomb(x, y, SIZE);
            rhomb.Stroke = InFocus ? Brushes.RoyalBlue : Brushes.DarkGray;
            rhomb.StrokeThickness = InFocus ? 1.5 : 1;
            DrawHelper.AddToCanvas(ctx, rhomb);

            TextBlock tb = new TextBlock() { Text = title, FontSize = 10, Width = SIZE + 40, TextAlignment = TextAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
            Canvas.SetLeft(tb, x - 20);
            Canvas.SetTop(tb, y + height + 2);
            DrawHelper.AddToCanvas(ctx, tb);

            drawInSlotsPointers();
            drawOutSlotsPointers();
            drawValidationIcon();
        }
    }
}
