using System;
using SelbeNex.ViewModels;

namespace Oscilloscope.Gui
{
	/// <summary>
	/// The command of the pane view models; the same as SelbeNex's Command.
	/// </summary>
	public class RelayCommand : Command
	{
		public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null) : base(execute, canExecute)
		{
		}
	}
}
