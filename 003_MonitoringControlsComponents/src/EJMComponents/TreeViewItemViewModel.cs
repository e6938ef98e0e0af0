/*
 * Provides a base view model for nodes of a WPF tree, with change notification for expansion,
 * selection, opacity, font weight and copy state. Children sit in a nested collection that keeps
 * every item in a backing list and shows only those passing an optional predicate; setting Filter
 * rebuilds the visible list from the backing one. Lazy loading uses one shared placeholder child:
 * a node built with lazyLoadChildren holds only that placeholder, and setting IsExpanded to true
 * calls LoadChildren, which subclasses override to fill the children. Setting IsDataLoaded to
 * false puts the placeholder back so the next expansion loads again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Xml.Linq;

namespace MonitoringControls.Components.EJMComponents
{
    public class TreeViewItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The origin field holds every item and the base list holds the visible ones. The mutators
        /// hide the base ones with new, so they run only when called through this type; a call
        /// through a base-typed reference changes the visible list alone.
        /// </summary>
        public class FiltrableObservableCollection<T> : ObservableCollection<T>
        {
            protected ObservableCollection<T> origin = new ObservableCollection<T>();
            protected Predicate<object> _filter = null;


            public FiltrableObservableCollection()
            {
                origin = new ObservableCollection<T>();
            }

            public FiltrableObservableCollection(List<T> l)
                : base(l)
            {
                origin = new ObservableCollection<T>(l);
            } 

            public FiltrableObservableCollection(IEnumerable<T> l)
                : base(l)
            {
                origin = new ObservableCollection<T>(l);
            }

            new public void Add(T item)
            {
                origin.Add(item);

                if (_filter == null)
                    base.Add(item);
                else
                {
                    if (_filter(item))
                        base.Add(item);
                }
            }

            new public void Clear()
            {
                origin.Clear();
                base.Clear();
            }

            new public bool Remove(T item)
            {
                // The item leaves origin even if it was hidden, but the return value comes from
                // the visible list, so a hidden item yields false.
                origin.Remove(item);
                return base.Remove(item);
            }

            new public void RemoveAt(int index)
            {
                // The index is a visible position; the item at it is then removed from origin by
                // value, which takes its first equal occurrence.
                origin.Remove(this[index]);
                base.RemoveAt(index);
            }

            new public void Insert(int index, T item)
            {
                // The index is a position in origin. For example, origin [a,b,c] with b hidden and
                // Insert(2,x) gives origin [a,b,x,c], and VisibleIndex(2) counts only a, so x goes
                // to visible position 1. Without a filter both lists match, so the same index is
                // used.
                origin.Insert(index, item);

                if (_filter == null)
                    base.Insert(index, item);
                else
                {
                    if (_filter(item))
                        base.Insert(VisibleIndex(index), item);
                }
            }

            /// <summary>
            /// Counts the items before originIndex that pass the filter; call it only when a filter
            /// is set.
            /// </summary>
            private int VisibleIndex(int originIndex)
            {
                int pos = 0;
                for (int i = 0; i < originIndex; i++)
                {
                    if (_filter(origin[i]))
                        pos++;
                }
                return pos;
            }


            public Predicate<object> Filter
            {
                get { return _filter; }
                set
                {
                    _filter = value;
                    ProcessFilter();
                }
            }

            public void ClearFilter()
            {
                Filter = null;
            }

            /// <summary>
            /// Each kept element is added one by one, so listeners get a reset followed by one add
            /// per visible item.
            /// </summary>
            protected void ProcessFilter()
            {
                base.Clear();
                foreach (var element in origin)
                {
                    if (_filter == null || _filter(element))
                        base.Add(element);
                }
            }
        } 

        protected readonly FiltrableObservableCollection<TreeViewItemViewModel> _children;
        protected TreeViewItemViewModel _parent;

        private Double _opacity = 1;
        private Boolean _isExpanded;
        private Boolean _isSelected;
        private Boolean _isCopied = false;
        private Boolean _isDataLoaded = false;
        private Boolean _isEmpty = false;
        private FontWeight _fWeight;

        // lazy load the child items, if necessary
        public Boolean IsDataLoaded
        {
            get { return _isDataLoaded;}
            // Setting false on a node whose children are not just the placeholder drops them and
            // restores the placeholder; setting true loads nothing.
            set
            {
                _isDataLoaded = value;
                if (_children != null)
                {
                    if (!_isDataLoaded && !HasDummyChild)
                    {
                        _children.Clear();
                        _children.Add(DummyChild);
                    }
                }   
            }
        }

        public Boolean IsChildrenLoaded
        {
            // True only once data is marked loaded and the placeholder is gone.
            get { return IsDataLoaded && !HasDummyChild; }
        }

        public Boolean IsEmpty
        {
            get { return _isEmpty; }
            set { _isEmpty = value; }
        }

        public FontWeight FWeight
        {
            get { return _fWeight; }
            set
            {
                if (value != _fWeight)
                {
                    _fWeight = value;
                    OnPropertyChanged("FWeight");
                }
            }
        }

        /// <summary>
        /// The base name is always empty; the setter only raises a notification, and subclasses
        /// override both.
        /// </summary>
        public virtual String Name
        {
            get { return ""; }
            set { OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// With lazyLoadChildren the node starts with the placeholder as its sole child, so it can
        /// show an expander before anything loads.
        /// </summary>
        protected TreeViewItemViewModel(TreeViewItemViewModel parent, Boolean lazyLoadChildren)
        {
            _parent = parent;
            _children = new FiltrableObservableCollection<TreeViewItemViewModel>();

            if (lazyLoadChildren)
                _children.Add(DummyChild); 
        }

        /// <summary>
        /// One instance serves all nodes and is matched by reference; built with the public
        /// constructor, it has no children of its own.
        /// </summary>
        protected static TreeViewItemViewModel DummyChild = new TreeViewItemViewModel();

        /// <summary>
        /// IsDataLoaded is set before _children exists, so the null check in its setter skips the
        /// placeholder step.
        /// </summary>
        public TreeViewItemViewModel()
        {
            IsDataLoaded = true;
            _children = new FiltrableObservableCollection<TreeViewItemViewModel>();
        }

        public FiltrableObservableCollection<TreeViewItemViewModel> Children
        {
            get { return _children; }

        }

        public Boolean HasDummyChild
        {
            get
            {
                // True only for exactly one child that is the shared placeholder.
                return Children != null ? (Children.Count == 1 && Children[0] == DummyChild) : false;
            }
        }

        public Boolean IsExpanded
        {
            get { return _isExpanded; }
            // The load check runs even when the value is unchanged, so setting true again retries
            // while the placeholder remains, after any notification.
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // Lazy load the child items, if necessary.
                if (value && HasDummyChild)
                {
                    LoadChildren();
                }
            }
        }

        /// <summary>
        /// The base does nothing, so a plain node expanded with the placeholder keeps it.
        /// </summary>
        public virtual void LoadChildren()
        {
        }

        public Boolean IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public Double Opacity
        {
            get { return _opacity; }
            set
            {
                if (value != _opacity)
                {
                    _opacity = value;
                    OnPropertyChanged("Opacity");
                }
            }
        }

        public Boolean IsCut
        {
            // Any opacity other than 1 reads as cut. The setter writes the field directly and
            // raises Opacity every time, even if unchanged, but never IsCut.
            get { return _opacity != 1; }
            set
            {
                _opacity = value ? 0.5 : 1;
                OnPropertyChanged("Opacity");
            }
        }

        public Boolean IsCopied
        {
            get { return _isCopied; }
            set 
            {
                if (value != _isCopied)
                {
                    _isCopied = value;
                    OnPropertyChanged("IsCopied");
                }
            }
        }

        public TreeViewItemViewModel Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is read twice, so it is raised only if it was subscribed at the check.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

}
