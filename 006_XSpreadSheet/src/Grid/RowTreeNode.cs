using System.Collections.Generic;

namespace XSpreadSheet.Grid
{
    /// <summary>
    /// A row in the outline of a column: its children are the rows one level deeper, keyed by row
    /// index. Collapsing hides a child row with all rows under it; expanding shows them again.
    /// </summary>
    public class RowTreeNode
    {
        public int row;
        public SortedDictionary<int, RowTreeNode> children = new SortedDictionary<int, RowTreeNode>();
        readonly RowMetrics rows;

        public RowTreeNode(int row, RowMetrics rows)
        {
            this.row = row;
            this.rows = rows;
        }

        public void Expand(RowTreeNode parent, RowTreeNode child)
        {
            setVisible(child, true);
        }

        public void Collapse(RowTreeNode parent, RowTreeNode child)
        {
            setVisible(child, false);
        }

        void setVisible(RowTreeNode node, bool visible)
        {
            if (visible) rows.UnHide(node.row); else rows.Hide(node.row);
            foreach (RowTreeNode child in node.children.Values) setVisible(child, visible);
        }
    }
}
