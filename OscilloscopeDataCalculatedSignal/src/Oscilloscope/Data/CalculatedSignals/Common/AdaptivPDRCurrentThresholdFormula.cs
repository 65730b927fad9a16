namespace Oscilloscope.Data.CalculatedSignals.Common
{
    using System.Collections.Generic;

    using static ChartData;

    using Oscilloscope.Common;
    using Oscilloscope.Data.Properties;

    /// <summary>
    /// AdaptivPDRCurrentThreshold формула расчета 
    /// </summary>
    public class AdaptivPDRCurrentThresholdFormula : CalculatedSignalFormula
    {
        /// <summary>
        /// Keys that IsInputDataCorrect must find in the dictionary; they are read without a
        /// section prefix.
        /// </summary>
        private readonly string[] CorrectNameInputValue = { "I", tthrKey, AlgorithmKey, IthrKey, KotstrKey };

        private readonly string mFormulaImageLatex;

        private readonly int mPointCount;
        private readonly int mCountPointPeriod;
        private readonly double mFrequency;

        /// <summary>
        /// Write position in PointsCurrent. It starts at -1 so the first accepted call writes slot
        /// 0, and it returns to 0 after pointCount accepted calls.
        /// </summary>
        private int xLimitIndex = -1;

        public const string IthrKey = "IthrKey";
        public const string AlgorithmKey = "AlgorithmKey";
        public const string KotstrKey = "KotstrKey";

        /// <summary>
        /// Delay in samples, recomputed on every call from the tthr input.
        /// </summary>
        private int mL = 1;
        private double[] PointsCurrent;

        public AdaptivPDRCurrentThresholdFormula(int pointCount, int countPointPeriod, double frequency)
        {
            mPointCount = pointCount;
            mCountPointPeriod = countPointPeriod;
            mFrequency = frequency;
            PointsCurrent = new double[pointCount];

            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;

            mUnit = Resources.AdaptivPDRCurrentSetpointFormulaUnit;
            mFriendlyName = Resources.AdaptivPDRCurrentSetpointFormulaFriendlyName;
            mShortName = Resources.AdaptivPDRCurrentSetpointFormulaShortName;
            mFormulaImageName = Resources.AdaptivPDRCurrentSetpointFormulaImageName;
            mFormulaImageLatex = @"\left\{ \begin{array}{l}
                           {I_{set\;apapt.}} = {k_{m\arg in}} \cdot \left| {{I^{t - {t_{set}}}}} \right|\\
                           {I_{set\;apapt.}} = {I_{set}}
                           \end{array} \right.";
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

            // The index advances only after the input check passes, so a rejected call leaves both
            // the buffer and the index unchanged.
            xLimitIndex++;
            if (xLimitIndex >= mPointCount)
            {
                xLimitIndex = 0;
            }

            PointsCurrent[xLimitIndex] = values["I"].A1.Magnitude;

            // tthr is divided by 1000 and compared with one sample interval in seconds; a delay
            // shorter than one sample becomes one sample.
            if (((values[tthrKey].A1.Real / 1000.0) < (1.0 / mCountPointPeriod / mFrequency)))
            {
                mL = 1;
            }
            else
            {
                // Example: countPointPeriod 20 and frequency 50 give a 1 ms interval, so tthr 40
                // gives mL 40. The cast drops fractional samples.
                mL = (int)((values[tthrKey].A1.Real) / (1000 / (mCountPointPeriod * mFrequency)));
            }

            // With the same 1 ms interval, lockVal is 100, so the newest 100 samples are left out
            // of the minimum search below.
            int lockVal = (int)(100.0 / (1000 / (mCountPointPeriod * mFrequency)));

            double value = values[IthrKey].A1.Real;
            // Algorithm 1 takes the magnitude mL samples back. Until the index exceeds mL +
            // countPointPeriod it uses slot countPointPeriod instead, and before that the IthrKey
            // input. Any other algorithm value keeps the IthrKey input.
            if (values[AlgorithmKey].A1.Real == 1)
            {
                if (xLimitIndex > mL + mCountPointPeriod)
                {
                    value = PointsCurrent[xLimitIndex - mL];
                }
                else if (xLimitIndex > mCountPointPeriod)
                {
                    value = PointsCurrent[mCountPointPeriod];
                }
            }
            else if (values[AlgorithmKey].A1.Real == 2)
            {
                if (xLimitIndex > mL + mCountPointPeriod)
                {
                    value = PointsCurrent[xLimitIndex - mL];

                    // Scans from xLimitIndex - mL + 1 up to, but not including, xLimitIndex -
                    // lockVal and keeps the smallest magnitude. With mL 200 and lockVal 100 that
                    // covers 99 samples; when lockVal ≥ mL - 1 the loop does not run.
                    for (int i = xLimitIndex - mL + 1; i < xLimitIndex - lockVal; i++)
                    {
                        if (PointsCurrent[i] < value)
                            value = PointsCurrent[i];
                    }
                }
                else if (xLimitIndex > mCountPointPeriod)
                {
                    value = PointsCurrent[mCountPointPeriod];
                }
            }
            // The value is scaled first and then floored. Example: Ithr 2, Kotstr 1.2 and a stored
            // magnitude of 1.5 give 1.8, which is raised to 2.
            value *= values[KotstrKey].A1.Real;
            value = value < values[IthrKey].A1.Real ? values[IthrKey].A1.Real : value;
            return MakeDataPointComplex(0.0, value); ;
        }
    }
}
