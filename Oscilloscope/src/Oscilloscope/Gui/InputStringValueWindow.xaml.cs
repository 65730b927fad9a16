using System.Windows;

namespace Oscilloscope.Gui
{
	/// <summary>
	/// Логика взаимодействия для InputStringValueWindow.xaml
	/// </summary>
	public partial class InputStringValueWindow : Window
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public InputStringValueWindow()
		{
			InitializeComponent();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window shown with ShowDialog, and ShowDialog then
			// returns true.
			DialogResult = true;
		}
	}
}
