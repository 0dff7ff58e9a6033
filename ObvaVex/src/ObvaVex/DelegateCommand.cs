using System;
using System.Windows.Input;

namespace ObvaVex
{
    /// <summary>
    /// Command that runs an action, optionally enabled by a condition
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            this.RaiseCanExecuteChanged = () => this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Notifies that the condition of the command may have changed
        /// </summary>
        public Action RaiseCanExecuteChanged { get; }

        public bool CanExecute(object parameter)
        {
            return this.canExecute?.Invoke() ?? true;
        }

        public void Execute(object parameter)
        {
            if (this.CanExecute(parameter))
            {
                this.execute();
            }
        }
    }
}
