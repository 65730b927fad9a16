/*
 * Unit tests for the zone geometry built by PR21_Parameters. Each test sets some parameters, calls
 * a Cartesian or polar area builder or the maximum-resistance helper, and checks the returned
 * points against hand-computed values. Polar builders take an axis value and return each radius
 * divided by it, with the angle in degrees.
 */
using Oscilloscope.Gui.ZoneParameters;
using OxyPlot;
using Xunit;

namespace Oscilloscope.Tests
{
    public class ZoneTests
    {
        /// <summary>
        /// Both coordinates are compared after rounding to two decimals, so 0.7247 is only checked
        /// as 0.72.
        /// </summary>
        private static void AssertPoint(double x, double y, DataPoint p)
        {
            Assert.Equal(x, p.X, 2);
            Assert.Equal(y, p.Y, 2);
        }

        [Fact]
        public void ZoneXY_Area_DefaultIsClosedParallelogram()
        {
            // X = R = 70 Ом, φмч = 70°: 70 / tg 70° = 25.48
            var points = new PR21_Parameters().ZoneXY_Area().Points;

            // Four corners plus a copy of the first close the outline. Each corner is ±70 shifted
            // by ±25.48, for example -70 + 25.48 = -44.52.
            Assert.Equal(5, points.Count);
            AssertPoint(-44.52, 70, points[0]);
            AssertPoint(-95.48, -70, points[1]);
            AssertPoint(44.52, -70, points[2]);
            AssertPoint(95.48, 70, points[3]);
            Assert.Equal(points[0], points[4]);
        }

        [Fact]
        public void ZoneXY_Area_DirectionCutsZoneByFi3AndFi2Rays()
        {
            var points = new PR21_Parameters { IsActivateDirection = true }.ZoneXY_Area().Points;

            // With direction on, the outline starts and ends at the origin. (-18.76, 70) lies on
            // the 105° ray, since 70 / tan 75° = 18.76, and (63.78, -17.09) lies on the -15° ray.
            AssertPoint(0, 0, points[0]);
            AssertPoint(-18.76, 70, points[1]);
            AssertPoint(95.48, 70, points[2]);
            AssertPoint(63.78, -17.09, points[3]);
            AssertPoint(0, 0, points[4]);
        }

        [Fact]
        public void Zone_MaxResistance_PrimaryValuesUseResistorCoefficient()
        {
            var secondary = new PR21_Parameters { TransformationRatioChecked = true, ResistorTransformationCoefficient = 10 };
            var primary = new PR21_Parameters { ResistorTransformationCoefficient = 10 };

            // 118.39 is the distance of the far corner (95.48, 70) from the origin. When
            // TransformationRatioChecked is off, the value is multiplied by the coefficient 10.
            Assert.Equal(118.39, secondary.Zone_MaxResistance(), 2);
            Assert.Equal(1183.9, primary.Zone_MaxResistance(), 1);
        }

        [Fact]
        public void LoadZoneXY_Area_DrawnOnlyWhenCutOffActive()
        {
            Assert.Empty(new PR21_Parameters().LoadZoneXY_Area().Points);

            var points = new PR21_Parameters { IsActivateLoadCutOff = true }.LoadZoneXY_Area().Points;

            // дуга радиусом 20 * 70 от 45° вниз, затем R = 50 от -70 до луча φ5
            AssertPoint(989.95, 989.95, points[0]);
            // 989.95 is 1400 · cos 45°. The outline ends with two R = 50 points and a copy of the
            // first.
            AssertPoint(50, -70, points[points.Count - 3]);
            AssertPoint(50, 50, points[points.Count - 2]);
            Assert.Equal(points[0], points[points.Count - 1]);
        }

        [Fact]
        public void LoadPolar_Area_CornerOnFi5RayAtScaledReLoad()
        {
            // первичные: R нагрузки 50 * 2 = 100 при оси 200 - 0.5 круга; угол на луче 45° - 0.5 / cos 45°
            var parameters = new PR21_Parameters { IsActivateLoadCutOff = true, ResistorTransformationCoefficient = 2 };
            var points = parameters.LoadPolar_Area(200).Points;

            AssertPoint(1, 45, points[0]);
            AssertPoint(1, -63.43, points[points.Count - 3]);
            AssertPoint(0.7071, 45, points[points.Count - 2]);
        }

        [Fact]
        public void ZonePolar_Area_GivesRadiusOverAxisAndAngleInDegrees()
        {
            var points = new PR21_Parameters { IsActivateDirection = true }.ZonePolar_Area(100).Points;

            AssertPoint(0, 0, points[0]);
            // hypot(-18.76, 70) = 72.47 over the axis 100 gives 0.7247 at 105°, and hypot(63.78,
            // -17.09) ≈ 66.0 gives 0.66 at -15°.
            AssertPoint(0.7247, 105, points[1]);
            AssertPoint(0.6599, -15, points[3]);
            // Without direction, the second point set stays empty.
            Assert.Empty(new PR21_Parameters().ZonePolar_Area(100).Points2);
        }
    }
}
