/*
 * Tests the built-in calculated-signal formulas by running each through CalculatedSignalData over
 * synthetic channels and reading mostly the last point, four periods in. Sine builds one channel
 * and Set builds a three-phase a-b-c set under prefixed keys. Add puts constant settings (harmonic
 * number, section, selectors, setpoints) into the same input dictionary. Calc runs a formula, and
 * A1 and Y read its first-harmonic phasor or point value. Expected values follow from peak
 * amplitudes, with RMS = peak/√2. Sine, N, Count, Last and Dft are shared with the other test
 * classes.
 */
using System.Numerics;
using Oscilloscope.Common;
using Oscilloscope.Data;
using Oscilloscope.Data.CalculatedSignals;
using Oscilloscope.Data.CalculatedSignals.Angle;
using Oscilloscope.Data.CalculatedSignals.Common;
using Oscilloscope.Data.CalculatedSignals.Current;
using Oscilloscope.Data.CalculatedSignals.Frequency;
using Oscilloscope.Data.CalculatedSignals.Power;
using Oscilloscope.Data.CalculatedSignals.Resistance;
using Oscilloscope.Data.CalculatedSignals.Voltage;
using OxyPlot;
using Xunit;
using Input = Oscilloscope.Data.CalculatedSignals.CalculatedSignalData.FormulaInputValue;

namespace Oscilloscope.Tests
{
    public class FormulaTests
    {
        // 50 Hz, 20 points per period, X in ms (1 ms step), 5 periods.
        internal const int N = 20, Count = 100, Last = Count - 1;
        /// <summary>
        /// Built once for N = 20 and passed both to InitChartData and to the formulas that take a
        /// table.
        /// </summary>
        internal static readonly double[,,] Dft = OscMath.CreateCoefficientDFT(N);
        static readonly double R2 = Math.Sqrt(2);

        /// <summary>
        /// A channel of amp·cos(ωt + deg) (+ optional 2nd harmonic and offset), ω from f.
        /// </summary>
        internal static ChartData Sine(string name, double amp, double deg, string unit = "В", double f = 50,
            double dc = 0, double amp2 = 0, bool arms = true)
        {
            var pts = new DataPoint[Count];
            for (int i = 0; i < Count; i++)
            {
                // X is in milliseconds, so the angle is 2π·f·i/1000; at 50 Hz and i = 5 it is π/2,
                // a quarter period.
                double w = 2 * Math.PI * f * i / 1000;
                pts[i] = new DataPoint(i, dc + amp * Math.Cos(w + deg * Math.PI / 180) + amp2 * Math.Cos(2 * w));
            }
            // PointsOriginal gets its own copy of the array. With arms false, RmsPoints holds peak
            // values, as ChartDataTests checks.
            var cd = new ChartData { Points = pts, PointsOriginal = (DataPoint[])pts.Clone(), ChartName = name, OriginalUnit = unit, arms = arms };
            cd.InitChartData(Dft, N);
            return cd;
        }

        /// <summary>
        /// Keys are prefix + base + phase: p = "S." with u = "I" gives S.Ia, S.Ib and S.Ic, while
        /// the channel names carry no prefix. Phases sit at 0°, −120° and +120° plus shift. Passing
        /// d adds to an existing dictionary, which is how voltages and currents end up together.
        /// </summary>
        static Dictionary<string, Input> Set(double[] amps, double shift = 0, string p = "", string u = "U", string unit = "В",
            Dictionary<string, Input> d = null)
        {
            d ??= new Dictionary<string, Input>();
            string[] ph = { "a", "b", "c" };
            double[] deg = { 0, -120, 120 };
            for (int k = 0; k < 3; k++)
                d[p + u + ph[k]] = new Input(Sine(u + ph[k], amps[k], deg[k] + shift, unit));
            return d;
        }

        static Dictionary<string, Input> Add(Dictionary<string, Input> d, string key, double v)
        {
            // A null channel with a number is a setting, not a signal. Writing an existing key
            // replaces it, which lets a test change a setting between asserts.
            d[key] = new Input(null, v);
            return d;
        }

        /// <summary>
        /// With a null name the chart name is built from the inputs, as the U1(Ua,Ub,Uc) assert
        /// shows; the frequency is fixed at 50 Hz.
        /// </summary>
        static CalculatedSignalData Calc(CalculatedSignalFormula f, Dictionary<string, Input> inputs) =>
            new CalculatedSignalData(null, true, 50, f, inputs, Dft, N);

        /// <summary>
        /// Last is index 99, far past the first full 20-point window, so the phasor has settled.
        /// </summary>
        static Complex A1(CalculatedSignalFormula f, Dictionary<string, Input> inputs) => Calc(f, inputs).ComplexValues[Last].A1;

        static double Y(CalculatedSignalFormula f, Dictionary<string, Input> inputs) => Calc(f, inputs).Points[Last].Y;

        static double Deg(Complex c) => c.Phase * 180 / Math.PI;

        [Fact]
        public void SequenceVoltages_BalancedAndUnbalanced()
        {
            var bal = Set(new[] { 100.0, 100, 100 });
            Assert.Equal(100 / R2, A1(new PositiveSequenceVoltageFormula(), bal).Magnitude, 6);
            Assert.Equal(0, A1(new NegativeSequenceVoltageFormula(), bal).Magnitude, 6);
            Assert.Equal(0, A1(new ZeroSequenceVoltageFormula(), bal).Magnitude, 6);
            var u1 = Calc(new PositiveSequenceVoltageFormula(), bal);
            Assert.Equal("U1(Ua,Ub,Uc)", u1.ChartName);
            Assert.Equal("В", u1.Unit);

            // Only phase A: U1 = U2 = U0 = Ua / 3, 3U0 = Ua (instantaneous and A1).
            var una = Set(new[] { 90.0, 0, 0 });
            Assert.Equal(30 / R2, A1(new PositiveSequenceVoltageFormula(), una).Magnitude, 6);
            Assert.Equal(30 / R2, A1(new NegativeSequenceVoltageFormula(), una).Magnitude, 6);
            Assert.Equal(30 / R2, A1(new ZeroSequenceVoltageFormula(), una).Magnitude, 6);
            var u3 = Calc(new ThreeZeroSequenceVoltageFormula(Count, N, Dft), una);
            // With only phase A, 3U0 equals Ua point by point.
            Assert.Equal(una["Ua"].ChartDataValue.Points[Last].Y, u3.Points[Last].Y, 6);
            Assert.Equal(90 / R2, u3.ComplexValues[Last].A1.Magnitude, 6);
        }

        [Fact]
        public void SequenceCurrents_AndCalculatedPhaseB()
        {
            var bal = Set(new[] { 10.0, 10, 10 }, -30, u: "I", unit: "А");
            Assert.Equal(10 / R2, A1(new PositiveSequenceCurrentFormula(), bal).Magnitude, 6);
            Assert.Equal(0, A1(new NegativeSequenceCurrentFormula(), bal).Magnitude, 6);
            Assert.Equal(0, A1(new ZeroSequenceCurrentFormula(), bal).Magnitude, 6);
            // Only Ic, at 6 A peak: negative and zero sequence are each 6/3 = 2 A peak.
            var una = Set(new[] { 0.0, 0, 6 }, u: "I", unit: "А");
            Assert.Equal(2 / R2, A1(new NegativeSequenceCurrentFormula(), una).Magnitude, 6);
            Assert.Equal(2 / R2, A1(new ZeroSequenceCurrentFormula(), una).Magnitude, 6);

            // Ib = −(Ia + Ic) of a balanced set is the recorded Ib, point by point and as a phasor.
            var ib = Calc(new CalculatedPhaseBCurrentFormula(Count, N, Dft), new Dictionary<string, Input> { ["Ia"] = bal["Ia"], ["Ic"] = bal["Ic"] });
            var rec = bal["Ib"].ChartDataValue;
            Assert.Equal(rec.Points[50].Y, ib.Points[50].Y, 6);
            Assert.Equal(rec.ComplexValues[Last].A1.Real, ib.ComplexValues[Last].A1.Real, 6);
            Assert.Equal(rec.ComplexValues[Last].A1.Imaginary, ib.ComplexValues[Last].A1.Imaginary, 6);
            // |Ia − Ib| for two 10 A phasors 120° apart is √3·10, so the expected value is the
            // difference of Ix1 and Ix2; their sum would give 10.
            var dif = Calc(new DifferentialCurrentFormula(Count, N, Dft), new Dictionary<string, Input> { ["Ix1"] = bal["Ia"], ["Ix2"] = bal["Ib"] });
            Assert.Equal(Math.Sqrt(3) * 10 / R2, dif.ComplexValues[Last].A1.Magnitude, 6);
        }

        [Fact]
        public void LineVoltages_AndSequencesFromThem()
        {
            var set = Set(new[] { 100.0, 100, 100 });
            var ua = set["Ua"].ChartDataValue.ComplexValues[Last].A1;
            var uab = Calc(new LineVoltageFormula(Count, N, Dft), set);
            Assert.Equal(set["Ua"].ChartDataValue.Points[10].Y - set["Ub"].ChartDataValue.Points[10].Y, uab.Points[10].Y, 6);
            Assert.Equal(100 * Math.Sqrt(3) / R2, uab.ComplexValues[Last].A1.Magnitude, 6);
            // The phasor ratio gives the angle between the two: Uab leads Ua by 30°, and Uca = Uc
            // − Ua leads it by 150°.
            Assert.Equal(30, Deg(uab.ComplexValues[Last].A1 / ua), 6);
            var uca = Calc(new LineVoltageFormula(Count, N, Dft, ElectricPhase.PhaseCA), set).ComplexValues[Last].A1;
            Assert.Equal(150, Deg(uca / ua), 6);

            var lines = new Dictionary<string, Input>
            {
                ["Uab"] = new Input(uab),
                ["Ubc"] = new Input(Calc(new LineVoltageFormula(Count, N, Dft, ElectricPhase.LineBC), set))
            };
            // Line voltages of √3·100 V peak give U1 = 100/√2, the same value as from the phase
            // voltages.
            Assert.Equal(100 / R2, A1(new PositiveSequenceLineFormula(), lines).Magnitude, 6);
            var u2 = Calc(new NegativeSequenceLineFormula(), lines);
            Assert.Equal(0, u2.ComplexValues[Last].A1.Magnitude, 6);
            Assert.StartsWith("U2(", u2.ChartName);
        }

        static Dictionary<string, Input> PowerSet(double iDeg = -30)
        {
            // Voltages of 100 V peak and currents of 10 A peak go into one dictionary, the
            // currents iDeg from their voltages (−30° by default), with the first harmonic
            // selected.
            var d = Set(new[] { 100.0, 100, 100 });
            Set(new[] { 10.0, 10, 10 }, iDeg, u: "I", unit: "А", d: d);
            return Add(d, CalculatedSignalFormula.HarmonicNumberKey, 1);
        }

        [Fact]
        public void Power_PQ_S_CosPhi()
        {
            // Per phase 100/√2 V and 10/√2 A, current 30° behind: P = 1500·cos30°, Q = 1500·sin30°.
            var d = PowerSet();
            var p = Calc(new PowerFormula(false), d);
            Assert.Equal(1500 * Math.Cos(Math.PI / 6), p.Points[Last].Y, 6);
            Assert.Equal("Вт", p.Unit);
            Assert.Equal(750, Y(new PowerFormula(true), d), 6);
            Assert.Equal(1500, Y(new FullPowerFormula(), d), 6);
            Assert.Equal(Math.Cos(Math.PI / 6), Y(new CosinePhiFormula(), d), 6);
            // S1 is one third of the three-phase P and Q: 500·cos 30° and 250.
            var s1 = A1(new PositiveSequencePowerFormula(), d);
            Assert.Equal(500 * Math.Cos(Math.PI / 6), s1.Real, 6);
            Assert.Equal(250, s1.Imaginary, 6);
        }

        [Fact]
        public void SectionFormulas_ReadPrefixedInputs()
        {
            // Inputs only under "S." keys: the inner P, Q, U1 and U2 formulas must read them too.
            var d = Set(new[] { 100.0, 100, 100 }, p: "S.");
            Set(new[] { 10.0, 10, 10 }, -30, "S.", "I", "А", d);
            Add(d, "S." + CalculatedSignalFormula.HarmonicNumberKey, 1);
            Assert.Equal(1500, Y(new FullPowerFormula("S"), d), 6);
            // Runs the formula's phasor step directly on the inputs at the last index; its
            // imaginary part is Q = 750.
            var s = new FullPowerFormula("S").ComplexChartFormula(CalculatedSignalData.GetComplexFromSignals(d, Last)).A1;
            Assert.Equal(750, s.Imaginary, 6);
            Assert.Equal(Math.Cos(Math.PI / 6), Y(new CosinePhiFormula("S"), d), 6);
            Assert.Equal(0, Y(new DisbalanceVoltageFormula("S"), d), 6);

            // Phase voltages growing by 1 V peak per ms: |U1| rises by 1/√2 V per ms up to the last point.
            foreach (var k in new[] { "S.Ua", "S.Ub", "S.Uc" })
            {
                // Scaling by 1 + X/100 takes the peak from 100 V at X = 0 to 199 V at X = 99.
                var cd = new ChartData { Points = d[k].ChartDataValue.Points.Select(pt => new DataPoint(pt.X, pt.Y * (1 + pt.X / 100))).ToArray() };
                cd.PointsOriginal = cd.Points;
                cd.InitChartData(Dft, N);
                d[k] = new Input(cd);
            }
            var der = Calc(new AnglePositiveSequenceVoltageDerivativeFormula(Count, N, 50, "S"), d);
            // Only the levelling-off over the last two points and a range are checked, not an
            // exact value.
            Assert.Equal(der.Points[Last - 1].Y, der.Points[Last].Y, 1);
            Assert.InRange(der.Points[Last].Y, 30, 40);
        }

        [Fact]
        public void Impedance_PhaseAndPositiveSequence()
        {
            var d = Add(PowerSet(), CalculatedSignalFormula.SectionNumberKey, 1);
            Add(d, ResistanceFormula.ResistanceNameKey, 8);
            // Z = (100/√2 V)/(10/√2 A) = 10 Ω at +30°, because the current lags the voltage by
            // 30°.
            var za = A1(new ResistanceFormula(Count, N), d);
            Assert.Equal(10, za.Magnitude, 6);
            Assert.Equal(30, Deg(za), 6);
            // With the ResistanceNameKey setting changed from 8 to 4, this balanced set must still
            // give 10 Ω.
            Add(d, ResistanceFormula.ResistanceNameKey, 4);
            Assert.Equal(10, A1(new ResistanceFormula(Count, N), d).Magnitude, 6);
        }

        [Fact]
        public void Frequency_AndItsDerivative()
        {
            var nominal = new Dictionary<string, Input> { [CalculatedSignalFormula.XKey] = new Input(Sine("Ua", 100, 0)) };
            Assert.Equal(50, Y(new FrequencyValueFormula(Count, N, 50), nominal), 6);
            Assert.Equal(0, Y(new DerivativeFrequencyValueFormula(Count, N, 50), nominal), 6);
            var off = new Dictionary<string, Input> { [CalculatedSignalFormula.XKey] = new Input(Sine("Ua", 100, 0, f: 52)) };
            var f = Calc(new FrequencyValueFormula(Count, N, 50), off);
            // Point 10 lies in the first period, where exactly 50 is expected even for a 52 Hz
            // signal. From point 40 on, the average must be within 0.2 Hz of 52.
            Assert.Equal(50, f.Points[N / 2].Y);
            Assert.Equal(52, f.Points.Skip(2 * N).Average(pt => pt.Y), 0.2);
        }

        [Fact]
        public void AngleBetweenBuses_AndVoltageDifference()
        {
            var d = Set(new[] { 100.0, 100, 100 }, 0, "1.");
            Set(new[] { 100.0, 100, 100 }, -40, "2.", d: d);
            Add(d, "TwoSignalsAngleValue", 1);
            // Bus 2 lags bus 1 by 40°, and the expected 40 is bus 1's angle minus bus 2's.
            Assert.Equal(40, Y(new TwoSignalsAngleFormula(), d), 6);
            Add(d, VoltageDifferenceFormula.dUKey, 1);
            // Two equal phasors 40° apart differ by 2·|U|·sin 20°, where π/9 = 20° and |U| =
            // 100/√2.
            Assert.Equal(2 * 100 / R2 * Math.Sin(Math.PI / 9), A1(new VoltageDifferenceFormula(), d).Magnitude, 6);

            // Setting 2 reads the 1.X and 2.X inputs: 1.Ub at −120° against 2.Ua at −40° gives
            // −120 − (−40) = −80.
            var x = new Dictionary<string, Input> { ["TwoSignalsAngleValue"] = new Input(null, 2), ["1.X"] = d["1.Ub"], ["2.X"] = d["2.Ua"] };
            Assert.Equal(-120 + 40, Y(new TwoSignalsAngleFormula(), x), 6);
            var m = new Dictionary<string, Input> { [VoltageDifferenceFormula.dUKey] = new Input(null, 2), ["Um"] = d["1.Ua"], ["Un"] = d["2.Ua"] };
            // dU setting 2 takes Um and Un and is expected to give their instantaneous difference
            // at point 7.
            Assert.Equal(d["1.Ua"].ChartDataValue.Points[7].Y - d["2.Ua"].ChartDataValue.Points[7].Y, Calc(new VoltageDifferenceFormula(), m).Points[7].Y, 6);
        }

        static Dictionary<string, Input> PdrSet(double iDeg)
        {
            // Two equal buses and a current set iDeg from the voltages, with section 1, kp 1 and
            // dFi 0.
            var d = Set(new[] { 100.0, 100, 100 }, 0, "1.");
            Set(new[] { 100.0, 100, 100 }, 0, "2.", d: d);
            Set(new[] { 10.0, 10, 10 }, iDeg, u: "I", unit: "А", d: d);
            Add(d, CalculatedSignalFormula.SectionNumberKey, 1);
            Add(d, CalculatedSignalFormula.kpKey, 1);
            return Add(d, CalculatedSignalFormula.dFiKey, 0);
        }

        [Fact]
        public void Pdr_PhasePositiveNegative()
        {
            // Current 20° behind the phase voltage: phase PDR (line voltage −90°) and PDR1 read −20°.
            var d = PdrSet(-20);
            var ph = A1(new PDR_PhaseFormula(Count, N, Dft), d);
            Assert.Equal(10 / R2, ph.Magnitude, 6);
            Assert.Equal(-20, Deg(ph), 6);
            Assert.Equal(-20, Deg(A1(new PDR_PhaseFormula(Count, N, Dft, ElectricPhase.PhaseC), d)), 6);
            var p1 = A1(new PDR_PositiveSequenceFormula(), d);
            Assert.Equal(10 / R2, p1.Magnitude, 6);
            Assert.Equal(-20, Deg(p1), 6);

            // B and C swapped in voltages and currents: a negative-sequence set.
            var n = PdrSet(-20);
            foreach (var p in new[] { "1.U", "2.U", "I" })
                (n[p + "b"], n[p + "c"]) = (n[p + "c"], n[p + "b"]);
            var p2 = A1(new PDR_NegativeSequenceFormula(), n);
            Assert.Equal(10 / R2, p2.Magnitude, 6);
            Assert.Equal(-20, Deg(p2), 6);
        }

        [Fact]
        public void AdaptivePdrSetpoints()
        {
            var i = Sine("Ia", 10, -10, "А");
            var d = new Dictionary<string, Input> { ["I"] = new Input(i) };
            Add(d, CalculatedSignalFormula.tthrKey, 40);
            Add(d, AdaptivPDRCurrentThresholdFormula.AlgorithmKey, 1);
            Add(d, AdaptivPDRCurrentThresholdFormula.KotstrKey, 1.5);
            Add(d, AdaptivPDRCurrentThresholdFormula.IthrKey, 5);
            // Kotstr·I = 1.5·10/√2 ≈ 10.61 A is above Ithr = 5, so it is the expected result; with
            // Ithr = 20 the next assert expects 20.
            Assert.Equal(1.5 * 10 / R2, Y(new AdaptivPDRCurrentThresholdFormula(Count, N, 50), d), 6);
            Add(d, AdaptivPDRCurrentThresholdFormula.IthrKey, 20);
            Assert.Equal(20, Y(new AdaptivPDRCurrentThresholdFormula(Count, N, 50), d), 6);

            // Current 10° behind the voltage: Fims − 5°.
            d["U"] = new Input(Sine("Ua", 100, 0));
            Add(d, AdaptivPDRMaxSensAngleFormula.FimsKey, 70);
            Assert.Equal(65, Y(new AdaptivPDRMaxSensAngleFormula(Count, N, 50), d), 6);

            // I = Ish / 3 gives 1 / (4·√4) rad.
            Add(d, AdaptivPDRWidthZoneFormula.IshKey, 30 / R2);
            Add(d, AdaptivPDRWidthZoneFormula.KtrKey, 1);
            // Rad2Deg(0.125) ≈ 7.16°.
            Assert.Equal(OscMath.Rad2Deg(0.125), Y(new AdaptivPDRWidthZoneFormula(true), d), 6);
        }

        [Fact]
        public void Derivative_AndAngleOfSlope()
        {
            // A ramp of 2 per ms is 2000 per second.
            var ramp = new ChartData { Points = Enumerable.Range(0, Count).Select(k => new DataPoint(k, 2.0 * k)).ToArray(), ChartName = "X" };
            ramp.PointsOriginal = ramp.Points;
            ramp.InitChartData(Dft, N);
            var d = new Dictionary<string, Input> { [CalculatedSignalFormula.XKey] = new Input(ramp) };
            Add(d, CalculatedSignalFormula.UseValueKey, 1);
            var der = Calc(new SignalDerivativeFormula(Count, N, 50), d);
            // Before a full period the derivative is exactly 0.
            Assert.Equal(0, der.Points[N - 1].Y);
            Assert.Equal(2000, der.Points[Last].Y, 6);

            Add(d, CalculatedSignalFormula.LKey, 5);
            Add(d, AngleSignalFormula.AngleSignalsValueKey, 2);
            Add(d, AngleSignalFormula.KcorrKey, 0.0005);
            // Kcorr × slope = 0.0005 × 2000 = 1, and atan 1 is the expected 45°.
            Assert.Equal(45, Y(new AngleSignalFormula(Count, N, 50), d), 6);
        }

        [Fact]
        public void SecondHarmonic()
        {
            var d = new Dictionary<string, Input> { [CalculatedSignalFormula.XKey] = new Input(Sine("Ia", 100, 0, "А", amp2: 30)) };
            // Only the 30 V peak second harmonic is expected, not the 100 V fundamental.
            Assert.Equal(30 / R2, A1(new TwoHarmonicValueFormula(), d).Magnitude, 6);
        }

        [Fact]
        public void Averaging_OverOnePeriod()
        {
            var d = new Dictionary<string, Input> { [CalculatedSignalFormula.XKey] = new Input(Sine("Ua", 100, 0, dc: 50)) };
            Add(d, CalculatedSignalFormula.UseValueKey, 1);
            Add(d, CalculatedSignalFormula.LKey, 20);
            // Over L = 20 points, one period, the cosine averages out and the 50 V offset remains;
            // setting 2 instead expects 100/√2 ≈ 70.71.
            Assert.Equal(50, Y(new SignalAveragingFormula(Count, N, 50), d), 6);
            Add(d, CalculatedSignalFormula.UseValueKey, 2);
            Assert.Equal(100 / R2, Y(new SignalAveragingFormula(Count, N, 50), d), 6);
        }

        [Fact]
        public void Unbalance_U2OverU1()
        {
            Assert.Equal(0, Y(new DisbalanceVoltageFormula(), Set(new[] { 100.0, 100, 100 })), 6);
            // With only phase A, U2 and U1 are both 30 V peak, so the ratio is 1.
            Assert.Equal(1, Y(new DisbalanceVoltageFormula(), Set(new[] { 90.0, 0, 0 })), 6);
        }

        [Fact]
        public void MissingInput_GivesZeroSignalAndErrorFlag()
        {
            var f = new PositiveSequenceVoltageFormula();
            var d = Set(new[] { 100.0, 100, 100 });
            // Input(null) without a value stands for a missing Ub channel.
            d["Ub"] = new Input(null);
            var u1 = Calc(f, d);
            Assert.True(f.mErrorInputValue);
            // The signal is still produced, with every point 0.
            Assert.All(u1.Points, pt => Assert.Equal(0, pt.Y));
        }
    }
}
