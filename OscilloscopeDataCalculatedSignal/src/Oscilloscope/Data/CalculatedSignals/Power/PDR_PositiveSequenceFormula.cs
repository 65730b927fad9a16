/*
 * Returns the positive-sequence current's magnitude placed at its angle measured from a reference
 * voltage. The reference mixes the positive-sequence voltages of buses "1" and "2". The section
 * number says which bus is the own one. The other bus is added scaled by kp, and turned by half
 * the angle between the buses when the dFi input is 1. Each call starts from fresh sequence
 * formula objects and keeps nothing between calls.
 */
using System;
using System.Collections.Generic;
using static Oscilloscope.Data.ChartData;
using Oscilloscope.Data.CalculatedSignals.Current;
using Oscilloscope.Data.CalculatedSignals.Voltage;

namespace Oscilloscope.Data.CalculatedSignals.Power
{
    public class PDR_PositiveSequenceFormula : CalculatedSignalFormula
    {
        // Коректные имена для проверки входных значений
        private readonly string[] CorrectNameInputValue = new string[]
            {
                SectionNumberKey,
                "Ia",
                "Ib",
                "Ic",
                "1.Ua",
                "1.Ub",
                "1.Uc",
                "2.Ua",
                "2.Ub",
                "2.Uc",
                kpKey,
                dFiKey
            };

        /// <summary>
        /// Формула на Latex
        /// </summary>
        private readonly string mFormulaImageLatex;

        public PDR_PositiveSequenceFormula()
        {
            mUnit = Properties.Resources.PDR_PositiveSequenceFormulaUnit;
            mFriendlyName = Properties.Resources.PDR_PositiveSequenceFormulaFriendlyName;
            mShortName = Properties.Resources.PDR_PositiveSequenceFormulaShortName;
            mFormulaImageName = Properties.Resources.PDR_PositiveSequenceFormulaImageName;
            mFormulaImageLatex = "{\\mathop {PDR}\\limits^ _{1,\\,1bus}} = \\frac{{({{\\mathop U\\limits^ }_{1,\\,1bus}} + {k_{connect}} \\cdot {{\\mathop U\\limits^ }_{1,\\,2bus}} \\cdot {e^{j \\cdot \\frac{{\\Delta \\varphi }}{2}}}) \\cdot {{\\mathop I\\limits^* }_{1,\\,1bus}}}}{{\\left| {{{\\mathop U\\limits^ }_{1,\\,1bus}} + {k_p} \\cdot {{\\mathop U\\limits^ }_{1,\\,2bus}}} \\right|}}";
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

            // The bus voltages read the "1." and "2." prefixed keys. The current reads the
            // unprefixed phase currents.
            var v1 = new PositiveSequenceVoltageFormula("1", false);
            CalculatedSignalFormula v2 = new PositiveSequenceVoltageFormula("2", false);
            CalculatedSignalFormula i1 = new PositiveSequenceCurrentFormula(null, false);
            System.Numerics.Complex U1 = v1.Calculate(values).A1;
            System.Numerics.Complex U2 = v2.Calculate(values).A1;
            System.Numerics.Complex I1 = i1.Calculate(values).A1;

            int sect = (int)values[SectionNumberKey].A1.Real;
            double dFi = 0;

            // Only an exact 1.0 in the dFi input enables the half-angle correction.
            if (values[dFiKey].A1.Real == 1)
            {
                if (sect == 1)
                {
                    // The correction is applied only when the own bus voltage exceeds 5% of the
                    // other bus voltage. Example: buses at 10° and -30° give dFi = 20°; if |U1| is
                    // 3 and |U2| is 100, dFi stays 0.
                    dFi = U1.Magnitude > 0.05 * U2.Magnitude ? ToCorrectAngleRange(U1.Phase - U2.Phase, +Math.PI, -Math.PI) / 2 : 0;
                }
                else if (sect == 2)
                {
                    dFi = U2.Magnitude > 0.05 * U1.Magnitude ? ToCorrectAngleRange(U2.Phase - U1.Phase, +Math.PI, -Math.PI) / 2 : 0;
                }
            }

            double kp = values[kpKey].A1.Real;
            System.Numerics.Complex Res = new System.Numerics.Complex(0, 0);

            //Алгоритм борьбы с расходимостью угла dFi
            if (dFi == 0)
            {
                // A section number other than 1 or 2 leaves Res at zero, whose Phase is 0, so the
                // current's angle is returned unchanged.
                if (sect == 1)
                    Res = U1 + U2 * kp;
                else if (sect == 2)
                    Res = U2 + U1 * kp;
            }
            else
            {
                // The other bus voltage is scaled by kp and rotated by the unit phasor at dFi
                // before it is added to the own bus voltage.
                if (sect == 1)
                    Res = U1 + U2 * kp * System.Numerics.Complex.FromPolarCoordinates(1, dFi);
                else if (sect == 2)
                    Res = U2 + U1 * kp * System.Numerics.Complex.FromPolarCoordinates(1, dFi);
            }

            // The magnitude is the current's alone; only the angle is taken relative to the
            // reference. Example: a current of 5∠10° against a reference at 40° gives 5∠-30°.
            System.Numerics.Complex Result = System.Numerics.Complex.FromPolarCoordinates(I1.Magnitude, I1.Phase - Res.Phase);
            return MakeDataPointComplex(0, Result);
        }
    }
}
