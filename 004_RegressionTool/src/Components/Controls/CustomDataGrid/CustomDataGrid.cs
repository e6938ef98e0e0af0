/*
 * Extends DataGrid so that every item gets a CustomDataGridRow container, and so that a click on
 * the select-all button in the scroll viewer's template opens that button's context menu just
 * below it. It also adds dependency properties for placeholder text, commands and a context menu,
 * which templates and rows can bind to or read. OnApplyTemplate fills both fields, and the click
 * handler reads the button field, so the template must be applied before any click. Rows read
 * RowDoubleClickCommand through their ParentGrid to run it when they are double-clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace RegressionTool.Components.Controls.CustomDataGrid
{
    public class CustomDataGrid : DataGrid
    {
        /// <summary>
        /// Both fields stay null until OnApplyTemplate assigns them from the applied templates.
        /// </summary>
        ScrollViewer mainScrollViewer;
        Button selectAllButton;

        /// <summary>
        /// Defaults to true, so a click on the select-all button opens its context menu unless this
        /// is turned off.
        /// </summary>
        public static readonly DependencyProperty ShowContextMenuOnSelectAllClickProperty =
        DependencyProperty.Register("ShowContextMenuOnSelectAllClick", typeof(bool), typeof(CustomDataGrid),
            new PropertyMetadata(true));

        public static readonly DependencyProperty SelectAllButtonContextMenuProperty =
        DependencyProperty.Register("SelectAllButtonContextMenu", typeof(ContextMenu), typeof(CustomDataGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectAllButtonCommandProperty =
        DependencyProperty.Register("SelectAllButtonCommand", typeof(ICommand), typeof(CustomDataGrid), new PropertyMetadata(null));

        /// <summary>
        /// When nothing is set, the value is "Add new item...".
        /// </summary>
        public static readonly DependencyProperty NewItemPlaceholderTextProperty =
        DependencyProperty.Register("NewItemPlaceholderText", typeof(string), typeof(CustomDataGrid), new PropertyMetadata("Add new item..."));
        public static readonly DependencyProperty NewItemPlaceholderCommandProperty =
        DependencyProperty.Register("NewItemPlaceholderCommand", typeof(ICommand), typeof(CustomDataGrid), new PropertyMetadata(null));

        /// <summary>
        /// CustomDataGridRow runs this command on a double click and passes the row's DataContext
        /// as the parameter.
        /// </summary>
        public static readonly DependencyProperty RowDoubleClickCommandProperty =
        DependencyProperty.Register("RowDoubleClickCommand", typeof(ICommand), typeof(CustomDataGrid), new PropertyMetadata(null));

        /// <summary>
        /// OnApplyTemplate override
        /// Containg datagrid's header's content parts
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The `as` casts give null if a named part is missing or of another type, and the next
            // call would then throw a NullReferenceException.
            mainScrollViewer = Template.FindName("DG_ScrollViewer", this) as ScrollViewer;
            // The scroll viewer has to build its own visual tree now, or the lookup of the button
            // inside its template below would find nothing.
            mainScrollViewer.ApplyTemplate();
            // The button belongs to the scroll viewer's template, not the grid's, so the lookup
            // uses that template with the scroll viewer as templated parent.
            selectAllButton = mainScrollViewer.Template.FindName("PART_SelectAllButton", mainScrollViewer) as Button;
            selectAllButton.Click += SelectAllButton_Click;
        }

        /// <summary>
        /// SelectAllButton_Click
        /// Opens context menu if bool is true
        /// </summary>
        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu opens only when the flag is true and the button actually has a ContextMenu;
            // otherwise the click adds nothing here.
            if (ShowContextMenuOnSelectAllClick && (selectAllButton.ContextMenu != null))
            {
                // Bottom placement with the button as target drops the menu directly under the
                // button instead of at the mouse position.
                selectAllButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                selectAllButton.ContextMenu.PlacementTarget = selectAllButton;
                selectAllButton.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// IsItemItsOwnContainerOverride
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already rows are used as their own containers, and all other items
            // get a generated one.
            return item is CustomDataGridRow;
        }

        /// <summary>
        /// GetContainerForItemOverride
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each generated container is a CustomDataGridRow, so each data row has the
            // double-click command behaviour.
            return new CustomDataGridRow();
        }

        static CustomDataGrid()
        {
            // Makes WPF look up a default style keyed to CustomDataGrid instead of the base
            // DataGrid style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomDataGrid), new FrameworkPropertyMetadata(typeof(CustomDataGrid)));
        }

        /// <summary>
        /// Gets or sets ShowContextMenuOnSelectAllClick value
        /// </summary>
        public bool ShowContextMenuOnSelectAllClick
        {
            get { return (bool)GetValue(ShowContextMenuOnSelectAllClickProperty); }
            set { SetValue(ShowContextMenuOnSelectAllClickProperty, value); }
        }

        /// <summary>
        /// Gets or sets SelectAllButtonContextMenu value
        /// </summary>
        public ContextMenu SelectAllButtonContextMenu
        {
            get { return (ContextMenu)GetValue(SelectAllButtonContextMenuProperty); }
            set { SetValue(SelectAllButtonContextMenuProperty, value); }
        }

        /// <summary>
        /// Gets or sets SelectAllButtonCommand value
        /// </summary>
        public ICommand SelectAllButtonCommand
        {
            get { return (ICommand)GetValue(SelectAllButtonCommandProperty); }
            set { SetValue(SelectAllButtonCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets NewItemPlaceholderText value
        /// </summary>
        public string NewItemPlaceholderText
        {
            get { return (string)GetValue(NewItemPlaceholderTextProperty); }
            set { SetValue(NewItemPlaceholderTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets NewItemPlaceholderCommand value
        /// </summary>
        public ICommand NewItemPlaceholderCommand
        {
            get { return (ICommand)GetValue(NewItemPlaceholderCommandProperty); }
            set { SetValue(NewItemPlaceholderCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets RowDoubleClickCommand value
        /// </summary>
        public ICommand RowDoubleClickCommand
        {
            get { return (ICommand)GetValue(RowDoubleClickCommandProperty); }
            set { SetValue(RowDoubleClickCommandProperty, value); }
        }
    }
}
