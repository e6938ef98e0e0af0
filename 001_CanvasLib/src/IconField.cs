using System.Windows;

namespace CanvasLib
{
    /// <summary>
    /// An overlay icon (base64 image) and the rectangle of the main icon it is drawn into.
    /// </summary>
    public struct IconField
    {
        public string Icon_base64String;
        public Rect Orientation;
    }
}
