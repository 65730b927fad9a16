/*
 * Checks the viewing helpers: readouts with unit prefixes, snapping the cursor to a point, phase
 * colours, saving and loading a project, and exporting a single chart to CSV. Each theory row
 * traces one worked case, and the file tests remove their temporary file in finally.
 */
using System.Globalization;
using Oscilloscope.Common;
using Oscilloscope.Data;
using OxyPlot;
using ReportingHelper;
using Xunit;

namespace Oscilloscope.Tests
{
    public class ViewingTests
    {
        [Theory]
        [InlineData(12345, "В", 12.345, "кВ")]
        [InlineData(-2500000, "A", -2.5, "MA")]
        [InlineData(230, "В", 230, "В")]
        public void ReadoutTakesKiloAndMegaPrefixes(double value, string unit, double shown, string shownUnit)
        {
            // The unit is passed by ref and is rewritten with its prefix: 12345 В becomes 12.345
            // кВ, and 230 is kept as it is.
            Assert.Equal(shown, OscConstants.GetMultipleUnit(value, ref unit), 9);
            Assert.Equal(shownUnit, unit);
        }

        [Theory]
        [InlineData(2.2, 2)]
        [InlineData(2.3, 3)]
        public void CursorSnapsToClosestPoint(double x, int index)
        {
            // From 2.2 the point at 2 is 0.2 away and the one at 2.5 is 0.3 away, so index 2 is
            // chosen; from 2.3 they are 0.3 and 0.2 away, so index 3 is chosen.
            var points = new[] { new DataPoint(0, 0), new DataPoint(1, 0), new DataPoint(2, 0), new DataPoint(2.5, 0), new DataPoint(3, 0) };
            Assert.Equal(index, OscMath.GetClosestPointIndex(points, x));
        }

        [Fact]
        public void PhaseColourFollowsPhaseName()
        {
            // The Cyrillic lowercase "а" maps to the same colour as the Latin "A".
            Assert.Equal(OscConstants.PhaseNameToPhaseColor("A"), OscConstants.PhaseNameToPhaseColor("а"));
            Assert.NotEqual(OscConstants.PhaseNameToPhaseColor("A"), OscConstants.PhaseNameToPhaseColor("B"));
            Assert.NotEqual(OscConstants.PhaseNameToPhaseColor("B"), OscConstants.PhaseNameToPhaseColor("C"));
            Assert.NotEqual(OxyColors.Transparent, OscConstants.PhaseNameToPhaseColor("C"));
            // An unknown phase name gives Transparent.
            Assert.Equal(OxyColors.Transparent, OscConstants.PhaseNameToPhaseColor("NotDefined"));
        }

        [Fact]
        public void ProjectSavedAndLoadedKeepsFilesFormulasAndSettings()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The colour is an ARGB value with the top bit set, so an unchecked cast stores it
                // as a negative int that must survive the round trip.
                var project = new ProjectFileData { VectorAxesVisible = true, StrokeThickness = 1.5, ThemeColor = unchecked((int)0xFF563412), Mode = 2 };
                project.DataFiles.Add(@"C:\records\fault.cfg");
                project.UserFormulas.Add(new UserFormulaData("dU", "Ua-Ub", "В"));
                project.Save(path);

                var loaded = ProjectFileData.Load(path);
                Assert.Equal(project.DataFiles, loaded.DataFiles);
                Assert.Equal(("dU", "Ua-Ub", "В"), (loaded.UserFormulas[0].Name, loaded.UserFormulas[0].Formula, loaded.UserFormulas[0].Unit));
                Assert.True(loaded.VectorAxesVisible);
                Assert.Equal((1.5, project.ThemeColor, 2), (loaded.StrokeThickness, loaded.ThemeColor, loaded.Mode));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ChartSavedAsCsvHoldsTimeAndValues()
        {
            string path = Path.GetTempFileName();
            try
            {
                CsvFileReporter.WriteCsvFile(path, new[] { new DataPoint(0, 1.5), new DataPoint(0.25, -2) }, "Ua 1СШ", "кВ");
                var lines = File.ReadAllLines(path);
                // The header is "t, мс" followed by the chart name and its unit, split by ";".
                Assert.Equal("t, мс;Ua 1СШ, кВ", lines[0]);
                Assert.Equal(3, lines.Length);
                var last = lines[2].Split(';');
                // The values are parsed with the current culture, matching the culture the writer
                // used for its numbers.
                Assert.Equal(0.25, double.Parse(last[0], CultureInfo.CurrentCulture));
                Assert.Equal(-2, double.Parse(last[1], CultureInfo.CurrentCulture));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
