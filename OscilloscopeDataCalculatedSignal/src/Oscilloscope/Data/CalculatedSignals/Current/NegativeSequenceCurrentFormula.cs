/*
 * Computes the negative-sequence phasor from the A1 phasors of phases a, b and c. Phase b is
 * rotated by −120 degrees and phase c by −240 degrees, and the sum is divided by three. An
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
    /// NegativeSequenceCurrent formula calculator
    /// </summary>
    public class NegativeSequenceCurrentFormula : CalculatedSignalFormula
    {
        private readonly string[] CorrectNameInputValue = { "Ia", "Ib", "Ic" };

        private readonly string mSectionName;
        /// <summary>
        /// When true, the three input phasors are conjugated before rotation, which reverses their
        /// angles.
        /// </summary>
        private readonly bool mConjugate;

        private readonly string mFormulaImageLatex;

        public NegativeSequenceCurrentFormula(string sectionName = null, bool conjugate = false)
        {
            mSectionName = sectionName;
            mConjugate = conjugate;

            mUnit = Resources.NegativeSequenceCurrentFormulaUnit;
            mFriendlyName = Resources.NegativeSequenceCurrentFormulaFriendlyName;
            mShortName = Resources.NegativeSequenceCurrentFormulaShortName;
            mFormulaImageName = Resources.NegativeSequenceCurrentFormulaImageName;
            mFormulaImageLatex = @"{\mathop I\limits^ \cdot  _2} = \frac{1}{3}({\mathop I\limits^ \cdot  _a} + {a^2}"
                + @" \cdot {\mathop I\limits^ \cdot  _b} + a \cdot {\mathop I\limits^ \cdot  _c})";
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

            // Rotations by −2π/3 and −4π/3 equal a² and a for a = e^(j2π/3). Example: Ia 1∠0°, Ib
            // 1∠−120°, Ic 1∠120° rotate to 1∠120° and 1∠−120°, so the sum and I2 are 0. With
            // conjugation, the same inputs give 1∠0°.
            Complex ibRotated = ib * Complex.FromPolarCoordinates(1, -2.0 * Math.PI / 3);
            Complex icRotated = ic * Complex.FromPolarCoordinates(1, -4.0 * Math.PI / 3);
            Complex target = ia + ibRotated + icRotated;

            return MakeDataPointComplex(0.0, target / 3);
        }
    }
}
