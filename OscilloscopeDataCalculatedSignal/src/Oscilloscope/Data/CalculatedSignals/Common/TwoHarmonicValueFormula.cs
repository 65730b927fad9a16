/*
 * Returns the A2 value of the X input as the result, with no state kept between calls.
 */
namespace Oscilloscope.Data.CalculatedSignals.Common
{
    using System.Collections.Generic;

    using static ChartData;

    using Oscilloscope.Data.Properties;

    /// <summary>
    /// TwoHarmonicValue formula calculator
    /// </summary>
    public class TwoHarmonicValueFormula : CalculatedSignalFormula
    {
        /// <summary>
        /// Only XKey is required, read without a section prefix.
        /// </summary>
        private readonly string[] CorrectNameInputValue = { XKey };

        private readonly string mFormulaImageLatex;

        public TwoHarmonicValueFormula()
        {
            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;

            mUnit = Resources.TwoHarmonicValueFormulaUnit;
            mFriendlyName = Resources.TwoHarmonicValueFormulaFriendlyName;
            mShortName = Resources.TwoHarmonicValueFormulaShortName;
            mFormulaImageName = Resources.TwoHarmonicValueFormulaImageName;
            mFormulaImageLatex = @"{X_{A2}}";
        }

        /// <summary>
        /// Calculates a formula.
        /// </summary>
        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            // A failed key check sets the error flag and returns null instead of a point.
            if (!IsInputDataCorrect(string.Empty, values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            else
            {
                mErrorInputValue = false;
            }

            // A2 is passed to MakeDataPointComplex after 0.0 with no scaling or range limit.
            return MakeDataPointComplex(0.0, values[XKey].A2);
        }
    }
}
