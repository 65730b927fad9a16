using Oscilloscope.Data.Properties;

namespace Oscilloscope.Data.CalculatedSignals.Voltage
{
    /// <summary>
    /// Real part of the positive-sequence, negative-sequence or phase voltage phasor, picked by SectionVoltageKey.
    /// </summary>
    public class RealPartVoltageFormula : PhasorPartFormula
    {
        public RealPartVoltageFormula(int pointCount)
            : base(SectionVoltageKey, "U", new PositiveSequenceVoltageFormula(), new NegativeSequenceVoltageFormula(), false)
        {
            mUnit = Resources.RealPartVoltageFormulaUnit;
            mFriendlyName = Resources.RealPartVoltageFormulaFriendlyName;
            mShortName = Resources.RealPartVoltageFormulaShortName;
        }
    }
}
