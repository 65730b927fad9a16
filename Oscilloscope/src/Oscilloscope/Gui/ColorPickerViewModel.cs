using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Oscilloscope.Gui
{
	public class ColorPickerViewModel : ViewModelBase
	{
		private Color? mSelectedColor;
		private bool mIsOpen;

		/// <summary>
		/// The named WPF colours offered in the palette, Transparent left out.
		/// </summary>
		public IEnumerable<Color> StandardColors { get; } = typeof(Colors).GetProperties()
			.Select(p => (Color)p.GetValue(null)).Where(c => c.A == 255).Distinct().ToList();

		public Color? SelectedColor
		{
			get => mSelectedColor;
			set => Set(ref mSelectedColor, value);
		}

		/// <summary>
		/// Whether the palette is shown unfolded.
		/// </summary>
		public bool IsOpen
		{
			get => mIsOpen;
			set => Set(ref mIsOpen, value);
		}
	}
}
