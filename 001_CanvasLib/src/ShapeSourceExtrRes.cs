using System.Windows.Controls;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// The result of a query rule's extraction, a workflow step fed by the rule.
    /// </summary>
    public class ShapeSourceExtrRes : ShapeWorkflow
    {
        public ShapeSourceExtrRes(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
        }

        public ShapeSourceExtrRes(Canvas ctx, double x, double y, EShapeTypes.SubType type, string shape_title = "")
            : base(ctx, x, y, type, shape_title)
        {
        }
    }
}
