/*
 * Copies the four 8-bit channels (alpha, red, green, blue) between WPF and OxyPlot colors in
 * either direction, so nothing is lost.
 */
using System.Windows.Media;
using OxyPlot;

namespace Oscilloscope.Gui
{
    /// <summary>
    /// Преобразование цветов WPF и OxyPlot.
    /// </summary>
    public static class OxyConverter
    {
        public static OxyColor ColorToOxyColor(Color color)
        {
            return OxyColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static Color OxyColorToColor(OxyColor color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
