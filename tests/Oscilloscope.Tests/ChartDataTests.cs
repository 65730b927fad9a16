/*
 * Tests the series that ChartData derives from its points once InitChartData has run, on the
 * 20-points-per-period sine channels of FormulaTests.Sine: first-harmonic, second-harmonic and
 * total RMS, the phase of the first harmonic, the NaN points before the first full period, peak
 * rather than RMS values when arms is off, and the rescaling of kilo- and milli-unit channels.
 */
using Oscilloscope.Common;
using Oscilloscope.Data;
using Xunit;
using static Oscilloscope.Tests.FormulaTests;

namespace Oscilloscope.Tests
{
    public class ChartDataTests
    {
        [Fact]
        public void FirstHarmonicAndRms_OfSampledSine()
        {
            // 100 V peak fundamental plus a 30 V peak second harmonic.
            var rms = Sine("Ua", 100, 60, amp2: 30);
            Assert.Equal(100 / Math.Sqrt(2), rms.A1Points[Last].Y, 6);
            Assert.Equal(60, rms.ComplexValues[N - 1].A1.Phase * 180 / Math.PI, 6);
            // Index 19 closes the first 20-point window, so index 18 is still NaN.
            Assert.True(double.IsNaN(rms.A1Points[N - 2].Y));
            Assert.Equal(30 / Math.Sqrt(2), rms.A2Points[Last].Y, 6);
            // √((100² + 30²)/2) = √5450 ≈ 73.82 V.
            Assert.Equal(Math.Sqrt((100 * 100 + 30 * 30) / 2.0), rms.RmsPoints[Last].Y, 6);
            Assert.Equal(rms.RmsPoints[Last].Y, rms.RmsMax, 6);
            Assert.True(double.IsNaN(rms.RmsPoints[N - 2].Y));

            var peak = Sine("Ua", 100, 60, arms: false);
            Assert.Equal(100, peak.RmsPoints[Last].Y, 6);
        }

        [Fact]
        public void ChannelInKilovolts_IsScaledToVolts()
        {
            var cd = Sine("Ua", 10, 0, "кВ");
            Assert.Equal(10000, cd.Points[0].Y, 6);
            Assert.Equal(10000, cd.PointsOriginal[0].Y, 6);
            Assert.Equal("В", cd.Unit);
            Assert.Equal(UnitType.Voltage, cd.UnitType);
            Assert.Equal(10000 / Math.Sqrt(2), cd.A1Points[Last].Y, 6);
            Assert.Equal("В", Sine("Ua", 10, 0, "kV").Unit);
            Assert.Equal(0.01, Sine("Ia", 10, 0, "мА").Points[0].Y, 9);
        }
    }
}
