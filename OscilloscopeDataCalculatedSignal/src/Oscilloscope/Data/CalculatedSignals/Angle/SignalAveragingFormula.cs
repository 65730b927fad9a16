/*
 * Gives a running average of one chosen quantity of the XKey signal over the last L samples. A
 * running sum, together with a ring buffer of past values, is updated once per Calculate call, so
 * calls must come in sample order.
 */
using Oscilloscope.Common;
using Oscilloscope.Data.CalculatedSignals.Voltage;
using System;
using System.Collections.Generic;
using static Oscilloscope.Data.ChartData;
using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Angle
{
    public class SignalAveragingFormula : CalculatedSignalFormula
    {
        private readonly string[] CorrectNameInputValue = new string[] { "UseValueKey", "LKey", "XKey" };
        
        private readonly int mPointCount;
        private readonly int mCountPointPeriod;
        private readonly double mFrequency;
        
        private int mL = 1;
        private int xLimitIndex = -1;

        private double[] Points;

        /// <summary>
        /// Running sum of the window; it is cleared whenever the ring index wraps to 0.
        /// </summary>
        private double sum;

        private readonly string mFormulaImageLatex;

        public SignalAveragingFormula(int pointCount, int countPointPeriod, double frequency)
        {
            mPointCount = pointCount;
            mCountPointPeriod = countPointPeriod;
            mFrequency = frequency;
            Points = new double[pointCount];
            mShowRms = false;
            mShowA1 = false;

            mUnit = Resources.SignalAveragingFormulaUnit;
            
            mFriendlyName = Resources.SignalAveragingFormulaFriendlyName;
            mShortName = Resources.SignalAveragingFormulaShortName;
            mFormulaImageName = Resources.SignalAveragingFormulaImageName;
            mFormulaImageLatex = "{X_{aver.}} = \\frac{{{X_n} + {X_{n - L}}}}{{{N_{{t_n} - {t_{n\\; - \\;L}}}}}}";
        }

        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            if (!IsInputDataCorrect("", values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            mErrorInputValue = false;
            // A rejected input returns before this point, so it leaves the index and the sum
            // unchanged.
            xLimitIndex++;
            if (xLimitIndex >= mPointCount)
            {
                xLimitIndex = 0;
                sum = 0;
            }
            double value;
            // L is taken from LKey in the same way as in AngleSignalFormula, with 1 as the lower
            // bound.
            if (values[LKey].A1.Real / 1000 < 1.0 / mCountPointPeriod / mFrequency)
            {
                mL = 1;
            }
            else
            {
                mL = (int)Math.Round(values[LKey].A1.Real / (1000 / (mCountPointPeriod * mFrequency)));
            }

            switch (values[UseValueKey].A1.Real)
            {
                // Расчет по выбранному сигналу
                case 1:
                    value = values[XKey].Point.Y;
                    break;
                // Расчет по модулю
                case 2:
                    value = values[XKey].A1.Magnitude;
                    break;
                // Расчет по фазе
                case 3:
                    value = values[XKey].A1.Phase;
                    break;
                default:
                    value = 0;
                    break;
            }

            double result = 0;
            // Summing starts at index mCountPointPeriod - 1, and subtraction starts L samples
            // later. Example: with 20 points per period and L = 3, index 22 adds the value at 22
            // and removes the one stored at 19. That leaves the values at 20, 21 and 22, so the
            // sum is divided by 3.
            if (xLimitIndex >= mCountPointPeriod - 1) sum += value;
            if (xLimitIndex >= mCountPointPeriod + mL - 1)
            {
                sum -= Points[xLimitIndex - mL];
                if (values[UseValueKey].A1.Real == 3)
                {
                    // In phase mode the average goes through ToCorrectAngleRange with bounds π and
                    // −π, and it is returned in radians, with no conversion to degrees.
                    result = ToCorrectAngleRange((sum) / mL, Math.PI, -Math.PI);
                }
                else
                {
                    result = sum / mL;
                }
            }

            // The raw value is stored so it can be subtracted from the sum L calls later.
            Points[xLimitIndex] = value;
            
            return MakeDataPointComplex(0, result);
        }
    }
}
