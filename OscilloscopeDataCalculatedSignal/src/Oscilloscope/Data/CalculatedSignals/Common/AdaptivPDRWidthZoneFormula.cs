/*
 * Computes an angle from the first-harmonic current magnitude and the IshKey input as 1/(4·sqrt(1
 * + Ish/I)), passes it through OscMath.Rad2Deg and caps it at 10. It keeps no state between calls,
 * so each result depends only on that call's inputs.
 */
namespace Oscilloscope.Data.CalculatedSignals.Common
{
    using System;
    using System.Collections.Generic;

    using static ChartData;

    using Oscilloscope.Common;
    using Oscilloscope.Data.Properties;

    /// <summary>
    /// AdaptivPDRWidthZone формула расчета 
    /// </summary>
    public class AdaptivPDRWidthZoneFormula : CalculatedSignalFormula
    {
        private readonly string[] CorrectNameInputValue = { "I", IshKey, KtrKey };

        private readonly string mFormulaImageLatex;

        /// <summary>
        /// When false, the measured magnitude is multiplied by the KtrKey input before use; when
        /// true, it is used as given.
        /// </summary>
        private bool transformationRatioChecked;

        public const string IshKey = "IshKey";
        public const string KtrKey = "KtrKey";

        public AdaptivPDRWidthZoneFormula(bool TransformationRatioChecked)
        {
            transformationRatioChecked = TransformationRatioChecked;

            mShowRms = false;
            mShowA1 = false;
            mDisplayOnVectorChart = false;

            mUnit = Resources.AdaptivPDRWidthZoneFormulaUnit;
            mFriendlyName = Resources.AdaptivPDRWidthZoneFormulaFriendlyName;
            mShortName = Resources.AdaptivPDRWidthZoneFormulaShortName;
            mFormulaImageName = Resources.AdaptivPDRWidthZoneFormulaImageName;
            mFormulaImageLatex = @"\alpha  = \frac{1}{{4 \cdot \sqrt {1 + \frac{{{I_{short - circuit}}}}{I}} }}";
  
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

            double z = values["I"].A1.Magnitude;
            z = transformationRatioChecked == true ? z : z *values[KtrKey].A1.Real ;
            // After this step z equals I/Ish, so the next line forms 1 + Ish/I. Example: I 100 and
            // Ish 300 give 4, then 4·2 = 8 and 1/8 = 0.125 before conversion.
            z /= values[IshKey].A1.Real;
            // A zero current makes 1/z infinite, and the following steps reduce that to 0. A zero
            // Ish with nonzero current gives 1, then 4, then 0.25.
            z = 1.0 + 1.0 / z;
            z = 4.0 * Math.Sqrt(z);
            z = 1 / z;
            z = OscMath.Rad2Deg(z);
            // Only an upper limit is applied; small or zero results pass unchanged.
            if (z > 10.0)
            {
                z = 10.0;
            }
            return MakeDataPointComplex(0.0, z);
        }
    }
}
