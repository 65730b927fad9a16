/*
 * Computes the positive-sequence phasor from the A1 phasors of phases a, b and c. Phase b is
 * rotated by +120 degrees and phase c by +240 degrees, and the sum is divided by three. An
 * optional flag conjugates the three inputs first. No state is kept between calls.
 */
namespace Oscilloscope.Data.CalculatedSignals.Current
{
    using static ChartData;

    using System;
    using System.Collections.Generic;
    using System.Numerics;

    using Oscilloscope.Data.Properties;

    /// <summary>
    /// PositiveSequenceCurrent formula calculator
    /// </summary>
    public class PositiveSequenceCurrentFormula : CalculatedSignalFormula
    {
        private readonly string[] CorrectNameInputValue = { "Ia", "Ib", "Ic" };

        private readonly string mSectionName;
        /// <summary>
        /// When true, the three input phasors are conjugated before rotation, which reverses their
        /// angles.
        /// </summary>
        private readonly bool mConjugate;

        private readonly string mFormulaImageLatex;

        public PositiveSequenceCurrentFormula(string sectionName = null, bool conjugate = false)
        {
            mSectionName = sectionName;
            mConjugate = conjugate;

            mUnit = Resources.PositiveSequenceCurrentFormulaUnit;
            mFriendlyName = Resources.PositiveSequenceCurrentFormulaFriendlyName;
            mShortName = Resources.PositiveSequenceCurrentFormulaShortName;
            mFormulaImageName = Resources.PositiveSequenceCurrentFormulaImageName;
            mFormulaImageLatex = @"{\mathop I\limits^ \cdot  _1} = \frac{1}{3}({\mathop I\limits^ \cdot  _a} + a \cdot {\mathop I\limits^ \cdot  _b} + {a^2} \cdot {\mathop I\limits^ \cdot  _c})";
        }

        /// <summary>
        /// Calculates a formula.
        /// </summary>
        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            // A non-empty section name becomes a "name." key prefix, for example "S1.Ia".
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

            Complex ia = values[prefix + "Ia"].A1;
            Complex ib = values[prefix + "Ib"].A1;
            Complex ic = values[prefix + "Ic"].A1;
            if (mConjugate)
            {
                ia = Complex.Conjugate(ia);
                ib = Complex.Conjugate(ib);
                ic = Complex.Conjugate(ic);
            }

            // Rotations by 2π/3 and 4π/3 are a and a². Example: Ia 1∠0°, Ib 1∠−120°, Ic 1∠120° all
            // line up at 1∠0°, so the sum is 3 and I1 is 1∠0°. Inputs Ib 1∠120°, Ic 1∠−120°
            // instead cancel to 0.
            Complex ibRotated = ib * Complex.FromPolarCoordinates(1, 2.0 * Math.PI / 3);
            Complex icRotated = ic * Complex.FromPolarCoordinates(1, 4.0 * Math.PI / 3);
            Complex target = ia + ibRotated + icRotated;

            return MakeDataPointComplex(0.0, target / 3);
        }
    }
}
