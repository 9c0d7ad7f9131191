/*
 * Wraps an execute delegate and an optional predicate as a WPF ICommand for view-model bindings.
 */
using System;
using System.Windows.Input;

namespace BriveVik.ViewModel
{
    public class RelayCommand : ICommand
    {
        #region Variables

        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        #endregion Variables

        #region Constructor

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Handlers go to CommandManager.RequerySuggested, so WPF asks CanExecute again whenever it
        /// suggests a requery, not on a call from this class.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// A null predicate leaves the command always enabled.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);

        #endregion Methods
    }
}
