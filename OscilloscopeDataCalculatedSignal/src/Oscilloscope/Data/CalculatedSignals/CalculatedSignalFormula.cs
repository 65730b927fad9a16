using System;
using System.Collections.Generic;
using System.Numerics;
using OxyPlot;
using static Oscilloscope.Data.ChartData;

namespace Oscilloscope.Data.CalculatedSignals
{
    /// <summary>
    /// Base of all calculated signal formulas: one output point from the input values at one index.
    /// </summary>
    public abstract class CalculatedSignalFormula
    {
        public const string XKey = "XKey";
        public const string UseValueKey = "UseValueKey";
        public const string LKey = "LKey";
        public const string SectionNumberKey = "SectionNumberKey";
        public const string kpKey = "kpKey";
        public const string dFiKey = "dFiKey";
        public const string HarmonicNumberKey = "HarmonicNumberKey";
        public const string tthrKey = "tthrKey";

        protected string mUnit;
        protected string mFriendlyName;
        protected string mShortName;
        protected string mFormulaImageName;
        protected bool mShowRms = true;
        protected bool mShowA1 = true;
        protected bool mDisplayOnVectorChart = true;
        protected bool mUseComplexChartFormula;
        protected bool mUsePointValues;

        /// <summary>
        /// True when the last call found its input data missing or invalid.
        /// </summary>
        public bool mErrorInputValue;

        public string Unit => mUnit;
        public string FriendlyName => mFriendlyName;
        public string ShortName => mShortName;
        public bool ShowRms => mShowRms;
        public bool ShowA1 => mShowA1;
        public bool DisplayOnVectorChart => mDisplayOnVectorChart;
        public virtual bool UseCalculatePoint => false;
        public virtual Func<double, double> DerivativeModifier => null;

        public bool UsePointValues
        {
            get => mUsePointValues;
            set => mUsePointValues = value;
        }

        public abstract DataPointComplex Calculate(Dictionary<string, DataPointComplex> values);

        public virtual DataPointComplex ComplexChartFormula(Dictionary<string, DataPointComplex> values) => Calculate(values);

        public virtual DataPointComplex CalculatePoint(Dictionary<string, CalculatedSignalData.FormulaInputValue> sourceSignals, int index) =>
            Calculate(CalculatedSignalData.GetComplexFromSignals(sourceSignals, index));

        /// <summary>
        /// The name lists hold alternatives (and keys read only behind ContainsKey), so a listed key
        /// may be absent; a listed key that is present must have a value, and at least one must be present.
        /// </summary>
        protected bool IsInputDataCorrect(string prefix, Dictionary<string, DataPointComplex> values, string[] names)
        {
            if (values == null)
                return false;
            bool any = false;
            foreach (var name in names)
                if (values.TryGetValue(prefix + name, out var v))
                {
                    if (v == null)
                        return false;
                    any = true;
                }
            return any;
        }

        protected DataPointComplex MakeDataPointComplex(double x, double y) =>
            new DataPointComplex(new DataPoint(x, y), new Complex(y, 0));

        protected DataPointComplex MakeDataPointComplex(double x, Complex a1) =>
            new DataPointComplex(new DataPoint(x, a1.Magnitude), a1);

        protected DataPointComplex MakeDataPointComplex(double x, double y, Complex a1, Complex a2) =>
            new DataPointComplex(new DataPoint(x, y), a1, a2);

        /// <summary>
        /// Wraps angle into (min, max] with period max − min, e.g. 340° gives −20° for ±180°.
        /// </summary>
        protected double ToCorrectAngleRange(double angle, double max, double min)
        {
            double period = max - min;
            return angle - period * Math.Ceiling((angle - max) / period);
        }
    }
}
