/*
 * Sums the three phase samples at each point into 3U0 and derives its first and second harmonic
 * phasors. Like the line-voltage formula, it buffers each sum at a call counter, so calls must
 * come once per point in order; the counter wraps and a new buffer is allocated after mPointCount
 * calls.
 */
using System.Collections.Generic;
using OxyPlot;
using System.Numerics;
using Oscilloscope.Common;
using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Voltage
{
    public class ThreeZeroSequenceVoltageFormula : CalculatedSignalFormula
    {

        
        private readonly string mSectionName;
        private readonly string mFormulaImageLatex;
        private int mCountPointPeriod;
        private int mPointCount;
        private DataPoint[] mPoints;
        private int mIteration = -1;
        private double[,,] mCoefficientDFT;
        private readonly string[] CorrectNameInputValue = { "Ua", "Ub", "Uc" };

        public ThreeZeroSequenceVoltageFormula(int pointCount, int countPointPeriod, double[,,] coefficientDFT, string sectionName = null)
        {
            mSectionName = sectionName;
            mCountPointPeriod = countPointPeriod;
            mPointCount = pointCount;
            // Holds one computed sample per point; the Fourier step reads it.
            mPoints = new DataPoint[pointCount];
            mCoefficientDFT = coefficientDFT;
            mUnit = Resources.ThreeZeroSequenceVoltageFormulaUnit;
            mFriendlyName = Resources.ThreeZeroSequenceVoltageFormulaFriendlyName;
            mShortName = Resources.ThreeZeroSequenceVoltageFormulaShortName;
            mFormulaImageName = Resources.ThreeZeroSequenceVoltageFormulaImageName;
            mFormulaImageLatex = @"3{\mathop U\limits^ \cdot  _0} = {\mathop U\limits^ \cdot  _a} + {\mathop U\limits^ \cdot  _b} + {\mathop U\limits^ \cdot  _c}";
        }



        public override ChartData.DataPointComplex Calculate(Dictionary<string, ChartData.DataPointComplex> values)
        {
            // The counter advances before the input check, so it stays equal to the call index
            // even when a point is rejected.
            mIteration++;
            if (mIteration >= mPointCount)
            {
                mIteration = 0;
                mPoints = new DataPoint[mPointCount];
            }

            var sectionName = mSectionName;
            if (string.IsNullOrEmpty(sectionName))
            {
                sectionName = string.Empty;
            }
            else
            {
                sectionName += ".";
            }

            if (!IsInputDataCorrect(sectionName, values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            mErrorInputValue = false;

            var pointValue1 = values[sectionName + "Ua"].Point;
            var pointValue2 = values[sectionName + "Ub"].Point;
            var pointValue3 = values[sectionName + "Uc"].Point;

            // Instantaneous samples are added without dividing by 3: for example 10, -5 and -5
            // give 0, while 100, 0 and 0 give 100.
            var valueZeroSequence = pointValue1.Y + pointValue2.Y + pointValue3.Y;
            mPoints[mIteration] = new DataPoint(pointValue1.X, valueZeroSequence);
            Complex a1;
            Complex a2;
            // The harmonics are NaN until mCountPointPeriod samples are buffered. From that index
            // on, OscMath.CalcFourier receives the buffer, the current index, the period length,
            // harmonic 1 or 2, and the DFT coefficient table.
            if (mIteration < mCountPointPeriod)
            {
                a1 = new Complex(double.NaN, double.NaN);
                a2 = new Complex(double.NaN, double.NaN);
            }
            else
            {
                a1 = OscMath.CalcFourier(mPoints, mIteration, mCountPointPeriod, 1, mCoefficientDFT);
                a2 = OscMath.CalcFourier(mPoints, mIteration, mCountPointPeriod, 2, mCoefficientDFT);
            }

            return MakeDataPointComplex(0, valueZeroSequence, a1, a2);
        }
    }
}
