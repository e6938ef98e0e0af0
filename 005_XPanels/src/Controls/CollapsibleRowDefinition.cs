using System.Windows;
using System.Windows.Controls;

namespace XPanels.Controls
{
    // Wraps the System.Windows.Controls.RowDefinition to add a IsVisible property. This can be set
    // to false to "collapse" the row by setting its height and min height to 0.
    public class CollapsibleRowDefinition : RowDefinition
    {
        #region Properties

        // A RowDefinition does not have a Visibility property and adding one to this class
        // would hide the inherited Visibility. This simple property will serve the purpose
        // of determining if the height of this definition should be 0 or not.
        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        #endregion

        #region Attributes

        protected GridLength _rowheight;
        protected double _minRowHeight = 0;

        #endregion

        #region DependencyProperties

        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible"
                                                                                                    , typeof(bool)
                                                                                                    , typeof(CollapsibleRowDefinition)
                                                                                                    , new UIPropertyMetadata(true, IsVisibleProperty_PropertyChanged));

        #endregion

        #region Events

        // When IsVisible is false, the height and min height of the row is remembered and then
        // both set to zero. When IsVisible is true, the remembered height and min height are
        // restored.
        private static void IsVisibleProperty_PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Only registered on this type, so the cast cannot yield null here.
            CollapsibleRowDefinition row = obj as CollapsibleRowDefinition;
            bool isVisible = (bool)e.NewValue;

            if (isVisible)
            {
                // Show can restore the saved heights into the RowDefinition.
                row.MinHeight = row._minRowHeight;
                // If the row was never hidden, _rowheight is still the default GridLength, so
                // showing it without a prior hide sets that default rather than the XAML height.
                row.Height = row._rowheight;
            }
            else
            {
                // Remember the RowDefinition's Height and MinHeight, then zero them out to hide.
                row._rowheight = row.Height;
                row._minRowHeight = row.MinHeight;

                // MinHeight is cleared too, otherwise a nonzero minimum would keep the row partly
                // visible at zero Height.
                row.MinHeight = 0;
                row.Height = new GridLength(0);
            }
        }

        #endregion
    }
}
