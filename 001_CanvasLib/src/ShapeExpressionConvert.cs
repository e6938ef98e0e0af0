using System.Windows.Controls;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// Expression block that converts the value on its in slot (translator "Convert").
    /// </summary>
    public class ShapeExpressionConvert : ShapeExpression
    {
        public ShapeExpressionConvert(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
        }

        public ShapeExpressionConvert(Canvas ctx, double x, double y)
            : base(ctx, x, y)
        {
            type = EShapeTypes.SubType.xTranslatorConvert;
            if (ctx is IDrawingCanvas)
                title = (ctx as IDrawingCanvas).GetUniqueTitle(EShapeTypes.GetTypeInfo(type).NameBase, this);
        }
    }
}
