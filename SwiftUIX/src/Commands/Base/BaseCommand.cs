using System;
using System.Windows.Input;

namespace SwiftUIX.Commands.Base
{
	/// <summary>
	/// A command that can always run; derived commands do their work in Execute with the
	/// parameter the view passes.
	/// </summary>
	public abstract class BaseCommand : ICommand
	{
		public event EventHandler CanExecuteChanged;

		public virtual bool CanExecute(object parameter)
		{
			return true;
		}

		public abstract void Execute(object parameter);
	}
}
