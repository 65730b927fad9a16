/*
 * Finds the nearest visual ancestor of type T by walking up one parent at a time, and returns null
 * if there is none.
 */
using System.Windows;
using System.Windows.Media;

namespace SelbeNex.Controls
{
	public class VisualTreeHelperExtensions
	{
		public static T GetParent<T>(DependencyObject child) where T : DependencyObject
		{
			var parent = VisualTreeHelper.GetParent(child);

			switch (parent)
			{
				case null:
					return null;

				//check if the parent matches Type T
				case T parObj:
					return parObj;

				default:
					return GetParent<T>(parent);
			}
		}
	}
}
