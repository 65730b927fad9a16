/*
 * Derives a differential current sample by sample as Ix1 − Ix2 and, once enough samples are
 * buffered, its first and second harmonics. Each call advances mIteration and stores the point in
 * mPoints using Ix1's X coordinate. It then passes the buffer, index, window length
 * countPointPeriod and DFT coefficient table to OscMath.CalcFourier. Harmonics are NaN until
 * mIteration reaches countPointPeriod, and again after each wrap, because the buffer is then
 * replaced with a fresh one.
 */
namespace Oscilloscope.Data.CalculatedSignals.Current
{
    using System.Collections.Generic;
    using System.Numerics;

    using static ChartData;

    using OxyPlot;

    using Oscilloscope.Common;
    using Oscilloscope.Data.Properties;

    /// <summary>
    /// DifferentialCurrent formula calculator
    /// </summary>
    public class DifferentialCurrentFormula : CalculatedSignalFormula
    {
        private readonly string[] CorrectNameInputValue = { "Ix1", "Ix2" };

        /// <summary>
        /// When set, keys are looked up as sectionName + "." + key, for example "S1.Ix1"; when null
        /// or empty, plain keys are used.
        /// </summary>
        private readonly string mSectionName;

        private readonly string mFormulaImageLatex;

        private int mCountPointPeriod;
        private int mPointCount;
        /// <summary>
        /// Ring of differential points read by OscMath.CalcFourier. Only slots written since the
        /// last wrap hold data.
        /// </summary>
        private DataPoint[] mPoints;
        private int mIteration = -1;

        private double[, ,] mCoefficientDFT;

        public DifferentialCurrentFormula(int pointCount, int countPointPeriod, double[, ,] coefficientDFT, string sectionName = null)
        {
            mSectionName = sectionName;
            mCountPointPeriod = countPointPeriod;
            mPointCount = pointCount;
            mPoints = new DataPoint[pointCount];
            mCoefficientDFT = coefficientDFT;

            mUnit = Resources.DifferentialCurrentFormulaUnit;
            mFriendlyName = Resources.DifferentialCurrentFormulaFriendlyName;
            mShortName = Resources.DifferentialCurrentFormulaShortName;
            mFormulaImageName = Resources.DifferentialCurrentFormulaImageName;
            mFormulaImageLatex = @"{\mathop I\limits^ \cdot  _{dif}} = {\mathop I\limits^ \cdot  _{x1}} - {\mathop I\limits^ \cdot  _{x2}}";
        }

        /// <summary>
        /// Calculates a formula.
        /// </summary>
        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            // The index advances before the input check, so a rejected call still uses up a slot,
            // which keeps its default value.
            mIteration++;
            if (mIteration >= mPointCount)
            {
                mIteration = 0;
                mPoints = new DataPoint[mPointCount];
            }

            string prefix = mSectionName;
            if (string.IsNullOrEmpty(prefix))
                prefix = string.Empty;
            else
                prefix = prefix + @".";

            if (!IsInputDataCorrect(prefix, values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            else
            {
                mErrorInputValue = false;
            }

            DataPoint dataX1 = values[prefix + "Ix1"].Point;
            DataPoint dataX2 = values[prefix + "Ix2"].Point;
            // Example: Ix1 5 and Ix2 4.5 give 0.5.
            double value = dataX1.Y - dataX2.Y;
            mPoints[mIteration] = new DataPoint(dataX1.X, value);

            Complex harmonic1, harmonic2;
            // Example with countPointPeriod 20: indices 0 to 19 return NaN harmonics, and index 20
            // is the first with computed ones.
            if (mIteration < mCountPointPeriod)
            {
                harmonic1 = new Complex(double.NaN, double.NaN);
                harmonic2 = new Complex(double.NaN, double.NaN);
            }
            else
            {
                harmonic1 = OscMath.CalcFourier(mPoints, mIteration, mCountPointPeriod, 1, mCoefficientDFT);
                harmonic2 = OscMath.CalcFourier(mPoints, mIteration, mCountPointPeriod, 2, mCoefficientDFT);
            }

            return MakeDataPointComplex(0.0, value, harmonic1, harmonic2);
        }
    }
}
