/*
 * Wraps an action as a WPF command: Execute calls the action, and CanExecute calls the predicate
 * or returns true when none was given.
 */
using System;
using System.Windows.Input;

namespace MonitoringControls.Components.FilterForm
{
    /// <summary>
    /// A command that runs the action it was given.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are tied to CommandManager.RequerySuggested, so WPF re-asks CanExecute on
            // its own after input changes and no raise method is needed.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
