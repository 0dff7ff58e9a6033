/*
 * Wraps an action as a command that runs only when its parameter is a T, so a null parameter or
 * one of another type does nothing.
 */
using System;
using System.Windows.Input;

namespace ObvaVex.Components.Commands
{
    /// <summary>
    /// Command that runs an action with its parameter
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Handlers are dropped, as the result of CanExecute depends only on the parameter passed
        /// to it.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return parameter is T;
        }

        public void Execute(object parameter)
        {
            if (this.CanExecute(parameter))
            {
                this.execute((T)parameter);
            }
        }
    }
}
