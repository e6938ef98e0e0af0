/*
 * Keeps a strip of tabs on top of ScrollableTabPanel, each tab found by its Uid string. AddTab
 * builds a TabItem whose header is a name TextBlock plus an optional close button. Clicking a tab
 * sets SelectedItem, and the close button calls RemoveTab and raises OnTabRemoved. SelectedItem
 * holds the selection state: its setter clears every tab, marks the chosen one and raises
 * TabSelected with the new and previous tab. The Uid methods scan Children in order and act on the
 * first match.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace XSpreadSheet.Controls
{
    /// <summary>
    /// Carries the tab that became selected and the one selected before it, which is null on the
    /// first selection.
    /// </summary>
    public class TabSelectedEventArgs : EventArgs
    {
        public TabItem newTab;
        public TabItem oldTab;

        public TabSelectedEventArgs(TabItem newTab, TabItem oldTab = null)
        {
            this.newTab = newTab;
            this.oldTab = oldTab;
        }
    }
    public class GridTabPanel : ScrollableTabPanel
    {
        public delegate void TabSelectedEventHandler(object sender, TabSelectedEventArgs e);
        public event TabSelectedEventHandler TabSelected;

        public event EventHandler OnTabRemoved;

        private ResourceDictionary tabStylesRD = new ResourceDictionary();

        /// <summary>
        /// The style dictionary is loaded once per panel so AddTab can look up the close button
        /// style.
        /// </summary>
        public GridTabPanel() : base()
        {
            //To default load the style dictionary
            tabStylesRD.Source = new Uri("/XSpreadSheet;component/Styles/TabStyles.xaml",
                                       UriKind.RelativeOrAbsolute);
        }
        /// <summary>
        /// Setting it also enables or disables every tab; the foreach cast expects each child to be
        /// a TabItem.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                base.IsEnabled = value;
                foreach (TabItem child in Children)
                    child.IsEnabled = value;
            }
        }
        /// <summary>
        /// Uid is the key for every later lookup. Name becomes the header text and the Tag, and
        /// also the tooltip when ToolTip is null or empty.
        /// </summary>
        public void AddTab(string Name, string Uid, bool CanClose = true, string ToolTip = null)
        {
            var tab_header = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Children = {
                    new TextBlock {
                        Text = Name,
                        HorizontalAlignment = HorizontalAlignment.Left
                    }
                },
                ToolTip = String.IsNullOrEmpty(ToolTip) ? Name : ToolTip,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            if (CanClose)
            {
                var closeBtn = new Button()
                {
                    HorizontalAlignment = HorizontalAlignment.Right,
                };
                // If the style lookup throws, the button keeps its default look and margin.
                try
                {
                    closeBtn.Style = tabStylesRD["TabItemCloseButtonStyle"] as Style;
                    closeBtn.Margin = new Thickness(5, 0, -7, 0);
                }
                catch { }

                // The handler is declared first so the lambda can unsubscribe itself: after one
                // click the tab is removed, OnTabRemoved is raised, and the button drops the
                // handler.
                RoutedEventHandler handler = null;
                handler = (s, ev) =>
                {
                    RemoveTab(Uid);
                    if (OnTabRemoved != null)
                        OnTabRemoved(this, new EventArgs());
                    closeBtn.Click -= handler;
                };
                closeBtn.Click += handler;
                tab_header.Children.Add(closeBtn);
            }

            var tab = new TabItem()
            {
                Header = tab_header,
                Tag = Name,
                Uid = Uid,
            };

            // Selection happens on mouse-up, and SelectedItem then raises TabSelected.
            tab.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                this.SelectedItem = sender as TabItem;
            };
            Children.Add(tab);
        }
        /// <summary>
        /// Returning right after Remove stops the foreach from going on over the changed
        /// collection, which would throw; only the first tab with that Uid is removed.
        /// </summary>
        public void RemoveTab(string Uid)
        {
            foreach (TabItem tab in this.Children)
                if (tab.Uid == Uid)
                {
                    this.Children.Remove(tab);
                    return;
                }
        }
        TabItem _SelectedItem = null;
        public TabItem SelectedItem
        {
            get
            {
                return _SelectedItem;
            }
            set
            {
                // Every tab is deselected first. A value that is not among the children leaves no
                // tab selected, while _SelectedItem keeps its old value and no event fires.
                ResetSelection();
                foreach (TabItem tab in this.Children)
                    if (tab == value)
                    {
                        var oldSelectedItem = _SelectedItem;
                        _SelectedItem = value;
                        tab.IsSelected = true;
                        // The sender is the new tab, not the panel: choosing B after A passes
                        // newTab B and oldTab A.
                        if (TabSelected != null)
                            TabSelected(value, new TabSelectedEventArgs(value, oldSelectedItem));
                        return;
                    }
            }
        }
        public void SelectByUid(string Uid)
        {
            foreach (TabItem tab in Children)
                if (tab.Uid == Uid)
                {
                    SelectedItem = tab;
                    return;
                }
        }
        public void RenameByUid(string Uid, string name)
        {
            foreach (TabItem tab in Children)
                if (tab.Uid == Uid)
                {
                    // Updates the header text built in AddTab and the Tag that stores the name.
                    var header = tab.Header as StackPanel;
                    if (header != null && header.Children.Count > 0 && header.Children[0] is TextBlock)
                        ((TextBlock)header.Children[0]).Text = name;
                    tab.Tag = name;
                    return;
                }
        }
        public bool ContainsUid(string Uid)
        {
            foreach (TabItem tab in Children)
                if (tab.Uid == Uid)
                    return true;
            return false;
        }
        private void ResetSelection()
        {
            foreach (TabItem tab in this.Children)
                tab.IsSelected = false;
        }
    }
}
