/*
 * A user control that pairs a combo box with a check box. Picking a combo item turns IsExpression
 * off, and checking the box clears the combo's text. The combo's selection and text changes are
 * re-raised as this control's own events, with the control as sender.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SolmeNex.Controls
{
    /// <summary>
    /// Interaction logic for ComboExprToggleControl.xaml
    /// </summary>
    public partial class ComboExprToggleControl : UserControl
    {

        /// <summary>
        /// Raised after IsExpression has been updated. Handlers get this control as sender, not the
        /// inner combo box.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
        public event TextChangedEventHandler TextChanged;
        public static DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ComboExprToggleControl), new FrameworkPropertyMetadata(null));
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ComboExprToggleControl), new FrameworkPropertyMetadata(""));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        public static DependencyProperty IsExpressionProperty = DependencyProperty.Register("IsExpression", typeof(bool), typeof(ComboExprToggleControl), new FrameworkPropertyMetadata(false));
        public bool IsExpression
        {
            get { return (bool)GetValue(IsExpressionProperty); }
            set { SetValue(IsExpressionProperty, value); }
        }

        public ComboExprToggleControl()
        {
            InitializeComponent();
            comboBox.SelectionChanged += (a, e) =>
            {
                // Only a selection that adds an item turns expression mode off. Clearing the
                // selection, which only fills RemovedItems, leaves IsExpression as it was.
                if (e.AddedItems.Count > 0)
                    IsExpression = false;
                if (SelectionChanged != null)
                    SelectionChanged(this, e);
            };
            // Only checking empties the combo's typed text; unchecking is not handled here.
            checkBox.Checked += (a, c) =>
            {
                comboBox.Text = "";
            };
        }

        /// <summary>
        /// Re-raises the combo's text change with this control as sender.
        /// </summary>
        private void comboBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextChanged != null)
                TextChanged(this, e);
        }
    }
}
