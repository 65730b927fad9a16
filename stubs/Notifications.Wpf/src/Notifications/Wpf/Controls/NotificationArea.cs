// Stands in for Notifications.Wpf.Controls.NotificationArea (not served): a stack of toasts in a corner of a window.
using System.Windows.Controls;

namespace Notifications.Wpf.Controls
{
	public class NotificationArea : StackPanel
	{
		/// <summary>
		/// Shows the content in a new toast that stays until it is closed.
		/// </summary>
		public void Show(object content)
		{
			Children.Add(new Notification { Content = content });
		}
	}
}
