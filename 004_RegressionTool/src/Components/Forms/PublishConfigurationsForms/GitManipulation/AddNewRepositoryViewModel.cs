/*
 * View model for a dialog that either opens an existing local git repository or clones a remote
 * one, then passes the resulting repository model to ApplyForm subscribers and raises CloseForm.
 * Browsing for a working directory opens the repository at once, shows its Url and fills any
 * stored credentials; Add reopens the repository from WorkingDirectory and checks its credentials
 * in a background action. Clone validates SourceUrl and TargetDir, clones in a cancellable
 * background action and stores the credentials under "rt:" plus the repository URL. The field
 * _OpenedRepo is the shared state: the browse handler, Add and Clone write it, and Url and
 * NavigateUrlCommand read it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using Ookii.Dialogs.Wpf;
using RegressionTool.Commands;
using RegressionTool.Components.Helpers;


namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    public class AddNewRepositoryViewModel : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Opens and clones repositories; the constructor sets it, and Add, Clone and the browse
        /// handler go through it.
        /// </summary>
        private GitRepositoryFactory _RepoFactory;
        /// <summary>
        /// The repository most recently opened or cloned; it stays null until one succeeds, and Url
        /// and NavigateUrlCommand rely on that null check.
        /// </summary>
        private GitRepositoryViewModel _OpenedRepo;

        private string _WorkingDirectory;
        private string _SourceUrl;
        private string _TargetDir;
        /// <summary>
        /// Defaults to true, so Clone passes Username and Password unless the user clears this
        /// flag.
        /// </summary>
        private bool   _IsPrivate = true;
        private string _Username;
        private string _Password;

        // Event to close this form while working with external form
        private Action     _CloseForm;
        /// <summary>
        /// Receives the model of the added or cloned repository; it may have no subscribers, hence
        /// the null-conditional invokes.
        /// </summary>
        private Action<IGitRepository> _ApplyForm;

        #region private commands
        private SimpleCommand _SelectWorkingDirCommand;
        private SimpleCommand _SelectTargetDirCommand;
        private SimpleCommand _AddExistingRepoCommand;
        private SimpleCommand _CloneRepoCommand;
        private SimpleCommand _CancelCommand;
        private SimpleCommand _NavigateUrlCommand;
        #endregion

        /// <summary>
        /// The factory is fixed here, so every open and clone in this view model uses LibGit2Sharp.
        /// </summary>
        public AddNewRepositoryViewModel()
        {
            _RepoFactory = new LibGit2SharpRepositoryFactory();
        }

        #region methods
        private void SelectWorkingDirectory()
        {
            var folderDialog = new VistaFolderBrowserDialog()
            {
                Description = "Select Repository Folder",
                RootFolder = Environment.SpecialFolder.Personal,
            };
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog (false or null)
            // leaves all state unchanged.
            if (folderDialog.ShowDialog() == true)
            {
                try
                {
                    _OpenedRepo = GitRepositoryViewModelFactory.Create(_RepoFactory.Open(folderDialog.SelectedPath));
                    // The lookup key is "rt:" followed by the repository URL, the same key Clone
                    // writes, so credentials saved by a clone are found again when that repository
                    // is browsed to.
                    var credential = CredentialManager.ReadCredential("rt:" + _OpenedRepo.Url);
                    if (credential != null)
                    {
                        Username = credential.UserName;
                        Password = credential.Password;
                    }
                    // WorkingDirectory raises its own change notification, but Url is computed
                    // from _OpenedRepo, so it must be announced by hand after the repository
                    // changes.
                    WorkingDirectory = _OpenedRepo.WorkingDirectory;
                    NotifyPropertyChanged(nameof(Url));
                }
                catch (Exception x)
                {
                    // A failed open keeps the previous _OpenedRepo and fields, because the
                    // assignments above only run after Open succeeds.
                    DialogService.ReportException("Failed to open repository", x);
                }
            }
        }

        private void SelectTargetDirectory()
        {
            using (var folderDialog = new FolderBrowserDialog())
            {
                DialogResult result = folderDialog.ShowDialog();

                if (result == DialogResult.OK)
                {
                    TargetDir = folderDialog.SelectedPath;
                }
            }
        }

        public void Add()
        {
            try
            {
                if (string.IsNullOrEmpty(WorkingDirectory))
                    throw new WarningException("'Source URL' field is not specified");

                // The repository is opened again from the current text, so a path typed by hand
                // works as well as one chosen through the browse dialog.
                _OpenedRepo = GitRepositoryViewModelFactory.Create(_RepoFactory.Open(WorkingDirectory));

                // Make sure credentials do exist
                Utils.ExecuteActionInBackground(() =>
                {
                    // The returned credential is not used; the call runs only for its effect
                    // inside the background action.
                    var credential = _OpenedRepo.GetCredentials();
                },
                    "Check repository credentials...", "Loading", null, null, true);

                // The model is handed on before the form closes, so subscribers receive it while
                // this dialog still exists.
                _ApplyForm?.Invoke(_OpenedRepo.Model);
                _CloseForm?.Invoke();

                DialogService.ReportSuccess("Repository successfully added", "");
            }
            catch (WarningException wx)
            {
                // Validation failures are thrown as WarningException so they appear as warnings,
                // while any other failure is reported as an error.
                DialogService.ReportWarning("Warning", wx);
            }
            catch (Exception x)
            {
                DialogService.ReportException("Error",x);
            }
        }

        public void Clone()
        {
            try
            {
                if (string.IsNullOrEmpty(SourceUrl))
                    throw new WarningException("'Source URL' field is not specified");

                if (string.IsNullOrEmpty(TargetDir))
                    throw new WarningException("'Target Dir' field is not specified");

                // The token lets the user cancel the running clone from the background progress
                // display.
                Utils.ExecuteActionInBackgroundCancel((token) =>
                {
                    // The progress handler returns false once cancellation is requested, and that
                    // return value is how the clone is told to stop.
                    var options = new GitRepositoryCloneOptions()
                    {
                        ProgressHandler = new ProgressHandler(
                                        (progress) => !token.IsCancellationRequested),
                    };
                    // With IsPrivate false, no credentials object is attached and the clone
                    // proceeds anonymously.
                    if (IsPrivate)
                    {
                        options.Credentials = new GitRepositoryCredentials(Username, Password);
                    }
                    _OpenedRepo = GitRepositoryViewModelFactory.Create(_RepoFactory.Clone(SourceUrl, TargetDir, options));
                },
                $"Cloning repository '{SourceUrl}'...", "Loading", null, null, true);

                // This line and the next read _OpenedRepo assigned inside the background action,
                // so they depend on that action having finished. Username and Password are written
                // even when IsPrivate is false.
                CredentialManager.WriteCredential("rt:" + _OpenedRepo.Url, Username, Password);
                _ApplyForm?.Invoke(_OpenedRepo.Model);
                _CloseForm?.Invoke();
            }
            catch (WarningException wx)
            {
                DialogService.ReportWarning("Warning", wx);
            }
            catch (Exception x)
            {
                DialogService.ReportException("Error", x);
            }
        }
        #endregion

        #region public properties


        public string WorkingDirectory
        {
            get
            {
                return _WorkingDirectory;
            }
            set
            {
                _WorkingDirectory = value;
                NotifyPropertyChanged(nameof(WorkingDirectory));
            }
        }

        /// <summary>
        /// Returns an empty string rather than null while no repository is open, so bindings always
        /// get a string.
        /// </summary>
        public string Url => _OpenedRepo?.Url ?? string.Empty;

        /// <summary>
        /// source URL to clone repository from
        /// </summary>
        public string SourceUrl
        {
            get
            {
                return _SourceUrl;
            }
            set
            {
                _SourceUrl = value;
                NotifyPropertyChanged(nameof(SourceUrl));
            }
        }

        /// <summary>
        /// target directory to clone repository in
        /// </summary>
        public string TargetDir
        {
            get
            {
                return _TargetDir;
            }
            set
            {
                _TargetDir = value;
                NotifyPropertyChanged(nameof(TargetDir));
            }
        }

        /// <summary>
        /// IsPrivate flag determines whether repository is accessible publicly or only with credentials
        /// </summary>
        public bool IsPrivate
        {
            get
            {
                return _IsPrivate;
            }
            set
            {
                _IsPrivate = value;
                NotifyPropertyChanged(nameof(IsPrivate));
            }
        }

        public string Username
        {
            get
            {
                return _Username;
            }
            set
            {
                _Username = value;
                NotifyPropertyChanged(nameof(Username));
            }
        }

        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                _Password = value;
                NotifyPropertyChanged(nameof(Password));
            }
        }


        public SimpleCommand SelectWorkingDirCommand
        {
            get
            {
                // Each command is created on first access and cached in its field, so later reads
                // return the same instance.
                return _SelectWorkingDirCommand ?? (_SelectWorkingDirCommand = new SimpleCommand(obj => SelectWorkingDirectory(), null));
            }
        }

        public SimpleCommand SelectTargetDirCommand
        {
            get
            {
                return _SelectTargetDirCommand ?? (_SelectTargetDirCommand = new SimpleCommand(obj => SelectTargetDirectory(), null));
            }
        }

        public SimpleCommand AddExistingRepoCommand
        {
            get
            {
                return _AddExistingRepoCommand ?? (_AddExistingRepoCommand = new SimpleCommand(obj => Add(), null));
            }
        }

        public SimpleCommand CloneRepoCommand
        {
            get
            {
                return _CloneRepoCommand ?? (_CloneRepoCommand = new SimpleCommand(obj => Clone(), null));
            }
        }

        public SimpleCommand CancelCommand
        {
            get
            {
                // Cancel only raises CloseForm; ApplyForm is not invoked, so subscribers receive
                // no repository.
                return _CancelCommand ?? (_CancelCommand= new SimpleCommand(obj => _CloseForm?.Invoke(), null));
            }
        }

        public SimpleCommand NavigateUrlCommand
        {
            get
            {
                return _NavigateUrlCommand ?? (_NavigateUrlCommand = new SimpleCommand(obj => 
                {
                    try
                    {
                        // Does nothing until a repository has been opened or cloned; any failure
                        // to launch the URL is reported instead of thrown.
                        if (_OpenedRepo != null)
                            Process.Start(_OpenedRepo.Url);
                    }
                    catch (Exception x)
                    {
                        DialogService.ReportException("Failed to open repository URL", x);
                    }
                }, null));
            }
        }

        /// <summary>
        /// Event to close external forms while operating with this form
        /// </summary>
        public event Action     CloseForm
        {
            add
            {
                // The explicit accessors store handlers in the private delegates, which the class
                // then invokes directly in Add, Clone and CancelCommand.
                this._CloseForm += value;
            }
            remove
            {
                this._CloseForm -= value;
            }
        }

        /// <summary>
        /// Event to pass the added or cloned repository to external forms
        /// </summary>
        public event Action<IGitRepository>     ApplyForm
        {
            add
            {
                // Handlers are combined, so several subscribers each receive the repository model
                // when Add or Clone succeeds.
                this._ApplyForm += value;
            }
            remove
            {
                this._ApplyForm -= value;
            }
        }
        #endregion
    }
}
