/*
 * Computes a line voltage as the sample difference of two phase inputs chosen by phase pair, and
 * derives its first and second harmonic phasors. Each call stores the difference in a buffer at a
 * call counter, so calls must come once per point in order; after mPointCount calls the counter
 * wraps and a new buffer is allocated. The phase pair comes from the constructor, or from the
 * PhaseLineVoltageKey input when present.
 */
using System.Collections.Generic;
using OxyPlot;
using System.Numerics;
using System.ComponentModel;
using Oscilloscope.Common;
using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Voltage
{
    public class LineVoltageFormula : CalculatedSignalFormula
    {

        public enum TypeBlock
        {
            [Description("Фазные напряжения")]
            Phases = 1,

            [Description("Сигнал")]
            Signal = 2,
        }

        /// <summary>
        /// Input key whose A1 real part, cast to int, selects the ElectricPhase for this call and
        /// every later one.
        /// </summary>
        public const string PhaseLineVoltageKey = "PhaseLineVoltageKey";

        private readonly string mSectionName;
        private ElectricPhase mPhase;

        private string key_1 = "Ua";
        private string key_2 = "Ub";
        private readonly string mFormulaImageLatex;

        private int mCountPointPeriod;
        private int mPointCount;
        private DataPoint[] mPoints;
        private int mIteration = -1;
        private double[,,] mCoefficientDFT;

        private readonly string[] CorrectNameInputValue = { "Ua", "Ub", "Uc" };

        public LineVoltageFormula(int pointCount, int countPointPeriod, double[,,] coefficientDFT, ElectricPhase phase = ElectricPhase.PHASE_A_B, string sectionName = null)
        {
            mSectionName = sectionName;
            mPhase = phase;

            mCountPointPeriod = countPointPeriod;
            mPointCount = pointCount;
            mPoints = new DataPoint[pointCount];
            mCoefficientDFT = coefficientDFT;
            mUnit = Resources.LineVoltageFormulaUnit;
            mFriendlyName = Resources.LineVoltageFormulaFriendlyName;
            mShortName = Resources.LineVoltageFormulaShortName;
            mFormulaImageName = Resources.LineVoltageFormulalaImageName;
            mFormulaImageLatex = @"{\mathop U\limits^ \cdot  _{mn}} = {\mathop U\limits^ \cdot  _m} - {\mathop U\limits^ \cdot  _n}";
        }

        public override ChartData.DataPointComplex Calculate(Dictionary<string, ChartData.DataPointComplex> values)
        {
            // The counter advances before the input check, so a rejected point still uses up a
            // buffer slot.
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

            if (values.ContainsKey(PhaseLineVoltageKey))
            {
                mPhase = (ElectricPhase)(int)values[PhaseLineVoltageKey].A1.Real;
            }
            // A phase value outside these three cases leaves key_1 and key_2 as the previous call
            // set them.
            switch (mPhase)
            {
                case ElectricPhase.PHASE_A_B:
                    key_1 = "Ua";
                    key_2 = "Ub";
                    break;

                case ElectricPhase.PHASE_B_C:
                    key_1 = "Ub";
                    key_2 = "Uc";
                    break;
                case ElectricPhase.PHASE_C_A:
                    key_1 = "Uc";
                    key_2 = "Ua";
                    break;
            }

            var pointValue1 = values[sectionName + key_1].Point;
            var pointValue2 = values[sectionName + key_2].Point;

            // Example: for PHASE_A_B, an Ua sample of 100 and an Ub sample of -50 give a line
            // sample of 150.
            var lineValue = pointValue1.Y - pointValue2.Y;
            mPoints[mIteration] = new DataPoint(pointValue1.X, lineValue);
            Complex a1;
            Complex a2;
            // The harmonics are NaN until mCountPointPeriod samples are stored; with 20 points per
            // period, indices 0 to 19 give NaN and index 20 is the first passed to
            // OscMath.CalcFourier for harmonics 1 and 2.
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

            return MakeDataPointComplex(0, lineValue, a1, a2);
        }
    }
}
