using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Oscilloscope.Gui
{
	/// <summary>
	/// A bar showing how far a long job has gone; the job's worker sets Progress and closes it.
	/// </summary>
	public class ProgressWindow : Window
	{
		private readonly ProgressBar mProgressBar;

		public ProgressWindow(Window owner, string title, int min, int max) : this(owner, null, title, min, max)
		{
		}

		public ProgressWindow(Window owner, SolidColorBrush themeBrush, string title, int min, int max)
		{
			Owner = owner;
			Title = title;
			Width = 320;
			SizeToContent = SizeToContent.Height;
			ResizeMode = ResizeMode.NoResize;
			WindowStyle = WindowStyle.ToolWindow;
			WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
			mProgressBar = new ProgressBar { Minimum = min, Maximum = max, Height = 20, Margin = new Thickness(10) };
			if (themeBrush != null)
				mProgressBar.Foreground = themeBrush;
			Content = mProgressBar;
		}

		public int Progress
		{
			set => mProgressBar.Value = value;
		}
	}
}
