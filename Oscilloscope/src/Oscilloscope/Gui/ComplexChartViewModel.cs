/*
 * Draws the first-harmonic trajectory of each shown analog calculated signal on the complex plane,
 * with a marker at the cursor sample and, optionally, a protection zone. PrepareModel builds fresh
 * Re and Im axes and zeroes mAxisMax, so it must run before ProcessSection. ProcessSection adds
 * series to mModel and legend items to mLegendItemList, and it widens mAxisMax so the square view
 * covers every cursor point and the zone. The zone is added only with the first section.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using Oscilloscope.Common;
using Oscilloscope.Data;
using Oscilloscope.Data.CalculatedSignals;
using Oscilloscope.Gui.Cursors;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace Oscilloscope.Gui
{
	/// <summary>
	/// Годограф: траектория первой гармоники расчётных сигналов на комплексной плоскости с точкой
	/// курсора и, по параметрам документа, зоной ПЗО 21 с зоной нагрузки.
	/// </summary>
	public class ComplexChartViewModel : ToolChartViewModel
	{
		/// <summary>
		/// Запас масштаба осей относительно точки курсора и зоны.
		/// </summary>
		private const double AxisPadding = 1.5;

		private LinearAxis mAxisRe;
		private LinearAxis mAxisIm;
		/// <summary>
		/// Largest magnitude seen in the current build, from cursor points and the zone. While it
		/// is 0, the axes keep automatic limits.
		/// </summary>
		private double mAxisMax;

		public ComplexChartViewModel() : base("Годограф", "document-complex", true, false)
		{
		}

		protected override IEnumerable<ChartViewModel> GetChannels()
		{
			// Only analog calculated signals are candidates, since these carry the complex values
			// drawn here. The result is null while no document is attached.
			return mFileViewModel?.ChartViews
				.Where(cvm => cvm.ChartOne is CalculatedSignalData && cvm.ChartOne.ChartType == ChartData.EChartType.Analog);
		}

		protected override IEnumerable<ChartViewModel> SelectChartModels(IEnumerable<ChartViewModel> charts)
		{
			// Only channels ticked for the complex chart are drawn.
			return charts?.Where(c => c.DisplayOnComplexChart);
		}

		protected override IEnumerable<ContextMenuItemModel> GetMenuItems()
		{
			// One submenu lists every candidate channel. Its items are built with
			// dontProcessSelectedCharts set, which each item hands to the document while it
			// changes the flag.
			var itemChannels = new ContextMenuItemModel(null, "Каналы");
			itemChannels.MenuItems = new ObservableCollection<ContextMenuItemModel>();
			foreach (var cvm in GetChannels() ?? Enumerable.Empty<ChartViewModel>())
			{
				itemChannels.MenuItems.Add(new ComplexMenuItemModel(cvm, true));
			}
			return new List<ContextMenuItemModel> { itemChannels };
		}

		protected override PlotModel PrepareModel(int pointIndex, double x)
		{
			var model = new PlotModel
			{
				PlotType = PlotType.Cartesian,
				LegendPosition = LegendPosition.BottomCenter,
				LegendOrientation = LegendOrientation.Horizontal,
				LegendPlacement = LegendPlacement.Outside,
				IsLegendVisible = IsLegendVisible
			};
			// Zoom and pan are off because ProcessSection sets the limits from the data, and both
			// axes cross at the origin.
			mAxisRe = new LinearAxis
			{
				Position = AxisPosition.Bottom,
				Title = "Re",
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				PositionAtZeroCrossing = true,
				AxislineStyle = LineStyle.Solid,
				IsZoomEnabled = false,
				IsPanEnabled = false
			};
			mAxisIm = new LinearAxis
			{
				Position = AxisPosition.Left,
				Title = "Im",
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				PositionAtZeroCrossing = true,
				AxislineStyle = LineStyle.Solid,
				IsZoomEnabled = false,
				IsPanEnabled = false
			};
			model.Axes.Add(mAxisRe);
			model.Axes.Add(mAxisIm);
			// Reset on every build, so limits from an earlier cursor position don't linger.
			mAxisMax = 0;
			return model;
		}

		protected override int ProcessSection(ChartListSection section, int sectionIndex, double x)
		{
			int pointIndex = -1;
			var charts = section.ChartModels?.ToList() ?? new List<ChartViewModel>();
			// The zone takes its transformation ratios from the first chart of the first section.
			if (sectionIndex == 0 && charts.Count > 0)
			{
				AddZones(charts[0]);
			}
			foreach (var cvm in charts)
			{
				var values = cvm.ChartOne.ComplexValues;
				// A chart without complex values draws nothing and adds no legend entry.
				if (values == null || values.Length == 0)
				{
					continue;
				}
				// The cursor sample is chosen once, from the first drawable chart: the section's
				// own index if it has one, else the sample nearest x. Example: XValueIndex -1 and
				// x = 0.05 give the index of that chart's point closest to 0.05.
				if (pointIndex < 0 && (section.XValueIndex >= 0 || !Double.IsNaN(x)))
				{
					pointIndex = section.XValueIndex >= 0 ? section.XValueIndex : OscMath.GetClosestPointIndex(cvm.ChartOne.Points, x);
				}

				var trajectory = new LineSeries { Title = cvm.Channel };
				trajectory.Points.AddRange(values.Select(v => new DataPoint(v.A1.Real, v.A1.Imaginary)));
				var lineSeries = cvm.Model.Series.FirstOrDefault() as LineSeries;
				// An explicit complex colour wins. Otherwise the trajectory takes the oscillogram
				// line's colour, and it stays automatic if neither exists.
				if (!cvm.ComplexColor.IsUndefined())
				{
					trajectory.Color = cvm.ComplexColor;
				}
				else if (lineSeries != null)
				{
					trajectory.Color = lineSeries.ActualColor;
				}
				mModel.Series.Add(trajectory);

				// With no cursor sample, or an index past the values, the marker gets NaN, which
				// draws nothing and is kept out of the axis range.
				Complex cursorValue = pointIndex >= 0 && pointIndex < values.Length ? values[pointIndex].A1 : new Complex(Double.NaN, Double.NaN);
				var cursorPoint = new LineSeries
				{
					MarkerType = MarkerType.Circle,
					MarkerSize = 4,
					MarkerFill = CursorFactory.CursorXYColor,
					Color = CursorFactory.CursorXYColor
				};
				cursorPoint.Points.Add(new DataPoint(cursorValue.Real, cursorValue.Imaginary));
				mModel.Series.Add(cursorPoint);
				if (!Double.IsNaN(cursorValue.Magnitude))
				{
					mAxisMax = Math.Max(mAxisMax, cursorValue.Magnitude);
				}

				var item = new ToolChartLegendItem(cvm, ToolChartLegendItem.ChartColorType.Complex, mModel, trajectory, null);
				item.Title = trajectory.Title;
				item.Unit = cvm.ChartOne.Unit;
				item.Value = OscMath.ComplexToValue(cursorValue);
				item.Angle = OscMath.Rad2Deg(cursorValue.Phase);
				// An automatic colour is undefined before rendering, so the legend falls back to
				// black.
				item.StrokeOxyColor = trajectory.Color.IsUndefined() ? OxyColors.Black : trajectory.Color;
				item.OxyLineStyle = trajectory.LineStyle;
				mLegendItemList.Add(item);
			}
			// The view is centred on the origin and takes in the cursor point and the zone.
			if (mAxisMax > 0)
			{
				// Example: a cursor magnitude of 10 and a zone radius of 8 give both axes -15 to
				// 15.
				mAxisRe.Minimum = mAxisIm.Minimum = -mAxisMax * AxisPadding;
				mAxisRe.Maximum = mAxisIm.Maximum = mAxisMax * AxisPadding;
			}
			// Returns -1 when no cursor sample was found.
			return pointIndex;
		}

		/// <summary>
		/// Зона ПЗО 21 и зона нагрузки, если параметры документа требуют показа на годографе. Зона
		/// задана во вторичных сопротивлениях и пересчитывается в первичные по коэффициентам
		/// трансформации напряжения и тока сигнала, когда график показан в первичных значениях.
		/// </summary>
		private void AddZones(ChartViewModel chart)
		{
			var zone = mFileViewModel?.PR21_Parameters;
			if (zone == null || !zone.IsVisibleForComplexChart)
			{
				return;
			}
			double ku = 1, ki = 1;
			// The ratios come from the calculated signal's source channels: the last voltage
			// source sets ku and the last current source sets ki, and both stay 1 when missing.
			// Example: 110000/100 voltage and 600/5 current give ku 1100, ki 120 and a coefficient
			// of about 9.17.
			var sources = (chart.ChartOne as CalculatedSignalData).SourceSignals.Values.Select(v => v.ChartDataValue).Where(c => c != null);
			foreach (var source in sources)
			{
				if (source.UnitType == UnitType.Voltage)
					ku = source.Primary / source.Secondary;
				else if (source.UnitType == UnitType.Current)
					ki = source.Primary / source.Secondary;
			}
			zone.ResistorTransformationCoefficient = ku / ki;
			zone.TransformationRatioChecked = !mFileViewModel.TransformationRatioChecked;
			mModel.Series.Add(zone.ZoneXY_Area());
			mModel.Series.Add(zone.LoadZoneXY_Area());
			mModel.Series.Add(zone.EasterEgg_Line());
			// The zone's largest resistance joins the cursor points in setting the axis limits.
			mAxisMax = Math.Max(mAxisMax, zone.Zone_MaxResistance());
		}
	}
}
