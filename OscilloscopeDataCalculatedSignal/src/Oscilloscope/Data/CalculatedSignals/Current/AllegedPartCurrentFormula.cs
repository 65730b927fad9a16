using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Current
{
    /// <summary>
    /// Imaginary part of the positive-sequence, negative-sequence or phase current phasor, picked by SectionCurrentKey.
    /// </summary>
    public class AllegedPartCurrentFormula : PhasorPartFormula
    {
        public AllegedPartCurrentFormula(int pointCount)
            : base(SectionCurrentKey, "I", new PositiveSequenceCurrentFormula(), new NegativeSequenceCurrentFormula(), true)
        {
            mUnit = Resources.AllegedPartCurrentFormulaUnit;
            mFriendlyName = Resources.AllegedPartCurrentFormulaFriendlyName;
            mShortName = Resources.AllegedPartCurrentFormulaShortName;
        }
    }
}
