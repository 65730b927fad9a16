using System.Windows;

namespace SelbeNex.Windows
{
	/// <summary>
	/// Логика взаимодействия для AboutWindow.xaml
	/// </summary>
	public partial class AboutWindow : Window
	{
		public AboutWindow()
		{
			// Builds the elements declared in AboutWindow.xaml. Nothing else runs here.
			InitializeComponent();
		}
	}
}
