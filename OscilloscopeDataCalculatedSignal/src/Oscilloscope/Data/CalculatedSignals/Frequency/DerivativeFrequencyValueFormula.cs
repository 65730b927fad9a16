/*
 * Estimates the rate of change of frequency, one sample per call, from the fundamental phasor's
 * phase under XKey. Each call turns the phase step since the previous call into a frequency, using
 * the sample rate (points per period times nominal frequency). It then differences that frequency
 * against the one from the previous call. The counter and both remembered values live in the
 * instance, so the result is only meaningful when one instance receives consecutive points in
 * order.
 */
using System;
using System.Collections.Generic;
using static Oscilloscope.Data.ChartData;
using Oscilloscope.Common;

namespace Oscilloscope.Data.CalculatedSignals.Frequency
{
    public class DerivativeFrequencyValueFormula : CalculatedSignalFormula
    {
        // Коректные имена для проверки входных значений
        private readonly string[] CorrectNameInputValue = new string[]
            {
                XKey
            };

        /// <summary>
        /// Количество точек
        /// </summary>
        private readonly int mPointCount;

        /// <summary>
        /// Количество точек на период
        /// </summary>
        private readonly int mCountPointPeriod;

        /// <summary>
        /// Частота
        /// </summary>
        private readonly double mFrequency;

        /// <summary>
        /// Прошлый угол фазы
        /// </summary>
        private double mPointMemory;

        /// <summary>
        /// Прошлая рассчитанная частота
        /// </summary>
        private double mPointMemory_f;

        /// <summary>
        /// Индекс предела
        /// </summary>
        private int xLimitIndex = -1;

        /// <summary>
        /// Формула на Latex
        /// </summary>
        private readonly string mFormulaImageLatex;

        public DerivativeFrequencyValueFormula(int pointCount, int countPointPeriod, double frequency)
        {
            mPointCount = pointCount;
            mCountPointPeriod = countPointPeriod;
            mFrequency = frequency;
            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;
            mUnit = Properties.Resources.DerivativeFrequencyValueFormulaUnit;
            mFriendlyName = Properties.Resources.DerivativeFrequencyValueFormulaFriendlyName;
            mShortName = Properties.Resources.DerivativeFrequencyValueFormulaShortName;
            mFormulaImageName = Properties.Resources.DerivativeFrequencyValueFormulaImageName;

            mFormulaImageLatex = "\\frac{{df}}{{dt}} = \\frac{{{f_{n + 1}} - {f_n}}}{{{t_{n + 1}} - {t_n}}}";
        }

        /// <summary>
        /// Вычисление значения
        /// </summary>
        /// <param name="values">Ассоциативный массив DataPointComplex, отражающий разнообразные значения по голове, секции и т.п.</param>
        /// <returns>Результат вычисления формулы</returns>
        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            if (!IsInputDataCorrect("", values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            mErrorInputValue = false;

            // The counter starts at -1, so the first call sees 0. At mPointCount it wraps back to
            // 0, and the stored phase is cleared to begin a new pass.
            xLimitIndex++;
            if (xLimitIndex >= mPointCount)
            {
                xLimitIndex = 0;
                mPointMemory = 0;
            }

            // After a wrap the stored phase is 0, so the first step after it is taken against a
            // zero phase.
            double PhiX = OscMath.Rad2rangePi_Pi(values[XKey].A1.Phase - mPointMemory);
            double F = 0.0;
            // For the first mCountPointPeriod + 1 calls after a wrap, the nominal frequency is
            // used instead of a phase-based one. Example: 20 points per period at 50 Hz is 1000
            // samples per second, so a phase step of 2π/20 ≈ 0.314 rad gives 0.314 × 20 × 50 / 2π
            // = 50 Hz.
            if (xLimitIndex > mCountPointPeriod)
            {
                F = PhiX * mCountPointPeriod * mFrequency / (2 * Math.PI);
            }
            else
            {
                F = mFrequency;
            }
            mPointMemory = values[XKey].A1.Phase;

            double dfdt = 0.0;
            // The derivative needs two phase-based frequencies in a row, hence one call more than
            // above. This also means a frequency remembered before a wrap is overwritten before it
            // is used. Multiplying by the sample rate divides by the sample interval: a change
            // from 50 to 50.01 Hz at 1000 samples per second gives 10 Hz/s.
            if (xLimitIndex > mCountPointPeriod + 1)
            {
                dfdt = (F - mPointMemory_f) * mCountPointPeriod * mFrequency;
            }
            else
            {
                dfdt = 0;
            }
            mPointMemory_f = F;

            return MakeDataPointComplex(0.0, dfdt);
        }
    }
}
