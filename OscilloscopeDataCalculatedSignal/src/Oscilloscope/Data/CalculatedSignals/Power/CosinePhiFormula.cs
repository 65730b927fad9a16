using System;
using System.Collections.Generic;
using static Oscilloscope.Data.ChartData;

namespace Oscilloscope.Data.CalculatedSignals.Power
{
    /// <summary>
    /// Power factor, P / sqrt(P² + Q²), computed from fundamental three-phase P and Q.
    /// </summary>
    public class CosinePhiFormula : CalculatedSignalFormula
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
        /// Формула на Latex
        /// </summary>
        private readonly string mFormulaImageLatex;

        /// <summary>
        /// Имя секции
        /// </summary>
        private readonly string mSectionName;

        public CosinePhiFormula(string sectionName = null)
        {
            mSectionName = sectionName;
            mShowRms = false;
            mShowA1 = false;
            mUnit = Properties.Resources.CosinePhiFormulaUnit;
            mFriendlyName = Properties.Resources.CosinePhiFormulaFrendlyName;
            mShortName = Properties.Resources.CosinePhiFormulaShortName;
            mFormulaImageName = Properties.Resources.CosinePhiFormulaImageName;
            mFormulaImageLatex = "\\cos (\\varphi ) = \\frac{{{P_\\sum }}}{{\\sqrt {{P_\\sum }^2 + {Q_\\sum }^2} }}";
        }

        /// <summary>
        /// Вычисление значения
        /// </summary>
        /// <param name="values">Ассоциативный массив DataPointComplex, отражающий разнообразные значения по голове, секции и т.п.</param>
        /// <returns>Результат вычисления формулы</returns>
        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            string sectionName = mSectionName;
            if (string.IsNullOrEmpty(sectionName))
                sectionName = string.Empty;
            else
                sectionName += ".";

            if (!IsInputDataCorrect(sectionName, values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            mErrorInputValue = false;

            // The inner formulas get the same section name, so they read the same prefixed keys.
            var aP = new PowerFormula(false, false, mSectionName);
            var aQ = new PowerFormula(true, false, mSectionName);
            double P = aP.Calculate(values).Point.Y;
            double Q = aQ.Calculate(values).Point.Y;
            // When P = Q = 0 this evaluates 0/0 and gives NaN. Example: P = 3, Q = 4 gives 0.6.
            double cosPhi = P / Math.Sqrt(P * P + Q * Q);
            return MakeDataPointComplex(0.0, cosPhi);
        }
    }
}
