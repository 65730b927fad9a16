/*
 * Backs one legend row of a vector, frequency or complex-plane chart. The constructor takes the
 * chart's view model, the plot model and whichever series the row draws. ColorCommand runs
 * PickColor, which asks for a color. Unless the dialog is cancelled, it stores the color in the
 * chart property chosen by the row's ChartColorType, applies it to the line and/or column series,
 * updates the row's swatch and redraws the plot.
 */
using System.Windows.Input;
using System.Windows.Media;
using Oscilloscope.Gui.ChartExpansion;
using OxyPlot;
using OxyPlot.Series;

namespace Oscilloscope.Gui
{
    /// <summary>
    /// Строка легенды векторной, частотной диаграмм и годографа: имя, величина, угол и цвет
    /// сигнала. Выбор цвета в строке перекрашивает серию и запоминается в графике.
    /// </summary>
    public class ToolChartLegendItem : ViewModelBase
    {
        /// <summary>
        /// Selects which ChartViewModel property PickColor writes: VectorColor, FrequencyColor or
        /// ComplexColor.
        /// </summary>
        public enum ChartColorType
        {
            Vector,
            Frequency,
            Complex
        }

        private readonly ChartColorType mColorType;
        private readonly PlotModel mModel;
        /// <summary>
        /// Either series may be null; PickColor recolors only those given, so a row can drive a
        /// line series, a column series, both or neither.
        /// </summary>
        private readonly LineSeries mLineSeries;
        private readonly ColumnSeriesVertical mColumnSeries;
        private OxyColor mStrokeOxyColor;

        public ToolChartLegendItem(ChartViewModel chartView, ChartColorType colorType, PlotModel model, LineSeries lineSeries,
            ColumnSeriesVertical columnSeries)
        {
            ChartView = chartView;
            mColorType = colorType;
            mModel = model;
            mLineSeries = lineSeries;
            mColumnSeries = columnSeries;
            ColorCommand = new RelayCommand(p => PickColor());
        }

        public ChartViewModel ChartView { get; }

        public string Title { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// Величина (модуль первой гармоники).
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Угол в градусах.
        /// </summary>
        public double Angle { get; set; }

        public LineStyle OxyLineStyle { get; set; }

        /// <summary>
        /// Built anew on each read; when LineStyleHelper returns null, the empty array gives WPF a
        /// solid stroke.
        /// </summary>
        public DoubleCollection StrokeDashArray => new DoubleCollection(LineStyleHelper.GetDashArray(OxyLineStyle) ?? new double[0]);

        public OxyColor StrokeOxyColor
        {
            get { return mStrokeOxyColor; }
            set
            {
                mStrokeOxyColor = value;
                // StrokeBrush is derived from this field, so its change is raised too, or bound
                // swatches keep the old color.
                RaisePropertyChanged(nameof(StrokeOxyColor));
                RaisePropertyChanged(nameof(StrokeBrush));
            }
        }

        public Brush StrokeBrush => new SolidColorBrush(OxyConverter.OxyColorToColor(mStrokeOxyColor));

        /// <summary>
        /// Выбрать цвет сигнала.
        /// </summary>
        public ICommand ColorCommand { get; }

        private void PickColor()
        {
            OxyColor color;
            // The owner window is null when the chart has no parent file view model; a cancelled
            // dialog leaves everything unchanged.
            if (!FileViewModel.ShowColorPickerDialog(out color, ChartView.ParentFileViewModel?.ParentWindow))
            {
                return;
            }
            switch (mColorType)
            {
                case ChartColorType.Vector:
                    ChartView.VectorColor = color;
                    break;
                case ChartColorType.Frequency:
                    ChartView.FrequencyColor = color;
                    break;
                case ChartColorType.Complex:
                    ChartView.ComplexColor = color;
                    break;
            }
            if (mLineSeries != null)
            {
                mLineSeries.Color = color;
            }
            if (mColumnSeries != null)
            {
                mColumnSeries.FillColor = color;
            }
            StrokeOxyColor = color;
            // false redraws with the new colors without updating the series' data.
            mModel.InvalidatePlot(false);
        }
    }
}
