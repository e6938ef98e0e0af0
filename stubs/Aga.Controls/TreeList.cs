// Stand-in for the outside Aga.Controls tree list library: a ListView whose rows are the
// expanded nodes of an ITreeModel, one TreeNode a row.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Aga.Controls.Tree
{
    public class TreeList : ListView
    {
        private readonly ObservableCollection<TreeNode> rows = new ObservableCollection<TreeNode>();
        private ITreeModel model;
        private TreeNode root;

        public TreeList()
        {
            ItemsSource = rows;
        }

        /// <summary>Setting the model shows its top-level items, all collapsed.</summary>
        public ITreeModel Model
        {
            get { return model; }
            set
            {
                model = value;
                rows.Clear();
                root = new TreeNode(this, null, null, -1);
                if (model != null)
                    foreach (TreeNode node in root.Nodes)
                        rows.Add(node);
            }
        }

        /// <summary>Redraws the rows after the model's items changed; safe to call from any thread.</summary>
        public void UpdateTreeList()
        {
            Dispatcher.Invoke(() => Items.Refresh());
        }

        /// <summary>Expands the shown row whose item is content; safe to call from any thread.</summary>
        public void ExpandNodeByContent(object content)
        {
            Dispatcher.Invoke(() =>
            {
                TreeNode node = rows.FirstOrDefault(row => Equals(row.Tag, content));
                if (node != null)
                    node.IsExpanded = true;
            });
        }

        internal void InsertRows(TreeNode node)
        {
            int index = rows.IndexOf(node);
            if (index < 0)
                return;
            foreach (TreeNode row in node.VisibleDescendants())
                rows.Insert(++index, row);
        }

        internal void RemoveRows(TreeNode node)
        {
            foreach (TreeNode row in node.VisibleDescendants().ToList())
                rows.Remove(row);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListItem;
        }
    }
}
