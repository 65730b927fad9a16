/*
 * Computes the positive-sequence complex power as U1 times the conjugate of I1. Both sequence
 * components are taken from the unprefixed phase inputs by the sequence formulas. The result is
 * complex: the real part is active power and the imaginary part reactive power.
 */
using System.Collections.Generic;
using static Oscilloscope.Data.ChartData;
using Oscilloscope.Data.CalculatedSignals.Current;
using Oscilloscope.Data.CalculatedSignals.Voltage;

namespace Oscilloscope.Data.CalculatedSignals.Power
{
    public class PositiveSequencePowerFormula : CalculatedSignalFormula
    {
        /// <summary>
        /// Формула на Latex
        /// </summary>
        private readonly string mFormulaImageLatex;

        // Коректные имена для проверки входных значений
        private readonly string[] CorrectNameInputValue = new string[]
            {
                "Ia",
                "Ib",
                "Ic",
                "Ua",
                "Ub",
                "Uc"
            };


        public PositiveSequencePowerFormula()
        {
            mUnit = Properties.Resources.PositiveSequencePowerFormulaUnit;
            mFriendlyName = Properties.Resources.PositiveSequencePowerFormulaFriendlyName;
            mShortName = Properties.Resources.PositiveSequencePowerFormulaShortName;
            mFormulaImageName = Properties.Resources.PositiveSequencePowerFormulaImageName;
            mFormulaImageLatex = "{S_1} = {\\mathop U\\limits^ \\cdot  _1} \\cdot {\\mathop I\\limits^* _1}";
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

            var formulaU = new PositiveSequenceVoltageFormula(null, false);
            // Copies this formula's UsePointValues setting to the inner voltage formula, and below
            // to the current formula, so both read the input in the same mode.
            formulaU.UsePointValues = mUsePointValues;
            System.Numerics.Complex Un = formulaU.Calculate(values).A1;
            var formulaI = new PositiveSequenceCurrentFormula(null, false);
            formulaI.UsePointValues = mUsePointValues;
            // Conjugating the current gives a positive imaginary part when the current lags the
            // voltage. Example: U1 = 100∠0° and I1 = 10∠-30° give 1000∠30° ≈ 866 + j500.
            System.Numerics.Complex In = System.Numerics.Complex.Conjugate(formulaI.Calculate(values).A1);
            return MakeDataPointComplex(0, Un * In);
        }
    }
}
