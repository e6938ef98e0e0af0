/*
 * Bundles a DrawLine with a from and a to DrawObject in one value type.
 */
using System.Windows;

namespace CanvasLib.Objects
{
    public struct connection_t
    {
        public DrawLine conn;
        public DrawObject fromObj;
        public DrawObject toObj;
    }
}
