using System.Linq;
using System.Windows;

namespace Oscilloscope.Gui
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		private void App_OnStartup(object sender, StartupEventArgs e)
		{
			// Only the first argument counts; a blank or whitespace one opens the window without a
			// file.
			string firstArg = e.Args?.FirstOrDefault();

			MainWindow wnd;

			if (!string.IsNullOrWhiteSpace(firstArg))
			{
				wnd = new MainWindow(firstArg);
			}
			else
			{
				wnd = new MainWindow();
			}

			wnd.Show();
		}
	}
}
