using Oscilloscope.Common;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Linq;

namespace Oscilloscope.Gui.ZoneParameters
{
    // класс зоны срабатывания ПЗО 21
    public class PR21_Parameters
    {
        /// <summary>
        /// Порог срабатывания ПЗО 21 по оси X.
        /// </summary>
        public double X_Threshold = 70;

        /// <summary>
        /// Порог срабатывания ПЗО 21 по оси R.
        /// </summary>
        public double Re_Threshold = 70;

        /// <summary>
        /// Порог срабатывания ПЗО 21 по оси максимальной чувствительности.
        /// </summary>
        public double FimaxSens_Threshold = 70;

        /// <summary>
        /// Параметр не обязателен. Видима ли зона на векторной плоскости?
        /// </summary>
        public bool IsVisibleForVectorChart;

        /// <summary>
        /// Параметр не обязателен. Видима ли зона на комплексной плоскости?
        /// </summary>
        public bool IsVisibleForComplexChart;
        /// <summary>
        /// Направление - назад (зашунтировали шины и не используем ВАХ).
        /// </summary>
        public bool IsActivateDirection;

        /// <summary>
        /// Прочие параметры зоны срабатывания ПЗО 21.
        /// Направление - назад (зашунтировали шины и не используем ВАХ).
        /// </summary>
        public double Fi2_Threshold = -15;

        /// <summary>
        /// Прочие параметры зоны срабатывания ПЗО 21.
        /// Отрезок с направлением - вперед 
        /// </summary>
        public double Fi3_Threshold = 105;

        /// <summary>
        /// Прочие параметры зоны срабатывания ПЗО 21.
        /// </summary>
        public bool IsActivateOffsetShortCircuit;

        /// <summary>
        /// Прочие параметры зоны срабатывания ПЗО 21. 
        /// Отрезок для отстройки от протяженных линий с сильным током к.з.
        /// </summary>
        public double Fi4_Threshold = -15;

        /// <summary>
        /// Прочие параметры зоны срабатывания ПЗО 21.
        /// </summary>
        public bool IsActivateLoadCutOff;

        /// <summary>
        /// Прочие параметры зоны срабатывания ПЗО 21.
        /// Угол наклона ВАХ от оси Re.
        /// </summary>
        public double Fi5_Threshold = 45;

        /// <summary>
        /// Прочие параметры зоны срабатывания ПЗО 21.
        /// Пересечение ВАХ с осью Re.
        /// </summary>
        public double ReLoad_Threshold = 50;

        /// <summary>
        /// Нужно ли использовать коэффициент трансформации при отображении границ зоны? true - сопротивления вторичные, false - сопротивления первичные
        /// </summary>
        public bool TransformationRatioChecked;

        /// <summary>
        /// Коэффициент трансформации напряжения для вычисления первичных сопротивлений. Z_первичные = Z_вторичные * смCoefficientResistors_ПЗО
        /// </summary>
        public double ResistorTransformationCoefficient = 1;

        /// <summary>
        /// Построение зоны срабатывания ПЗО 21.
        /// </summary>
        public AreaSeries ZoneXY_Area()
        {
            // Builds the zone polygon in the R–X plane. Thresholds are scaled to primary values
            // first. Only IsActivateDirection and IsActivateOffsetShortCircuit decide which
            // outline is drawn. Every branch ends on its start point, so the outline is closed.
            AreaSeries zoneArea = new AreaSeries();

            double fimaxSensRad = OscMath.Deg2Rad(FimaxSens_Threshold);
            double fi2Rad = OscMath.Deg2Rad(Fi2_Threshold);
            double fi3Rad = OscMath.Deg2Rad(Fi3_Threshold);
            double fi4Rad = OscMath.Deg2Rad(Fi4_Threshold);

            // Ratio stays 1 when TransformationRatioChecked is true (secondary values). Otherwise
            // thresholds are multiplied by ResistorTransformationCoefficient, e.g. 70 * 10 = 700.
            double ratio = 1;
            if (TransformationRatioChecked == false)
            {
                ratio = ResistorTransformationCoefficient;
            }
            double x_Threshold = X_Threshold * ratio;
            double re_Threshold = Re_Threshold * ratio;

           
            //НЕ активировано отрезком с направлением вперед или отстройкой от высоких токов к.з.
            if (IsActivateDirection == false && IsActivateOffsetShortCircuit == false)
            {
                // Parallelogram with top and bottom edges at ±X and side edges through (∓Re, 0),
                // tilted at FimaxSens. With X = Re = 70 and FimaxSens = 70°, 70 / tan 70° ≈ 25.48,
                // giving corners (-44.52, 70), (-95.48, -70), (44.52, -70) and (95.48, 70).
                zoneArea.Points.Add(new DataPoint(-re_Threshold + (x_Threshold / Math.Tan(fimaxSensRad)), x_Threshold));
                zoneArea.Points.Add(new DataPoint(-re_Threshold - (x_Threshold / Math.Tan(fimaxSensRad)), -x_Threshold));
                zoneArea.Points.Add(new DataPoint(+re_Threshold - (x_Threshold / Math.Tan(fimaxSensRad)), -x_Threshold));
                zoneArea.Points.Add(new DataPoint(+re_Threshold + (x_Threshold / Math.Tan(fimaxSensRad)), x_Threshold));
                // Repeats the first corner to close the outline.
                zoneArea.Points.Add(new DataPoint(-re_Threshold + (x_Threshold / Math.Tan(fimaxSensRad)), x_Threshold));

            }
            //Активирован отрезок с направлением вперед, НЕ активировано отрезком для отстройки от протяженных линий с сильным током к.з.
            else if (IsActivateDirection == true && IsActivateOffsetShortCircuit == false)
            {
                // This outline starts and ends at the origin and has no bottom edge. The Fi3 ray
                // bounds it on the left and the Fi2 ray on the right.
                zoneArea.Points.Add(new DataPoint(0, 0));
                // Xdist0 is the R of the top-left corner; Xdist1 is where the Fi3 ray reaches the
                // X threshold. If the ray reaches X to the right of the corner, the vertex lies on
                // the top edge; otherwise the ray meets the left edge first. Defaults: Xdist0 ≈
                // -44.52 and Xdist1 = 70 / tan 105° ≈ -18.76, so the vertex is (-18.76, 70).
                double Xdist0 = -re_Threshold + (x_Threshold / Math.Tan(fimaxSensRad));
                double Xdist1 = x_Threshold / Math.Tan(fi3Rad);
                double xInt = 0;
                double yInt = 0;
                if (Xdist0 < Xdist1)
                {
                    zoneArea.Points.Add(new DataPoint((x_Threshold / Math.Tan(fi3Rad)), x_Threshold));
                }
                else
                {
                    // Intersection of y = x·tan Fi3 with the left edge y = tan FimaxSens·(x + Re).
                    xInt = (-re_Threshold * Math.Tan(fimaxSensRad)) / (Math.Tan(fimaxSensRad) - Math.Tan(fi3Rad));
                    yInt = xInt * Math.Tan(fi3Rad);

                    zoneArea.Points.Add(new DataPoint(xInt, yInt));
                    // The top-left corner is kept only in this case; otherwise the Fi3 ray cuts it
                    // off.
                    zoneArea.Points.Add(new DataPoint((-re_Threshold + (x_Threshold / Math.Tan(fimaxSensRad))), x_Threshold));
                }

                zoneArea.Points.Add(new DataPoint(re_Threshold + (x_Threshold / Math.Tan(fimaxSensRad)), x_Threshold));

                // Intersection of y = x·tan Fi2 with the right edge y = tan FimaxSens·(x − Re).
                // With defaults (Re 70, 70°, −15°), x ≈ 192.3 / 3.015 ≈ 63.78 and y ≈ −17.09.
                double x1Int = (re_Threshold * Math.Tan(fimaxSensRad)) / (Math.Tan(fimaxSensRad) - Math.Tan(fi2Rad));
                double y1Int = x1Int * Math.Tan(fi2Rad);

                zoneArea.Points.Add(new DataPoint(x1Int, y1Int));
                zoneArea.Points.Add(new DataPoint(0, 0));
            }
            //Не активирован, а отрезок для отстройки от протяженных линий с сильным током к.з. активирован
            else if (IsActivateDirection == false && IsActivateOffsetShortCircuit == true)
            {
                // Parallelogram with the top-right corner replaced: the top edge stops at (X / tan
                // FimaxSens, X), then a vertex on the right edge, then the two bottom corners.
                zoneArea.Points.Add(new DataPoint(-re_Threshold + (x_Threshold / Math.Tan(fimaxSensRad)), x_Threshold));
                double xIntersect = x_Threshold / Math.Tan(fimaxSensRad);
                double yIntersect = x_Threshold;
                zoneArea.Points.Add(new DataPoint(xIntersect, yIntersect));
                double xIntersect2 = (-x_Threshold + re_Threshold * (Math.Tan(fi4Rad) - Math.Tan(fimaxSensRad))) / (Math.Tan(fi4Rad) - Math.Tan(fimaxSensRad));
                // Keeps this vertex on the right-edge line, which has slope tan FimaxSens and
                // passes through (Re, 0).
                double yIntersect2 = Math.Tan(fimaxSensRad) * (xIntersect2 - re_Threshold);
                zoneArea.Points.Add(new DataPoint(xIntersect2, yIntersect2));
                zoneArea.Points.Add(new DataPoint(re_Threshold - (x_Threshold / Math.Tan(fimaxSensRad)), -x_Threshold));
                zoneArea.Points.Add(new DataPoint(-re_Threshold - (x_Threshold / Math.Tan(fimaxSensRad)), -x_Threshold));
                zoneArea.Points.Add(new DataPoint(-re_Threshold + (x_Threshold / Math.Tan(fimaxSensRad)), x_Threshold));

            }
            // Активированы и отрезок с направлением вперед и для отстройки от протяженных линий с сильным током к.з.
            else
            {
                // Combines both cases: start at the origin, Fi3 ray on the left, top edge cut at X
                // / tan FimaxSens, the right-edge vertex, then the Fi2 ray back to the origin. The
                // bottom corners are dropped.
                zoneArea.Points.Add(new DataPoint(0, 0));
                double Xdist0 = -re_Threshold + (x_Threshold / Math.Tan(fimaxSensRad));
                double Xdist1 = x_Threshold / Math.Tan(fi3Rad);
                double xInt1 = 0;
                double yInt1 = 0;
                if (Xdist0 < Xdist1)
                {
                    zoneArea.Points.Add(new DataPoint((x_Threshold / Math.Tan(fi3Rad)), x_Threshold));
                }
                else
                {
                    xInt1 = (-re_Threshold * Math.Tan(fimaxSensRad)) / (Math.Tan(fimaxSensRad) - Math.Tan(fi3Rad));
                    yInt1 = xInt1 * Math.Tan(fi3Rad);

                    zoneArea.Points.Add(new DataPoint(xInt1, yInt1));
                    zoneArea.Points.Add(new DataPoint((-re_Threshold + (x_Threshold / Math.Tan(fimaxSensRad))), x_Threshold));
                }

                double Xdist3 = x_Threshold / Math.Tan(fimaxSensRad);
            double Xdist4 = x_Threshold;
            zoneArea.Points.Add(new DataPoint(Xdist3, Xdist4));

            double xIntersect2 = (-x_Threshold + re_Threshold * (Math.Tan(fi4Rad) - Math.Tan(fimaxSensRad))) / (Math.Tan(fi4Rad) - Math.Tan(fimaxSensRad));
            double yIntersect2 = Math.Tan(fimaxSensRad) * (xIntersect2 - re_Threshold);
            zoneArea.Points.Add(new DataPoint(xIntersect2, yIntersect2));

            double x2Int = (re_Threshold * Math.Tan(fimaxSensRad)) / (Math.Tan(fimaxSensRad) - Math.Tan(fi2Rad));
            double y2Int = x2Int * Math.Tan(fi2Rad);

            zoneArea.Points.Add(new DataPoint(x2Int, y2Int));
            zoneArea.Points.Add(new DataPoint(0, 0));
        }


            // Points2 is the area's second boundary. It is the same outline shrunk 1000 times,
            // e.g. (95.48, 70) becomes (0.09548, 0.07).
            for (int i = 0; i < zoneArea.Points.Count; i++)
            {
                zoneArea.Points2.Add(new DataPoint(zoneArea.Points[i].X / 1000, zoneArea.Points[i].Y / 1000));
            }
            zoneArea.Color = OxyColors.Green;
            return zoneArea;
        }


        /// <summary>
        /// Largest distance of any zone vertex from the origin, in the same scaled units as
        /// ZoneXY_Area. With defaults, the (95.48, 70) corner gives about 118.4.
        /// </summary>
        public double Zone_MaxResistance()
        {
            AreaSeries pointsArea = ZoneXY_Area();
            double rMax = 0;
            double r = 0;
            for (int i = 0; i < pointsArea.Points.Count; i++)
            {
                r = Math.Sqrt(pointsArea.Points[i].X * pointsArea.Points[i].X + pointsArea.Points[i].Y * pointsArea.Points[i].Y);
                rMax = Math.Max(rMax, r);
            }
            return rMax;
        }

        /// <summary>
        /// Maps each XY vertex to (|Z| / axisZMax, angle in degrees), so a vertex at |Z| = axisZMax
        /// lands at radius 1.
        /// </summary>
        public AreaSeries ZonePolar_Area(double axisZMax)
        {
            AreaSeries polarArea = ZoneXY_Area();
            double zPointValue, fiPointValue;
            for (int index = 0; index < polarArea.Points.Count; index++)
            {
                // For negative X, Atan returns −90..90, so adding 180 moves the angle into
                // 90..270. For example, (-18.76, 70) gives −75° + 180 = 105° at |Z| ≈ 72.47.
                zPointValue = Math.Sqrt(polarArea.Points[index].X * polarArea.Points[index].X + polarArea.Points[index].Y * polarArea.Points[index].Y);
                // если точка в первой четверти
                if (polarArea.Points[index].X > 0)
                {
                    // переводим в полярную СК
                    fiPointValue = OscMath.Rad2Deg(Math.Atan(polarArea.Points[index].Y / polarArea.Points[index].X));
                }
                // если область уходит по оси X в минус
                else if (polarArea.Points[index].X == 0)
                {
                    // The origin vertices of the directional outlines have X = 0 and get angle 0.
                    fiPointValue = 0;
                }
                // если точка другой четверти
                else
                {
                    // переводим в полярную СК
                    fiPointValue = OscMath.Rad2Deg(Math.Atan(polarArea.Points[index].Y / polarArea.Points[index].X)) + 180;
                }
                // а эта проекция для экрана
                polarArea.Points[index] = new DataPoint(zPointValue / axisZMax, fiPointValue);
            }
            // The polar version has no second boundary, so the XY copy made in ZoneXY_Area is
            // dropped.
            polarArea.Points2.Clear();
            polarArea.Color = OxyColors.Green;
            return polarArea;
        }

        /// <summary>
        /// Load cut-off region in the R–X plane: a wide arc, the vertical line R = ReLoad and the
        /// Fi5 ray. When IsActivateLoadCutOff is false, an empty dashed series is returned.
        /// </summary>
        public AreaSeries LoadZoneXY_Area()
        {
            double ratio = 1;
            if (TransformationRatioChecked == false)
            {
                ratio = ResistorTransformationCoefficient;
            }
            double x_Threshold = X_Threshold * ratio;
            double re_Threshold = Re_Threshold * ratio;
            double reLoad_Threshold = ReLoad_Threshold * ratio;
            //максимальное резистивное значение
            double axisRMax = Math.Max(Math.Max(re_Threshold, x_Threshold), reLoad_Threshold);
            AreaSeries cutOffLineArea = new AreaSeries();

            double fi5Rad = OscMath.Deg2Rad(Fi5_Threshold);
            // если активирована отсечка по нагрузке
            if (IsActivateLoadCutOff)
            {
                // The arc radius is 20 times the largest scaled threshold. Defaults: 20 * 70 =
                // 1400, starting at (989.9, 989.9) for 45°.
                cutOffLineArea.Points.Add(new DataPoint(axisRMax * 20 * Math.Cos(fi5Rad), axisRMax * 20 * Math.Sin(fi5Rad)));
                // Steps down by 1° from Fi5 while the arc point lies right of R = ReLoad. When
                // ReLoad is not negative, this ends before −90°. With defaults the arc runs from
                // 45° to −87°, since cos(−88°)·1400 ≈ 48.9 < 50. The first pass repeats the start
                // point.
                for (double fiCutOffValue = fi5Rad; axisRMax * 20 * Math.Cos(fiCutOffValue) > reLoad_Threshold; fiCutOffValue -= 1 * (Math.PI / 180))
                {
                    cutOffLineArea.Points.Add(new DataPoint(axisRMax * 20 * Math.Cos(fiCutOffValue), axisRMax * 20 * Math.Sin(fiCutOffValue)));
                }
                // Closes the region via (ReLoad, −axisRMax), then rises to where the Fi5 ray
                // crosses R = ReLoad, e.g. (50, 50) at 45°.
                cutOffLineArea.Points.Add(new DataPoint(reLoad_Threshold, -axisRMax));
                cutOffLineArea.Points.Add(new DataPoint(reLoad_Threshold, reLoad_Threshold * Math.Tan(fi5Rad)));
                cutOffLineArea.Points.Add(new DataPoint(axisRMax * 20 * Math.Cos(fi5Rad), axisRMax * 20 * Math.Sin(fi5Rad)));
            }
            for (int i = 0; i < cutOffLineArea.Points.Count; i++)
            {
                // The second boundary is shrunk 10000 times and shifted right by 9·ReLoad, so it
                // collapses near (9·ReLoad, 0). The first default point becomes (450.1, 0.1).
                cutOffLineArea.Points2.Add(new DataPoint(cutOffLineArea.Points[i].X / 10000 + (9 * reLoad_Threshold), cutOffLineArea.Points[i].Y / 10000));
            }
            cutOffLineArea.LineStyle = LineStyle.Dash;
            cutOffLineArea.Color = OxyColors.Red;
            return cutOffLineArea;
        }

        /// <summary>
        /// Polar counterpart drawn on the unit circle. The second coordinate is in degrees, and
        /// ReLoad_Threshold is scaled by the transformation ratio as in LoadZoneXY_Area.
        /// </summary>
        public AreaSeries LoadPolar_Area(double axisZMax)
        {
            // коэффициент масштабирования оси Z ПГС блока полярной диаграммы
            double polarLoadL1 = ReLoad_Threshold * (TransformationRatioChecked ? 1 : ResistorTransformationCoefficient) / axisZMax;
            AreaSeries polarLoadArea = new AreaSeries();
            double fiLoad = Fi5_Threshold;

            // если активирована отсечка по нагрузке
            if (IsActivateLoadCutOff)
            {
                polarLoadArea.Points.Add(new DataPoint(1, fiLoad));
                // Steps in one-degree increments while cos φ exceeds polarLoadL1. With ReLoad 50
                // and axisZMax 100, L1 = 0.5, so the arc runs from 45° down to −59°, and the next
                // point is at atan(−2) ≈ −63.4°.
                for (double fiLoadZone = fiLoad; (1 * Math.Cos(OscMath.Deg2Rad(fiLoadZone))) > polarLoadL1; fiLoadZone--)
                {
                    polarLoadArea.Points.Add(new DataPoint(1, fiLoadZone));
                }
                // точка пересечения горизонтали
                polarLoadArea.Points.Add(new DataPoint(1, OscMath.Rad2Deg(Math.Atan(-1 / polarLoadL1))));
                // точка пересечения границы отсечки R = ReLoad с лучом Fi5
                polarLoadArea.Points.Add(new DataPoint(polarLoadL1 / Math.Cos(OscMath.Deg2Rad(fiLoad)), fiLoad));
                // Repeats the first point to close the outline.
                polarLoadArea.Points.Add(new DataPoint(1, fiLoad));
            }
            polarLoadArea.LineStyle = LineStyle.Dash;
            polarLoadArea.Color = OxyColors.Red;
            return polarLoadArea;
        }

        /// <summary>
        /// Orange polyline whose coordinates are all multiples of step, so its size follows the
        /// thresholds.
        /// </summary>
        public LineSeries EasterEgg_Line()
        {
            LineSeries easterEggLine = new LineSeries();

            double ratio = 1;
            if (TransformationRatioChecked == false)
            {
                ratio = ResistorTransformationCoefficient;
            }
            double x_Threshold = X_Threshold * ratio;
            double re_Threshold = Re_Threshold * ratio;
            double reLoad_Threshold = ReLoad_Threshold * ratio;

            double axisRMin = Math.Min(Math.Min(re_Threshold, x_Threshold), reLoad_Threshold); // диапазон от минимального до максимального резистивного значения
            double axisRMax = Math.Max(Math.Max(re_Threshold, x_Threshold), reLoad_Threshold);

            // Step is a thousandth of the smallest scaled threshold, or a two-thousandth of the
            // largest if the smallest is 0. If every threshold is 0, step and every point are 0.
            double step = axisRMin / 1000;
            if (step == 0)
            {
                step = axisRMax / 2000;
            }

            easterEggLine.Points.Add(new DataPoint(step * 0 + step * 0.10, step * 0 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.05 + step * 0.10, step * 0.10 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.10 + step * 0.10, step * 0.20 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.15 + step * 0.10, step * 0.10 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.05 + step * 0.10, step * 0.10 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.15 + step * 0.10, step * 0.10 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.20 + step * 0.10, step * 0 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.25 + step * 0.10, step * 0 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.25 + step * 0.10, step * 0.20 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.42 + step * 0.10, step * 0.20 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.42 + step * 0.10, step * 0 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.61 + step * 0.10, step * 0 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.61 + step * 0.10, step * 0.03 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.61 + step * 0.10, step * 0 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.48 + step * 0.10, step * 0 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.48 + step * 0.10, step * 0.20 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.61 + step * 0.10, step * 0.20 + step * 0.50));
            easterEggLine.Points.Add(new DataPoint(step * 0.61 + step * 0.10, step * 0.17 + step * 0.50));
            easterEggLine.Color = OxyColors.Orange;
            return easterEggLine;
        }
    }
}
