/*
 * Gives, for each point, the angle in degrees of the change in positive-sequence voltage magnitude
 * since the previous call. A call counter and the previous magnitude are kept in fields, so calls
 * must come once per point in order; both reset after mPointCount calls.
 */
using System;
using System.Collections.Generic;
using Oscilloscope.Common;
using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Voltage
{
    public class AnglePositiveSequenceVoltageDerivativeFormula : CalculatedSignalFormula
    {
        private readonly string mSectionName;
        private readonly int mPointCount;
        private readonly int mCountPointPeriod;
        private readonly double mFrequency;
        private double mPointMemory;
        private int xLimitIndex = -1;

        private readonly string mFormulaImageLatex;

        private readonly string[] CorrectNameInputValue = { "Ua", "Ub", "Uc" };

        public AnglePositiveSequenceVoltageDerivativeFormula(int pointCount, int countPointPeriod, double frequency, string sectionName = null, bool conjugate = false)
        {
            mSectionName = sectionName;
            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;
            mPointCount = pointCount;
            mCountPointPeriod = countPointPeriod;
            mFrequency = frequency;
            mUnit = Resources.AnglePositiveSequenceVoltageDerivativeFormulaUnit;
            mFriendlyName = Resources.AnglePositiveSequenceVoltageDerivativeFormulaFriendlyName;
            mShortName = Resources.AnglePositiveSequenceVoltageDerivativeFormulaShortName;
            mFormulaImageName = Resources.AnglePositiveSequenceVoltageDerivativeFormulaImageName;
            mFormulaImageLatex = @"\varphi \frac{{d{U_1}}}{{dt}} = arctg(\frac{{{U_{1,n + 1}} - {U_{1,n}}}}{{{t_{n + 1}} - {t_n}}})";
        }

        public override ChartData.DataPointComplex Calculate(Dictionary<string, ChartData.DataPointComplex> values)
        {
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

            // The counter advances only after the input check passes; when it reaches mPointCount
            // it wraps to 0 and the stored magnitude is cleared, so each pass over the points
            // starts fresh.
            xLimitIndex++;
            if (xLimitIndex >= mPointCount)
            {
                xLimitIndex = 0;
                mPointMemory = 0.0;
            }


            var u1Mag = new PositiveSequenceVoltageFormula(mSectionName, false).Calculate(values).A1.Magnitude;

            var ut = 0.0;
            // The result stays 0 degrees until the counter exceeds mCountPointPeriod. Example: 20
            // points per period at 50 Hz give the factor 20*50/1000 = 1, so a magnitude step of
            // 0.5 gives atan(0.5) ≈ 26.57 degrees.
            if (xLimitIndex > mCountPointPeriod)
            {

                ut = (u1Mag - mPointMemory) * mCountPointPeriod * mFrequency / 1000;
            }

            // Stored on every accepted call, including the early ones, so the first computed slope
            // uses the previous point's magnitude.
            mPointMemory = u1Mag;

            return MakeDataPointComplex(0, OscMath.Rad2Deg(Math.Atan(ut)));

        }


    }
}
