using System;
using System.Collections.Generic;
using static Oscilloscope.Data.ChartData;

namespace Oscilloscope.Data.CalculatedSignals.Power
{
    public class PowerFormula : CalculatedSignalFormula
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
        /// Признак активной (false) или реактивно мощности (true)
        /// </summary>
        private readonly bool mReactive;

        /// <summary>
        /// Использовать ли вторую гармонику
        /// </summary>
        private bool mUseA2;

        /// <summary>
        /// Имя секции
        /// </summary>
        private readonly string mSectionName;

        /// <summary>
        /// Формула на Latex
        /// </summary>
        private readonly string mFormulaImageLatex;

        public PowerFormula(bool reactive, bool useA2 = false, string sectionName = null)
        {
            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;
            mSectionName = sectionName;
            mReactive = reactive;
            mUseA2 = useA2;
            mUnit = mReactive ? Properties.Resources.ReactivePowerFormulaUnit : Properties.Resources.ActivePowerFormulaUnit;
            mFriendlyName = mReactive ? Properties.Resources.ReactivePowerFormulaFriendlyName : Properties.Resources.ActivePowerFormulaFriendlyName;
            mShortName = mReactive ? Properties.Resources.ReactivePowerFormulaShortName : Properties.Resources.ActivePowerFormulaShortName;
            mFormulaImageName = mReactive ? Properties.Resources.ReactivePowerFormulaImageName : Properties.Resources.ActivePowerFormulaImageName;
            if (mReactive)
                mFormulaImageLatex = "{Q_\\sum } = \\sum\\limits_{p = a,b,c} {{U_p} \\cdot {I_p} \\cdot \\sin ({\\varphi _p})}";
            else
                mFormulaImageLatex = "{P_\\sum } = \\sum\\limits_{p = a,b,c} {{U_p} \\cdot {I_p} \\cdot \\cos ({\\varphi _p})}";
        }

        /// <summary>
        /// Per-phase power is |U|·|I| times the cosine (active) or sine (reactive) of the voltage
        /// angle minus the current angle. It uses A2 when mUseA2 is set, otherwise A1. Example: U =
        /// 100∠0° and I = 10∠-30° give 866 active and 500 reactive.
        /// </summary>
        private double CalcPhasePower(DataPointComplex u, DataPointComplex i, bool reactive)
        {
            double result;
            if (reactive)
            {
                result = mUseA2
                             ? u.A2.Magnitude * i.A2.Magnitude * Math.Sin(u.A2.Phase - i.A2.Phase)
                             : u.A1.Magnitude * i.A1.Magnitude * Math.Sin(u.A1.Phase - i.A1.Phase);
            }
            else
            {
                result = mUseA2
                             ? u.A2.Magnitude * i.A2.Magnitude * Math.Cos(u.A2.Phase - i.A2.Phase)
                             : u.A1.Magnitude * i.A1.Magnitude * Math.Cos(u.A1.Phase - i.A1.Phase);
            }
            return result;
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
            // A non-empty section name becomes a "name." prefix of every listed input key.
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

            // mUseA2 is reset on every call, so the constructor's useA2 only holds until the first
            // Calculate. Harmonic 2 picks A2; 1 or any other value picks A1.
            switch ((int)values[sectionName + HarmonicNumberKey].A1.Real)
            {
                case 1:
                    mUseA2 = false;
                    break;

                case 2:
                    mUseA2 = true;
                    break;

                default:
                    mUseA2 = false;
                    break;
            }

            var reactive = mReactive;
            // An "RA" input overrides the constructor flag for this call only: a nonzero real part
            // means reactive, zero means active. The key is looked up without the section prefix.
            if (values.ContainsKey("RA"))
                reactive = values["RA"].A1.Real != 0 ? true : false;

            // Voltage and current are paired by phase letter under the same prefix, for example
            // "1.Ua" with "1.Ia".
            double power = CalcPhasePower(values[sectionName + "Ua"], values[sectionName + "Ia"], reactive) +
                           CalcPhasePower(values[sectionName + "Ub"], values[sectionName + "Ib"], reactive) +
                           CalcPhasePower(values[sectionName + "Uc"], values[sectionName + "Ic"], reactive);
            return MakeDataPointComplex(0, power);
        }
    }
}
