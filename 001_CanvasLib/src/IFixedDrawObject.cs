/*
 * Contract for an object that exposes a settable reference to its parent Shape.
 */
namespace CanvasLib
{
    public interface IFixedDrawObject
    {
        Shape ParentShape { get; set; }
    }
}
