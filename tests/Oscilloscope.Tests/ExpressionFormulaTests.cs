/*
 * Tests ExpressionFormula, a formula typed as text over named inputs. Its result is compared with
 * the built-in line-voltage formula on FormulaTests sine channels, and the tests also check what
 * it does with a missing input and with bad expressions. They also cover the real-part and
 * imaginary-part current formulas under a section selector, and reading name=formula lines from a
 * text file with ValueListTextFile.
 */
using System.Globalization;
using System.Numerics;
using System.Text;
using CalcEngine;
using Oscilloscope.Data;
using Oscilloscope.Data.CalculatedSignals;
using Oscilloscope.Data.CalculatedSignals.Current;
using Oscilloscope.Data.CalculatedSignals.Voltage;
using OxyPlot;
using TextFileHelper;
using Xunit;
using static Oscilloscope.Tests.FormulaTests;
using Input = Oscilloscope.Data.CalculatedSignals.CalculatedSignalData.FormulaInputValue;

namespace Oscilloscope.Tests
{
    public class ExpressionFormulaTests
    {
        /// <summary>
        /// Parsed with invariant culture; every test uses the same name F and unit В.
        /// </summary>
        static ExpressionFormula Formula(string expression) =>
            new ExpressionFormula("F", expression, "В", CultureInfo.InvariantCulture);

        [Fact]
        public void UserFormula_UaMinusUb_EqualsLineVoltage()
        {
            var inputs = new Dictionary<string, Input>
            {
                ["Ua"] = new Input(Sine("Ua", 100, 0)),
                ["Ub"] = new Input(Sine("Ub", 80, -120, dc: 5, amp2: 10))
            };
            var formula = Formula("Ua-Ub");
            // Variables must hold exactly Ua and Ub, in that order.
            Assert.Equal(new[] { "Ua", "Ub" }, formula.Variables.Keys);
            var user = new CalculatedSignalData("Uab", true, 50, formula, inputs, Dft, N);
            var line = new CalculatedSignalData("Uab", true, 50, new LineVoltageFormula(Count, N, Dft), inputs, Dft, N);

            // Instantaneous values must agree at all 100 points.
            for (int i = 0; i < Count; i++)
                Assert.Equal(line.Points[i].Y, user.Points[i].Y, 9);
            // The line formula gives its first harmonic from the second period on.
            for (int i = N; i < Count; i++)
            {
                Assert.Equal(line.ComplexValues[i].A1.Real, user.ComplexValues[i].A1.Real, 6);
                Assert.Equal(line.ComplexValues[i].A1.Imaginary, user.ComplexValues[i].A1.Imaginary, 6);
            }
        }

        [Fact]
        public void MissingInput_GivesNoPoint()
        {
            var formula = Formula("Ua*Ia");
            var values = new Dictionary<string, ChartData.DataPointComplex>
            {
                ["Ua"] = new ChartData.DataPointComplex(new DataPoint(0, 1), Complex.One)
            };
            // Ia has no entry, so the formula gives null and sets the error flag rather than
            // throwing.
            Assert.Null(formula.Calculate(values));
            Assert.True(formula.mErrorInputValue);
        }

        /// <summary>
        /// The cases are an unclosed bracket, a trailing operator, an unknown function, POWER with
        /// one argument, a stray character and an empty expression. Each one must throw while the
        /// formula is being built, before any calculation.
        /// </summary>
        [Theory]
        [InlineData("Ua*(Ub")]
        [InlineData("Ua+")]
        [InlineData("FOO(Ua)")]
        [InlineData("POWER(Ua)")]
        [InlineData("Ua $ Ub")]
        [InlineData("")]
        public void SyntaxError_RaisesExpressionException(string expression)
        {
            Assert.Throws<ExpressionException>(() => Formula(expression));
        }

        [Theory]
        [InlineData(2, false, 50)]
        [InlineData(1, false, 0)]
        [InlineData(3, false, 30)]
        [InlineData(3, true, -40)]
        public void PhasorParts_BySelector(int selector, bool imaginary, double expected)
        {
            var values = new Dictionary<string, ChartData.DataPointComplex>
            {
                [PhasorPartFormula.SectionCurrentKey] = new ChartData.DataPointComplex(new DataPoint(0, selector), selector),
                ["Ia"] = new ChartData.DataPointComplex(new DataPoint(0, 0), Complex.FromPolarCoordinates(50, 0)),
                ["Ib"] = new ChartData.DataPointComplex(new DataPoint(0, 0), Complex.FromPolarCoordinates(50, -2 * Math.PI / 3)),
                ["Ic"] = new ChartData.DataPointComplex(new DataPoint(0, 0), Complex.FromPolarCoordinates(50, 2 * Math.PI / 3)),
                ["I"] = new ChartData.DataPointComplex(new DataPoint(0, 0), new Complex(30, -40))
            };
            CalculatedSignalFormula formula = imaginary ? new AllegedPartCurrentFormula(Count) : new RealPartCurrentFormula(Count);
            Assert.Equal(expected, formula.Calculate(values).Point.Y, 9);
        }

        [Fact]
        public void ValueListFile_ReadsNamesAndValues()
        {
            var path = Path.GetTempFileName();
            try
            {
                // Only lines with a name before '=' are kept, so the line without '=' and the line
                // that starts with '=' are skipped. Spaces around '=' are trimmed from both name
                // and value.
                File.WriteAllText(path, "Uab = Ua-Ub [В]\nбез знака равенства\n= Ua\nМощность=Ua*Ia\n", Encoding.UTF8);
                var list = ValueListTextFile.ReadTextFile(path);
                Assert.Equal(new[] { "Uab", "Мощность" }, list.Select(p => p.Key));
                Assert.Equal(new[] { "Ua-Ub [В]", "Ua*Ia" }, list.Select(p => p.Value));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
