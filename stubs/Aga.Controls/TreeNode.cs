// Stand-in for the outside Aga.Controls tree list library: one row of a TreeList.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Aga.Controls.Tree
{
    public class TreeNode : INotifyPropertyChanged
    {
        private readonly TreeList tree;
        private readonly List<TreeNode> nodes = new List<TreeNode>();
        private bool childrenLoaded;
        private bool isExpanded;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The model item the row shows.</summary>
        public object Tag { get; private set; }
        public TreeNode Parent { get; private set; }
        /// <summary>Place of the node among its parent's nodes; -1 for the root.</summary>
        public int Index { get; private set; }
        /// <summary>Depth of the row: 0 for the top-level items.</summary>
        public int Level { get { return Parent == null ? -1 : Parent.Level + 1; } }

        public bool HasChildren { get { return tree.Model != null && tree.Model.HasChildren(Tag); } }

        public ReadOnlyCollection<TreeNode> Nodes
        {
            get
            {
                LoadChildren();
                return nodes.AsReadOnly();
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value)
                    return;
                isExpanded = value;
                if (value)
                    tree.InsertRows(this);
                else
                    tree.RemoveRows(this);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
            }
        }

        internal TreeNode(TreeList tree, TreeNode parent, object tag, int index)
        {
            this.tree = tree;
            Parent = parent;
            Tag = tag;
            Index = index;
        }

        private void LoadChildren()
        {
            if (childrenLoaded || tree.Model == null || (Parent != null && !tree.Model.HasChildren(Tag)))
                return;
            childrenLoaded = true;
            foreach (object child in tree.Model.GetChildren(Tag) ?? new object[0])
                nodes.Add(new TreeNode(tree, this, child, nodes.Count));
        }

        /// <summary>The rows shown under this node: its children and, under each expanded child, its rows.</summary>
        internal IEnumerable<TreeNode> VisibleDescendants()
        {
            foreach (TreeNode child in Nodes)
            {
                yield return child;
                if (child.IsExpanded)
                    foreach (TreeNode row in child.VisibleDescendants())
                        yield return row;
            }
        }
    }
}
