// Stand-in for the dialog library's command: runs an action, always enabled.
using System;
using System.Windows.Input;

namespace Pelco.Phoenix.Common.Commands
{
    public class StrongActionRelayCommand : ICommand
    {
        private readonly Action _action;

        public StrongActionRelayCommand(Action action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _action();
    }
}
