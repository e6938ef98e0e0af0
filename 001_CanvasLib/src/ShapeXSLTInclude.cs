using System.Windows.Controls;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// Call of an included XSLT sheet; a double click opens the sheet.
    /// </summary>
    public class ShapeXSLTInclude : Shape
    {
        public ShapeXSLTInclude(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
        }

        public ShapeXSLTInclude(Canvas ctx, double x, double y, EShapeTypes.SubType type)
            : base(ctx, x, y)
        {
            this.type = type;
            if (ctx is IDrawingCanvas)
                title = (ctx as IDrawingCanvas).GetUniqueTitle(EShapeTypes.GetTypeInfo(type).NameBase, this);
        }
    }
}
