/*
 * Defines an XSLT edit-check block that has fixed CONDITION and MESSAGE in slots and a "result"
 * out slot, all taken from one static definition.
 */
using System.Windows.Controls;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// Edit check of an XSLT sheet: when CONDITION fails, MESSAGE is reported.
    /// </summary>
    public class ShapeXSLTEditCheck : ShapeSpecial
    {
        /// <summary>
        /// One definition object is shared by every edit-check block.
        /// </summary>
        public static readonly ShapeSpecialDef shape_def = new ShapeSpecialDef(new[] { "CONDITION", "MESSAGE" }, new[] { "result" });

        public ShapeXSLTEditCheck(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            // After loading, the shared definition replaces whatever slot definitions were read
            // from the file.
            Def = shape_def;
        }

        public ShapeXSLTEditCheck(Canvas ctx, double x, double y)
            : base(ctx, x, y, EShapeTypes.GetTypeInfo(EShapeTypes.SubType.xXSLTEditCheck).NameBase, EShapeTypes.SubType.xXSLTEditCheck, shape_def)
        {
        }
    }
}
