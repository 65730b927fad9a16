using SelbeNex.Helpers;
using Oscilloscope.Gui;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace SelbeNex.ViewModels
{
	/// <summary>
	/// Fixed Russian UI strings. Entries containing {0} are string.Format templates that take a
	/// version string.
	/// </summary>
	public class ApplicationTextViewModel
	{
		/// <summary>
		/// О программе
		/// </summary>
		public string HelpAboutText => "О программе";
		/// <summary>
		/// Обновить
		/// </summary>
		public string UpdateText => "Обновить";
		/// <summary>
		/// Установлена последняя версия
		/// </summary>
		public string LatestVersionInstalledText => "Установлена последняя версия";
		/// <summary>
		/// Проверка обновлений не удалась
		/// </summary>
		public string UpdateCheckFailedText => "Проверка обновлений не удалась";
		/// <summary>
		/// Проверка обновлений...
		/// </summary>
		public string CheckingForUpdatesText => "Проверка обновлений...";
		/// <summary>
		/// Название организации
		/// </summary>
		public string LlcApsText => "ООО \"Вектор\"";
		/// <summary>
		/// Уведомлять о новых версиях
		/// </summary>
		public string NotifyAboutUpdatesText => "Уведомлять о новых версиях";
		/// <summary>
		/// Доступна новая версия {0}
		/// </summary>
		public string NewAppVersionIsAvailableText => "Доступна новая версия {0}";
		/// <summary>
		/// Обновление SelbeNex
		/// </summary>
		public string AppUpdateText => "Обновление SelbeNex";
		/// <summary>
		/// Установить
		/// </summary>
		public string InstallText => "Установить";
		/// <summary>
		/// Доступна версия {0}. Приложение будет закрыто перед установкой.
		/// </summary>
		public string UpdateAvailableText => "Доступна версия {0}. Приложение будет закрыто перед установкой.";
		/// <summary>
		/// АВР
		/// </summary>
		public string AbtText => "АВР";
		/// <summary>
		/// БАВР
		/// </summary>
		public string FabtText => "БАВР";
		/// <summary>
		/// ВНР
		/// </summary>
		public string RnmText => "ВНР";
		/// <summary>
		/// Время начала аварии
		/// </summary>
		public string EmergencyTimeStartText => "Время начала аварии";
		/// <summary>
		/// Время реакции БАВР составило
		/// </summary>
		public string FabtReactionTimeText => "Время реакции БАВР составило";
		/// <summary>
		/// Полное время переключения БАВР составило
		/// </summary>
		public string FabtFullTimeText => "Полное время переключения БАВР составило";
		/// <summary>
		/// * - угол приведён относительно напряжения фазы «A» первой секции шин
		/// </summary>
		public string AngleNoteText => "* - угол приведён относительно напряжения фазы «A» первой секции шин";
		/// <summary>
		/// мс
		/// </summary>
		public string MillisecondUnitText => "мс";
		/// <summary>
		/// с
		/// </summary>
		public string SecondUnitText => "с";
		/// <summary>
		/// В
		/// </summary>
		public string VoltUnitText => "В";
		/// <summary>
		/// кВ
		/// </summary>
		public string VoltKiloUnitText => "кВ";
		/// <summary>
		/// А
		/// </summary>
		public string AmpereUnitText => "А";
		/// <summary>
		/// кА
		/// </summary>
		public string AmpereKiloUnitText => "кА";
		/// <summary>
		/// °
		/// </summary>
		public string DegreeUnitText => "°";
	}

	/// <summary>
	/// Backs the About window: version and build date, update status, and the install and link
	/// commands.
	/// </summary>
	public class AboutWindowViewModel : ViewModelBase
	{
		#region Fields

		private readonly UpdateNotifier mNotifier;
		private readonly ApplicationTextViewModel mAppText;
		private readonly UserSettings mSettings;

		private string mUpdateStatusText;

		#endregion

		/// <summary>
		/// Update available install file path
		/// </summary>
		public string InstallerPath { get; private set; }
		public string TitleText => mAppText.HelpAboutText;
		public string UpdateButtonText => mAppText.UpdateText;
		public string UpdateStatusText
		{
			get => mUpdateStatusText;
			set => Set(ref mUpdateStatusText, value);
		}
		public string VersionText { get; set; }
		public string BuildDateText { get; set; }
		public string AppNameText => Singleton.Instance.AppName;
		public string CompanyText => mAppText.LlcApsText;
		public string NotifyUpdatesText => mAppText.NotifyAboutUpdatesText;
		/// <summary>
		/// The installers folder the update check reads; the window links to it once an update is found there.
		/// </summary>
		public string UpdateFolder => mSettings.UpdateFolder;
		public bool CheckUpdatesAutomatically
		{
			get => mSettings.CheckAppUpdates;
			// Passing this by ref only works while CheckAppUpdates stays a field of UserSettings,
			// not a property.
			set
			{
				if (Set(ref mSettings.CheckAppUpdates, value))
					mSettings.Save();
			}
		}
		public Visibility UpdateButtonVisibility { get; set; } = Visibility.Collapsed;
		/// <summary>
		/// Hidden rather than Collapsed, so the block keeps its layout space while invisible.
		/// </summary>
		public Visibility UpdateBlockVisibility { get; } = Visibility.Hidden;

		public AboutWindowViewModel(Window win, ApplicationTextViewModel appText)
        {
            // Set first because the build-date culture below is read back from this language. The
            // date gets the ru-RU short pattern dd.MM.yyyy.
            win.Language = XmlLanguage.GetLanguage("ru-RU");
            mAppText = appText;
			mSettings = Singleton.Instance.Settings;

			InstallUpdateCommand = new Command(InstallUpdate);
			OpenLinkCommand = new Command(OpenLink);

			UpdateStatusText = mAppText.CheckingForUpdatesText;
			try
			{
				// The build date is the assembly file's last write time, so copying the file
				// changes it.
				var buildDate = File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location)
					.ToString("d", new CultureInfo(win.Language.ToString()));

				BuildDateText = $"{buildDate}";
                RaisePropertyChanged(nameof(BuildDateText));

				var version = Singleton.Instance.AppVersion;
				if (version.Revision > 0)
				{
					UpdateBlockVisibility = Visibility.Visible;
				}

				var target = Singleton.Instance.IsProVersion ? UpdateTarget.SelbeNexPro : UpdateTarget.SelbeNex;
				mNotifier = new UpdateNotifier(target, version, mSettings.UpdateFolder);
				mNotifier.UpdateStatus += Notifier_UpdateStatus;
				VersionText = $"v{version.ToInstallerVersion()}";
			}
			// Thrown when the program has no assembly file to date (a single-file publish).
			catch (ArgumentException)
			{
				VersionText = "Version: not installed";
			}

			// IsCheckUpdate also requires a revision above zero, so it matches the visibility rule
			// above.
			if (Singleton.Instance.IsCheckUpdate)
			{
				mNotifier?.CheckUpdate();
			}
        }
        #region Commands

        public ICommand InstallUpdateCommand { get; }
		/// <summary>
		/// Shuts the app down only after the installer process starts. If the start throws, the app
		/// keeps running and the error is shown.
		/// </summary>
		private void InstallUpdate(object o)
		{
			try
			{
				Process.Start(new ProcessStartInfo(InstallerPath) { UseShellExecute = true });
				Application.Current.Shutdown();
			}
			catch (Exception ex)
			{
				Message.Error("Не удалось запустить установку обновления", ex);
			}
		}

		public ICommand OpenLinkCommand { get; }
		private void OpenLink(object o)
		{
			// Any parameter that is not a string is ignored.
			if (o is string link)
			{
				Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
			}
		}

		#endregion

		private void Notifier_UpdateStatus(object sender, EventArgs e)
		{
			if (e is UpdateAvailableEventArgs ue)
			{
				// This is an auto-property, so the change is raised by hand below.
				UpdateButtonVisibility = Visibility.Visible;
				UpdateStatusText = string.Format(mAppText.NewAppVersionIsAvailableText, ue.Version);
				// No change notification is needed here; only InstallUpdate reads this value.
				InstallerPath = ue.InstallerPath;
				RaisePropertyChanged(nameof(UpdateButtonVisibility));
			}
			else if (e is UpdateNotifierEventArgs ne)
			{
				// Results other than these two leave the status text unchanged.
				if (ne.Result == CheckUpdateResult.LatestInstalled)
				{
					UpdateStatusText = mAppText.LatestVersionInstalledText;
				}
				else if (ne.Result == CheckUpdateResult.NotChecked)
				{
					UpdateStatusText = mAppText.UpdateCheckFailedText;
				}
			}
		}
	}
}
