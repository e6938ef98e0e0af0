/*
 * Tree-walking helpers. Some read the WPF visual tree to find TreeViewItem containers or every
 * visual descendant. Others flatten the view-model tree of process rows while leaving out stream
 * rows and everything below them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MonitoringControls.Components.EJMComponents
{
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Recursive depth-first search that returns an empty list for null. With expanedOnly set,
        /// a collapsed TreeViewItem is still returned, but nothing inside it is searched.
        /// </summary>
        public static List<TreeViewItem> FindTreeViewItems(this Visual @this, bool expanedOnly = false)
        {
            List<TreeViewItem> treeViewItems = new List<TreeViewItem>();
            if (@this == null) return treeViewItems;
            Visual child = null;
            for (int i = 0, count = VisualTreeHelper.GetChildrenCount(@this); i < count; i++)
            {
                // A child that is not a Visual becomes null, and the recursive call then returns
                // an empty list for it.
                child = VisualTreeHelper.GetChild(@this, i) as Visual;
                TreeViewItem treeViewItem = child as TreeViewItem;
                if (treeViewItem != null)
                {
                    treeViewItems.Add(treeViewItem);
                    if (expanedOnly && !treeViewItem.IsExpanded)
                        continue;
                }

                foreach (TreeViewItem item in FindTreeViewItems(child, expanedOnly))
                {
                    treeViewItems.Add(item);
                }
            }
            return treeViewItems;
        }

        /// <summary>
        /// Pre-order walk that includes the root. Children are pushed in index order, so later
        /// children are yielded before earlier ones.
        /// </summary>
        public static IEnumerable<Visual> GetDescendants(this Visual root)
        {
            var nodes = new Stack<Visual>(new[] { root });
            Visual child = null;
            while (nodes.Any())
            {
                Visual node = nodes.Pop();
                yield return node;
                for (int i = 0, count = VisualTreeHelper.GetChildrenCount(node); i < count; i++)
                {
                    child = VisualTreeHelper.GetChild(node, i) as Visual;
                    if (child != null) nodes.Push(child);
                }
            }
        }

        /// <summary>
        /// Top-level stream rows are skipped together with all of their descendants.
        /// </summary>
        public static List<EJMProcessGridItem> GetAllNodes(this EJMProcessesTreeView _self)
        {
            List<EJMProcessGridItem> nodes = new List<EJMProcessGridItem>();

            foreach (EJMProcessGridItem node in _self.Items)
            {
                if (!node.IsStream)
                    nodes.AddRange(GetAllNodes(node));
            }

                return nodes;
        }

        public static List<EJMProcessGridItem> GetAllNodes(this EJMProcessGridItem _self)
        {
            List<EJMProcessGridItem> nodes = new List<EJMProcessGridItem>();
            // The starting row is always included, even if it is itself a stream.
            nodes.Add(_self); // add yourself node

            // add all cihld node. Including childs of these child nodes.
            foreach (EJMProcessGridItem node in _self.ChildItems)
            {
                // A stream child cuts off its whole subtree. In A → S(stream) → B, only A is
                // returned.
                if (!node.IsStream)
                    nodes.AddRange(GetAllNodes(node)); // recurcive method
            }

            return nodes;
        }
    }
}
