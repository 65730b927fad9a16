namespace Oscilloscope.Data.CalculatedSignals.Common
{
    using System;
    using System.Collections.Generic;

    using static ChartData;

    using Oscilloscope.Common;
    using Oscilloscope.Data.Properties;

    /// <summary>
    /// AdaptivPDRMaxSensAngle формула расчета 
    /// </summary>
    public class AdaptivPDRMaxSensAngleFormula : CalculatedSignalFormula
    {
        /// <summary>
        /// Keys that IsInputDataCorrect must find; they are read without a section prefix.
        /// </summary>
        private readonly string[] CorrectNameInputValue = { "U", "I", tthrKey, FimsKey };

        private readonly string mFormulaImageLatex;
        private readonly int mPointCount;
        private readonly int mCountPointPeriod;
        private readonly double mFrequency;

        /// <summary>
        /// Shared write position for both phase buffers. It starts at -1 so the first accepted call
        /// fills slot 0.
        /// </summary>
        private int xLimitIndex = -1;

        public const string FimsKey = "FimsKey";
        private int mL = 1;
        private double[] PointsVoltage;
        private double[] PointsCurrent;

        public AdaptivPDRMaxSensAngleFormula(int pointCount, int countPointPeriod, double frequency)
        {
            mPointCount = pointCount;
            mCountPointPeriod = countPointPeriod;
            mFrequency = frequency;
            PointsVoltage = new double[pointCount];
            PointsCurrent = new double[pointCount];

            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;

            mUnit = Resources.AdaptivPDRMaxSensAngleFormulaUnit;
            mFriendlyName = Resources.AdaptivPDRMaxSensAngleFormulaFriendlyName;
            mShortName = Resources.AdaptivPDRMaxSensAngleFormulaShortName;
            mFormulaImageName = Resources.AdaptivPDRMaxSensAngleFormulaImageName;
            mFormulaImageLatex = @"\begin{array}{l}
                          {\varphi _{ms\;adapt.}} = {\varphi _{ms}} + {\varphi _{correct.}},\\
                          {\varphi _{correct.}} = \frac{{\varphi (\mathop I\limits^ \mathop {}\limits^\Lambda  \mathop U\limits^ )}}{2},\\
                           - {10^^\circ } \le {\varphi _{correct.}} \le {10^^\circ }
                          \end{array}";
        }

        /// <summary>
        /// Calculates a formula.
        /// </summary>
        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            if (!IsInputDataCorrect(string.Empty, values, CorrectNameInputValue))
            {
                mErrorInputValue = true;
                return null;
            }
            else
            {
                mErrorInputValue = false;
            }

            // The index advances only after the input check passes, so rejected calls leave both
            // buffers unchanged.
            xLimitIndex++;
            if (xLimitIndex >= mPointCount)
            {
                xLimitIndex = 0;
            }
            PointsVoltage[xLimitIndex] = values["U"].A1.Phase;
            PointsCurrent[xLimitIndex] = values["I"].A1.Phase;
            // Same delay conversion as the current-threshold formula: tthr in milliseconds over a
            // sample interval of 1000/(countPointPeriod·frequency) ms, with a minimum of one
            // sample.
            if (((values[tthrKey].A1.Real / 1000.0) < (1.0 / mCountPointPeriod / mFrequency)))
            {
                mL = 1;
            }
            else
            {
                mL = (int)((values[tthrKey].A1.Real) / (1000 / (mCountPointPeriod * mFrequency)));
            }

            double value = values[FimsKey].A1.Real;
            double corVal = 0.0;
            // This test keeps xLimitIndex - mL at or above countPointPeriod + 1, so reads stay
            // within samples written since the last wrap.
            if (xLimitIndex > mL + mCountPointPeriod)
            {
                // The difference goes through ToCorrectAngleRange with bounds π and −π, then
                // OscMath.Rad2Deg, then is halved. Example: if 0.4 rad converts to about 22.9,
                // half is 11.46, which is then clamped to 10.
                corVal = PointsCurrent[xLimitIndex - mL] - PointsVoltage[xLimitIndex - mL];
                corVal = ToCorrectAngleRange(corVal, Math.PI, -Math.PI);
                corVal = OscMath.Rad2Deg(corVal);
                corVal = corVal / 2;
                if (corVal < -10.0)
                {
                    corVal = -10.0;
                }
                if (corVal > 10.0)
                {
                    corVal = 10.0;
                }
            }
            else if (xLimitIndex > mCountPointPeriod)
            {
                corVal = PointsCurrent[mCountPointPeriod] - PointsVoltage[mCountPointPeriod];
                corVal = ToCorrectAngleRange(corVal, Math.PI, -Math.PI);
                corVal = OscMath.Rad2Deg(corVal);
                corVal = corVal / 2;
                if (corVal < -10.0)
                {
                    corVal = -10.0;
                }
                if (corVal > 10.0)
                {
                    corVal = 10.0;
                }
            }
            // Example: FimsKey 70 with a clamped correction of -10 gives 60.
            value += corVal;
            return MakeDataPointComplex(0.0, value); ;
        }
    }
}
