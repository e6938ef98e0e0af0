using System;
using System.Collections.Generic;
using System.Windows.Controls;

using System.Windows;
using System.Windows.Input;
using MonitoringControls.Components.EJMComponents;

namespace MonitoringControls.Components.TabControl
{
    /// <summary>
    /// Command that wraps delegates. With no predicate it can always execute.
    /// </summary>
    class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null)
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
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested, so WPF re-queries CanExecute
        /// when it sees fit instead of on explicit notification.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
        
    /// <summary>
    /// Interaction logic for IDETabs.xaml
    /// </summary>
    public partial class IDETabs : UserControl
    {
        /// <summary>
        /// Registered under the name "SelectedItem" with int type and default -1.
        /// </summary>
        public static readonly DependencyProperty SelectedItemIndexProperty = DependencyProperty.Register("SelectedItem", typeof(int), typeof(IDETabs), new PropertyMetadata(-1));
        private RelayCommand _cmdCloseCommand;
        
        public IDETabs()
        {
            InitializeComponent();
            // The control is its own DataContext so that templates can bind to CloseCommand.
            DataContext = this;
        }


        private void tc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        
        /// <summary>
        /// Добавляет в TabControl закладку.
        /// </summary>
        /// <param name="id"> Уникальный UID закладки.</param>
        /// <param name="title"> Заголовок закладки.</param>
        /// <returns>True если закладка добавлена успешно, false в противном случае</returns>
        public bool AddNullItem(string id, string title = "")
        {
            bool status = true;
            string titl = "";

            if ((title != null) && (title.Length > 0))
            {
                titl = title;
            }

            // A tab is added only if no existing tab has the same Uid; otherwise false is returned
            // and nothing changes.
            if (CheckUID(id))
            {
                this.tc.Items.Add(new System.Windows.Controls.TabItem { Header = titl, Uid = id });
            }
            else
            {
                status = false;
            }

            return status;
        }
        
        /// <summary>
        /// Добавляет в TabControl закладку.
        /// </summary>
        /// <param name="addingItem">Закладка, которая добавляется в TabControl. Должна иметь уникальный UID</param>
        /// <returns>True если закладка добавлена успешно, false в противном случае</returns>
        public bool AddItem(Object addingItem)
        {
            bool status = true;
        
            if (addingItem is System.Windows.Controls.TabItem)
            {
                // A modal tab disables every tab already open before it is added; CloseItem
                // re-enables them when a modal tab closes.
                if ((addingItem is UniversalTabItem) && (((UniversalTabItem)addingItem).IsModal)
                    && !string.IsNullOrEmpty(((UniversalTabItem)addingItem).Uid) && CheckUID(((UniversalTabItem)addingItem).Uid))
                {
                    foreach (System.Windows.Controls.TabItem tabItem in tc.Items)
                        tabItem.IsEnabled = false;
                }

                System.Windows.Controls.TabItem temp = addingItem as System.Windows.Controls.TabItem;

                // A null or empty Uid, or a duplicate Uid, is rejected. The modal disabling above
                // is skipped in that case.
                if ((temp.Uid != null) && (temp.Uid.Length) > 0 && (CheckUID(temp.Uid)))
                {
                    this.tc.Items.Add(temp);
                }
                else
                {
                    status = false;
                }
            }
            else
            {
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Возвращает выбранную закладку.
        /// </summary>
        /// <returns>Выбранная закладка.</returns>
        public Object GetSelectedItem()
        {
            return tc.SelectedItem;
        }

        /// <summary>
        /// Команда генерирует событии закрытия выбранной закладки.
        /// </summary>
        /// <returns>Возвращает команду. </returns>
        public ICommand CloseCommand
        {
            get
            {
                if (_cmdCloseCommand == null)
                {

                    // Created once on first access; a tab can be closed only while it is enabled.
                    _cmdCloseCommand = new RelayCommand(
                        param => this.CloseItem(param),
                        param => this.IsItemClosable(param)
                        );

                }

              
                return _cmdCloseCommand;
            }
        }

        public void CloseItem(object param)
        {
            if (param != null)
            {
                // Closing a modal tab re-enables all remaining tabs.
                if ((param is UniversalTabItem) && (((UniversalTabItem)param).IsModal))
                {
                    foreach (System.Windows.Controls.TabItem tabItem in tc.Items)
                        tabItem.IsEnabled = true;
                }

                if (param is System.Windows.Controls.TabItem)
                {
                    tc.Items.Remove(param);
                    // Bindings, content and header are cleared so that the closed tab no longer
                    // holds references to its view.
                    System.Windows.Data.BindingOperations.ClearAllBindings((System.Windows.Controls.TabItem)param);
                    ((System.Windows.Controls.TabItem)param).Content = null;
                    ((System.Windows.Controls.TabItem)param).Header = null;
                    param = null;
                    GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                }
            }
        }

        /// <summary>
        /// Закрыть все вкладки
        /// </summary>
        public void CloseAllItems()
        {
            ItemCollection temp = GetAllOpenItems();

            // GetAllOpenItems returns the live Items collection, so each CloseItem removes element
            // 0 and the loop ends when the collection is empty.
            while (temp.Count > 0)
            {
                CloseItem(temp[0]);
            }

            temp = null;
        }

        private bool IsItemClosable(object parm)
        {
            System.Windows.Controls.TabItem item = parm as System.Windows.Controls.TabItem;

            if (item != null)
                return item.IsEnabled;
            else return false;

        }

       

        /// <summary>
        /// Процедура проверки уникальности UID закладки.
        /// </summary>
        /// <param name="checkingId"> Проверяемый UID.</param>
        /// <returns> false - если закладка с таким UID уже существует. true - если такого UID нет.</returns>
        public bool CheckUID(String checkingId)
        {
            bool status = true;

            // Uids are compared with a case-sensitive ordinal check; a null Uid matches a null id.
            foreach (System.Windows.Controls.TabItem item in tc.Items)
            {
                if (string.Compare(item.Uid, checkingId) == 0)
                {
                    status = false;
                    break;
                }
            }

            return status;
        }

        /// <summary>
        /// Проверяет, была ли добавлена закладка в TabControl.
        /// </summary>
        /// <param name="probablyAddedItem"> Объект - закладка.</param>
        /// <returns> true - если закладка была добавлена в TabControl, false иначе.</returns>
        public bool IsItemAdd(Object probablyAddedItem)
        {
            bool status = false;

            if (probablyAddedItem is System.Windows.Controls.TabItem)
            {
                System.Windows.Controls.TabItem temp = probablyAddedItem as System.Windows.Controls.TabItem;
                // The tab counts as added when any open tab has the same non-empty Uid, even if
                // that tab is a different object.
                if ((temp.Uid != null) && (temp.Uid.Length) > 0 && (!CheckUID(temp.Uid)))
                {
                    status = true;
                }
            }

            return status;
        }

       /// <summary>
       /// Возвращает объект, на котором построен TabControl.
       /// </summary>
       /// <returns> Возвращает ссылку на TabControl.</returns>
        public System.Windows.Controls.TabControl getObject()
        {
            return tc;
        }

        /// <summary>
        /// Процедура ищет в TabControl закладку по UID.
        /// </summary>
        /// <param name="UID"> UID закладки</param>
        /// <returns> Возвращает закладку, которая была найдена по UID, null, если ничего не найдено. </returns>
        public object GetItem(String UID)
        {
            object Item = null;

            foreach (System.Windows.Controls.TabItem item in tc.Items)
            {
                if (string.Compare(item.Uid, UID) == 0)
                {
                    Item = item;
                    break;
                }
            }

            return Item;
        }

        public ItemCollection GetAllOpenItems()
        {
            return tc.Items;
        }
        
        /// <summary>
        /// Возвращает Указатель окна добавленной закладки.
        /// </summary>
        /// <param name="UID"> UID закладки.</param>
        /// <returns> Указатель на окно закладки, IntPtr.Zero если не найдено. </returns>
        public IntPtr GetPtrToItem(String UID)
        {
            IntPtr ptr = IntPtr.Zero;
            Object tempObj = GetItem(UID);

            if (tempObj != null)
            {
                if (IsItemAdd(tempObj))
                {
                    if (tempObj is System.Windows.Controls.TabItem)
                    {
                        // PresentationSource.FromVisual returns null for a visual that is not
                        // connected to a source, in which case IntPtr.Zero is returned.
                        System.Windows.Interop.HwndSource source = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual((System.Windows.Controls.TabItem)tempObj);
                        if (source != null)
                            ptr = source.Handle;
                    }
                }
            }

            return ptr;
        }

        /// <summary>
        /// Возвращает Указатель окна добавленной закладки.
        /// </summary>
        /// <param name="addedItem"> Добавленный объект - закладка </param>
        /// <returns> Указатель на окно закладки, IntPtr.Zero если объект закладкой не является. </returns>
        protected IntPtr GetPtrToItem(Object addedItem)
        {
            IntPtr ptr = IntPtr.Zero;

            if (IsItemAdd(addedItem))
            {
                if (addedItem is System.Windows.Controls.TabItem)
                {
                    System.Windows.Interop.HwndSource source = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual((System.Windows.Controls.TabItem)addedItem);
                    if (source != null)
                        ptr = source.Handle;
                }
            }

            return ptr;
        }
    }
}
