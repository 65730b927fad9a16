using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Voltage
{
    /// <summary>
    /// Imaginary part of the positive-sequence, negative-sequence or phase voltage phasor, picked by SectionVoltageKey.
    /// </summary>
    public class AllegedPartVoltageFormula : PhasorPartFormula
    {
        public AllegedPartVoltageFormula(int pointCount)
            : base(SectionVoltageKey, "U", new PositiveSequenceVoltageFormula(), new NegativeSequenceVoltageFormula(), true)
        {
            mUnit = Resources.AllegedPartVoltageFormulaUnit;
            mFriendlyName = Resources.AllegedPartVoltageFormulaFriendlyName;
            mShortName = Resources.AllegedPartVoltageFormulaShortName;
        }
    }
}
