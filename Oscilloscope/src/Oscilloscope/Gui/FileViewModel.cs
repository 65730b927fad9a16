/*
 * Acts as the view model of one loaded oscillogram. It wraps each channel of a FileDataModel in a
 * ChartViewModel held in ChartViews and keeps every chart on one shared X window (PlotXLeft,
 * PlotXLength, PlotXStep) by zooming axis 0 of each chart's PlotModel. The window stays unknown
 * until a chart model first updates; PlotModel0_Updated then calls InitPlotXValues and
 * AnalyzeOscilStart, and every later zoom or pan calls InitPlotXValues before clamping to the data
 * range. Two PlotCursor objects, driven by clicks, keys and MoveCursor, are drawn across all
 * charts and feed the cursor readouts, while mViewport, set from outside, limits live dragging and
 * Scroll to the PlotViews on screen. The remaining methods round-trip display settings, add
 * calculated or combined signals, export charts to Word and build the БАВР and φмч reports from
 * channels found by name, section number and phase.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Reporting;
using OxyPlot.Series;
using Oscilloscope.Common;
using Oscilloscope.Data;
using Oscilloscope.Data.CalculatedSignals;
using Oscilloscope.Data.CalculatedSignals.Power;
using Oscilloscope.Data.CalculatedSignals.Voltage;
using Oscilloscope.Data.ComtradeFileFormat;
using Oscilloscope.Gui.CalculatedSignals;
using Oscilloscope.Gui.Cursors;
using MicrosoftOfficeHelper.Word;
using OxyPlot.Annotations;
using ReportingHelper;
using PlotView = OxyPlot.Wpf.PlotView;

namespace Oscilloscope.Gui
{
	/// <summary>
	/// ChartViews is the list every operation walks. Item property, mouse and key handlers are
	/// attached in ChartViewsOnCollectionChanged when charts enter it, so a chart reaches the
	/// selection propagation and cursor clicks only by being in that collection.
	/// </summary>
	public sealed class FileViewModel : PaneViewModel
	{
		/// <summary>
		/// Colour index markers read by AddCalculatedSignal and AddCombinedSignal. DEFAULT is
		/// passed on to ChartViewModel unchanged. SEQUENCE is replaced by the number of charts
		/// whose ChartOne is CalculatedSignalData, so successive calls get 0, 1, 2 and so on.
		/// </summary>
		internal const int PLOT_COLOR_INDEX_DEFAULT = -1;
		internal const int PLOT_COLOR_INDEX_SEQUENCE = -2;
		internal const double MarginLeft = 0;
		internal const double PlotPaddingLeft = 0;
		internal const double PlotPaddingRight = 5;
		internal const double PlotPaddingTop = 0;
		internal const double PlotPaddingBottom = 0;
		internal const double PlotXMarginTop = 0;
		internal const double PlotXMarginRight = 17;
		internal const double PlotXMarginBottom = 15;
		internal const double ScrollXMarginLeft = 0;
		internal const double ScrollXMarginLeftOffset = -20;

		/// <summary>
		/// Starting value of OscillogramHeight. ChangeChartHeight later keeps it between
		/// CHART_HEIGHT_MIN and CHART_HEIGHT_MAX.
		/// </summary>
		private const double OscillogramHeightDefault = 100;
		/// <summary>
		/// Fixed height returned by OscillogramDiscreteHeight; unlike OscillogramHeight it has no
		/// setter.
		/// </summary>
		private const double OscillogramDiscreteHeightDefault = 40;

		/// <summary>
		/// Window length in X units used by ResetOscillogramXAxis, and the smallest right edge
		/// AnalyzeOscilStart opens. ZoomXAxis(xMin, xMax) still clips it to the data maximum.
		/// </summary>
		private const double PLOT_MAX_DEFAULT = 1000;
		/// <summary>
		/// Upper bound for PlotXStep. Each range change sets the step to the smaller of this and a
		/// quarter of the window, so a 200-unit window gives a step of 50 and a 1000-unit window
		/// gives 100.
		/// </summary>
		private const double STEP_DEFAULT = 100;
		/// <summary>
		/// ZoomXAxis(coeff) refuses any resulting window shorter than this and returns false, so
		/// repeated zooming in stops at this width.
		/// </summary>
		private const double LENGTH_ZOOM_MIN = 20;

		/// <summary>
		/// Pixel size of vector-diagram plots added to Word reports by AnalyzeSection, ReportBavr
		/// and AnalyzePhi.
		/// </summary>
		private const double REPORT_PLOT_WIDTH_DEFAULT = 1000;
		private const double REPORT_PLOT_HEIGHT_DEFAULT = 1000;
		/// <summary>
		/// Image width of each chart in ExportCharts; the image height there is taken from the
		/// current OscillogramHeight.
		/// </summary>
		private const int REPORT_PLOT_WIDTH_EXPORT_CHART = 700;

		/// <summary>
		/// Limits and step of ChangeChartHeight. From the default 100 a decrease stays at 100, and
		/// 79 increases reach the 800 cap.
		/// </summary>
		private const double CHART_HEIGHT_MIN = 100;
		private const double CHART_HEIGHT_MAX = 800;
		private const double CHART_HEIGHT_STEP = 10;

		/// <summary>
		/// Unit label of the X axis. Times printed in the reports, and the X values added to
		/// Data.StartTime with AddMilliseconds, are in this unit.
		/// </summary>
		private const string PlotAxisXUnit = "мс";

		/// <summary>
		/// A discrete channel name must contain every fragment here, ignoring case, for
		/// AnalyzeCursorInit to treat it as the oscillogram start signal.
		/// </summary>
		private static readonly string[] BUILTIN_OSC_START_NAMES = new[] { "Пуск", "осц" };
		/// <summary>
		/// Fallback colour of ThemeColorBrush, also used when a null brush is assigned.
		/// </summary>
		public static readonly Color ThemeColorDefault = Color.FromRgb(236, 241, 249);

		#region Extended class

		/// <summary>
		/// One row of the БАВР report table. A row holds either fixed numbers or values read from a
		/// chart's complex A1 at one sample index. ReportBavr binds report columns to Number, Name
		/// and the four *Display properties by name, so renaming them breaks the table.
		/// </summary>
		private class BavrReportTableItem
		{
			/// <summary>
			/// Used when a format string field is null. A whitespace format instead means no format
			/// specifier at all.
			/// </summary>
			private const string ValueFormatStringDefault = "F3";

			private readonly string mName;
			/// <summary>
			/// mChart supplies the values. mChartZero, when set, is the phase reference, so Angle
			/// becomes relative to that chart.
			/// </summary>
			private readonly ChartViewModel mChart, mChartZero;

			public int Number { get; private set; }
			/// <summary>
			/// mName is a composite format whose {0} receives Unit. For example, "Voltage, {0}/deg"
			/// with Unit "В" yields "Voltage, В/deg", and a null Unit inserts nothing.
			/// </summary>
			public string Name { get { return string.Format(mName, Unit ?? string.Empty); } }
			public string Unit;
			public double PrimaryValue { get; set; }
			public string PrimaryValueFormatString;
			public double SecondaryValue { get; set; }
			public string SecondaryValueFormatString;
			public double TransformationRatio { get; set; }
			public string TransformationRatioFormatString;
			public double Angle { get; set; }
			public string AngleFormatString;

			public string PrimaryValueDisplay
			{
				get
				{
					// NaN means no value and leaves the cell empty. This is how ReportBavr blanks
					// single cells after the rows are built.
					if (Double.IsNaN(PrimaryValue)) return string.Empty;
					string u = Unit ?? string.Empty;
					// GetMultipleUnit returns the number to print and may replace the unit through
					// the ref argument. The display therefore shows the pair it returns, not
					// PrimaryValue and Unit as stored.
					double v = OscConstants.GetMultipleUnit(PrimaryValue, ref u);
					string f = PrimaryValueFormatString ?? ValueFormatStringDefault;
					// With the default "F3" the pattern becomes "{0:F3} {1}". A blank format gives
					// "{0} {1}", which prints the number with its default formatting.
					if (!string.IsNullOrWhiteSpace(f)) f = ":" + f;
					return string.Format("{0" + f + "} {1}", v, u);
				}
			}
			public string SecondaryValueDisplay
			{
				get
				{
					// Same rules as PrimaryValueDisplay, using SecondaryValueFormatString; NaN
					// gives an empty cell.
					if (Double.IsNaN(SecondaryValue)) return string.Empty;
					string u = Unit ?? string.Empty;
					double v = OscConstants.GetMultipleUnit(SecondaryValue, ref u);
					string f = SecondaryValueFormatString ?? ValueFormatStringDefault;
					if (!string.IsNullOrWhiteSpace(f)) f = ":" + f;
					return string.Format("{0" + f + "} {1}", v, u);
				}
			}
			public string AngleDisplay
			{
				get
				{
					// The angle is printed as a bare number with no unit and no rescaling, using
					// AngleFormatString or F3.
					return (!Double.IsNaN(Angle)) ?
						Angle.ToString(AngleFormatString ?? ValueFormatStringDefault)
						: string.Empty;
				}
			}
			public string TransformationRatioDisplay
			{
				get
				{
					// Printed as a bare number; NaN gives an empty cell.
					return (!Double.IsNaN(TransformationRatio)) ?
						TransformationRatio.ToString(TransformationRatioFormatString ?? ValueFormatStringDefault)
						: string.Empty;
				}
			}

			/// <summary>
			/// Fixed-value row. The values default to NaN, so any value not given shows as an empty
			/// cell. With no chart, SetPointIndex leaves these values untouched.
			/// </summary>
			public BavrReportTableItem(int number, string name,
				double primaryValue = Double.NaN, double secondaryValue = Double.NaN, double transformationRatio = Double.NaN, double angle = Double.NaN)
			{
				Number = number;
				mName = name;
				PrimaryValue = primaryValue;
				SecondaryValue = secondaryValue;
				TransformationRatio = transformationRatio;
				Angle = angle;
				mChart = null;
				mChartZero = null;
			}
			/// <summary>
			/// Chart-backed row: the values are read at once through SetPointIndex. A null chart
			/// leaves all four numbers at 0, not NaN, because SetPointIndex returns before
			/// assigning them.
			/// </summary>
			public BavrReportTableItem(int number, string name, ChartViewModel chart, long pointIndex, ChartViewModel chartZero = null)
			{
				Number = number;
				mName = name;
				mChart = chart;
				mChartZero = chartZero;
				SetPointIndex(pointIndex);
			}
			/// <summary>
			/// Copies the identity, references and formats of src and re-reads the chart at a new
			/// sample. The values themselves are not copied: a row without a chart comes out with
			/// all four numbers at 0. ReportBavr therefore sets rows 9, 18 and 25 of its second
			/// table afterwards.
			/// </summary>
			public BavrReportTableItem(BavrReportTableItem src, long pointIndex)
			{
				Number = src.Number;
				mName = src.mName;
				mChart = src.mChart;
				mChartZero = src.mChartZero;
				Unit = src.Unit;
				PrimaryValueFormatString = src.PrimaryValueFormatString;
				SecondaryValueFormatString = src.SecondaryValueFormatString;
				TransformationRatioFormatString = src.TransformationRatioFormatString;
				AngleFormatString = src.AngleFormatString;
				SetPointIndex(pointIndex);
			}

			/// <summary>
			/// Recomputes all four values from the chart at pointIndex. The index must lie inside
			/// the chart's ComplexValues, and inside mChartZero's when that chart is set.
			/// </summary>
			public void SetPointIndex(long pointIndex)
			{
				if (mChart == null) return;
				TransformationRatio = mChart.TransformationRatio;
				// A1 is the complex value stored for that sample. Its magnitude and phase feed
				// both the value and the angle below.
				Complex c = mChart.ChartOne.ComplexValues[pointIndex].A1;
				if (mChartZero != null)
				{
					// Rotates the phasor by the reference phase while keeping its magnitude. For
					// example, a phase of 30° with a reference phase of 10° gives a phasor at 20°.
					double m = c.Magnitude, a = c.Phase;
					c = mChartZero.ChartOne.ComplexValues[pointIndex].A1;
					c = Complex.FromPolarCoordinates(m, a - c.Phase);
				}
				// Both sides start from the same scalar, then one of them is scaled by
				// TransformationRatio. For a record that provides secondary values, a value of 100
				// with a ratio of 10 gives primary 1000 and secondary 100.
				PrimaryValue = SecondaryValue = OscMath.ComplexToValue(c);
				if (mChart.ChartOne.ProvidesSecondary)
					PrimaryValue *= TransformationRatio;
				else
					SecondaryValue *= TransformationRatio;
				// Phase is in radians, so it is converted to degrees for the Angle column.
				Angle = c.Phase * 180 / Math.PI;
			}
		}

		public enum ChartInsertPosition
		{
			None = 0,
			AfterAnalog = 1,
			AtTheEnd = 2
		}

		#endregion

		/// <summary>
		/// mPlotXMaximum starts at 0, which InitPlotXValues reads as "range not yet known". The
		/// range is filled from the first chart model that has a usable line series.
		/// </summary>
		private double mPlotXMaximum;
		private double mPlotXMinimum;
		private double mPlotXStep = STEP_DEFAULT;
		private double mPlotXLeft;
		/// <summary>
		/// These three flags and mStrokeThickness come from ApplyProperties. mMoveVisibleCursor
		/// lets cursor drags and selection follow only the PlotViews found in mViewport;
		/// mUseBarsForDiscrete is passed to each new ChartViewModel.
		/// </summary>
		private bool mMoveVisibleCursor = true, mMarkersVisible = true, mUseBarsForDiscrete = true;
		private double mStrokeThickness;
		/// <summary>
		/// Container searched for PlotView children. While it is null, Scroll does nothing, and
		/// cursor drags and line selection are not mirrored onto the other plots.
		/// </summary>
		public FrameworkElement mViewport;
		#region Cursors variables
		private double mCursorThickness = 1.1;

		/// <summary>
		/// XY and X name the two cursors. All redraws both through the reset path of MoveCursor,
		/// and Last is resolved to whichever cursor moved most recently.
		/// </summary>
		public enum CursorType
		{
			XY = 0,
			X = 1,
			All = 2,
			Last = 3
		}

		/// <summary>
		/// Updated by MoveCursor and by cursor events. It only ever holds XY or X, so
		/// CursorType.Last resolves to one real cursor.
		/// </summary>
		private CursorType CursorLast = CursorType.XY;

		public readonly bool ExtendedMode;
		/// <summary>
		/// Признак того, что нужно сразу же копировать исходные точки.
		/// </summary>
		public readonly bool CopySourcePoints;

		/// <summary>
		/// Только для спец. операций (например, анализ последовательности начала осцилограммы),
		/// пепреключения ведут себя весьма тормозно :( хуже тормозят при снижении частоты.
		/// Для таких случаев специально добавленная переменная.
		/// </summary>
		public bool DontProcessSelectedCharts;

		/// <summary>
		/// mCursorXY follows left clicks and mCursorX follows right clicks. CursorXDifference is
		/// mCursorX.X minus mCursorXY.X.
		/// </summary>
		private readonly PlotCursor mCursorXY;
		private readonly PlotCursor mCursorX;
		#endregion

		/// <summary>
		/// Owner of the dialogs opened here, such as the name prompt of AddCombinedSignal.
		/// </summary>
		public readonly Window ParentWindow;

		#region Диапазон значений сигналов по оси X

		/// <summary>
		/// Максимальное значение сигналов. Толко чтение.
		/// </summary>
		public double PlotXMaximum { get { return mPlotXMaximum; } }
		/// <summary>
		/// Минимальное значение сигналов. Толко чтение.
		/// </summary>
		public double PlotXMinimum { get { return mPlotXMinimum; } }
		/// <summary>
		/// Шаг перемещения. Толко чтение.
		/// </summary>
		public double PlotXStep { get { return mPlotXStep; } }
		/// <summary>
		/// Левый отображаемый сигнал. Чтение-запись.
		/// </summary>
		public double PlotXLeft
		{
			get { return mPlotXLeft; }
			set
			{
				// Assignments go through SetXAxisLeft, so the stored left edge is clamped to keep
				// the whole window inside the data range.
				SetXAxisLeft(value);
			}
		}
		/// <summary>
		/// Длина отображаемого диапазона сигналов. Чтение-запись.
		/// </summary>
		public double PlotXLength
		{
			// Set only by InitPlotXValues and the zoom methods. It stays 0 until the range is
			// known, and ZoomXAxis(coeff) refuses to act while it is 0.
			get;
			private set;
		}
		/// <summary>
		/// Правый отображаемый сигнал. Толко чтение.
		/// </summary>
		public double PlotXRight { get { return mPlotXLeft + PlotXLength; } }

		#endregion

		#region Margin/Padding X Axis

		public Thickness PlotXMargin { get { return new Thickness(MarginLeft, PlotXMarginTop, PlotXMarginRight, PlotXMarginBottom); } }
		public Thickness PlotXPadding { get { return new Thickness(PlotPaddingLeft, PlotPaddingTop, PlotPaddingRight, PlotPaddingBottom); } }

		#endregion

		#region Cursor

		public double CursorThickness
		{
			get { return mCursorThickness; }
			set
			{
				// Non-positive values are ignored, so the thickness ApplyProperties later uses for
				// every LineAnnotation stays above 0.
				if (value <= 0 || mCursorThickness == value) return;
				mCursorThickness = value;
				// The new thickness is pushed to both cursors at once, so lines drawn later use it
				// as well.
				if (mCursorXY != null) mCursorXY.CursorThickness = mCursorThickness;
				if (mCursorX != null) mCursorX.CursorThickness = mCursorThickness;
				RaisePropertyChanged("CursorThickness");
			}
		}

		private double mOscillogramHeight = OscillogramHeightDefault;
		public string ValueXUnit
		{
			get { return PlotAxisXUnit; }
		}
		public double CursorXYValueX
		{
			// Reads straight from the cursor. Cursor_CursorXPropertyChanged raises the change
			// notification for this and the other cursor readouts.
			get { return mCursorXY.X; }
		}
		public int ClosestPointIndex
		{
			get { return mCursorXY.ClosestPointIndex; }
		}
		public double CursorXValueX
		{
			get { return mCursorX.X; }
		}
		public double CursorXDifference
		{
			// Signed distance from the XY cursor to the X cursor in X units. With XY at 40 and X
			// at 65 it is 25; with the cursors swapped it is -25.
			get { return mCursorX.X - mCursorXY.X; }
		}

		public Visibility CursorXYVisibility
		{
			// Hidden rather than Collapsed keeps the readout's layout space while the cursor is
			// off.
			get { return mCursorXY.IsVisible ? Visibility.Visible : Visibility.Hidden; }
		}
		public Visibility CursorXVisibility
		{
			get { return mCursorX.IsVisible ? Visibility.Visible : Visibility.Hidden; }
		}

		#endregion

		/// <summary>
		/// Контейнер загруженного файла.
		/// </summary>
		public FileDataModel Data
		{
			get;
			internal set;
		}
		public FileDataModel FileData => Data;
		public ObservableCollection<ChartViewModel> ChartViews
		{
			get;
			private set;
		}
		public IEnumerable<ChartViewModel> CalculatedChartViews
		{
			// Filters on the data type of each chart, so combined signals from AddCombinedSignal
			// are counted here only if their ChartOne is CalculatedSignalData.
			get { return ChartViews.Where(cvm => cvm.ChartOne is CalculatedSignalData); }
		}
		public double PlotXHeight { get { return 50; } }
		private int mMode = 0;
		/// <summary>
		/// Stored and round-tripped through ApplyProperties and GetProperties; nothing in this
		/// class reads it for any other purpose.
		/// </summary>
		public int Mode { get { return mMode; } }
		public double OscillogramHeight
		{
			get { return mOscillogramHeight; }
			set
			{
				if (mOscillogramHeight == value) return;
				mOscillogramHeight = value;
				RaisePropertyChanged("OscillogramHeight");
			}
		}
		public double OscillogramDiscreteHeight
		{
			get { return OscillogramDiscreteHeightDefault; }
		}
		private double _maxWidth = 140;
		public double TextPanelMaxWidth
		{
			get { return _maxWidth; }
			set
			{
				// SetTextPanelMaxWidth only raises this value, so the panel width grows to fit the
				// widest label and never shrinks back.
				if (_maxWidth == value)
					return;
				_maxWidth = value;
				RaisePropertyChanged("TextPanelMaxWidth");
			}
		}

		private SolidColorBrush mThemeColorBrush = new SolidColorBrush(ThemeColorDefault);
		public SolidColorBrush ThemeColorBrush
		{
			get { return mThemeColorBrush; }
			set
			{
				if (mThemeColorBrush == value) return;
				mThemeColorBrush = value;
				// A null assignment is turned into a brush of ThemeColorDefault, so bindings never
				// see null.
				if (mThemeColorBrush == null)
					mThemeColorBrush = new SolidColorBrush(ThemeColorDefault);
				RaisePropertyChanged("ThemeColorBrush");
			}
		}
		public int Frequency
		{
			get { return Data.Frequency; }
			set
			{
				// A non-positive frequency is replaced by 50 before the comparison. Setting 0
				// while the record is at 50 therefore changes nothing.
				if (value <= 0) value = 50;
				if (Data.Frequency == value) return;
				Data.Frequency = value;
				// Each chart receives the new frequency so that its own calculations follow the
				// record.
				foreach (var c in ChartViews)
					c.Frequency = value;
				RaisePropertyChanged("Frequency");
			}
		}

		public string FilePath
		{
			get { return Data?.FilePath; }
		}
		private RelayCommand _closeCommand;
		public ICommand CloseCommand
		{
			get
			{
				// The command is created on first access and reused after that. Executing it only
				// raises ModelClosed; listeners do the actual closing.
				return _closeCommand ?? (_closeCommand = new RelayCommand(p =>
				{
					OnClose();
				}));
			}
		}
		public event EventHandler ModelClosed;

		/// <summary>
		/// Initialised in the constructor from the first channel: true when that channel does not
		/// provide secondary values. Later changed only by SetChartCoeff.
		/// </summary>
		public bool IsTransformationRatio { get; set; }
		/// <summary>
		/// The transformation ratio applied (primary values for a secondary record), as last set through SetChartCoeff.
		/// </summary>
		public bool TransformationRatioChecked => IsTransformationRatio;
		public bool IsProVersion => SelbeNex.Helpers.Singleton.Instance.IsProVersion;
		/// <summary>
		/// Sample index of the oscillogram start found by AnalyzeOscilStart; -1 while not found.
		/// </summary>
		public int IndexStartTimeOscilloscope { get; private set; } = -1;
		public ZoneParameters.PDRZoneParameters PDRParameters { get; } = new ZoneParameters.PDRZoneParameters();
		public ZoneParameters.AngleZoneParameters AngleZoneParameters { get; } = new ZoneParameters.AngleZoneParameters();
		public ZoneParameters.PR21_Parameters PR21_Parameters { get; } = new ZoneParameters.PR21_Parameters();
		public ZoneParametrs.PR21_Parametrs PR21_Parametrs { get; } = new ZoneParametrs.PR21_Parametrs();
		private CalculationCircuitBreakingTime mCircuitBreakingTime;
		/// <summary>
		/// Breaker switching times from the discrete signals, computed on first use.
		/// </summary>
		public CalculationCircuitBreakingTime CircuitBreakingTime
		{
			get
			{
				// Calculated once from the charts present at first access. Charts added or changed
				// later do not update the cached result.
				if (mCircuitBreakingTime == null)
				{
					mCircuitBreakingTime = new CalculationCircuitBreakingTime();
					mCircuitBreakingTime.CalculateCircuitBreakingTime(ChartViews);
				}
				return mCircuitBreakingTime;
			}
		}
		public ChartViewModel ChartZero;
		/// <summary>
		/// SignalEditColor is raised with null args when a hooked chart reports SeriesColor.
		/// SignalChanged reports additions, removals, property changes and cursor moves.
		/// </summary>
		public event EventHandler SignalEditColor;
		public event EventHandler<SignalChangedEventArgs> SignalChanged;

		/// <summary>
		/// extendedMode and copySource are fixed for the object's life. copySource is later ORed
		/// with each formula's own flag in AddCalculatedSignal.
		/// </summary>
		public FileViewModel(FileDataModel fileData, Window parentWindow, bool extendedMode = false, bool copySource = false)
		{
			ParentWindow = parentWindow;
			ExtendedMode = extendedMode;
			CopySourcePoints = copySource;
			ChartViews = new ObservableCollection<ChartViewModel>();
			ChartViews.CollectionChanged += ChartViewsOnCollectionChanged;

			mCursorXY = new PlotCursor();
			mCursorX = new PlotCursor();
			mCursorXY.CursorXPropertyChanged += Cursor_CursorXPropertyChanged;
			mCursorX.CursorXPropertyChanged += Cursor_CursorXPropertyChanged;
			mCursorXY.CursorLineSelected += Cursor_CursorLineSelected;
			mCursorX.CursorLineSelected += Cursor_CursorLineSelected;

			// Reads the first channel before anything else, so fileData must hold at least one
			// chart or this line throws.
			bool isProtectionLogic = fileData.ChartData[0].ProvidesSecondary;

			IsTransformationRatio = !isProtectionLogic;
			Data = fileData;
			// With no file path the station name becomes the title; otherwise the file name
			// without its extension is used. ContentId repeats it.
			Title = (Data?.FilePath == null) ? Data?.StationName : Path.GetFileName(Path.GetFileNameWithoutExtension(Data.FilePath));
			ContentId = Title;
			// The handler is detached while the charts are generated. A single synthetic Add event
			// is then sent with the whole collection, so every generated chart gets its property,
			// mouse and key handlers exactly once.
			ChartViews.CollectionChanged -= ChartViewsOnCollectionChanged;
			GenerateDataPlotModel();
			ChartViews.CollectionChanged += ChartViewsOnCollectionChanged;
			ChartViewsOnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, ChartViews));
		}
		/// <summary>
		/// Alternates 0 and 1 over visible charts only. With charts A, B (hidden) and C, A gets 0
		/// and C gets 1, and B keeps its old index.
		/// </summary>
		private void SetChartViewsBackgroundColor()
		{
			int i = 0;
			foreach (var c in ChartViews.Where(c => c.IsVisible))
				c.BackgroundColorIndex = (i++) % 2;
		}

		/// <summary>
		/// Grows only: a width not larger than the current maximum is ignored.
		/// </summary>
		public void SetTextPanelMaxWidth(double w)
		{
			if (w <= TextPanelMaxWidth)
				return;
			TextPanelMaxWidth = w;
		}
		/// <summary>
		/// Central handler for chart property changes. Visibility and the three Display* flags set
		/// on one chart are copied to every selected chart. Every change that is not ignorable is
		/// then forwarded through SignalChanged.
		/// </summary>
		private void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (ChartViewModel.IGNORABLE_PROPERTIES.Contains(e.PropertyName)) return;
			var src = sender as ChartViewModel;
			if (src != null)
			{
				// Hiding or showing one chart applies the same state to all selected charts,
				// deselects them and recomputes the alternating backgrounds.
				if ("IsVisible".Equals(e.PropertyName))
				{
					bool v = src.IsVisible;
					foreach (var c in ChartViews.Where(c => c.IsSelected))
					{
						c.IsVisible = v;
						c.IsSelected = false;
					}
					SetChartViewsBackgroundColor();
				}
				else if ("DisplayOnVectorChart".Equals(e.PropertyName))
				{
					// DontProcessSelectedCharts suppresses copying to selected charts for one
					// change only. It is cleared right after, whether or not it was set.
					if (!DontProcessSelectedCharts)
					{
						bool v = src.DisplayOnVectorChart;
						foreach (var c in ChartViews.Where(c => c.IsSelected))
							c.DisplayOnVectorChart = v;
					}
					DontProcessSelectedCharts = false;
				}
				else if ("DisplayOnFrequencyChart".Equals(e.PropertyName))
				{
					if (!DontProcessSelectedCharts)
					{
						bool v = src.DisplayOnFrequencyChart;
						foreach (var c in ChartViews.Where(c => c.IsSelected))
							c.DisplayOnFrequencyChart = v;
					}
					DontProcessSelectedCharts = false;
				}
				else if ("DisplayOnComplexChart".Equals(e.PropertyName))
				{
					if (!DontProcessSelectedCharts)
					{
						bool v = src.DisplayOnComplexChart;
						foreach (var c in ChartViews.Where(c => c.IsSelected))
							c.DisplayOnComplexChart = v;
					}
					DontProcessSelectedCharts = false;
				}
			}
			// The forwarded event carries the sender and the property name, and src may be null
			// when the sender is not a ChartViewModel.
			if (SignalChanged == null) return;
			SignalChanged(this, new SignalChangedEventArgs(SignalChangeType.Changed, src, e.PropertyName));
		}
		public void ToggleA1ValueVisible()
		{
			// Each selected chart flips its own flag, so charts that started in different states
			// remain different after the toggle.
			foreach (var c in ChartViews.Where(c => c.IsSelected))
				c.A1Visible = !c.A1Visible;
		}
		public void ToggleRmsValueVisible()
		{
			foreach (var c in ChartViews.Where(c => c.IsSelected))
				c.RmsVisible = !c.RmsVisible;
		}
		/// <summary>
		/// Applies to selected charts only. When none is selected, a stop message is shown and
		/// nothing changes.
		/// </summary>
		public void SetYValueType(ChartViewModel.YValueTypes valueType)
		{
			bool any = false;
			foreach (var c in ChartViews.Where(c => c.IsSelected))
			{
				c.YValueType = valueType;
				any = true;
			}
			if (!any)
				MessageBox.Show("Не выбран сигнал для которого будет осуществлена данная операция.", "Сигнал не выбран", MessageBoxButton.OK, MessageBoxImage.Stop);
		}
		private void OnClose()
		{
			ModelClosed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Creates one ChartViewModel per channel, numbered in ChartData order. Updated is hooked
		/// on each model because the X range can only be read after a model has been drawn.
		/// </summary>
		private void GenerateDataPlotModel()
		{
			if (Data.ChartData.Count <= 0)
				return;
			int i = 0;
			foreach (var c in Data.ChartData)
			{
				// Units are already SI: ChartData.InitChartData converted them when the record was read.
				var m0 = new ChartViewModel(this, c, mUseBarsForDiscrete, i++);
				m0.Model.Updated += PlotModel0_Updated;
				m0.PropertyChanged += ChartViewModel_PropertyChanged;
			}
		}

		/// <summary>
		/// The first character of the unit is taken as a decimal prefix whenever it matches,
		/// whatever follows it, unless the whole unit is already a known one (so "Гц" stays
		/// hertz). The displayed and original points are both scaled, and the prefix
		/// is stripped from Unit and OriginalUnit. For example,
		/// "kV" with a value of 10 becomes 10000 "V". The unit must be non-empty.
		/// </summary>
		public void SetInternationalSystemUnits(ChartData chartData)
		{
			if (OscConstants.GetUnitType(chartData.Unit) != UnitType.Undefined)
				return;
			// Unit[0] throws on an empty unit. Only a recognised prefix character changes the
			// data; any other first character leaves the unit and values as they are.
			var unit = chartData.Unit[0];
			switch (unit)
			{
				// Micro prefix in Latin or Greek form. For example, 250 uA becomes 0.00025 with
				// unit "A".
				case 'u':
				case 'µ':
					for (int i = 0; i < chartData.Points.Length; i++)
					{
						chartData.Points[i] = new DataPoint(chartData.Points[i].X, chartData.Points[i].Y * Math.Pow(10, -6));
						chartData.PointsOriginal[i] = new DataPoint(chartData.PointsOriginal[i].X, chartData.PointsOriginal[i].Y * Math.Pow(10, -6));
					}
					chartData.Unit = chartData.Unit.Remove(0, 1);
					chartData.OriginalUnit = chartData.OriginalUnit.Remove(0, 1);
					break;
				case 'м':
					// When the second character has code 1082, the first two characters are
					// stripped and the values are scaled by 10^-6. Otherwise only the first
					// character is stripped and the scale is 10^-3.
					if (chartData.Unit.Length > 1 && (int)chartData.Unit[1] == 1082)
					{
						for (int i = 0; i < chartData.Points.Length; i++)
						{
							chartData.Points[i] = new DataPoint(chartData.Points[i].X, chartData.Points[i].Y * Math.Pow(10, -6));
							chartData.PointsOriginal[i] = new DataPoint(chartData.PointsOriginal[i].X, chartData.PointsOriginal[i].Y * Math.Pow(10, -6));
						}
						chartData.Unit = chartData.Unit.Remove(0, 2);
						chartData.OriginalUnit = chartData.OriginalUnit.Remove(0, 2);
					}
					else
					{
						for (int i = 0; i < chartData.Points.Length; i++)
						{
							chartData.Points[i] = new DataPoint(chartData.Points[i].X, chartData.Points[i].Y * Math.Pow(10, -3));
							chartData.PointsOriginal[i] = new DataPoint(chartData.PointsOriginal[i].X, chartData.PointsOriginal[i].Y * Math.Pow(10, -3));
						}
						chartData.Unit = chartData.Unit.Remove(0, 1);
						chartData.OriginalUnit = chartData.OriginalUnit.Remove(0, 1);
					}
					break;
				// Latin milli prefix: 5 mA becomes 0.005 with unit "A".
				case 'm':
					for (int i = 0; i < chartData.Points.Length; i++)
					{
						chartData.Points[i] = new DataPoint(chartData.Points[i].X, chartData.Points[i].Y * Math.Pow(10, -3));
						chartData.PointsOriginal[i] = new DataPoint(chartData.PointsOriginal[i].X, chartData.PointsOriginal[i].Y * Math.Pow(10, -3));
					}
					chartData.Unit = chartData.Unit.Remove(0, 1);
					chartData.OriginalUnit = chartData.OriginalUnit.Remove(0, 1);
					break;
				case 'k':
				case 'к':
					for (int i = 0; i < chartData.Points.Length; i++)
					{
						chartData.Points[i] = new DataPoint(chartData.Points[i].X, chartData.Points[i].Y * Math.Pow(10, 3));
						chartData.PointsOriginal[i] = new DataPoint(chartData.PointsOriginal[i].X, chartData.PointsOriginal[i].Y * Math.Pow(10, 3));
					}
					chartData.Unit = chartData.Unit.Remove(0, 1);
					chartData.OriginalUnit = chartData.OriginalUnit.Remove(0, 1);
					break;
				// Mega prefix in Latin or Cyrillic form: 2 MW becomes 2000000 with unit "W".
				case 'M':
				case 'М':
					for (int i = 0; i < chartData.Points.Length; i++)
					{
						chartData.Points[i] = new DataPoint(chartData.Points[i].X, chartData.Points[i].Y * Math.Pow(10, 6));
						chartData.PointsOriginal[i] = new DataPoint(chartData.PointsOriginal[i].X, chartData.PointsOriginal[i].Y * Math.Pow(10, 6));
					}
					chartData.Unit = chartData.Unit.Remove(0, 1);
					chartData.OriginalUnit = chartData.OriginalUnit.Remove(0, 1);
					break;
				// Giga prefix: every Y value is multiplied by 10^9. As with the other cases, X
				// values are kept and Points and PointsOriginal are walked with the same index, so
				// both arrays must have the same length.
				case 'G':
				case 'Г':
					for (int i = 0; i < chartData.Points.Length; i++)
					{
						chartData.Points[i] = new DataPoint(chartData.Points[i].X, chartData.Points[i].Y * Math.Pow(10, 9));
						chartData.PointsOriginal[i] = new DataPoint(chartData.PointsOriginal[i].X, chartData.PointsOriginal[i].Y * Math.Pow(10, 9));
					}
					chartData.Unit = chartData.Unit.Remove(0, 1);
					chartData.OriginalUnit = chartData.OriginalUnit.Remove(0, 1);
					break;
			}
		}
		/// <summary>
		/// Hooked on generated and calculated charts only; a combined signal from AddCombinedSignal
		/// is not subscribed here.
		/// </summary>
		private void ChartViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if ("SeriesColor".Equals(e.PropertyName) && SignalEditColor != null)
				SignalEditColor(this, null);
		}

		/// <summary>
		/// Returns true only when the dialog is confirmed and a colour was picked. Otherwise color
		/// stays OxyColors.Undefined.
		/// </summary>
		public static bool ShowColorPickerDialog(out OxyColor color, Window parentWindow = null, bool openState = false)
		{
			color = OxyColors.Undefined;
			var vm = new ColorPickerViewModel();
			vm.IsOpen = openState;
			var dlg = new ColorPickerWindow { DataContext = vm, Owner = parentWindow };
			bool result = dlg.ShowDialog() == true && vm.SelectedColor != null;
			if (result)
			{
				color = OxyConverter.ColorToOxyColor(vm.SelectedColor.Value);
			}
			return result;
		}

		#region PlotModel event handlers
		/// <summary>
		/// Handled is set only for the keys ProcessKey maps, so other keys keep their default
		/// behaviour.
		/// </summary>
		private void Model_KeyDown(object sender, OxyKeyEventArgs e)
		{
			e.Handled = ProcessKey(e.Key);
		}
		private void Model_MouseDown(object sender, OxyMouseDownEventArgs e)
		{
			var model = sender as PlotModel;
			if (model == null) return;
			// Alt with left or right clears the XY or X cursor, then redraws through the reset
			// path of MoveCursor. Alt with any other button does nothing.
			if (e.IsAltDown)
			{
				if (e.ChangedButton == OxyMouseButton.Left)
				{
					mCursorXY.ResetCursor();
					e.Handled = true;
				}
				else if (e.ChangedButton == OxyMouseButton.Right)
				{
					mCursorX.ResetCursor();
					e.Handled = true;
				}
				if (!e.Handled) return;
				MoveCursor();
				// The reset path does not notify, so the readouts are told of the removed cursor here.
				Cursor_CursorXPropertyChanged(null, null);
				return;
			}
			// Axis 0 is the time axis and axis 1 the value axis of every chart model. The click
			// position is converted to data coordinates and only its X is used.
			var axisX = model.Axes[0];
			var point = axisX.InverseTransform(e.Position.X, e.Position.Y, model.Axes[1]);
			// Left click places the XY cursor and right click the X cursor. Other buttons leave
			// the event unhandled.
			if (e.ChangedButton == OxyMouseButton.Left)
				e.Handled = MoveCursor(CursorType.XY, point.X);
			else if (e.ChangedButton == OxyMouseButton.Right)
				e.Handled = MoveCursor(CursorType.X, point.X);
		}
		private void Model_MouseWheel(object sender, OxyMouseWheelEventArgs e)
		{
			e.Handled = ProcessMouseWheel(e);
		}

		/// <summary>
		/// Each chart model runs this after each update until one succeeds. After the first success
		/// InitPlotXValues returns false for all models, so AnalyzeOscilStart runs once, and only
		/// the model that set the range detaches.
		/// </summary>
		private void PlotModel0_Updated(object sender, EventArgs e)
		{
			var plotModel0 = sender as PlotModel;
			if (!InitPlotXValues(plotModel0)) return;
			plotModel0.Updated -= PlotModel0_Updated;

			AnalyzeOscilStart();
		}
		/// <summary>
		/// Fills the X range once, while mPlotXMaximum is NaN or not positive. It returns true only
		/// on the call that actually set the range.
		/// </summary>
		private bool InitPlotXValues(PlotModel plotModel0 = null)
		{
			bool result = false;
			if (Double.IsNaN(mPlotXMaximum) || mPlotXMaximum <= 0)
			{
				mPlotXMinimum = 0;
				mPlotXStep = STEP_DEFAULT;
				mPlotXLeft = mPlotXMinimum;
				// Without a model argument, the first chart's model is used, which is how the zoom
				// methods trigger initialisation.
				if (plotModel0 == null && ChartViews.Count > 0)
					plotModel0 = ChartViews[0].Model;
				if (plotModel0 != null && plotModel0.Axes.Count > 0 && plotModel0.Series.Count > 0)
				{
					// The first series must be a LineSeries that already has data with MaxX above
					// 0. Until then the range stays unset and the call returns false.
					if (plotModel0.Series[0] is LineSeries series && series.MaxX > 0)
					{
						var axisX = plotModel0.Axes[0];
						mPlotXMinimum = axisX.ActualMinimum;
						mPlotXMaximum = axisX.ActualMaximum;
						PlotXLength = mPlotXMaximum - mPlotXMinimum;
						// The step is capped at a quarter of the data length. For example, a
						// 0..200 record gives a step of 50, and a 0..2000 record keeps 100.
						double d = PlotXLength / 4;
						if (mPlotXStep > d)
							mPlotXStep = d;
						result = true;
					}
				}

				// Notifications are raised even when the range could not be read yet, reporting
				// the reset minimum and left edge.
				RaisePropertyChanged("PlotXMaximum");
				RaisePropertyChanged("PlotXMinimum");
				RaisePropertyChanged("PlotXStep");
				RaisePropertyChanged("PlotXLeft");
				RaisePropertyChanged("PlotXRight");
			}
			return result;
		}

		/// <summary>
		/// Mirrors a cursor line selection onto every PlotView that is at least partly on screen.
		/// It needs mViewport and mMoveVisibleCursor.
		/// </summary>
		private void Cursor_CursorLineSelected(object sender, CursorLineSelectedEventArgs e)
		{
			var src = sender as PlotCursor;
			if (src == null || !mMoveVisibleCursor || mViewport == null) return;
			List<PlotView> lst = VisualHelper.FindVisualChildren<PlotView>(mViewport).ToList();
			foreach (var c in lst)
			{
				if (IsUserVisible(c, mViewport))
					src.SelectCursor(c.ActualModel, e.IsSelected);
			}
		}
		private void Cursor_CursorXPropertyChanged(object sender, CursorXPropertyChangedEventArgs e)
		{
			RaisePropertyChanged("CursorXYValueX");
			RaisePropertyChanged("CursorXValueX");
			RaisePropertyChanged("CursorXDifference");
			RaisePropertyChanged("CursorXYVisibility");
			RaisePropertyChanged("CursorXVisibility");
			// A null sender comes from Model_MouseDown after an Alt reset: only the readouts and
			// SignalChanged are raised.
			var src = sender as PlotCursor;
			if (src != null)
			{
				// While dragging, only the models of PlotViews on screen follow the cursor. When
				// the move ends, the X is corrected against the first chart through
				// PlotCursor.CorrectX and applied to every chart model.
				if (e.IsMoving)
				{
					if (mMoveVisibleCursor && mViewport != null)
					{
						List<PlotView> lst = VisualHelper.FindVisualChildren<PlotView>(mViewport).ToList();
						foreach (var c in lst)
						{
							if (IsUserVisible(c, mViewport))
								src.MoveCursor(c.ActualModel, e.NewValue);
						}
					}
				}
				else if (ChartViews.Count > 0)
				{
					var n = PlotCursor.CorrectX(ChartViews[0], e.NewValue, true);
					foreach (var c in ChartViews)
						src.MoveCursor(c.Model, n);
				}

				// Records which cursor moved, so CursorType.Last and the arrow keys act on it
				// next.
				if (src == mCursorXY)
					CursorLast = CursorType.XY;
				else if (src == mCursorX)
					CursorLast = CursorType.X;
			}

			if (SignalChanged!=null) SignalChanged(this, new SignalChangedEventArgs(SignalChangeType.SignalConverted));
		}
		private static bool IsUserVisible(FrameworkElement element, FrameworkElement container)
		{
			if (!element.IsVisible) return false;
			Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
			Rect rect = new Rect(0, 0, container.ActualWidth, container.ActualHeight);
			// The element counts as visible when its top-left or bottom-right corner lies inside
			// the container. An element larger than the container with both corners outside it
			// therefore counts as not visible.
			return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);
		}

		/// <summary>
		/// Places or steps one cursor across all charts, or with CursorType.All redraws both at
		/// their current X. A non-zero step moves the cursor from its closest point index by that
		/// many samples of the first chart, and ignores x.
		/// </summary>
		public bool MoveCursor(CursorType curType = CursorType.All, double x = 0, int step = 0)
		{
			var result = false;
			double x0 = mCursorXY.X, x1 = mCursorX.X;
			int xi0 = mCursorXY.ClosestPointIndex, xi1 = mCursorX.ClosestPointIndex;

			bool onReset = false;

			var charts = ChartViews.ToArray();
			// Samples of the first chart are the index grid for stepping. With no charts it is
			// null, so a step must not be requested then.
			DataPoint[] points = charts == null || charts.Length == 0 ? null : charts[0].ChartOne.Points;

			if (curType == CursorType.Last) curType = CursorLast;
			if (curType == CursorType.All)
			{
				onReset = true;
			}
			else if (curType == CursorType.XY)
			{
				CursorLast = curType;
				x0 = x;
				// The step applies only when the cursor already has a point index. The index is
				// clamped to the array: with 500 samples, index 0 and step -1 give points[0], and
				// index 499 and step 1 give points[499].
				if (step != 0 && xi0 >= 0)
				{
					int i0 = xi0 + step;
					if (i0 >= 0 && i0 < points.Length)
						x0 = points[i0].X;
					else if (i0 < 0)
						x0 = points[0].X;
					else if (i0 >= points.Length)
						x0 = points[points.Length - 1].X;
				}
				// A NaN position removes the cursor through the reset path instead of drawing it.
				if (double.IsNaN(x0)) onReset = true;
				else
				{
					mCursorXY.CreateCursor(charts, CursorFactory.CursorXYColor);
					mCursorXY.SetX(x0, charts);
				}
				result = true;
			}
			else if (curType == CursorType.X)
			{
				CursorLast = curType;
				x1 = x;
				if (step != 0 && xi1 >= 0)
				{
					int i1 = xi1 + step;
					if (i1 >= 0 && i1 < points.Length)
						x1 = points[i1].X;
					else if (i1 < 0)
						x1 = points[0].X;
					else if (i1 >= points.Length)
						x1 = points[points.Length - 1].X;
				}
				if (double.IsNaN(x1)) onReset = true;
				else
				{
					mCursorX.CreateCursor(charts, CursorFactory.CursorXColor, true);
					mCursorX.SetX(x1, charts);
				}
				result = true;
			}
			// The reset path removes the cursor lines of every model (setpoint lines stay). It then
			// redraws each cursor at its previous X unless that X is NaN. CursorType.All comes
			// here with both X values unchanged.
			if (onReset)
			{
				foreach (var c in ChartViews)
				{
					c.Model.InvalidatePlot(false);
				}
				mCursorXY.ResetCursor();
				mCursorX.ResetCursor();
				if (!double.IsNaN(x0))
				{
					mCursorXY.CreateCursor(charts, CursorFactory.CursorXYColor);
					mCursorXY.SetX(x0, charts, false);
				}
				if (!double.IsNaN(x1))
				{
					mCursorX.CreateCursor(charts, CursorFactory.CursorXColor, true);
					mCursorX.SetX(x1, charts, false);
				}
				result = true;
			}
			return result;
		}

		#endregion

		/// <summary>
		/// Shows the first PLOT_MAX_DEFAULT units from the data minimum. A shorter record is shown
		/// whole.
		/// </summary>
		public void ResetOscillogramXAxis()
		{
			SetXAxis(mPlotXMinimum, PLOT_MAX_DEFAULT);
		}
		/// <summary>
		/// Brings into view the PlotView step positions beyond the first (step &lt; 0) or last
		/// (step &gt; 0) one on screen. For example, with views 3 to 7 visible, step 1 brings view
		/// 8. Going past either end of the list does nothing.
		/// </summary>
		public void Scroll(int step)
		{
			if (mViewport == null || step == 0) return;
			List<PlotView> lst = VisualHelper.FindVisualChildren<PlotView>(mViewport).ToList();
			PlotView refPv = step < 0 ? lst.FirstOrDefault(p => IsUserVisible(p, mViewport)) : lst.LastOrDefault(p => IsUserVisible(p, mViewport));
			if (refPv == null) return;
			int refIndex = lst.IndexOf(refPv);
			if (refIndex < 0) return;
			int needIndex = refIndex + step;
			if (needIndex < 0 || needIndex >= lst.Count) return;
			lst[needIndex].BringIntoView();
		}

		#region Key and mouse processing

		/// <summary>
		/// Left and Right step the last-moved cursor by one sample, and Up and Down scroll by one
		/// plot. Subtract and Add zoom out or in by a factor of 2. NumPad1/3 step the XY cursor,
		/// NumPad4/6 step the X cursor, and NumPad2/8 lower or raise the chart height.
		/// </summary>
		public bool ProcessKey(OxyKey key)
		{
			bool handled = false;
			if (key == OxyKey.Left)
			{
				MoveCursor(CursorType.Last, step: -1);
				handled = true;
			}
			else if (key == OxyKey.Right)
			{
				MoveCursor(CursorType.Last, step: 1);
				handled = true;
			}
			else if (key == OxyKey.Up)
			{
				Scroll(step: -1);
				handled = true;
			}
			else if (key == OxyKey.Down)
			{
				Scroll(step: 1);
				handled = true;
			}
			else if (key == OxyKey.Subtract)
			{
				ZoomXAxis(coeff: -1);
				handled = true;
			}
			else if (key == OxyKey.Add)
			{
				ZoomXAxis(coeff: 1);
				handled = true;
			}
			else if (key == OxyKey.NumPad1)
			{
				MoveCursor(CursorType.XY, step: -1);
				handled = true;
			}
			else if (key == OxyKey.NumPad3)
			{
				MoveCursor(CursorType.XY, step: 1);
				handled = true;
			}
			else if (key == OxyKey.NumPad4)
			{
				MoveCursor(CursorType.X, step: -1);
				handled = true;
			}
			else if (key == OxyKey.NumPad6)
			{
				MoveCursor(CursorType.X, step: 1);
				handled = true;
			}
			else if (key == OxyKey.NumPad2)
			{
				ChangeChartHeight(true);
				handled = true;
			}
			else if (key == OxyKey.NumPad8)
			{
				ChangeChartHeight(false);
				handled = true;
			}
			return handled;
		}
		/// <summary>
		/// Only Shift or Alt wheel events are handled. Alt pans by PlotXStep in the wheel
		/// direction, Shift zooms by a factor of 2, and Alt wins when both are held.
		/// </summary>
		public bool ProcessMouseWheel(OxyMouseWheelEventArgs e)
		{
			bool isShift = (e.ModifierKeys & OxyModifierKeys.Shift) > 0, isAlt = (e.ModifierKeys & OxyModifierKeys.Alt) > 0;
			bool handled = isShift || isAlt;
			if (!handled) return handled;
			int direction = 0;
			if (e.Delta > 0) direction = 1;
			else if (e.Delta < 0) direction = -1;
			// A zero delta is still reported as handled when a modifier is down, but nothing
			// moves.
			if (direction == 0) return handled;
			if (isAlt)
			{
				// The assignment goes through the PlotXLeft setter, so the pan is clamped at both
				// ends of the data.
				PlotXLeft += direction * PlotXStep;
			}
			else if (isShift)
			{
				ZoomXAxis(direction);
			}
			return handled;
		}

		#endregion

		#region Collection Changed information

		/// <summary>
		/// Removed charts lose only ItemOnPropertyChanged. Added charts also get the mouse and key
		/// handlers on their PlotModel. Each batch raises one SignalChanged event, Removed or
		/// Added.
		/// </summary>
		private void ChartViewsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (INotifyPropertyChanged item in e.OldItems)
					item.PropertyChanged -= ItemOnPropertyChanged;
				SignalChanged?.Invoke(this, new SignalChangedEventArgs(SignalChangeType.Removed));
			}
			if (e.NewItems != null)
			{
				foreach (INotifyPropertyChanged item in e.NewItems)
				{
					item.PropertyChanged += ItemOnPropertyChanged;
					var chv = item as ChartViewModel;
					if (chv != null)
					{
						chv.Model.MouseDown += Model_MouseDown;
						chv.Model.KeyDown += Model_KeyDown;
					}
				}
				SignalChanged?.Invoke(this, new SignalChangedEventArgs(SignalChangeType.Added));
			}
		}

		#endregion

		#region Oscillogram position (zoom)

		/// <summary>
		/// Задать начало показа сигналов
		/// </summary>
		/// <param name="val">Координата x</param>
		public void SetXAxisLeft(double val)
		{
			// Initialises the range if needed, then clamps the left edge so the window fits. With
			// data 0..500 and a length of 100, a requested 450 becomes 400 and -10 becomes 0.
			InitPlotXValues();
			mPlotXLeft = val;
			if (mPlotXLeft > mPlotXMaximum - PlotXLength)
				mPlotXLeft = mPlotXMaximum - PlotXLength;
			if (mPlotXLeft < mPlotXMinimum)
				mPlotXLeft = mPlotXMinimum;
			ZoomXAxis(mPlotXLeft, mPlotXLeft + PlotXLength);
		}
		/// <summary>
		/// Задать маштаб по оси X
		/// </summary>
		/// <param name="coeff">Степень 2-ки (маштаб)</param>
		/// <returns>признак оказания воздействия</returns>
		public bool ZoomXAxis(double coeff = 0)
		{
			// coeff is a power of two: 1 halves the window (zoom in) and -1 doubles it. The !(>=)
			// test also rejects NaN and a zero-length window that was never initialised.
			InitPlotXValues();
			var len = PlotXLength / Math.Pow(2, coeff);
			if (!(len >= LENGTH_ZOOM_MIN)) return false;
			var dataLength = mPlotXMaximum - mPlotXMinimum;
			// Zooming out never goes beyond the whole record.
			if (len > dataLength) len = dataLength;
			var plotMid = mPlotXLeft + PlotXLength / 2;
			var cursorXYvalue = mCursorXY.X;
			// When the XY cursor is inside the window, it keeps its relative position. With the
			// window 0..200, the cursor at 50 and coeff 1, the new length is 100, len1 = 25, and
			// the window becomes 25..125. Otherwise the window keeps its centre.
			if (cursorXYvalue >= mPlotXLeft && cursorXYvalue <= PlotXRight)
			{
				var len1 = (cursorXYvalue - mPlotXLeft) / PlotXLength * len;
				mPlotXLeft = cursorXYvalue - len1;
			}
			else
			{
				mPlotXLeft = plotMid - len / 2;
			}
			// After the anchor, the window is clamped into the data range again before the length
			// is stored.
			if (mPlotXLeft > mPlotXMaximum - len) mPlotXLeft = mPlotXMaximum - len;
			if (mPlotXLeft < mPlotXMinimum) mPlotXLeft = mPlotXMinimum;
			PlotXLength = len;
			ZoomXAxis(mPlotXLeft, mPlotXLeft + PlotXLength);
			return true;
		}
		/// <summary>
		/// Задать диапазон по оси X
		/// </summary>
		/// <param name="xMin">Начало диапазона</param>
		/// <param name="xMax">Конец диапазона</param>
		public void ZoomXAxis(double xMin, double xMax)
		{
			// Clips the requested range to the data and resets the step to the smaller of 100 and
			// a quarter of the length. It then applies the range to axis 0 of every chart and
			// re-evaluates markers.
			InitPlotXValues();
			if (xMin < mPlotXMinimum) xMin = mPlotXMinimum;
			if (xMax > mPlotXMaximum) xMax = mPlotXMaximum;
			mPlotXLeft = xMin;
			PlotXLength = xMax - xMin;
			mPlotXStep = STEP_DEFAULT;
			double d = PlotXLength / 4;
			if (mPlotXStep > d)
				mPlotXStep = d;
			RaisePropertyChanged("PlotXLength");
			RaisePropertyChanged("PlotXLeft");
			RaisePropertyChanged("PlotXRight");
			RaisePropertyChanged("PlotXStep");
			foreach (var c in ChartViews)
			{
				var pm = c.Model;
				if (pm.Axes.Count > 0)
				{
					var axisX = pm.Axes[0];
					// OxyPlot's Axis.Zoom does nothing while IsZoomEnabled is false, so zoom is
					// enabled just for this call and disabled again. User zoom gestures on a
					// single chart stay off.
					axisX.IsZoomEnabled = true;
					axisX.Zoom(xMin, xMax);
					axisX.IsZoomEnabled = false;
				}
				SetPlotMarkers(c);
				pm.InvalidatePlot(false);
			}
		}

		public void SetXAxis(double start, double length)
		{
			InitPlotXValues();
			var len = length;
			// A non-positive length keeps the current window length and only moves its start.
			if (len <= 0) len = PlotXLength;
			ZoomXAxis(start, start + len);
		}

		#endregion

		#region Draw markers

		/// <summary>
		/// Shows circle markers on an analog line only when neighbouring samples are more than two
		/// marker sizes apart on screen. Discrete charts and non-line series are left as they are,
		/// and the method returns false for them.
		/// </summary>
		private bool SetPlotMarkers(ChartViewModel cv)
		{
			bool result = false;
			var pm = cv.Model;
			if (cv.ChartOne.ChartType != ChartData.EChartType.Discrete && pm.Series.Count > 0)
			{
				if (pm.Series[0] is LineSeries lines)
				{
					if (mMarkersVisible)
					{
						var step = 0.0;
						// Before layout a model's plot area can have zero width, so the first
						// chart's width is used instead.
						var width = pm.PlotArea.Width;
						if (width <= 0 && ChartViews.Count > 0) width = ChartViews[0].Model.PlotArea.Width;
						if (PlotXLength > 0)
							step = cv.ChartOne.ResolutionX / PlotXLength * width;
						result = step > lines.MarkerSize * 2;
					}
					lines.MarkerType = (result) ? MarkerType.Circle : MarkerType.None;
				}
			}
			return result;
		}
		private void SetPlotMarkersInvalidate(ChartViewModel cv)
		{
			SetPlotMarkers(cv);
			cv.Model.InvalidatePlot(false);
		}
		public void SetPlotMarkers()
		{
			foreach (var c in ChartViews)
				SetPlotMarkersInvalidate(c);
		}

		#endregion

		#region Chart Height

		/// <summary>
		/// Изменить высоту осцилограмм
		/// </summary>
		/// <param name="decrease">Признак уменьшения или увеличения высоты</param>
		public double ChangeChartHeight(bool decrease = false)
		{
			// Moves the height by CHART_HEIGHT_STEP and clamps to the limits. The setter raises a
			// change only when the value actually differs.
			var old = OscillogramHeight;
			double newHeight;
			if (decrease)
			{
				newHeight = old - CHART_HEIGHT_STEP;
				if (newHeight < CHART_HEIGHT_MIN)
					newHeight = CHART_HEIGHT_MIN;
			}
			else
			{
				newHeight = old + CHART_HEIGHT_STEP;
				if (newHeight > CHART_HEIGHT_MAX)
					newHeight = CHART_HEIGHT_MAX;
			}
			OscillogramHeight = newHeight;
			return mOscillogramHeight;
		}

		#endregion

		#region Save Load Properties

		/// <summary>
		/// Applies stored display settings, then restyles every chart even when props is null.
		/// Frequency is taken only for the active file.
		/// </summary>
		public void ApplyProperties(DocumentPropertiesModel props, bool isActiveFile)
		{
			bool refreshAnnotations = false;
			if (props != null)
			{
				mMode = props.Mode;
				mMoveVisibleCursor = props.MoveVisibleCursor;
				mMarkersVisible = props.MarkersVisible;
				// True only when the bar mode for discrete signals changes. In that case discrete
				// charts rebuild their plot model before restyling.
				refreshAnnotations = mUseBarsForDiscrete ^ props.UseBarsForDiscrete;
				mUseBarsForDiscrete = props.UseBarsForDiscrete;
				mStrokeThickness = props.StrokeThickness;
				ThemeColorBrush = props.ThemeColorBrush;
				// A stored cursor thickness of 0 or less keeps the current one.
				if (props.CursorThickness > 0)
					CursorThickness = props.CursorThickness;
				if (isActiveFile)
					Frequency = props.CurrentFrequency;
			}

			var oldCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

			double curThickness = CursorThickness;

			int count = 0;
			foreach (var c in ChartViews)
			{
				var pm = c.Model;
				if (refreshAnnotations && c.ChartOne.ChartType == ChartData.EChartType.Discrete)
					c.ModifyPlotModel(mUseBarsForDiscrete, -1, -1, -1);
				for (int i = 0; i < pm.Series.Count; i++)
				{
					// A stroke thickness of 0 or less leaves series widths untouched.
					if (pm.Series[i] is LineSeries lines && mStrokeThickness > 0)
					{
						// In bar mode, series index i of a discrete chart corresponds to
						// DiscretePoints[i]. Its width factor depends on that point's Y: a level
						// above 0.5 uses the level-one coefficient, exactly 0.5 uses 3, and
						// anything else uses 1. With a thickness of 2, a 0.5 bar is drawn 6 wide.
						if (mUseBarsForDiscrete && c.ChartOne.ChartType == ChartData.EChartType.Discrete && c.ChartOne.DiscretePoints != null && i < c.ChartOne.DiscretePoints.Length)
						{
							var w = 1.0;
							var p = c.ChartOne.DiscretePoints[i];
							if (p.Y > 0.5) w = ChartViewModel.DISCRETE_LINE_LEVEL_ONE_THICKNESS_COEFF;
							else if (p.Y == 0.5) w = 3.0;
							lines.StrokeThickness = lines.MarkerSize = mStrokeThickness * w;
						}
						else
							lines.StrokeThickness = lines.MarkerSize = mStrokeThickness;
					}
				}
				if (curThickness > 0)
				{
					// Every LineAnnotation on the model takes the cursor thickness, not only the
					// cursor lines.
					foreach (var ant in pm.Annotations)
					{
						if (ant is LineAnnotation line)
							line.StrokeThickness = curThickness;
					}
				}
				SetPlotMarkers(c);
				pm.InvalidatePlot(false);
				count++;
			}
			SignalChanged?.Invoke(this, new SignalChangedEventArgs(SignalChangeType.Changed));

			Mouse.OverrideCursor = oldCursor;
		}
		/// <summary>
		/// Mirrors ApplyProperties, so a settings object filled here and applied back restores the
		/// same display state.
		/// </summary>
		public void GetProperties(DocumentPropertiesModel props, bool isActiveFile)
		{
			if (props == null) return;
			props.Mode = mMode;
			props.MoveVisibleCursor = mMoveVisibleCursor;
			props.MarkersVisible = mMarkersVisible;
			props.UseBarsForDiscrete = mUseBarsForDiscrete;
			props.StrokeThickness = mStrokeThickness;
			props.CursorThickness = CursorThickness;
			props.ThemeColorBrush = ThemeColorBrush;
			if (isActiveFile)
				props.CurrentFrequency = Data.Frequency;
		}

		#endregion

		public void ShowAllCharts()
		{
			foreach (var c in ChartViews)
				c.IsVisible = true;
		}
		/// <summary>
		/// Toggles one chart's selection. unselectAll first clears every other selected chart, and
		/// a null chart only clears.
		/// </summary>
		public void SelectChart(ChartViewModel chart, bool unselectAll = false)
		{
			if (unselectAll)
			{
				foreach (var c in ChartViews.Where(c => c != chart && c.IsSelected))
					c.IsSelected = false;
			}
			if (chart == null) return;
			chart.IsSelected = !chart.IsSelected;
		}

		/// <summary>
		/// The transformation flag is updated only for TransformationRatio or None; other indices
		/// leave it as it was. Every chart has its coefficient set before any chart is
		/// recalculated.
		/// </summary>
		public void SetChartCoeff(ChartViewModel.TransformationCoefficients index = ChartViewModel.TransformationCoefficients.Current)
		{
			var oldCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

			if (index == ChartViewModel.TransformationCoefficients.TransformationRatio || index == ChartViewModel.TransformationCoefficients.None)
				IsTransformationRatio = index == ChartViewModel.TransformationCoefficients.TransformationRatio;
			foreach (var c in ChartViews)
				c.SetCoefficient(index);
			foreach (var c in ChartViews)
				c.Recalculate();

			Mouse.OverrideCursor = oldCursor;
		}

		/// <summary>
		/// Writes a Word document beside the record: the record's extension is replaced, so
		/// "rec.cfg" becomes "rec.Charts.docx". It has one table row per exported chart, with the
		/// readouts on the left and a PNG of the chart on the right. The result is shown in a
		/// message box.
		/// </summary>
		public void ExportCharts(bool exportAll = false)
		{
			var oldCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

			string path = Path.ChangeExtension(Data.FilePath, ".Charts.docx");
			string errMsg = null;
			using (WordDocumentHelper helper = new WordDocumentHelper(false))
			{
				// An empty result from CreateDocument means failure, and LastError holds the
				// message. The document is written beside the record.
				if (string.IsNullOrWhiteSpace(helper.CreateDocument(path, "Осциллограмма " + Data.StationName)))
				{
					errMsg = helper.LastError;
				}
				else
				{
					helper.SetPageMarginInches(0.3f, 0.3f, 0.3f, 0.3f);
					helper.AddHeader(1, string.Format("{0}: {1}", "Название осциллограммы", Data.StationName), -2);
					helper.AddHeader(3, string.Format("{0}: {1:dd/MM/yyyy HH:mm:ss.FFFFFF}", "Время осциллограммы", Data.StartTime), -2);
					helper.AddHeader(3, string.Format("{0}: {1}", "Номер терминала", Data.RecDevId), -2);
					int n = ChartViews.Count;
					// Row count and the loop use the same visibility test, so the table rows are
					// filled without gaps.
					if (!exportAll) n = ChartViews.Where(cv => cv.IsVisible).Count();
					var table = new WordDocumentHelper.WordTableCellContent[n, 2];
					var settings = new WordDocumentHelper.WordTableSettings(null, false, new[] { 100f, 450f }, 8f);
					int i = 0;
					foreach (var c in ChartViews)
					{
						if (!exportAll && !c.IsVisible) continue;
						// The left cell shows the channel, the XY cursor value, the RMS value and
						// A1 as displayed by the chart, each with its unit.
						table[i, 0] = new WordDocumentHelper.WordTableCellContent(
							string.Format("{0}\nВизир 1 Y: {1:F3} {2}\nСКЗ: {3:F3} {4}\nA1: {5:F3} {6}",
								c.Channel,
								c.CursorXYValueYDisplay, c.CursorXYValueYUnit,
								c.RmsDisplay, c.RmsUnit,
								c.A1Display, c.A1Unit),
							null, false, false);
						table[i, 1] = new WordDocumentHelper.WordTableCellContent("", PlotReportingHelper.PlotToPng(c.Model, REPORT_PLOT_WIDTH_EXPORT_CHART, (int)mOscillogramHeight), false, false);
						table[i, 0].ParagraphSpaceAfter = 0;
						table[i, 0].ParagraphSetLineSpacing = true;
						table[i, 1].ParagraphSpaceAfter = 0;
						table[i, 1].ParagraphSetLineSpacing = true;
						i++;
					}
					helper.AddTable(table, settings);
					// Image cells carry the path of a PNG file, and those files are deleted once
					// the table has been added.
					for (i = 0; i < n; i++)
					{
						if (!string.IsNullOrEmpty(table[i, 1].ImageFilePath))
							File.Delete(table[i, 1].ImageFilePath);
					}
				}
			}
			if (!string.IsNullOrEmpty(errMsg))
				MessageBox.Show(errMsg, "Экспорт диаграмм", MessageBoxButton.OK, MessageBoxImage.Error);
			else
				MessageBox.Show("Диаграммы сохранены в файл " + path, "Экспорт диаграмм", MessageBoxButton.OK, MessageBoxImage.Information);

			Mouse.OverrideCursor = oldCursor;
		}

		#region Specials

		/// <summary>
		/// Builds a chart from the selected formula of csm. Nothing is added when the formula's
		/// name is blank. The wait cursor is restored in both cases.
		/// </summary>
		internal void AddCalculatedSignal(CalculatedSignalModel csm, int chartColorIndex = PLOT_COLOR_INDEX_DEFAULT, ChartInsertPosition insertPosition = ChartInsertPosition.AtTheEnd)
		{
			var oldCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

			var fi = csm.SelectedFormula;
			bool isArms = false;
			int frequency = 50;
			// arms and frequency come from the first input field bound to a chart. Without one
			// they stay false and 50.
			if (fi.InputFields.Count > 0)
			{
				foreach (var c in fi.InputFields)
				{
					if (c.Value?.ChartDataValue != null)
					{
						isArms = c.Value.ChartDataValue.arms;
						frequency = c.Value.ChartDataValue.Frequency;
						break;
					}
				}
			}

			if (!string.IsNullOrWhiteSpace(fi?.NameText))
			{
				if (chartColorIndex == PLOT_COLOR_INDEX_SEQUENCE)
					chartColorIndex = CalculatedChartViews.Count();
				// The first chart's points are passed as the time base. Source points are copied
				// when this view or the formula asks for it.
				var chart = new ChartViewModel(this, new CalculatedSignalData(fi.NameText, isArms, frequency, fi.Formula, fi.InputFields, Data.CoefficientDFT, Data.CountPointPeriod, ChartViews.FirstOrDefault()?.ChartOne.Points, CopySourcePoints || fi.CopySourcePoints),
					chartColorIndex: chartColorIndex, insertPosition: insertPosition);
				chart.PropertyChanged += ChartViewModel_PropertyChanged;

				// The new chart gets its marker state and a redraw, and the backgrounds are
				// re-alternated so it fits the stripe pattern.
				SetPlotMarkersInvalidate(chart);
				SetChartViewsBackgroundColor();

			}

			Mouse.OverrideCursor = oldCursor;
		}

		/// <summary>
		/// Простое объединение всех выделенных сигналов в один.
		/// </summary>
		/// <param name="chartColorIndex"></param>
		/// <param name="insertPosition"></param>
		internal void AddCombinedSignal(int chartColorIndex = PLOT_COLOR_INDEX_DEFAULT, ChartInsertPosition insertPosition = ChartInsertPosition.AtTheEnd)
		{
			// At least two selected charts are needed; otherwise a hint is shown and nothing
			// changes.
			var charts = ChartViews.Where(c => c.IsSelected).Select(c => c.ChartOne).ToArray();
			if (charts.Length >= 2)
			{
				var iwm = new InputStringValueViewModel("Комбинированный сигнал", "Название сигнала:", null);
				var inputValueWindow = new InputStringValueWindow() { DataContext = iwm, Owner = ParentWindow };
				bool? result = inputValueWindow.ShowDialog();
				// A cancelled dialog or a blank name ends here with nothing added and the
				// selection kept.
				if (result != true || string.IsNullOrWhiteSpace(iwm.Value)) return;

				var oldCursor = Mouse.OverrideCursor;
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

				if (chartColorIndex == PLOT_COLOR_INDEX_SEQUENCE)
					chartColorIndex = CalculatedChartViews.Count();

				SetPlotMarkersInvalidate(new ChartViewModel(this, charts, iwm.Value, false, -1,
					chartColorIndex: chartColorIndex, insertPosition: insertPosition));
				SetChartViewsBackgroundColor();

				Mouse.OverrideCursor = oldCursor;
				//чтобы не оставалось выделенных сигналов как правило, что после объединения, что-то хотят делать с объединённым сигналом
				foreach (var c in ChartViews) c.IsSelected = false;
			}
			else
			{
				MessageBox.Show("С зажатой кнопкой \"Ctrl\" выберите не менее 2-ух сигналов, которые хотите объединить, а затем нажмите на значок \"Объединить сигналы\".", "Сигналы не выбраны", MessageBoxButton.OK, MessageBoxImage.Stop);
			}
		}

		#region Data Analyze

		private static bool TestSignalName(bool analog, ChartViewModel cvm, string[] signalNames)
		{
			// Chart type 0 is taken as analog and 1 as discrete. Every name fragment must appear
			// in the channel name, ignoring case; for example, fragments "A" and "B" match "B-side
			// A".
			return (int)cvm.ChartOne.ChartType == (analog ? 0 : 1) &&
				!string.IsNullOrWhiteSpace(cvm.Channel) &&
				signalNames.All(nm => cvm.Channel.IndexOf(nm, StringComparison.CurrentCultureIgnoreCase) >= 0);
		}
		private double AnalyzeCursorInit(out int pointIndex, bool setCursor = false)
		{
			pointIndex = -1;
			double x = -1;
			// Ищем дискретный сигнал "осц"
			foreach (var c in ChartViews.Where(cvm => cvm.IsVisible && TestSignalName(analog: false, cvm, BUILTIN_OSC_START_NAMES)))
			{
				// Ищем в нём первый корректный элемент
				for (int i = 0; i < c.ChartOne.Points.Length; i++)
				{
					// The first sample at 0.5 or above counts as on. Only the first matching
					// visible channel is examined, because of the break after its loop.
					if (c.ChartOne.Points[i].Y >= 0.5)
					{
						pointIndex = i;
						x = c.ChartOne.Points[i].X;
						break;
					}
				}
				break;
			}
			// Returns -1 with index -1 when nothing is found. The cursor is placed only when x is
			// above 0, so a start at time 0 returns index 0 but sets no cursor.
			if (setCursor && x > 0)
			{
				SetXAxis(mPlotXMinimum, mPlotXMaximum);
				MoveCursor(CursorType.XY, x);
			}
			return x;
		}
		/// <summary>
		/// Анализ начала осцилограммы
		/// </summary>
		public void AnalyzeOscilStart()
		{
			// Stores the start index and opens the window from the data minimum to the start time,
			// but at least PLOT_MAX_DEFAULT long. For example, a start at 1500 shows min..1500,
			// and none found shows min..1000.
			int i;
			var x = AnalyzeCursorInit(out i, true);
			IndexStartTimeOscilloscope = i;
			if (x < PLOT_MAX_DEFAULT) x = PLOT_MAX_DEFAULT;
			SetXAxis(mPlotXMinimum, x);
		}

		/// <summary>
		/// A struct, so entries taken from a list are copies: FindSignalValue writes changed
		/// entries back with result[i] = a.
		/// </summary>
		private struct SectionNumberAndPointIndex
		{
			public int PointIndex;
			public double X, Y;
			public ChartViewModel Chart;
			public ChartViewModel Ua, Ub, Uc, Uab, Ubc, Uca, Un;
			public ChartViewModel Ia, Ib, Ic, In;
		}
		/// <summary>
		/// With sectionNumber &gt; 0 the result has one entry for that section; otherwise it has
		/// two, for sections 1 and 2. Chart, X and Y stay unset, and only the phase channels are
		/// filled.
		/// </summary>
		private List<SectionNumberAndPointIndex> FindSectionVoltageAndCurrent(int sectionNumber = 0, int pointIndex = -1)
		{
			var result = new List<SectionNumberAndPointIndex>();
			int loops = sectionNumber > 0 ? 1 : 2;
			for (int loop = 0; loop < loops; loop++)
			{
				int section = sectionNumber > 0 ? sectionNumber : loop + 1;

				SectionNumberAndPointIndex sn;
				sn.PointIndex = pointIndex;
				sn.X = Double.NaN;
				sn.Y = Double.NaN;
				sn.Chart = null;
				sn.Ua = sn.Ub = sn.Uc = sn.Uab = sn.Ubc = sn.Uca = sn.Un = null;
				sn.Ia = sn.Ib = sn.Ic = sn.In = null;

				// SectionNumber is parsed with int.Parse, so a visible analog channel with a
				// non-numeric section number throws here. PhysicalQuantity starting with 'U' marks
				// voltages and 'I' marks currents.
				foreach (var c in ChartViews.Where(cvm => cvm.IsVisible && cvm.ChartOne.ChartType == ChartData.EChartType.Analog && int.Parse(cvm.SectionNumber) == section &&
					!string.IsNullOrWhiteSpace(cvm.ChartOne.PhysicalQuantity) && cvm.ChartOne.PhysicalQuantity[0] == 'U' && !string.IsNullOrWhiteSpace(cvm.PhaseName)))
				{
					// When several channels map to the same phase, the later one in ChartViews
					// wins.
					switch (OscConstants.TestPhase(c.PhaseName))
					{
						case ElectricPhase.A: sn.Ua = c; break;
						case ElectricPhase.B: sn.Ub = c; break;
						case ElectricPhase.C: sn.Uc = c; break;
						case ElectricPhase.AB: sn.Uab = c; break;
						case ElectricPhase.BC: sn.Ubc = c; break;
						case ElectricPhase.CA: sn.Uca = c; break;
						case ElectricPhase.N: sn.Un = c; break;
						default: break;
					}
				}
				foreach (var c in ChartViews.Where(cvm => cvm.IsVisible && cvm.ChartOne.ChartType == ChartData.EChartType.Analog && int.Parse(cvm.SectionNumber) == section &&
					!string.IsNullOrWhiteSpace(cvm.ChartOne.PhysicalQuantity) && cvm.ChartOne.PhysicalQuantity[0] == 'I' && !string.IsNullOrWhiteSpace(cvm.PhaseName)))
				{
					switch (OscConstants.TestPhase(c.PhaseName))
					{
						case ElectricPhase.A: sn.Ia = c; break;
						case ElectricPhase.B: sn.Ib = c; break;
						case ElectricPhase.C: sn.Ic = c; break;
						case ElectricPhase.N: sn.In = c; break;
						default: break;
					}
				}
				result.Add(sn);
			}
			return result;
		}

		/// <summary>
		/// Returns one entry per visible channel whose name matches signalNames and whose section
		/// fits. Each entry carries that section's phase channels and the sample found. With
		/// testSectionNumber, section 0 channels are skipped when no section is given.
		/// </summary>
		private List<SectionNumberAndPointIndex> FindSignalValue(bool analog, string[] signalNames,
			int sectionNumber = 0, int pointIndex = -1, bool searchFromPointIndex = false, bool testSectionNumber = false, int targetSectionNumber = 0)
		{
			double referenceX = Double.NaN; int referencePointIndex = -1;

			var result = new List<SectionNumberAndPointIndex>();
			foreach (var c in ChartViews.Where(cvm =>
				cvm.IsVisible && TestSignalName(analog, cvm, signalNames) &&
				((sectionNumber > 0 && int.Parse(cvm.SectionNumber) == sectionNumber) ||
					(sectionNumber <= 0 && (!testSectionNumber || int.Parse(cvm.SectionNumber) > 0)))))
			{
				SectionNumberAndPointIndex sn;
				sn.PointIndex = -1;
				sn.X = Double.NaN;
				sn.Y = Double.NaN;
				sn.Chart = c;
				sn.Ua = sn.Ub = sn.Uc = sn.Uab = sn.Ubc = sn.Uca = sn.Un = null;
				sn.Ia = sn.Ib = sn.Ic = sn.In = null;
				// Phase channels are matched to the signal's section by string equality here,
				// while the outer filter parses numbers, so "01" and "1" select the same signals
				// but different phase channels.
				foreach (var a in ChartViews.Where(cvm => cvm.IsVisible && cvm.ChartOne.ChartType == ChartData.EChartType.Analog && cvm.SectionNumber == sn.Chart.SectionNumber &&
					!string.IsNullOrWhiteSpace(cvm.ChartOne.PhysicalQuantity) && cvm.ChartOne.PhysicalQuantity[0] == 'U' && !string.IsNullOrWhiteSpace(cvm.PhaseName)))
				{
					switch (OscConstants.TestPhase(a.PhaseName))
					{
						case ElectricPhase.A: sn.Ua = a; break;
						case ElectricPhase.B: sn.Ub = a; break;
						case ElectricPhase.C: sn.Uc = a; break;
						case ElectricPhase.AB: sn.Uab = a; break;
						case ElectricPhase.BC: sn.Ubc = a; break;
						case ElectricPhase.CA: sn.Uca = a; break;
						case ElectricPhase.N: sn.Un = a; break;
						default: break;
					}
				}
				foreach (var a in ChartViews.Where(cvm => cvm.IsVisible && cvm.ChartOne.ChartType == ChartData.EChartType.Analog && cvm.SectionNumber == sn.Chart.SectionNumber &&
					!string.IsNullOrWhiteSpace(cvm.ChartOne.PhysicalQuantity) && cvm.ChartOne.PhysicalQuantity[0] == 'I' && !string.IsNullOrWhiteSpace(cvm.PhaseName)))
				{
					switch (OscConstants.TestPhase(a.PhaseName))
					{
						case ElectricPhase.A: sn.Ia = a; break;
						case ElectricPhase.B: sn.Ib = a; break;
						case ElectricPhase.C: sn.Ic = a; break;
						case ElectricPhase.N: sn.In = a; break;
						default: break;
					}
				}
				// With an index and no search, the sample at that index is read directly.
				// Otherwise discrete channels are scanned from the index, or from 0, for the first
				// sample at 0.5 or above. Analog channels are left at NaN and -1.
				if (pointIndex >= 0 && !searchFromPointIndex)
				{
					sn.X = c.ChartOne.Points[pointIndex].X;
					sn.Y = c.ChartOne.Points[pointIndex].Y;
					sn.PointIndex = pointIndex;
				}
				else
				{
					if (!analog)
					{
						var j = searchFromPointIndex ? pointIndex : 0;
						if (j < 0) j = 0;
						for (int i = j; i < c.ChartOne.Points.Length; i++)
						{
							if (c.ChartOne.Points[i].Y >= 0.5)
							{
								sn.X = c.ChartOne.Points[i].X;
								sn.Y = c.ChartOne.Points[i].Y;
								sn.PointIndex = i;
								break;
							}
						}
					}
				}
				// The last matching channel of targetSectionNumber becomes the reference. If its
				// index was found, all other entries are moved to that index and their Y is
				// re-read there. For example, starts at 120 in section 1 and 135 in section 2 are
				// both reported at 120 with target 1.
				if (targetSectionNumber > 0 && int.Parse(sn.Chart.SectionNumber) == targetSectionNumber)
				{
					referenceX = sn.X;
					referencePointIndex = sn.PointIndex;
				}
				result.Add(sn);
			}
			if (referencePointIndex >= 0)
			{
				for (int i = 0; i < result.Count; i++)
				{
					var a = result[i];
					if (a.PointIndex != referencePointIndex)
					{
						a.X = referenceX;
						a.Y = a.Chart.ChartOne.Points[referencePointIndex].Y;
						a.PointIndex = referencePointIndex;
						result[i] = a;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Finds start signals in numbered sections aligned to section 1, and writes a Word report
		/// next to the record. Without such signals only a message is shown.
		/// </summary>
		public void AnalyzeOne()
		{
			var oldCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

			var lst = FindSignalValue(false, new string[] { "БАВР", "ПУСК" }, testSectionNumber: true, targetSectionNumber: 1);
			if (lst.Count > 0)
			{
				var fileName = Path.GetFileNameWithoutExtension(Data.FilePath);
				var style = new ReportStyle("Calibri Light", "Calibri", "Calibri") { FigureTextFormatString = "" };
				var report = new Report { Title = fileName };
				report.AddHeader(1, "Анализ ПУСК БАВР");
				report.AddHeader(2, fileName);
				AnalyzeSection(report, lst);
				WordDocumentReporter.CreateReport(report, style, true, Path.ChangeExtension(Data.FilePath, null), "Анализ ПУСК БАВР");
			}
			else
				MessageBox.Show("Не найдены сигналы пуска БАВР", "Анализ ПУСК БАВР");

			Mouse.OverrideCursor = oldCursor;
		}

		/// <summary>
		/// For every entry with a start index above 0 and all three phase voltages, builds that
		/// section's positive-sequence voltage and its three line voltages at the start sample. The
		/// same vector plot is then rendered twice, first with the positive-sequence sections and
		/// then with the line voltages.
		/// </summary>
		private void AnalyzeSection(Report report, List<SectionNumberAndPointIndex> snlist)
		{
			var angleSections = new List<ToolChartViewModel.ChartListSection>(3);
			var voltageSections = new List<ToolChartViewModel.ChartListSection>(3);
			var inputs = new Dictionary<string, CalculatedSignalData.FormulaInputValue>(3);
			var lineVoltageFormula = new LineVoltageFormula(Data.PointCount, Data.CountPointPeriod, Data.CoefficientDFT);
			var ssqf = new PositiveSequenceVoltageFormula();

			using (var plotModel = new VectorChartViewModel(caption: "Векторная диаграмма", iconSource: "document-vector"))
			{
				plotModel.IsLegendListViewVisible = false;
				plotModel.VectorLabelsVisible = true;
				foreach (var snitem in snlist)
				{
					if (snitem.PointIndex > 0 && snitem.Ua != null && snitem.Ub != null && snitem.Uc != null)
					{
						var caption = snitem.Chart.SectionNumber.ToString() + "СШ";
						var usqCharts = new List<ChartViewModel>(1);
						var lineVoltageCharts = new List<ChartViewModel>(3);

						inputs.Clear();
						inputs.Add("Ua", new CalculatedSignalData.FormulaInputValue(cd: snitem.Ua.ChartOne, v: null));
						inputs.Add("Ub", new CalculatedSignalData.FormulaInputValue(cd: snitem.Ub.ChartOne, v: null));
						inputs.Add("Uc", new CalculatedSignalData.FormulaInputValue(cd: snitem.Uc.ChartOne, v: null));
						usqCharts.Add(new ChartViewModel(this,
							new CalculatedSignalData(caption + " U1", snitem.Ua.ChartOne.arms, snitem.Ua.ChartOne.Frequency, ssqf, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
							chartColorIndex: PLOT_COLOR_INDEX_DEFAULT, insertPosition: ChartInsertPosition.None));

						// Line voltages pair the phases as (Ua, Ub), (Ub, Uc), (Uc, Ua), passed as
						// Ua and Ub of LineVoltageFormula, which gives Ua − Ub.
						inputs.Clear();
						inputs.Add("Ua", new CalculatedSignalData.FormulaInputValue(cd: snitem.Ua.ChartOne, v: null));
						inputs.Add("Ub", new CalculatedSignalData.FormulaInputValue(cd: snitem.Ub.ChartOne, v: null));
						lineVoltageCharts.Add(new ChartViewModel(this,
							new CalculatedSignalData(caption + " Uab", snitem.Ua.ChartOne.arms, snitem.Ua.ChartOne.Frequency, lineVoltageFormula, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
							chartColorIndex: PLOT_COLOR_INDEX_DEFAULT, insertPosition: ChartInsertPosition.None));
						inputs["Ua"] = new CalculatedSignalData.FormulaInputValue(cd: snitem.Ub.ChartOne, v: null);
						inputs["Ub"] = new CalculatedSignalData.FormulaInputValue(cd: snitem.Uc.ChartOne, v: null);
						lineVoltageCharts.Add(new ChartViewModel(this,
							new CalculatedSignalData(caption + " Ubc", snitem.Ub.ChartOne.arms, snitem.Ub.ChartOne.Frequency, lineVoltageFormula, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
							chartColorIndex: PLOT_COLOR_INDEX_DEFAULT, insertPosition: ChartInsertPosition.None));
						inputs["Ua"] = new CalculatedSignalData.FormulaInputValue(cd: snitem.Uc.ChartOne, v: null);
						inputs["Ub"] = new CalculatedSignalData.FormulaInputValue(cd: snitem.Ua.ChartOne, v: null);
						lineVoltageCharts.Add(new ChartViewModel(this,
							new CalculatedSignalData(caption + " Uca", snitem.Ua.ChartOne.arms, snitem.Ua.ChartOne.Frequency, lineVoltageFormula, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
							chartColorIndex: PLOT_COLOR_INDEX_DEFAULT, insertPosition: ChartInsertPosition.None));

						// Each section pins its charts at its own start sample, so different
						// sections may be drawn at different instants.
						angleSections.Add(new ToolChartViewModel.ChartListSection(usqCharts, snitem.PointIndex, null));
						voltageSections.Add(new ToolChartViewModel.ChartListSection(lineVoltageCharts, snitem.PointIndex, null));
						report.AddParagraph(
							string.Format("Момент пуска {0}: {1} {2}",
							caption, snitem.X, PlotAxisXUnit));
					}
				}
				// ChartModels is reassigned between the two AddPlot calls, so each plot is added
				// right after its own assignment.
				plotModel.ChartModels = angleSections;
				report.AddHeader(4, "Срабатывание по углу");
				report.AddPlot(plotModel.Model, "Срабатывание по углу", REPORT_PLOT_WIDTH_DEFAULT, REPORT_PLOT_HEIGHT_DEFAULT);
				plotModel.ChartModels = voltageSections;
				report.AddHeader(4, "Срабатывание по напряжению");
				report.AddPlot(plotModel.Model, "Срабатывание по напряжению", REPORT_PLOT_WIDTH_DEFAULT, REPORT_PLOT_HEIGHT_DEFAULT);
			}
		}

		/// <summary>
		/// Gives the angle in degrees between the positive-sequence voltages of sections 1 and 2 at
		/// pointIndex. It stays NaN unless both sections have all three phase voltages.
		/// </summary>
		public void AnalyzeData(int pointIndex, out double aAngleUStraightBetween)
		{
			aAngleUStraightBetween = Double.NaN;
			var lst = FindSectionVoltageAndCurrent(pointIndex: pointIndex);
			if (lst.Count <= 1 || lst[0].Ua == null || lst[0].Ub == null || lst[0].Uc == null || lst[1].Ua == null || lst[1].Ub == null || lst[1].Uc == null)
				return;
			PositiveSequenceVoltageFormula formula = new PositiveSequenceVoltageFormula();
			var inputs = new Dictionary<string, CalculatedSignalData.FormulaInputValue>(3);
			inputs.Add("Ua", new CalculatedSignalData.FormulaInputValue(cd: lst[0].Ua.ChartOne, v: null));
			inputs.Add("Ub", new CalculatedSignalData.FormulaInputValue(cd: lst[0].Ub.ChartOne, v: null));
			inputs.Add("Uc", new CalculatedSignalData.FormulaInputValue(cd: lst[0].Uc.ChartOne, v: null));
			var usq0 = new CalculatedSignalData("Напряжение прямой последовательности первой секции шин", lst[0].Ua.ChartOne.arms, lst[0].Ua.ChartOne.Frequency, formula, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false);
			inputs["Ua"] = new CalculatedSignalData.FormulaInputValue(cd: lst[1].Ua.ChartOne, v: null);
			inputs["Ub"] = new CalculatedSignalData.FormulaInputValue(cd: lst[1].Ub.ChartOne, v: null);
			inputs["Uc"] = new CalculatedSignalData.FormulaInputValue(cd: lst[1].Uc.ChartOne, v: null);
			var usq1 = new CalculatedSignalData("Напряжение прямой последовательности второй секции шин", lst[1].Ua.ChartOne.arms, lst[1].Ua.ChartOne.Frequency, formula, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false);
			// The index must lie within both calculated signals. The radian result of
			// CalcVectorAngle is converted to degrees.
			aAngleUStraightBetween = OscMath.CalcVectorAngle(usq0.ComplexValues[pointIndex].A1, usq1.ComplexValues[pointIndex].A1, true) * 180 / Math.PI;

		}

		/// <summary>
		/// Orders by the section number string. Both entries must have a Chart, which
		/// FindSignalValue always sets.
		/// </summary>
		private static int CompareSectionNumberAndPointIndex(SectionNumberAndPointIndex x, SectionNumberAndPointIndex y)
		{
			return x.Chart.SectionNumber.CompareTo(y.Chart.SectionNumber);
		}

		/// <summary>
		/// Builds a chart-backed report row with primary values in F2, ratios in F0 and angles in
		/// F1. Secondary values fall back to F3, and styleId selects a paragraph style such as
		/// "HighlightText".
		/// </summary>
		private static ItemsTableRow CreateBavrRow(int number, string name, ChartViewModel chart, long pointIndex, ChartViewModel chartZero, string unit, string styleId = null)
		{
			var item = new BavrReportTableItem(number, name, chart, pointIndex, chartZero)
			{
				Unit = unit,
				PrimaryValueFormatString = "F2",
				TransformationRatioFormatString = "F0",
				AngleFormatString = "F1"
			};
			return new ItemsTableRow(item, styleId, null);
		}

		/// <summary>
		/// Builds the БАВР operation report and writes it under fileName, the record name without
		/// folder or extension. The header is written in every case, and the analysis body is added
		/// only when a start sample, start and operate signals and full voltages in two sections
		/// are found.
		/// </summary>
		public void ReportBavr()
		{
			int indBavr;
			var oldCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

			var fileName = Path.GetFileNameWithoutExtension(Data.FilePath);
			var style = new ReportStyle("Calibri Light", "Calibri", "Calibri") { TableCaptionFormatString = "{1}", FigureTextFormatString = "{1}" };
			style.CustomStyles = new[] {new ParagraphStyle {
				BasedOn = style.TableTextStyle,
				TextColor = OxyColors.DarkOrange, Bold=true, StyleId = "HighlightText", StyleName = "Highlight text" }};
			var report = new Report { Title = fileName };
			report.AddHeader(1, "Анализ срабатывания БАВР");
			report.AddParagraph(string.Format("{0}: {1}", "Название осциллограммы", Data.StationName));
			report.AddParagraph(string.Format("{0}: {1:dd/MM/yyyy HH:mm:ss.FFFFFF}", "Время осциллограммы", Data.StartTime));
			report.AddParagraph(string.Format("{0}: {1}", "Номер терминала", Data.RecDevId));
			// indBavr is the first sample where the oscillogram start channel is on; -1 skips the
			// analysis.
			AnalyzeCursorInit(out indBavr);
			if (indBavr >= 0)
			{
				// Start and operate signals from numbered sections. Two of each are required, and
				// the first two start entries must carry all three phase voltages.
				var lstPusk = FindSignalValue(false, new[] { "БАВР", "ПУСК" }, testSectionNumber: true);
				var lstSrab = FindSignalValue(false, new[] { "БАВР", "Сраб" }, testSectionNumber: true);
				if (lstPusk.Count > 1 && lstSrab.Count > 1 &&
					lstPusk[0].Ua != null && lstPusk[0].Ub != null && lstPusk[0].Uc != null &&
					lstPusk[1].Ua != null && lstPusk[1].Ub != null && lstPusk[1].Uc != null)
				{
					var sections = new List<SectionNumberAndPointIndex>(2);
					// Sorting by SectionNumber compares the numbers as strings, so "10" sorts
					// before "2". sections[0] becomes the section that sorts first, and every "first
					// section" row uses it.
					sections.AddRange(lstPusk); sections.Sort(CompareSectionNumberAndPointIndex);
					var lineVoltageFormula = new LineVoltageFormula(Data.PointCount, Data.CountPointPeriod, Data.CoefficientDFT);
					lineVoltageFormula.UsePointValues = true;
					var ssqf = new PositiveSequenceVoltageFormula();
					var psf = new PDR_PositiveSequenceFormula();

					var inputs = new Dictionary<string, CalculatedSignalData.FormulaInputValue>(3);
					inputs.Add("Ua", new CalculatedSignalData.FormulaInputValue(cd: sections[0].Ua.ChartOne, v: null));
					inputs.Add("Ub", new CalculatedSignalData.FormulaInputValue(cd: sections[0].Ub.ChartOne, v: null));
					inputs.Add("Uc", new CalculatedSignalData.FormulaInputValue(cd: sections[0].Uc.ChartOne, v: null));
					// Positive-sequence voltage of each section. Their angle difference gives the
					// angle row and the vector diagram.
					var usq0 = new ChartViewModel(this,
						new CalculatedSignalData("Напряжение прямой последовательности первой секции шин", sections[0].Ua.ChartOne.arms, sections[0].Ua.ChartOne.Frequency, ssqf, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
						false, -1, 0, 0, ChartInsertPosition.None);
					inputs["Ua"] = new CalculatedSignalData.FormulaInputValue(cd: sections[1].Ua.ChartOne, v: null);
					inputs["Ub"] = new CalculatedSignalData.FormulaInputValue(cd: sections[1].Ub.ChartOne, v: null);
					inputs["Uc"] = new CalculatedSignalData.FormulaInputValue(cd: sections[1].Uc.ChartOne, v: null);
					var usq1 = new ChartViewModel(this,
						new CalculatedSignalData("Напряжение прямой последовательности второй секции шин", sections[1].Ua.ChartOne.arms, sections[1].Ua.ChartOne.Frequency, ssqf, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
						false, -1, 1, 1, ChartInsertPosition.None);

					inputs.Clear();
					inputs.Add("Ua", new CalculatedSignalData.FormulaInputValue(cd: sections[0].Ua.ChartOne, v: null));
					inputs.Add("Ub", new CalculatedSignalData.FormulaInputValue(cd: sections[0].Ub.ChartOne, v: null));
					// Line voltages per section, each built as the first input minus the second,
					// for the pairs (A, B), (B, C) and (C, A).
					var uab0 = new ChartViewModel(this,
						new CalculatedSignalData("U1ab", sections[0].Ua.ChartOne.arms, sections[0].Ua.ChartOne.Frequency, lineVoltageFormula, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
						chartColorIndex: PLOT_COLOR_INDEX_DEFAULT, insertPosition: ChartInsertPosition.None);
					inputs["Ua"] = new CalculatedSignalData.FormulaInputValue(cd: sections[0].Ub.ChartOne, v: null);
					inputs["Ub"] = new CalculatedSignalData.FormulaInputValue(cd: sections[0].Uc.ChartOne, v: null);
					var ubc0 = new ChartViewModel(this,
						new CalculatedSignalData("U1bc", sections[0].Ub.ChartOne.arms, sections[0].Ub.ChartOne.Frequency, lineVoltageFormula, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
						chartColorIndex: PLOT_COLOR_INDEX_DEFAULT, insertPosition: ChartInsertPosition.None);
					inputs["Ua"] = new CalculatedSignalData.FormulaInputValue(cd: sections[0].Uc.ChartOne, v: null);
					inputs["Ub"] = new CalculatedSignalData.FormulaInputValue(cd: sections[0].Ua.ChartOne, v: null);
					var uca0 = new ChartViewModel(this,
						new CalculatedSignalData("U1ca", sections[0].Ua.ChartOne.arms, sections[0].Ua.ChartOne.Frequency, lineVoltageFormula, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
						chartColorIndex: PLOT_COLOR_INDEX_DEFAULT, insertPosition: ChartInsertPosition.None);

					inputs["Ua"] = new CalculatedSignalData.FormulaInputValue(cd: sections[1].Ua.ChartOne, v: null);
					inputs["Ub"] = new CalculatedSignalData.FormulaInputValue(cd: sections[1].Ub.ChartOne, v: null);
					var uab1 = new ChartViewModel(this,
						new CalculatedSignalData("U2ab", sections[1].Ua.ChartOne.arms, sections[1].Ua.ChartOne.Frequency, lineVoltageFormula, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
						chartColorIndex: PLOT_COLOR_INDEX_DEFAULT, insertPosition: ChartInsertPosition.None);
					inputs["Ua"] = new CalculatedSignalData.FormulaInputValue(cd: sections[1].Ub.ChartOne, v: null);
					inputs["Ub"] = new CalculatedSignalData.FormulaInputValue(cd: sections[1].Uc.ChartOne, v: null);
					var ubc1 = new ChartViewModel(this,
						new CalculatedSignalData("U2bc", sections[1].Ub.ChartOne.arms, sections[1].Ub.ChartOne.Frequency, lineVoltageFormula, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
						chartColorIndex: PLOT_COLOR_INDEX_DEFAULT, insertPosition: ChartInsertPosition.None);
					inputs["Ua"] = new CalculatedSignalData.FormulaInputValue(cd: sections[1].Uc.ChartOne, v: null);
					inputs["Ub"] = new CalculatedSignalData.FormulaInputValue(cd: sections[1].Ua.ChartOne, v: null);
					var uca1 = new ChartViewModel(this,
						new CalculatedSignalData("U2ca", sections[1].Ua.ChartOne.arms, sections[1].Ua.ChartOne.Frequency, lineVoltageFormula, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
						chartColorIndex: PLOT_COLOR_INDEX_DEFAULT, insertPosition: ChartInsertPosition.None);

					ChartViewModel pdr0 = null, pdr1 = null;
					// The PDR signals exist only when both sections have all three currents.
					// Otherwise pdr0 and pdr1 stay null and rows 8 and 17 show 0.
					if (sections[0].Ia != null && sections[0].Ib != null && sections[0].Ic != null && sections[1].Ia != null && sections[1].Ib != null && sections[1].Ic != null)
					{
						inputs.Clear();
						// Both PDR signals use the voltages of both sections and differ in the
						// section number, 1 or 2, and in the currents, those of their own section.
						inputs.Add(CalculatedSignalFormula.SectionNumberKey, new CalculatedSignalData.FormulaInputValue(cd: null, v: 1));
						inputs.Add(CalculatedSignalFormula.kpKey, new CalculatedSignalData.FormulaInputValue(cd: null, v: 0.1));
						inputs.Add(CalculatedSignalFormula.dFiKey, new CalculatedSignalData.FormulaInputValue(cd: null, v: 0));
						inputs.Add("1.Ua", new CalculatedSignalData.FormulaInputValue(cd: sections[0].Ua.ChartOne, v: null));
						inputs.Add("1.Ub", new CalculatedSignalData.FormulaInputValue(cd: sections[0].Ub.ChartOne, v: null));
						inputs.Add("1.Uc", new CalculatedSignalData.FormulaInputValue(cd: sections[0].Uc.ChartOne, v: null));
						inputs.Add("2.Ua", new CalculatedSignalData.FormulaInputValue(cd: sections[1].Ua.ChartOne, v: null));
						inputs.Add("2.Ub", new CalculatedSignalData.FormulaInputValue(cd: sections[1].Ub.ChartOne, v: null));
						inputs.Add("2.Uc", new CalculatedSignalData.FormulaInputValue(cd: sections[1].Uc.ChartOne, v: null));
						inputs.Add("Ia", new CalculatedSignalData.FormulaInputValue(cd: sections[0].Ia.ChartOne, v: null));
						inputs.Add("Ib", new CalculatedSignalData.FormulaInputValue(cd: sections[0].Ib.ChartOne, v: null));
						inputs.Add("Ic", new CalculatedSignalData.FormulaInputValue(cd: sections[0].Ic.ChartOne, v: null));
						pdr0 = new ChartViewModel(this, new CalculatedSignalData("PDR1", sections[0].Ua.ChartOne.arms, sections[0].Ua.ChartOne.Frequency, psf, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
							chartColorIndex: PLOT_COLOR_INDEX_DEFAULT, insertPosition: ChartInsertPosition.None);
						inputs["Ia"] = new CalculatedSignalData.FormulaInputValue(cd: sections[1].Ia.ChartOne, v: null);
						inputs["Ib"] = new CalculatedSignalData.FormulaInputValue(cd: sections[1].Ib.ChartOne, v: null);
						inputs["Ic"] = new CalculatedSignalData.FormulaInputValue(cd: sections[1].Ic.ChartOne, v: null);
						inputs[CalculatedSignalFormula.SectionNumberKey] = new CalculatedSignalData.FormulaInputValue(cd: null, v: 2);
						pdr1 = new ChartViewModel(this, new CalculatedSignalData("PDR2", sections[0].Ua.ChartOne.arms, sections[0].Ua.ChartOne.Frequency, psf, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false),
							chartColorIndex: PLOT_COLOR_INDEX_DEFAULT, insertPosition: ChartInsertPosition.None);
					}

					// Column bindings name BavrReportTableItem properties; the Width values are
					// passed to the report table as they are.
					var tableFields = new List<ItemsTableField>();
					tableFields.Add(new ItemsTableField("№", "Number", null, Alignment.Center) { Width = 10 });
					tableFields.Add(new ItemsTableField("Наименование сигнала", "Name", null, Alignment.Center) { Width = 300 });
					tableFields.Add(new ItemsTableField("Первичное значение", "PrimaryValueDisplay", null, Alignment.Center) { Width = 60 });
					tableFields.Add(new ItemsTableField("Вторичное значение", "SecondaryValueDisplay", null, Alignment.Center) { Width = 60 });
					tableFields.Add(new ItemsTableField("Ктр", "TransformationRatioDisplay", null, Alignment.Center) { Width = 35 });
					tableFields.Add(new ItemsTableField("Угол", "AngleDisplay", null, Alignment.Center) { Width = 40 });

					using (var plotModel = new VectorChartViewModel(caption: "Векторная диаграмма", iconSource: "document-vector"))
					{
						plotModel.IsLegendListViewVisible = false;
						plotModel.VectorLabelsVisible = true;

						var allcvm = new List<ToolChartViewModel.ChartListSection>(1);
						var usqlst = new List<ChartViewModel>(2);
						usqlst.Add(usq0); usqlst.Add(usq1);

						// A section gets a report block only when its operate signal switched on
						// exactly at indBavr and its start signal switched on at that same sample.
						var startEntries = new List<SectionNumberAndPointIndex>();
						foreach (var x in lstSrab.Where(s => (s.PointIndex == indBavr)))
						{
							var sn = x;
							startEntries.AddRange(lstPusk.Where(s => s.Chart.SectionNumber == sn.Chart.SectionNumber && s.PointIndex == sn.PointIndex));
						}
						foreach (var sn in startEntries)
						{
							var nsect = int.Parse(sn.Chart.SectionNumber);
							var startIndex = sn.PointIndex;
							// Values at the start sample: the angle between the two
							// positive-sequence voltages in degrees, and each PDR value, or NaN
							// when that PDR chart is missing.
							var angleBavr = OscMath.CalcVectorAngle(usq0.ChartOne.ComplexValues[startIndex].A1, usq1.ChartOne.ComplexValues[startIndex].A1, true) * 180 / Math.PI;
							var vPdr1Bavr = pdr0 != null ? OscMath.ComplexToValue(pdr0.ChartOne.ComplexValues[startIndex].A1) : Double.NaN;
							var vPdr2Bavr = pdr1 != null ? OscMath.ComplexToValue(pdr1.ChartOne.ComplexValues[startIndex].A1) : Double.NaN;

							double srabTime = 0;
							int srabIndex = -1;
							var causeSignals = new List<SectionNumberAndPointIndex>[4];
							var useSig = new bool[4];
							double[] pickupVoltages = new double[] { Double.NaN, Double.NaN, Double.NaN, Double.NaN };
							var lineCharts = new ChartViewModel[4];
							int otherSection = 0;
							// Line voltages of the section that started are matched to the three
							// undervoltage cause signals. lineCharts[3] stays null because the
							// angle cause has no voltage.
							if (nsect == 1)
							{
								otherSection = 2;
								lineCharts[0] = uab0; lineCharts[1] = ubc0; lineCharts[2] = uca0;
							}
							else if (nsect == 2)
							{
								otherSection = 1;
								lineCharts[0] = uab1; lineCharts[1] = ubc1; lineCharts[2] = uca1;
							}

							// The undervoltage signals of this section are searched from the start
							// sample onward for their first on sample, while the angle start
							// signal is read exactly at the start sample.
							causeSignals[0] = FindSignalValue(false, new[] { "РН Мин", "Сраб", "АB" }, nsect, startIndex, searchFromPointIndex: true);
							causeSignals[1] = FindSignalValue(false, new[] { "РН Мин", "Сраб", "ВC" }, nsect, startIndex, searchFromPointIndex: true);
							causeSignals[2] = FindSignalValue(false, new[] { "РН Мин", "Сраб", "СA" }, nsect, startIndex, searchFromPointIndex: true);
							causeSignals[3] = FindSignalValue(false, new[] { "Пуск_по_dFi", " dFi<" }, nsect, startIndex, searchFromPointIndex: false);

							// Operate time is measured on the first matching analog channel of the
							// other section. It is the time from the start to the first sample at
							// or after it equal to that channel's larger-magnitude extreme. A
							// start at 100 and a peak at 160 give 60; with no match it stays 0 and
							// srabIndex -1.
							var afterList = FindSignalValue(true, new[] { "U", "н-к" }, otherSection);
							if (afterList.Count > 0)
							{
								var chart = afterList[0].Chart.ChartOne;
								var pts = chart.Points;
								var peak = Math.Abs(chart.YMax) > Math.Abs(chart.YMin) ? chart.YMax : chart.YMin;
								for (int k = startIndex; k < pts.Length; k++)
								{
									if (pts[k].Y == peak)
									{
										srabTime = pts[k].X - sn.X;
										srabIndex = k;
										break;
									}
								}
							}

							var puskNames = new StringBuilder();
							for (int k = 0; k < causeSignals.Length; k++)
							{
								foreach (var sig in causeSignals[k])
								{
									if (sig.Y > 0)
									{
										// A cause counts as having started the operation only when
										// it switched on at the start sample itself. Its pickup
										// voltage is read where it switched on; a later match
										// overwrites an earlier one.
										if (sig.PointIndex == startIndex)
										{
											puskNames.Append(sig.Chart.Channel);
											puskNames.Append(',');
											useSig[k] = true;
										}
										if (lineCharts[k] != null)
											pickupVoltages[k] = OscMath.ComplexToValue(lineCharts[k].ChartOne.ComplexValues[sig.PointIndex].A1);
									}
								}
							}
							// Drops the trailing comma left by the loop.
							if (puskNames.Length > 1)
								puskNames.Remove(puskNames.Length - 1, 1);

							allcvm.Clear();
							allcvm.Add(new ToolChartViewModel.ChartListSection(usqlst, startIndex, sections[0].Ua));
							// X is in milliseconds, so the operate moment is the record start plus
							// the start sample's X.
							report.AddParagraph(string.Format("Срабатывание БАВР произошло в {0:dd/MM/yyyy HH:mm:ss.FFFFFF}. При этом в доаварийном режиме были следующие параметры:", Data.StartTime.AddMilliseconds(sn.X)));

							// Rows 1 to 25 sit at list indices 0 to 24. The statements after the
							// list blank angles of line and positive-sequence voltages (indices
							// 3–6 and 12–15), ratios of calculated rows (7, 8, 16, 17), and the
							// angle of the second positive-sequence row.
							var items = new List<ItemsTableRow>(25);
							// Voltage rows take section 1 phase A as the angle reference, so every
							// angle in the table is relative to that phasor.
							items.Add(CreateBavrRow(1, "Напряжение фазы «А» первой секции шин, {0}/град*", sections[0].Ua, startIndex, sections[0].Ua, "В"));
							items.Add(CreateBavrRow(2, "Напряжение фазы «В» первой секции шин, {0}/град*", sections[0].Ub, startIndex, sections[0].Ua, "В"));
							items.Add(CreateBavrRow(3, "Напряжение фазы «С» первой секции шин, {0}/град*", sections[0].Uc, startIndex, sections[0].Ua, "В"));
							// Line voltage rows of the section that started are highlighted when
							// their undervoltage cause fired at the start sample.
							items.Add(CreateBavrRow(4, "Напряжение «АВ» первой секции шин, {0}/град*", uab0, startIndex, sections[0].Ua, "В", nsect == 1 && useSig[0] ? "HighlightText" : null));
							items.Add(CreateBavrRow(5, "Напряжение «ВС» первой секции шин, {0}/град*", ubc0, startIndex, sections[0].Ua, "В", nsect == 1 && useSig[1] ? "HighlightText" : null));
							items.Add(CreateBavrRow(6, "Напряжение «СА» первой секции шин, {0}/град*", uca0, startIndex, sections[0].Ua, "В", nsect == 1 && useSig[2] ? "HighlightText" : null));
							items.Add(CreateBavrRow(7, "Напряжение прямой последовательности первой секции шин, {0}/град*", usq0, startIndex, sections[0].Ua, "В"));
							items.Add(CreateBavrRow(8, "Значение PНМ первой секции шин как аналогового сигнала, {0}", pdr0, startIndex, null, "А"));
							// The PDR value is reduced to 0 or 1: NaN or exactly 0 gives 0,
							// anything else gives 1.
							items.Add(new ItemsTableRow(new BavrReportTableItem(9, "Значение PНМ первой секции шин как дискретного сигнала, 0/1",
								(Double.IsNaN(vPdr1Bavr) || vPdr1Bavr == 0) ? 0 : 1, Double.NaN, Double.NaN, Double.NaN)
								{ Unit = "", PrimaryValueFormatString = "F2", TransformationRatioFormatString = "F0", AngleFormatString = "F1" }, null, null));
							items.Add(CreateBavrRow(10, "Напряжение фазы «А» второй секции шин, {0}/град*", sections[1].Ua, startIndex, sections[0].Ua, "В"));
							items.Add(CreateBavrRow(11, "Напряжение фазы «В» второй секции шин, {0}/град*", sections[1].Ub, startIndex, sections[0].Ua, "В"));
							items.Add(CreateBavrRow(12, "Напряжение фазы «С» второй секции шин, {0}/град*", sections[1].Uc, startIndex, sections[0].Ua, "В"));
							items.Add(CreateBavrRow(13, "Напряжение «АВ» второй секции шин, {0}/град*", uab1, startIndex, sections[0].Ua, "В", nsect == 2 && useSig[0] ? "HighlightText" : null));
							items.Add(CreateBavrRow(14, "Напряжение «ВС» второй секции шин, {0}/град*", ubc1, startIndex, sections[0].Ua, "В", nsect == 2 && useSig[1] ? "HighlightText" : null));
							items.Add(CreateBavrRow(15, "Напряжение «СА» второй секции шин, {0}/град*", uca1, startIndex, sections[0].Ua, "В", nsect == 2 && useSig[2] ? "HighlightText" : null));
							items.Add(CreateBavrRow(16, "Напряжение прямой последовательности второй секции шин, {0}/град*", usq1, startIndex, null, "В"));
							items.Add(CreateBavrRow(17, "Значение PНМ второй секции шин как аналогового сигнала, {0}", pdr1, startIndex, null, "А"));
							items.Add(new ItemsTableRow(new BavrReportTableItem(18, "Значение PНМ второй секции шин как дискретного сигнала, 0/1",
								(Double.IsNaN(vPdr2Bavr) || vPdr2Bavr == 0) ? 0 : 1, Double.NaN, Double.NaN, Double.NaN)
								{ Unit = "", PrimaryValueFormatString = "F2", TransformationRatioFormatString = "F0", AngleFormatString = "F1" }, null, null));
							items.Add(CreateBavrRow(19, "Значение тока фазы «А» первой секции шин, {0}", sections[0].Ia, startIndex, null, "А"));
							items.Add(CreateBavrRow(20, "Значение тока фазы «В» первой секции шин, {0}", sections[0].Ib, startIndex, null, "А"));
							items.Add(CreateBavrRow(21, "Значение тока фазы «С» первой секции шин, {0}", sections[0].Ic, startIndex, null, "А"));
							items.Add(CreateBavrRow(22, "Значение тока фазы «А» второй секции шин, {0}", sections[1].Ia, startIndex, null, "А"));
							items.Add(CreateBavrRow(23, "Значение тока фазы «В» второй секции шин, {0}", sections[1].Ib, startIndex, null, "А"));
							items.Add(CreateBavrRow(24, "Значение тока фазы «С» второй секции шин, {0}", sections[1].Ic, startIndex, null, "А"));
							// Row 25 holds only the angle between the positive-sequence voltages.
							// It is highlighted, with the other label, when the angle start signal
							// fired.
							items.Add(new ItemsTableRow(new BavrReportTableItem(25,
								string.Format("Угол между напряжениями прямой последовательности первой и второй секций шин {0}, град", useSig[3] ? "Fiбавр" : "Fi1-2"),
								Double.NaN, Double.NaN, Double.NaN, angleBavr), useSig[3] ? "HighlightText" : null, null));
							(items[3].Data as BavrReportTableItem).Angle = Double.NaN; (items[4].Data as BavrReportTableItem).Angle = Double.NaN; (items[5].Data as BavrReportTableItem).Angle = Double.NaN; (items[6].Data as BavrReportTableItem).Angle = Double.NaN;
							(items[7].Data as BavrReportTableItem).Angle = Double.NaN; (items[7].Data as BavrReportTableItem).TransformationRatio = Double.NaN;
							(items[8].Data as BavrReportTableItem).TransformationRatio = Double.NaN;
							(items[12].Data as BavrReportTableItem).Angle = Double.NaN; (items[13].Data as BavrReportTableItem).Angle = Double.NaN; (items[14].Data as BavrReportTableItem).Angle = Double.NaN; (items[15].Data as BavrReportTableItem).Angle = Double.NaN;
							(items[16].Data as BavrReportTableItem).Angle = Double.NaN; (items[16].Data as BavrReportTableItem).TransformationRatio = Double.NaN;
							(items[17].Data as BavrReportTableItem).TransformationRatio = Double.NaN;
							report.AddItemsTable("", items, tableFields);

							report.AddParagraph("* - град. приведено относительно напряжения фазы «А» первой секции шин");
							report.AddParagraph("");
							report.AddParagraph(string.Format("Пуск БАВР произошел по \"{0}\". При этом значение сигналов составляло:", puskNames.ToString()));
							report.AddParagraph(string.Format("Срабатывание БАВР составило = {0} {1}.", srabTime, PlotAxisXUnit));
							report.AddParagraph("Уставка по срабатыванию:");
							// When the angle cause fired, only the angle is listed as the setting.
							// Otherwise each undervoltage cause that fired lists its pickup
							// voltage, or a not-found text when none was read.
							if (useSig[3])
							{
								report.AddParagraph(string.Format("U1-2, град = {0:F1}", angleBavr));
							}
							else
							{
								if (useSig[0])
									report.AddParagraph(string.Format("UАВ = {0}", Double.IsNaN(pickupVoltages[0]) ? "не найден" : pickupVoltages[0].ToString("F3")));
								if (useSig[1])
									report.AddParagraph(string.Format("UВС = {0}", Double.IsNaN(pickupVoltages[1]) ? "не найден" : pickupVoltages[1].ToString("F3")));
								if (useSig[2])
									report.AddParagraph(string.Format("UСА = {0}", Double.IsNaN(pickupVoltages[2]) ? "не найден" : pickupVoltages[2].ToString("F3")));
							}
							plotModel.ChartModels = allcvm;
							report.AddPlot(plotModel.Model, "Векторная диаграмма напряжений прямой последовательности", REPORT_PLOT_WIDTH_DEFAULT, REPORT_PLOT_HEIGHT_DEFAULT);

							// A second table at the operate sample is built by re-reading every
							// chart-backed row there. Fixed rows 9, 18 and 25 are then set by hand
							// because copies of them start at 0, and highlighting is not carried
							// over.
							if (srabIndex >= 0)
							{
								var angBavrU1_2 = OscMath.CalcVectorAngle(usq0.ChartOne.ComplexValues[srabIndex].A1, usq1.ChartOne.ComplexValues[srabIndex].A1, true) * 180 / Math.PI;
								var vPdr1Srab = pdr0 != null ? OscMath.ComplexToValue(pdr0.ChartOne.ComplexValues[srabIndex].A1) : Double.NaN;
								var vPdr2Srab = pdr1 != null ? OscMath.ComplexToValue(pdr1.ChartOne.ComplexValues[srabIndex].A1) : Double.NaN;
								var itemsNew = new List<ItemsTableRow>(items.Count);
								foreach (var a in items)
									itemsNew.Add(new ItemsTableRow(new BavrReportTableItem(a.Data as BavrReportTableItem, srabIndex), null, null));
								(itemsNew[3].Data as BavrReportTableItem).Angle = Double.NaN; (itemsNew[4].Data as BavrReportTableItem).Angle = Double.NaN; (itemsNew[5].Data as BavrReportTableItem).Angle = Double.NaN; (itemsNew[6].Data as BavrReportTableItem).Angle = Double.NaN;
								(itemsNew[7].Data as BavrReportTableItem).Angle = Double.NaN; (itemsNew[7].Data as BavrReportTableItem).TransformationRatio = Double.NaN;
								(itemsNew[8].Data as BavrReportTableItem).SecondaryValue = Double.NaN; (itemsNew[8].Data as BavrReportTableItem).TransformationRatio = Double.NaN; (itemsNew[8].Data as BavrReportTableItem).Angle = Double.NaN;
								(itemsNew[12].Data as BavrReportTableItem).Angle = Double.NaN; (itemsNew[13].Data as BavrReportTableItem).Angle = Double.NaN; (itemsNew[14].Data as BavrReportTableItem).Angle = Double.NaN; (itemsNew[15].Data as BavrReportTableItem).Angle = Double.NaN;
								(itemsNew[16].Data as BavrReportTableItem).Angle = Double.NaN; (itemsNew[16].Data as BavrReportTableItem).TransformationRatio = Double.NaN;
								(itemsNew[17].Data as BavrReportTableItem).SecondaryValue = Double.NaN; (itemsNew[17].Data as BavrReportTableItem).TransformationRatio = Double.NaN; (itemsNew[17].Data as BavrReportTableItem).Angle = Double.NaN;
								(itemsNew[8].Data as BavrReportTableItem).PrimaryValue = (Double.IsNaN(vPdr1Srab) || vPdr1Srab == 0) ? 0 : 1;
								(itemsNew[17].Data as BavrReportTableItem).PrimaryValue = (Double.IsNaN(vPdr2Srab) || vPdr2Srab == 0) ? 0 : 1;
								(itemsNew[24].Data as BavrReportTableItem).Angle = angBavrU1_2;
								(itemsNew[24].Data as BavrReportTableItem).PrimaryValue = Double.NaN; (itemsNew[24].Data as BavrReportTableItem).SecondaryValue = Double.NaN; (itemsNew[24].Data as BavrReportTableItem).TransformationRatio = Double.NaN;
								report.AddItemsTable("Значения сигналов при этом:", itemsNew, tableFields);
							}
						}
					}
				}
			}
			// The report is written even when no block was added, holding just the header
			// paragraphs.
			WordDocumentReporter.CreateReport(report, style, true, fileName, "Анализ срабатывания БАВР");

			Mouse.OverrideCursor = oldCursor;
		}

		/// <summary>
		/// Analyses the section of the first start signal. It finds the largest positive-sequence
		/// power in the 100 units before the start, and reports the positive-sequence voltage angle
		/// at that sample with a vector diagram.
		/// </summary>
		public void AnalyzePhi()
		{
			var oldCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

			int pointIndex;
			AnalyzeCursorInit(out pointIndex);
			if (pointIndex >= 0)
			{
				var lst = FindSignalValue(false, new[] { "БАВР", "ПУСК" }, testSectionNumber: true);
				bool found = lst.Count > 0 && lst[0].Ua != null && lst[0].Ub != null && lst[0].Uc != null && lst[0].Ia != null && lst[0].Ic != null;
				// A missing phase B current gets its own warning. Other missing channels get the
				// general warning, and no report is built in either case.
				if (lst.Count > 0 && lst[0].Ib == null)
				{
					MessageBox.Show("Требуется ток по фазе B", "Продупреждение");
				}
				else if (!found)
					MessageBox.Show("Требуются пуск БАВР, напряжения фаз A, B, C и токи фаз A, C секции", "Продупреждение");
				// PointIndex 0 is excluded. Missing channels were already reported above, and the
				// report is skipped in that case.
				if (found && lst[0].PointIndex > 0 && lst[0].Ib != null)
				{
					// The window starts 100 units plus one sample before the start. With
					// ResolutionX 1 and a start at 500 it begins at 399, and it is clamped at 0.
					var spoint = lst[0].PointIndex - ((int)(100 / lst[0].Chart.ChartOne.ResolutionX)) - 1;
					if (spoint < 0) spoint = 0;
					var fileName = Path.GetFileNameWithoutExtension(Data.FilePath);
					var style = new ReportStyle("Calibri Light", "Calibri", "Calibri") { TableCaptionFormatString = "{1}", FigureTextFormatString = "{1}" };
					var report = new Report { Title = fileName };
					report.AddHeader(1, "Анализ φмч");
					report.AddParagraph(string.Format("{0}: {1}", "Название осциллограммы", Data.StationName));
					report.AddParagraph(string.Format("{0}: {1:dd/MM/yyyy HH:mm:ss.FFFFFF}", "Время осциллограммы", Data.StartTime));
					report.AddParagraph(string.Format("{0}: {1}", "Номер терминала", Data.RecDevId));
					report.AddParagraph(string.Format("Пуск БАВР произошел в {0:dd/MM/yyyy HH:mm:ss.FFFFFF}.", Data.StartTime.AddMilliseconds(lst[0].X)));
					report.AddParagraph("");

					var ssqf = new PositiveSequenceVoltageFormula();
					var psf = new PositiveSequencePowerFormula();
					var inputs = new Dictionary<string, CalculatedSignalData.FormulaInputValue>(7);
					inputs.Add("Ua", new CalculatedSignalData.FormulaInputValue(cd: lst[0].Ua.ChartOne, v: null));
					inputs.Add("Ub", new CalculatedSignalData.FormulaInputValue(cd: lst[0].Ub.ChartOne, v: null));
					inputs.Add("Uc", new CalculatedSignalData.FormulaInputValue(cd: lst[0].Uc.ChartOne, v: null));
					inputs.Add("Ia", new CalculatedSignalData.FormulaInputValue(cd: lst[0].Ia.ChartOne, v: null));
					inputs.Add("Ib", new CalculatedSignalData.FormulaInputValue(cd: lst[0].Ib.ChartOne, v: null));
					inputs.Add("Ic", new CalculatedSignalData.FormulaInputValue(cd: lst[0].Ic.ChartOne, v: null));

					// Both signals use the same inputs: the voltage formula reads the three
					// voltages, and the power formula also reads the three currents.
					var usq = new CalculatedSignalData("Напряжение прямой последовательности", lst[0].Ua.ChartOne.arms, lst[0].Ua.ChartOne.Frequency, ssqf, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false);
					var psqd = new CalculatedSignalData("Мощность прямой последовательности", lst[0].Ua.ChartOne.arms, lst[0].Ua.ChartOne.Frequency, psf, inputs, Data.CoefficientDFT, Data.CountPointPeriod, null, false);

					var usqChart = new ChartViewModel(this, usq, false, -1, 0, 0, ChartInsertPosition.None);


					using (var plotModel = new VectorChartViewModel(caption: "Векторная диаграмма", iconSource: "document-vector"))
					{
						plotModel.IsLegendListViewVisible = false;
						var chartSections = new List<ToolChartViewModel.ChartListSection>(1);
						var usqCharts = new List<ChartViewModel>(1);
						usqCharts.Add(usqChart);
						int indM = spoint;
						int indRng = spoint;
						double aMax = 0, aMaxAnlg79Msec = 0;
						// Second limit 79 units plus one sample before the start, 420 in the
						// example above. Only samples up to it take part in the second maximum.
						int indM79 = lst[0].PointIndex - ((int)(79.0 / lst[0].Chart.ChartOne.ResolutionX)) - 1;
						if (indM79 < 0) indM79 = 0;

						// indM is the sample of the largest absolute instantaneous power in the
						// whole window. indRng is the largest up to indM79, and both start at
						// spoint when every value is 0.
						for (int i = spoint; i <= lst[0].PointIndex; i++)
						{
							var v = Math.Abs(OscMath.ComplexToInstantaneous(psqd.ComplexValues[i].A1));
							if (aMax < v)
							{
								aMax = v;
								indM = i;
							}
							if (i <= indM79 && aMaxAnlg79Msec < v)
							{
								aMaxAnlg79Msec = v;
								indRng = i;
							}
						}
						// Phase of the positive-sequence voltage at the power maximum, in degrees.
						// This is the angle the report prints.
						var angleMu1 = usq.ComplexValues[indM].A1.Phase * 180 / Math.PI;
						var angleMm = psqd.ComplexValues[indRng].A1.Phase * 180 / Math.PI;
						inputs.Add("Fm", new CalculatedSignalData.FormulaInputValue(cd: null, v: angleMm));

						// The vector diagram shows the positive-sequence voltage pinned at the
						// power-maximum sample.
						chartSections.Add(new ToolChartViewModel.ChartListSection(usqCharts, indM, null));
						report.AddParagraph(string.Format("Угол вектора напряжения прямой последовательности: {0:F3}° в {1:dd/MM/yyyy HH:mm:ss.FFFFFF}.",
							angleMu1,
							Data.StartTime.AddMilliseconds(usq.ComplexValues[indM].Point.X)));
						plotModel.ChartModels = chartSections;
						report.AddPlot(plotModel.Model, "Векторная диаграмма напряжения прямой последовательности", REPORT_PLOT_WIDTH_DEFAULT, REPORT_PLOT_HEIGHT_DEFAULT);
						// Written next to the record, named after the record's path without its
						// extension.
						WordDocumentReporter.CreateReport(report, style, true, Path.ChangeExtension(Data.FilePath, null), "Анализ φмч");
					}
				}
			}
			else
				MessageBox.Show("Не найден пуск осциллографа", "Продупреждение");

			Mouse.OverrideCursor = oldCursor;
		}

		#endregion

		#endregion
	}
}
