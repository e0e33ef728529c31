using System;
using System.Windows.Input;

namespace Dispatcher.Controls.Commands
{
	/// <summary>
	/// ICommand that hands Execute and CanExecute on to the delegates it is given. CanExecute is
	/// true without a predicate; CanExecuteChanged follows CommandManager.RequerySuggested, which
	/// the pages raise through CommandManager.InvalidateRequerySuggested.
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;

		public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute(parameter);
		}

		public void Execute(object parameter)
		{
			_execute(parameter);
		}
	}
}
