using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using CalcEngine;
using static Oscilloscope.Data.ChartData;

namespace Oscilloscope.Data.CalculatedSignals
{
    /// <summary>
    /// User formula: an expression over named input signals, e.g. "Ua-Ub". The first and second
    /// harmonics are the expression over the inputs' phasors, the point value is the expression
    /// over their instantaneous values (MGN(x) takes instantaneous values inside phasors too).
    /// </summary>
    public class ExpressionFormula : CalculatedSignalFormula
    {
        private readonly Expression mExpression;

        /// <summary>
        /// Raises ExpressionException when the expression cannot be parsed.
        /// </summary>
        public ExpressionFormula(string name, string expression, string unit, CultureInfo culture)
        {
            mExpression = Expression.Parse(expression, culture);
            ExpressionString = expression;
            mUnit = unit;
            mFriendlyName = name;
            mShortName = name;
        }

        public string ExpressionString { get; }

        /// <summary>
        /// Input names used by the expression, each the key of one input signal.
        /// </summary>
        public IReadOnlyDictionary<string, int> Variables => mExpression.Variables;

        public override DataPointComplex Calculate(Dictionary<string, DataPointComplex> values)
        {
            if (!mExpression.Variables.Keys.All(k => values.TryGetValue(k, out var v) && v != null))
            {
                mErrorInputValue = true;
                return null;
            }
            mErrorInputValue = false;

            var y = mExpression.Evaluate((k, instantaneous) => values[k].Point.Y, true);
            var a1 = mExpression.Evaluate((k, instantaneous) => instantaneous ? values[k].Point.Y : values[k].A1);
            var a2 = mExpression.Evaluate((k, instantaneous) => instantaneous ? values[k].Point.Y : values[k].A2);
            return MakeDataPointComplex(0, y.Real, a1, a2);
        }
    }
}
