/*
 * Connects a destination-entry form to its DestinationEntry_VM and stands in for password binding.
 * WPF's PasswordBox.Password cannot be data-bound, so the view does two things. It gives the view
 * model a GetPassword callback that reads the FTP or SFTP box. It also fills that box with the
 * decrypted stored password. Apply requests from the view model are forwarded to whatever ICommand
 * the host sets on ApplyCommand.
 */
using RegressionTool.Components.Forms.DestinationManagerForms.Models;
using RegressionTool.Components.Forms.DestinationManagerForms.ViewModels;
using RegressionTool.Components.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RegressionTool.Components.Forms.DestinationManagerForms
{
    /// <summary>
    /// Interaction logic for DestinationEntryView.xaml
    /// </summary>
    public partial class DestinationEntryView : UserControl
    {
        /// <summary>
        /// Defaults to true, so the buttons panel setting is on unless a host sets it to false.
        /// </summary>
        public static readonly DependencyProperty ShowButtonsPanelProperty =
            DependencyProperty.Register("ShowButtonsPanel", typeof(bool), typeof(DestinationEntryView), new PropertyMetadata(true));

        public bool ShowButtonsPanel
        {
            get { return (bool)GetValue(ShowButtonsPanelProperty); }
            set { SetValue(ShowButtonsPanelProperty, value); }
        }
        /// <summary>
        /// Has no default value, so it stays null until a host binds or sets it, and Apply requests
        /// are then dropped.
        /// </summary>
        public static readonly DependencyProperty ApplyCommandProperty =
            DependencyProperty.Register("ApplyCommand", typeof(ICommand), typeof(DestinationEntryView), new PropertyMetadata());

        public ICommand ApplyCommand
        {
            get { return (ICommand)GetValue(ApplyCommandProperty); }
            set { SetValue(ApplyCommandProperty, value); }
        }

        public DestinationEntryView()
        {
            // Subscribed before InitializeComponent, so a DataContext assigned from XAML or
            // inherited from a parent still wires up the view model. A context that is not a
            // DestinationEntry_VM is ignored.
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is DestinationEntry_VM viewModel)
                {
                    // The box is chosen when the callback is called, not when it is attached, so a
                    // later change of Type reads the matching box. Any type other than FTP or SFTP
                    // yields an empty string.
                    viewModel.GetPassword += () =>
                    {
                        if (viewModel.Type == DestinationType.FTP)
                            return ftpPwdBox.Password;
                        else if (viewModel.Type == DestinationType.SFTP)
                            return sftpPwdBox.Password;
                        else return string.Empty;
                    };
                    // The null-conditional means an Apply with no ApplyCommand set does nothing.
                    viewModel.Apply += (entry) => ApplyCommand?.Execute(entry);
                    if (viewModel.Type == DestinationType.FTP)
                        ftpPwdBox.Password = Utils.GetBase64DecryptedPassword(viewModel.Password);
                    else if (viewModel.Type == DestinationType.SFTP)
                        sftpPwdBox.Password = Utils.GetBase64DecryptedPassword(viewModel.Password);
                }
            };
            InitializeComponent();
        }


        public DestinationEntryView(DestinationEntry_VM viewModel)
        {
            viewModel.GetPassword += () =>
            {
                if (viewModel.Type == DestinationType.FTP)
                    return ftpPwdBox.Password;
                else if (viewModel.Type == DestinationType.SFTP)
                    return sftpPwdBox.Password;
                else return string.Empty;
            };
            // Plain assignment, unlike the += used for GetPassword, so any Apply handler already
            // on this view model is replaced.
            viewModel.Apply = (entry) => ApplyCommand?.Execute(entry);
            DataContext = viewModel;
            InitializeComponent();
            // Runs after InitializeComponent because the password box fields exist only once the
            // XAML has loaded.
            if (viewModel.Type == DestinationType.FTP)
                ftpPwdBox.Password = Utils.GetBase64DecryptedPassword(viewModel.Password);
            if (viewModel.Type == DestinationType.SFTP)
                sftpPwdBox.Password = Utils.GetBase64DecryptedPassword(viewModel.Password);
        }

        /// <summary>
        /// Returns null when the DataContext is not a DestinationEntry_VM.
        /// </summary>
        public DestinationEntry_VM ViewModel => DataContext as DestinationEntry_VM;
    }
}
