/*
 * Holds a string value and a Size, starting empty and zero-sized.
 */
using System.Windows;

namespace CanvasLib.CanvasObject
{
    public class WS_Clipboard
    {
        public string value = "";
        public Size size = new Size(0, 0);


        public WS_Clipboard ()
        {
             
        }

    }
}
