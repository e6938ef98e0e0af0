/*
 * Wraps a tree of ActivityGridItem rows in view-model nodes, built in full by the constructor, and
 * offers a stack-based walk over them.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid
{
    public class ActivityItemModel : TreeViewItemViewModel
    {
        private readonly ActivityGridItem _node;

        /// <summary>
        /// The model mirrors ChildItems and IsExpanded as they are when it is built, recursing into
        /// every child. A null node gives a model with no children.
        /// </summary>
        public ActivityItemModel(ActivityGridItem node, ActivityItemModel parent = null)
            : base(parent, false)
        {
            _node = node;
            if (node != null)
            {
                IsExpanded = node.IsExpanded;
                if (node.ChildItems != null)
                {
                    foreach (var childNode in node.ChildItems)
                    {
                        Children.Add(new ActivityItemModel(childNode, this));
                    }
                }
            }
        }

        public ActivityGridItem Node
        {
            get { return _node; }
        }
    }

    public static class ActivityItemModelExtension
    {
        /// <summary>
        /// Same order as the visual GetDescendants: root first, then later siblings before earlier
        /// ones. A child that is not an ActivityItemModel is skipped along with its subtree.
        /// </summary>
        public static IEnumerable<ActivityItemModel> GetDescendants(this ActivityItemModel root)
        {
            var nodes = new Stack<ActivityItemModel>(new[] { root });
            while (nodes.Any())
            {
                ActivityItemModel node = nodes.Pop();
                yield return node;
                foreach (var n in node.Children)
                {
                    var nn = n as ActivityItemModel;
                    if (nn != null) nodes.Push(nn);
                }
            }
        }
    }
}
