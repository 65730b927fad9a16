using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Oscilloscope.Gui
{
	public static class VisualHelper
	{
		/// <summary>
		/// Every visual descendant of type T, depth first in tree order, so strips come top to bottom.
		/// </summary>
		public static IEnumerable<T> FindVisualChildren<T>(DependencyObject root) where T : DependencyObject
		{
			if (root == null) yield break;
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
			{
				var child = VisualTreeHelper.GetChild(root, i);
				if (child is T found) yield return found;
				foreach (var descendant in FindVisualChildren<T>(child))
					yield return descendant;
			}
		}
	}
}
