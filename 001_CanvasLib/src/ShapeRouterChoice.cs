using System.Windows.Controls;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// A case of a message router (or of a choice): the branch taken when its expression holds; the
    /// default case is taken when no other one does.
    /// </summary>
    public class ShapeRouterChoice : Shape
    {
        public bool IsDefault { get; set; }

        public ShapeRouterChoice(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            IsDefault = info.GetBool("isDefault");
        }

        public ShapeRouterChoice(Canvas ctx, double x, double y, EShapeTypes.SubType type)
            : base(ctx, x, y)
        {
            this.type = type;
            width = 100;
            if (ctx is IDrawingCanvas)
                title = (ctx as IDrawingCanvas).GetUniqueTitle(EShapeTypes.GetTypeInfo(type).NameBase, this);
        }

        public override void GetObjectData(CustomSerializationInfo info)
        {
            base.GetObjectData(info);
            info.Add("isDefault", IsDefault);
        }

        public override void draw()
        {
            base.draw();
            if (IsDefault)
            {
                TextBlock tb = new TextBlock() { Text = "default", FontSize = 9, FontStyle = System.Windows.FontStyles.Italic };
                Canvas.SetLeft(tb, x + 3);
                Canvas.SetTop(tb, y + height + 2);
                DrawHelper.AddToCanvas(ctx, tb);
            }
        }
    }
}
