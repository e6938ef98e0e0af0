/*
 * Walks WPF visual trees, either collecting TreeViewItem containers recursively or lazily yielding
 * every visual from a stack.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid
{
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Depth-first and pre-order: each TreeViewItem is added before its descendants, and items
        /// nested under other visuals are still found. With expanedOnly set, a collapsed item is
        /// returned but its subtree is skipped. A null root gives an empty list.
        /// </summary>
        public static List<TreeViewItem> FindTreeViewItems(this Visual @this, bool expanedOnly = false)
        {
            var lst = new List<TreeViewItem>();
            if (@this == null)
            {
                return lst;
            }

            Visual child = null;
            for (int i = 0, count = VisualTreeHelper.GetChildrenCount(@this); i < count; i++)
            {
                child = VisualTreeHelper.GetChild(@this, i) as Visual;
                var treeViewItem = child as TreeViewItem;
                if (treeViewItem != null)
                {
                    lst.Add(treeViewItem);
                    if (expanedOnly && !treeViewItem.IsExpanded)
                    {
                        continue;
                    }
                }

                var subList = FindTreeViewItems(child, expanedOnly);
                foreach (var item in subList)
                {
                    lst.Add(item);
                }
            }
            return lst;
        }

        /// <summary>
        /// Yields the root first. Children are pushed in order and popped last-in first-out, so the
        /// last child's subtree comes before the first's. Visuals are read only as the caller
        /// iterates.
        /// </summary>
        public static IEnumerable<Visual> GetDescendants(this Visual root)
        {
            var nodes = new Stack<Visual>(new[] { root });
            while (nodes.Any())
            {
                Visual node = nodes.Pop();
                yield return node;
                Visual n = null;
                for (int i = 0, count = VisualTreeHelper.GetChildrenCount(node); i < count; i++)
                {
                    n = VisualTreeHelper.GetChild(node, i) as Visual;
                    if (n != null) nodes.Push(n);
                }
            }
        }
    }
}
