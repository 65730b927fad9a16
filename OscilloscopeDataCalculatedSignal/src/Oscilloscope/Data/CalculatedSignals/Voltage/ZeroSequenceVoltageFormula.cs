/*
 * Computes the zero-sequence voltage phasor as the mean of the A1 phasors of Ua, Ub and Uc, with
 * an optional section prefix on the keys.
 */
using System.Collections.Generic;
using System.Numerics;
using Oscilloscope.Common;
using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Voltage
{
    public class ZeroSequenceVoltageFormula : CalculatedSignalFormula
    {
        
        private readonly string mSectionName;
        private readonly string mFormulaImageLatex;
        private readonly string[] CorrectNameInputValue = { "Ua", "Ub", "Uc" };

        public ZeroSequenceVoltageFormula(string sectionName = null)
        {
            mSectionName = sectionName;
            mUnit = Resources.ZeroSequenceVoltageFormulaUnit;
            mFriendlyName = Resources.ZeroSequenceVoltageFormulaFriendlyName;
            mShortName = Resources.ZeroSequenceVoltageFormulaShortName;
            mFormulaImageName = Resources.ZeroSequenceVoltageFormulaImageName;
            mFormulaImageLatex = @"{\mathop U\limits^ \cdot  _0} = \frac{1}{3}({\mathop U\limits^ \cdot  _a} + {\mathop U\limits^ \cdot  _b} + {\mathop U\limits^ \cdot  _c})";
        }

        public override ChartData.DataPointComplex Calculate(Dictionary<string, ChartData.DataPointComplex> values)
        {
            // A null or empty section name means the keys have no prefix.
            var sectionName = mSectionName;
            if (string.IsNullOrEmpty(sectionName))
            {
                sectionName = string.Empty;
            }
            else
            {
                sectionName += ".";
            }

            // Rejected inputs set the error flag and return null; accepted inputs clear the flag.
            if (!IsInputDataCorrect(sectionName, values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            mErrorInputValue = false;

            // Unlike ThreeZeroSequenceVoltageFormula, this works on phasors, divides by 3 and
            // keeps no state between calls. Example: balanced phases sum to 0, and Ua = 3∠0° with
            // Ub and Uc at 0 gives 1∠0°.
            return MakeDataPointComplex(0, (values[sectionName + "Ua"].A1 + values[sectionName + "Ub"].A1 + values[sectionName + "Uc"].A1) / 3);
        }
    }
}
