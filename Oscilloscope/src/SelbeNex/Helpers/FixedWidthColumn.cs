/*
 * A grid view column whose Width is pinned to FixedWidth. Every coercion of Width returns
 * FixedWidth and ignores the requested value, and changing FixedWidth forces a new coercion.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelbeNex.Helpers
{
	public class FixedWidthColumn : GridViewColumn
	{
		public static readonly DependencyProperty FixedWidthProperty;

		static FixedWidthColumn()
		{
			// The NaN default leaves the column auto-sized until a width is set.
			FixedWidthProperty = DependencyProperty.Register("FixedWidth", typeof(double), typeof(FixedWidthColumn), new FrameworkPropertyMetadata(double.NaN, OnFixedWidthChanged));
			WidthProperty.OverrideMetadata(typeof(FixedWidthColumn), new FrameworkPropertyMetadata(null, OnCoerceWidth));
		}

		private static object OnCoerceWidth(DependencyObject o, object baseValue)
		{
			if (o is FixedWidthColumn v)
				return v.FixedWidth;
			else
				return baseValue;
		}

		public double FixedWidth
		{
			get => (double)GetValue(FixedWidthProperty);
			set => SetValue(FixedWidthProperty, value);
		}
		private static void OnFixedWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// Re-coerces so that a new FixedWidth applies at once.
			if (o is FixedWidthColumn v) v.CoerceValue(WidthProperty);
		}
	}
}
