using SelbeNex.Helpers;
using SelbeNex.ViewModels;
using Notifications.Wpf.Controls;
using System.Windows;
using System.Windows.Controls;

namespace SelbeNex.Controls
{
	/// <summary>
	/// Логика взаимодействия для NotificationAppUpdate.xaml
	/// </summary>
	public partial class NotificationAppUpdate : UserControl
	{
		public string HeaderText { get; set; }
		public string MessageText { get; set; }
		public string ButtonText { get; set; }

		private readonly string mInstallerPath;
		private Notification mNotification;

		public NotificationAppUpdate(ApplicationTextViewModel appText, string newVersion, string installerPath)
		{
			InitializeComponent();

			HeaderText = appText.AppUpdateText;
			ButtonText = appText.InstallText;
			// The text says the app closes before installation, which matches the Shutdown in
			// btnInstall_Click.
			MessageText = string.Format(appText.UpdateAvailableText, newVersion);
			mInstallerPath = installerPath;
			// The markup binds to this control's own properties, which raise no change notification,
			// so they are set first.
			this.DataContext = this;
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			// Does nothing until Loaded has found the hosting Notification.
			mNotification?.Close();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The hosting Notification is reachable only once the control is in the visual tree,
			// hence the lookup on Loaded.
			mNotification = VisualTreeHelperExtensions.GetParent<Notification>(this);
			if (mNotification != null)
			{
				if (mNotification.Template.FindName("PART_CloseButton", mNotification) is Button closeButton)
				{
					// Hides the template's own close button so only this control's close button
					// remains.
					closeButton.Visibility = Visibility.Hidden;
				}
			}
		}

		private void btnInstall_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(mInstallerPath) { UseShellExecute = true });
				// The app shuts down only after the installer has started. A start failure keeps
				// the app open and is shown.
				Application.Current.Shutdown();
			}
			catch (System.Exception ex)
			{
				Message.Error("Не удалось запустить установку обновления", ex);
			}
		}
	}
}
