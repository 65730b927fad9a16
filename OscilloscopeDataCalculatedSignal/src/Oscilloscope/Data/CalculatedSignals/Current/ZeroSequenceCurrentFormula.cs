/*
 * Computes the zero-sequence phasor as the average of the A1 phasors of phases a, b and c,
 * optionally read under a section prefix. No state is kept between calls.
 */
namespace Oscilloscope.Data.CalculatedSignals.Current
{
    using System.Collections.Generic;

    using static ChartData;

    using Oscilloscope.Data.Properties;

    /// <summary>
    /// ZeroSequenceCurrent formula calculator
    /// </summary>
    public class ZeroSequenceCurrentFormula : CalculatedSignalFormula
    {
        private readonly string[] CorrectNameInputValue = { "Ia", "Ib", "Ic" };

        /// <summary>
        /// When set, keys are looked up as sectionName + "." + key; when null or empty, plain keys
        /// are used.
        /// </summary>
        private readonly string mSectionName;

        private readonly string mFormulaImageLatex;

        public ZeroSequenceCurrentFormula(string sectionName = null)
        {
            mSectionName = sectionName;

            mUnit = Resources.ZeroSequenceCurrentFormulaUnit;
            mFriendlyName = Resources.ZeroSequenceCurrentFormulaFriendlyName;
            mShortName = Resources.ZeroSequenceCurrentFormulaShortName;
            mFormulaImageName = Resources.ZeroSequenceCurrentFormulaImageName;
            mFormulaImageLatex = @"{\mathop I\limits^ \cdot  _0} = \frac{1}{3}({\mathop I\limits^ \cdot  _a} + {\mathop I\limits^ \cdot  _b} + {\mathop I\limits^ \cdot  _c})";
        }

        /// <summary>
        /// Calculates a formula.
        /// </summary>
        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            string prefix = mSectionName;
            if (string.IsNullOrEmpty(prefix))
                prefix = string.Empty;
            else
                prefix = prefix + @".";

            if (!IsInputDataCorrect(prefix, values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            else
            {
                mErrorInputValue = false;
            }

            // Example: a balanced set 1∠0°, 1∠−120°, 1∠120° sums to 0, while three equal phasors
            // 1∠0° give 1∠0°.
            return MakeDataPointComplex(0.0, (values[prefix + "Ia"].A1 + values[prefix + "Ib"].A1 + values[prefix + "Ic"].A1) / 3);
        }
    }
}
