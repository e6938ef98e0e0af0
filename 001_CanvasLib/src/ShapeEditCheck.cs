/*
 * Defines the edit-check shape as a special shape with two fixed inputs, CONDITION and MESSAGE,
 * and one output, result; both constructors attach the same shared definition.
 */
using System.Windows.Controls;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// Edit check of a translator: when CONDITION fails, MESSAGE is reported.
    /// </summary>
    public class ShapeEditCheck : ShapeSpecial
    {
        public static readonly ShapeSpecialDef shape_def = new ShapeSpecialDef(new[] { "CONDITION", "MESSAGE" }, new[] { "result" });

        public ShapeEditCheck(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            // The loading constructor of the base takes no definition, so it is attached here
            // after loading.
            Def = shape_def;
        }

        public ShapeEditCheck(Canvas ctx, double x, double y)
            : base(ctx, x, y, EShapeTypes.GetTypeInfo(EShapeTypes.SubType.xTranslatorEditcheck).NameBase, EShapeTypes.SubType.xTranslatorEditcheck, shape_def)
        {
        }
    }
}
