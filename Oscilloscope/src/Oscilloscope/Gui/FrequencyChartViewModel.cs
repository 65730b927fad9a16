using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Windows;
using Oscilloscope.Common;
using Oscilloscope.Data;
using Oscilloscope.Data.FreqSignals;
using Oscilloscope.Gui.ChartExpansion;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace Oscilloscope.Gui
{
	/// <summary>
	/// ViewModel частотной диаграммы
	/// </summary>
	public class FrequencyChartViewModel : ToolChartViewModel
	{
		/// <summary>
		/// Choices for the harmonic count menu. The default mHarmonicCount of 20 is among them, so
		/// one item starts checked.
		/// </summary>
		private static readonly int[] HarmonicNumberValues = new int[] { 7, 9, 11, 13, 15, 20, 49, 63 };

		private int mHarmonicCount = 20;
		private bool mFrequencyValuesVisible;
		private readonly ContextMenuItemModel mItemFrequencyValuesVisible = new ContextMenuItemModel(
			null, "Показывать значения", true, false);
		/// <summary>
		/// True shows harmonics in percent. It matches the pre-checked percent menu item.
		/// </summary>
		private bool mIsPercent = true;

		/// <summary>
		/// Флаг о том, что нужно показать значения частотных отсчетов на каждой линии
		/// </summary>
		public bool FrequencyValuesVisible
		{
			get
			{
				return this.mFrequencyValuesVisible;
			}
			set
			{
				if (this.mFrequencyValuesVisible != value)
				{
					this.mFrequencyValuesVisible = value;
					RaisePropertyChanged("FrequencyValuesVisible");
					// The pane redraws with it, also when set from the document properties.
					RaisePropertyChanged("Model");
				}
			}
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		public FrequencyChartViewModel()
			: base("Частотная диаграмма", "document-freq", true, false)
		{
			// This item is a field reused by every GetMenuItems call, so its handler is attached
			// only once, here.
			mItemFrequencyValuesVisible.PropertyChanged += ItemFrequencyValuesVisible_PropertyChanged;
		}

		/// <summary>
		/// Получить только те каналы, на которых могут показаться частотные отсчеты (только треки напряжения и тока)
		/// </summary>
		/// <returns></returns>
		protected override IEnumerable<ChartViewModel> GetChannels()
		{
			// Only analog charts count as channels. The result is null with no file loaded, and the
			// channel submenu then gets no items.
			return this.mFileViewModel?.ChartViews.Where(cvm => cvm.ChartOne.ChartType == ChartData.EChartType.Analog);
		}

		/// <summary>
		/// Из переданной коллекции каналов выбрать модели
		/// </summary>
		/// <param name="charts"></param>
		/// <returns></returns>
		protected override IEnumerable<ChartViewModel> SelectChartModels(IEnumerable<ChartViewModel> charts)
		{
			return charts?.Where(c => c.DisplayOnFrequencyChart);
		}

		/// <summary>
		/// Получить коллекцию элементов контекстного меню
		/// </summary>
		/// <returns></returns>
		protected override IEnumerable<ContextMenuItemModel> GetMenuItems()
		{
			ContextMenuItemModel itemTrackCollection = new ContextMenuItemModel(null, "Каналы", false, false);
			IEnumerable<ChartViewModel> charts = this.GetChannels();
			if (charts != null)
			{
				itemTrackCollection.MenuItems = new ObservableCollection<ContextMenuItemModel>();

				foreach (ChartViewModel cvm in charts)
				{
					itemTrackCollection.MenuItems.Add(new FrequencyMenuItemModel(cvm, true));
				}
			}

			// Syncs the reused item with the current flag before the menu is shown.
			this.mItemFrequencyValuesVisible.IsChecked = this.FrequencyValuesVisible;

			List<ContextMenuItemModel> menuItems = new List<ContextMenuItemModel>(3);
			menuItems.Add(itemTrackCollection);
			menuItems.Add(null);
			menuItems.Add(this.mItemFrequencyValuesVisible);

			itemTrackCollection = new ContextMenuItemModel(null, "Число гармоник", false, false);
			itemTrackCollection.MenuItems = new ObservableCollection<ContextMenuItemModel>();
			foreach (int intVal in FrequencyChartViewModel.HarmonicNumberValues)
			{
				// IntValue carries the harmonic count that the handler reads back.
				ContextMenuItemModel cmiHarmonicNumber = new ContextMenuItemModel(null, intVal.ToString(), true, false);
				cmiHarmonicNumber.IntValue = intVal;
				cmiHarmonicNumber.GroupItems = itemTrackCollection.MenuItems;
				cmiHarmonicNumber.IsExclusive = true;
				cmiHarmonicNumber.PropertyChanged += ItemFrequencyHarmonicNumber_PropertyChanged;
				if (intVal == this.mHarmonicCount)
				{
					cmiHarmonicNumber.IsChecked = true;
				}
				itemTrackCollection.MenuItems.Add(cmiHarmonicNumber);
			}
			menuItems.Add(null);
			menuItems.Add(itemTrackCollection);
			menuItems.Add(null);

			itemTrackCollection = new ContextMenuItemModel(null, "Значения величин величины", false, false);
			itemTrackCollection.MenuItems = new ObservableCollection<ContextMenuItemModel>();

			ContextMenuItemModel valueOfQuantities = new ContextMenuItemModel(null, "Абсолютные", true, false);
			valueOfQuantities.GroupItems = itemTrackCollection.MenuItems;
			valueOfQuantities.IsExclusive = true;
			// IntValue 0 means absolute and 1 means percent; the handler tests IntValue > 0.
			valueOfQuantities.IntValue = 0;
			// Checked before its handler is attached, so the rebuilt menu keeps showing the absolute choice.
			valueOfQuantities.IsChecked = !this.mIsPercent;
			valueOfQuantities.PropertyChanged += ItemFrequencyValuesOfQuantities_PropertyChanged;
			itemTrackCollection.MenuItems.Add(valueOfQuantities);

			ContextMenuItemModel inPercentValueOfQuantities = new ContextMenuItemModel(null, "В процентах", true, false);
			inPercentValueOfQuantities.GroupItems = itemTrackCollection.MenuItems;
			inPercentValueOfQuantities.IsExclusive = true;
			inPercentValueOfQuantities.IntValue = 1;
			inPercentValueOfQuantities.PropertyChanged += ItemFrequencyValuesOfQuantities_PropertyChanged;
			if (this.mIsPercent == true)
			{
				inPercentValueOfQuantities.IsChecked = true;
			}
			itemTrackCollection.MenuItems.Add(inPercentValueOfQuantities);

			menuItems.Add(itemTrackCollection);

			return menuItems;
		}

		/// <summary>
		/// Подготовка пустой модели для построения на ней изображения
		/// </summary>
		/// <param name="pointIndex">Индекс устанавливаемой точки отсчета</param>
		/// <param name="x"></param>
		/// <returns></returns>
		protected override PlotModel PrepareModel(int pointIndex, double x)
		{
			CategoryAxis hAxis = new CategoryAxis()
			{
				Position = AxisPosition.Bottom,
				Title = Properties.Resources.HertzShortLabel,
				IsZoomEnabled = false,
				IsPanEnabled = false
			};

			// Falls back to 50 Hz when no file is loaded or the recorded frequency is not
			// positive.
			int frequency = this.mFileViewModel?.Data.Frequency ?? 50;
			if (frequency <= 0)
			{
				frequency = 50;
			}
			// mHarmonicCount + 1 labels, with index 0 at 0 Hz. For 20 harmonics at 50 Hz the
			// labels run 0, 50, …, 1000.
			for (long i = 0; i <= this.mHarmonicCount; i++)
			{
				hAxis.Labels.Add(String.Format("{0:F0}", i * frequency));
			}

			PlotModel model = new PlotModel();
			// MaximumPadding 0.1 leaves a tenth of the value range free above the tallest column.
			model.Axes.Add(new LinearAxis()
			{
				IsZoomEnabled = false,
				IsPanEnabled = false,
				MaximumPadding = 0.1
			});
			model.Axes.Add(hAxis);

			model.LegendPosition = OxyPlot.LegendPosition.BottomCenter;
			model.IsLegendVisible = this.IsLegendVisible;
			model.LegendOrientation = OxyPlot.LegendOrientation.Horizontal;
			model.LegendPlacement = OxyPlot.LegendPlacement.Outside;

			return model;
		}

		/// <summary>
		/// Обработка секции
		/// </summary>
		/// <param name="section"></param>
		/// <param name="sectionIndex"></param>
		/// <param name="x"></param>
		/// <returns></returns>
		protected override int ProcessSection(ToolChartViewModel.ChartListSection section, int sectionIndex, double x)
		{
			// Never reassigned, so this method always returns -1.
			int returnedPointIndex = -1;

			// Для частотной диаграммы получим точку, если указано время или если определено окно выбора
			if (!Double.IsNaN(x) || section.XValueIndex >= 0)
			{
				// Shared by all channels of the section. If it has to be found from x, the first
				// channel's points decide it and later channels reuse that index.
				int pointIndex = section.XValueIndex;

				foreach (ChartViewModel cvm in section.ChartModels)
				{
					PlotModel plotModel = cvm.Model;

					// Only the first series of a channel is used, and only if it is a LineSeries.
					// Other channels are skipped without a column or legend entry.
					if (plotModel.Series.Count > 0)
					{
						LineSeries ls = plotModel.Series[0] as LineSeries;
						if (ls != null)
						{
							// The channel's samples, not the line, which shows A1, RMS or Im when the strip is switched to them.
							DataPoint[] dataPoints = cvm.ChartOne.Points;

							if (pointIndex < 0)
							{
								// Если не получилось определить индекс выбранной точки, то берем индекс точки, ближайший к выбранному x
								pointIndex = OscMath.GetClosestPointIndex(dataPoints, x);
							}

							ColumnSeriesVertical columns = new ColumnSeriesVertical();
							columns.Title = cvm.Channel;
							// With no frequency colour set, the column takes the track's line
							// colour.
							if (cvm.FrequencyColor.IsUndefined())
							{
								columns.FillColor = ls.ActualColor;
							}
							else
							{
								columns.FillColor = cvm.FrequencyColor;
							}

							// CountPointPeriod gives the samples per period; mIsPercent picks
							// percent or absolute values. Harmonics beyond the axis labels are left out.
							columns.Items.AddRange(FreqPointsBuilder.BuildFreqPoints(
								dataPoints, pointIndex, this.DataSource.Data.CountPointPeriod, mIsPercent).Take(this.mHarmonicCount + 1));
							if (this.FrequencyValuesVisible)
							{
								columns.LabelFormatString = "{0:F2}";
							}

							this.mModel.Series.Add(columns);

							// A1 of the complex value at the chosen point. An index outside
							// ComplexValues falls back to a zero complex value.
							Complex complexValue = (pointIndex >= 0 && pointIndex < cvm.ChartOne.ComplexValues.Length) ? cvm.ChartOne.ComplexValues[pointIndex].A1 : Complex.Zero;
							ToolChartLegendItem legendListItem = new ToolChartLegendItem(cvm,
								ToolChartLegendItem.ChartColorType.Frequency, this.mModel, null, columns);
							legendListItem.Title = columns.Title;
							legendListItem.Unit = cvm.ChartOne.Unit;
							legendListItem.Value = cvm.A1; // Величина сигнала
							// Radians to degrees, e.g. π/2 gives 90.
							legendListItem.Angle = complexValue.Phase * 180 / Math.PI;
							legendListItem.StrokeOxyColor = columns.FillColor;
							this.mLegendItemList.Add(legendListItem);
						}
					}
				}
			}

			return returnedPointIndex;
		}

		/// <summary>
		/// Обработка события свойства модели показа значений частотных отсчетов
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ItemFrequencyValuesVisible_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ContextMenuItemModel item = sender as ContextMenuItemModel;
			if (item != null && "IsChecked".Equals(e.PropertyName))
			{
				// Only the shared "show values" item changes the flag.
				if (item == this.mItemFrequencyValuesVisible)
				{
					this.FrequencyValuesVisible = item.IsChecked;
					RaisePropertyChanged("Model");
				}
			}
		}

		/// <summary>
		/// Обработка события свойства модели выбора числа гармоник
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ItemFrequencyHarmonicNumber_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ContextMenuItemModel item = sender as ContextMenuItemModel;
			// Runs on every IsChecked change, whether the item is being checked or unchecked.
			if (item != null && "IsChecked".Equals(e.PropertyName))
			{
				// Items without a positive IntValue leave the count unchanged. Raising "Model"
				// makes the chart be built again with the new count.
				if (item.IntValue > 0)
				{
					this.mHarmonicCount = item.IntValue;
					RaisePropertyChanged("Model");
				}
			}
		}

		/// <summary>
		/// Обработка события свойства модели выбора отображения частотных отсчетов в процентах или в абсолютных значениях
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ItemFrequencyValuesOfQuantities_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ContextMenuItemModel item = sender as ContextMenuItemModel;
			if (item != null && "IsChecked".Equals(e.PropertyName))
			{
				// IntValue 1 (percent) sets true and 0 (absolute) sets false.
				this.mIsPercent = item.IntValue > 0;
				RaisePropertyChanged("Model");
			}
		}
	}
}
