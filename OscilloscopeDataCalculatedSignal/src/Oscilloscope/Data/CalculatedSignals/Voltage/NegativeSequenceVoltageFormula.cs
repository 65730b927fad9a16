/*
 * Computes the negative-sequence voltage phasor (Ua + a²·Ub + a·Uc)/3, with a = e^{j2π/3}, from
 * the A1 phasors of the three phase inputs, optionally conjugated first.
 */
using System.Collections.Generic;
using System.Numerics;
using Oscilloscope.Common;
using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Voltage
{
    public class NegativeSequenceVoltageFormula : CalculatedSignalFormula
    {
        
        private readonly string mSectionName;
        private readonly bool mConjugate;
        private readonly string mFormulaImageLatex;
        private readonly string[] CorrectNameInputValue = { "Ua", "Ub", "Uc" };

        public NegativeSequenceVoltageFormula(string sectionName = null, bool conjugate = false)
        {
            mSectionName = sectionName;
            mConjugate = conjugate;
            mUnit = Resources.NegativeSequenceVoltageFormulaUnit;
            mFriendlyName = Resources.NegativeSequenceVoltageFormulaFriendlyName;
            mShortName = Resources.NegativeSequenceVoltageFormulaShortName;
            mFormulaImageName = Resources.NegativeSequenceVoltageFormulaImageName;
            mFormulaImageLatex = @"{\mathop U\limits^ \cdot  _2} = \frac{1}{3}({\mathop U\limits^ \cdot  _a} + {a^2} \cdot {\mathop U\limits^ \cdot  _b} + a \cdot {\mathop U\limits^ \cdot  _c})";
        }

        
        public override ChartData.DataPointComplex Calculate(Dictionary<string, ChartData.DataPointComplex> values)
        {
            // Keys are Ua, Ub and Uc, preceded by the section name and a dot when one is set, for
            // example Bus1.Ua.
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

            var value1 = values[sectionName + "Ua"].A1;
            var value2 = values[sectionName + "Ub"].A1;
            var value3 = values[sectionName + "Uc"].A1;

            // Conjugation applies to the inputs only; the rotation factors stay as written.
            if (mConjugate)
            {
                value1 = Complex.Conjugate(value1);
                value2 = Complex.Conjugate(value2);
                value3 = Complex.Conjugate(value3);
            }


            // Rotating by -2π/3 and -4π/3 is the same as multiplying by a² and a. Example:
            // balanced Ua = 1∠0°, Ub = 1∠-120°, Uc = 1∠120° become 1∠0°, 1∠120° and 1∠-120°, which
            // sum to 0.
            var ubRotated = value2 * Complex.FromPolarCoordinates(1, -2.0943951023931953);
            var ucRotated = value3 * Complex.FromPolarCoordinates(1, -4.1887902047863905);
            var val = value1 + ubRotated + ucRotated;

            // A negative-sequence set Ua = 1∠0°, Ub = 1∠120°, Uc = 1∠-120° rotates to three copies
            // of 1∠0°, and the division by 3 gives 1∠0°.
            return MakeDataPointComplex(0, val / 3);
        }
    }
}
