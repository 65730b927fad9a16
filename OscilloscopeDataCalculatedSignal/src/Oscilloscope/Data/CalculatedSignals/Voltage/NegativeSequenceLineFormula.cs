/*
 * Computes the negative-sequence voltage phasor from the A1 phasors of the line voltages Uab and
 * Ubc, optionally conjugated first.
 */
using System.Collections.Generic;
using System.Numerics;
using Oscilloscope.Common;
using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Voltage
{
    public class NegativeSequenceLineFormula : CalculatedSignalFormula
    {
        private readonly string mSectionName;
        private readonly bool mConjugate;
        private readonly string mFormulaImageLatex;
        private readonly string[] CorrectNameInputValue = { "Uab", "Ubc" };

        public NegativeSequenceLineFormula(string sectionName = null, bool conjugate = false)
        {
            mSectionName = sectionName;
            mConjugate = conjugate;
            mUnit = Resources.NegativeSequenceVoltageFormulaUnit;
            mFriendlyName = Resources.NegativeSequenceVoltageFormulaFriendlyName;
            mShortName = Resources.NegativeSequenceVoltageFormulaShortName;
            mFormulaImageName = Resources.NegativeSequenceVoltageFormulaImageName;
            mFormulaImageLatex = @"{\mathop U\limits^ \cdot  _2} = \frac{1}{3}({\mathop U\limits^ \cdot  _{ab}} - a \cdot {\mathop U\limits^ \cdot  _{bc}})";
        }

        public override ChartData.DataPointComplex Calculate(Dictionary<string, ChartData.DataPointComplex> values)
        {
            // Keys are Uab and Ubc, preceded by the section name and a dot when one is set.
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

            var value1 = values[sectionName + "Uab"].A1;
            var value2 = values[sectionName + "Ubc"].A1;

            // Only the inputs are conjugated; the rotation factor below is not.
            if (mConjugate)
            {
                value1 = Complex.Conjugate(value1);
                value2 = Complex.Conjugate(value2);
            }
            // The angle is 2π/3 radians (120 degrees), giving (Uab - Ubc·e^{j2π/3})/3. Example:
            // for the balanced positive-sequence set Uab = √3∠30° and Ubc = √3∠-90°, the rotated
            // Ubc equals Uab and the result is 0.
            var ubcRotated = value2 * Complex.FromPolarCoordinates(1, 2.0943951023931953);
            var val = value1 - ubcRotated;
            return MakeDataPointComplex(0, val / 3);
        }
    }
}
