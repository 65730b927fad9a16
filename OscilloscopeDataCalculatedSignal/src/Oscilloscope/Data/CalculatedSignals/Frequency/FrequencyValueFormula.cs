/*
 * Estimates frequency from how far the A1 phase of the X input turns between consecutive accepted
 * calls, scaled by the sample rate countPointPeriod·frequency over 2π. mPointMemory carries the
 * previous phase and is reset to 0 each time the index wraps after pointCount calls. Until the
 * index exceeds countPointPeriod, the nominal frequency is returned instead.
 */
namespace Oscilloscope.Data.CalculatedSignals.Frequency
{
    using System;
    using System.Collections.Generic;

    using static ChartData;

    using Oscilloscope.Common;
    using Oscilloscope.Data.Properties;

    /// <summary>
    /// Frequency formula calculator
    /// </summary>
    public class FrequencyValueFormula : CalculatedSignalFormula
    {
        /// <summary>
        /// Only XKey is required, read without a section prefix.
        /// </summary>
        private readonly string[] CorrectNameInputValue = { XKey };

        private readonly int mPointCount;
        private readonly int mCountPointPeriod;
        private readonly double mFrequency;

        /// <summary>
        /// A1 phase from the previous accepted call; it is 0.0 at the start and after each wrap.
        /// </summary>
        private double mPointMemory;
        private int xLimitIndex = -1;

        private readonly string mFormulaImageLatex;

        public FrequencyValueFormula(int pointCount, int countPointPeriod, double frequency)
        {
            mPointCount = pointCount;
            mCountPointPeriod = countPointPeriod;
            mFrequency = frequency;

            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;

            mUnit = Resources.FrequencyValueFormulaUnit;
            mFriendlyName = Resources.FrequencyValueFormulaFriendlyName;
            mShortName = Resources.FrequencyValueFormulaShortName;
            mFormulaImageName = Resources.FrequencyValueFormulaImageName;
            mFormulaImageLatex = "f = \\frac{{\\varphi ({X_{n + 1}}) - \\varphi ({X_n})}}{{{{360}^^\\circ } \\cdot ({t_{n + 1}} - {t_n})}}";
        }

        /// <summary>
        /// Calculates a formula.
        /// </summary>
        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            if (!IsInputDataCorrect(string.Empty, values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            else
            {
                mErrorInputValue = false;
            }

            // The index counts only calls that passed the input check.
            xLimitIndex++;
            if (xLimitIndex >= mPointCount)
            {
                xLimitIndex = 0;
                mPointMemory = 0.0;
            }

            double angle = values[XKey].A1.Phase - mPointMemory;
            // The phase step goes through OscMath.Rad2rangePi_Pi before scaling.
            angle = OscMath.Rad2rangePi_Pi(angle);
            double frequency = 0;
            if (xLimitIndex > mCountPointPeriod)
            {
                // A phase advancing 2π/countPointPeriod per call gives the nominal value. Example:
                // with 20 and 50, 0.314 rad·20·50/6.283 ≈ 50. A phasor that does not turn gives 0.
                frequency = angle * mCountPointPeriod * mFrequency / (2 * Math.PI);
            }
            else
            {
                frequency = mFrequency;
            }

            // The phase is stored after use, so the next call takes its difference against this
            // one.
            mPointMemory = values[XKey].A1.Phase;

            return MakeDataPointComplex(0.0, frequency);
        }
    }
}
