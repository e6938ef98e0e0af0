/*
 * Shows the children of RootItem as a tree of ActivityItemModel wrappers and, for the selected
 * workflow item, one label and text box per property in propertiesGrid. Setting RootItem rebuilds
 * the tree and empties the editor; selecting a node rebuilds the editor. Text typed in a box goes
 * straight into that item's TempStore, leaving the shape's own properties untouched.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.Core;
using SolmeNex.Interfaces;

namespace SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid
{
    /// <summary>
    /// The tree of the workflows under RootItem. The workflow properties of the selected item (those
    /// its shape offers) are edited below the tree; edits go to the item's TempStore until
    /// ActivityGridItemWrkf.dumpTempStoresToProperties.
    /// </summary>
    public partial class ActivityGrid : UserControl
    {
        private ActivityGridItemWrkf _rootItem;

        public ActivityGrid()
        {
            InitializeComponent();
        }

        public ActivityGridItemWrkf RootItem
        {
            get { return _rootItem; }
            set { _rootItem = value; RefreshView(); }
        }

        /// <summary>Builds the tree again from RootItem.</summary>
        public void RefreshView()
        {
            // A new collection each time, so nothing of the old tree or its selection is kept.
            var items = new ObservableCollection<ActivityItemModel>();
            if (_rootItem != null)
            {
                // The root itself is not shown; its children are the top nodes.
                foreach (ActivityGridItem child in _rootItem.ChildItems)
                    items.Add(new ActivityItemModel(child));
                // Each model, and every model GetDescendants yields below it, points its node at
                // this tree once all models exist.
                foreach (var model in items.SelectMany(i => i.GetDescendants()))
                    model.Node.TreeView = tree;
            }
            tree.ItemsSource = items;
            // The old selection is gone, so the editor is emptied.
            ShowProperties(null);
        }

        private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // No selection, or a node that is not an ActivityGridItemWrkf, empties the editor.
            ShowProperties((tree.SelectedItem as ActivityItemModel)?.Node as ActivityGridItemWrkf);
        }

        private void ShowProperties(ActivityGridItemWrkf item)
        {
            propertiesGrid.Children.Clear();
            propertiesGrid.RowDefinitions.Clear();
            // Only items whose shape is an IShapeWorkflow list any properties.
            var names = (item?.Shape as IShapeWorkflow)?.GetAvailableWorkflowPropertiesByShapeType();
            if (names == null) return;
            foreach (string name in names)
            {
                string value;
                // The value is taken from the pending edit in TempStore, then the shape's
                // properties, then the WorkflowPropsEnum default, else "". An unsaved edit
                // therefore shows again when the item is reselected.
                if (!item.TempStore.TryGetValue(name, out value) && (item.ShapeWsProperties == null || !item.ShapeWsProperties.TryGetValue(name, out value)))
                    value = WorkflowPropsEnum.Items.TryGetValue(name, out var prop) ? prop.DefaultValue : "";
                var label = new TextBlock { Text = name, Margin = new Thickness(2, 2, 8, 2) };
                var box = new TextBox { Text = value, IsReadOnly = ZenraRel.isReadOnlyModeEnabled, Margin = new Thickness(2) };
                // The handler is attached after Text is set, so showing a value puts nothing into
                // TempStore; each change stores the box's whole text.
                box.TextChanged += (s, e) => item.TempStore[name] = box.Text;
                propertiesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Label and box share the row just added; the box goes in the second column.
                Grid.SetRow(label, propertiesGrid.RowDefinitions.Count - 1);
                Grid.SetRow(box, propertiesGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(box, 1);
                propertiesGrid.Children.Add(label);
                propertiesGrid.Children.Add(box);
            }
        }
    }
}
