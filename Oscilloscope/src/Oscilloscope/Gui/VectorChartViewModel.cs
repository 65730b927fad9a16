/*
 * Draws a phasor diagram for a recorded waveform document: at one point index each selected analog
 * channel's complex value becomes a line from the origin, turned so that an optional reference
 * channel sits at zero angle. PrepareModel creates a new plot with three axis pairs (voltage,
 * current, calculated) and default ranges; ProcessSection then adds one series and one legend
 * entry per channel, overlays the angle-zone and PDR-zone lines, keeps one axis pair visible and
 * rescales the axes to the largest magnitude plus padding. PostProcessModel brings the
 * discrete-signal list in line with the document and sizes the list views. The context menu built
 * by GetMenuItems writes choices back to the properties and the file view model, then raises Model
 * so the pane redraws. The axis fields are replaced by every PrepareModel call and are read by
 * ProcessSection, the zone helpers and the wheel handler, so PrepareModel has to run before any of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using Oscilloscope.Data;
using Oscilloscope.Common;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace Oscilloscope.Gui
{
	/// <summary>
	/// Tool pane over the document's analog channels. Every point is plotted as (Imaginary, Real),
	/// so the real part runs along the vertical axis.
	/// </summary>
	public class VectorChartViewModel : ToolChartViewModel
	{
		/// <summary>
		/// Guard against re-entry. It is set while GetMenuItems sets IsChecked on items and while
		/// AngleItem_PropertyChanged clears the other angle items. Those changes are made in code,
		/// and without the guard they would come back through the handler and overwrite ChartZero.
		/// </summary>
		private bool mDontProcessAngleItems;

		#region Data

		private const int LegendListMinRows = 2;
		/// <summary>
		/// Height given to the legend list when it has no items; see PostProcessModel.
		/// </summary>
		private const double LIST_HEADER_HEIGHT = 23;
		private const double LIST_ROW_HEIGHT = 21;
		private const double PLOT_MIN_HEIGHT = 50;
		/// <summary>
		/// Half-range of every axis before any data is seen. ProcessSection also stores it back
		/// into a maximum when a group has no vector longer than zero.
		/// </summary>
		private const double AxisMaxDefault = 50;
		/// <summary>
		/// Fractional margin that ProcessSection adds to every axis range: a maximum of 100 becomes
		/// ±110.
		/// </summary>
		private const double AxisPadding = 0.1;

		/// <summary>
		/// Largest magnitude of each axis group in the section processed last. ProcessSection
		/// resets these to 0, raises them per channel, and the angle and PDR zones may raise them
		/// further before the ranges are set.
		/// </summary>
		private double mAxisUMax = Double.NaN;
		private double mAxisIMax = Double.NaN;
		private double mAxisCalcMax = Double.NaN;

		// Оси на векторной диаграмме
		private LinearAxis mLinearAxis1;
		/// <summary>
		/// Voltage pair: mLinearAxis1 is the vertical real axis at the default position;
		/// mLinearAxis2 is the horizontal imaginary axis along the bottom.
		/// </summary>
		private LinearAxis mLinearAxis2;

		// Оси на векторной диаграмме
		private LinearAxis mLinearAxis3;
		/// <summary>
		/// Current pair: mLinearAxis3 is the vertical real axis on the right; mLinearAxis4 is the
		/// horizontal imaginary axis along the top.
		/// </summary>
		private LinearAxis mLinearAxis4;

		/// <summary>
		/// Pair for calculated signals. It uses the same sides as the current pair and starts
		/// hidden whatever VectorAxesVisible says.
		/// </summary>
		private LinearAxis mLinearAxis5;
		private LinearAxis mLinearAxis6;

		#endregion

		#region Public Properties

		/// <summary>
		/// PrepareModel reads this to choose the axis titles and whether the voltage and current
		/// axes start visible.
		/// </summary>
		public bool VectorAxesVisible
		{
			get
			{
				return mVectorAxesVisible;
			}

			set
			{
				// The value is written only when it changes, so the menu handler can set the
				// current value again without raising anything.
				if (mVectorAxesVisible != value)
				{
					mVectorAxesVisible = value;
					RaisePropertyChanged(nameof(VectorAxesVisible));
					// The pane redraws with it, also when set from the document properties.
					RaisePropertyChanged(nameof(Model));
				}
			}
		}

		private bool mVectorAxesVisible;

		/// <summary>
		/// When true, ProcessSection puts each vector's title at the end of its line.
		/// </summary>
		public bool VectorLabelsVisible
		{
			get
			{
				return mVectorLabelsVisible;
			}

			set
			{
				if (mVectorLabelsVisible != value)
				{
					mVectorLabelsVisible = value;
					RaisePropertyChanged(nameof(VectorLabelsVisible));
					RaisePropertyChanged(nameof(Model));
				}
			}
		}

		private bool mVectorLabelsVisible;

		/// <summary>
		/// Индекс точки и X, в которой строится диаграмма вместо курсора (отчёт БАВР); -1 - по курсору.
		/// </summary>
		public int PointIndexUseForFABT { get; set; } = -1;

		/// <summary>
		/// The x that replaces the cursor position. ProcessSection reads it only while
		/// PointIndexUseForFABT is 0 or more.
		/// </summary>
		public double XUseForFABT { get; set; } = Double.NaN;

		#endregion

		#region Menu

		/// <summary>
		/// Fixed menu items. Their child collections are cleared and filled again by each
		/// GetMenuItems call.
		/// </summary>
		private readonly ContextMenuItemModel mItemChannels = new ContextMenuItemModel(null, "Каналы");
		private readonly ContextMenuItemModel mItemAngles = new ContextMenuItemModel(null, "Отсчет углов");
		private readonly ContextMenuItemModel mItemDiscreteSignals = new ContextMenuItemModel(null, "Дискретные сигналы");
		/// <summary>
		/// Checkable items. The absolute-angle item is checked exactly when the document has no
		/// reference chart (ChartZero is null).
		/// </summary>
		private readonly ContextMenuItemModel mItemAbsAngle = new ContextMenuItemModel(null, "Абсолютный угол", true);
		private readonly ContextMenuItemModel mItemVectorAxesVisible = new ContextMenuItemModel(null, "Показывать оси", true);
		private readonly ContextMenuItemModel mItemVectorLabelsVisible = new ContextMenuItemModel(null, "Показывать подписи", true);

		#endregion

		/// <summary>
		/// Text that AddAngleZone puts in the legend label.
		/// </summary>
		private const string AngleUStraightBetweenLabelText = "Угол между U1 секций:";

		/// <summary>
		/// States of the discrete signals shown under the plot. The base class gets them through
		/// GetDiscreteSignalList. The menu handler adds and removes states, and PostProcessModel
		/// brings them back in line with the document.
		/// </summary>
		private readonly ObservableCollection<DiscreteSignalState> mDiscreteSignalList
			= new ObservableCollection<DiscreteSignalState>();

		#region Constructor

		/// <summary>
		/// The child collections are created here because GetMenuItems only clears and fills them.
		/// Handlers are attached once to the fixed items. The axes and labels items share one
		/// handler, which tells them apart by sender. When no document is set yet,
		/// mFileViewModel?.ChartZero is null, so the absolute-angle item starts checked.
		/// </summary>
		public VectorChartViewModel(string caption = "Векторная диаграмма", string iconSource = "document-vector")
			: base(caption, iconSource, true, true)
		{
			mItemChannels.MenuItems = new ObservableCollection<ContextMenuItemModel>();
			mItemAngles.MenuItems = new ObservableCollection<ContextMenuItemModel>();
			mItemDiscreteSignals.MenuItems = new ObservableCollection<ContextMenuItemModel>();

			mItemAbsAngle.IsChecked = (mFileViewModel?.ChartZero == null);

			mItemAbsAngle.PropertyChanged += AngleItem_PropertyChanged;
			mItemVectorAxesVisible.PropertyChanged += ItemVectorAxesVisible_PropertyChanged;
			mItemVectorLabelsVisible.PropertyChanged += ItemVectorAxesVisible_PropertyChanged;
		}

		#endregion

		/// <summary>
		/// Analog charts of the current document, or null when no document is set.
		/// </summary>
		protected override IEnumerable<ChartViewModel> GetChannels()
		{
			return mFileViewModel?.ChartViews
				.Where(cvm => cvm.ChartOne.ChartType == ChartData.EChartType.Analog);
		}

		/// <summary>
		/// Keeps only the charts flagged DisplayOnVectorChart. A null sequence is returned as null.
		/// </summary>
		protected override IEnumerable<ChartViewModel> SelectChartModels(IEnumerable<ChartViewModel> charts)
		{
			return charts?.Where(c => c.DisplayOnVectorChart);
		}

		protected virtual ContextMenuItemModel GetVectorMenuItem(ChartViewModel cv)
		{
			return new VectorMenuItemModel(cv);
		}

		/// <summary>
		/// An index out of range, including -1, gives Complex.Zero instead of throwing. Such a
		/// channel draws a zero-length vector with phase 0. A reference chart without that point
		/// gives a zero rotation.
		/// </summary>
		protected virtual Complex GetComplexValue(ChartViewModel cv, int ind)
		{
			return ((ind < 0) || (ind >= cv.ChartOne.ComplexValues.Length))
				? Complex.Zero : cv.ChartOne.ComplexValues[ind].A1;
		}

		protected override ObservableCollection<DiscreteSignalState> GetDiscreteSignalList()
		{
			return mDiscreteSignalList;
		}

		#region Menu interface

		private IEnumerable<ChartViewModel> GetDiscreteChannels()
		{
			return mFileViewModel?.ChartViews
				.Where(cvm => cvm.ChartOne.ChartType == ChartData.EChartType.Discrete);
		}

		/// <summary>
		/// Builds the menu again on every call. The guard stays set until the end, so IsChecked
		/// changes made while filling do not reach AngleItem_PropertyChanged.
		/// </summary>
		protected override IEnumerable<ContextMenuItemModel> GetMenuItems()
		{
			mDontProcessAngleItems = true;

			var channelViewModels = GetChannels();
			mItemChannels.MenuItems.Clear();
			mItemAngles.MenuItems.Clear();
			mItemDiscreteSignals.MenuItems.Clear();

			if (channelViewModels != null)
			{
				// A non-null channel list means a document is set, so mFileViewModel can be used
				// here without a null check.
				mItemAbsAngle.IsChecked = (mFileViewModel.ChartZero == null);
				mItemAngles.MenuItems.Add(mItemAbsAngle);

				foreach (var chartViewModel in channelViewModels)
				{
					var item = GetVectorMenuItem(chartViewModel);

					mItemChannels.MenuItems.Add(item);

					// One angle item per analog channel, checked when that channel is the current
					// reference. It gets the same handler as the absolute-angle item, so the whole
					// angle submenu behaves as one group.
					var angleItem = new ContextMenuItemModel(chartViewModel, null, true, false,
						chrt => chrt.DisplayOnVectorChart);

					angleItem.IsChecked = chartViewModel == mFileViewModel.ChartZero;
					angleItem.PropertyChanged += AngleItem_PropertyChanged;

					mItemAngles.MenuItems.Add(angleItem);
				}
			}

			var discreteViewModels = GetDiscreteChannels();

			if (discreteViewModels != null)
			{
				foreach (var chartViewModel in discreteViewModels)
				{
					var item = new DiscreteMenuItemModel(chartViewModel);
					item.PropertyChanged += DiscreteItem_PropertyChanged;
					mItemDiscreteSignals.MenuItems.Add(item);
				}
			}

			mItemVectorAxesVisible.IsChecked = VectorAxesVisible;
			mItemVectorLabelsVisible.IsChecked = VectorLabelsVisible;

			// Menu order: channels; then angles and discrete signals, each only when not empty;
			// then a null entry; then the two visibility toggles.
			var menuItemModels = new List<ContextMenuItemModel>(4)
			{
				mItemChannels
			};

			if (mItemAngles.MenuItems.Count > 0)
				menuItemModels.Add(mItemAngles);

			if (mItemDiscreteSignals.MenuItems.Count > 0)
				menuItemModels.Add(mItemDiscreteSignals);

			menuItemModels.Add(null);
			menuItemModels.Add(mItemVectorAxesVisible);
			menuItemModels.Add(mItemVectorLabelsVisible);

			mDontProcessAngleItems = false;

			return menuItemModels;
		}

		/// <summary>
		/// Makes the angle items behave as a radio group. Checking one item clears every other item
		/// and stores that item's chart as the document reference. For example, checking channel B
		/// while A is checked clears A, sets ChartZero to B and redraws. Unchecking an item does
		/// nothing, so the reference stays as it was.
		/// </summary>
		private void AngleItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (!mDontProcessAngleItems)
			{
				mDontProcessAngleItems = true;

				if (sender is ContextMenuItemModel item)
				{
					if ("IsChecked".Equals(e.PropertyName) && item.IsChecked)
					{
						foreach (var itm in mItemAngles.MenuItems)
						{
							if (itm != item)
								itm.IsChecked = false;
						}

						mFileViewModel.ChartZero = item.ChartView;
						RaisePropertyChanged(nameof(Model));
					}
				}

				mDontProcessAngleItems = false;
			}
		}

		/// <summary>
		/// Adds or removes the state of a discrete signal when its menu item is toggled. The point
		/// comes from the document's ClosestPointIndex, and only when the document has at least one
		/// chart.
		/// </summary>
		private void DiscreteItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (sender is ContextMenuItemModel item)
			{
				if ("IsChecked".Equals(e.PropertyName))
				{
					int pointIndex = -1;
					ChartViewModel evm = (mFileViewModel?.ChartViews.Count ?? 0) > 0
						? mFileViewModel.ChartViews[0] : null;
					if (evm != null)
						pointIndex = mFileViewModel.ClosestPointIndex;

					var ds = mDiscreteSignalList.FirstOrDefault(d => d.ChartView == item.ChartView);

					if (item.IsChecked)
					{
						// An existing state is kept, so checking an item twice never adds a
						// duplicate.
						if (ds == null)
						{
							ds = new DiscreteSignalState(item.ChartView);

							if (pointIndex >= 0)
								ds.SetLevel(pointIndex);

							mDiscreteSignalList.Add(ds);
						}
					}
					else if (ds != null)
						mDiscreteSignalList.Remove(ds);

					// The list area follows the grid height less a fixed amount, and is 0 when the
					// list is empty.
					int sigNum = mDiscreteSignalList.Count;
					double sigHeight = GridHeight - 73;
					DiscreteSignalListVisible = (sigNum > 0);
					DiscreteSignalListHeight = (sigNum > 0) ? sigHeight : 0;
				}
			}
		}

		/// <summary>
		/// Copies the toggled state into the matching property and then raises Model, even when the
		/// property value did not change.
		/// </summary>
		private void ItemVectorAxesVisible_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (sender is ContextMenuItemModel item)
			{
				if ("IsChecked".Equals(e.PropertyName))
				{
					bool raise = false;

					if (item == mItemVectorAxesVisible)
					{
						VectorAxesVisible = item.IsChecked;
						raise = true;
					}
					else if (item == mItemVectorLabelsVisible)
					{
						VectorLabelsVisible = item.IsChecked;
						raise = true;
					}

					if (raise)
					{
						RaisePropertyChanged(nameof(Model));
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// ProcessSection tests the channel kinds in this order: voltage, then current, then
		/// calculated. Anything else goes on the voltage axes.
		/// </summary>
		private static bool IsCurrentChart(ChartViewModel chartViewModel)
		{
			return OscConstants.GetUnitType(chartViewModel.ChartOne.Unit)
				== UnitType.Current;
		}

		private static bool IsVoltageChart(ChartViewModel chartViewModel)
		{
			return OscConstants.GetUnitType(chartViewModel.ChartOne.Unit)
				== UnitType.Voltage;
		}

		private static bool IsCalculatedChart(ChartViewModel chartViewModel)
		{
			return chartViewModel.ChartOne is Oscilloscope.Data.CalculatedSignals.CalculatedSignalData;
		}

		/// <summary>
		/// Returns a new plot with all six axes created again, so zoom from the wheel does not
		/// carry over. For each pair, the range is the maximum on one axis and the maximum scaled
		/// by mHeightToWidthRatio on the other. With ratio 0.5 and the default 50, the vertical
		/// axis spans ±50 and the horizontal axis ±100. With ratio 2, the vertical axis spans ±100
		/// and the horizontal axis ±50.
		/// </summary>
		protected override PlotModel PrepareModel(int pointIndex, double x)
		{
			var plotModel = new SafePlotModel
			{
				LegendOrientation = LegendOrientation.Vertical,
				LegendPosition = LegendPosition.BottomCenter,
				LegendPlacement = LegendPlacement.Outside,
				IsLegendVisible = IsLegendVisible
			};

			plotModel.MouseWheel += Model_MouseWheel;

			mLinearAxis1 = new LinearAxis
			{
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				IsZoomEnabled = false,
				IsPanEnabled = false,
				Title = (VectorAxesVisible) ? "Re U" : "Re",
				Key = "ReU",
				TitlePosition = 0,
				PositionAtZeroCrossing = true,
				AxislineStyle = LineStyle.Solid,
				TickStyle = TickStyle.None
			};

			if (!VectorAxesVisible) mLinearAxis1.IsAxisVisible = false;

			// StartPosition 1 and EndPosition 0 make the horizontal axis run from right to left.
			// With points plotted as (Imaginary, Real), angle 0 points up and +90° points left.
			mLinearAxis2 = new LinearAxis
			{
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				Position = AxisPosition.Bottom,
				EndPosition = 0,
				StartPosition = 1.0,
				IsZoomEnabled = false,
				IsPanEnabled = false,
				Title = (VectorAxesVisible) ? "Im U" : "Im",
				Key = "ImU",
				TitlePosition = 0,
				PositionAtZeroCrossing = true,
				AxislineStyle = LineStyle.Solid,
				TickStyle = TickStyle.None
			};

			if (!VectorAxesVisible) mLinearAxis2.IsAxisVisible = false;

			mLinearAxis3 = new LinearAxis
			{
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				Position = AxisPosition.Right,
				IsZoomEnabled = false,
				IsPanEnabled = false,
				Title = (VectorAxesVisible) ? "Re I" : "Re",
				Key = "ReI",
				TitlePosition = 0,
				PositionAtZeroCrossing = true,
				AxislineStyle = LineStyle.Solid,
				TickStyle = TickStyle.None
			};

			if (!VectorAxesVisible) mLinearAxis3.IsAxisVisible = false;

			mLinearAxis4 = new LinearAxis
			{
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				Position = AxisPosition.Top,
				EndPosition = 0,
				StartPosition = 1.0,
				IsZoomEnabled = false,
				IsPanEnabled = false,
				Title = (VectorAxesVisible) ? "Im I" : "Im",
				Key = "ImI",
				TitlePosition = 0,
				PositionAtZeroCrossing = true,
				AxislineStyle = LineStyle.Solid,
				TickStyle = TickStyle.None
			};

			if (!VectorAxesVisible) mLinearAxis4.IsAxisVisible = false;

			// The calculated-signal pair has fixed titles and starts hidden. ProcessSection
			// decides later whether it is shown.
			mLinearAxis5 = new LinearAxis
			{
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				Position = AxisPosition.Right,
				IsZoomEnabled = false,
				IsPanEnabled = false,
				Title = "Re",
				Key = "ReP",
				TitlePosition = 0,
				PositionAtZeroCrossing = true,
				AxislineStyle = LineStyle.Solid,
				TickStyle = TickStyle.None,
				IsAxisVisible = false
			};

			mLinearAxis6 = new LinearAxis
			{
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				Position = AxisPosition.Top,
				EndPosition = 0,
				StartPosition = 1.0,
				IsZoomEnabled = false,
				IsPanEnabled = false,
				Title = "Im",
				Key = "ImP",
				TitlePosition = 0,
				PositionAtZeroCrossing = true,
				AxislineStyle = LineStyle.Solid,
				TickStyle = TickStyle.None,
				IsAxisVisible = false
			};

			mAxisUMax = AxisMaxDefault;
			mAxisIMax = AxisMaxDefault;
			mAxisCalcMax = AxisMaxDefault;

			if (mHeightToWidthRatio < 1.0)
			{
				mLinearAxis1.Maximum = mAxisUMax;
				mLinearAxis1.Minimum = -mAxisUMax;

				mLinearAxis2.Maximum = mAxisUMax / mHeightToWidthRatio;
				mLinearAxis2.Minimum = -mAxisUMax / mHeightToWidthRatio;

				mLinearAxis3.Maximum = mAxisIMax;
				mLinearAxis3.Minimum = -mAxisIMax;

				mLinearAxis4.Maximum = mAxisIMax / mHeightToWidthRatio;
				mLinearAxis4.Minimum = -mAxisIMax / mHeightToWidthRatio;

				mLinearAxis5.Maximum = mAxisCalcMax;
				mLinearAxis5.Minimum = -mAxisCalcMax;

				mLinearAxis6.Maximum = mAxisCalcMax / mHeightToWidthRatio;
				mLinearAxis6.Minimum = -mAxisCalcMax / mHeightToWidthRatio;
			}
			else
			{
				mLinearAxis1.Maximum = mAxisUMax * mHeightToWidthRatio;
				mLinearAxis1.Minimum = -mAxisUMax * mHeightToWidthRatio;

				mLinearAxis2.Maximum = mAxisUMax;
				mLinearAxis2.Minimum = -mAxisUMax;

				mLinearAxis3.Maximum = mAxisIMax * mHeightToWidthRatio;
				mLinearAxis3.Minimum = -mAxisIMax * mHeightToWidthRatio;

				mLinearAxis4.Maximum = mAxisIMax;
				mLinearAxis4.Minimum = -mAxisIMax;

				mLinearAxis5.Maximum = mAxisCalcMax * mHeightToWidthRatio;
				mLinearAxis5.Minimum = -mAxisCalcMax * mHeightToWidthRatio;

				mLinearAxis6.Maximum = mAxisCalcMax;
				mLinearAxis6.Minimum = -mAxisCalcMax;
			}

			plotModel.Axes.Add(mLinearAxis1);
			plotModel.Axes.Add(mLinearAxis2);

			plotModel.Axes.Add(mLinearAxis3);
			plotModel.Axes.Add(mLinearAxis4);

			plotModel.Axes.Add(mLinearAxis5);
			plotModel.Axes.Add(mLinearAxis6);

			return plotModel;
		}

		/// <summary>
		/// Wheel up divides every range by 1.04, which zooms in; wheel down multiplies it by 1.04.
		/// A ±50 axis becomes about ±48.08 after one step up. All six axes scale together, so each
		/// pair keeps its proportions. The ranges last until the axes are next computed. The event
		/// is marked handled even when Delta is 0.
		/// </summary>
		private void Model_MouseWheel(object sender, OxyMouseWheelEventArgs e)
		{
			double factor = 1.0;
			if (e.Delta > 0)
				factor = 0.9615384615384616; //1 / 1.04;
			else if (e.Delta < 0)
				factor = 1.04;

			if (factor != 1.0)
			{
				mLinearAxis1.Maximum = mLinearAxis1.Maximum * factor;
				mLinearAxis1.Minimum = mLinearAxis1.Minimum * factor;
				mLinearAxis2.Maximum = mLinearAxis2.Maximum * factor;
				mLinearAxis2.Minimum = mLinearAxis2.Minimum * factor;

				mLinearAxis3.Maximum = mLinearAxis3.Maximum * factor;
				mLinearAxis3.Minimum = mLinearAxis3.Minimum * factor;
				mLinearAxis4.Maximum = mLinearAxis4.Maximum * factor;
				mLinearAxis4.Minimum = mLinearAxis4.Minimum * factor;

				mLinearAxis5.Maximum = mLinearAxis5.Maximum * factor;
				mLinearAxis5.Minimum = mLinearAxis5.Minimum * factor;
				mLinearAxis6.Maximum = mLinearAxis6.Maximum * factor;
				mLinearAxis6.Minimum = mLinearAxis6.Minimum * factor;

				(sender as PlotModel).InvalidatePlot(false);
			}

			e.Handled = true;
		}

		/// <summary>
		/// Draws one section and returns the point index found by a closest-point search. It
		/// returns -1 when the section already had an index or when nothing was drawn.
		/// </summary>
		protected override int ProcessSection(ChartListSection section, int sectionIndex, double x)
		{
			int pointIndex = -1;
			// With a fixed report point, x is replaced, and the section takes that index only if
			// it has none yet.
			if (PointIndexUseForFABT >= 0)
			{
				x = XUseForFABT;
				if (section.XValueIndex < 0)
					section.XValueIndex = PointIndexUseForFABT;
			}
			// Works only when x is at least 20 ms or the section already has an index. Otherwise
			// nothing is drawn and -1 is returned.
			if ((x >= 20) || (section.XValueIndex >= 0))
			{
				// The index used for every channel in this section. It comes from the section
				// first, then from the reference chart, then from the first channel.
				int closestPointIndex = section.XValueIndex;

				double zeroAngle = 0;
				// A reference chart set on the section takes precedence over the file-wide one (none
				// for a report's diagram, which has no document).
				ChartViewModel cvm = section.ChartZero;
				if (cvm == null)
				{
					cvm = mFileViewModel?.ChartZero;
				}

				if (cvm != null)
				{
					// With no index on the section, the reference chart's own points give it, and
					// the result is also what this method returns.
					if (closestPointIndex < 0)
					{
						closestPointIndex = OscMath.GetClosestPointIndex(cvm.ChartOne.Points, x);
						pointIndex = closestPointIndex;
					}

					zeroAngle = GetComplexValue(cvm, closestPointIndex).Phase;
				}

				// Reset so that the ranges reflect this section only.
				mAxisUMax = 0;
				mAxisIMax = 0;
				mAxisCalcMax = 0;

				bool uChart = false;
				bool iChart = false;
				bool calcChart = false;

				foreach (ChartViewModel chartViewModel in section.ChartModels)
				{
					// With no section index and no reference chart, the first channel's points fix
					// the index, and every later channel uses it too.
					if (closestPointIndex < 0)
					{
						closestPointIndex = OscMath.GetClosestPointIndex(chartViewModel.ChartOne.Points, x);
						pointIndex = closestPointIndex;
					}

					Complex decart = GetComplexValue(chartViewModel, closestPointIndex);
					Complex rotated = decart;
					// Only the angle changes; the length stays the same. A channel at 30° with the
					// reference at 10° is drawn at 20°.
					if (zeroAngle != 0)
					{
						rotated = Complex.FromPolarCoordinates(rotated.Magnitude, rotated.Phase - zeroAngle);
					}

					var vectorSeries = BuildVectorSeries(chartViewModel, rotated);

					if (vectorSeries != null)
					{
						// The magnitude comes from the unrotated value, which has the same length.
						var magnitude = decart.Magnitude;

						if (IsVoltageChart(chartViewModel))
						{
							vectorSeries.YAxisKey = mLinearAxis1.Key;
							vectorSeries.XAxisKey = mLinearAxis2.Key;
							uChart = true;

							if (magnitude > mAxisUMax)
								mAxisUMax = magnitude;
						}
						else if (IsCurrentChart(chartViewModel))
						{
							// Current vectors are dashed so they can be told apart from voltage
							// vectors.
							vectorSeries.LineStyle = LineStyle.Dash;
							vectorSeries.YAxisKey = mLinearAxis3.Key;
							vectorSeries.XAxisKey = mLinearAxis4.Key;
							iChart = true;

							if (magnitude > mAxisIMax)
								mAxisIMax = magnitude;
						}
						else if (IsCalculatedChart(chartViewModel))
						{
							vectorSeries.YAxisKey = mLinearAxis5.Key;
							vectorSeries.XAxisKey = mLinearAxis6.Key;
							calcChart = true;

							if (magnitude > mAxisCalcMax)
								mAxisCalcMax = magnitude;
						}
						else
						{
							vectorSeries.YAxisKey = mLinearAxis1.Key;
							vectorSeries.XAxisKey = mLinearAxis2.Key;
							uChart = true;

							if (magnitude > mAxisUMax)
								mAxisUMax = magnitude;
						}

						if (VectorLabelsVisible)
						{
							vectorSeries.LineLegendPosition = LineLegendPosition.End;
						}

						mModel.Series.Add(vectorSeries);

						// The legend shows the unrotated value and its angle relative to the
						// reference, in degrees, brought into -180..180. Phases lie in (-180,
						// 180], so one correction is enough. For example, a phase of 170° with a
						// reference of -100° gives 270°, shown as -90°.
						ToolChartLegendItem item = new ToolChartLegendItem(chartViewModel,
							ToolChartLegendItem.ChartColorType.Vector, mModel, vectorSeries, null);
						item.Title = vectorSeries.Title;
						item.Unit = chartViewModel.ChartOne.Unit;
						item.Value = OscMath.ComplexToValue(decart);
						item.Angle = ((decart.Phase - zeroAngle) * 180) / Math.PI;

						if (item.Angle > 180) { item.Angle -= 360; }
						if (item.Angle < -180) { item.Angle += 360; }

						item.StrokeOxyColor = vectorSeries.ActualColor;
						item.OxyLineStyle = vectorSeries.LineStyle;

						mLegendItemList.Add(item);
					}
				}

				// The zones come after the channels so that they can raise mAxisUMax and mAxisIMax
				// and turn on their axis pair. With an index of -1, the angle zone searches for
				// its own index and the PDR zone is skipped.
				AddAngleZone(closestPointIndex, x, zeroAngle, ref uChart);
				AddPDRZone(closestPointIndex, x, zeroAngle, ref iChart);

				// Only one axis pair is shown, by priority: voltage, then current, then
				// calculated. Series on hidden axes still use those axes for scaling; only the
				// axis lines and titles are hidden.
				if (uChart)
				{
					iChart = false;
					calcChart = false;
				}
				if (iChart)
				{
					calcChart = false;
				}

				mLinearAxis1.IsAxisVisible = uChart;
				mLinearAxis2.IsAxisVisible = uChart;
				mLinearAxis3.IsAxisVisible = iChart;
				mLinearAxis4.IsAxisVisible = iChart;
				mLinearAxis5.IsAxisVisible = calcChart;
				mLinearAxis6.IsAxisVisible = calcChart;

				// A positive maximum sets the pair's range in the same way as PrepareModel. At
				// zero, the range stays as it was and the stored maximum goes back to the default.
				if (mAxisUMax > 0)
				{
					if (mHeightToWidthRatio < 1.0)
					{
						mLinearAxis1.Maximum = mAxisUMax;
						mLinearAxis1.Minimum = -mAxisUMax;

						mLinearAxis2.Maximum = mAxisUMax / mHeightToWidthRatio;
						mLinearAxis2.Minimum = -mAxisUMax / mHeightToWidthRatio;
					}
					else
					{
						mLinearAxis1.Maximum = mAxisUMax * mHeightToWidthRatio;
						mLinearAxis1.Minimum = -mAxisUMax * mHeightToWidthRatio;

						mLinearAxis2.Maximum = mAxisUMax;
						mLinearAxis2.Minimum = -mAxisUMax;
					}
				}
				else
				{
					mAxisUMax = AxisMaxDefault;
				}

				if (mAxisIMax > 0)
				{
					if (mHeightToWidthRatio < 1.0)
					{
						mLinearAxis3.Maximum = mAxisIMax;
						mLinearAxis3.Minimum = -mAxisIMax;

						mLinearAxis4.Maximum = mAxisIMax / mHeightToWidthRatio;
						mLinearAxis4.Minimum = -mAxisIMax / mHeightToWidthRatio;
					}
					else
					{
						mLinearAxis3.Maximum = mAxisIMax * mHeightToWidthRatio;
						mLinearAxis3.Minimum = -mAxisIMax * mHeightToWidthRatio;

						mLinearAxis4.Maximum = mAxisIMax;
						mLinearAxis4.Minimum = -mAxisIMax;
					}
				}
				else
				{
					mAxisIMax = AxisMaxDefault;
				}

				if (mAxisCalcMax > 0)
				{
					if (mHeightToWidthRatio < 1.0)
					{
						mLinearAxis5.Maximum = mAxisCalcMax;
						mLinearAxis5.Minimum = -mAxisCalcMax;

						mLinearAxis6.Maximum = mAxisCalcMax / mHeightToWidthRatio;
						mLinearAxis6.Minimum = -mAxisCalcMax / mHeightToWidthRatio;
					}
					else
					{
						mLinearAxis5.Maximum = mAxisCalcMax * mHeightToWidthRatio;
						mLinearAxis5.Minimum = -mAxisCalcMax * mHeightToWidthRatio;

						mLinearAxis6.Maximum = mAxisCalcMax;
						mLinearAxis6.Minimum = -mAxisCalcMax;
					}
				}
				else
				{
					mAxisCalcMax = AxisMaxDefault;
				}
				
				// Every range gets the 10% margin. With maximum 100 and ratio 0.5, the vertical
				// axis goes from ±100 to ±110 and the horizontal axis from ±200 to ±220.
				double padding = 1.0 + AxisPadding;
				mLinearAxis1.Maximum *= padding;
				mLinearAxis1.Minimum *= padding;
				mLinearAxis2.Maximum *= padding;
				mLinearAxis2.Minimum *= padding;

				mLinearAxis3.Maximum *= padding;
				mLinearAxis3.Minimum *= padding;
				mLinearAxis4.Maximum *= padding;
				mLinearAxis4.Minimum *= padding;

				mLinearAxis5.Maximum *= padding;
				mLinearAxis5.Minimum *= padding;
				mLinearAxis6.Maximum *= padding;
				mLinearAxis6.Minimum *= padding;
			}

			return pointIndex;
		}

		/// <summary>
		/// If ProcessSection returned no index, the first chart of the document gives one for x.
		/// </summary>
		protected override void PostProcessModel(int pointIndex, double x)
		{
			if (pointIndex < 0)
			{
				ChartViewModel cvm = (mFileViewModel?.ChartViews.Count ?? 0) > 0
					? mFileViewModel.ChartViews[0]
					: null;

				if (cvm != null)
				{
					pointIndex = OscMath.GetClosestPointIndex(cvm.ChartOne.Points, x);
				}
			}

			// The list follows the shown document: the states of its charts marked for the list.
			var discreteCharts = GetDiscreteChannels()?.Where(c => c.DisplayOnDiscreteChart).ToList() ?? new List<ChartViewModel>();
			// The ToList copies are needed because the collection is changed inside the loop.
			foreach (var ds in mDiscreteSignalList.Where(d => !discreteCharts.Contains(d.ChartView)).ToList())
				mDiscreteSignalList.Remove(ds);
			foreach (var chart in discreteCharts.Where(c => mDiscreteSignalList.All(d => d.ChartView != c)))
				mDiscreteSignalList.Add(new DiscreteSignalState(chart));
			DiscreteSignalListVisible = (mDiscreteSignalList.Count > 0);
			DiscreteSignalListHeight = DiscreteSignalListVisible ? GridHeight - 73 : 0;

			// Every remaining state shows its level at the same point as the diagram.
			if (pointIndex >= 0)
			{
				foreach (var ds in mDiscreteSignalList)
				{
					ds.SetLevel(pointIndex);
				}
			}

			// The legend list gets a fixed height when it has entries and only the header height
			// when it is empty.
			LegendListViewHeight = (mLegendItemList != null) && (mLegendItemList.Count > 0)
				? 65
				: LIST_HEADER_HEIGHT;
		}

		/// <summary>
		/// Угловой сектор зоны (по параметрам угловой зоны документа): границы сектора от U1
		/// второй секции и U1 обеих секций; угол между U1 секций выводится в подписи легенды.
		/// </summary>
		private void AddAngleZone(int pointIndex, double x, double zeroAngle, ref bool uChart)
		{
			var zone = mFileViewModel?.AngleZoneParameters;
			// Cleared first, so the label disappears whenever the zone is not drawn.
			LegendLabelText = null;
			// The zone needs all six phase channels of both sections; if any is missing, nothing
			// is drawn.
			if (zone == null || !zone.IsVisibleForVectorChart || zone.UsedUa_1BS == null || zone.UsedUb_1BS == null
				|| zone.UsedUc_1BS == null || zone.UsedUa_2BS == null || zone.UsedUb_2BS == null || zone.UsedUc_2BS == null)
				return;
			// The index is searched on the first phase of section one when the caller has none.
			if (pointIndex < 0)
				pointIndex = OscMath.GetClosestPointIndex(zone.UsedUa_1BS.ChartOne.Points, x);
			if (pointIndex < 0)
				return;
			Complex u1 = PositiveSequence(zone.UsedUa_1BS, zone.UsedUb_1BS, zone.UsedUc_1BS, pointIndex);
			Complex u2 = PositiveSequence(zone.UsedUa_2BS, zone.UsedUb_2BS, zone.UsedUc_2BS, pointIndex);
			double uMax = Math.Max(u1.Magnitude, u2.Magnitude);
			// With IsChangeScaleForVectorChart, the zone alone sets the voltage scale. Otherwise
			// the scale is the larger of the zone's magnitude and the channel vectors.
			mAxisUMax = zone.IsChangeScaleForVectorChart ? uMax : Math.Max(mAxisUMax, uMax);
			uChart = true;

			double angle1 = OscMath.Deg2Rad(zone.CalculateAngleThreshold_1BS(mFileViewModel, pointIndex));
			double angle2 = OscMath.Deg2Rad(zone.CalculateAngleThreshold_2BS(mFileViewModel, pointIndex));
			// The boundary lines start at U1 of section two, add each threshold and subtract the
			// reference. They are ten times the larger magnitude long. The solid lines show U1 of
			// each section at its real length.
			AddZoneLine(OxyColors.Red, LineStyle.Dash, mLinearAxis1, true, Complex.FromPolarCoordinates(10 * uMax, u2.Phase + angle1 - zeroAngle));
			AddZoneLine(OxyColors.Red, LineStyle.Dash, mLinearAxis1, true, Complex.FromPolarCoordinates(10 * uMax, u2.Phase + angle2 - zeroAngle));
			AddZoneLine(OxyColors.Black, LineStyle.Solid, mLinearAxis1, true, Complex.FromPolarCoordinates(u1.Magnitude, u1.Phase - zeroAngle));
			AddZoneLine(OxyColors.Gray, LineStyle.Solid, mLinearAxis1, true, Complex.FromPolarCoordinates(u2.Magnitude, u2.Phase - zeroAngle));

			LegendLabelText = AngleUStraightBetweenLabelText;
			LegendValue = OscMath.Rad2Deg(OscMath.CalcVectorAngle(u1, u2, true));
			LegendUnit = "°";
		}

		/// <summary>
		/// Зона ПДР (по параметрам зоны ПДР документа) на осях токов: линия максимальной
		/// чувствительности от напряжения, границы зоны ±(90° − поправка ширины) от неё и уставка
		/// по току; с адаптивными поправками, если они включены, и тогда же, по выбору, обычная зона.
		/// </summary>
		private void AddPDRZone(int pointIndex, double x, double zeroAngle, ref bool iChart)
		{
			var zone = mFileViewModel?.PDRParameters;
			// Unlike the angle zone, no index is searched here; without one, nothing is drawn.
			if (zone == null || !zone.IsVisibleForVectorChart || zone.UsedVoltageForMaxSensAngle == null || pointIndex < 0)
				return;
			double uAngle = GetComplexValue(zone.UsedVoltageForMaxSensAngle, pointIndex).Phase - zeroAngle;
			// With TransformationRatioChecked the primary threshold is used, otherwise the
			// secondary one.
			double baseThreshold = mFileViewModel.TransformationRatioChecked ? zone.PrimaryCurrentThreshold : zone.SecondaryCurrentThreshold;
			// Adaptive off gives only the standard zone. Adaptive on draws both the adaptive and
			// the standard zone when IsDisplayStandardAndAdaptivePDR is set, otherwise only the
			// adaptive zone.
			var variants = !zone.IsActivatedAdaptivePDR ? new[] { false } : zone.IsDisplayStandardAndAdaptivePDR ? new[] { true, false } : new[] { true };
			foreach (bool adaptive in variants)
			{
				double maxSens = uAngle + OscMath.Deg2Rad(zone.MaximumSensitivityAngleThreshold
					+ (adaptive ? zone.CalculateMaxSensAngleCorrect(mFileViewModel, x, pointIndex) : 0));
				// Half-width of the zone. With no correction it is 90°, so the borders at ±90°
				// from the line of maximum sensitivity enclose a half-plane.
				double halfWidth = OscMath.Deg2Rad(90 - (adaptive ? zone.CalculateAngleWidthCorrect(mFileViewModel, pointIndex) : 0));
				double threshold = adaptive ? zone.CalculateAdaptiveCurrentThreshold(mFileViewModel, x, pointIndex) : baseThreshold;
				double length = 10 * Math.Max(mAxisIMax, threshold);
				var color = adaptive ? OxyColors.Green : OxyColors.Gray;
				AddZoneLine(color, LineStyle.Dot, mLinearAxis3, true, Complex.FromPolarCoordinates(length, maxSens));
				AddZoneLine(color, LineStyle.Dash, mLinearAxis3, true, Complex.FromPolarCoordinates(length, maxSens + halfWidth));
				AddZoneLine(color, LineStyle.Dash, mLinearAxis3, true, Complex.FromPolarCoordinates(length, maxSens - halfWidth));
				// The threshold circle has 73 points at 5° steps (π/36). Point 72 lands on 360°
				// and closes the circle, and the circle does not start at the origin.
				AddZoneLine(color, LineStyle.Dash, mLinearAxis3, false,
					Enumerable.Range(0, 73).Select(i => Complex.FromPolarCoordinates(threshold, i * Math.PI / 36)).ToArray());
				// The current maximum is raised to the threshold so that ProcessSection's
				// rescaling keeps the circle in view.
				mAxisIMax = Math.Max(mAxisIMax, threshold);
			}
			iChart = true;
		}

		/// <summary>
		/// Ломаная зоны на паре осей напряжений или токов (от начала координат, если fromOrigin).
		/// </summary>
		private void AddZoneLine(OxyColor color, LineStyle lineStyle, LinearAxis reAxis, bool fromOrigin, params Complex[] points)
		{
			// The horizontal axis is chosen from the vertical one: mLinearAxis1 pairs with
			// mLinearAxis2, and any other axis pairs with mLinearAxis4.
			var line = new LineSeries { Color = color, LineStyle = lineStyle, YAxisKey = reAxis.Key,
				XAxisKey = reAxis == mLinearAxis1 ? mLinearAxis2.Key : mLinearAxis4.Key };
			if (fromOrigin)
				line.Points.Add(new DataPoint(0, 0));
			// Points are mapped as (Imaginary, Real), the same way as the channel vectors.
			line.Points.AddRange(points.Select(p => new DataPoint(p.Imaginary, p.Real)));
			mModel.Series.Add(line);
		}

		/// <summary>
		/// Positive-sequence component (A + aB + a²C)/3, where a = 1∠120°. A balanced set 1∠0°,
		/// 1∠-120°, 1∠120° gives 1∠0°. The arrays are indexed directly, without the range check
		/// used in GetComplexValue.
		/// </summary>
		private static Complex PositiveSequence(ChartViewModel a, ChartViewModel b, ChartViewModel c, int pointIndex)
		{
			var rotation = Complex.FromPolarCoordinates(1, 2 * Math.PI / 3);
			return (a.ChartOne.ComplexValues[pointIndex].A1 + rotation * b.ChartOne.ComplexValues[pointIndex].A1
				+ rotation * rotation * c.ChartOne.ComplexValues[pointIndex].A1) / 3;
		}

		/// <summary>
		/// Two-point line from the origin to the value. It takes the colour of the channel's first
		/// line series and draws one unit thicker. A defined VectorColor overrides that colour.
		/// </summary>
		private static LineSeries BuildVectorSeries(ChartViewModel chartViewModel, Complex decart)
		{
			var rtnVal = new LineSeries();

			rtnVal.Title = chartViewModel.Channel;
			rtnVal.Points.Add(new DataPoint(0, 0));
			rtnVal.Points.Add(new DataPoint(decart.Imaginary, decart.Real));

			var plotModel = chartViewModel.Model;

			if (plotModel.Series.Count > 0)
			{
				var lineSeries = plotModel.Series[0] as LineSeries;
				if (lineSeries != null)
				{
					rtnVal.Color = lineSeries.ActualColor;
					rtnVal.StrokeThickness = lineSeries.StrokeThickness + 1;
				}
			}

			if (!chartViewModel.VectorColor.IsUndefined())
			{
				rtnVal.Color = chartViewModel.VectorColor;
			}

			return rtnVal;
		}
	}
}
