using System;
using System.Collections.Generic;
using Oscilloscope.Common;
using OxyPlot;
using OxyPlot.Series;

namespace Oscilloscope.Data.FreqSignals
{
    /// <summary>
    /// Гармонический состав сигнала для частотной диаграммы.
    /// </summary>
    public static class FreqPointsBuilder
    {
        /// <summary>
        /// Столбцы гармоник 0…N/2 (N - точек на период) за период, оканчивающийся точкой pointIndex
        /// (у начала записи - за первый период): постоянная составляющая и действующие значения
        /// гармоник, либо проценты от первой гармоники.
        /// </summary>
        public static IEnumerable<ColumnItem> BuildFreqPoints(DataPoint[] points, int pointIndex, int countPointPeriod, bool inPercent)
        {
            var result = new List<ColumnItem>();
            if (points == null || countPointPeriod < 2 || points.Length < countPointPeriod)
            {
                return result;
            }
            int start = Math.Min(Math.Max(pointIndex - countPointPeriod + 1, 0), points.Length - countPointPeriod);
            var values = new double[countPointPeriod / 2 + 1];
            for (int h = 0; h < values.Length; h++)
            {
                double re = 0, im = 0;
                for (int k = 0; k < countPointPeriod; k++)
                {
                    double a = 2 * Math.PI * h * k / countPointPeriod;
                    re += points[start + k].Y * Math.Cos(a);
                    im += points[start + k].Y * Math.Sin(a);
                }
                values[h] = Math.Sqrt(re * re + im * im) / countPointPeriod * (h == 0 ? 1 : OscMath.SQRT2);
            }
            for (int h = 0; h < values.Length; h++)
            {
                result.Add(new ColumnItem(inPercent ? values[h] / values[1] * 100 : values[h], h));
            }
            return result;
        }
    }
}
