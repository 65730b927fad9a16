using System.Collections.Generic;
using System.Numerics;

using static Oscilloscope.Data.ChartData;
using Oscilloscope.Data.CalculatedSignals.Current;
using Oscilloscope.Data.CalculatedSignals.Voltage;

namespace Oscilloscope.Data.CalculatedSignals.Resistance
{
    public class ResistanceFormula : CalculatedSignalFormula
    {
        /// <summary>
        /// Input key whose real part, cast to int, picks the voltage/current pair. Codes 1 to 11
        /// are handled.
        /// </summary>
        public const string ResistanceNameKey = "ResistanceNameKey";

        // Коректные имена для проверки входных значений
        private readonly string[] CorrectNameInputValue = new string[]
            {
                ResistanceNameKey,
                SectionNumberKey,
                "Ia",
                "Ib",
                "Ic",
                "Ua",
                "Ub",
                "Uc",
                "3U0",
                "3I0",
                "U",
                "I"
            };

        /// <summary>
        /// Индекс предела
        /// </summary>
        private int xLimitIndex = -1;

        /// <summary>
        /// Количество точек
        /// </summary>
        private readonly int mPointCount;

        /// <summary>
        /// Формула на Latex
        /// </summary>
        private readonly string mFormulaImageLatex;

        /// <summary>
        /// Количество точек на период
        /// </summary>
        private readonly int mCountPointPeriod;

        public ResistanceFormula(int pointCount, int countPointPeriod)
        {
            mPointCount = pointCount;
            mCountPointPeriod = countPointPeriod;
            mUnit = Properties.Resources.ResistanceFormulaUnit;
            mFriendlyName = Properties.Resources.ResistanceFormulaFriendlyName;
            mShortName = Properties.Resources.ResistanceFormulaShortName;
            mFormulaImageName = Properties.Resources.ResistanceFormulaImageName;
            mFormulaImageLatex = "Z = \\frac{{\\mathop U\\limits^ }}{{\\mathop I\\limits^ }}";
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

            // Вычисление индекса предела
            ++xLimitIndex;

            // Установка индекса предела
            if (xLimitIndex >= mPointCount)
            {
                // The counter starts at -1, so the first call sees 0. Calls rejected by the input
                // check do not advance it.
                xLimitIndex = 0;
            }

            // Ответ формулы
            int resistanceNameKey = (int)values[ResistanceNameKey].A1.Real;
            // Both values default to 1∠0°, so a code outside 1 to 11 yields an impedance of 1 once
            // the warm-up has passed.
            Complex resistanceVoltageValue = Complex.FromPolarCoordinates(1, 0);
            Complex resistanceCurrentValue = Complex.FromPolarCoordinates(1, 0);

            switch (resistanceNameKey)
            {
                case 1: //Uab/Iab

                    // Line quantities are differences of phase phasors for both voltage and
                    // current, here Ua − Ub over Ia − Ib.
                    resistanceVoltageValue = values["Ua"].A1 - values["Ub"].A1;
                    resistanceCurrentValue = values["Ia"].A1 - values["Ib"].A1;

                    break;

                case 2: //Ubc/Ibc

                    resistanceVoltageValue = values["Ub"].A1 - values["Uc"].A1;
                    resistanceCurrentValue = values["Ib"].A1 - values["Ic"].A1;

                    break;

                case 3: //Uca/Ica

                    resistanceVoltageValue = values["Uc"].A1 - values["Ua"].A1;
                    resistanceCurrentValue = values["Ic"].A1 - values["Ia"].A1;

                    break;

                // Cases 4, 5 and 7 compute sequence components from the unprefixed phase keys
                // rather than reading ready-made values.
                case 4: //U1/I1
                    var v1 = new PositiveSequenceVoltageFormula(null, false);
                    CalculatedSignalFormula i1 = new PositiveSequenceCurrentFormula(null, false);
                    resistanceVoltageValue = v1.Calculate(values).A1;
                    resistanceCurrentValue = i1.Calculate(values).A1;

                    break;

                case 5: //U2/I2

                    var v2 = new NegativeSequenceVoltageFormula(null, false);
                    CalculatedSignalFormula i2 = new NegativeSequenceCurrentFormula(null, false);
                    resistanceVoltageValue = v2.Calculate(values).A1;
                    resistanceCurrentValue = i2.Calculate(values).A1;

                    break;

                case 6: //3U0/3I0
                    // 3U0 and 3I0 are read directly from the inputs, not derived from the phases.
                    resistanceVoltageValue = values["3U0"].A1;
                    resistanceCurrentValue = values["3I0"].A1;

                    break;

                case 7: //U0/I0
                    CalculatedSignalFormula v0 = new ZeroSequenceVoltageFormula(null);
                    CalculatedSignalFormula i0 = new ZeroSequenceCurrentFormula(null);
                    resistanceVoltageValue = v0.Calculate(values).A1;
                    resistanceCurrentValue = i0.Calculate(values).A1;

                    break;

                case 8: //Ua/Ia

                    resistanceVoltageValue = values["Ua"].A1;
                    resistanceCurrentValue = values["Ia"].A1;

                    break;

                case 9: //Ub/Ib

                    resistanceVoltageValue = values["Ub"].A1;
                    resistanceCurrentValue = values["Ib"].A1;

                    break;

                case 10: //Uc/Ic

                    resistanceVoltageValue = values["Uc"].A1;
                    resistanceCurrentValue = values["Ic"].A1;

                    break;

                case 11: //U/I

                    resistanceVoltageValue = values["U"].A1;
                    resistanceCurrentValue = values["I"].A1;

                    break;
            }

            var impedance = Complex.FromPolarCoordinates(0, 0);

            // Zero is returned during the first mCountPointPeriod calls after each wrap, and
            // whenever the current phasor has zero magnitude. The second condition also keeps the
            // division from running on a zero current.
            if (xLimitIndex >= mCountPointPeriod && resistanceCurrentValue.Magnitude > 0)
            {
                // Complex division gives the magnitude ratio and the angle difference. Example: Ua
                // = 100∠0° and Ia = 10∠-60° give 10∠60° ≈ 5 + j8.66.
                impedance = resistanceVoltageValue / resistanceCurrentValue;
            }

            return MakeDataPointComplex(0.0, impedance);
        }
    }
}
