/*
 * Derives the phase B current sample by sample as −(Ia + Ic) and, once enough samples are
 * buffered, its first and second harmonics. Each call advances mIteration and stores the derived
 * point in mPoints using Ia's X coordinate. It then hands the buffer, the index, the window length
 * countPointPeriod and the DFT coefficient table to OscMath.CalcFourier. Harmonics are NaN until
 * mIteration reaches countPointPeriod, and again after each wrap, because the buffer is replaced
 * with a fresh one.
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
    /// CalculatedPhaseBCurrent formula calculator
    /// </summary>
    public class CalculatedPhaseBCurrentFormula : CalculatedSignalFormula
    {
        private readonly string[] CorrectNameInputValue = { "Ia", "Ic" };

        /// <summary>
        /// When set, keys are looked up as sectionName + "." + key, for example "S1.Ia"; when null
        /// or empty, plain keys are used.
        /// </summary>
        private readonly string mSectionName;

        private readonly string mFormulaImageLatex;

        private int mCountPointPeriod;
        private int mPointCount;
        /// <summary>
        /// Ring of derived points fed to OscMath.CalcFourier. Only slots written since the last
        /// wrap hold data.
        /// </summary>
        private DataPoint[] mPoints;
        private int mIteration = -1;

        private double[, ,] mCoefficientDFT;

        public CalculatedPhaseBCurrentFormula(int pointCount, int countPointPeriod, double[, ,] coefficientDFT, string sectionName = null)
        {
            mSectionName = sectionName;
            mCountPointPeriod = countPointPeriod;
            mPointCount = pointCount;
            mPoints = new DataPoint[pointCount];
            mCoefficientDFT = coefficientDFT;

            mUnit = Resources.CalculatedPhaseBCurrentFormulaUnit;
            mFriendlyName = Resources.CalculatedPhaseBCurrentFormulaFriendlyName;
            mShortName = Resources.CalculatedPhaseBCurrentFormulaShortName;
            mFormulaImageName = Resources.CalculatedPhaseBCurrentFormulaImageName;
            mFormulaImageLatex = @"{\mathop I\limits^ \cdot  _b} =  - ({\mathop I\limits^ \cdot  _a} + {\mathop I\limits^ \cdot  _c})";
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

            DataPoint dataA = values[prefix + "Ia"].Point;
            DataPoint dataC = values[prefix + "Ic"].Point;
            // Example: Ia 3 and Ic -1 give Ib -2.
            double value = -(dataA.Y + dataC.Y);
            mPoints[mIteration] = new DataPoint(dataA.X, value);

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
