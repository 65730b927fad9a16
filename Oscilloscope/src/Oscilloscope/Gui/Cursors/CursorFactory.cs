/*
 * Shared read-only colours; the complex-plane cursor marker is drawn in CursorXYColor.
 */
using OxyPlot;

namespace Oscilloscope.Gui.Cursors
{
    /// <summary>
    /// Цвета курсоров и линий-уставок.
    /// </summary>
    public static class CursorFactory
    {
        public static readonly OxyColor CursorXYColor = OxyColors.Red;
        public static readonly OxyColor CursorXColor = OxyColors.Blue;
        public static readonly OxyColor HorizontalColor = OxyColors.DarkOrange;
    }
}
