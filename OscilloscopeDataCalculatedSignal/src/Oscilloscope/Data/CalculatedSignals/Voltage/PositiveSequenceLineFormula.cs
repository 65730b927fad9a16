/*
 * Computes the positive-sequence voltage phasor (Uab - Ubc·e^{j4π/3})/3 from the A1 phasors of the
 * line voltages Uab and Ubc, optionally conjugated first.
 */
using System.Collections.Generic;
using System.Numerics;
using Oscilloscope.Common;
using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Voltage
{
    public class PositiveSequenceLineFormula : CalculatedSignalFormula
    {
        private readonly string mSectionName;
        private readonly bool mConjugate;
        private readonly string mFormulaImageLatex;
        private readonly string[] CorrectNameInputValue = { "Uab", "Ubc" };

        public PositiveSequenceLineFormula(string sectionName = null, bool conjugate = false)
        {
            mSectionName = sectionName;
            mConjugate = conjugate;
            mUnit = Resources.PositiveSequenceVoltageFormulaUnit;
            mFriendlyName = Resources.PositiveSequenceVoltageFormulaFriendlyName;
            mShortName = Resources.PositiveSequenceVoltageFormulaShortName;
            mFormulaImageName = Resources.PositiveSequenceVoltageFormulaImageName;
            mFormulaImageLatex = @"{\mathop U\limits^ \cdot  _1} = \frac{1}{3}({\mathop U\limits^ \cdot  _a} + a \cdot {\mathop U\limits^ \cdot  _b} + {a^2} \cdot {\mathop U\limits^ \cdot  _c})";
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

            // When the input check fails, the error flag is set and null is returned; otherwise
            // the flag is cleared for this call.
            if (!IsInputDataCorrect(sectionName, values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            mErrorInputValue = false;

            var value1 = values[sectionName + "Uab"].A1;
            var value2 = values[sectionName + "Ubc"].A1;

            // Only the inputs are conjugated; the rotation factor is fixed.
            if (mConjugate)
            {
                value1 = Complex.Conjugate(value1);
                value2 = Complex.Conjugate(value2);
            }
            // 4π/3 radians is 240 degrees. Example: balanced Uab = √3∠30° and Ubc = √3∠-90° give a
            // rotated Ubc of √3∠150°; Uab minus that is 3∠0°, and dividing by 3 gives 1∠0°, the
            // phase-voltage magnitude.
            var ubcRotated = value2 * Complex.FromPolarCoordinates(1, 4.1887902047863905);
            var val = value1 - ubcRotated;
            return MakeDataPointComplex(0, val / 3);
        }
    }
}
