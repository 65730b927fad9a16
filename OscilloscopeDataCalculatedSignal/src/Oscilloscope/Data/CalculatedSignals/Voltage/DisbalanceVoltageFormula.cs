/*
 * Gives the ratio of negative-sequence to positive-sequence voltage magnitude for the phase inputs
 * Ua, Ub and Uc.
 */
using System.Collections.Generic;
using System.Numerics;
using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Voltage
{
    public class DisbalanceVoltageFormula : CalculatedSignalFormula
    {

        
        private readonly string mSectionName;
        private readonly string mFormulaImageLatex;
        private readonly string[] CorrectNameInputValue = { "Ua", "Ub", "Uc" };

        public DisbalanceVoltageFormula(string sectionName = null)
        {
            mSectionName = sectionName;
            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;
            mUnit = Resources.DisbalanceVoltageFormulaUnit;
            mFriendlyName = Resources.DisbalanceVoltageFormulaFriendlyName;
            mShortName = Resources.DisbalanceVoltageFormulaShortName;
            mFormulaImageName = Resources.DisbalanceVoltageFormulaImageName;
            mFormulaImageLatex = @"{U_{disbalance}} = \frac{{{U_2}}}{{{U_1}}}";
        }

        

        public override ChartData.DataPointComplex Calculate(Dictionary<string, ChartData.DataPointComplex> values)
        {
            // A section name such as Bus1 turns the keys into Bus1.Ua, Bus1.Ub and Bus1.Uc; null
            // or empty means no prefix.
            var sectionName = mSectionName;
            if (string.IsNullOrEmpty(sectionName))
            {
                sectionName = string.Empty;
            }
            else
            {
                sectionName += ".";
            }

            if (!IsInputDataCorrect(sectionName, values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            mErrorInputValue = false;

            // New non-conjugating sequence formulas are built on each call and given the same
            // inputs, and the magnitudes of their A1 phasors are used. Example: |U2| = 2 and |U1|
            // = 100 give 0.02, returned as a real complex value.
            var u1Mag = new PositiveSequenceVoltageFormula(mSectionName, false).Calculate(values).A1.Magnitude;

            double u2Mag = new NegativeSequenceVoltageFormula(mSectionName, false).Calculate(values).A1.Magnitude;
            var res = u2Mag / u1Mag;
            return MakeDataPointComplex(0, new Complex(res, 0));
        }
    }
}
