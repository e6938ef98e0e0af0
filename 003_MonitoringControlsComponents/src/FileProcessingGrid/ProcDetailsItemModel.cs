/*
 * Wraps a ProcDetailsGridItem as a tree view model, building child wrappers from the item's
 * ChildItems, and offers a walk over a whole wrapped tree.
 */
using MonitoringControls.Components.EJMComponents;
using System.Collections.Generic;
using System.Linq;

namespace MonitoringControls.Components.FileProcessingGrid
{
    public class ProcDetailsItemModel:TreeViewItemViewModel
    {
        private readonly ProcDetailsGridItem _node;

        /// <summary>
        /// Copies the item's IsExpanded once and wraps each ChildItems entry recursively with this
        /// wrapper as its parent; a null node gives an empty wrapper.
        /// </summary>
        public ProcDetailsItemModel(ProcDetailsGridItem node, ProcDetailsItemModel parent):base(parent,false)
        {
            _node = node;

            if (node != null)
            {
                this.IsExpanded = node.IsExpanded;
                if (node.ChildItems != null)
                {
                    foreach (var ch in node.ChildItems)
                    {
                        this.Children.Add(new ProcDetailsItemModel(ch, this));
                    }
                }
            }
        }

        public ProcDetailsGridItem Node
        {
            get { return _node; }
        }
    }

    // Just a little exension method to get all
    // items of the tree.
    public static class ProcDetailsItemModelExtension
    {
        /// <summary>
        /// Uses an explicit stack instead of recursion: yields the root first, then descendants
        /// depth first, with siblings visited in reverse order of Children.
        /// </summary>
        public static IEnumerable<ProcDetailsItemModel> GetDescendants(this ProcDetailsItemModel root)
        {
            var nodes = new Stack<ProcDetailsItemModel>(new[] { root });
            while (nodes.Any())
            {
                ProcDetailsItemModel node = nodes.Pop();
                yield return node;
                foreach (var n in node.Children.OfType<ProcDetailsItemModel>()) nodes.Push(n);
            }
        }

    }
}
