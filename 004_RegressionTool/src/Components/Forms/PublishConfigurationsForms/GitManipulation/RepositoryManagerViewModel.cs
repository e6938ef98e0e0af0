/*
 * Lists the repositories held by a RepositoryManager for a manager form and offers commands to
 * add, remove and close. Repositories is rebuilt on every read, wrapping each repository in a new
 * view model from GitRepositoryViewModelFactory. After an add or a remove, PropertyChanged is
 * raised for it so bindings read the list again. Each command is created on its first access and
 * reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RegressionTool.Commands;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    /// <summary>The list of local repositories of a RepositoryManager, with adding and removing.</summary>
    public class RepositoryManagerViewModel : NotifyPropertyChangedHelper
    {
        private readonly RepositoryManager _Manager;
        /// <summary>
        /// Because every read of Repositories makes new view models, this selection no longer
        /// matches any item by reference after a refresh.
        /// </summary>
        private GitRepositoryViewModel _SelectedRepository;
        private SimpleCommand _AddCommand;
        private SimpleCommand _RemoveCommand;
        private SimpleCommand _CloseCommand;

        /// <summary>
        /// Raised by CloseCommand; with no subscriber, closing does nothing.
        /// </summary>
        public event Action CloseForm;

        /// <summary>
        /// Throws NotSupportedException if the manager holds a repository type the factory cannot
        /// map.
        /// </summary>
        public IEnumerable<GitRepositoryViewModel> Repositories { get { return _Manager.LocalRepositories.Select(GitRepositoryViewModelFactory.Create).ToList(); } }

        public GitRepositoryViewModel SelectedRepository
        {
            get { return _SelectedRepository; }
            set { _SelectedRepository = value; NotifyPropertyChanged(nameof(SelectedRepository)); }
        }

        public SimpleCommand AddCommand
        {
            get
            {
                return _AddCommand ?? (_AddCommand = new SimpleCommand(obj =>
                {
                    var viewModel = new AddNewRepositoryViewModel();
                    // The manager changes only when the add form applies; cancelling leaves the
                    // list as it was.
                    viewModel.ApplyForm += repo =>
                    {
                        _Manager.AddNewRepository(repo);
                        NotifyPropertyChanged(nameof(Repositories));
                    };
                    DialogService.ShowDialog(new AddNewRepositoryView(viewModel), new WindowOptions { Title = "Add Repository" });
                }));
            }
        }

        public SimpleCommand RemoveCommand
        {
            get
            {
                return _RemoveCommand ?? (_RemoveCommand = new SimpleCommand(obj =>
                {
                    if (SelectedRepository == null)
                        return;
                    // The repository is matched by WorkingDirectory rather than by reference,
                    // since the view models are recreated; First throws InvalidOperationException
                    // if none matches.
                    _Manager.RemoveRepository(_Manager.LocalRepositories.First(x => x.WorkingDirectory == SelectedRepository.WorkingDirectory));
                    NotifyPropertyChanged(nameof(Repositories));
                }));
            }
        }

        public SimpleCommand CloseCommand
        {
            get { return _CloseCommand ?? (_CloseCommand = new SimpleCommand(obj => CloseForm?.Invoke())); }
        }

        public RepositoryManagerViewModel(RepositoryManager manager)
        {
            _Manager = manager;
        }
    }
}
