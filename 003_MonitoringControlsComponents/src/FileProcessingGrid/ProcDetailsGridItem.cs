/*
 * Holds one file-processing row as text fields read from XML, plus its tree state, and derives
 * from them an elapsed-time string and a recursive check for failed descendants.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace MonitoringControls.Components.FileProcessingGrid
{
    public class ProcDetailsGridItem : DependencyObject
    {
        #region subtype for outgoing messages

        public string msgStatId { get; set; }
        public string title { get; set; }
        public string start_time { get; set; }
        public string end_time { get; set; }
        public string file_name { get; set; }
        /// <summary>
        /// Parses both times with the invariant culture and formats end minus start as whole hours,
        /// minutes and seconds, with hours not wrapped at 24. For example, 10:00:00 to 11:05:30
        /// gives 1:05:30, and a run of 26 h 3 min 4 s gives 26:03:04. If either time is missing or
        /// fails to parse, the result is 0:00:00.
        /// </summary>
        public string processing_time
        {
            get
            {
                DateTime srt,end;
                if (DateTime.TryParse(start_time, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out srt)
                    && DateTime.TryParse(end_time, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out end))
                {
                    var klbt = end - srt;

                    return Math.Floor(klbt.TotalHours) + ":" + klbt.ToString(@"mm") + ":" + klbt.ToString(@"ss");
                }
                return "0:00:00";
             }
        }

        public string no_records { get; set; }
        public string fail_records { get; set; }
        public string Status { get; set; }
        #endregion

        #region TreeViewItem
        public bool IsExpanded { get; set; }
        public bool IsSelected { get; set; }
        public bool IsRootItem { get; set; }

        public ProcDetailsGridView TreeView { get;  set; }

        private List<ProcDetailsGridItem> childItems = new List<ProcDetailsGridItem>();

        public List<ProcDetailsGridItem> ChildItems
        {
            get { return childItems; }
            set { childItems = value; }
        }

        public int DeepInTree = 0;
        #endregion

        #region Functions
        public bool ContainsFailedChilds()
        {
            return FindFailedChilds(this);
        }
        /// <summary>
        /// Depth first: returns true as soon as any descendant at any depth has status FAILED,
        /// ignoring case. The node's own status is not checked, and a leaf gives false.
        /// </summary>
        protected bool FindFailedChilds(ProcDetailsGridItem node)
        {
            bool found = false;
            foreach (ProcDetailsGridItem nd in node.ChildItems)
            {
                if (nd.Status.ToUpper() == "FAILED")
                    found = true;
                else
                    found = FindFailedChilds(nd);
                if (found)
                {
                    break;
                }
            }
            return found;
        }
        #endregion
    }

}
