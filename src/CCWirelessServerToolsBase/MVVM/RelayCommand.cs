/*
 * ICommand that hands Execute and CanExecute to the delegates passed in; a null canExecute makes
 * the command always executable.
 */
using System;
using System.Windows.Input;

namespace CCWirelessServerToolsBase.MVVM
{
    public class RelayCommand : ICommand
    {
        #region Fields

        private readonly Action<object> _Execute;
        private readonly Predicate<object> _CanExecute;

        #endregion

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscribers are attached to WPF's CommandManager.RequerySuggested, so re-checks of
            // CanExecute follow WPF's own triggers.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _CanExecute == null || _CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _Execute(parameter);
        }
    }
}
