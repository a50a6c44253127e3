namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Command that runs an action with the command parameter; it can always execute.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action<object> action;

        public ActionCommand(Action<object> action)
        {
            this.action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => this.action(parameter);
    }
}
