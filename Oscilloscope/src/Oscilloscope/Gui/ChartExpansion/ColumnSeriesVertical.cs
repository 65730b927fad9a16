using OxyPlot;
using OxyPlot.Series;

namespace Oscilloscope.Gui.ChartExpansion
{
    /// <summary>
    /// Столбцовая серия с вертикальными подписями значений над столбцами, чтобы подписи соседних
    /// гармоник не налезали друг на друга.
    /// </summary>
    public class ColumnSeriesVertical : ColumnSeries
    {
        protected override void RenderLabel(IRenderContext rc, OxyRect clippingRect, OxyRect rect, double value, int i)
        {
            var text = string.Format(ActualCulture, LabelFormatString, value);
            var point = new ScreenPoint((rect.Left + rect.Right) / 2, rect.Top - LabelMargin);
            rc.DrawClippedText(clippingRect, point, text, ActualTextColor, ActualFont, ActualFontSize, ActualFontWeight, -90,
                HorizontalAlignment.Left, VerticalAlignment.Middle);
        }
    }
}
