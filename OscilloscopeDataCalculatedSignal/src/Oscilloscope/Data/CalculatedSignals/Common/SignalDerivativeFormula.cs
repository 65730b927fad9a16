/*
 * Differentiates a chosen quantity of the X input over time. Each accepted call subtracts the
 * value from the previous call, kept in mPointMemory, and multiplies by the sample rate
 * countPointPeriod·frequency. The UseValueKey input selects the instantaneous Y value, the A1
 * magnitude or the A1 phase. Output stays 0 until the index exceeds countPointPeriod in each pass
 * over pointCount samples, because the memory starts at 0 and is cleared at each wrap.
 */
namespace Oscilloscope.Data.CalculatedSignals.Common
{
    using static ChartData;

    using Oscilloscope.Data.Properties;

    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Derivative signal
    /// </summary>
    public class SignalDerivativeFormula : CalculatedSignalFormula
    {
        /// <summary>
        /// Both keys are read without a section prefix.
        /// </summary>
        private readonly string[] CorrectNameInputValue = { UseValueKey, XKey };

        private readonly int mPointCount;
        private readonly int mCountPointPeriod;
        private readonly double mFrequency;

        /// <summary>
        /// The quantity selected on the previous accepted call; it is 0.0 at the start and after
        /// each wrap.
        /// </summary>
        private double mPointMemory;
        private int xLimitIndex = -1;

        private readonly string mFormulaImageLatex;

        public SignalDerivativeFormula(int pointCount, int countPointPeriod, double frequency)
        {
            mPointCount = pointCount;
            mCountPointPeriod = countPointPeriod;
            mFrequency = frequency;

            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;

            mUnit = Resources.SignalDerivativeFormulaUnit;
            mFriendlyName = Resources.SignalDerivativeFormulaFriendlyName;
            mShortName = Resources.SignalDerivativeFormulaShortName;
            mFormulaImageName = Resources.SignalDerivativeFormulaImageName;
            mFormulaImageLatex = @"\frac{X}{{dt}} = \frac{{{X_{n + 1}} - {X_{x,n}}}}{{{t_{n + 1}} - {t_n}}}";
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

            // The index counts only accepted calls. The wrap also clears the memory, so the first
            // difference of a new pass is taken against 0.
            xLimitIndex++;
            if (xLimitIndex >= mPointCount)
            {
                xLimitIndex = 0;
                mPointMemory = 0.0;
            }

            double delta = 0;
            // A value of 1 or any unlisted value uses Point.Y, 2 uses the A1 magnitude, and 3 uses
            // the A1 phase.
            switch (values[UseValueKey].A1.Real)
            {
                case 1:
                    delta = values[XKey].Point.Y - mPointMemory;
                    mPointMemory = values[XKey].Point.Y;
                    break;

                case 2:
                    delta = values[XKey].A1.Magnitude - mPointMemory;
                    mPointMemory = values[XKey].A1.Magnitude;
                    break;

                case 3:
                    // The phase step goes through ToCorrectAngleRange with bounds π and −π before
                    // it is scaled.
                    delta = ToCorrectAngleRange(values[XKey].A1.Phase - mPointMemory, Math.PI, -Math.PI);
                    mPointMemory = values[XKey].A1.Phase;
                    break;

                default:
                    delta = values[XKey].Point.Y - mPointMemory;
                    mPointMemory = values[XKey].Point.Y;
                    break;
            }

            double value = 0;
            if (xLimitIndex > mCountPointPeriod)
            {
                // Multiplying by samples per second divides by the sample interval. Example:
                // countPointPeriod 20 and frequency 50 give 1000, so a step of 0.002 becomes 2 per
                // second.
                value = delta * mCountPointPeriod * mFrequency;
            }
            else
            {
                value = 0;
            }

            return MakeDataPointComplex(0.0, value);
        }
    }
}
