/*
 * Wraps a WPF TreeView of EJMProcessGridItem models, with a header row that scrolls horizontally
 * with the body. Expansion, selection and filtering are driven through the models' IsExpanded,
 * IsSelected and Filtered flags rather than through item containers. Most tree operations run only
 * when ItemsSource is an ObservableCollection<EJMProcessGridItem>, and they walk each root with
 * ActivityItemModelExtension.GetDescendants. Filtering works by filling FilterObjects and then
 * calling the parameterless FilterFunction, which installs the object-taking FilterFunction as the
 * predicate of the default collection view at every level that has children. GetAllExpanedNodes
 * and ExpanedNodesByList form a pair for saving and restoring expansion by correlation ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace MonitoringControls.Components.EJMComponents
{
    public class EJMProcessesTreeView : TreeView
    {
        /// <summary>
        /// Active filter criteria, keyed by the field they test, so at most one criterion per field
        /// is held. An empty dictionary turns filtering off in FilterFunction(object), which then
        /// shows every item. Changes here take effect only when FilterFunction() is called again.
        /// </summary>
        public Dictionary<EJMProcessGridControl.FilterBy, FilterObject> FilterObjects = new Dictionary<EJMProcessGridControl.FilterBy, FilterObject>();
        public EJMProcessesTreeView() : base()
        {

        }

        public override void OnApplyTemplate()
        {
            // The base call must come first, because GetTemplateChild only finds the named parts
            // once the template has been applied.
            base.OnApplyTemplate();

            // When the template has no part named treeItemsPresenter, header width tracking is
            // simply not wired up.
            ItemsPresenter presenter = (ItemsPresenter)GetTemplateChild("treeItemsPresenter");
            if (presenter != null)
                presenter.SizeChanged += p_SizeChanged;
            this.SelectedItemChanged += p_Selection_Changed;


            // The body and the header are separate scroll viewers, and both parts must exist for
            // the horizontal sync to be attached.
            var sBody = this.GetTemplateChild("SVH") as ScrollViewer;
            var sHead = this.GetTemplateChild("SVH_Header") as ScrollViewer;
            if (sBody != null && sHead != null)
            {
                // Every scroll change of the body, vertical ones included, copies the body's
                // horizontal offset to the header so the header columns stay above the body
                // columns.
                sBody.ScrollChanged += (sender, e) =>
                {
                    if (sHead != null)
                        sHead.ScrollToHorizontalOffset(sBody.HorizontalOffset);
                };
                // Each bring-into-view request raised inside the body snaps it back to the left
                // edge, and the ScrollChanged handler above then moves the header with it.
                sBody.RequestBringIntoView += (sender, e) =>
                {
                    sBody.ScrollToLeftEnd();
                };
            }
        }

        private void p_Selection_Changed(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// Runs whenever the items presenter resizes, for example after nodes expand or collapse,
        /// so the process column header is widened to fit the deepest indentation now shown.
        /// </summary>
        void p_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double maxOffset = CalcMaxOffset();
            var columnHeader = (GridViewColumnHeader)GetTemplateChild("ProcessHeader");
            // The header is never narrower than the largest item offset plus 50; if the deepest
            // item starts at X = 70, MinWidth becomes 120.
            if (columnHeader != null)
                columnHeader.MinWidth = maxOffset + 50;
        }

        /// <summary>
        /// Returns the largest horizontal position, relative to this control, of the items found by
        /// FindTreeViewItems. Nested items sit further right by their indentation, so this measures
        /// the deepest level in view. Returns 0 when no items are found.
        /// </summary>
        private double CalcMaxOffset()
        {
            var list = this.FindTreeViewItems();
            double c = 0;
            for (int i = 0; i < list.Count; i++)
                c = Math.Max(c, list[i].TranslatePoint(new Point(0, 0), this).X);
            return c;
        }

        /// <summary>
        /// Hides the header scroll viewer and switches items to the ActivityGridDataItemTemplate1
        /// template. Hidden, unlike Collapsed, keeps the header's layout space.
        /// </summary>
        public void HideHeader()
        {
            var sHead = this.GetTemplateChild("SVH_Header") as ScrollViewer;
            if (sHead != null)
            {
                sHead.Visibility = Visibility.Hidden;
            }

            // FindResource searches this element and its ancestors and throws when the key is not
            // found at all. The null check therefore only guards against a resource of another
            // type.
            var itemTemp = this.FindResource("ActivityGridDataItemTemplate1") as HierarchicalDataTemplate;
            if (itemTemp != null)
            {
                this.ItemTemplate = itemTemp;
            }
        }

        /// <summary>
        /// With no argument, every node with children in every root is expanded. With an item, only
        /// nodes below that exact instance, found by reference, are expanded. Nodes that are
        /// already expanded or have no children are left alone.
        /// </summary>
        public void ExpandAll(EJMProcessGridItem item = null)
        {
            if (item == null)
            {
                // Any other kind of ItemsSource, or an empty one, makes the call do nothing.
                var collection = this.ItemsSource as System.Collections.ObjectModel.ObservableCollection<EJMProcessGridItem>;
                if (collection != null && collection.Count > 0)
                {
                    foreach (EJMProcessGridItem root in collection)
                    {
                        // ToList fixes the set of nodes before any flag changes, so the Where
                        // condition is not evaluated again while IsExpanded values are being set.
                        var itemList = ActivityItemModelExtension.GetDescendants(root).Where(node => node.ChildItems.Count > 0 && !node.IsExpanded).ToList();
                        foreach (var x in itemList)
                            x.IsExpanded = true;
                    }
                }
            }
            else
            {
                var collection = this.ItemsSource as System.Collections.ObjectModel.ObservableCollection<EJMProcessGridItem>;
                if (collection != null && collection.Count > 0)
                {
                    foreach (EJMProcessGridItem root in collection)
                    {
                        // Comparison is by reference, so an equal but separate model instance is
                        // not found. The search runs through every root even after a match.
                        var find = ActivityItemModelExtension.GetDescendants(root).Where(node => node == item).ToList();
                        if (find.Count > 0)
                        {
                            foreach (var f in find)
                            {
                                var itemList = ActivityItemModelExtension.GetDescendants(f).Where(node => node.ChildItems.Count > 0 && !node.IsExpanded).ToList();

                                foreach (var x in itemList)
                                    x.IsExpanded = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of ExpandAll: clears IsExpanded on every expanded node, leaf nodes included. It
        /// works either across all roots or only below the given instance.
        /// </summary>
        public void CollapseAll(EJMProcessGridItem item = null)
        {
            if (item == null)
            {
                var collection = this.ItemsSource as System.Collections.ObjectModel.ObservableCollection<EJMProcessGridItem>;
                if (collection != null && collection.Count > 0)
                {
                    foreach (EJMProcessGridItem root in collection)
                    {
                        var itemList = ActivityItemModelExtension.GetDescendants(root).Where(node => node.IsExpanded).ToList();
                        foreach (var x in itemList)
                            x.IsExpanded = false;
                    }
                }
            }
            else
            {
                var collection = this.ItemsSource as System.Collections.ObjectModel.ObservableCollection<EJMProcessGridItem>;
                if (collection != null && collection.Count > 0)
                {
                    foreach (EJMProcessGridItem root in collection)
                    {
                        var find = ActivityItemModelExtension.GetDescendants(root).Where(node => node == item).ToList();
                        if (find.Count > 0)
                        {
                            foreach (var f in find)
                            {
                                var itemList = ActivityItemModelExtension.GetDescendants(f).Where(node => node.IsExpanded).ToList();

                                foreach (var x in itemList)
                                    x.IsExpanded = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the CorellationID of every expanded node across all roots, in root order. The
        /// list is what ExpanedNodesByList takes to restore the same expansion later, for instance
        /// after the items are rebuilt. Returns an empty list when ItemsSource is not an
        /// ObservableCollection of EJMProcessGridItem or is empty.
        /// </summary>
        public List<String> GetAllExpanedNodes()
        {
            List<String> result = new List<string>();
            var collection = this.ItemsSource as System.Collections.ObjectModel.ObservableCollection<EJMProcessGridItem>;
            if (collection != null && collection.Count > 0)
            {
                foreach (EJMProcessGridItem root in collection)
                {
                    var itemList = ActivityItemModelExtension.GetDescendants(root).Where(node => node.IsExpanded).ToList();
                    foreach (var x in itemList)
                        result.Add(x.CorellationID);
                }

            }
            return result;
        }

        /// <summary>
        /// Expands collapsed nodes with children whose CorellationID is in keys. Nodes that are
        /// already expanded stay expanded even when their ID is absent, so this only ever adds
        /// expansion. keys must not be null, and each node costs a linear search of keys.
        /// </summary>
        public void ExpanedNodesByList(List<String> keys)
        {
            var collection = this.ItemsSource as System.Collections.ObjectModel.ObservableCollection<EJMProcessGridItem>;
            if (collection != null && collection.Count > 0)
            {
                foreach (EJMProcessGridItem root in collection)
                {
                    var itemList = ActivityItemModelExtension.GetDescendants(root).Where(node => node.ChildItems.Count > 0 && !node.IsExpanded).ToList();
                    foreach (var x in itemList)
                        if (keys.Contains(x.CorellationID))
                            x.IsExpanded = true;
                }

            }
        }

        /// <summary>
        /// Marks as selected the first node whose CorellationID equals key, searching roots in
        /// order, and returns it; returns null when no node matches. Other nodes' IsSelected flags
        /// are not cleared here. With expandRoot, ExpandAll runs first for the root that holds the
        /// match, so the match can become visible.
        /// </summary>
        public EJMProcessGridItem SelectByKey(string key,bool expandRoot = false)
        {
            var collection = this.ItemsSource as System.Collections.ObjectModel.ObservableCollection<EJMProcessGridItem>;
            if (collection != null && collection.Count > 0)
            {
                foreach (EJMProcessGridItem root in collection)
                {
                    var itemList = ActivityItemModelExtension.GetDescendants(root).ToList();
                    foreach (var x in itemList)
                        if (x.CorellationID == key)
                        {
                            if (expandRoot) ExpandAll(root);
                            x.IsSelected = true;
                            return x;
                        }
                }

            }
            return null;
        }

        /// <summary>
        /// Works like SelectByKey but matches MsgStatId and searches only below the given root, not
        /// the whole ItemsSource. Returns null when nothing matches.
        /// </summary>
        public EJMProcessGridItem SelectStreamByKey(string key, EJMProcessGridItem root,bool expandRoot = false)
        {
                var itemList = ActivityItemModelExtension.GetDescendants(root).ToList();
                foreach (var x in itemList)
                    if (x.MsgStatId == key)
                    {
                        if (expandRoot) ExpandAll(root);
                        x.IsSelected = true;
                        return x;
                    }
             return null;
        }

        public void BringIntoView(EJMProcessGridItem activityItemModel)
        {
            if (activityItemModel == null)
                return;
            var list = this.FindTreeViewItems();
            double c = 0;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].IsSelected)
                    return;
                c = Math.Max(c, list[i].TranslatePoint(new Point(0, 0), this).X);
            }
        }


        /// <summary>
        /// One filter criterion: the text to look for and where it must sit within the field value.
        /// The defaults are Contains and an empty string, but the constructor always sets both.
        /// </summary>
        public sealed class FilterObject : object
        {
            public FilterMode filterMode = FilterMode.Contains;
            public string filterString = string.Empty;

            public FilterObject(string str,FilterMode fm)
            {
                filterMode = fm;
                filterString = str;
            }
        }

        /// <summary>
        /// Start, End, Contains and Equals map to StartsWith, EndsWith, IndexOf and Equals, all
        /// with OrdinalIgnoreCase.
        /// </summary>
        public enum FilterMode { Start,End,Contains,Equals}

        /// <summary>
        /// Predicate used by the collection views. It returns whether an item is shown and records
        /// the answer in the item's Filtered flag, which children and parents read on later passes.
        /// An item is shown when it is a stream, has a shown child, has a shown parent, or passes
        /// every criterion in FilterObjects.
        /// </summary>
        public bool FilterFunction(object item)
        {
            EJMProcessGridItem pitem = item as EJMProcessGridItem;
            bool anyChange = false;
            if (pitem!=null)
            {
                // With no criteria, the flag is cleared and the item shown, which resets earlier
                // filtering state level by level.
                if (FilterObjects.Count == 0) { pitem.Filtered = false; return true; }

                // Streams are always shown, and their Filtered flag is left as it was.
                if (pitem.IsStream) return true;

                // A child marked in an earlier pass keeps its ancestors visible, so a match deep
                // in the tree still shows the path to it. This depends on child views being
                // filtered before their parents, which ApplyFilter arranges.
                if (pitem.ChildItems.Any(x => x != null && x.Filtered == true))
                {
                    pitem.Filtered = true;
                    return true;
                }
                // Likewise, a node under a shown parent is shown, so everything below a match
                // stays visible.
                if (pitem.Parent is EJMProcessGridItem && (pitem.Parent as EJMProcessGridItem).Filtered)
                {
                    pitem.Filtered = true;
                    return true;
                }

                // Criteria are combined with AND: the first text criterion that fails clears the
                // flag and hides the item at once, and each one that passes sets anyChange.
                // Example: with only CorrId Contains "ab", an item with CorellationID "xAbz"
                // matches, ignoring case, and is shown; one with "xyz" is hidden.
                foreach (var kv in FilterObjects)
                {
                    switch (kv.Key)
                    {
                        #region BASE INFO FILTERING
                        case EJMProcessGridControl.FilterBy.BusTaskID:
                            switch (kv.Value.filterMode)
                            {
                                case FilterMode.Contains:
                                    if (pitem.BusTaskId.IndexOf(kv.Value.filterString, StringComparison.OrdinalIgnoreCase) != -1)
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                                case FilterMode.End:
                                    if (pitem.BusTaskId.EndsWith(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                                case FilterMode.Start:
                                    if (pitem.BusTaskId.StartsWith(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                                case FilterMode.Equals:
                                    if (pitem.BusTaskId.Equals(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                            }
                            break;
                        case EJMProcessGridControl.FilterBy.CorrId:
                            switch (kv.Value.filterMode)
                            {
                                case FilterMode.Contains:
                                    if (pitem.CorellationID.IndexOf(kv.Value.filterString, StringComparison.OrdinalIgnoreCase) != -1)
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                                case FilterMode.End:
                                    if (pitem.CorellationID.EndsWith(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                                case FilterMode.Start:
                                    if (pitem.CorellationID.StartsWith(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                                case FilterMode.Equals:
                                    if (pitem.CorellationID.Equals(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                            }
                            break;
                        case EJMProcessGridControl.FilterBy.ProcessName:
                            switch (kv.Value.filterMode)
                            {
                                case FilterMode.Contains:
                                    if (pitem.ProcessName.IndexOf(kv.Value.filterString, StringComparison.OrdinalIgnoreCase) != -1)
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                                case FilterMode.End:
                                    if (pitem.ProcessName.EndsWith(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                                case FilterMode.Start:
                                    if (pitem.ProcessName.StartsWith(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                                case FilterMode.Equals:
                                    if (pitem.ProcessName.Equals(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                            }
                            break;
                        case EJMProcessGridControl.FilterBy.ProfileName:
                            switch (kv.Value.filterMode)
                            {
                                case FilterMode.Contains:
                                    // An empty or null ProfileName skips this criterion, so it
                                    // neither passes nor fails. If it is the only criterion,
                                    // anyChange stays false and the item is hidden at the end.
                                    if (!string.IsNullOrEmpty(pitem.ProfileName))
                                        if (pitem.ProfileName.IndexOf(kv.Value.filterString, StringComparison.OrdinalIgnoreCase) != -1)
                                        { pitem.Filtered = true; anyChange = true; }
                                        else
                                        {
                                            pitem.Filtered = false;
                                            return false;
                                        }
                                    break;
                                case FilterMode.End:
                                    if (!string.IsNullOrEmpty(pitem.ProfileName))
                                        if (pitem.ProfileName.EndsWith(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                        { pitem.Filtered = true; anyChange = true; }
                                        else
                                        {
                                            pitem.Filtered = false;
                                            return false;
                                        }
                                    break;
                                case FilterMode.Start:
                                    if (!string.IsNullOrEmpty(pitem.ProfileName))
                                        if (pitem.ProfileName.StartsWith(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                        { pitem.Filtered = true; anyChange = true; }
                                        else
                                        {
                                            pitem.Filtered = false;
                                            return false;
                                        }
                                    break;
                                case FilterMode.Equals:
                                    if (!string.IsNullOrEmpty(pitem.ProfileName))
                                        if (pitem.ProfileName.Equals(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                        { pitem.Filtered = true; anyChange = true; }
                                        else
                                        {
                                            pitem.Filtered = false;
                                            return false;
                                        }
                                    break;
                            }
                            break;
                        case EJMProcessGridControl.FilterBy.TaskStatus:
                            switch (kv.Value.filterMode)
                            {
                                case FilterMode.Contains:
                                    if (pitem.Status.IndexOf(kv.Value.filterString, StringComparison.OrdinalIgnoreCase) != -1)
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                                case FilterMode.End:
                                    if (pitem.Status.EndsWith(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                                case FilterMode.Start:
                                    if (pitem.Status.StartsWith(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                                case FilterMode.Equals:
                                    if (pitem.Status.Equals(kv.Value.filterString, StringComparison.OrdinalIgnoreCase))
                                    { pitem.Filtered = true; anyChange = true; }
                                    else
                                    {
                                        pitem.Filtered = false;
                                        return false;
                                    }
                                    break;
                            }
                            break;
                        #endregion
                        case EJMProcessGridControl.FilterBy.ChildWarnings:
                            // ChildWarnings never hides an item on its own. It only adds a pass
                            // when some child has failed while the item's own status is not
                            // FAILED, compared ignoring case. So with ChildWarnings alone, only
                            // such items are shown.
                            if (pitem.ContainsFailedChilds() && !pitem.Status.Equals("FAILED",StringComparison.OrdinalIgnoreCase)) anyChange = true;
                            break;
                    }
                }
            }
            // An item reaches here with anyChange false when no criterion passed, for example when
            // every criterion was skipped, and it is then hidden.
            pitem.Filtered = anyChange; return anyChange;
        }

        

        /// <summary>
        /// Applies FilterObjects to the whole tree: roots are filtered first, then ApplyFilter
        /// works down each root that has children, then the roots are filtered again.
        /// GetDefaultView returns the view shared with bindings to the same collection. Assigning
        /// its Filter makes that view run the predicate over its items at once, which is when the
        /// Filtered flags get set.
        /// </summary>
        public void FilterFunction()
        {
            var collection = this.ItemsSource as System.Collections.ObjectModel.ObservableCollection<EJMProcessGridItem>;
            if (collection != null && collection.Count > 0)
            {
                // This first pass sets each root's Filtered flag from its own fields; ApplyFilter
                // reads that flag to decide whether to reveal the root's children.
                ICollectionView mikeView = CollectionViewSource.GetDefaultView(collection);
                mikeView.Filter = FilterFunction;
            }
            if (collection != null)
            {
                foreach (var x in collection)
                {
                    // Roots without children need no child views; their own visibility was already
                    // set by the pass above.
                    if (x.ChildItems.Count > 0)
                    {
                        ApplyFilter(x);
                    }
                }
            }

            // While any filter is set, the root filter is assigned again. This re-evaluates the
            // roots using the Filtered flags that ApplyFilter has just set on their children.
            if (FilterObjects.Count>0 && collection!=null && collection.Count>0)
            {
                ICollectionView mikeView = CollectionViewSource.GetDefaultView(collection);
                mikeView.Filter = FilterFunction;
            }
        }

        /// <summary>
        /// Filters the child view of item and of every descendant that has children. If item is
        /// shown but some child is not, all its children are marked shown first, so a matching node
        /// reveals its whole subtree. Recursion runs before this item's child view is filtered, so
        /// the deepest views are evaluated first and their flags are ready when the parent level
        /// checks for shown children.
        /// </summary>
        public void ApplyFilter(EJMProcessGridItem item)
        {
            if (item.Filtered && item.ChildItems.Any(x => x.Filtered==false) && item.ChildItems!=null && item.ChildItems.Count>0)
            {
                foreach (var ch in item.ChildItems)
                {
                    ch.Filtered = true;
                }
            }
            foreach (var x in item.ChildItems)
            {
                if (x.ChildItems.Count > 0)
                {
                    ApplyFilter(x);
                }
            }
            if (item.ChildItems != null && item.ChildItems.Count > 0)
            {
                // Assigning the predicate here evaluates the children, so each child's flag
                // reflects both its own fields and the flags already set above and below it.
                ICollectionView mikeView = CollectionViewSource.GetDefaultView(item.ChildItems);
                mikeView.Filter = FilterFunction;
            }
        }
    }
}
