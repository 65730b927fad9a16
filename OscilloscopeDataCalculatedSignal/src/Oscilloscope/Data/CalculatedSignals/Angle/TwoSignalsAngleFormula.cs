/*
 * Gives the phase angle, in degrees, between two signal sets in one stateless call. The angle is
 * taken either from their positive sequences or from the phases of the 1.X and 2.X signals.
 */
using Oscilloscope.Common;
using Oscilloscope.Data.CalculatedSignals.Voltage;
using System;
using System.Collections.Generic;
using static Oscilloscope.Data.ChartData;
using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Angle
{
    public class TwoSignalsAngleFormula : CalculatedSignalFormula
    {
        private readonly string[] CorrectNameInputValue = new string[] { "TwoSignalsAngleValue", "1.Ua", "1.Ub", "1.Uc",
                    "2.Ua", "2.Ub", "2.Uc", "1.X", "2.X" };

        private readonly string mFormulaImageLatex;

        public TwoSignalsAngleFormula()
        {

            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;
            
            mUnit = Resources.TwoSignalsAngleFormulaUnit;
            
            mFriendlyName = Resources.TwoSignalsAngleFormulaFriendlyName;
            mShortName = Resources.TwoSignalsAngleFormulaShortName;
            mFormulaImageName = Resources.TwoSignalsAngleFormulaImageName;
            mFormulaImageLatex = "\\varphi  = \\varphi ({X_1}) - \\varphi ({X_2})";
        }

        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            if (!IsInputDataCorrect("", values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            mErrorInputValue = false;
            double angle = 0;
            // Values 1 and 2 pick the mode, and any other selector value returns 0 degrees.
            switch (values["TwoSignalsAngleValue"].A1.Real)
            {
                // Расчет по прямой последовательности
                case 1:
                    // The prefixes "1" and "2" select the two sets of prefixed inputs named in the
                    // required-key list.
                    var p1= new PositiveSequenceVoltageFormula("1", false);
                    var p2 = new PositiveSequenceVoltageFormula("2", false);
                    System.Numerics.Complex cp1 = p1.Calculate(values).A1;
                    System.Numerics.Complex cp2 = p2.Calculate(values).A1;
                    // Each Complex.Phase lies in (−π, π], so the difference can reach almost ±2π.
                    // It goes through ToCorrectAngleRange with bounds π and −π before the
                    // conversion to degrees.
                    angle = ToCorrectAngleRange(cp1.Phase - cp2.Phase, Math.PI, -Math.PI);
                    break;

                // Расчет по выбранному сигналу
                case 2:
                    // Only the A1 phases of the two selected signals are used here. Their point
                    // values are ignored.
                    angle = ToCorrectAngleRange(values["1.X"].A1.Phase - values["2.X"].A1.Phase, Math.PI, -Math.PI);
                    break;
                default:
                    angle = 0;
                    break;
            }
            return MakeDataPointComplex(0, OscMath.Rad2Deg(angle));
        }
    }
}
