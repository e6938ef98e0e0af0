/*
 * Plain data node for one row of the activity grid. It holds display text for process, status,
 * start, end and a correlation value, expansion and selection flags, the owning ActivityTreeView,
 * and child rows that make the grid a tree.
 */
using System.Collections.Generic;
using System.Windows;

namespace SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid
{
    public class ActivityGridItem : DependencyObject
    {
        private List<ActivityGridItem> childItems = new List<ActivityGridItem>();

        #region Public Properties

        public bool IsExpanded { get; set; }
        public bool IsSelected { get; set; }
        public string Process { get; set; }
        public string Status { get; set; }
        public string StartDt { get; set; }
        public string EndDt { get; set; }
        public string CorellationID { get; set; }

        public ActivityTreeView TreeView { get; set; }

        public List<ActivityGridItem> ChildItems
        {
            get { return childItems; }
            set { childItems = value; }
        }

        #endregion // Public Properties
    }
}
