using System.Linq;
using System.Reflection;
using System.Windows;
using SelbeNex.Helpers;

namespace Oscilloscope.Gui
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		private void App_OnStartup(object sender, StartupEventArgs e)
		{
			// Read by the windows from their construction on, so set before any of them.
			var settings = new UserSettings();
			settings.Load();
			Singleton.Instance.Settings = settings;
			Singleton.Instance.AppVersion = Assembly.GetExecutingAssembly().GetName().Version;
			Singleton.Instance.AppName = Oscilloscope.Gui.Properties.Resources.ApplicationName;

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
