/*
 * Apply and cancel button bar: apply is passed to subscribers of ApplyRequest, while cancel closes
 * whichever window hosts the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Forms
{
    /// <summary>
    /// Interaction logic for ApplyCancelForm.xaml
    /// </summary>
    public partial class ApplyCancelForm : UserControl
    {
        public ApplyCancelForm()
        {
            InitializeComponent();
        }

        public event EventHandler ApplyRequest;
        private void ApplyClick(object sender, RoutedEventArgs e)
        {
            // Passes on the button's own sender and routed args rather than this control; with no
            // subscribers nothing happens.
            ApplyRequest?.Invoke(sender, e);
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // Closes the containing window directly, so the host never sees a cancel event.
            Window.GetWindow(this).Close();
        }
    }
}
