using System;
using System.Numerics;
using OxyPlot;

namespace Oscilloscope.Common
{
    public static class OscMath
    {
        public const double SQRT2 = 1.4142135623730951;

        /// <summary>
        /// DFT table [harmonic − 1, k, 0 = cos / 1 = sin] of 2πhk/N for harmonics 1 and 2, k the
        /// position in the one-period window.
        /// </summary>
        public static double[,,] CreateCoefficientDFT(int countPointPeriod)
        {
            var table = new double[2, countPointPeriod, 2];
            for (int h = 1; h <= 2; h++)
                for (int k = 0; k < countPointPeriod; k++)
                {
                    double a = 2 * Math.PI * h * k / countPointPeriod;
                    table[h - 1, k, 0] = Math.Cos(a);
                    table[h - 1, k, 1] = Math.Sin(a);
                }
            return table;
        }

        /// <summary>
        /// Phasor of the harmonic over the period ending at index, NaN while the window is not full.
        /// Its magnitude is the RMS value (FABTReport compares peak / SQRT2 with A1.Magnitude, and
        /// ComplexToInstantaneous multiplies by SQRT2); its angle is the phase at the window start.
        /// </summary>
        public static Complex CalcFourier(DataPoint[] points, int index, int countPointPeriod, int harmonic, double[,,] coefficientDFT)
        {
            if (coefficientDFT == null || countPointPeriod <= 0 || index < countPointPeriod - 1)
                return new Complex(double.NaN, double.NaN);
            double re = 0, im = 0;
            int start = index - countPointPeriod + 1;
            for (int k = 0; k < countPointPeriod; k++)
            {
                double y = points[start + k].Y;
                re += y * coefficientDFT[harmonic - 1, k, 0];
                im -= y * coefficientDFT[harmonic - 1, k, 1];
            }
            return new Complex(re, im) * (SQRT2 / countPointPeriod);
        }

        public static double Rad2Deg(double rad) => rad * 180 / Math.PI;

        public static double Deg2Rad(double deg) => deg * Math.PI / 180;

        /// <summary>
        /// Wraps an angle in radians into (−π, π].
        /// </summary>
        public static double Rad2rangePi_Pi(double rad)
        {
            double r = Math.IEEERemainder(rad, 2 * Math.PI);
            return r <= -Math.PI ? r + 2 * Math.PI : r;
        }

        /// <summary>
        /// Angle of a relative to b in radians, wrapped into (−π, π] when rangePi_Pi is set.
        /// </summary>
        public static double CalcVectorAngle(Complex a, Complex b, bool rangePi_Pi)
        {
            double angle = a.Phase - b.Phase;
            return rangePi_Pi ? Rad2rangePi_Pi(angle) : angle;
        }

        /// <summary>
        /// The displayed value of a phasor: its (RMS) magnitude.
        /// </summary>
        public static double ComplexToValue(Complex c) => c.Magnitude;

        /// <summary>
        /// The instantaneous value an RMS phasor stands for at its reference moment.
        /// </summary>
        public static double ComplexToInstantaneous(Complex c) => c.Real * SQRT2;

        /// <summary>
        /// Index of the point nearest to x in points ordered by X; −1 for no points.
        /// </summary>
        public static int GetClosestPointIndex(DataPoint[] points, double x)
        {
            if (points == null || points.Length == 0)
                return -1;
            int lo = 0, hi = points.Length - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (points[mid].X <= x)
                    lo = mid;
                else
                    hi = mid;
            }
            return Math.Abs(points[hi].X - x) < Math.Abs(points[lo].X - x) ? hi : lo;
        }
    }
}
