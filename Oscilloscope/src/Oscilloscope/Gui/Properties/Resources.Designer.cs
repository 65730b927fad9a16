using System.Globalization;
using System.Resources;

namespace Oscilloscope.Gui.Properties
{
	/// <summary>
	/// The strings of Resources.resx (kept in step with it by hand: the markup build cannot see a generated class).
	/// </summary>
	internal static class Resources
	{
		private static readonly ResourceManager mResourceManager = new ResourceManager("Oscilloscope.Gui.Properties.Resources", typeof(Resources).Assembly);

		internal static CultureInfo Culture { get; set; }

		private static string Get(string name) => mResourceManager.GetString(name, Culture);

		internal static string ApplicationName => Get(nameof(ApplicationName));
		internal static string ErrorTitle => Get(nameof(ErrorTitle));
		internal static string FileNotFound => Get(nameof(FileNotFound));
		internal static string CfgParserErrorMessage => Get(nameof(CfgParserErrorMessage));
		internal static string DataParserErrorMessage => Get(nameof(DataParserErrorMessage));
		internal static string HertzShortLabel => Get(nameof(HertzShortLabel));
		internal static string AppSettingsFileName => Get(nameof(AppSettingsFileName));
	}
}
