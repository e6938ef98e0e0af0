/*
 * Yields the given item and every item reachable below it through ChildItems, using an explicit
 * stack rather than recursion.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.EJMComponents
{
    public static class ActivityItemModelExtension
    {
        public static IEnumerable<EJMProcessGridItem> GetDescendants(
            this EJMProcessGridItem root)
        {
            var nodes = new Stack<EJMProcessGridItem>(new[] { root });
            while (nodes.Any())
            {
                EJMProcessGridItem node = nodes.Pop();
                yield return node;
                // Children are pushed in order, so the last child is popped first and siblings
                // come out in reverse order.
                foreach (var n in node.ChildItems)
                    nodes.Push(n);
            }
        }
    }
}
