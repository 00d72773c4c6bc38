namespace Evritra.SimpleTapAddOns.Commands
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// A command that runs the action it is built with, passing the command parameter on.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        /// <summary>Never raised: the command can always run.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }
    }
}
