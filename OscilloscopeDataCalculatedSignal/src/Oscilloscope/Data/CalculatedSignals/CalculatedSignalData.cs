/*
 * Builds an analog chart whose points come from a formula applied to other signals, each input
 * being either a chart read at the current index or a fixed point. SetPoints takes its X axis and
 * primary/secondary settings from the first input that has a chart, or else from the default
 * points. It then evaluates the formula once per index in ascending order and passes the result to
 * the base ChartData. The constructor assigns the formula, inputs, default points and copy flag
 * before calling SetPoints, because SetPoints reads all of them.
 */
using Oscilloscope.Common;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using Oscilloscope.Data.CalculatedSignals.Voltage;
using OxyPlot;

namespace Oscilloscope.Data.CalculatedSignals
{
    public class CalculatedSignalData : ChartData
    {
        private readonly CalculatedSignalFormula mFormula;
        private readonly Dictionary<string, FormulaInputValue> mSourceSignals;
        private string mChannel;
        private readonly DataPoint[] mXPointsDefault;
        private readonly bool mCopySourcePoints;

        /// <summary>
        /// Setting a channel also nulls the base fields mPhysicalQuantity and mUnit; GetTitle
        /// prefers this value over ChartName.
        /// </summary>
        public string Channel
        {
            get => mChannel;
            set
            {
                mChannel = value;
                mPhysicalQuantity = null;
                mUnit = null;
            }
        }

        public CalculatedSignalFormula Formula => mFormula;

        public Dictionary<string, FormulaInputValue> SourceSignals => mSourceSignals;

        public CalculatedSignalData(string channel, bool rmsValues, int frequency, CalculatedSignalFormula formula, Dictionary<string, FormulaInputValue> sourceSignals, double[,,] coefficientDFT, int countPointPeriod, DataPoint[] pointsDefault = null, bool copySource = false)
            : base(EChartType.Analog)
        {
            mCopySourcePoints = copySource;
            arms = rmsValues;
            Frequency = frequency;
            mChannel = channel;
            mFormula = formula;
            mSourceSignals = sourceSignals;
            OriginalUnit = mFormula.Unit;
            ShowRms = mFormula.ShowRms;
            ShowA1 = mFormula.ShowA1;
            mXPointsDefault = pointsDefault;

            ChartName = BuildChartName();
            OriginType = EOriginType.Calculate;

            SetPoints();
            InitChartData(coefficientDFT, countPointPeriod);
        }

        public void SetPoints()
        {
            var cd = GetFirstChart();
            // The default points are used only when no input has a chart; with neither, the method
            // returns and no points are set.
            var xpoints = cd?.Points ?? mXPointsDefault;
            if (xpoints == null)
                return;

            if (cd != null)
            {
                Primary = cd.Primary;
                Secondary = cd.Secondary;
                ProvidesSecondary = cd.ProvidesSecondary;
            }

            int len = xpoints.Length;
            if (len <= 0)
                return;
            var newPC = new DataPointComplex[len];
            for (var i = 0; i < len; i++)
            {
                // Indices run from 0 upward with one call each, which formulas that keep a call
                // counter or sample buffer between calls depend on.
                if (mFormula.UseCalculatePoint)
                {
                    newPC[i] = mFormula.CalculatePoint(mSourceSignals, i);
                }
                else
                {
                    newPC[i] = mFormula.Calculate(GetComplexFromSignals(mSourceSignals, i));
                }

                // A null result, as returned when a formula's input check fails, becomes Y 0 at
                // the source X; a result at X 0 keeps its Y, A1 and A2 but takes the source X.
                if (newPC[i] == null)
                {
                    newPC[i] = new DataPointComplex(new DataPoint(xpoints[i].X, 0), 0);
                }
                else if (newPC[i].Point.X == 0)
                {
                    newPC[i] = new DataPointComplex(new DataPoint(xpoints[i].X, newPC[i].Point.Y), newPC[i].A1, newPC[i].A2);
                }
            }

            // The source X array is passed on only when copySource was set; otherwise null is
            // passed.
            SetPoints(newPC, mFormula.DerivativeModifier, mCopySourcePoints ? xpoints : null);
        }

        /// <summary>
        /// A chart input contributes its ComplexValues entry at xIndex in place of its PointValue,
        /// and an input without a chart contributes PointValue unchanged, so xIndex must be within
        /// every chart's ComplexValues.
        /// </summary>
        public static Dictionary<string, DataPointComplex> GetComplexFromSignals(Dictionary<string, FormulaInputValue> baseSignals, int xIndex)
        {
            var baseComplex = new Dictionary<string, DataPointComplex>(baseSignals.Count);
            foreach (var pair in baseSignals)
            {
                var val = pair.Value.PointValue;
                var chartData = pair.Value.ChartDataValue;
                if (chartData != null)
                {
                    val = chartData.ComplexValues[xIndex];
                }
                baseComplex.Add(pair.Key, val);
            }
            return baseComplex;
        }

        /// <summary>
        /// Returns the chart of the first entry in dictionary enumeration order that has one, or
        /// null when there are no inputs or none has a chart.
        /// </summary>
        private ChartData GetFirstChart()
        {
            ChartData first = null;
            if (mSourceSignals != null)
            {
                foreach (var input in mSourceSignals)
                {
                    var cd = input.Value.ChartDataValue;
                    if (cd != null)
                    {
                        first = cd;
                        break;
                    }
                }
            }
            return first;

        }

        /// <summary>
        /// Example: ShortName U1 with charts Ua, Ub, Uc gives U1(Ua,Ub,Uc); with no chart inputs it
        /// gives U1(), and with no input dictionary it returns null.
        /// </summary>
        private string BuildChartName()
        {
            if (mSourceSignals == null)
                return null;

            var sb = new StringBuilder();
            sb.Append(mFormula.ShortName);
            sb.Append('(');
            var first = sb.Length;
            foreach (var input in mSourceSignals)
            {
                var chartData = input.Value.ChartDataValue;
                if (chartData != null)
                {
                    sb.Append(chartData.ChartName);
                    sb.Append(',');
                }
            }
            // The trailing comma is removed only if a name was added after the opening
            // parenthesis.
            if (sb.Length > first)
                sb.Remove(sb.Length - 1, 1);
            sb.Append(')');
            return sb.ToString();
        }

        protected override string GetTitle() => Channel ?? ChartName;

        /// <summary>
        /// One formula input: a chart read per index, or, when the chart is null, a fixed
        /// PointValue. Constructors taking a Complex set Y to its magnitude, and those without a
        /// DataPoint set X to 0.
        /// </summary>
        public class FormulaInputValue
        {
            public ChartData ChartDataValue;

            public DataPointComplex PointValue;

            public FormulaInputValue(ChartData cd, DataPointComplex v = null)
            {
                ChartDataValue = cd;
                PointValue = v;
            }

            public FormulaInputValue(ChartData cd, DataPoint dp, Complex v) : this(cd,
                new DataPointComplex(new DataPoint(dp.X, v.Magnitude), v))
            {
            }

            public FormulaInputValue(ChartData cd, DataPoint dp, double v) : this(cd,
                new DataPointComplex(new DataPoint(dp.X, v), v))
            {
            }

            public FormulaInputValue(ChartData cd, Complex v) :
                this(cd, new DataPointComplex(new DataPoint(0, v.Magnitude), v))
            { }

            public FormulaInputValue(ChartData cd, double v) :
                this(cd, new DataPointComplex(new DataPoint(0, v), v))
            { }
        }
    }
}
