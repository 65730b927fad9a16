using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Current
{
    /// <summary>
    /// Real part of the positive-sequence, negative-sequence or phase current phasor, picked by SectionCurrentKey.
    /// </summary>
    public class RealPartCurrentFormula : PhasorPartFormula
    {
        public RealPartCurrentFormula(int pointCount)
            : base(SectionCurrentKey, "I", new PositiveSequenceCurrentFormula(), new NegativeSequenceCurrentFormula(), false)
        {
            mUnit = Resources.RealPartCurrentFormulaUnit;
            mFriendlyName = Resources.RealPartCurrentFormulaFriendlyName;
            mShortName = Resources.RealPartCurrentFormulaShortName;
        }
    }
}
