/*
 * Shows modal error boxes captioned with the application name and the error title. The exception
 * overload adds a second line such as "IOException: <message>".
 */
using Oscilloscope.Gui.Properties;
using System;
using System.Windows;

namespace SelbeNex.Helpers
{
	public static class Message
	{
		public static string FormatException(Exception ex) => $"{ex.GetType().Name}: {ex.Message}";
		
		public static void Error(string message)
		{
			MessageBox.Show(message,
				$"{Resources.ApplicationName} - {Resources.ErrorTitle}",
				MessageBoxButton.OK,
				MessageBoxImage.Error,
				MessageBoxResult.OK
			);
		}

		public static void Error(string message, Exception ex)
		{
			MessageBox.Show($"{message}\n{FormatException(ex)}",
				$"{Resources.ApplicationName} - {Resources.ErrorTitle}",
				MessageBoxButton.OK,
				MessageBoxImage.Error,
				MessageBoxResult.OK
			);
		}
	}
}
