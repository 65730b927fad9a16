/*
 * Computes the total apparent power of three phases as the length of the vector made of total
 * active and total reactive power. Both totals come from PowerFormula for the same section.
 * Calculate returns that length as a scalar. ComplexChartFormula, switched on by
 * mUseComplexChartFormula in the constructor, returns the same pair as the complex number P + jQ
 * for the vector chart. Every call builds fresh PowerFormula objects, so nothing carries over
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using static Oscilloscope.Data.ChartData;

namespace Oscilloscope.Data.CalculatedSignals.Power
{
    /// <summary>
    /// Полная мощность
    /// </summary>
    public class FullPowerFormula : CalculatedSignalFormula
    {
        // Коректные имена для проверки входных значений
        private readonly string[] CorrectNameInputValue = new string[]
            {
                HarmonicNumberKey,
                "Ia",
                "Ib",
                "Ic",
                "Ua",
                "Ub",
                "Uc"
            };

        /// <summary>
        /// Имя секции
        /// </summary>
        private readonly string mSectionName;

        /// <summary>
        /// Формула на Latex
        /// </summary>
        private readonly string mFormulaImageLatex;

        public FullPowerFormula(string sectionName = null)
        {
            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;
            mSectionName = sectionName;
            mUnit = Properties.Resources.FullPowerFormulaUnit;
            mFriendlyName = Properties.Resources.FullPowerFormulaFrendlyName;
            mShortName = Properties.Resources.FullPowerFormulaShortName;
            mFormulaImageName = Properties.Resources.FullPowerFormulaImageName;
            mUseComplexChartFormula = true;

            mFormulaImageLatex = "{S_\\sum } = \\sqrt {{P_\\sum }^2 + {Q_\\sum }^2}";
        }

        /// <summary>
        /// Вычисление значения
        /// </summary>
        /// <param name="values">Ассоциативный массив DataPointComplex, отражающий разнообразные значения по голове, секции и т.п.</param>
        /// <returns>Результат вычисления формулы</returns>
        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            // Проверка и дополнение параметров
            string sectionName = mSectionName;
            // A section name such as "1" becomes the prefix "1." for the key check, so keys like
            // "1.Ua" are required. Null or empty means unprefixed keys.
            if (String.IsNullOrEmpty(sectionName))
                sectionName = string.Empty;
            else
                sectionName += ".";

            if (!IsInputDataCorrect(sectionName, values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            mErrorInputValue = false;

            // The unprefixed mSectionName is passed on because PowerFormula adds the dot itself.
            // The first flag picks active (false) or reactive (true) power. The second flag is
            // replaced inside PowerFormula by the harmonic-number input. The key list checked here
            // is the same as PowerFormula's.
            var formulaP = new PowerFormula(false, false, mSectionName);
            var formulaQ = new PowerFormula(true, false, mSectionName);
            double active = formulaP.Calculate(values).Point.Y;
            double reactive = formulaQ.Calculate(values).Point.Y;
            // Example: P = 3 and Q = 4 give S = 5.
            double fullPower = Math.Sqrt(active * active +
                                         reactive * reactive);
            return MakeDataPointComplex(0.0, fullPower);
        }

        /// <summary>
        /// Формула для построения полной мощности на векторном графике
        /// </summary>
        /// <param name="values">Ассоциативный массив DataPointComplex, отражающий разнообразные значения по голове, секции и т.п.</param>
        /// <returns>Результат вычисления формулы</returns>
        public override DataPointComplex ComplexChartFormula(Dictionary<string, DataPointComplex> values)
        {
            // Проверка и дополнение параметров
            string sectionName = mSectionName;
            if (String.IsNullOrEmpty(sectionName))
                sectionName = string.Empty;
            else
                sectionName += ".";

            // The same prefix handling and key check as in Calculate, repeated because the vector
            // chart calls this method on its own.
            if (!IsInputDataCorrect(sectionName, values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            mErrorInputValue = false;
            var formulaP = new PowerFormula(false, false, mSectionName);
            var formulaQ = new PowerFormula(true, false, mSectionName);
            double active = formulaP.Calculate(values).Point.Y;
            double reactive = formulaQ.Calculate(values).Point.Y;

            // The real part is active and the imaginary part reactive power, so the vector's
            // length equals what Calculate returns.
            return MakeDataPointComplex(0.0, new Complex(active, reactive));
        }
    }
}
