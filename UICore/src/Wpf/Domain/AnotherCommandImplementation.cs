/*
 * Wraps an execute delegate and an optional predicate as a WPF ICommand. Without a predicate the
 * command is always executable. CanExecuteChanged handlers are handed to
 * CommandManager.RequerySuggested, so availability is re-queried whenever WPF requeries globally,
 * and Refresh forces such a requery.
 */
using System;
using System.Windows.Input;

namespace UICore.Wpf.Domain
{
    public class AnotherCommandImplementation : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public AnotherCommandImplementation(Action<object> execute)
            : this (execute, null) { }

        public AnotherCommandImplementation(Action<object> execute, Func<object, bool> canExecute)
        {
            // An execute delegate is required, but the predicate may be null.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute ?? (x => true);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Refresh()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
