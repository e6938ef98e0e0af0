using System.Windows.Controls;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// An XSLT for-each loop over the nodes its expression selects; a double click opens its body.
    /// </summary>
    public class ShapeXSLTForEach : Shape
    {
        public ShapeXSLTForEach(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
        }

        public ShapeXSLTForEach(Canvas ctx, double x, double y, EShapeTypes.SubType type)
            : base(ctx, x, y)
        {
            this.type = type;
            if (ctx is IDrawingCanvas)
                title = (ctx as IDrawingCanvas).GetUniqueTitle(EShapeTypes.GetTypeInfo(type).NameBase, this);
        }
    }
}
