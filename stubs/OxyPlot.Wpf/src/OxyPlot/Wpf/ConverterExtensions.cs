// Stands in for OxyPlot.Wpf.ConverterExtensions (not served): WPF input and colours to OxyPlot ones.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
	public static class ConverterExtensions
	{
		public static OxyKey Convert(this Key k) => Enum.TryParse(k.ToString(), out OxyKey key) ? key : OxyKey.Unknown;

		public static OxyMouseWheelEventArgs ToMouseWheelEventArgs(this MouseWheelEventArgs e, IInputElement relativeTo) =>
			new OxyMouseWheelEventArgs { Delta = e.Delta, Position = ToScreenPoint(e.GetPosition(relativeTo)), ModifierKeys = GetModifierKeys() };

		/// <summary>
		/// In this stub XButton1 and XButton2 become Middle, unlike OxyPlot.Wpf, which maps them to
		/// OxyMouseButton.XButton1 and XButton2.
		/// </summary>
		public static OxyMouseDownEventArgs ToMouseDownEventArgs(this MouseButtonEventArgs e, IInputElement relativeTo) =>
			new OxyMouseDownEventArgs
			{
				ChangedButton = e.ChangedButton == MouseButton.Left ? OxyMouseButton.Left : e.ChangedButton == MouseButton.Right ? OxyMouseButton.Right : OxyMouseButton.Middle,
				ClickCount = e.ClickCount,
				Position = ToScreenPoint(e.GetPosition(relativeTo)),
				ModifierKeys = GetModifierKeys()
			};

		public static OxyMouseEventArgs ToMouseEventArgs(this MouseEventArgs e, IInputElement relativeTo) =>
			new OxyMouseEventArgs { Position = ToScreenPoint(e.GetPosition(relativeTo)), ModifierKeys = GetModifierKeys() };

		internal static Color ToColor(this OxyColor c) => Color.FromArgb(c.A, c.R, c.G, c.B);

		private static ScreenPoint ToScreenPoint(Point p) => new ScreenPoint(p.X, p.Y);

		private static OxyModifierKeys GetModifierKeys()
		{
			var m = Keyboard.Modifiers;
			return ((m & ModifierKeys.Shift) != 0 ? OxyModifierKeys.Shift : OxyModifierKeys.None)
				| ((m & ModifierKeys.Control) != 0 ? OxyModifierKeys.Control : OxyModifierKeys.None)
				| ((m & ModifierKeys.Alt) != 0 ? OxyModifierKeys.Alt : OxyModifierKeys.None);
		}
	}
}
