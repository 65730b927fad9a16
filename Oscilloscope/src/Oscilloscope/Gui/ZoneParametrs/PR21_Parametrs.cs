/*
 * Holds the settings of one zone and turns them into OxyPlot series for drawing. ZoneXY_Area
 * builds the zone outline in the X–Y plane from the reach values and angles, and picks one of four
 * shapes from the direction and offset flags. Zone_MaxResistance and ZonePolar_Area each rebuild
 * that outline and derive from it either the largest vertex distance or a polar copy.
 * LoadZoneXY_Area and LoadPolar_Area build a separate cutoff area in the same two coordinate
 * systems, and EasterEgg_Line returns a small fixed polyline sized from the reach values. Nothing
 * is cached, so every call reads the public fields as they are at that moment.
 */
using System;
using System.Runtime.CompilerServices;
using OxyPlot;
using OxyPlot.Series;

namespace Oscilloscope.Gui.ZoneParametrs
{
    public class PR21_Parametrs
    {
        /// <summary>
        /// X_Threshold is the height of the outline's top and bottom edges (at +X and −X).
        /// Re_Threshold is the distance from the origin at which the two slanted sides cross the
        /// horizontal axis. Both are multiplied by the scale k before use.
        /// </summary>
        public double X_Threshold = 70;
        public double Re_Threshold = 70;
        /// <summary>
        /// Angle of the slanted sides, in degrees, converted to radians before use; every shape
        /// places its corners by X / tan of this angle.
        /// </summary>
        public double FimaxSens_Threshold = 70;
        public bool IsVisibleForVectorChart = false;
        public bool IsVisibleForComplexChart = false;
        public bool IsActivateDirection = false;
        /// <summary>
        /// Fi2 and Fi3 are the angles, in degrees, of the rays from the origin that clip the right
        /// and left sides when direction is active.
        /// </summary>
        public double Fi2_Threshold = -15;
        public double Fi3_Threshold = 105;
        public bool IsActivateOffsetShortCircuit;
        /// <summary>
        /// Fi4 sets, in degrees, the slope of the edge that replaces the top-right corner when the
        /// offset flag is set.
        /// </summary>
        public double Fi4_Threshold = -15;
        public bool IsActivateLoadCutOff = false;
        /// <summary>
        /// Fi5 and ReLoad_Threshold shape the cutoff area: an arc running downward from angle Fi5
        /// and a vertical edge at ReLoad.
        /// </summary>
        public double Fi5_Threshold = 45;
        public double ReLoad_Threshold = 50;
        /// <summary>
        /// When this flag is false, every builder multiplies the thresholds by
        /// ResistorTransformationCoefficient; when it is true, the scale is 1.
        /// </summary>
        public bool TransformationRatioChecked = false;
        public double ResistorTransformationCoefficient = 1;
        public AreaSeries ZoneXY_Area()
        {
            AreaSeries zone = new AreaSeries();

            double alfa = (FimaxSens_Threshold / 180) * Math.PI;
            double alfa2 = (Fi2_Threshold / 180) * Math.PI;
            double alfa3 = (Fi3_Threshold / 180) * Math.PI;
            double alfa4 = (Fi4_Threshold / 180) * Math.PI;

            // Example: with the flag false and a coefficient of 2, an X_Threshold of 70 is drawn
            // at 140.
            double k = 1;
            if (TransformationRatioChecked == false)
            {
                k = ResistorTransformationCoefficient;
            }
            double X = X_Threshold * k;
            double Re = Re_Threshold * k;

            // Plain parallelogram, closed by repeating its first corner. With X = Re = 70 and
            // FimaxSens = 70°, X / tan ≈ 25.48, giving the corners (−44.52, 70), (−95.48, −70),
            // (44.52, −70) and (95.48, 70).
            if ((IsActivateDirection == false) && (IsActivateOffsetShortCircuit == false))
            {
                zone.Points.Add(new DataPoint((-Re + X / Math.Tan(alfa)), (X)));
                zone.Points.Add(new DataPoint((-Re - X / Math.Tan(alfa)), (-X)));
                zone.Points.Add(new DataPoint((Re - X / Math.Tan(alfa)), (-X)));
                zone.Points.Add(new DataPoint((Re + X / Math.Tan(alfa)), (X)));
                zone.Points.Add(new DataPoint((-Re + X / Math.Tan(alfa)), (X)));
            }
            else if ((IsActivateDirection == true) && (IsActivateOffsetShortCircuit == false))
            {
                // Directional shape: it starts and ends at the origin, so the area is the part of
                // the parallelogram between the Fi3 and Fi2 rays.
                zone.Points.Add(new DataPoint((0), (0)));
                double tmp1 = (-Re + X / Math.Tan(alfa));
                double tmp2 = (X / Math.Tan(alfa3));
                double tmp3 = 0;
                double tmp4 = 0;
                // This test checks whether the Fi3 ray reaches the top edge inside the left side.
                // With the defaults, X / tan(105°) ≈ −18.76 lies right of −44.52, so the single
                // vertex (−18.76, 70) is used. Otherwise the ray meets the left side first, and
                // the top-left corner is added after that meeting point.
                if (tmp1 < tmp2)
                {
                    zone.Points.Add(new DataPoint((X / Math.Tan(alfa3)), (X)));
                }
                else
                {
                    // Solves x·tan(alfa3) = tan(alfa)·(x + Re), which is where the Fi3 ray meets
                    // the left side y = tan(alfa)(x + Re).
                    tmp3 = (-Re * Math.Tan(alfa)) / (Math.Tan(alfa) - Math.Tan(alfa3));
                    tmp4 = tmp3 * Math.Tan(alfa3);
                    zone.Points.Add(new DataPoint((tmp3), (tmp4)));
                    zone.Points.Add(new DataPoint((-Re + X / Math.Tan(alfa)), (X)));
                }
                zone.Points.Add(new DataPoint((Re + X / Math.Tan(alfa)), (X)));

                // Solves x·tan(alfa2) = tan(alfa)·(x − Re), which is where the Fi2 ray meets the
                // right side. With the defaults A ≈ 63.78 and C ≈ −17.09.
                double A = (Re * Math.Tan(alfa)) / (Math.Tan(alfa) - Math.Tan(alfa2));
                double C = A * Math.Tan(alfa2);
                zone.Points.Add(new DataPoint((A), (C)));
                zone.Points.Add(new DataPoint((0), (0)));
            }
            else if ((IsActivateDirection == false) && (IsActivateOffsetShortCircuit == true))
            {
                zone.Points.Add(new DataPoint((-Re + X / Math.Tan(alfa)), (X)));
                // (H, I) is the point on the top edge directly above the point where the sides'
                // midline passes height X. From here the outline cuts across to (B, D) instead of
                // running to the top-right corner.
                double H = X / Math.Tan(alfa);
                double I = X;
                zone.Points.Add(new DataPoint((H), (I)));
                // (B, D) lies on the right side y = tan(alfa)(x − Re) and also on the line of
                // slope tan(alfa4) through (Re, X). With the defaults B ≈ 93.22 and D ≈ 63.79.
                double B = (-X + Re * (Math.Tan(alfa4) - Math.Tan(alfa))) / (Math.Tan(alfa4) - Math.Tan(alfa));
                double D = Math.Tan(alfa) * (B - Re);
                zone.Points.Add(new DataPoint((B), (D)));
                zone.Points.Add(new DataPoint((Re - X / Math.Tan(alfa)), (-X)));
                zone.Points.Add(new DataPoint((-Re - X / Math.Tan(alfa)), (-X)));
                zone.Points.Add(new DataPoint((-Re + X / Math.Tan(alfa)), (X)));
            }
            else
            {
                // Both flags set: the directional left part and the Fi2 clip, combined with the
                // offset cut between (H, X) and (B, D) on the upper right.
                zone.Points.Add(new DataPoint((0), (0)));
                double tmp1 = (-Re + X / Math.Tan(alfa));
                double tmp2 = (X / Math.Tan(alfa3));
                double tmp3 = 0;
                double tmp4 = 0;
                if (tmp1 < tmp2)
                {
                    zone.Points.Add(new DataPoint((X / Math.Tan(alfa3)), (X)));
                }
                else
                {
                    tmp3 = (-Re * Math.Tan(alfa)) / (Math.Tan(alfa) - Math.Tan(alfa3));
                    tmp4 = tmp3 * Math.Tan(alfa3);
                    zone.Points.Add(new DataPoint((tmp3), (tmp4)));
                    zone.Points.Add(new DataPoint((-Re + X / Math.Tan(alfa)), (X)));
                }
                double H = X / Math.Tan(alfa);
                double I = X;
                zone.Points.Add(new DataPoint((H), (I)));
                double B = (-X + Re * (Math.Tan(alfa4) - Math.Tan(alfa))) / (Math.Tan(alfa4) - Math.Tan(alfa));
                double D = Math.Tan(alfa) * (B - Re);
                zone.Points.Add(new DataPoint((B), (D)));

                double A = (Re * Math.Tan(alfa)) / (Math.Tan(alfa) - Math.Tan(alfa2));
                double C = A * Math.Tan(alfa2);
                zone.Points.Add(new DataPoint((A), (C)));
                zone.Points.Add(new DataPoint((0), (0)));
            }

            // Points2 receives the same outline shrunk 1000 times toward the origin, so the fill
            // runs between the outline and a near-point copy of it.
            for (int i = 0; i < zone.Points.Count; i++)
            {
                zone.Points2.Add(new DataPoint((zone.Points[i].X / 1000), (zone.Points[i].Y / 1000)));
            }
            zone.Color = OxyColors.Green;

            return zone;
        }
        /// <summary>
        /// Rebuilds the outline and returns the largest vertex distance from the origin. Because
        /// tmp starts at 0, the result is never negative.
        /// </summary>
        public double Zone_MaxResistance()
        {
            AreaSeries zone = ZoneXY_Area();
            double tmp = 0;
            for (int i = 0; i < zone.Points.Count; i++)
            {
                tmp = Math.Max(tmp,
                       Math.Sqrt(
                       zone.Points[i].X * zone.Points[i].X +
                       zone.Points[i].Y * zone.Points[i].Y)
                       );
            }
            return tmp;
        }
        /// <summary>
        /// Polar copy of the outline: each vertex becomes (distance / axisZMax, angle in degrees),
        /// so a distance equal to axisZMax lands on radius 1.
        /// </summary>
        public AreaSeries ZonePolar_Area(double axisZMax)
        {
            AreaSeries zone = ZoneXY_Area();
            for (int i = 0; i < zone.Points.Count; i++)
            {
                double resistance = Math.Sqrt(zone.Points[i].X * zone.Points[i].X + zone.Points[i].Y * zone.Points[i].Y);
                double angle;
                // Atan alone only covers −90°..90°, so points with negative X get 180° added. For
                // example, (−18.76, 70) gives −75° + 180° = 105°. Points with X exactly 0,
                // including the origin, get angle 0.
                if (zone.Points[i].X > 0)
                {
                    angle = Math.Atan(zone.Points[i].Y / zone.Points[i].X) * 180 / Math.PI;
                }
                else if (zone.Points[i].X == 0)
                {
                    angle = 0;
                }
                else
                {
                    angle = Math.Atan(zone.Points[i].Y / zone.Points[i].X) * 180 / Math.PI + 180;
                }

                
                zone.Points[i] = new DataPoint(resistance / axisZMax, angle);
            }
            // Cleared so the polar fill uses the converted outline alone, not the shrunk XY copy.
            zone.Points2.Clear();

            zone.Color = OxyColors.Green;

            return zone;
        }

        /// <summary>
        /// Cutoff area in the X–Y plane; it stays empty unless IsActivateLoadCutOff is set.
        /// </summary>
        public AreaSeries LoadZoneXY_Area()
        {
            double k = 1;
            if (TransformationRatioChecked == false)
            {
                k = ResistorTransformationCoefficient;
            }
            double X = X_Threshold * k;
            double Re = Re_Threshold * k;
            double ReLoad = ReLoad_Threshold * k;

            // The arc radius is 20 times the largest of the three scaled reaches, which keeps it
            // far outside the zone.
            double tmp = Math.Max(Math.Max(Re, X), ReLoad);

            AreaSeries zoneLoadOut = new AreaSeries();
            double alfa5 = (Fi5_Threshold / 180) * Math.PI;
            if (IsActivateLoadCutOff == true)
            {
                zoneLoadOut.Points.Add(new DataPoint((20 * tmp * Math.Cos(alfa5)), (20 * tmp * Math.Sin(alfa5))));
                // Steps the angle down 1° at a time while the arc stays right of ReLoad. With the
                // defaults (tmp 70, radius 1400, Fi5 45°), the arc runs from 45° to −87°; at −88°
                // the X coordinate is about 48.9, which is not above 50.
                for (double i = alfa5; ((20 * tmp * Math.Cos(i)) > ReLoad); i = i - Math.PI / 180)
                {
                    zoneLoadOut.Points.Add(new DataPoint((20 * tmp * Math.Cos(i)), (20 * tmp * Math.Sin(i))));
                }
                // The outline closes along the vertical edge x = ReLoad: from the bottom at −tmp
                // up to where the Fi5 ray crosses it, then back to the arc start.
                zoneLoadOut.Points.Add(new DataPoint((ReLoad), (-tmp)));
                zoneLoadOut.Points.Add(new DataPoint((ReLoad), (ReLoad * Math.Tan(alfa5))));

                zoneLoadOut.Points.Add(new DataPoint((20 * tmp * Math.Cos(alfa5)), (20 * tmp * Math.Sin(alfa5))));

                

            }
            for (int i = 0; i < zoneLoadOut.Points.Count; i++)
            {
                // The second boundary is the outline shrunk 10000 times and shifted right by
                // 9·ReLoad.
                zoneLoadOut.Points2.Add(new DataPoint((zoneLoadOut.Points[i].X) / 10000 + 9 * ReLoad,
                                                     (zoneLoadOut.Points[i].Y) / 10000));
            }
            zoneLoadOut.LineStyle = LineStyle.Dot;
            zoneLoadOut.Color = OxyColors.Red;

            return zoneLoadOut;
        }

        /// <summary>
        /// Polar version of the cutoff area. ReLoad, scaled as in LoadZoneXY_Area, is divided by
        /// axisZMax, so radius 1 is the axis edge and the arc runs along it.
        /// </summary>
        public AreaSeries LoadPolar_Area(double axisZMax)
        {
            // The XY scale k is written inline here.
            double ReLoad = ReLoad_Threshold * (TransformationRatioChecked ? 1 : ResistorTransformationCoefficient) / axisZMax;

            AreaSeries zoneLoadOut = new AreaSeries();
            // Angle stays in degrees because polar points take their angle in degrees.
            double alfa5 = Fi5_Threshold;
            if (IsActivateLoadCutOff == true)
            {
                zoneLoadOut.Points.Add(new DataPoint((1), (alfa5)));
                // With ReLoad 0.5 and Fi5 45°, the unit arc runs from 45° down to −59°. The loop
                // stops at −60°, where cos equals 0.5. If ReLoad is 1 or more, the loop adds
                // nothing.
                for (double i = alfa5; ((1 * Math.Cos((i / 180) * Math.PI)) > ReLoad); i = i - 1)
                {
                    zoneLoadOut.Points.Add(new DataPoint((1), (i)));
                }
                // This vertex takes its angle from the point (ReLoad, −1) but sits at radius 1.
                zoneLoadOut.Points.Add(new DataPoint((1), (Math.Atan(-1 / ReLoad) * 180 / Math.PI)));
                // The point where the Fi5 ray meets the vertical line x = ReLoad, at radius ReLoad
                // / cos(Fi5).
                zoneLoadOut.Points.Add(new DataPoint((ReLoad / Math.Cos((alfa5 / 180) * Math.PI)), (alfa5)));
                zoneLoadOut.Points.Add(new DataPoint((1), (Fi5_Threshold)));
            }
            zoneLoadOut.LineStyle = LineStyle.Dot;
            zoneLoadOut.Color = OxyColors.Red;

            return zoneLoadOut;
        }
        /// <summary>
        /// Returns a fixed orange polyline whose coordinates are all multiples of the unit hP.
        /// </summary>
        public LineSeries EasterEgg_Line()
        {
            LineSeries EE_Line = new LineSeries();
            
            double k = 1;
            if (TransformationRatioChecked == false)
            {
                k = ResistorTransformationCoefficient;
            }
            double X = X_Threshold * k;
            double Re = Re_Threshold * k;
            double ReLoad = ReLoad_Threshold * k;

            double tmp = Math.Min(Math.Min(Re, X), ReLoad);
            double tmp2 = Math.Max(Math.Max(Re, X), ReLoad);


            // hP is the smallest scaled reach divided by 1000. If that is zero, hP falls back to
            // half the largest reach divided by 1000. If all three reaches are zero, every point
            // collapses onto the origin.
            double hP = tmp / 1000;
            if (hP == 0)
            {
                hP = tmp2 / 2000;

            }
            // Every point is offset by 0.1·hP in X and 0.5·hP in Y.
            EE_Line.Points.Add(new DataPoint(hP * 0 + hP * 0.1, hP * 0 + hP * 0.5));
            EE_Line.Points.Add(new DataPoint(hP * 0.05 + hP * 0.1, hP * 0.1 + hP * 0.5));

            EE_Line.Points.Add(new DataPoint(hP * 0.1 + hP * 0.1, hP * 0.2 + hP * 0.5));

            EE_Line.Points.Add(new DataPoint(hP * 0.15 + hP * 0.1, hP * 0.1 + hP * 0.5));

            EE_Line.Points.Add(new DataPoint(hP * 0.05 + hP * 0.1, hP * 0.1 + hP * 0.5));

            EE_Line.Points.Add(new DataPoint(hP * 0.15 + hP * 0.1, hP * 0.1 + hP * 0.5));

            EE_Line.Points.Add(new DataPoint(hP * 0.2 + hP * 0.1, hP * 0 + hP * 0.5));

            EE_Line.Points.Add(new DataPoint(hP * 0.25 + hP * 0.1, hP * 0 + hP * 0.5));

            EE_Line.Points.Add(new DataPoint(hP * 0.25 + hP * 0.1, hP * 0.2 + hP * 0.5));

            EE_Line.Points.Add(new DataPoint(hP * 0.42 + hP * 0.1, hP * 0.2 + hP * 0.5));
            EE_Line.Points.Add(new DataPoint(hP * 0.42 + hP * 0.1, hP * 0 + hP * 0.5));

            EE_Line.Points.Add(new DataPoint(hP * 0.61 + hP * 0.1, hP * 0 + hP * 0.5));
            EE_Line.Points.Add(new DataPoint(hP * 0.61 + hP * 0.1, hP * 0.03 + hP * 0.5));
            EE_Line.Points.Add(new DataPoint(hP * 0.61 + hP * 0.1, hP * 0 + hP * 0.5));
            EE_Line.Points.Add(new DataPoint(hP * 0.48 + hP * 0.1, hP * 0 + hP * 0.5));
            EE_Line.Points.Add(new DataPoint(hP * 0.48 + hP * 0.1, hP * 0.2 + hP * 0.5));

            EE_Line.Points.Add(new DataPoint(hP * 0.61 + hP * 0.1, hP * 0.2 + hP * 0.5));
            EE_Line.Points.Add(new DataPoint(hP * 0.61 + hP * 0.1, hP * 0.17 + hP * 0.5));
                        
            EE_Line.Color = OxyColors.Orange;
            

            return EE_Line;
        }
    }
}
