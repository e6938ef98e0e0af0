/*
 * Shows ProcDetailsItemModel trees bound to GridItems and turns the tree's selected-item change
 * into a SelectionChanged event carrying the selected row's ProcDetailsGridItem.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.FileProcessingGrid
{
    /// <summary>
    /// Interaction logic for ProcessDetails.xaml
    /// </summary>
    public partial class ProcessDetails : UserControl
    {
        #region ValueProperty
        public ObservableCollection<ProcDetailsItemModel> GridItems
        {
            get { return (ObservableCollection<ProcDetailsItemModel>)GetValue(GridItemsProperty); }
            set { SetValue(GridItemsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for GridItems.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty GridItemsProperty =
            DependencyProperty.Register("GridItems", typeof(ObservableCollection<ProcDetailsItemModel>), 
            typeof(ProcessDetails), new UIPropertyMetadata(new ObservableCollection<ProcDetailsItemModel>()));
        #endregion

        #region Selection Event
        /// <summary>
        /// Carries the underlying row, not its view model, so handlers such as the one in
        /// FileProcessingWindow read msgStatId directly.
        /// </summary>
        public class ProcDetailsGridEventArgs : EventArgs
        {
            public ProcDetailsGridItem SelectedItem { get; set; }
        }


        public delegate void SelectionChangedHandler(object sender, ProcDetailsGridEventArgs e);
        public event SelectionChangedHandler SelectionChanged;
        #endregion

        public ObservableCollection<ProcDetailsGridItem> gridItems = new ObservableCollection<ProcDetailsGridItem>();
        
        public ProcessDetails()
        {
            // Set before InitializeComponent so each instance gets its own collection, since a
            // metadata default is one object shared by every instance.
            SetValue(GridItemsProperty, new ObservableCollection<ProcDetailsItemModel>());
            InitializeComponent();
        }

        /// <summary>
        /// A cleared selection, where NewValue is null, raises nothing; otherwise the selected view
        /// model is unwrapped to its Node.
        /// </summary>
        private void dataGrid_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (SelectionChanged != null && e.NewValue != null)
            {
                SelectionChanged(this, new ProcDetailsGridEventArgs { SelectedItem = (e.NewValue as ProcDetailsItemModel).Node});
            }
        }
    }
}
