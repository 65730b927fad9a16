using System.Windows;

namespace Oscilloscope.Gui
{
	/// <summary>
	/// Picks a colour; DataContext is a ColorPickerViewModel.
	/// </summary>
	public partial class ColorPickerWindow : Window
	{
		public ColorPickerWindow()
		{
			InitializeComponent();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
