using System;
using System.Windows.Input;

namespace DCS_100_Control {
    /// <summary>
    /// A command that runs the given action and can always execute.
    /// </summary>
    class RelayCommand : ICommand {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute) {
            this.execute = execute;
        }

        // Never raised, since the command is always executable.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) {
            return true;
        }

        public void Execute(object parameter) {
            execute(parameter);
        }
    }
}
