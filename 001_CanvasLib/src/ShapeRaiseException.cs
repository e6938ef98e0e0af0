/*
 * Defines a special shape that takes a CONDITION and a MESSAGE, per its summary raising an
 * exception when the condition holds. Both constructors give it the one shared static definition.
 */
using System.Windows.Controls;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// Raises an exception with MESSAGE when CONDITION holds.
    /// </summary>
    public class ShapeRaiseException : ShapeSpecial
    {
        public static readonly ShapeSpecialDef shape_def = new ShapeSpecialDef(new[] { "CONDITION", "MESSAGE" }, new string[0]);

        public ShapeRaiseException(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            // The loading constructor sets Def after the base runs, so a loaded shape gets the
            // same definition object that the placing constructor passes to its base.
            Def = shape_def;
        }

        public ShapeRaiseException(Canvas ctx, double x, double y)
            : base(ctx, x, y, EShapeTypes.GetTypeInfo(EShapeTypes.SubType.xFxRaiseException).NameBase, EShapeTypes.SubType.xFxRaiseException, shape_def)
        {
        }
    }
}
