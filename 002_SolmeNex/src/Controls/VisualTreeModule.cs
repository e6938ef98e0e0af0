/*
 * Does a breadth-first search below a root element for the first FrameworkElement with the given
 * name. Shallower matches are therefore found before deeper ones, and the first match among
 * siblings wins.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SolmeNex.Controls
{
    static class VisualTreeModule
    {
        public static FrameworkElement FindChild(DependencyObject obj, string childName)
        {
            if (obj == null)
            {
                return null;
            }

            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(obj);

            while (queue.Count > 0)
            {
                obj = queue.Dequeue();
                int count = VisualTreeHelper.GetChildrenCount(obj);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    FrameworkElement element = child as FrameworkElement;
                    // Only descendants are compared, never the root; non-FrameworkElement children
                    // are still queued so their own children are searched.
                    if (element != null && element.Name == childName)
                    {
                        return element;
                    }
                    queue.Enqueue(child);
                }
            }

            // Null when no descendant has the name.
            return null;
        }
    }
}
