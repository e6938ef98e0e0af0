/*
 * View model for one row of the process tree grid. It holds the row's process, status, timing and
 * stream data as strings and exposes parsed date and duration views of them. Children live in
 * ChildItems. Recursive helpers walk ChildItems to report whether any descendant has failed, and
 * to collect the correlation ids and stream rows of failed nodes. The row also carries references
 * to the owning tree view, a request manager and a data storage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using MonitoringControls.Data;

namespace MonitoringControls.Components.EJMComponents
{
    public class EJMProcessGridItem : TreeViewItemViewModel
    {
        #region Properties

        /// <summary>
        /// StartDt is parsed with the current culture on every read. Empty or unparseable text
        /// leaves DateTime.MinValue, so a missing date cannot be told apart from that minimum.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                DateTime date;
                DateTime.TryParse(StartDt, out date);
                return date;
            }
        }

        public DateTime EndDate
        {
            get
            {
                DateTime date;
                DateTime.TryParse(EndDt, out date);
                return date;
            }
        }

        /// <summary>
        /// DurationSpan is parsed on every read. For example, "01:30:00" gives 90 minutes, and
        /// empty or unparseable text gives TimeSpan.Zero.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                TimeSpan dur;
                TimeSpan.TryParse(DurationSpan, out dur);
                return dur;
            }
        }

        private bool _needToFilter = false;

        public bool Filtered
        {
            get
            {
                return this._needToFilter;
            }
            set
            {
                _needToFilter = value;
            }
        }

        public string ActionType { get; set; }

        public bool IsExtract { get; set; }

        public bool IsRootItem { get; set; }

        public bool IsStream { get; set; } // flag defines tho whether the node row is a stream or not.

        public string MsgStatId { get; set; }

        public bool IsWithFaildRecords { get; set; }

        public bool IsWaitData { get; set; }

        public bool IsWaitForFix { get; set; }

        public string Process { get; set; }

        public string ProcessCorrelationId { get; set; }

        public string Status { get; set; }

        public string StartDt { get; set; }

        public string EndDt { get; set; }

        public string DurationSpan { get; set; }

        public string CorellationID { get; set; }

        public string ErrorDescr { get; set; }

        public string BusTaskId { get; set; }

        public bool IsStarEvent { get; set; }

        public bool IsPaceEvent { get; set; }

        public int DeepInTree = 0;

        public string EventName { get; set; }

        public string EventType { get; set; }

        public string EventSDInstance { get; set; }

        public string ProcessName { get; set; }

        public string ExtractFileName { get; set; }

        public string StreamingInFile { get; set; }

        public string StreamingOutFile { get; set; }

        public string ProfileName { get; set; }

        public EJMProcessesTreeView TreeView { get; set; }

        public IRequestManager RequestManager { get; set; }

        public DataStorage EJMDataStorage { get; set; }

        public bool IsI2IProcess { get; set; }

        /// <summary>
        /// Starts as an empty collection, so the recursive walks below can iterate a fresh item.
        /// They would throw if a caller set ChildItems to null.
        /// </summary>
        private ObservableCollection<EJMProcessGridItem> childItems = new ObservableCollection<EJMProcessGridItem>();

        public ObservableCollection<EJMProcessGridItem> ChildItems
        {
            get
            {
                return childItems;
                }
            set
            {
                this.childItems = value;
            }
        }

        #endregion Properties

        /// <summary>
        /// Setting these strings to empty lets Status.ToUpper and MsgStatId.Equals in the failure
        /// walks run on a new item. ActionType, ExtractFileName and ProfileName still start as
        /// null.
        /// </summary>
        public EJMProcessGridItem()
        {
            this.StreamingInFile = string.Empty;
            this.StreamingOutFile = string.Empty;
            this.Process = string.Empty;
            this.ProcessCorrelationId = string.Empty;
            this.ProcessName = string.Empty;
            this.MsgStatId = string.Empty;
            this.Status = string.Empty;
            this.StartDt = string.Empty;
            this.EndDt = string.Empty;
            this.DurationSpan = string.Empty;
            this.CorellationID = string.Empty;
            this.ErrorDescr = string.Empty;
            this.BusTaskId = string.Empty;
            this.EventName = string.Empty;
            this.EventType = string.Empty;
            this.EventSDInstance = string.Empty;
        }

        /// <summary>
        /// Checks descendants only, never this node itself, and looks at Status alone, not
        /// IsWithFaildRecords.
        /// </summary>
        public bool ContainsFailedChilds()
        {
            return FindFailedChilds(this);
        }        

        /// <summary>
        /// Each call builds new lists, and the walk includes this node as well as all its
        /// descendants.
        /// </summary>
        public void GetCorrIdsForFailedChilds(out List<string> corrIds, out List<EJMProcessGridItem> streams)
        {
            corrIds = new List<string>(); streams = new List<EJMProcessGridItem>();
            GetCorrIdsFailedChilds(this, ref corrIds, ref streams);            
        }

        // do recursive search for CorrelationIds which have failed status for this node or next child nodes
        protected void GetCorrIdsFailedChilds(EJMProcessGridItem node, ref List<string> lst, ref List<EJMProcessGridItem> lst2)
        {
            // A node qualifies if it is flagged with failed records or its status is FAILED in any
            // letter case. Ids are deduplicated: two failed nodes sharing a correlation id add it
            // once. Only stream nodes go into the second list, at most one per MsgStatId.
            if ((node.IsWithFaildRecords || node.Status.ToUpper() == "FAILED"))
            {
                // CORRELATION IDS
                if (lst.All(x => !x.Equals(node.CorellationID)))
                    lst.Add(node.CorellationID);

                // STREAMS
                if (lst2.All(x => !x.MsgStatId.Equals(node.MsgStatId)) && node.IsStream)
                    lst2.Add(node); // add node which is stream
            }

            // Pre-order, depth-first walk: a parent's entries come before its children's, and
            // child order is kept.
            foreach (EJMProcessGridItem itemViewModel in node.ChildItems)
            {
                GetCorrIdsFailedChilds(itemViewModel, ref lst, ref lst2);
            }
        }

        /// <summary>
        /// Returns false for a node without children.
        /// </summary>
        protected bool FindFailedChilds(EJMProcessGridItem node)
        {
            bool container = false;
            foreach (EJMProcessGridItem itemViewModel in node.ChildItems)
            {
                // A child counts as failed by its Status only. If it has not failed, its own
                // subtree is searched.
                if (itemViewModel.Status.ToUpper() == "FAILED")
                    container = true;
                else
                    container = FindFailedChilds(itemViewModel);
                // Stops at the first hit. For children [OK, FAILED, OK], the third child is never
                // visited.
                if (container)
                    break;
            }
            return container;
        }
    }
}
