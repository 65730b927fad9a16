/*
 * Holds one plotted signal: its measured points, the points actually displayed, and values derived
 * from them on demand. SetPoints and SetCoefficient refill Points and reset every cached array to
 * null and every cached bound to NaN. Each getter then rebuilds its cache on first read. A1Points,
 * A2Points and ImPoints come from ComplexValues, which is computed from Points and the DFT
 * coefficients that InitChartData stores. InitChartData rescales Points and PointsOriginal by the
 * unit prefix, so it needs them filled whenever the unit carries a prefix. NaN marks a bound that
 * has not been computed yet.
 */
using System;
using System.Numerics;
using System.Xml.Serialization;
using Oscilloscope.Common;
using OxyPlot;

namespace Oscilloscope.Data
{
    /// <summary>
    /// Данные о данном источнике данных - графике функции
    /// </summary>
    public class ChartData
    {
        /// <summary>
        /// Sets the window length for both the CalcFourier calls and RmsPoints. Assigning it
        /// directly does not clear caches that are already built; only SetPoints or SetCoefficient
        /// does.
        /// </summary>
        public        int CountPointPeriod; // кол-во точек в одном периоде (на оси Абсцисс)
        private const char ChartTypeSymbolAnalog = 'А';
        private const char ChartTypeSymbolDiscrete = 'Д';
        /// <summary>
        /// Fixed by the constructor for the object's lifetime; it chooses between computing
        /// harmonics and filling them with NaN in ComplexValues.
        /// </summary>
        private readonly EChartType mChartType;

        /// <summary>
        /// Измеренные значения
        /// </summary>
        public DataPoint[] PointsOriginal; 

        /// <summary>
        /// Отображаемое значение (с учетом перепива к диффиринциалу или интегралу)
        /// </summary>
        public DataPoint[] Points;
        
        /// <summary>
        /// Значения дискретных функций
        /// </summary>
        public DataPoint[] DiscretePoints;

        /// <summary>
        /// Either adopted from the array passed to SetPoints or built lazily by the ComplexValues
        /// getter.
        /// </summary>
        private DataPointComplex[]   mComplexValues;
        private DataPoint[]          mA1Points;
        private DataPoint[]          mA2Points;
        private DataPoint[]          mRmsPoints;
        private DataPoint[]          mImPoints;
        /// <summary>
        /// True only when SetPoints received at least one point whose first-harmonic real part is
        /// not NaN.
        /// </summary>
        private bool                 mComplexValuesAreSet;
        private string               mChartName;
        protected string             mPhysicalQuantity;
        protected string             mUnit;
        protected UnitType           mUnitType;
        /// <summary>
        /// Stays null until InitChartData runs, and is passed unchanged to every CalcFourier call.
        /// </summary>
        private double[,,]           mCoefficientDFT;
        // Нужны для быстрого рассчета значений осей у пиков
        internal double A; // амплитуда сигнала
        internal double B; //   Смещение сигнала по оси Y
        /// <summary>
        /// Each bound starts as NaN, and its getter fills it on first read. SetPoints and
        /// SetCoefficient put it back to NaN so the next read recomputes it.
        /// </summary>
        protected double          mXMin = double.NaN; // минимальное значение по оси Х
        protected double          mXMax = double.NaN; //    максимальное значение по оси Х
        protected double          mYMin = double.NaN; //    минимальное значение по оси Y
        protected double          mYMax = double.NaN; //    максимальное значение по оси Y
        protected double          mA1Min = double.NaN; //    минимальное значение первой гармоники по оси Y
        protected double          mA1Max = double.NaN; //    максимальное значение первой гармоники по оси Y
        protected double          mA2Min = double.NaN; //    минимальное значение второй гармоники по оси Y
        protected double          mA2Max = double.NaN; //    максимальное значение второй гармоники по оси Y
        protected double          mImMin = double.NaN; // минимальная мнимая часть гармоники
        protected double          mImMax = double.NaN; //  максимальная мнимая часть гармоники
        protected double          mRmsMin = double.NaN; //    минимальное действующее значение
        protected double          mRmsMax = double.NaN; //    максимальное действующее значение
        internal double DataMin; // Минимальное значение данных - для базовых гармоник
        internal double DataMax; // Максимальное значение данных - для базовых гармоник
        
        public string ChartName
        {
            // Appends Phase after a space, so a name "U" with Phase "A" reads "U A". A null or
            // blank Phase adds nothing.
            get { return mChartName + (String.IsNullOrWhiteSpace(Phase) ? "" : " " + Phase); }
            set
            {
                mChartName = value;
                // A rename drops the cached quantity, so it is derived again from the new name; the
                // unit stays, as the points keep the scale it names.
                mPhysicalQuantity = null;
            }
        }

        /// <summary>
        /// Returns the stored name without the phase suffix.
        /// </summary>
        public string ChartNameOriginal => mChartName;

        public EOriginType OriginType { get; set; } = EOriginType.Measure;

        public EChartType ChartType => mChartType;

        public char ChartTypeSymbol
        {
            get
            {
                // Any value outside the two declared members, for example an integer cast to the
                // enum, shows as '?'.
                switch (mChartType)
                {
                    case EChartType.Analog:
                        return ChartTypeSymbolAnalog;
                    case EChartType.Discrete:
                        return ChartTypeSymbolDiscrete;
                    default:
                        return '?';
                }
            }
        }

        /// <summary>
        ///  название графика в панели информации
        /// </summary>
        public string Title => GetTitle();

        /// <summary>
        /// Физическая величина
        /// </summary>
        public string PhysicalQuantity
        {
            get
            {
                // Derived from Title, which GetTitle overrides can change. An empty result is not
                // treated as cached, so the lookup runs again on every read until it returns text.
                if (String.IsNullOrEmpty(mPhysicalQuantity))
                    mPhysicalQuantity = OscConstants.GetPhysicalQuantity(Title);
                return mPhysicalQuantity;
            }
        }

        /// <summary>
        /// Наименование единицы измерения
        /// </summary>
        public string Unit
        {
            get
            {
                // Falls back to OriginalUnit, or to "" when that is null. An empty result is
                // looked up again on each read.
                if (String.IsNullOrEmpty(mUnit))
                    mUnit = OriginalUnit ?? String.Empty;
                return mUnit;
            }
            set { mUnit = value; }
        }

        /// <summary>
        /// Тип единицы измерения
        /// </summary>
        public UnitType UnitType
        {
            get
            {
                // An Undefined stored type is never overwritten here: the type is derived from
                // Unit afresh on every read.
                if (mUnitType == UnitType.Undefined)
                    return OscConstants.GetUnitType(Unit);
                return mUnitType;
            }
            set { mUnitType = value; }
        }

        public DataPointComplex[] ComplexValues
        {
            get
            {
                // Values adopted by SetPoints are returned as they are. Otherwise, for analog
                // charts, each point gets its first and second harmonic from CalcFourier for that
                // index, the period length and the harmonic number 1 or 2. Discrete charts get NaN
                // harmonics, and null or empty Points leave the result null.
                if (mComplexValues == null)
                    if (Points != null && Points.Length > 0)
                    {
                        if (ChartType == EChartType.Analog)
                        {
                            mComplexValues = new DataPointComplex[Points.Length];
                            for (int i = 0; i < Points.Length; i++)
                                mComplexValues[i] = new DataPointComplex(
                                    Points[i],
                                    OscMath.CalcFourier(Points, i, CountPointPeriod, 1, mCoefficientDFT),
                                    OscMath.CalcFourier(Points, i, CountPointPeriod, 2, mCoefficientDFT)
                                    );
                        }
                        else
                        {
                            mComplexValues = new DataPointComplex[Points.Length];
                            for (int i = 0; i < Points.Length; i++)
                                mComplexValues[i] = new DataPointComplex(Points[i]);
                        }
                    }

                return mComplexValues;
            }
        }
        
        public DataPoint[] A1Points
        {
            get
            {
                // Magnitude of the first harmonic at each point's X. For discrete charts the NaN
                // harmonics give NaN magnitudes.
                if (mA1Points == null)
                    if (ComplexValues != null && ComplexValues.Length > 0)
                    {
                        int length = ComplexValues.Length;
                        mA1Points = new DataPoint[length];
                        for (int i = 0; i < length; i++)
                            mA1Points[i] = new DataPoint(ComplexValues[i].Point.X, ComplexValues[i].A1.Magnitude);
                    }
                return mA1Points;
            }
        }

        public DataPoint[] A2Points
        {
            get
            {
                if (mA2Points == null)
                    if (ComplexValues != null && ComplexValues.Length > 0)
                    {
                        int length = ComplexValues.Length;
                        mA2Points = new DataPoint[length];
                        for (int i = 0; i < length; i++)
                            mA2Points[i] = new DataPoint(ComplexValues[i].Point.X, ComplexValues[i].A2.Magnitude);
                    }
                return mA2Points;
            }
        }

        /// <summary>
        /// Действующее значение за период, оканчивающийся точкой (амплитудное, если arms == false);
        /// NaN, пока окно не заполнено.
        /// </summary>
        public DataPoint[] RmsPoints
        {
            get
            {
                // Each entry covers the last CountPointPeriod points ending at i. With a period of
                // 4, entries 0 to 2 stay NaN and entry 3 uses points 0 to 3. The cost grows as the
                // length times the period.
                if (mRmsPoints == null)
                    if (Points != null && Points.Length > 0)
                    {
                        int length = Points.Length;
                        mRmsPoints = new DataPoint[length];
                        for (int i = 0; i < length; i++)
                        {
                            double rms = double.NaN;
                            // A period of 0 or less leaves every entry NaN.
                            if (CountPointPeriod > 0 && i >= CountPointPeriod - 1)
                            {
                                double sum = 0;
                                for (int k = i - CountPointPeriod + 1; k <= i; k++)
                                    sum += Points[k].Y * Points[k].Y;
                                // Y values 1, -1, 1, -1 sum to 4 when squared, and sqrt(4/4) gives
                                // 1. When arms is false that result is multiplied by
                                // OscMath.SQRT2.
                                rms = Math.Sqrt(sum / CountPointPeriod) * (arms ? 1 : OscMath.SQRT2);
                            }
                            mRmsPoints[i] = new DataPoint(Points[i].X, rms);
                        }
                    }
                return mRmsPoints;
            }
        }

        /// <summary>
        /// Мнимая часть первой гармоники
        /// </summary>
        public DataPoint[] ImPoints
        {
            get
            {
                // Imaginary part of the first harmonic, taken from the same ComplexValues as
                // A1Points.
                if (mImPoints == null)
                    if (ComplexValues != null && ComplexValues.Length > 0)
                    {
                        int length = ComplexValues.Length;
                        mImPoints = new DataPoint[length];
                        for (int i = 0; i < length; i++)
                            mImPoints[i] = new DataPoint(ComplexValues[i].Point.X, ComplexValues[i].A1.Imaginary);
                    }
                return mImPoints;
            }
        }

        /// <summary>
        /// Минимальное значение по оси Х
        /// </summary>
        public double XMin
        {
            get
            {
                // Takes the first point's X without scanning, so it equals the smallest X only
                // when the points are ordered by X.
                if (Double.IsNaN(mXMin))
                    if (Points != null && Points.Length > 0)
                        mXMin = Points[0].X;
                return mXMin;
            }
        }

        /// <summary>
        /// Максимальное значение по оси Х
        /// </summary>
        public double XMax
        {
            get
            {
                if (Double.IsNaN(mXMax))
                    if (Points != null && Points.Length > 0)
                        mXMax = Points[Points.Length - 1].X;
                return mXMax;
            }
        }

        /// <summary>
        /// Минимальное значение по оси Y
        /// </summary>
        public double YMin
        {
            get
            {
                // Fills mYMin and mYMax in one pass, so YMax finds its value already cached. Y
                // values 3, -2, 5 give -2 and 5. NaN values fail both comparisons and are skipped,
                // and if every Y is NaN the bounds stay at Double.MaxValue and Double.MinValue.
                if (Double.IsNaN(mYMin))
                    if (Points != null && Points.Length > 0)
                    {
                        mYMin = Double.MaxValue;
                        mYMax = Double.MinValue;
                        foreach (DataPoint point in Points)
                        {
                            if (point.Y < mYMin)
                                mYMin = point.Y;
                            if (point.Y > mYMax)
                                mYMax = point.Y;
                        }
                    }

                return mYMin;
            }
        }

        /// <summary>
        /// Максимальное значение по оси Y
        /// </summary>
        public double YMax
        {
            get
            {
                // Runs the same shared pass as YMin, so whichever getter is read first fills both
                // bounds.
                if (Double.IsNaN(mYMax))
                    if (Points != null && Points.Length > 0)
                    {
                        mYMin = Double.MaxValue;
                        mYMax = Double.MinValue;
                        foreach (DataPoint point in Points)
                        {
                            if (point.Y < mYMin)
                                mYMin = point.Y;
                            if (point.Y > mYMax)
                                mYMax = point.Y;
                        }
                    }

                return mYMax;
            }
        }

        /// <summary>
        /// Минимальное значение первой гармоники по оси Y
        /// </summary>
        public double A1Min
        {
            get
            {
                // Scans A1Points in the same way and fills mA1Max too. For discrete charts every
                // magnitude is NaN, so the bounds stay at Double.MaxValue and Double.MinValue.
                if (Double.IsNaN(mA1Min))
                    if (A1Points != null && A1Points.Length > 0)
                    {
                        mA1Min = Double.MaxValue;
                        mA1Max = Double.MinValue;
                        foreach (DataPoint point in A1Points)
                        {
                            if (point.Y < mA1Min)
                                mA1Min = point.Y;
                            if (point.Y > mA1Max)
                                mA1Max = point.Y;
                        }
                    }

                return mA1Min;
            }
        }

        /// <summary>
        /// Максимальное значение первой гармоники по оси Y
        /// </summary>
        public double A1Max
        {
            get
            {
                // Runs the same shared pass as A1Min over A1Points.
                if (Double.IsNaN(mA1Max))
                    if (A1Points != null && A1Points.Length > 0)
                    {
                        mA1Min = Double.MaxValue;
                        mA1Max = Double.MinValue;
                        foreach (DataPoint point in A1Points)
                        {
                            if (point.Y < mA1Min)
                                mA1Min = point.Y;
                            if (point.Y > mA1Max)
                                mA1Max = point.Y;
                        }
                    }

                return mA1Max;
            }
        }

        /// <summary>
        /// Минимальное значение второй гармоники по оси Y
        /// </summary>
        public double A2Min
        {
            get
            {
                // Scans A2Points in the same way and fills mA2Max as well.
                if (Double.IsNaN(mA2Min))
                    if (A2Points != null && A2Points.Length > 0)
                    {
                        mA2Min = Double.MaxValue;
                        mA2Max = Double.MinValue;
                        foreach (DataPoint point in A2Points)
                        {
                            if (point.Y < mA2Min)
                                mA2Min = point.Y;
                            if (point.Y > mA2Max)
                                mA2Max = point.Y;
                        }
                    }

                return mA2Min;
            }
        }

        /// <summary>
        /// Максимальное значение второй гармоники по оси Y
        /// </summary>
        public double A2Max
        {
            get
            {
                // Runs the same shared pass as A2Min over A2Points.
                if (Double.IsNaN(mA2Max))
                    if (A2Points != null && A2Points.Length > 0)
                    {
                        mA2Min = Double.MaxValue;
                        mA2Max = Double.MinValue;
                        foreach (DataPoint point in A2Points)
                        {
                            if (point.Y < mA2Min)
                                mA2Min = point.Y;
                            if (point.Y > mA2Max)
                                mA2Max = point.Y;
                        }
                    }

                return mA2Max;
            }
        }

        /// <summary>
        /// Минимальное действующее значение
        /// </summary>
        public double RmsMin
        {
            get
            {
                // The NaN entries at the start of RmsPoints, before the window fills, are skipped
                // by the comparisons inside SetMinMax.
                SetMinMax(RmsPoints, ref mRmsMin, ref mRmsMax);
                return mRmsMin;
            }
        }

        /// <summary>
        /// Максимальное действующее значение
        /// </summary>
        public double RmsMax
        {
            get
            {
                SetMinMax(RmsPoints, ref mRmsMin, ref mRmsMax);
                return mRmsMax;
            }
        }

        /// <summary>
        /// Минимальная мнимая часть гармоники
        /// </summary>
        public double ImMin
        {
            get
            {
                // Shares one pass with ImMax through the same pair of fields.
                SetMinMax(ImPoints, ref mImMin, ref mImMax);
                return mImMin;
            }
        }

        /// <summary>
        /// Максимальная мнимая часть гармоники
        /// </summary>
        public double ImMax
        {
            get
            {
                SetMinMax(ImPoints, ref mImMin, ref mImMax);
                return mImMax;
            }
        }

        /// <summary>
        /// Минимум и максимум по Y за один проход, пока они не найдены (NaN)
        /// </summary>
        private static void SetMinMax(DataPoint[] points, ref double min, ref double max)
        {
            // Once min holds a number, max is taken as set in the same pass. Null or empty input
            // leaves both at NaN, so a later call tries again.
            if (!Double.IsNaN(min) || points == null || points.Length == 0)
                return;
            min = Double.MaxValue;
            max = Double.MinValue;
            foreach (DataPoint point in points)
            {
                if (point.Y < min)
                    min = point.Y;
                if (point.Y > max)
                    max = point.Y;
            }
        }

        public LocationType Location;
        public string OriginalUnit;
        /// <summary>
        /// Read only while RmsPoints is being built. Changing it afterwards does not rescale a
        /// cached mRmsPoints.
        /// </summary>
        public bool arms;             // true, если эффективные значения (иначе - амплитудные значения)
        /// <summary>
        /// Set by SetPoints from the spacing between the first two points.
        /// </summary>
        public double ResolutionX; // Число человческих секунд на пиксел (только для осциллограмм)
        public string Phase;
        public int SectionNumber;
        public double Primary = 1;
        public double Secondary = 1;
        public int Frequency = 50;
        public bool ProvidesSecondary = true;
        public bool UseMultipleUnit = true;
        public bool ShowRms = true;
        public bool ShowA1 = true;
        public OxyColor DataColor = OxyColors.Undefined;
        public LineStyle DataLineStyle = LineStyle.None;

        /// <summary>
        /// The chart type cannot be changed after construction.
        /// </summary>
        public ChartData(EChartType chartType = EChartType.Analog)
        {
            mChartType = chartType;
        }

        /// <summary>
        /// Stores the coefficients and the period, then converts the points to base units. Points
        /// already in mComplexValues or in the cached bounds are not cleared here.
        /// </summary>
        public void InitChartData(double[,,] coefficientDFT, int countPointPeriod)
        {
            mCoefficientDFT = coefficientDFT;
            CountPointPeriod = countPointPeriod;
            SetInternationalSystemUnits();
        }

        /// <summary>
        /// Перевод в единицы изменения СИ
        /// </summary>
        public void SetInternationalSystemUnits()
        {
            // Reads through the Unit getter, so an unset unit falls back to OriginalUnit.
            string unit = Unit;
            if (unit.Length > 0)
            {
                // Returns a power of ten and may rewrite unit through ref; the rest of the method
                // works with the rewritten string. A power of 3 gives a coefficient of 1000,
                // turning a Y of 2.5 into 2500.
                int power = OscConstants.GetPowByPrefix(ref unit);
                double coefficient = Math.Pow(10, power);
                // Both arrays are scaled so that SetCoefficient, which rebuilds Points from
                // PointsOriginal, keeps the converted scale. A coefficient of exactly 1 skips the
                // loop.
                if (coefficient != 1)
                    for (int i = 0; i < Points.Length; i++)
                    {
                        Points[i] = new DataPoint(Points[i].X, Points[i].Y * coefficient);
                        PointsOriginal[i] = new DataPoint(PointsOriginal[i].X, PointsOriginal[i].Y * coefficient);
                    }

                UnitType = OscConstants.GetUnitType(unit);
            }

            // If the unit string yields no type, the unit implied by the physical quantity, and so
            // by the title, is tried instead.
            if (UnitType == UnitType.Undefined)
            {
                unit = OscConstants.GetUnit(PhysicalQuantity);
                UnitType = OscConstants.GetUnitType(unit);
            }

            // A known type replaces the string with that type's local unit name. Otherwise unit
            // keeps whatever the earlier steps left.
            if (UnitType != UnitType.Undefined)
            {
                unit = OscConstants.GetLocalUnitByType(UnitType);
            }

            Unit = unit;
            
            // Only plane-angle and temperature charts get false. Every other type, Undefined
            // included, gets true.
            UseMultipleUnit = UnitType != UnitType.PlaneAngle && UnitType != UnitType.Temperature;
        }

        /// <summary>
        /// Функция, возвращающая название графика
        /// </summary>
        protected virtual string GetTitle()
        {
            // Overrides change Title and, through it, the lazily derived PhysicalQuantity.
            return ChartName;
        }

        /// <summary>
        /// Установка значений графика
        /// </summary>
        /// <param name="complexValues">Комплексное значение</param>
        /// <param name="derivativeModifier">Модификатор дифференциала или интеграла</param>
        /// <param name="sourcePoints">Точки, подставляемые в комплексные значения</param>
        public void SetPoints(DataPointComplex[] complexValues, Func<double, double> derivativeModifier = null,
            DataPoint[] sourcePoints = null)
        {
            // Every cache is cleared before the input is checked, so null or empty input leaves
            // the chart with null Points and no cached values. DiscretePoints is not touched.
            Points = null;
            PointsOriginal = null;
            mComplexValues = null;
            mA1Points = null;
            mA2Points = null;
            mRmsPoints = null;
            mImPoints = null;
            mRmsMin = Double.NaN;
            mRmsMax = Double.NaN;
            mComplexValuesAreSet = false;
            mXMin = Double.NaN;
            mXMax = Double.NaN;
            mYMin = Double.NaN;
            mYMax = Double.NaN;
            mA1Min = Double.NaN;
            mA1Max = Double.NaN;
            mA2Min = Double.NaN;
            mA2Max = Double.NaN;
            mImMin = Double.NaN;
            mImMax = Double.NaN;
            if (complexValues == null || complexValues.Length == 0)
                return;

            int len = complexValues.Length;
            // Stays true only if every point's A1.Real is NaN. If any point carries a real first
            // harmonic, the whole array is adopted as ComplexValues; otherwise it is rebuilt
            // lazily from Points.
            bool is1HarmNaN = true;
            
            Points = new DataPoint[len];
            PointsOriginal = new DataPoint[len];
            for (int i = 0; i < len; i++)
            {
                Points[i] = complexValues[i].Point;
                PointsOriginal[i] = complexValues[i].Point;
                is1HarmNaN = is1HarmNaN && Double.IsNaN(complexValues[i].A1.Real);
            }

            // Backward difference: entry i gets the slope from point i-1 to point i passed through
            // derivativeModifier. X 0 and 0.001 with Y 0 and 2 give a slope of 2000. Equal
            // consecutive X values produce an infinite or NaN slope. Points still holds the inputs
            // while this loop reads it.
            if (derivativeModifier != null)
            {
                for (int i = 1; i < len; i++)
                    PointsOriginal[i] = new DataPoint(Points[i].X,
                        derivativeModifier((Points[i].Y - Points[i - 1].Y) / (Points[i].X - Points[i - 1].X)));

                // The first point has no predecessor, so it is given derivativeModifier(0).
                PointsOriginal[0] = new DataPoint(Points[0].X, derivativeModifier(0));
                // PointsOriginal now holds the modified values, so a later SetCoefficient scales
                // the derivative or integral, not the raw signal.
                for (int i = 0; i < len; i++)
                    Points[i] = PointsOriginal[i];
            }

            mComplexValuesAreSet = !is1HarmNaN;
            if (mComplexValuesAreSet)
            {
                // The caller's array itself is kept, so the replacements below also change the
                // caller's elements. Their Point members are the unmodified inputs, not the
                // derivativeModifier result.
                mComplexValues = complexValues;
                // В случае оволнового графика брать точки из векторного - из-за того, что угол может повторяться
                if (sourcePoints != null && sourcePoints.Length == len)
                {
                    for (int i = 0; i < len; i++)
                    {
                        // The two-argument constructor keeps A1 but sets A2 to NaN for every
                        // replaced entry.
                        mComplexValues[i] = new DataPointComplex(sourcePoints[i], mComplexValues[i].A1);
                    }
                }
            }

            // A single point gives a resolution of 0.
            ResolutionX = Points.Length > 1 ? Math.Abs(Points[1].X - Points[0].X) : 0.0;
        }

        /// <summary>
        /// Rebuilds Points from PointsOriginal rather than from Points, so repeated calls do not
        /// compound: a coeff of 2 turns an original Y of 1.5 into 3 every time. It needs
        /// PointsOriginal filled by SetPoints with data.
        /// </summary>
        public void SetCoefficient(double coeff = 1)
        {
            if (Double.IsNaN(coeff))
                coeff = 1;
            for (int i = 0, len = PointsOriginal.Length; i < len; i++)
                Points[i] = new DataPoint(PointsOriginal[i].X, PointsOriginal[i].Y * coeff);
            mXMin = Double.NaN;
            mXMax = Double.NaN;
            mYMin = Double.NaN;
            mYMax = Double.NaN;
            // Complex values adopted in SetPoints are dropped as well. ComplexValues is then
            // recomputed from the scaled Points through CalcFourier, with NaN harmonics on
            // discrete charts.
            mComplexValues = null;
            mA1Points = null;
            mA1Min = Double.NaN;
            mA1Max = Double.NaN;
            mA2Points = null;
            mA2Min = Double.NaN;
            mA2Max = Double.NaN;
            mImMin = Double.NaN;
            mImMax = Double.NaN;
            mRmsPoints = null;
            mImPoints = null;
            mRmsMin = Double.NaN;
            mRmsMax = Double.NaN;
        }

        /// <summary>
        /// An immutable point with its first and second harmonic. A harmonic that is not known is
        /// stored as NaN in both parts.
        /// </summary>
        public class DataPointComplex
        {
            public readonly DataPoint Point;
            public readonly Complex A1;
            public readonly Complex A2;

            public DataPointComplex(DataPoint point, Complex a1, Complex a2)
            {
                Point = point;
                A1 = a1;
                A2 = a2;
            }

            /// <summary>
            /// Used by SetPoints when it swaps in sourcePoints; it leaves A2 unknown.
            /// </summary>
            public DataPointComplex(DataPoint point, Complex complexValue) : this(point, complexValue,
                new Complex(Double.NaN, Double.NaN))
            {
            }

            /// <summary>
            /// Used for discrete charts, where no harmonics are computed.
            /// </summary>
            public DataPointComplex(DataPoint point) : this(point, new Complex(Double.NaN, Double.NaN),
                new Complex(Double.NaN, Double.NaN))
            {
            }
        }

        public enum EChartType
        {
            Analog = 0, // Аналоговый
            Discrete = 1 // дискретный
        }

        // Тип источника данных
        public enum EOriginType
        {
            Measure = 0, // Измеренный - выбирающийся на графике
            Calculate = 1 //      Вычисляемый
        }
    }
}
