/*
 * For one selected phase, returns that phase's current magnitude at its angle measured from a
 * reference built from the opposite line voltage of buses "1" and "2", turned back by 90°. Six
 * LineVoltageFormula objects, one per line and bus, are created once in the constructor and reused
 * on every call. Calculate chooses the pair that matches the phase. The phase comes from the
 * constructor and can be replaced by the PhasePDRKey input; that replacement stays in mPhase for
 * later calls. The reference is mixed from the two buses by section number, kp and the optional
 * dFi correction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;
using static Oscilloscope.Data.ChartData;
using Oscilloscope.Common;
using Oscilloscope.Data.CalculatedSignals.Voltage;

namespace Oscilloscope.Data.CalculatedSignals.Power
{
    public class PDR_PhaseFormula : CalculatedSignalFormula
    {
        /// <summary>
        /// Input key whose real part, cast to int and then to ElectricPhase, selects the phase when
        /// present.
        /// </summary>
        public const string PhasePDRKey = "PhasePDRKey";

        // Коректные имена для проверки входных значений
        private readonly string[] CorrectNameInputValue = new string[]
            {
                PhasePDRKey,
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

        /// <summary>
        /// Количество точек на период
        /// </summary>
        private int mCountPointPeriod;

        /// <summary>
        /// Количество точек
        /// </summary>
        private int mPointCount;

        /// <summary>
        /// DFT coefficient table handed unchanged to each line voltage formula.
        /// </summary>
        private double[,,] mCoefficientDFT;

        /// <summary>
        /// Напряжение AB шины 1
        /// </summary>
        private CalculatedSignalFormula Uab_1;

        /// <summary>
        /// Напряжение BC шины 1
        /// </summary>
        private CalculatedSignalFormula Ubc_1;

        /// <summary>
        /// Напряжение CA шины 1
        /// </summary>
        private CalculatedSignalFormula Uca_1;

        /// <summary>
        /// Напряжение AB шины 2
        /// </summary>
        private CalculatedSignalFormula Uab_2;

        /// <summary>
        /// Напряжение BC шины 2
        /// </summary>
        private CalculatedSignalFormula Ubc_2;

        /// <summary>
        /// Напряжение CA шины 2
        /// </summary>
        private CalculatedSignalFormula Uca_2;

        /// <summary>
        /// Напряжение 1
        /// </summary>
        private CalculatedSignalFormula Ulin_1;

        /// <summary>
        /// Напряжение 2
        /// </summary>
        private CalculatedSignalFormula Ulin_2;

        private ElectricPhase mPhase;

        /// <summary>
        /// Signal takes the value 2, following Phases = 1.
        /// </summary>
        public enum TypeBlock
        {
            [Description("Фазные напряжения")] Phases = 1,
            [Description("Сигнал")] Signal,
        }

        public PDR_PhaseFormula(int pointCount, int countPointPeriod, double[,,] coefficientDFT, ElectricPhase phase = ElectricPhase.PhaseA)
        {
            mCountPointPeriod = countPointPeriod;
            mPointCount = pointCount;
            mCoefficientDFT = coefficientDFT;
            mPhase = phase;
            // These are kept in fields, so any state the line voltage formulas hold runs on across
            // calls of this formula.
            Uab_1 = new LineVoltageFormula(mPointCount, mCountPointPeriod, mCoefficientDFT, ElectricPhase.LineAB, Convert.ToString(1));
            Ubc_1 = new LineVoltageFormula(mPointCount, mCountPointPeriod, mCoefficientDFT, ElectricPhase.LineBC, Convert.ToString(1));
            Uca_1 = new LineVoltageFormula(mPointCount, mCountPointPeriod, mCoefficientDFT, ElectricPhase.LineCA, Convert.ToString(1));
            Uab_2 = new LineVoltageFormula(mPointCount, mCountPointPeriod, mCoefficientDFT, ElectricPhase.LineAB, Convert.ToString(2));
            Ubc_2 = new LineVoltageFormula(mPointCount, mCountPointPeriod, mCoefficientDFT, ElectricPhase.LineBC, Convert.ToString(2));
            Uca_2 = new LineVoltageFormula(mPointCount, mCountPointPeriod, mCoefficientDFT, ElectricPhase.LineCA, Convert.ToString(2));

            mUnit = Properties.Resources.PDR_PhaseFormulaUnit;
            mFriendlyName = Properties.Resources.PDR_PhaseFormulaFriendlyName;
            mShortName = Properties.Resources.PDR_PhaseFormulaShortName;
            mFormulaImageName = Properties.Resources.PDR_PhaseFormulaImageName;
            mFormulaImageLatex = "{\\mathop {PDR}\\limits^ \\cdot  _{A,\\,1bus}} = \\frac{{({{\\mathop U\\limits^ }_{BC,\\,1bus}} + {k_{connect}} \\cdot {{\\mathop U\\limits^ }_{BC,\\,2bus}} \\cdot {e^{j \\cdot \\frac{{\\Delta \\varphi }}{2}}}) \\cdot {{\\mathop I\\limits^* }_{A,\\,1bus}} \\cdot {e^{ - {{90}^^\\circ }}}}}{{\\left| {{{\\mathop U\\limits^ }_{BC,\\,1bus}} + {k_p} \\cdot {{\\mathop U\\limits^ }_{BC,\\,2bus}}} \\right|}}";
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

            //Задаем открытые параметры
            if (values.ContainsKey(PhasePDRKey))
            {
                // This writes the field, not a local, so a phase chosen here stays in effect for
                // later calls that lack the key.
                mPhase = (ElectricPhase)(int)values[PhasePDRKey].A1.Real;
            }

            // Ia is only the starting value; the switch replaces it for phases A, B and C.
            Complex Itok = values["Ia"].A1;

            // Each phase is paired with the line voltage it is not part of: A with BC, B with CA,
            // and C with AB. Ulin_1 and Ulin_2 keep the pair chosen by the most recent call.
            switch (mPhase)
            {
                case ElectricPhase.PhaseA:
                    Itok = values["Ia"].A1;
                    Ulin_1 = Ubc_1;
                    Ulin_2 = Ubc_2;
                    break;

                case ElectricPhase.PhaseB:
                    Itok = values["Ib"].A1;
                    Ulin_1 = Uca_1;
                    Ulin_2 = Uca_2;
                    break;

                case ElectricPhase.PhaseC:
                    Itok = values["Ic"].A1;
                    Ulin_1 = Uab_1;
                    Ulin_2 = Uab_2;
                    break;
            }

            // Формула
            Complex UBus1 = Ulin_1.Calculate(values).A1;
            // UBus1 and UBus2 are the chosen line voltage on bus 1 and bus 2.
            Complex UBus2 = Ulin_2.Calculate(values).A1;
            int sect = (int)values[SectionNumberKey].A1.Real;

            double dFi = 0;

            // The dFi correction works as in the sequence formulas: only an input of exactly 1
            // enables it. It is half the bus-to-bus angle, and applies only when the own bus
            // voltage exceeds 5% of the other.
            if (values[dFiKey].A1.Real == 1)
            {
                if (sect == 1)
                {
                    dFi = UBus1.Magnitude > 0.05 * UBus2.Magnitude ? ToCorrectAngleRange(UBus1.Phase - UBus2.Phase, +Math.PI, -Math.PI) / 2 : 0;
                }
                else if (sect == 2)
                {
                    dFi = UBus2.Magnitude > 0.05 * UBus1.Magnitude ? ToCorrectAngleRange(UBus2.Phase - UBus1.Phase, +Math.PI, -Math.PI) / 2 : 0;
                }
            }

            var kp = values[kpKey].A1.Real;
            var res = new Complex(0, 0);

            //Алгоритм борьбы с расходимостью угла dFi
            if (dFi == 0)
            {
                // Section 1 treats bus 1 as its own and adds bus 2 scaled by kp; section 2 does
                // the reverse. Any other section number leaves res at zero, whose Phase is 0.
                if (sect == 1)
                    res = UBus1 + UBus2 * kp;
                else if (sect == 2)
                    res = UBus2 + UBus1 * kp;
            }
            else
            {
                if (sect == 1)
                    res = UBus1 + UBus2 * kp * Complex.FromPolarCoordinates(1, dFi);
                else if (sect == 2)
                    res = UBus2 + UBus1 * kp * Complex.FromPolarCoordinates(1, dFi);
            }

            // The extra -π/2 undoes the 90° between a phase voltage and its opposite line voltage.
            // In a balanced ABC system U_BC lags Ua by 90°, so this gives the current's angle
            // relative to Ua. Example: Ia at -30° with the reference at -90° gives -30 + 90 - 90 =
            // -30°.
            Complex Result = Complex.FromPolarCoordinates(Itok.Magnitude, Itok.Phase - res.Phase - Math.PI / 2);

            return MakeDataPointComplex(0, Result);
        }
    }
}
