/*
 * Lets the user pick a destination in a tree built from comma-separated paths. PopulateTree turns
 * the paths into nested MenuItem1 nodes shown in WizardTree. Checking a node's radio button walks
 * up the visual tree to rebuild that node's comma-joined path and stores it as the target. OK
 * closes the host Window and keeps the choice, and Cancel clears SelectedItem first. The
 * parameterless constructor fills the tree with fixed sample nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Input;


namespace MonitoringControls.Components.ActivityWindow
{
    /// <summary>
    /// Tree node with a title and children. Items starts as an empty ObservableCollection, so
    /// children can be added through an ICollection cast, and replacing Items raises a change
    /// notification.
    /// </summary>
    public class MenuItem1 : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public String Title { get; set; }
        public IEnumerable<MenuItem1> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                NotifyPropertyChanged("Items");
            }
        }
        private IEnumerable<MenuItem1> items = new System.Collections.ObjectModel.ObservableCollection<MenuItem1>();


        public MenuItem1() { }
    }

    /// <summary>
    /// TreeView that adds a TreeItems list; PropertyChanged fires only when the list is replaced,
    /// not when its contents change.
    /// </summary>
    public class TreeViewEx : TreeView, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public List<MenuItem1> TreeItems
        {
            get
            {
                return treeItems;
            }
            set
            {
                treeItems = value;
                NotifyPropertyChanged("TreeItems");
            }
        }

        private List<MenuItem1> treeItems = new List<MenuItem1>();
    }

    public partial class MoveWizard : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public ProfileGridItem SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
                NotifyPropertyChanged("SelectedItem");
            }
        }

        public string TargetItem
        {
            get
            {
                return targetItem;
            }
            set
            {
                targetItem = value;
                NotifyPropertyChanged("TargetItem");
            }
        }

        private ProfileGridItem selectedItem = (ProfileGridItem)null;

        private string targetItem = (string)null;

        public MoveWizard()
        {
            InitializeComponent();

            var root = new MenuItem1 { Title = "Menu" };
            var firstItem = new MenuItem1 { Title = "Child item #1" };
            ((ICollection<MenuItem1>)firstItem.Items).Add(new MenuItem1 { Title = "Child item #1.1" });
            ((ICollection<MenuItem1>)firstItem.Items).Add(new MenuItem1 { Title = "Child item #1.2" });
            ((ICollection<MenuItem1>)root.Items).Add(firstItem);
            ((ICollection<MenuItem1>)root.Items).Add(new MenuItem1 { Title = "Child item #2" });

            List<MenuItem1> lst = new List<MenuItem1>();
            lst.Add(root);

            this.WizardTree.ItemsSource = lst;

        }

        public MoveWizard(IEnumerable<string> strings)
        {
            InitializeComponent();
            this.WizardTree.ItemsSource = PopulateTree(strings);
        }

        /// <summary>
        /// Groups strings by the text before the first comma and recurses on the remainder after
        /// "key,". A string equal to its key alone adds no child. Example: {"a,b","a,c","d"} gives
        /// a (children b, c) and d (no children). An empty first segment, as in ",x", becomes the
        /// title &lt;root&gt; with child x. Both levels are sorted by title, and the result is a
        /// lazy query that is re-run on each enumeration.
        /// </summary>
        public IEnumerable<MenuItem1> PopulateTree(IEnumerable<string> strings)
        {
            

            return
            from s in strings
            group s by s.Split(',')[0] into g
            select new MenuItem1 { Title = String.IsNullOrEmpty(g.Key) ? "<root>" : g.Key, Items = PopulateTree(from s in g where s.Length > g.Key.Length + 1 select s.Substring(g.Key.Length + 1)).OrderBy(x=>x.Title) } into tmp
            orderby tmp.Title
            select tmp;

        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            ((Window)(this.Parent)).Close();
        }
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            SelectedItem = null;
            ((Window)(this.Parent)).Close();
        }
        /// <summary>
        /// The DataContext must be a MenuItem1. The enclosing item's path loses the &lt;root&gt;
        /// marker and its edge commas, so "&lt;root&gt;,x" becomes "x". It is written to the field,
        /// so no TargetItem notification is raised.
        /// </summary>
        private void GroupCheckBox_Checked(Object sender, RoutedEventArgs e)
        {
            var fe = sender as RadioButton;
            if (fe == null) return;
            var c = fe.DataContext as MenuItem1;
            if (c == null) return;
            var v = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            var s = GetFullPath(v);
            if(s.Contains("<root>"))
            {
                s = s.Replace("<root>","").Trim(new char[]{','});
            }
            targetItem = s;
        }

        /// <summary>
        /// Climbs visual parents from the source until it reaches a TreeViewItem, and returns null
        /// if there is none.
        /// </summary>
        public static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
                source = VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }

        /// <summary>
        /// Starts at the item's visual parent, so it returns the nearest enclosing TreeViewItem and
        /// never the item itself.
        /// </summary>
        private static TreeViewItem GetParentItem(TreeViewItem item)
        {
            for (DependencyObject i = VisualTreeHelper.GetParent(item);
                i != null;
                i = VisualTreeHelper.GetParent(i))
                if (i is TreeViewItem) return (TreeViewItem)i;

            return null;
        }

        /// <summary>
        /// Joins titles from the outermost ancestor down with commas, e.g. Menu, Child item #1,
        /// Child item #1.1 gives "Menu,Child item #1,Child item #1.1". Every Header must be a
        /// MenuItem1.
        /// </summary>
        public String GetFullPath(TreeViewItem node)
        {
            if (node is null) throw new ArgumentNullException();

            var path = System.Convert.ToString((node.Header as MenuItem1).Title);

            for (var p = GetParentItem(node);
                p is object;
                p = GetParentItem(p))
                path = (p.Header as MenuItem1).Title + "," + path;

            return path;
        }
    }
}
