/*
 * Builds and walks a tree of named nodes made from slash-separated element paths, and acts as its
 * own tree model, with a null parent standing for this root. AddElement splits a path into
 * segments, reuses or creates one node per segment and attaches the ElementInfo only to the node
 * for the last segment. SetRepeatableElement and SetKey then walk existing paths to flag nodes as
 * repeatable or their infos as primary keys, so elements must be added first. CollectArrays,
 * CollectKeys and GetElementInfoCollection recurse depth-first to gather paths, tolerances and
 * infos into caller-supplied collections.
 */
using Aga.Controls.Tree;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace RegressionTool.Components.Workbench
{
    public class TreeElement : NotifyPropertyChangedHelper, ITreeModel
    {
        #region ITreeModel interface methods
        /// <summary>
        /// A null parent is the control asking for top-level rows, so the root's own children are
        /// returned.
        /// </summary>
        public IEnumerable GetChildren(object parent)
        {
            TreeElement element = (parent == null) ? this : parent as TreeElement;
            return element.childRows;
        }

        public bool HasChildren(object parent)
        {
            TreeElement element = (parent == null) ? this : parent as TreeElement;
            return element.childRows.Count != 0;
        }
        #endregion

        #region Variables
        private ObservableCollection<TreeElement> childRows = new ObservableCollection<TreeElement>();
        public ObservableCollection<TreeElement> ChildRows
        {
            get { return childRows; }
            set
            {
                // Replacing the collection raises no change notification, so bound views keep
                // showing the old collection.
                if (childRows != value)
                    childRows = value;
            }
        }

        /// <summary>
        /// Holds one path segment, not the full path; the full path lives in Info.Header on leaves.
        /// </summary>
        public string Header { get; private set; } = string.Empty;

        private bool _IsRepeatable = false;
        private bool _HideIsRepeatable = false;
        #endregion

        #region Constructors
        public TreeElement()
        {
            Depth = 0;
        }

        /// <summary>
        /// Depth is 0 for the root and one more than the parent for each node AddElement creates.
        /// </summary>
        public TreeElement(int depth)
        {
            Depth = depth;
        }

        public TreeElement(
            int depth,
            string header)
        {
            Depth = depth;
            Header = header;
        }

        public TreeElement(
            int depth,
            string header,
            ElementInfo info) : this(depth, header)
        {
            Info = info;
        }
        #endregion
        #region Properties
        public int Depth { get; private set; }
        public bool IsRepeatable
        {
            get
            {
                return _IsRepeatable;
            }
            set
            {
                _IsRepeatable = value;
                NotifyPropertyChanged("IsRepeatable");
            }
        }

        public bool HideIsRepeatable
        {
            get
            {
                return _HideIsRepeatable;
            }
            set
            {
                _HideIsRepeatable = value;
                NotifyPropertyChanged("HideIsRepeatable");
                NotifyPropertyChanged("IsRepeatable_Visibility");
            }
        }

        /// <summary>
        /// The repeatable toggle shows only on inner nodes not marked hidden; changes to ChildRows
        /// raise no notification for this value, only the HideIsRepeatable setter does.
        /// </summary>
        public Visibility IsRepeatable_Visibility
        {
            get
            {
                return (ChildRows.Count == 0 || HideIsRepeatable) == true ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Only leaves show their info, because only the last segment of an added path gets an
        /// ElementInfo.
        /// </summary>
        public Visibility InfoVisibility
        {
            get
            {
                return ChildRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public ElementInfo Info { get; private set; }
        #endregion
        #region Methods
        public void AddElement(ElementInfo info)
        {
            // An empty or all-slash header gives no segments, so the index below throws.
            string[] splittedHeader = info.Header.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);   // Extract the elements' paths
            if (splittedHeader[0] == "validationRule" || splittedHeader[0] == "header" || splittedHeader[0] == "reason") return;   // We don't need those elements in our tree structure
            TreeElement current = this;
            int i = 0;
            // Example: on an empty root, "a/b/c" creates a (depth 1), b (depth 2) and c (depth 3,
            // with info); adding "a/b/d" then reuses a and b and creates only d.
            foreach (string element in splittedHeader)
            {
                i++;
                bool found = false;
                if (childRows.Count != 0)
                {
                    foreach (TreeElement child in current.ChildRows)                // Pick the child, if no child with this name is found, create a new and pick it
                    {
                        if (child.Header.Equals(element))
                        {
                            current = child;
                            found = true;
                            break;
                        }
                    }
                }
                if (!found)
                {
                    // Store the info in the element, if it is the last one
                    TreeElement newElement = i != splittedHeader.Length ? new TreeElement(current.Depth + 1, element) : new TreeElement(current.Depth + 1, element, info);

                    current.ChildRows.Add(newElement);      // Create an instance of TreeElement (with the info if it is the last element)
                    current = newElement;
                }
            }
        }

        public void CollectArrays(
            string path,
            JArray toShowArray,
            JArray toCompareArray,
            JArray tolerancesArray,
            JArray repeatableElementsArray,
            bool ignoreFirstHeader = false)
        {

            // The root is usually called with ignoreFirstHeader set, so its own Header stays out
            // of every path; an empty path avoids a leading slash.
            if (!ignoreFirstHeader)
                path += string.IsNullOrEmpty(path) ? Header : ("/" + Header);   // Add the header to the given path(it can be string.Empty)
            if (IsRepeatable)
            {
                JObject repeatableObject = new JObject();
                JArray newKeys = new JArray();
                // Keys are gathered relative to this node, with an empty path and its own header
                // skipped, so they match the relative keys SetRepeatableElement takes back in.
                CollectKeys(string.Empty, newKeys, true);    // Collect the essential elements for this element(for this repeatable element)
                repeatableObject.Add("elementId", path);
                repeatableObject.Add("keys", newKeys);
                repeatableElementsArray.Add(repeatableObject);
            }
            // Leaves report Info.Header, the full path given to AddElement, rather than the path
            // built here.
            if (childRows.Count == 0)     // This is a leaf with values
            {
                if (Info.IsForCompare)
                    toCompareArray.Add(Info.Header);
                if (Info.IsForShowing)
                    toShowArray.Add(Info.Header);
                JObject toleranceObject = new JObject();    // Collect tolerances
                toleranceObject.Add("element", Info.Header);
                // The tolerance type is written only for numeric data; every leaf still gets an
                // entry with its value.
                if (Info.DataType == DataTypeEnum.NUMERIC)
                    toleranceObject.Add("type", Info.ToleranceTypeIndex);
                toleranceObject.Add("value", Info.Tolerance);
                tolerancesArray.Add(toleranceObject);
            }
            else if (childRows.Count != 0)
            {
                foreach (TreeElement child in childRows)
                {
                    child.CollectArrays(path, toShowArray, toCompareArray, tolerancesArray, repeatableElementsArray, false);
                }
            }
        }

        /// <summary>
        /// Builds each path from the headers down the recursion, or uses the info's own header when
        /// takeInfoHeader is set.
        /// </summary>
        public void CollectKeys(
            string path,
            JArray keysArray,
            bool ignoreFirstHeader = false,
            bool takeInfoHeader = false)
        {

            if (!ignoreFirstHeader)
                path += string.IsNullOrEmpty(path) ? Header : ("/" + Header);   // Add the header to the given path(it can be string.Empty)

            if (Info?.IsPrimaryKey ?? false)
            {
                if (takeInfoHeader)
                    keysArray.Add(Info.Header);
                else
                    keysArray.Add(path);
            }
            // Repeatable children are skipped, so keys of a nested repeatable group stay with that
            // group and do not enter the caller's list.
            if (childRows.Count != 0)
            {
                foreach (TreeElement child in childRows)
                    if (!child.IsRepeatable)
                        child.CollectKeys(path, keysArray, false, takeInfoHeader);
            }
        }

        public void SetRepeatableElement(
            string elementID,
            JArray keysArray)
        {

            string[] splittedHeader = elementID.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);   // Extract the element's path

            TreeElement current = this;
            bool found = false;
            // found is reset on each segment, so after the loop it only tells whether the last
            // segment matched a child of the node reached so far.
            foreach (string element in splittedHeader)
            {
                found = false;
                if (current.ChildRows.Count != 0)
                {
                    foreach (TreeElement child in current.ChildRows)            // Go forward till the end of the header
                    {
                        if (child.Header.Equals(element))
                        {
                            found = true;
                            current = child;
                            break;
                        }

                    }
                }
            }
            if (found)
            {
                current.IsRepeatable = true;
                // Each key path is resolved from the repeatable node, not from the root, so keys
                // must be relative to it.
                for (int i = 0; i < keysArray.Count; i++)
                {
                    // The cast needs each array entry to be a string token.
                    string key = (string)keysArray[i];
                    current.SetKey(key);                                        // Set all keys as primary keys(it sets them into info)
                }
            }
        }

        /// <summary>
        /// Walks the key path the same way as SetRepeatableElement and flags the info of the node
        /// it ends on.
        /// </summary>
        public void SetKey(string key)
        {
            string[] splittedHeader = key.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);   // Extract the key path

            TreeElement current = this;
            bool found = false;
            foreach (string element in splittedHeader)
            {
                found = false;
                if (current.ChildRows.Count != 0)
                {
                    foreach (TreeElement child in current.ChildRows)            // Go forward till the end of the header
                    {
                        if (child.Header.Equals(element))
                        {
                            found = true;
                            current = child;
                            break;
                        }

                    }
                }
            }
            if (found)
            {
                current.Info.IsPrimaryKey = true;                               // Set the primary key onto ElementInfo
            }
        }
        /// <summary>
        /// Appends in pre-order and skips this node's own info, so calling it on the root returns
        /// every child info but not the root's; inner nodes are added only when they carry an info.
        /// </summary>
        public void GetElementInfoCollection(List<ElementInfo> elements)
        {
            if (childRows.Count != 0)
            {
                foreach (TreeElement child in childRows)
                {
                    if (child.Info != null)
                    {
                        elements.Add(child.Info);
                    }
                    child.GetElementInfoCollection(elements);
                }
            }
        }
        #endregion
    }
}
