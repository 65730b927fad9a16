/*
 * Picks one first-harmonic phasor with a numeric selector input and outputs its real or imaginary
 * part as a plain value. Calculate reads the selector's A1 real part, then either delegates to the
 * positive- or negative-sequence formula that the subclass passes in, or takes the phase input
 * directly. It then sets mErrorInputValue on this instance according to whether a phasor was
 * found.
 */
using System.Collections.Generic;
using static Oscilloscope.Data.ChartData;

namespace Oscilloscope.Data.CalculatedSignals
{
    /// <summary>
    /// Real or imaginary part of the first-harmonic phasor picked by the selector input: 2 the
    /// positive sequence, 1 the negative sequence, 3 the single phase input.
    /// </summary>
    public abstract class PhasorPartFormula : CalculatedSignalFormula
    {
        /// <summary>
        /// Selector keys as the dialog names them: group prefix "i", then the field label.
        /// </summary>
        public const string SectionCurrentKey = "i.SectionCurrent";
        public const string SectionVoltageKey = "i.SectionVoltage";

        private readonly string mSelectorKey;
        private readonly string mPhaseKey;
        private readonly CalculatedSignalFormula mPositiveSequence;
        private readonly CalculatedSignalFormula mNegativeSequence;
        /// <summary>
        /// True selects the imaginary part of A1, false the real part.
        /// </summary>
        private readonly bool mImaginary;

        protected PhasorPartFormula(string selectorKey, string phaseKey, CalculatedSignalFormula positiveSequence,
            CalculatedSignalFormula negativeSequence, bool imaginary)
        {
            mSelectorKey = selectorKey;
            mPhaseKey = phaseKey;
            mPositiveSequence = positiveSequence;
            mNegativeSequence = negativeSequence;
            mImaginary = imaginary;
        }

        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            DataPointComplex source = null;
            if (values.TryGetValue(mSelectorKey, out var selector) && selector != null)
            {
                // The selector's A1 real part is truncated toward zero, so 2.7 counts as 2; any
                // value other than 1, 2 or 3 leaves source null and the call fails.
                switch ((int)selector.A1.Real)
                {
                    case 2:
                        source = mPositiveSequence.Calculate(values);
                        break;
                    case 1:
                        source = mNegativeSequence.Calculate(values);
                        break;
                    case 3:
                        // A missing phase key leaves source null through TryGetValue, which the
                        // error check below catches.
                        values.TryGetValue(mPhaseKey, out source);
                        break;
                }
            }
            mErrorInputValue = source == null;
            if (mErrorInputValue)
                return null;
            // X is 0, and the point's Y and the real part of its A1 both hold the chosen part.
            return MakeDataPointComplex(0, mImaginary ? source.A1.Imaginary : source.A1.Real);
        }
    }
}
