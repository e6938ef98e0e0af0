/*
 * Gives the publish forms a bindable view of a repository: most display properties read straight
 * through the Model that each subclass supplies, with nothing cached. Credentials go through
 * CredentialManager under a key built from the current Url, so a different remote URL looks up a
 * different entry. ShowCredentialsView opens a modal form and returns normally only after
 * credentials were written. The factory at the end maps each concrete repository type to its view
 * model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using RegressionTool.Commands;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    /// <summary>
    /// What the publish forms show of a repository and do with it; the credentials of its remote
    /// are kept in the Windows credential store under "rt:" and its URL.
    /// </summary>
    public abstract class GitRepositoryViewModel : NotifyPropertyChangedHelper, INotifyDataErrorInfo
    {
        /// <summary>
        /// Protected so subclasses can raise ErrorsChanged for INotifyDataErrorInfo directly.
        /// </summary>
        protected EventHandler<DataErrorsChangedEventArgs> _ErrorsChanged;

        /// <summary>
        /// Explicit accessors route subscriptions to the protected delegate field.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
        {
            add { _ErrorsChanged += value; }
            remove { _ErrorsChanged -= value; }
        }

        public abstract IGitRepository Model { get; }
        public abstract bool HasErrors { get; }
        public abstract SimpleCommand RefreshAvailableBranchesCommand { get; }
        public abstract SimpleCommand OpenWorkingDirectoryCommand { get; }
        public abstract SimpleCommand NavigateUrlCommand { get; }

        /// <summary>
        /// Each read goes to Model again, so Model must be set by the time bindings read these.
        /// </summary>
        public string Description { get { return Model.Description; } }
        public string MainBranch { get { return Model.MainBranch; } }
        public string WorkingDirectory { get { return Model.WorkingDirectory; } }
        public string Url { get { return Model.Url; } }
        public bool LastIsValidStatus { get { return Model.LastIsValidStatus; } }
        /// <summary>
        /// When the last check found no repository, an empty sequence is returned instead of asking
        /// Model, which for LibGit2SharpRepository would open the directory.
        /// </summary>
        public IEnumerable<string> AvailableBranches { get { return LastIsValidStatus ? Model.RemoteBranches : Enumerable.Empty<string>(); } }

        protected GitRepositoryViewModel(IGitRepository model)
        {
        }

        public abstract IEnumerable GetErrors(string propertyName);

        /// <summary>Commits the files written by <paramref name="uploadFiles"/> to the branch and pushes them.</summary>
        public abstract void Publish(string branch, string message, Func<IEnumerable<string>> uploadFiles, CancellationToken token);

        /// <summary>The stored credentials of the remote, or null.</summary>
        public Credential GetCredentials()
        {
            // Null whenever the read fails for any reason, not only when nothing is stored.
            return CredentialManager.ReadCredential(CredentialsTarget);
        }

        /// <summary>
        /// The same key is used for reading and writing, so both always reach the same entry.
        /// </summary>
        private string CredentialsTarget { get { return "rt:" + Url; } }

        /// <summary>
        /// Asks for the credentials of the remote and stores them; closing the form without
        /// applying throws UserCancelledException.
        /// </summary>
        protected void ShowCredentialsView(string userName)
        {
            // Prefilled with the given name, so usually only the password needs typing.
            var userBox = new TextBox { Text = userName, Margin = new Thickness(5) };
            var passwordBox = new PasswordBox { Margin = new Thickness(5) };
            var form = new ApplyCancelForm();
            var fields = new StackPanel();
            fields.Children.Add(new Label { Content = "User name:" });
            fields.Children.Add(userBox);
            fields.Children.Add(new Label { Content = "Password:" });
            fields.Children.Add(passwordBox);
            form.ContentPanel.Children.Add(fields);
            // Set only by the Apply handler; it is read once the dialog call returns, to tell
            // Apply from any other way of closing.
            bool applied = false;
            form.ApplyRequest += (s, e) =>
            {
                // Stored before the window closes, under the key GetCredentials reads.
                CredentialManager.WriteCredential(CredentialsTarget, userBox.Text, passwordBox.Password);
                applied = true;
                Window.GetWindow(form).Close();
            };
            // The flag is checked right after this call returns.
            DialogService.ShowDialog(form, new WindowOptions { Title = "Credentials for " + Url, SizeToContent = SizeToContent.WidthAndHeight });
            // Cancelling or closing the window without Apply ends here with LibGit2Sharp's
            // UserCancelledException, so callers can treat it like a cancelled git operation.
            if (!applied)
                throw new LibGit2Sharp.UserCancelledException("No credentials were given for " + Url);
        }
    }

    public static class GitRepositoryViewModelFactory
    {
        /// <summary>
        /// Only LibGit2SharpRepository is mapped; a null model also throws NotSupportedException,
        /// with an empty type name in the message.
        /// </summary>
        public static GitRepositoryViewModel Create(IGitRepository model)
        {
            if (model is LibGit2SharpRepository repository)
                return new LibGit2SharpRepositoryViewModel(repository);
            throw new NotSupportedException($"Repositories of type {model?.GetType().Name} are not supported.");
        }
    }
}
