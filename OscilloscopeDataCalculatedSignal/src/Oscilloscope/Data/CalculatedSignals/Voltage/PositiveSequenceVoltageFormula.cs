/*
 * Computes the positive-sequence voltage phasor (Ua + a·Ub + a²·Uc)/3, with a = e^{j2π/3}, from
 * the A1 phasors of the three phase inputs. The disbalance and angle-derivative formulas also
 * create it, with conjugation off, to get the magnitude of U1.
 */
using System.Collections.Generic;
using System.Numerics;
using Oscilloscope.Common;
using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Voltage
{
    public class PositiveSequenceVoltageFormula : CalculatedSignalFormula
    {

        
        private readonly string mSectionName;
        private readonly bool mConjugate;
        private readonly string mFormulaImageLatex;
        private readonly string[] CorrectNameInputValue = { "Ua", "Ub", "Uc" };

        public PositiveSequenceVoltageFormula(string sectionName = null, bool conjugate = false)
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
            // Keys are Ua, Ub and Uc, or name.Ua and so on when a section name is set.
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

            // Conjugation is applied to the inputs before rotation.
            if (mConjugate)
            {
                value1 = Complex.Conjugate(value1);
                value2 = Complex.Conjugate(value2);
                value3 = Complex.Conjugate(value3);
            }
            // Example: with balanced Ua = 1∠0°, Ub = 1∠-120°, Uc = 1∠120°, rotating Ub by 120° and
            // Uc by 240° brings both to 1∠0°, so the sum is 3∠0° and the result 1∠0°; a
            // negative-sequence set gives 0 here.
            var ubRotated = value2 * Complex.FromPolarCoordinates(1, 2.0943951023931953);
            var ucRotated = value3 * Complex.FromPolarCoordinates(1, 4.1887902047863905);
            var val = value1 + ubRotated + ucRotated;
            return MakeDataPointComplex(0, val / 3);
        }
    }
}
