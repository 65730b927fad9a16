/*
 * Turns a stream of samples into the angle, in degrees, of the slope of one chosen quantity over a
 * window of L samples. Each Calculate call is one new sample. It compares the chosen value with
 * the one stored L calls earlier in the Points ring buffer, then stores the new value. Calls must
 * come in sample order, because Points and the ring index carry over between calls.
 */
using Oscilloscope.Common;
using Oscilloscope.Data.CalculatedSignals.Voltage;
using System;
using System.Collections.Generic;
using static Oscilloscope.Data.ChartData;
using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Angle
{
    public class AngleSignalFormula : CalculatedSignalFormula
    {
        public const string AngleSignalsValueKey = "AngleSignalsValueKey";
        public const string KcorrKey = "KcorrKey";
        /// <summary>
        /// Keys that IsInputDataCorrect must find in the input dictionary before any sample is
        /// processed.
        /// </summary>
        private readonly string[] CorrectNameInputValue = new string[] { "UseValueKey", "AngleSignalsValueKey", "LKey", "KcorrKey", "Ua", "Ub", "Uc", "XKey" };
        private readonly int mPointCount;
        private readonly int mCountPointPeriod;
        private readonly double mFrequency;
        
        private int mL = 1;
        
        /// <summary>
        /// Ring-buffer write index; it starts at -1 so the first call writes slot 0.
        /// </summary>
        private int xLimitIndex = -1;

        public double[] Points;

        private readonly string mFormulaImageLatex;

        public AngleSignalFormula(int pointCount, int countPointPeriod, double frequency)
        {
            mPointCount = pointCount;
            mCountPointPeriod = countPointPeriod;
            mFrequency = frequency;
            Points = new double[pointCount];
            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;
           
            mUnit = Resources.AngleSignalFormulaUnit;
            
            mFriendlyName = Resources.AngleSignalFormulaFriendlyName;
            mShortName = Resources.AngleSignalFormulaShortName;
            mFormulaImageName = Resources.AngleSignalFormulaImageName;
            mFormulaImageLatex = "\\varphi ({X_y}) = arctg(\\frac{{{X_{n,y}} - {X_{n - L,y}})}}{{{t_n} - {t_{n\\; - \\;L}}}} \\cdot {K_{correct.}})";

        }

        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            // The check returns before the index moves, so a rejected call leaves the buffer as it
            // was.
            if (!IsInputDataCorrect("", values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            mErrorInputValue = false;
        
            
            // After the wrap to 0 the buffer is refilled, so the first mCountPointPeriod + L
            // samples of every pass give 0.
            xLimitIndex++;
            if (xLimitIndex >= mPointCount) xLimitIndex = 0;
            double value;
            // LKey divided by 1000 is compared with the sample step 1 / (mCountPointPeriod *
            // mFrequency), so L is at least 1. Example: 20 points per period at 50 gives a step of
            // 0.001, so LKey = 5 gives L = 5 and LKey = 0.4 gives L = 1.
            if (values[LKey].A1.Real / 1000 < 1.0 / mCountPointPeriod / mFrequency)
            {
                mL = 1;
            }
            else
            {
                mL = (int)Math.Round(values[LKey].A1.Real / (1000 / (mCountPointPeriod * mFrequency)));
            }
            
            // UseValueKey picks the instantaneous value (1), the A1 magnitude (2) or the A1 phase
            // (3), and any other value gives 0. AngleSignalsValueKey then picks the positive
            // sequence (1) or the XKey signal (2 and anything else).
            switch (values[UseValueKey].A1.Real)
            {
                // Расчет по мгновенному значению
                case 1:
                    switch (values[AngleSignalsValueKey].A1.Real)
                    {
                        // Расчет по прямой последовательности
                        case 1:
                            // A new positive-sequence formula is built on every call and reads the
                            // same dictionary.
                            value = new PositiveSequenceVoltageFormula(null, false).Calculate(values).Point.Y;
                            break;
                        // Расчет по выбранному сигналу
                        case 2:
                            value = values[XKey].Point.Y;
                            break;
                        default:
                            value = values[XKey].Point.Y;
                            break;
                    }
                    break;
                // Расчет по модулю
                case 2:
                    switch (values[AngleSignalsValueKey].A1.Real)
                    {
                        // Расчет по прямой последовательности
                        case 1:
                            value = new PositiveSequenceVoltageFormula(null, false).Calculate(values).A1.Magnitude;
                            break;
                        // Расчет по выбранному сигналу
                        case 2:
                            value = values[XKey].A1.Magnitude;
                            break;
                        default:
                            value = values[XKey].A1.Magnitude;
                            break;
                    }
                    break;
                // Расчет изменения фазы
                case 3:
                    switch (values[AngleSignalsValueKey].A1.Real)
                    {
                        // Расчет по прямой последовательности
                        case 1:
                            value = new PositiveSequenceVoltageFormula(null, false).Calculate(values).A1.Phase;
                            break;
                        // Расчет по выбранному сигналу
                        case 2:
                            value = values[XKey].A1.Phase;
                            break;
                        default:
                            value = values[XKey].A1.Phase;
                            break;
                    }
                    break;
                default:
                    value = 0;
                    break;
            }

            double result = 0;
            // This bound keeps xLimitIndex - L at or above mCountPointPeriod, so the lookup never
            // reaches a negative slot or data from before the wrap.
            if (xLimitIndex >= mCountPointPeriod + mL)
            {
                if (values[UseValueKey].A1.Real == 3)
                {
                    // The raw difference of two phases can span up to 2π, so it goes through
                    // ToCorrectAngleRange with bounds π and −π before scaling.
                    double dF = ToCorrectAngleRange(value - Points[xLimitIndex - mL], Math.PI, -Math.PI) * mCountPointPeriod * mFrequency / mL;
                    result = Math.Atan(dF * values[KcorrKey].A1.Real);
                }
                else
                {
                    // Example: at 1000 samples per second with L = 5, a change of 0.1 gives dF =
                    // 0.1 * 1000 / 5 = 20. With Kcorr = 0.05 this becomes atan(1), which is 45
                    // degrees after conversion.
                    double dF = (value - Points[xLimitIndex - mL]) * mCountPointPeriod * mFrequency / mL;
                    result = Math.Atan(dF * values[KcorrKey].A1.Real);
                }
            }

            // The sample is stored only after the lookup, so slot xLimitIndex - L still holds the
            // value from L calls ago.
            Points[xLimitIndex] = value;

            return MakeDataPointComplex(0, OscMath.Rad2Deg(result));
        }

    }
}   
