/*
 * The header row of the grid, which generates CustomDataGridColumnHeader containers so that each
 * column header gets the click-to-open-menu behaviour. After its template is applied, it hooks the
 * filler header, the empty space after the last column, so that a click there opens the
 * presenter's own context menu beneath the presenter. It also offers a DataGrid property that
 * templates can bind to the owning CustomDataGrid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RegressionTool.Components.Controls.CustomDataGrid
{
    /// <summary>
    /// CustomDataGridColumnHeaderPresenter
    /// </summary>
    class CustomDataGridColumnHeaderPresenter : DataGridColumnHeadersPresenter
    {
        /// <summary>
        /// Both fields are assigned from template parts in OnApplyTemplate.
        /// </summary>
        DataGridColumnHeader header;
        ItemsPresenter presenter;

        /// <summary>
        /// The owner type given here is this presenter class.
        /// </summary>
        public static readonly DependencyProperty DataGridProperty = DependencyProperty.Register("DataGrid", typeof(CustomDataGrid), typeof(CustomDataGridColumnHeaderPresenter), new PropertyMetadata(null));

        static CustomDataGridColumnHeaderPresenter()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomDataGridColumnHeaderPresenter), new FrameworkPropertyMetadata(typeof(CustomDataGridColumnHeaderPresenter)));
        }

        /// <summary>
        /// OnApplyTemplate override
        /// Containg datagrid's columnheadersPresenter's content parts
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // GetTemplateChild returns null for a missing part, and the Click subscription below
            // would then throw.
            header = GetTemplateChild("PART_FillerColumnHeader") as DataGridColumnHeader;
            presenter = GetTemplateChild("PART_ItemsPresenter") as ItemsPresenter;
            header.Click += Header_Click;
        }

        private void Header_Click(object sender, RoutedEventArgs e)
        {
            // Without a ContextMenu on the presenter, a click on the filler header does nothing
            // extra.
            if (ContextMenu != null)
            {
                ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                // The target is the presenter rather than the filler header, so the menu is placed
                // below the whole header row.
                ContextMenu.PlacementTarget = this;
                ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Gets or sets DataGrid value
        /// </summary>
        public CustomDataGrid DataGrid
        {
            get { return (CustomDataGrid)GetValue(DataGridProperty); }
            set { SetValue(DataGridProperty, value); }
        }

        /// <summary>
        /// IsItemItsOwnContainerOverride
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already headers are used as they are, and all others get a generated
            // header.
            return item is CustomDataGridColumnHeader;
        }

        /// <summary>
        /// GetContainerForItemOverride
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CustomDataGridColumnHeader(); ;
        }
    }
}
