/*
 * A view model for one node of a tree, holding its parent, a filterable child collection and its
 * expanded, selected, cut and copied state, and raising PropertyChanged so bound views update.
 * Children can load lazily: a shared placeholder child marks a node as expandable, and expanding
 * such a node calls the overridable LoadChildren. The nested collection keeps an unfiltered origin
 * list beside the visible list, so a new filter rebuilds what is shown from origin. Expanding a
 * node also expands each of its ancestors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid
{
    public class TreeViewItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The base list holds only the visible items, while origin keeps every item in insertion
        /// order. The members declared with new hide the base ones, so they take effect only when
        /// called through this type, not through an ObservableCollection&lt;T&gt; or IList
        /// reference.
        /// </summary>
        public class FiltrableObservableCollection<T> : ObservableCollection<T>
        {
            protected Predicate<object> _filter = null;
            protected ObservableCollection<T> origin = new ObservableCollection<T>();

            public FiltrableObservableCollection() : base()
            {
                origin = new ObservableCollection<T>();
            }

            /// <summary>
            /// Base and origin are filled separately from the same items, and with no filter set
            /// yet every item starts visible.
            /// </summary>
            public FiltrableObservableCollection(List<T> l) : base(l)
            {
                origin = new ObservableCollection<T>(l);
            }

            public FiltrableObservableCollection(IEnumerable<T> l) : base(l)
            {
                origin = new ObservableCollection<T>(l);
            }

            public new void Add(T item)
            {
                // Every item goes into origin, but it is shown only when there is no filter or the
                // filter accepts it.
                this.origin.Add(item);

                if (this._filter == null)
                    base.Add(item);
                else if(this._filter(item))
                    base.Add(item);
            }

            public new void Clear()
            {
                this.origin.Clear();
                base.Clear();
            }

            public new bool Remove(T item)
            {
                // Removes from both lists; the return value comes from the visible list, so an
                // item the filter hides returns false even though origin lost it.
                this.origin.Remove(item);
                return base.Remove(item);
            }

            public new void RemoveAt(int index)
            {
                // The index counts positions in origin, not in the visible list; the item is
                // fetched first and then removed from the visible list by value. With origin
                // [a,b,c] and b hidden, RemoveAt(2) removes c.
                T item = this.origin[index];
                this.origin.RemoveAt(index);
                base.Remove(item);
            }

            public new void Insert(int index, T item)
            {
                this.origin.Insert(index, item);

                // Counts the origin items before index that pass the filter, so the new item keeps
                // the same relative position among visible items. Example: origin [a,b,c] with b
                // hidden, Insert(2,x) gives origin [a,b,x,c]; a counts and b does not, so
                // visibleIndex is 1 and the visible list becomes [a,x,c].
                int visibleIndex = 0;
                for (int i = 0; i < index; i++)
                    if (this._filter == null || this._filter(this.origin[i]))
                        visibleIndex++;

                if (this._filter == null)
                    base.Insert(visibleIndex, item);
                else if (this._filter(item))
                    base.Insert(visibleIndex, item);
            }

            public Predicate<object> Filter
            {
                get
                {
                    return this._filter;
                }
                set
                {
                    // Each assignment rebuilds the visible list from origin, even when the same
                    // filter is set again; null shows every item.
                    this._filter = value;
                    this.ProcessFilter();
                }
            }

            public void ClearFilter()
            {
                this.Filter = null;
            }

            protected void ProcessFilter()
            {
                // The visible list is cleared and refilled in origin order, so any order that
                // exists only in the visible list is lost.
                base.Clear();
                foreach (T c in origin)
                    if (this._filter == null || this._filter(c))
                        base.Add(c);
            }
        }

        #region Data
        /// <summary>
        /// A single placeholder instance shared by all nodes; it is built by the private
        /// constructor, so its own _children stays null.
        /// </summary>
        protected static TreeViewItemViewModel DummyChild = new TreeViewItemViewModel();

        protected readonly FiltrableObservableCollection<TreeViewItemViewModel> _children;
        protected readonly TreeViewItemViewModel _parent;

        bool _isExpanded;
        bool _isSelected;
        bool _isCopied;
        bool _isDataLoaded;
        bool _isEmpty;
        FontWeight _fWeight;

        public bool IsDataLoaded
        {
            get
            {
                return this._isDataLoaded;
            }
            set
            {
                this._isDataLoaded = value;
                // Clearing the loaded flag replaces all children with the placeholder, so the node
                // looks expandable again and its next expansion reloads. Setting the flag to true
                // leaves the children alone.
                if (this._children != null && !this._isDataLoaded && !this.HasDummyChild)
                {
                    this._children.Clear();
                    this._children.Add(DummyChild);
                }
            }
        }

        public bool IsChildrenLoaded
        {
            // True only when the node is flagged as loaded and the placeholder has been replaced.
            get { return this.IsDataLoaded && !this.HasDummyChild; }
        }

        public bool IsEmpty
        {
            get
            {
                return this._isEmpty;
            }
            set
            {
                // Raises no change notification, unlike the other settable properties.
                this._isEmpty = value;
            }
        }

        public FontWeight FWeight
        {
            get { return this._fWeight; }
            set 
            { 
                if (value != this._fWeight)
                {
                    this._fWeight = value;
                    this.OnPropertyChanged("FWeight");
                }
            }
        }
        #endregion

        #region Construction
        protected TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren)
        {
            this._parent = parent;

            this._children = new FiltrableObservableCollection<TreeViewItemViewModel>();
            // With lazy loading the node starts with the placeholder as its sole child, which
            // makes it expandable before any data exists.
            if (lazyLoadChildren)
                _children.Add(DummyChild);
        }

        private TreeViewItemViewModel()
        {
            this.IsDataLoaded = false;
        }
        #endregion // Construction

        #region Presentation Members

        #region Children

        /// <summary>
        /// Returns the logical child items of this object.
        /// </summary>
        public FiltrableObservableCollection<TreeViewItemViewModel> Children
        {
            get { return this._children; }
        }

        public bool HasDummyChild
        {
            get
            {
                // Only the placeholder node has no children collection.
                if (Children == null)
                {
                    return false;
                }
                // The placeholder is matched by reference and counts only when it is the sole
                // child.
                return this.Children.Count == 1 && this.Children[0] == DummyChild;
            }
        }
        #endregion // Children

        #region IsExpanded

        /// <summary>
        /// Gets/sets whether the TreeViewItem 
        /// associated with this object is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return this._isExpanded; }
            set
            {
                // Notification fires only on a real change, but the parent walk and the load check
                // below run on every set.
                if (value != this._isExpanded)
                {
                    this._isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }


                // Expand all the way up to the root.
                if (this._isExpanded && this._parent != null)
                {
                    // The parent's setter repeats this step, so the walk climbs until a node with
                    // no parent, and ancestors open before this node's children load.
                    this._parent.IsExpanded = true;
                }

                // The base LoadChildren does nothing, so the placeholder stays and later sets to
                // true call LoadChildren again unless a subclass replaces the children.
                if (value && this.HasDummyChild)
                {
                    this.LoadChildren();
                }
            }
        }

        #endregion // IsExpanded

        #region IsSelected

        /// <summary>
        /// Gets/sets whether the TreeViewItem 
        /// associated with this object is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                if (value != this._isSelected)
                {
                    this._isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// 1 means fully opaque; IsCut treats any other value as cut.
        /// </summary>
        double _opacity = 1d;
        public double Opacity
        {
            get { return this._opacity; }
            set
            {
                if (value != this._opacity)
                {
                    this._opacity = value;
                    this.OnPropertyChanged("Opacity");
                }
            }
        }

        public bool IsCut
        {
            // Derived from opacity rather than stored: an Opacity of 0.8 reads as IsCut true.
            // Setting writes 0.5 or 1 directly and notifies Opacity, not IsCut.
            get { return this._opacity != 1d; }
            set { this._opacity = value ? 0.5 : 1d; OnPropertyChanged("Opacity"); }
        }

        public bool IsCopied
        {
            get { return this._isCopied; }
            set
            {
                if (value != this._isCopied)
                {
                    this._isCopied = value;
                    this.OnPropertyChanged("IsCopied");
                }
            }
        }

        #endregion // IsSelected

        #region Name

        /// <summary>
        /// Returns the user-friendly name of this object.
        /// </summary>
        public virtual string Name
        {
            // The base node has no name; the setter stores nothing and only raises the
            // notification, so subclasses supply the value.
            get { return ""; }
            set
            {
                OnPropertyChanged("Name");
            }
        }
        #endregion // Name

        #region LoadChildren

        /// <summary>
        /// Invoked when the child items need to be loaded on demand.
        /// Subclasses can override this to populate the Children collection.
        /// </summary>
        public virtual void LoadChildren()
        {
        }
        #endregion // LoadChildren

        #region Parent

        public TreeViewItemViewModel Parent
        {
            // Null for a root node, which is where IsExpanded stops climbing.
            get { return this._parent; }
        }
        #endregion // Parent

        #endregion // Presentation Members

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Raised synchronously on the calling thread, and skipped when there are no
            // subscribers.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
