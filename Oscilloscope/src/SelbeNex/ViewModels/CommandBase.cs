/*
 * A delegate-based ICommand. Execute calls the given action, and CanExecute calls the optional
 * predicate or returns true when there is none.
 */
using System;
using System.Windows.Input;

namespace SelbeNex.ViewModels
{
	public abstract class CommandBase : ICommand
	{
		public abstract bool CanExecute(object parameter);
		public abstract void Execute(object parameter);

		/// <summary>
		/// Handlers attach to CommandManager.RequerySuggested, so WPF re-queries CanExecute after
		/// input and focus changes rather than on an explicit raise.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}
	}

	public class Command : CommandBase
	{
		private readonly Action<object> mExecute;
		private readonly Func<object, bool> mCanExecute;

		public Command(Action<object> execute, Func<object, bool> canExecute = null)
		{
			mExecute = execute ?? throw new ArgumentNullException(nameof(execute));
			mCanExecute = canExecute;
		}

		public override bool CanExecute(object parameter)
		{
			return mCanExecute?.Invoke(parameter) ?? true;
		}

		public override void Execute(object parameter)
		{
			mExecute.Invoke(parameter);
		}
	}
}
