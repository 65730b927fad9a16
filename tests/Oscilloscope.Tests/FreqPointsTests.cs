/*
 * Checks that FreqPointsBuilder.BuildFreqPoints turns a sampled waveform into one bar per
 * harmonic, from 0 to N/2. The bars are given either as a percentage of the fundamental or as an
 * RMS value, and are taken from the period that ends at the given cursor index. Wave builds the
 * input from cosines with a whole number of cycles per 40-sample period, so each harmonic falls
 * exactly on one bar.
 */
using Oscilloscope.Data.FreqSignals;
using OxyPlot;
using Xunit;

namespace Oscilloscope.Tests
{
    public class FreqPointsTests
    {
        // 50 Hz, 40 points per period (0.5 ms step), X in ms.
        const int N = 40;

        static DataPoint[] Wave(int periods, Func<int, double> y)
        {
            var pts = new DataPoint[periods * N];
            for (int i = 0; i < pts.Length; i++)
                pts[i] = new DataPoint(i * 0.5, y(i));
            return pts;
        }

        /// <summary>
        /// Cosine of harmonic h at sample i, shifted by deg degrees; h*i/N gives h whole cycles in
        /// N samples, e.g. h=3 gives three cycles per 20 ms period.
        /// </summary>
        static double W(int i, int h, double deg = 0) => Math.Cos(2 * Math.PI * h * i / N + deg * Math.PI / 180);

        [Fact]
        public void ThirdAndFifthHarmonicsGiveTheirBars()
        {
            var pts = Wave(3, i => 100 * W(i, 1) + 20 * W(i, 3, 30) + 10 * W(i, 5, -60));

            var percent = FreqPointsBuilder.BuildFreqPoints(pts, pts.Length - 1, N, true).ToArray();
            Assert.Equal(N / 2 + 1, percent.Length);
            for (int h = 0; h < percent.Length; h++)
            {
                Assert.Equal(h, percent[h].CategoryIndex);
                Assert.Equal(h == 1 ? 100 : h == 3 ? 20 : h == 5 ? 10 : 0, percent[h].Value, 6);
            }

            var absolute = FreqPointsBuilder.BuildFreqPoints(pts, pts.Length - 1, N, false).ToArray();
            // Absolute bars are RMS values: an amplitude of 100 gives 100/√2 ≈ 70.71.
            Assert.Equal(100 / Math.Sqrt(2), absolute[1].Value, 6);
            Assert.Equal(20 / Math.Sqrt(2), absolute[3].Value, 6);
            Assert.Equal(10 / Math.Sqrt(2), absolute[5].Value, 6);
            Assert.Equal(0, absolute[2].Value, 6);
        }

        [Fact]
        public void PeriodBeforeTheCursorWithoutHarmonicsGivesOnlyTheFundamental()
        {
            // Pure sine in the first period, a third harmonic joins afterwards.
            var pts = Wave(3, i => 50 * W(i, 1) + (i >= N ? 25 * W(i, 3) : 0));

            // With the cursor at N-1 only the first, pure period is analysed, so the later third
            // harmonic gives no bar.
            var bars = FreqPointsBuilder.BuildFreqPoints(pts, N - 1, N, true).ToArray();
            for (int h = 0; h < bars.Length; h++)
                Assert.Equal(h == 1 ? 100 : 0, bars[h].Value, 6);

            // At the last point the third harmonic is 25 against a fundamental of 50, which is 50
            // percent.
            Assert.Equal(50, FreqPointsBuilder.BuildFreqPoints(pts, pts.Length - 1, N, true).ElementAt(3).Value, 6);
        }
    }
}
