/*
 * Static helpers for shape properties: one reports whether a shape may be modified, the other
 * builds a property grid control.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CanvasLib.Helpers
{
    public static class PropsManager
    {        
        /// <summary>
        /// Returns true only for a ShapeWorkflow whose type is one of the five listed subtypes.
        /// Every other shape, including other workflow subtypes, gives false.
        /// </summary>
        public static bool canModifyObject(Shape shape)
        {
            if (shape is ShapeWorkflow)
            { 
                if (shape.type == EShapeTypes.SubType.xTask ||
                    shape.type == EShapeTypes.SubType.xSubProcess ||
                    shape.type == EShapeTypes.SubType.xTaskXSLT ||
                    shape.type == EShapeTypes.SubType.xPaceEvent ||
                    shape.type == EShapeTypes.SubType.xStarEvent)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a new CustomPropertyGrid on each call and returns it.
        /// </summary>
        public static UIElement getPropertyGrid(Shape shape)
        {
            List<string> notVisible = new List<string>();
            SolmeNex.Controls.CustomPropertyGrid pg = new SolmeNex.Controls.CustomPropertyGrid();
            return pg;
        }

        

    }


}
