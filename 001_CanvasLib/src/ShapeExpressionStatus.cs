using System.Windows.Controls;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// Expression block of a status kind (status, warning, evaluate, loop break, continue or wait):
    /// its expression is evaluated for the effect named by its kind, so it gives nothing out.
    /// </summary>
    public class ShapeExpressionStatus : ShapeExpression
    {
        public ShapeExpressionStatus(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            outSlotAreas.Clear();
            AlignHeightBySlots();
        }

        public ShapeExpressionStatus(Canvas ctx, double x, double y, EShapeTypes.SubType type)
            : base(ctx, x, y)
        {
            this.type = type;
            if (ctx is IDrawingCanvas)
                title = (ctx as IDrawingCanvas).GetUniqueTitle(EShapeTypes.GetTypeInfo(type).NameBase, this);
            outSlotAreas.Clear();
            AlignHeightBySlots();
        }
    }
}
