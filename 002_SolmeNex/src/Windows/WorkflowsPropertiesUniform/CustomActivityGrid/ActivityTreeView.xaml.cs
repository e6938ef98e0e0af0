/*
 * Extends TreeView with template wiring and bulk operations over a tree of ActivityItemModel
 * nodes. Once the template is applied, the body scroller's horizontal offset is mirrored onto a
 * separate header scroller. Each resize of the items presenter widens the ProcessHeader column so
 * it clears the item that starts furthest right. The expand, collapse, save, restore and select
 * methods each cast ItemsSource to ObservableCollection<ActivityItemModel> and walk every root's
 * GetDescendants. They read or set IsExpanded or IsSelected on the models and identify nodes by
 * Node.CorellationID, so expansion state can be saved as a key list and restored later.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Linq;

namespace SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid
{
    public class ActivityTreeView : TreeView
    {
        #region constructors

        public ActivityTreeView() : base()            
        {
        }

        #endregion

        /// <summary>
        /// All three template parts are optional: a missing treeItemsPresenter skips column sizing,
        /// and scroll sync is wired only when both SVH and SVH_Header exist. The casts are
        /// explicit, so a part of another type throws InvalidCastException instead of being
        /// ignored.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ItemsPresenter presenter = (ItemsPresenter)GetTemplateChild("treeItemsPresenter");
            if (presenter != null)
            {
                presenter.SizeChanged += p_SizeChanged;
                
            }

            ScrollViewer sBody = (ScrollViewer)GetTemplateChild("SVH");
            ScrollViewer sHead = (ScrollViewer)GetTemplateChild("SVH_Header");

            if(sBody != null && sHead != null)
            {
                // Only the horizontal offset is copied, which keeps the header row aligned with
                // the body columns while vertical scrolling moves the body alone.
                sBody.ScrollChanged += (object sender, ScrollChangedEventArgs e) =>
                {
                    sHead.ScrollToHorizontalOffset(sBody.HorizontalOffset);
                };
            }
            

        }

        /// <summary>
        /// Adds 50 units of margin to the largest item offset. For example, items starting at 0, 19
        /// and 38 give a MinWidth of 88. A missing ProcessHeader leaves the width unchanged.
        /// </summary>
        void p_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double dd = CalcMaxOffset();

            GridViewColumnHeader processHeader = (GridViewColumnHeader)GetTemplateChild("ProcessHeader");
            if (processHeader != null)
            {
                processHeader.MinWidth = dd+50;
                
            }
        }

        /// <summary>
        /// TranslatePoint maps each item's top-left corner into this control's coordinates, so X is
        /// how far right that item begins inside the tree. The result stays 0 when no items are
        /// found.
        /// </summary>
        private double CalcMaxOffset()
        {
            List<TreeViewItem> lst = this.FindTreeViewItems(true);
            double dd = 0;
            for (int i = 0; i < lst.Count; i++)
            {
                dd = Math.Max(dd, lst[i].TranslatePoint(new System.Windows.Point(0, 0), this).X);
            }

            return dd;
        }


        /// <summary>
        /// With no argument, every collapsed descendant that has children is expanded; leaves are
        /// untouched. With an item, the search covers all roots, and each model whose Node equals
        /// the item has its collapsed descendants with children expanded, so repeated occurrences
        /// are all handled. Matches are collected with ToList before any flag changes, so setting
        /// IsExpanded cannot disturb the enumeration of GetDescendants.
        /// </summary>
        public void ExpandAll(ActivityGridItem item = null)
        {
            if(item == null)
            {

        
                // A null ItemsSource or an empty collection makes the call a no-op. An ItemsSource
                // of any other collection type throws InvalidCastException here.
                ObservableCollection<ActivityItemModel> root = (ObservableCollection<ActivityItemModel>)ItemsSource;
                if (root != null && root.Count > 0)
                {
                    foreach (ActivityItemModel node in root)
                    {
                        List<ActivityItemModel> results = node.GetDescendants().Where(
                           delegate (ActivityItemModel node2)
                           {
                               return node2.Children.Count > 0 && !node2.IsExpanded;
                           }).ToList();

                        foreach (ActivityItemModel nodewithchildren in results)
                        {
                            nodewithchildren.IsExpanded = true;
                        }
                    }
                }
            }else
            {
                ObservableCollection<ActivityItemModel> root = (ObservableCollection<ActivityItemModel>)ItemsSource;
                if (root != null && root.Count > 0)
                {
                    foreach (ActivityItemModel node in root)
                    {
                        List<ActivityItemModel> results = node.GetDescendants().Where(
                           delegate (ActivityItemModel node2)
                           {
                               return node2.Node == item;
                           }).ToList();

                        if (results.Count > 0)
                        {
                            foreach(ActivityItemModel it in results)
                            {

                                List<ActivityItemModel> results2 = it.GetDescendants().Where(
                              delegate (ActivityItemModel node2)
                              {
                                  return node2.Children.Count > 0 && !node2.IsExpanded;
                              }).ToList();

                                foreach (ActivityItemModel nodewithchildren in results2)
                                {
                                    nodewithchildren.IsExpanded = true;
                                }
                            }

                        }

                    }
                }

            }
        }

        /// <summary>
        /// Mirrors ExpandAll but filters on IsExpanded alone, so any expanded node is collapsed
        /// whether or not it has children.
        /// </summary>
        public void CollapseAll(ActivityGridItem item = null)
        {

            if (item == null)
            {
                ObservableCollection<ActivityItemModel> root = (ObservableCollection<ActivityItemModel>)ItemsSource;
                if (root != null && root.Count > 0)
                {
                    foreach (ActivityItemModel node in root)
                    {
                        List<ActivityItemModel> results = node.GetDescendants().Where(
                           delegate (ActivityItemModel node2)
                           {
                               return node2.IsExpanded;
                           }).ToList();

                        foreach (ActivityItemModel nodewithchildren in results)
                        {
                            nodewithchildren.IsExpanded = false;
                        }
                    }
                }
            }
            else
            {
                ObservableCollection<ActivityItemModel> root = (ObservableCollection<ActivityItemModel>)ItemsSource;
                if (root != null && root.Count > 0)
                {
                    foreach (ActivityItemModel node in root)
                    {
                        // The item is located the same way as in ExpandAll. Only the matched
                        // subtrees are collapsed, and every other branch keeps its state.
                        List<ActivityItemModel> results = node.GetDescendants().Where(
                           delegate (ActivityItemModel node2)
                           {
                               return node2.Node == item;
                           }).ToList();

                        if (results.Count > 0)
                        {
                            foreach (ActivityItemModel it in results)
                            {

                                List<ActivityItemModel> results2 = it.GetDescendants().Where(
                              delegate (ActivityItemModel node2)
                              {
                                  return node2.IsExpanded;
                              }).ToList();

                                foreach (ActivityItemModel nodewithchildren in results2)
                                {
                                    nodewithchildren.IsExpanded = false;
                                }
                            }

                        }

                    }
                }

            }
        }


        /// <summary>
        /// Returns one CorellationID per expanded descendant, in root order. The list can hold the
        /// same ID more than once if several nodes share it, and it is empty when ItemsSource is
        /// null or empty.
        /// </summary>
        public List<string> GetAllExpanedNodes()
        {

            List<string> keys = new List<string>();

            ObservableCollection<ActivityItemModel> root = (ObservableCollection<ActivityItemModel>)ItemsSource;
            if (root != null && root.Count > 0)
            {
                foreach (ActivityItemModel node in root)
                {
                    List<ActivityItemModel> results = node.GetDescendants().Where(
                       delegate (ActivityItemModel node2)
                       {
                           return node2.IsExpanded;
                       }).ToList();

                    foreach (ActivityItemModel nodewithchildren in results)
                    {
                        keys.Add(nodewithchildren.Node.CorellationID);
                    }
                }
            }

            return keys;
        }

        /// <summary>
        /// Only expands and never collapses: a collapsed node with children is opened when its
        /// CorellationID is in keys. Applying a list from GetAllExpanedNodes right after
        /// CollapseAll therefore reproduces the saved state. keys.Contains is a linear scan, so
        /// cost grows with nodes times keys.
        /// </summary>
        public void ExpanedNodesByList(List<string> keys)
        {
            ObservableCollection<ActivityItemModel> root = (ObservableCollection<ActivityItemModel>)ItemsSource;
            if (root != null && root.Count > 0)
            {
                foreach (ActivityItemModel node in root)
                {
                    List<ActivityItemModel> results = node.GetDescendants().Where(
                       delegate (ActivityItemModel node2)
                       {
                           return node2.Children.Count > 0 && !node2.IsExpanded;
                       }).ToList();

                    foreach (ActivityItemModel nodewithchildren in results)
                    {
                        if(keys.Contains(nodewithchildren.Node.CorellationID))
                            nodewithchildren.IsExpanded = true;
                    }
                }
            }

        }

        /// <summary>
        /// Selects the first descendant, in root order, whose CorellationID equals key using
        /// ordinal string comparison, and returns at once, so later duplicates are not selected. If
        /// nothing matches, the selection stays as it was.
        /// </summary>
        public void SelectByKey(string key)
        {
            ObservableCollection<ActivityItemModel> root = (ObservableCollection<ActivityItemModel>)ItemsSource;
            if (root != null && root.Count > 0)
            {
                foreach (ActivityItemModel node in root)
                {
                    List<ActivityItemModel> results = node.GetDescendants().ToList();

                    foreach (ActivityItemModel nodewithchildren in results)
                    {
                        if(nodewithchildren.Node.CorellationID == key)
                        {
                            nodewithchildren.IsSelected = true;
                            return;
                        }
                    }
                }
            }


        }
    }
}
