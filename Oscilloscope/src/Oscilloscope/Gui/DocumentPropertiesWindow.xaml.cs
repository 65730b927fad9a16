/*
 * Double-clicking the border with the left button opens a modal color picker that starts from the
 * document's theme color, and writes the picked color back only when the dialog is confirmed with
 * a color chosen.
 */
using System.Windows;
using System.Windows.Input;

namespace Oscilloscope.Gui
{
	/// <summary>
	/// Логика взаимодействия для DocumentPropertiesWindow.xaml
	/// </summary>
	public partial class DocumentPropertiesWindow : Window
	{
		/// <summary>
		/// Set only while the picker dialog is open, so a repeated double-click can't open a second
		/// one.
		/// </summary>
		private ColorPickerWindow mColorPickerWindow;

		/// <summary>
		/// Конструктор
		/// </summary>
		public DocumentPropertiesWindow()
		{
			InitializeComponent();
		}

		private void Border_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2 && mColorPickerWindow == null)
			{
				e.Handled = true;

				DocumentPropertiesModel dataContext = this.DataContext as DocumentPropertiesModel;
				if (dataContext != null)
				{
					ColorPickerViewModel viewModel = new ColorPickerViewModel();
					viewModel.SelectedColor = dataContext.ThemeColor;

					this.mColorPickerWindow = new ColorPickerWindow()
					{
						DataContext = viewModel,
						Owner = this
					};

					bool? dialogResult = this.mColorPickerWindow.ShowDialog();

					// Cleared once the modal dialog returns, so the next double-click can open it
					// again.
					this.mColorPickerWindow = null;

					if (dialogResult.HasValue && dialogResult.Value)
					{
						if (viewModel.SelectedColor.HasValue)
						{
							dataContext.ThemeColor = viewModel.SelectedColor.Value;
						}
					}
				}
			}
		}
	}
}
