/*
 * Wraps a WPF TabControl (tc) as a tab host whose tabs are keyed by their Uid string. The add
 * methods first call CheckUID and refuse any id an open tab already has, and lookups such as
 * GetItem and IsItemAdd scan tc.Items for a matching Uid. Tabs close through CloseItem, called
 * directly, from CloseAllItems or through the lazily built CloseCommand, which allows closing only
 * while a tab is enabled. The RelayCommand class at the end adapts two delegates to ICommand for
 * that command.
 */
using System;
using System.Collections.Generic;
#region
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
#endregion
namespace XPanels.Controls.TabControl
{
    public partial class IDETabs : UserControl
    {
        /// <summary>
        /// Registered under the name "SelectedItem" with type int and a default of -1, the value
        /// TabControl's SelectedIndex has when nothing is selected.
        /// </summary>
        public static readonly DependencyProperty SelectedItemIndexProperty =
           DependencyProperty.Register("SelectedItem"
           , typeof(int)
           , typeof(IDETabs)
           , new PropertyMetadata(-1)
           )
        ;
        /// <summary>
        /// Created on the first read of CloseCommand and reused afterwards.
        /// </summary>
        RelayCommand _cmdCloseCommand;

        public IDETabs()
        {
            InitializeComponent();
            // Making the control its own DataContext lets bindings in its markup reach properties
            // such as CloseCommand without naming a source.
            this.DataContext = this;
            tc.SelectionChanged += new SelectionChangedEventHandler(tc_SelectionChanged);
        }

        void tc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        #region Public Methods
        /// <summary>
        /// Adds an empty tab with the given id as its Uid, and a null or empty title gives an empty
        /// header. Unlike AddItem, this method checks only that the id is unused, not that it is
        /// non-empty. It returns false when the id is taken.
        /// </summary>
        public bool AddNullItem(string id, string title = "")
        {
            bool result = true;
            string str = "";
            if (title != null && title.Length > 0)
            {
                str = title;
            }
            if (CheckUID(id))
            {
                tc.Items.Add(new System.Windows.Controls.TabItem() { Header = str, Uid = id });
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Accepts only a TabItem whose Uid is non-empty and not used by any open tab. Anything
        /// else, including an object that is not a TabItem, returns false and is not added.
        /// </summary>
        public bool AddItem(object addingItem)
        {
            bool success = true;
            if (addingItem is TabItem)
            {
                TabItem item = addingItem as TabItem;
                if (item.Uid != null && item.Uid.Length > 0 && CheckUID(item.Uid))
                {
                    tc.Items.Add(item);
                }
                else
                {
                    success = false;
                }
            }
            else
            {
                success = false;
            }
            return success;
        }

        public TabItem GetSelectedItem()
        {
            return tc.SelectedItem as TabItem;
        }

        public int SelectedIndex
        {
            get { return tc.SelectedIndex; }
        }

        public ICommand CloseCommand
        {
            get
            {
                // IsItemClosable allows closing only for enabled TabItems, and RelayCommand
                // re-checks it whenever CommandManager raises RequerySuggested.
                if (_cmdCloseCommand == null)
                    _cmdCloseCommand = new RelayCommand(
                        (param) => CloseItem(param),
                        (param) => IsItemClosable(param)
                );
                return _cmdCloseCommand;
            }
        }

        public void CloseItem(object parm)
        {
            if (parm != null)
                if (parm is TabItem)
                {
                    // The tab is removed, its bindings are cleared and its content and header are
                    // dropped before a forced full garbage collection is requested. Setting parm
                    // to null affects only the local parameter.
                    tc.Items.Remove(parm);
                    System.Windows.Data.BindingOperations.ClearAllBindings((DependencyObject)parm);
                    (parm as TabItem).Content = null;
                    (parm as TabItem).Header = null;
                    parm = null;
                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                }
        }

        public void CloseAllItems()
        {
            // GetAllOpenItems returns tc.Items itself, so each CloseItem call shrinks tis and the
            // next pass closes the new tis[0]. The loop ends only while every item is a TabItem,
            // because CloseItem removes nothing else.
            ItemCollection tis = GetAllOpenItems();
            while (tis.Count > 0)
            {
                CloseItem(tis[0]);
            }
            tis = null;
        }

        private bool IsItemClosable(object parm)
        {
            TabItem item = parm as TabItem;
            if (item != null)
                return item.IsEnabled;
            else
                return false;
        }

        /// <summary>
        /// Returns true when the id is free, meaning no open tab has a Uid equal to checkingId.
        /// string.Compare is case-sensitive, so "Doc" and "doc" count as different ids.
        /// </summary>
        public bool CheckUID(string checkingId)
        {
            bool checkOK = true;
            foreach (TabItem item in tc.Items)
            {
                if (string.Compare(item.Uid, checkingId) == 0)
                {
                    checkOK = false;
                    break;
                }
            }
            return checkOK;
        }

        /// <summary>
        /// The reverse of the CheckUID test for a TabItem: it returns true when the Uid is
        /// non-empty and some open tab, not necessarily this same object, already uses it.
        /// </summary>
        public bool IsItemAdd(object probablyAddedItem)
        {
            bool result = false;
            if (probablyAddedItem is TabItem)
            {
                TabItem item = probablyAddedItem as TabItem;
                if (item.Uid != null && item.Uid.Length > 0 && !CheckUID(item.Uid))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Exposes the inner TabControl, and items added directly through it skip the Uid check.
        /// </summary>
        public System.Windows.Controls.TabControl getObject()
        {
            return tc;
        }

        public object GetItem(string UID)
        {
            object itemFound = null;
            foreach (TabItem item in tc.Items)
            {
                if (string.Compare(item.Uid, UID) == 0)
                {
                    itemFound = item;
                    break;
                }
            }
            return itemFound;
        }

        public ItemCollection GetAllOpenItems()
        {
            return tc.Items;
        }

        /// <summary>
        /// The handle is that of the HwndSource presenting the tab, which is the hosting window, so
        /// all open tabs give the same handle. Returns IntPtr.Zero when no tab has the id or the
        /// tab is not yet connected to a presentation source.
        /// </summary>
        public IntPtr GetPtrToItem(string UID)
        {
            IntPtr ptr = IntPtr.Zero;
            object addedItem = GetItem(UID);
            if (addedItem != null)
            {
                // For a tab that GetItem found, this test fails only when UID is empty. So
                // GetPtrToItem("") returns IntPtr.Zero even if a tab has an empty Uid.
                if (IsItemAdd(addedItem))
                {
                    if (addedItem is TabItem)
                    {
                        System.Windows.Interop.HwndSource source =
                          (System.Windows.Interop.HwndSource)PresentationSource.FromVisual(addedItem as TabItem);
                        if (source != null)
                            ptr = source.Handle;
                    }
                }
            }
            return ptr;
        }

        protected IntPtr GetPtrToItem(object addedItem)
        {
            IntPtr ptr = IntPtr.Zero;
            if (IsItemAdd(addedItem))
            {
                if (addedItem is TabItem)
                {
                    System.Windows.Interop.HwndSource source =
                          (System.Windows.Interop.HwndSource)PresentationSource.FromVisual(addedItem as TabItem);
                    if (source != null)
                        ptr = source.Handle;
                }
            }
            return ptr;
        }
        #endregion
    }

    /// <summary>
    /// Adapts an execute delegate and an optional can-execute predicate to ICommand. With no
    /// predicate, CanExecute always returns true.
    /// </summary>
    class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute)
          : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Forwarding to CommandManager.RequerySuggested makes WPF re-evaluate CanExecute on
            // its own input and focus changes, without an explicit raise.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }

}
