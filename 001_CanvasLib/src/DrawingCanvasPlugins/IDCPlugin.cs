/*
 * Contract for a plugin whose single method receives a Shape to process.
 */
using System.Windows;
using System.Windows.Controls;

namespace CanvasLib.DrawingCanvasPlugins
{
    public interface IDCPlugin
    {
        void processShape(Shape sh);


    }
}
