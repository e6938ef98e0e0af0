/*
 * Wraps a LibGit2SharpRepository for the UI and adds error reporting, fetching and publishing on
 * top of it. The constructor subscribes to the model's PropertyChanged, forwards every property
 * name to its own listeners, and re-runs validation when LastIsValidStatus changes. Validation
 * results are kept in a per-property error dictionary that backs HasErrors and GetErrors.
 * RefreshAvailableBranches and Publish call the model's fetch, checkout, pull, commit and push
 * methods. When they need a dialog or a property notification, they switch to the UI thread with
 * Dispatcher.Invoke. A 401 response from fetch or pull opens the credentials view.
 */
using LibGit2Sharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using RegressionTool.Commands;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    public class LibGit2SharpRepositoryViewModel : GitRepositoryViewModel
    {
        private LibGit2SharpRepository _Model;
        /// <summary>
        /// Typed as the concrete class so this view model can call Git operations that are not on
        /// IGitRepository, such as Fetch, Stash and Revert.
        /// </summary>
        public override IGitRepository Model => _Model;
        /// <summary>
        /// True while at least one property has an entry; ClearErrors removes the whole key, so an
        /// empty list never lingers to keep this true.
        /// </summary>
        public override bool HasErrors => _ErrorsByPropertyName.Any();

        private SimpleCommand _RefreshAvailableBranchesCommand;
        public override SimpleCommand RefreshAvailableBranchesCommand
        {
            get
            {
                // The command is built on first access and cached, so bindings always get the same
                // instance; failures are shown in a dialog instead of propagating, and a
                // UserCancelledException is reported as a warning rather than an error.
                return _RefreshAvailableBranchesCommand ??
                    (_RefreshAvailableBranchesCommand = new SimpleCommand(obj =>
                    {
                        try
                        {
                            RefreshAvailableBranches();
                        }
                        catch (UserCancelledException ex)
                        {
                            DialogService.ReportWarning(ex);
                        }
                        catch (Exception ex)
                        {
                            DialogService.ReportException("Error", ex);
                        }
                    }));
            }
        }

        private SimpleCommand _OpenWorkingDirectoryCommand;
        public override SimpleCommand OpenWorkingDirectoryCommand
        {
            get
            {
                return _OpenWorkingDirectoryCommand ??
                    (_OpenWorkingDirectoryCommand = new SimpleCommand(obj =>
                    {
                        try
                        {
                            // Passes the directory path straight to the shell; any failure, such
                            // as a missing folder, is reported in a dialog.
                            Process.Start(WorkingDirectory);
                        }
                        catch (Exception ex)
                        {
                            DialogService.ReportException("Error", ex);
                        }
                    }));
            }
        }

        private SimpleCommand _NavigateUrlCommand;
        public override SimpleCommand NavigateUrlCommand
        {
            get
            {
                return _NavigateUrlCommand ??
                    (_NavigateUrlCommand = new SimpleCommand(obj =>
                    {
                        try
                        {
                            Process.Start(Url);
                        }
                        catch (Exception ex)
                        {
                            DialogService.ReportException("Failed to open repository URL link", ex);
                        }
                    }));
            }
        }

        public LibGit2SharpRepositoryViewModel(LibGit2SharpRepository model) : base(model)
        {
            // Checks the argument before anything reads the model, because ValidateRepo below
            // reads LastIsValidStatus right away.
            PRIVARARegressionTool.Utilities.Ensure.ArgumentNotNull(model, nameof(model));
            _Model = model;
            // Validates once now, since the handler below only reacts to later changes.
            ValidateRepo();
            _Model.PropertyChanged += (s, arg) =>
            {
                NotifyPropertyChanged(arg.PropertyName);
                if (arg.PropertyName == nameof(_Model.LastIsValidStatus))
                {
                    ValidateRepo();
                }
            };
        }

        #region INotifyDataErrorInfo implementation

        private readonly Dictionary<string, List<string>> _ErrorsByPropertyName = new Dictionary<string, List<string>>();

        public override IEnumerable GetErrors(string propertyName)
        {
            // Returns null, not an empty list, for a property with no recorded errors.
            return _ErrorsByPropertyName.ContainsKey(propertyName) ? _ErrorsByPropertyName[propertyName] : null;
        }

        private void OnErrorsChanged(string propertyName)
        {
            _ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Creates the list on first use and ignores an error text that is already recorded, so
        /// ErrorsChanged fires only when the set of errors actually grows.
        /// </summary>
        private void AddError(string propertyName, string error)
        {
            if (!_ErrorsByPropertyName.ContainsKey(propertyName))
                _ErrorsByPropertyName[propertyName] = new List<string>();

            if (!_ErrorsByPropertyName[propertyName].Contains(error))
            {
                _ErrorsByPropertyName[propertyName].Add(error);
                OnErrorsChanged(propertyName);
            }
        }

        private void ClearErrors(string propertyName)
        {
            if (_ErrorsByPropertyName.ContainsKey(propertyName))
            {
                _ErrorsByPropertyName.Remove(propertyName);
                OnErrorsChanged(propertyName);
            }
        }

        private void ValidateRepo()
        {
            // Clears first so a repository that has become valid again loses its old message; an
            // invalid one ends up with exactly one entry.
            ClearErrors(nameof(LastIsValidStatus));
            if (!LastIsValidStatus)
            {
                AddError(nameof(LastIsValidStatus), "Repository Moved or Deleted. Check your repository in 'Repository Manager'.");
            }
        }

        #endregion

        public GitRepositoryCredentials GetGitRepoCredentials()
        {
            var creds = GetCredentials();
            // Converts the base class's stored user name and password into the Git credential
            // type, or null when none are stored, which leaves the fetch, pull and push options
            // without credentials.
            return creds != null ? new GitRepositoryCredentials(creds.UserName, creds.Password) : null;
        }

        public void RefreshAvailableBranches()
        {
            // Runs on a background worker with a cancellable token and a busy message. Each Git
            // call's progress handler returns false once the token is cancelled, and the token is
            // checked again after the fetch so cancellation raises instead of finishing quietly.
            Utils.ExecuteActionInBackgroundCancel((token) =>
            {
                var creds = GetGitRepoCredentials();
                Func<double, bool> progressHandler = (progress) => { return !token.IsCancellationRequested; };
                var fetchOptions = new GitFetchOptions()
                {
                    Credentials = creds,
                    ProgressHandler = new ProgressHandler(progressHandler),
                    Prune = true
                };
                // The fetch is wrapped in RetryHelper.Do with a count of 3. On a 401, the
                // exception is not rethrown: the credentials view is shown on the UI thread,
                // pre-filled with the current user name, or an empty string when there are no
                // credentials. Any other library error is rethrown.
                PRIVARARegressionTool.Utilities.RetryHelper.Do(() =>
                {
                    try
                    {
                        _Model.Fetch(fetchOptions);

                        token.ThrowIfCancellationRequested();
                    }
                    catch (LibGit2SharpException e)
                    {
                        if (e.Message == "request failed with status code: 401")
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ShowCredentialsView(creds?.UserName ?? string.Empty);
                            });
                        }
                        else
                        {
                            throw;
                        }
                    }

                }, 3);

                // Raised on the UI thread after the fetch so bindings re-read the branch list;
                // Prune = true means branches deleted on the remote drop out of the list.
                Application.Current.Dispatcher.Invoke(() => 
                {
                    NotifyPropertyChanged(nameof(AvailableBranches));
                });

            }, "Retrieving available branches...", "Loading...");
        }

        /// <summary>
        /// Pulls the current branch with the same retry and 401 handling as the fetch in
        /// RefreshAvailableBranches; cancellation is signalled only through the progress handler.
        /// </summary>
        private void Pull(GitRepositoryCredentials creds, CancellationToken token)
        {
            var pullOptions = new GitPullOptions()
            {
                Credentials = creds,
                ProgressHandler = new ProgressHandler((progress) => !token.IsCancellationRequested)
            };

            PRIVARARegressionTool.Utilities.RetryHelper.Do(() =>
            {
                try
                {
                    _Model.Pull(pullOptions);
                }
                catch (LibGit2SharpException e)
                {
                    if (e.Message == "request failed with status code: 401")
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ShowCredentialsView(creds?.UserName ?? string.Empty);
                        });
                    }
                    else
                    {
                        throw;
                    }
                }
            }, 3);

        }

        /// <summary>
        /// Publishes on the named branch. It stashes local changes if the user agrees, checks out
        /// the target branch when it differs from HEAD, pulls, and lets uploadFiles write the files
        /// on the UI thread. If anything changed, it commits the returned paths and pushes. Finally
        /// it returns to the starting branch and restores the stash. For example, with HEAD on
        /// "dev" and branch "main", the sequence is Checkout("main"), Pull, Commit, Push,
        /// Checkout("dev"), then Unstash only if a stash was made.
        /// </summary>
        public override void Publish(string branch, string message, Func<IEnumerable<string>> uploadFiles, CancellationToken token)
        {
            var creds = GetGitRepoCredentials();
            var startBranch = _Model.Head;
            bool hadStashedChanges = false;
            // Compared as strings, so only an exact name match skips the two branch switches.
            bool changeBranch = startBranch != branch;

            try
            {
                // Uncommitted changes would be mixed into the published commit and could block
                // checkout, so they are set aside first; declining the dialog aborts with
                // OperationCanceledException before anything is touched.
                if (_Model.IsDirty())
                {
                    bool result = false;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        result = Components.Helpers.DialogService.YesNoDialogResult($"Selected repository '{_Model.Description}' contains uncommitted changes (they will be stashed automatically).\nDo you want to continue?");
                    });
                                       
                    if (!result)
                    {
                        throw new OperationCanceledException();
                    }
                    _Model.Stash();
                    hadStashedChanges = true;
                }

                if (changeBranch)
                {
                    PRIVARARegressionTool.Utilities.RetryHelper.Do(() =>
                    {
                        _Model.Checkout(branch);
                    }, 3);
                }

                Pull(creds, token);

                IEnumerable<string> filesToCommit = Enumerable.Empty<string>();
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        filesToCommit = uploadFiles();
                    });
                }
                catch
                {
                    // Discards whatever uploadFiles wrote before it failed, so the partial output
                    // is not left in the working tree.
                    _Model.Reset();
                    throw;
                }

                // Re-checked because uploadFiles may write nothing new; in that case no commit or
                // push happens.
                if (_Model.IsDirty())
                {
                    try
                    {
                        _Model.Commit(filesToCommit, message);
                    }
                    catch
                    {
                        _Model.Reset();
                        throw;
                    }

                    try
                    {
                        var pushOptions = new GitPushOptions()
                        {
                            Credentials = creds,
                            ProgressHandler = new ProgressHandler((progress) => !token.IsCancellationRequested)
                        };

                        PRIVARARegressionTool.Utilities.RetryHelper.Do(() =>
                        {
                            _Model.Push(pushOptions);
                        }, 3);
                    }
                    catch
                    {
                        // A push that still fails after retries undoes the local commit with
                        // Revert, so the branch does not keep a commit the remote never received.
                        _Model.Revert();
                        throw;
                    }
                }

                if (changeBranch)
                {
                    PRIVARARegressionTool.Utilities.RetryHelper.Do(() =>
                    {
                        _Model.Checkout(startBranch);
                    }, 3);
                }

                if (hadStashedChanges)
                {
                    // Restored only after returning to the starting branch, so the stashed changes
                    // land where they came from.
                    _Model.Unstash();
                }
            }
            catch
            {
                // Try to return to the starting branch; a failure here must not hide the original
                // exception.
                if (changeBranch && _Model.Head != startBranch)
                {
                    try
                    {
                        _Model.Checkout(startBranch);
                    }
                    catch
                    {
                    }
                }

                // The stash is re-applied only when HEAD is back on the starting branch; if the
                // best-effort checkout above failed, the changes stay stashed and do not spill
                // onto the publish branch.
                if (hadStashedChanges && _Model.Head == startBranch)
                {
                    _Model.Unstash();
                }

                // Rethrows the original failure, including OperationCanceledException from a
                // declined dialog, after the cleanup above.
                throw;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                NotifyPropertyChanged(nameof(AvailableBranches));
            });
        }

        /// <summary>
        /// Copies view with copied repository
        /// </summary>  
        public LibGit2SharpRepositoryViewModel Copy()
        {
            // The new view model wraps the model's Copy result, so its errors and subscriptions
            // are independent of this one.
            return new LibGit2SharpRepositoryViewModel(_Model.Copy());
        }
    }
}
