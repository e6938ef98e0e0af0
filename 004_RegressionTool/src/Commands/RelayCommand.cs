/*
 * Adapts an execute delegate and an optional predicate to ICommand: the object parameter WPF
 * passes is cast to T, and the result is handed to whichever delegate is called. RelayCommand
 * fixes T to object, so no cast can fail, and SimpleCommand keeps that exact behaviour under
 * another name.
 */
using System;
using System.Windows.Input;

namespace RegressionTool.Commands
{
    /// <summary>
    /// Command that wraps delegates. With no predicate it can always execute; WPF re-queries CanExecute
    /// through CommandManager.RequerySuggested.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
        {
            // A null execute delegate is rejected here, so Execute never has to check for it.
            _execute = execute ?? throw new ArgumentNullException("execute");
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the parameter is never cast, so any value is accepted.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }

    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null) : base(execute, canExecute) { }
    }

    public class SimpleCommand : RelayCommand
    {
        public SimpleCommand(Action<object> execute, Predicate<object> canExecute = null) : base(execute, canExecute) { }
    }
}
