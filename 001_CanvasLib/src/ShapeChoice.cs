using System.Windows.Controls;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// A leg of an XSLT choice (xsl:when, or xsl:otherwise when IsDefault).
    /// </summary>
    public class ShapeChoice : ShapeRouterChoice
    {
        public ShapeChoice(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
        }

        public ShapeChoice(Canvas ctx, double x, double y, EShapeTypes.SubType type)
            : base(ctx, x, y, type)
        {
        }
    }
}
