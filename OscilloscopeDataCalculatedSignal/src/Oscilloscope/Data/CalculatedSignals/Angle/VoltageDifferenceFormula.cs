/*
 * Gives a voltage difference between two signal sets in one stateless call. Depending on the dUKey
 * selector it is a complex difference of positive sequences or an instantaneous difference of the
 * Um and Un points.
 */
using Oscilloscope.Common;
using Oscilloscope.Data.CalculatedSignals.Voltage;
using System.Collections.Generic;
using static Oscilloscope.Data.ChartData;
using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Angle
{
    public class VoltageDifferenceFormula : CalculatedSignalFormula
    {
        public const string dUKey = "dUKey";
        private readonly string[] CorrectNameInputValue = new string[] { "dUKey", "1.Ua", "1.Ub", "1.Uc",
                    "2.Ua", "2.Ub", "2.Uc", "Um", "Un" };
        private readonly string mFormulaImageLatex;

        public VoltageDifferenceFormula()
        {
            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;
            
            mUnit = Resources.VoltageDifferenceFormulaUnit;
            mFriendlyName = Resources.VoltageDifferenceFormulaFriendlyName;
            mShortName = Resources.VoltageDifferenceFormulaShortName;
            mFormulaImageName = Resources.VoltageDifferenceFormulaImageName;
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
            System.Numerics.Complex difference;

            DataPointComplex result;
            // Values 1 and 2 pick the mode. Any other selector value gives a zero result rather
            // than an error.
            switch (values[dUKey].A1.Real)
            {
                // Расчет по комлплексным значениям
                case 1:
                    // The prefixes "1" and "2" make each positive-sequence formula read its own
                    // prefixed set from the same dictionary.
                    var p1 = new PositiveSequenceVoltageFormula("1", false);
                    var p2 = new PositiveSequenceVoltageFormula("2", false);
                    System.Numerics.Complex cp1 = p1.Calculate(values).A1;
                    System.Numerics.Complex cp2 = p2.Calculate(values).A1;
                    // The subtraction keeps magnitude and phase, so the output here is complex,
                    // unlike the scalar result of the instantaneous mode.
                    difference = cp1 - cp2;
                    result = MakeDataPointComplex(0, difference);
                    break;

                // Расчет по мгновенному сигналу
                case 2:
                    // Only the instantaneous Y values are subtracted, with the Um point minus the
                    // Un point at the same moment.
                    double dU= values["Um"].Point.Y - values["Un"].Point.Y;
                    result = MakeDataPointComplex(0, dU);
                    break;

                default:
                    result = MakeDataPointComplex(0, 0);
                    break;
            }

            return result;
        }
    }
}
