/*
 * Builds and drives one oscillogram strip for one or more signals. The constructor guesses a
 * phase, section number and location from the first signal's name and writes them back to that
 * signal. It then builds a SafePlotModel with a hidden X axis (Axes[0]) and a Y axis (Axes[1]),
 * adds one series per signal or one per step for discrete bars, and registers itself in the parent
 * FileViewModel's lists. Cursor readings (instantaneous, RMS, first harmonic) are cached and
 * recomputed only after the parent's cursor X or closest point index changes. Context menu items
 * act as buttons: their IsChecked turning true runs an action and is then cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Oscilloscope.Common;
using Oscilloscope.Data;
using Oscilloscope.Data.CalculatedSignals;
using Oscilloscope.Gui.Cursors;
using ReportingHelper;

namespace Oscilloscope.Gui
{
  /// <summary>
  /// Модель представления для линейного графика.
  /// </summary>
  public sealed class ChartViewModel : ViewModelBase
  {
    #region Свойства структуры и перечисления

    /// <summary>
    /// Структура, описывающая фоновые цвета графика.
    /// </summary>
    private struct ChartBackgroundColor
    {
      /// <summary>
      /// Фоновый цвет графика - OxyPlot.OxyColor.
      /// </summary>
      public readonly OxyColor PlotBackgroundColor;
      /// <summary>
      /// Фоновый цвет графика - OxyPlot.OxyColor.
      /// </summary>
      public readonly OxyColor PlotAreaBackgroundColor;
      /// <summary>
      /// Фоновый цвет графика - System.Windows.Media.SolidColorBrush.
      /// </summary>
      public readonly SolidColorBrush BackgroundBrush;

      /// <summary>
      /// An undefined plot color falls back to the brush color, and an undefined plot-area color
      /// falls back to the plot color, so passing only a brush fills both areas with that brush's
      /// color.
      /// </summary>
      public ChartBackgroundColor(SolidColorBrush backgroundBrush, OxyColor plotBackgroundColor, OxyColor plotAreaBackgroundColor)
      {
        BackgroundBrush = backgroundBrush;
        if (plotBackgroundColor.IsUndefined())
        {
          plotBackgroundColor = OxyConverter.ColorToOxyColor(BackgroundBrush.Color);
        }
        PlotBackgroundColor = plotBackgroundColor;
        if (plotAreaBackgroundColor.IsUndefined())
        {
          plotAreaBackgroundColor = PlotBackgroundColor;
        }
        PlotAreaBackgroundColor = plotAreaBackgroundColor;
      }

      /// <summary>
      /// Same fallback chain as the brush overload, but a new SolidColorBrush is created from the
      /// color, so each instance owns its own brush.
      /// </summary>
      public ChartBackgroundColor(Color backgroundBrushColor, OxyColor plotBackgroundColor, OxyColor plotAreaBackgroundColor)
      {
        BackgroundBrush = new SolidColorBrush(backgroundBrushColor);
        if (plotBackgroundColor.IsUndefined())
        {
          plotBackgroundColor = OxyConverter.ColorToOxyColor(backgroundBrushColor);
        }
        PlotBackgroundColor = plotBackgroundColor;
        if (plotAreaBackgroundColor.IsUndefined())
        {
          plotAreaBackgroundColor = PlotBackgroundColor;
        }
        PlotAreaBackgroundColor = plotAreaBackgroundColor;
      }

      /// <summary>
      /// Both OxyPlot colors are left undefined here, so the main constructor derives them from the
      /// brush.
      /// </summary>
      public ChartBackgroundColor(SolidColorBrush backgroundBrush)
        : this(backgroundBrush, OxyColors.Undefined, OxyColors.Undefined)
      {
      }

      /// <summary>
      /// For example, Colors.White gives a white brush, a white plot background and a white plot
      /// area.
      /// </summary>
      public ChartBackgroundColor(Color backgroundBrushColor)
        : this(backgroundBrushColor, OxyColors.Undefined, OxyColors.Undefined)
      {
      }
    }

    /// <summary>
    /// Вид коэффициентов трансформации.
    /// </summary>
    public enum TransformationCoefficients
    {
      /// <summary>
      /// Не используются.
      /// </summary>
      None,
      /// <summary>
      /// Первичные.
      /// </summary>
      Primary,
      /// <summary>
      /// Вторичные.
      /// </summary>
      Secondary,
      /// <summary>
      /// Коэффициенты трансформации.
      /// </summary>
      TransformationRatio,
      /// <summary>
      /// Текущие (изменённые).
      /// </summary>
      Current
    }

    #endregion

    #region Константы, статические и приватные поля

    /// <summary>
    /// Цвет линий графика по умолчанию - OxyPlot.OxyColor.
    /// </summary>
    private static readonly OxyColor LINE_COLOR_DEFAULT = OxyColors.DarkBlue;

    /// <summary>
    /// Дополнительный коэффициент толщины линии для дискретного сигнала с уровнем "1".
    /// </summary>
    internal const double DISCRETE_LINE_LEVEL_ONE_THICKNESS_COEFF = 6.0;
    /// <summary>
    /// Y-координата уровня "1" дискретного сигнала.
    /// </summary>
    private const double BAR_Y_ONE = 0.17;
    /// <summary>
    /// Уровень дополнения отображаемого диапазона значений Y для аналоговых каналов с каждой стороны в процентах.
    /// </summary>
    private const double ANALOG_PADDING = 0.05;
    /// <summary>
    /// Уровень нуля для дискретного сигнала представленного полосками.
    /// </summary>
    private const double DISCRETE_BAR_ZERO_LEVEL = -0.3;
    /// <summary>
    /// Строка в заголовке канала, информирующая о применении коэффициента трансформации.
    /// </summary>
    private const string TransformationRatioMarkString = "*Ktr";

    #region Структура с цветами фона

    /// <summary>
    /// Массив фоновых цветов графика.
    /// </summary>
    private static readonly ChartBackgroundColor[] CHART_BACKGROUND_COLORS = new[]
    {
      new ChartBackgroundColor(
        SystemColors.ControlLightBrush,
        OxyConverter.ColorToOxyColor(SystemColors.ControlLightColor),
        OxyConverter.ColorToOxyColor(SystemColors.MenuColor)),
      new ChartBackgroundColor(Colors.White),
      new ChartBackgroundColor(Colors.Khaki)
    };

    /// <summary>
    /// Номер использовавшегося ранее цвета фона графика.
    /// </summary>
    private int _backgroundColorIndexDefault;

    #endregion

    /// <summary>
    /// Индекс выбранного цвета фона графика из здичка CHART_BACKGROUND_COLORS.
    /// </summary>
    internal const int SELECTED_COLOR_INDEX = 2;

    #endregion

    #region Приватные поля

    /// <summary>
    /// Родительская модель представления файла.
    /// </summary>
    public readonly FileViewModel ParentFileViewModel;
    /// <summary>
    /// Использовать кратные единицы измерения.
    /// </summary>
    public bool UseMultipleUnit;
    /// <summary>
    /// Признак изменения информации о мгновенном значении на графике.
    /// </summary>
    private bool mCursorXYValueYChanged;
    /// <summary>
    /// Признак изменения информации о действующем значении на графике.
    /// </summary>
    private bool mRmsChanged;
    /// <summary>
    /// Признак изменения информации о первой гармонике на графике.
    /// </summary>
    private bool mA1Changed;
    /// <summary>
    /// Выведены ли на графике цифровые характеристики действующего значения.
    /// </summary>
    private bool mShowRms;
    /// <summary>
    /// Выведены ли на графике цифровые характеристики первой гармоники.
    /// </summary>
    private bool mShowA1;
    /// <summary>
    /// Значения, для которых выводятся цифровые характеристики.
    /// </summary>
    private YValueTypes mYValueType;
    /// <summary>
    /// Список горизонтальных линий-уставок. 
    /// </summary>
    private readonly List<LineAnnotation> mHorizontalLines = new List<LineAnnotation>(); 

    /// <summary>
    /// Backs IsSelected. Turning it on switches the background to SELECTED_COLOR_INDEX, and turning
    /// it off restores _backgroundColorIndexDefault.
    /// </summary>
    private bool _isSelected;
    private bool _displayOnVectorChart;
    private bool _displayOnComplexChart;
    private bool _displayOnFrequencyChart;
    private bool _displayOnDiscreteChart;
    /// <summary>
    /// Starts as ChartOne.Phase and may be replaced by the guess from the channel name.
    /// ModifyPlotModel uses it to pick the phase color of analog series.
    /// </summary>
    private string _phaseName;
    /// <summary>
    /// Holds the name of a LocationType member, in some branches with a trailing space. The
    /// constructor trims it before Enum.Parse.
    /// </summary>
    private string _location;
    /// <summary>
    /// Number parsed from the channel name. The constructor turns 0 (no digits found) into 1.
    /// </summary>
    private int _sectionNumber;
    /// <summary>
    /// Both coefficients start at 1, so TransformationRatio is 1 until a signal or the user
    /// supplies real values.
    /// </summary>
    private double _coeffPrimary = 1;
    private double _coeffSecondary = 1;
    /// <summary>
    /// Defaults to the first enum member, None. SetCoefficient(TransformationCoefficients.Current)
    /// resolves to this value.
    /// </summary>
    private TransformationCoefficients _transformationRatioIndex;
    /// <summary>
    /// A numeric string or TransformationRatioMarkString while a coefficient is applied, otherwise
    /// null. SetCoefficient overloads set it.
    /// </summary>
    private string _transformationRatioMark;
    /// <summary>
    /// Index into CHART_BACKGROUND_COLORS, 0 by default. The getters return null or Undefined for
    /// an index outside the array instead of throwing.
    /// </summary>
    private int _backgroundColorIndex;

    /// <summary>
    /// Menu item models are built once in the constructor and reused by every GetMenuItems call, so
    /// their subscriptions and state persist.
    /// </summary>
    private readonly ContextMenuItemModel mMenuItemIsVisible;
    private readonly ContextMenuItemModel mMenuItemShowAll;
    private readonly ContextMenuItemModel mMenuItemDisplayOnVector;
    private readonly ContextMenuItemModel mMenuItemDisplayOnFrequency;
    private readonly ContextMenuItemModel mMenuItemDisplayOnComplex;
    private readonly ContextMenuItemModel mMenuItemColorPicker;
    private readonly ContextMenuItemModel mMenuItemSaveToCsv;
    private readonly ContextMenuItemModel mMenuItemAddHorizontalLine;
    private readonly ContextMenuItemModel mMenuItemRemoveHorizontalLines;
    
    /// <summary>
    /// NaN means no cursor position has been seen yet. The X getter compares this with the parent's
    /// cursor X to decide whether cached readings are stale.
    /// </summary>
    private double mX = Double.NaN;
    /// <summary>
    /// Cached readings, refilled lazily by their getters when ResetValues has set the matching
    /// flag.
    /// </summary>
    private double mCursorXYValueY = Double.NaN;
    private double mRms = Double.NaN;
    /// <summary>
    /// Filled together with mA1 by the A1 getter, so it only changes when A1 is read.
    /// </summary>
    private string mComplexValueXY = string.Empty;
    private double mA1 = double.NaN;
    /// <summary>
    /// 0 doubles as the initial value. The ClosestPointIndex getter resets the caches whenever the
    /// parent reports a different index.
    /// </summary>
    private int mClosestPointIndex;
    /// <summary>
    /// Reentrancy guard for the "Show all" handler, which changes the same item's IsChecked and so
    /// raises its own PropertyChanged again.
    /// </summary>
    private bool mShowAllInProcess;
    /// <summary>
    /// Undefined until ModifyPlotModel picks a line color. The other three colors are only stored
    /// and announced by this class.
    /// </summary>
    private OxyColor mSeriesColor = OxyColors.Undefined;
    private OxyColor mVectorColor = OxyColors.Undefined;
    private OxyColor mFrequencyColor = OxyColors.Undefined;
    private OxyColor mComplexColor = OxyColors.Undefined;
    /// <summary>
    /// Non-null exactly while cursors are hidden. It holds the annotations removed from the model
    /// so SetCursorsVisibility can put them back.
    /// </summary>
    private LineAnnotation[] mSavedAnnotations;
    /// <summary>
    /// The array passed to the constructor, used as given. The first element, ChartOne, drives
    /// naming, chart type, units and cursor readings.
    /// </summary>
    private readonly ChartData[] mCharts;
    /// <summary>
    /// Optional display name. When null, Channel falls back to ChartOne.Title.
    /// </summary>
    private readonly string mChannel;

    #endregion

    #region Конструкторы

    /// <summary>
    /// Конструктор базового класса.
    /// </summary>
    public ChartViewModel(FileViewModel parentModel, ChartData[] charts, string channelName = null, bool useBarsForDiscrete = false,
      int chartIndex = -1, int chartColorIndex = -1, int chartStyleIndex = -1, FileViewModel.ChartInsertPosition insertPosition = FileViewModel.ChartInsertPosition.AtTheEnd)
    {
      // The first two arguments of each item model are this view model or null. Only the items
      // created with null get a PropertyChanged handler below.
      mMenuItemIsVisible = new ChartMenuItemModel(this, "Показывать");
      mMenuItemShowAll = new ContextMenuItemModel(null, "Показать все");
      mMenuItemDisplayOnVector = new VectorMenuItemModel(this, false, "Показывать на векторной диаграмме");
      mMenuItemDisplayOnFrequency = new FrequencyMenuItemModel(this, false, "Показывать на частотной диаграмме");
      mMenuItemDisplayOnComplex = new ComplexMenuItemModel(this, false, "Показывать на годографе");
      mMenuItemColorPicker = new ContextMenuItemModel(null, "Цвет...");
      mMenuItemSaveToCsv = new ContextMenuItemModel(null, "Сохранить в файл CSV...");
      mMenuItemAddHorizontalLine = new ContextMenuItemModel(null, "Добавить уставку");
      mMenuItemRemoveHorizontalLines = new ContextMenuItemModel(null, "Удалить уставки");

      // Each handler acts only when IsChecked turns true and then sets it back to false, so these
      // items behave like buttons, not toggles.
      mMenuItemShowAll.PropertyChanged += MMenuItemShowAll_PropertyChanged;
      mMenuItemColorPicker.PropertyChanged += MMenuItemColorPicker_PropertyChanged;
      mMenuItemSaveToCsv.PropertyChanged += MMenuItemSaveToCsv_PropertyChanged;
      mMenuItemAddHorizontalLine.PropertyChanged += MMenuItemAddHorizontalLine_PropertyChanged;
      mMenuItemRemoveHorizontalLines.PropertyChanged += MMenuItemRemoveHorizontalLines_PropertyChanged;

      // The parent may be null. In that case only the name parsing below runs, and the constructor
      // returns before a plot model is built, leaving Model null.
      ParentFileViewModel = parentModel;
      
      mCharts = charts;
      mChannel = channelName;

      // Задание наименований.
      if (ChartOne != null)
      {
        // Copy the signal's stored settings first. The name parsing below may overwrite the phase,
        // location and section number.
        _phaseName = ChartOne.Phase;
        _coeffPrimary = ChartOne.Primary;
        _coeffSecondary = ChartOne.Secondary;
        UseMultipleUnit = ChartOne.UseMultipleUnit;
        mShowRms = ChartOne.ShowRms;
        mShowA1 = ChartOne.ShowA1;

        // Phase, location and section number are derived only when the original signal name has
        // visible characters.
        if (!string.IsNullOrWhiteSpace(ChartOne.ChartNameOriginal))
        {
          string upperName;
          if (ChartOne.Phase != null)
          {
            // The phase is appended to the upper-cased name, so a phase stored on the signal also
            // takes part in the letter and number matching below.
            upperName = ChartOne.ChartNameOriginal.ToUpper() + " " + ChartOne.Phase.ToUpper();
          }
          else
          {
            upperName = ChartOne.ChartNameOriginal.ToUpper();
          }
          // определяем фазу
          if (_phaseName != "A" && _phaseName != "B" && _phaseName != "C"
            && _phaseName != "AB" && _phaseName != "BC" && _phaseName != "CA"
            && _phaseName != "N" && ChartOne.ChartType == ChartData.EChartType.Analog)
          {
            // The order of checks matters: two-letter pairs are tried before single letters, so a
            // name containing "AB" gets "AB" rather than "A", and "B" is tried last, after "N" and
            // "Н-К". Only analog signals whose phase is not already one of the seven known names
            // reach this chain.
            if (upperName.Contains("AB"))
            {
              _phaseName = "AB";
            }
            else
              if (upperName.Contains("BC"))
              {
                _phaseName = "BC";
              }
              else
                if (upperName.Contains("CA"))
                {
                  _phaseName = "CA";
                }
                else
                  if (upperName.Contains("A"))
                  {
                    _phaseName = "A";
                  }
                  else
                    if (upperName.Contains("C"))
                    {
                      _phaseName = "C";
                    }
                    else
                      if (upperName.Contains("N") || upperName.Contains("Н-К"))
                      {
                        _phaseName = "N";
                      }
                      else
                        if (upperName.Contains("B"))
                        {
                          _phaseName = "B";
                        }
            // When no letter matched and the signal had no phase, "NotDefined" is used. A non-null
            // phase that matched nothing is kept as it was.
            if (_phaseName == null)
            {
              _phaseName = "NotDefined";
            }
            // The guessed phase is written back to the signal, so other views reading
            // ChartOne.Phase see the same value.
            ChartOne.Phase = _phaseName;
          }
          // определяем номер ячейки
          Match m = new Regex(@"(?<d>\d+)СШ", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture).Match(upperName);
          // With ExplicitCapture, only the named group d is captured, so Groups[1] is that group.
          // For example, "UA 2СШ" gives section 2.
          if (m.Success && m.Groups.Count > 1)
          {
            int.TryParse(m.Groups[1].Value, out _sectionNumber);
            // номер сборных шин
            if (upperName.Contains("В") || upperName.IndexOf("B") != upperName.LastIndexOf("B") || (upperName.Contains("B") && _phaseName?.Contains("B") != true))
            {
              // The letter checks on the condition above decide between a cable line and a busbar
              // section for a name with the "СШ" suffix. Letters explained by the phase do not
              // count toward a cable line.
              _location = "CableLine ";
            }
            else
            {
              _location = "BusbarSection ";
            }
          }
          else
          {
            // Without the "СШ" suffix, a number followed by "КЛ" gives a cable line with that
            // number.
            m = new Regex(@"(?<d>\d+)КЛ", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture).Match(upperName);
            if (m.Success && m.Groups.Count > 1)
            {
              int.TryParse(m.Groups[1].Value, out _sectionNumber);
              _location = "CableLine ";
            }
            else
            {
              // Failing both suffixes, the first run of digits anywhere in the name is the section
              // number, and the location stays undetermined.
              m = new Regex(@"(?<d>\d+)", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture).Match(upperName);
              if (m.Success && m.Groups.Count > 1)
              {
                int.TryParse(m.Groups[1].Value, out _sectionNumber);
                _location = "NotDefined ";
              }
            }
          }
          // A name with no digits at all is treated as a busbar section.
          if (_location == null)
          {
            _location = "BusbarSection";
          }
          // For example, a name with no digits ends with section 1 at a busbar section.
          if (_sectionNumber == 0)
          {
            _sectionNumber = 1;
          }
          // Enum.Parse throws if the trimmed string is not a LocationType member name, so the
          // strings used above must match that enum.
          ChartOne.Location = (LocationType)Enum.Parse(typeof(LocationType), _location.Trim());
          ChartOne.SectionNumber = _sectionNumber;
        }
      }

      if (ParentFileViewModel == null)
      {
        return;
      }
      CreatePlotModel(useBarsForDiscrete, chartIndex, chartColorIndex, chartStyleIndex);
      // Model_Updated unsubscribes itself after its first run with data, so it only aligns the X
      // range once.
      Model.Updated += Model_Updated;

      // With None, the model is built but the instance is not added to the parent's lists and
      // does not subscribe to the parent's events.
      if (insertPosition == FileViewModel.ChartInsertPosition.None)
      {
        return;
      }

      // Stays -1 unless the chart is inserted after the analog charts. It is then reused to put
      // ChartOne at the same position in the data list.
      var chartOneInsertIndex = -1;
      if (ParentFileViewModel.ChartViews != null && !ParentFileViewModel.ChartViews.Contains(this))
      {
        // For example, with 3 analog charts the view goes to index 3, right after them, and
        // AnalogCount becomes 4. The count is raised even if the later data-list insert falls back
        // to an append.
        if (insertPosition == FileViewModel.ChartInsertPosition.AfterAnalog)
        {
          var analogCount = ParentFileViewModel.Data.AnalogCount;
          ParentFileViewModel.Data.AnalogCount = analogCount + 1;
          chartOneInsertIndex = analogCount;
          ParentFileViewModel.ChartViews.Insert(chartOneInsertIndex, this);
        }
        else
          if (insertPosition == FileViewModel.ChartInsertPosition.AtTheEnd)
          {
            // Any other insert position (besides None, handled above) adds the view to no list.
            ParentFileViewModel.ChartViews.Add(this);
          }
      }
      // ChartOne is added only when missing. The index is used only if it lies inside the current
      // data list, otherwise the signal is appended.
      if (ParentFileViewModel.Data?.ChartData != null && !ParentFileViewModel.Data.ChartData.Contains(ChartOne))
      {
        if (chartOneInsertIndex >= 0 && chartOneInsertIndex < ParentFileViewModel.Data.ChartData.Count)
        {
          ParentFileViewModel.Data.ChartData.Insert(chartOneInsertIndex, ChartOne);
        }
        else
        {
          ParentFileViewModel.Data.ChartData.Add(ChartOne);
        }
      }
      // These subscriptions are never removed here, so the parent keeps this instance alive
      // through its events.
      ParentFileViewModel.PropertyChanged += ParentModelOnPropertyChanged;
      ParentFileViewModel.SignalChanged += ParentFileViewModel_SignalChanged;
    }

    /// <summary>
    /// Конструктор класса для работы с одним сигналом.
    /// </summary>
    public ChartViewModel(FileViewModel parentModel, ChartData chartData, bool useBarsForDiscrete = false,
      int chartIndex = -1, int chartColorIndex = -1, int chartStyleIndex = -1, FileViewModel.ChartInsertPosition insertPosition = FileViewModel.ChartInsertPosition.AtTheEnd)
      : this(parentModel, new[] { chartData }, null, useBarsForDiscrete, chartIndex, chartColorIndex, chartStyleIndex, insertPosition)
    {
    }

    #endregion

    #region Property

    #region Основные характеристики сигнала

    /// <summary>
    /// Модель представления для линейного графика - OxyPlot.PlotModel.
    /// </summary>
    public SafePlotModel Model { get; private set; }

    /// <summary>
    /// Первый сигнал из массива сигналов.
    /// </summary>
    public ChartData ChartOne =>
      (mCharts == null || mCharts.Length == 0) ? null : mCharts[0];

    /// <summary>
    /// Наименование канала.
    /// </summary>
    public string Channel => mChannel ?? ChartOne?.Title;

    private bool _isVisible = true;

    /// <summary>
    /// Видимость канала - свойство для элемента отображения.
    /// </summary>
    public bool IsVisible
    {
      get
      {
        return _isVisible;
      }
      set
      {
        // Setting the same value raises nothing and does not redraw.
        if (_isVisible == value)
        {
          return;
        }
        _isVisible = value;
        RaisePropertyChanged("IsVisible");
        // Hiding only announces the change. Showing also invalidates the plot without refreshing
        // data, so it redraws with the current series.
        if (!_isVisible)
        {
          return;
        }
        Model.InvalidatePlot(false);
      }
    }

    /// <summary>
    /// Выбран ли канал - свойство для элемента отображения.
    /// </summary>
    public bool IsSelected
    {
      get
      {
        return _isSelected;
      }
      set
      {
        if (_isSelected == value)
        {
          return;
        }
        _isSelected = value;
        RaisePropertyChanged("IsSelected");
        // The Khaki entry marks a selected chart. On deselection the last non-selected index, kept
        // by the BackgroundColorIndex setter, comes back.
        BackgroundColorIndex = _isSelected ? SELECTED_COLOR_INDEX : _backgroundColorIndexDefault;
      }
    }

    /// <summary>
    /// Признак участия канала в отображении на векторной диаграмме.
    /// </summary>
    public bool DisplayOnVectorChart
    {
      get
      {
        return _displayOnVectorChart;
      }
      set
      {
        if (_displayOnVectorChart == value)
        {
          return;
        }
        // Only stores and announces the flag. Other views decide what to draw from it.
        _displayOnVectorChart = value;
        RaisePropertyChanged("DisplayOnVectorChart");
      }
    }

    /// <summary>
    /// Признак участия канала в отображении на годографе.
    /// </summary>
    public bool DisplayOnComplexChart
    {
      get
      {
        return _displayOnComplexChart;
      }
      set
      {
        if (_displayOnComplexChart == value)
        {
          return;
        }
        _displayOnComplexChart = value;
        RaisePropertyChanged("DisplayOnComplexChart");
      }
    }

    /// <summary>
    /// Признак участия канала в отображении на частотной диаграмме.
    /// </summary>
    public bool DisplayOnFrequencyChart
    {
      get
      {
        return _displayOnFrequencyChart;
      }
      set
      {
        if (_displayOnFrequencyChart == value)
        {
          return;
        }
        _displayOnFrequencyChart = value;
        RaisePropertyChanged("DisplayOnFrequencyChart");
      }
    }

    /// <summary>
    /// Признак участия канала в отображении на диаграмме дискретных сигналов.
    /// </summary>
    public bool DisplayOnDiscreteChart
    {
      get
      {
        return _displayOnDiscreteChart;
      }
      set
      {
        if (_displayOnDiscreteChart == value)
        {
          return;
        }
        _displayOnDiscreteChart = value;
        RaisePropertyChanged("DisplayOnDiscreteChart");
      }
    }

    /// <summary>
    /// Отображаемая высота окна для графика.
    /// </summary>
    public double OscillogramHeight 
      => (ChartOne.ChartType != ChartData.EChartType.Discrete) 
        ? ParentFileViewModel.OscillogramHeight 
        : ParentFileViewModel.OscillogramDiscreteHeight;
    #endregion

    #region Свойства для окна "Параметры ..."

    /// <summary>
    /// Первичный коэффициент трансформации - свойство для элемента NumericUpDown.
    /// </summary>
    public double CoeffPrimary
    {
      get
      {
        return _coeffPrimary;
      }
      set
      {
        if (_coeffPrimary == value)
        {
          return;
        }
        _coeffPrimary = value;
        // The string form and the derived ratio depend on this value, so their bindings are
        // notified too. The signal's data is not rescaled until SetCoefficient runs.
        RaisePropertyChanged("CoeffPrimary");
        RaisePropertyChanged("CoeffPrimaryString");
        RaisePropertyChanged("TransformationRatio");
      }
    }

    /// <summary>
    /// Вторичный коэффициент трансформации - свойство для элемента NumericUpDown.
    /// </summary>
    public double CoeffSecondary
    {
      get
      {
        return _coeffSecondary;
      }
      set
      {
        if (_coeffSecondary == value)
        {
          return;
        }
        // Notifies the string form and the ratio for the same reason as CoeffPrimary.
        _coeffSecondary = value;
        RaisePropertyChanged("CoeffSecondary");
        RaisePropertyChanged("CoeffSecondaryString");
        RaisePropertyChanged("TransformationRatio");
      }
    }

    /// <summary>
    /// Коэффициент трансформации, вычисленный исходя из первичного и вторичного значений - свойство для элемента NumericUpDown.
    /// </summary>
    public double TransformationRatio
    {
      get
      {
        // When the signal reports ProvidesSecondary false, the ratio is secondary over primary;
        // otherwise, and also when there is no signal, it is primary over secondary. For example,
        // 6000 and 100 give 60 in the second case and about 0.0167 in the first. A zero divisor
        // yields infinity.
        return (ChartOne?.ProvidesSecondary == false) ? _coeffSecondary / _coeffPrimary : _coeffPrimary / _coeffSecondary;
      }
    }

    /// <summary>
    /// Первичный коэффициент трансформации - свойство для элемента TextBox.
    /// </summary>
    public string CoeffPrimaryString
    {
      get
      {
        return _coeffPrimary.ToString();
      }
      set
      {
        double coeff;
        // The current culture is tried first and the invariant culture second, so a point decimal
        // separator is still accepted where the current culture uses another. Unparsable text or
        // an unchanged value is ignored without notification.
        if ((!double.TryParse(value, out coeff) && !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out coeff))
            || (_coeffPrimary == coeff))
        {
          return;
        }
        _coeffPrimary = coeff;
        RaisePropertyChanged("CoeffPrimary");
        RaisePropertyChanged("CoeffPrimaryString");
        RaisePropertyChanged("TransformationRatio");
      }
    }

    /// <summary>
    /// Вторичный коэффициент трансформации - свойство для элемента TextBox.
    /// </summary>
    public string CoeffSecondaryString
    {
      get
      {
        return _coeffSecondary.ToString();
      }
      set
      {
        double coeff;
        // Same two-step parsing as CoeffPrimaryString. Text that fails both parses leaves the
        // coefficient unchanged.
        if ((!double.TryParse(value, out coeff) && !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out coeff))
          || (_coeffSecondary == coeff))
        {
          return;
        }
        _coeffSecondary = coeff;
        RaisePropertyChanged("CoeffSecondary");
        RaisePropertyChanged("CoeffSecondaryString");
        RaisePropertyChanged("TransformationRatio");
      }
    }

    /// <summary>
    /// Имя фазы - свойство для элемента TextBox.
    /// </summary>
    public string PhaseName
    {
      get
      {
        return _phaseName;
      }
      set
      {
        if (_phaseName == value)
        {
          return;
        }
        // The comparison above uses the raw value, but the stored value is trimmed and
        // upper-cased. Null stays null. ChartOne.Phase is not updated here.
        _phaseName = value?.Trim().ToUpper();
        RaisePropertyChanged("PhaseName");
      }
    }

    /// <summary>
    /// Фаза канала.
    /// </summary>
    public ElectricPhase ElectricPhase => OscConstants.TestPhase(_phaseName);

    /// <summary>
    /// Функция канала: член SignalFunctionType, имя которого (самое длинное) входит в имя канала.
    /// </summary>
    public SignalFunctionType SignalFunctionType =>
      Enum.GetValues<SignalFunctionType>()
        .Where(t => t != SignalFunctionType.None && ChartOne?.ChartNameOriginal?.IndexOf(t.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
        .OrderByDescending(t => t.ToString().Length)
        .FirstOrDefault();

    /// <summary>
    /// Местоположение источника сигнала - свойство для элемента TextBox.
    /// </summary>
    public string Location
    {
      get
      {
        return _location;
      }
      set
      {
        if (_location == value)
        {
          return;
        }
        // Stored trimmed and upper-cased, like PhaseName. ChartOne.Location is not updated here.
        _location = value?.Trim().ToUpper();
        RaisePropertyChanged("Location");
      }
    }

    /// <summary>
    /// Номер секции - свойство для элемента TextBox.
    /// </summary>
    public string SectionNumber
    {
      get
      {
        return _sectionNumber.ToString();
      }
      set
      {
        // int.Parse throws on null or non-numeric text, so the binding must supply digits. The new
        // number is not written to ChartOne.SectionNumber.
        if (_sectionNumber == int.Parse(value))
        {
          return;
        }
        _sectionNumber = int.Parse(value);
        RaisePropertyChanged("SectionNumber");
      }
    }

    /// <summary>
    /// Частота сигнала.
    /// </summary>
    public int Frequency
    {
      get
      {
        return ChartOne.Frequency;
      }
      set
      {
        // Zero or negative input becomes 50 before the comparison, so such input is a no-op when
        // the frequency is already 50.
        if (value <= 0)
        {
          value = 50;
        }
        if (ChartOne.Frequency == value)
        {
          return;
        }
        // The frequency is kept equal across all signals of this strip, although only ChartOne is
        // read back.
        foreach (var chart in mCharts)
        {
          chart.Frequency = value;
        }
        RaisePropertyChanged("Frequency");
      }
    }

    /// <summary>
    /// Текущий отображаемый набор коэффициентов трансформации.
    /// </summary>
    public TransformationCoefficients TransformationRatioIndex
    {
      get
      {
        return _transformationRatioIndex;
      }
      set
      {
        if (_transformationRatioIndex == value)
        {
          return;
        }
        // Only records the choice. SetCoefficient(TransformationCoefficients) is what applies it
        // to the signal.
        _transformationRatioIndex = value;
        RaisePropertyChanged("TransformationRatioIndex");
      }
    }

    /// <summary>
    /// Строка в заголовке канала, информирующая о применении коэффициента трансформации.
    /// </summary>
    public string TransformationRatioMark
    {
      get
      {
        return _transformationRatioMark;
      }
      set
      {
        if (_transformationRatioMark == value)
        {
          return;
        }
        _transformationRatioMark = value;
        RaisePropertyChanged("TransformationRatioMark");
      }
    }

    /// <summary>
    /// Перечень контекстных команд.
    /// </summary>
    public IEnumerable<ContextMenuItemModel> MenuItems => GetMenuItems();

    /// <summary>
    /// Индекс выбранного цвета фона графика из здичка CHART_BACKGROUND_COLORS.
    /// </summary>
    public int BackgroundColorIndex
    {
      get
      {
        return _backgroundColorIndex;
      }
      set
      {
        if (_backgroundColorIndex == value)
        {
          return;
        }
        _backgroundColorIndex = value;
        // The selection color is never stored as the default, so IsSelected can always return to
        // the color used before selection.
        if (_backgroundColorIndex != SELECTED_COLOR_INDEX)
        {
          _backgroundColorIndexDefault = _backgroundColorIndex;
        }
        // These three getters read _backgroundColorIndex, so their bindings must be refreshed as
        // well.
        RaisePropertyChanged("BackgroundColorIndex");
        RaisePropertyChanged("BackgroundBrush");
        RaisePropertyChanged("PlotBackgroundColor");
        RaisePropertyChanged("PlotAreaBackgroundColor");
        // Задание цвета фона:
        // ... для графика - свойство для элемента отображения.
        // ... для области построения графика - свойство для элемента отображения.
        if (Model == null)
        {
          // The index can be set before CreatePlotModel builds the model. The colors are then
          // applied when the model is created.
          return;
        }
        // OxyPlot does not observe these colors, so they are pushed to the model and the plot is
        // redrawn.
        Model.Background = PlotBackgroundColor;
        Model.PlotAreaBackground = PlotAreaBackgroundColor;
        Model.InvalidatePlot(false);
      }
    }

    /// <summary>
    /// Фоновый цвет графика - System.Windows.Media.Brush.
    /// </summary>
    public Brush BackgroundBrush
    {
      get
      {
        // An index outside the color array yields no brush instead of an exception.
        if (_backgroundColorIndex < 0 || _backgroundColorIndex >= CHART_BACKGROUND_COLORS.Length)
        {
          return null;
        }
        return CHART_BACKGROUND_COLORS[_backgroundColorIndex].BackgroundBrush;
      }
    }

    /// <summary>
    /// Фоновый цвет графика - OxyPlot.OxyColor.
    /// </summary>
    public OxyColor PlotBackgroundColor
    {
      get
      {
        // Out-of-range indices give Undefined, which leaves OxyPlot's own default in effect.
        if (_backgroundColorIndex < 0 || _backgroundColorIndex >= CHART_BACKGROUND_COLORS.Length)
        {
          return OxyColors.Undefined;
        }
        return CHART_BACKGROUND_COLORS[_backgroundColorIndex].PlotBackgroundColor;
      }
    }

    /// <summary>
    /// Фоновый цвет области вывода графиков - OxyPlot.OxyColor.
    /// </summary>
    public OxyColor PlotAreaBackgroundColor
    {
      get
      {
        if (_backgroundColorIndex < 0 || _backgroundColorIndex >= CHART_BACKGROUND_COLORS.Length)
        {
          return OxyColors.Undefined;
        }
        return CHART_BACKGROUND_COLORS[_backgroundColorIndex].PlotAreaBackgroundColor;
      }
    }

    #endregion

    #region Характеристики точки

    /// <summary>
    /// X-координата курсора.
    /// </summary>
    public double X
    {
      get
      {
        // Without a parent, the cursor is treated as absent (NaN).
        var localX = ParentFileViewModel?.CursorXYValueX ?? double.NaN;
        // The NaN cases are spelled out because NaN never equals itself. NaN to NaN counts as
        // unchanged, while any move to or from NaN resets the caches. Every reading getter reads X
        // first, so this check is what invalidates them.
        if (((!Double.IsNaN(mX)) && (localX != mX)) || ((Double.IsNaN(mX)) && (!Double.IsNaN(localX))))
        {
          mX = localX;
          ResetValues();
        }
        return mX;
      }
    }

    /// <summary>
    /// Индекс точки, ближайшей к курсору.
    /// </summary>
    public int ClosestPointIndex
    {
      get
      {
        // Without a parent the index is 0. Any difference from the cached index resets all
        // readings, just as a change of X does.
        var localClosestPointIndex = ParentFileViewModel?.ClosestPointIndex ?? 0;
        if (((mClosestPointIndex != 0) && (localClosestPointIndex != mClosestPointIndex))
          || ((mClosestPointIndex == 0) && (localClosestPointIndex != 0)))
        {
          mClosestPointIndex = localClosestPointIndex;
          ResetValues();
        }
        return mClosestPointIndex;
      }
    }

    /// <summary>
    /// Находятся ли на графике цифровые характеристики действующего значения.
    /// </summary>
    public bool RmsVisible
    {
      get
      {
        // The stored flag is combined with the chart type, so discrete strips never report RMS as
        // visible.
        return mShowRms && AnalogTextVisible;
      }
      set
      {
        if (mShowRms == value)
        {
          return;
        }
        mShowRms = value;
        RaisePropertyChanged("RmsVisible");
        // The readings and units are NaN and empty while hidden, so they are read again.
        UpdateAllValues();
      }
    }

    /// <summary>
    /// Находятся ли на графике цифровые характеристики первой гармоники.
    /// </summary>
    public bool A1Visible
    {
      get
      {
        return mShowA1 && AnalogTextVisible;
      }
      set
      {
        if (mShowA1 == value)
        {
          return;
        }
        mShowA1 = value;
        RaisePropertyChanged("A1Visible");
        // The readings and units are NaN and empty while hidden, so they are read again.
        UpdateAllValues();
      }
    }

    /// <summary>
    /// Мгновенное значение сигнала в точке с индексом ClosestPointIndex.
    /// </summary>
    public double CursorXYValueY
    {
      get
      {
        // Reading X first lets a cursor move set the change flag before it is tested.
        var x = X;
        if (mCursorXYValueYChanged)
        {
          mCursorXYValueY = double.NaN;
          if (!double.IsNaN(x) && (ChartOne != null))
          {
            var points = ChartOne.Points;
            // The reading follows the series currently plotted. For example, in Rms mode the
            // cursor value is taken from RmsPoints, not from the raw samples.
            if (mYValueType == YValueTypes.A1)
            {
              points = ChartOne.A1Points;
            }
            else if (mYValueType == YValueTypes.Rms)
            {
              points = ChartOne.RmsPoints;
            }
            else if (mYValueType == YValueTypes.Im)
            {
              points = ChartOne.ImPoints;
            }
            // An empty or missing array, or a negative index, leaves the reading NaN.
            if (points?.Length > 0 && ClosestPointIndex >= 0)
            {
              mCursorXYValueY = points[ClosestPointIndex].Y;
            }
          }
          // The value is cached until the next ResetValues, so repeated binding reads do not index
          // the arrays again.
          mCursorXYValueYChanged = false;
        }
        return mCursorXYValueY;
      }
    }

    /// <summary>
    /// Действующее значение сигнала в точке с индексом ClosestPointIndex.
    /// </summary>
    public double Rms
    {
      get
      {
        var x = X;
        // Same lazy scheme as CursorXYValueY, but always taken from RmsPoints regardless of the
        // selected Y value type.
        if (mRmsChanged)
        {
          mRms = double.NaN;
          if (!double.IsNaN(x))
          {
            var points = ChartOne?.RmsPoints;
            if (points?.Length > 0 && ClosestPointIndex >= 0)
            {
              mRms = points[ClosestPointIndex].Y;
            }
          }
          mRmsChanged = false;
        }
        return mRms;
      }
    }

    /// <summary>
    /// Первая гармоника сигнала в точке с индексом ClosestPointIndex.
    /// </summary>
    public double A1
    {
      get
      {
        var x = X;
        if (mA1Changed)
        {
          // The complex text is cleared together with the number, so ComplexValueXY is empty
          // whenever no A1 reading exists.
          mA1 = double.NaN;
          mComplexValueXY = string.Empty;
          if (!double.IsNaN(x))
          {
            var points = ChartOne?.A1Points;
            if (points?.Length > 0 && ClosestPointIndex >= 0)
            {
              mA1 = points[ClosestPointIndex].Y;
              // ComplexValueXY has no getter logic of its own. It is refreshed only here, which is
              // why UpdateAllValues notifies "A1" before "ComplexValueXY".
              mComplexValueXY = ChartOne.ComplexValues[ClosestPointIndex].A1.ToString();
            }
          }
          mA1Changed = false;
        }
        return mA1;
      }
    }

    /// <summary>
    /// Мгновенное значение сигнала в точке с индексом ClosestPointIndex.
    /// </summary>
    public double CursorXYValueYDisplay
    {
      get
      {
        // GetMultipleUnit returns the value in the chosen multiple and rewrites the unit through
        // ref. The unit is discarded here, while CursorXYValueYUnit keeps it from the same
        // reading, so value and unit stay consistent.
        var unit = ChartOne.Unit;
        if (UseMultipleUnit && !string.IsNullOrWhiteSpace(unit))
        {
          return OscConstants.GetMultipleUnit(CursorXYValueY, ref unit);
        }
        return CursorXYValueY;
      }
    }

    /// <summary>
    /// Действующее значение сигнала в точке с индексом ClosestPointIndex.
    /// </summary>
    public double RmsDisplay
    {
      get
      {
        // Hidden RMS shows NaN instead of a stale number.
        if (!mShowRms)
        {
          return double.NaN;
        }
        var unit = ChartOne.Unit;
        if (UseMultipleUnit && !string.IsNullOrWhiteSpace(unit))
        {
          return OscConstants.GetMultipleUnit(Rms, ref unit);
        }
        return Rms;
      }
    }

    /// <summary>
    /// Первая гармоника сигнала на X.
    /// </summary>
    public double A1Display
    {
      get
      {
        // Hidden A1 shows NaN, matching A1Unit returning an empty string.
        if (!mShowA1)
        {
          return double.NaN;
        }
        var unit = ChartOne.Unit;
        if (UseMultipleUnit && !string.IsNullOrWhiteSpace(unit))
        {
          return OscConstants.GetMultipleUnit(A1, ref unit);
        }
        return A1;
      }
    }

    /// <summary>
    /// Единица мгновенного значения сигнала.
    /// </summary>
    public string CursorXYValueYUnit
    {
      get
      {
        var unit = ChartOne.Unit;
        if (UseMultipleUnit && !string.IsNullOrWhiteSpace(unit))
        {
          // Only the rewritten unit is kept. The scaled value is thrown away because
          // CursorXYValueYDisplay computes it separately.
          OscConstants.GetMultipleUnit(CursorXYValueY, ref unit);
        }
        return unit;
      }
    }

    /// <summary>
    /// Единица действующего значения сигнала.
    /// </summary>
    public string RmsUnit
    {
      get
      {
        // Starts empty, so a hidden RMS field shows no unit.
        var unit = string.Empty;
        if (mShowRms)
        {
          unit = ChartOne.Unit;
          if (UseMultipleUnit && !string.IsNullOrWhiteSpace(unit))
          {
            OscConstants.GetMultipleUnit(Rms, ref unit);
          }
        }
        return unit;
      }
    }

    /// <summary>
    /// Единица первой гармоники сигнала.
    /// </summary>
    public string A1Unit
    {
      get
      {
        var unit = string.Empty;
        // Starts empty for the same reason as RmsUnit.
        if (mShowA1)
        {
          unit = ChartOne.Unit;
          if (UseMultipleUnit && !string.IsNullOrWhiteSpace(unit))
          {
            OscConstants.GetMultipleUnit(A1, ref unit);
          }
        }
        return unit;
      }
    }

    /// <summary>
    /// Видимость элементов текстового поля аналогового графика - свойство для элемента отображения StackPanel.
    /// </summary>
    public bool AnalogTextVisible
    {
      // True only for analog signals. It also gates RmsVisible and A1Visible.
      get { return ChartOne.ChartType == ChartData.EChartType.Analog; }
    }

    /// <summary>
    /// Видимость элементов текстового поля дискретного графика - свойство для элемента отображения StackPanel.
    /// </summary>
    public bool DiscreteTextVisible
    {
      get { return ChartOne.ChartType == ChartData.EChartType.Discrete; }
    }

    /// <summary>
    /// Элемент, выводимый в списке полей отображения - свойство для элемента отображения ComboBox.
    /// </summary>
    public YValueTypes YValueType
    {
      get
      {
        return mYValueType;
      }
      set
      {
        if (mYValueType == value)
        {
          return;
        }
        mYValueType = value;
        // The points are swapped before the notification, so bindings reacting to YValueType
        // already see the new series and readings.
        SetYValueType();
        RaisePropertyChanged("YValueType");
      }
    }

    /// <summary>
    /// Цвет сигнала.
    /// </summary>
    public OxyColor SeriesColor
    {
      get { return mSeriesColor; }
      set
      {
        if (mSeriesColor == value)
        {
          return;
        }
        mSeriesColor = value;
        // Every line series of the model is recolored, including each step segment of discrete
        // bars. ChartData.DataColor keeps its earlier value.
        foreach (var series in Model.Series)
        {
          var lineSeries = series as LineSeries;
          if (lineSeries != null)
          {
            lineSeries.Color = mSeriesColor;
          }
        }
        Model.InvalidatePlot(false);
        RaisePropertyChanged("SeriesColor");
      }
    }

    /// <summary>
    /// Цвет сигнала на векторной диаграмме.
    /// </summary>
    public OxyColor VectorColor
    {
      get { return mVectorColor; }
      set
      {
        if (mVectorColor == value)
        {
          return;
        }
        // Only stored and announced. This class draws nothing with it.
        mVectorColor = value;
        RaisePropertyChanged("VectorColor");
      }
    }

    /// <summary>
    /// Цвет сигнала на частотной диаграмме.
    /// </summary>
    public OxyColor FrequencyColor
    {
      get { return mFrequencyColor; }
      set
      {
        if (mFrequencyColor == value)
        {
          return;
        }
        mFrequencyColor = value;
        RaisePropertyChanged("FrequencyColor");
      }
    }

    /// <summary>
    /// Цвет сигнала на годографе.
    /// </summary>
    public OxyColor ComplexColor
    {
      get { return mComplexColor; }
      set
      {
        if (mComplexColor == value)
        {
          return;
        }
        mComplexColor = value;
        RaisePropertyChanged("ComplexColor");
      }
    }

    /// <summary>
    /// Значения реальной и мнимой частей основной гармоники в точке с индексом ClosestPointIndex.
    /// </summary>
    public string ComplexValueXY
    {
      get
      {
        // Valid only after A1 has been read since the last reset.
        return mComplexValueXY;
      }
    }
    #endregion

    #endregion

    #region Методы

    /// <summary>
    /// Представление контекстного меню с маркером, указывающим на наличие дочерних элементов.
    /// </summary>
    private IEnumerable<ContextMenuItemModel> GetMenuItems()
    {
      // A new list is built on each MenuItems read. The capacity 14 is the largest possible count,
      // reached when the complex-plane item is included.
      var result = new List<ContextMenuItemModel>(14);
      result.Add(mMenuItemIsVisible);
      // Null entries sit between groups of items.
      result.Add(null);
      result.Add(mMenuItemDisplayOnVector);
      result.Add(mMenuItemDisplayOnFrequency);
      // The complex-plane item is offered only for calculated signals.
      if (ChartOne is CalculatedSignalData)
      {
        result.Add(mMenuItemDisplayOnComplex);
      }
      result.Add(null);
      result.Add(mMenuItemShowAll);
      result.Add(null);
      result.Add(mMenuItemColorPicker);
      result.Add(null);
      result.Add(mMenuItemSaveToCsv);
      result.Add(null);
      result.Add(mMenuItemAddHorizontalLine);
      result.Add(mMenuItemRemoveHorizontalLines);
      return result;
    }

    /// <summary>
    /// Задание признаков изменения значений.
    /// </summary>
    private void ResetValues()
    {
      // The getters clear each flag after recomputing, so one reset causes exactly one
      // recomputation per reading.
      mCursorXYValueYChanged = mRmsChanged = mA1Changed = true;
    }

    /// <summary>
    /// Обработчик события "Показать все".
    /// </summary>
    private void MMenuItemShowAll_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Setting IsChecked back to false below raises PropertyChanged again, and this guard makes
      // that nested call return at once.
      if (mShowAllInProcess)
      {
        return;
      }
      mShowAllInProcess = true;
      var sndr = sender as ContextMenuItemModel;
      if (sndr != null
        && "IsChecked".Equals(e.PropertyName)
        && sndr.IsChecked)
      {
        // Unchecked first so the item can be clicked again, then the parent reveals every chart.
        sndr.IsChecked = false;
        ParentFileViewModel?.ShowAllCharts();
      }
      mShowAllInProcess = false;
    }

    /// <summary>
    /// Обработчик события "Цвет...".
    /// </summary>
    private void MMenuItemColorPicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      var sndr = sender as ContextMenuItemModel;
      if (sndr == null || !"IsChecked".Equals(e.PropertyName) || !sndr.IsChecked)
      {
        return;
      }
      // Unchecked before the dialog opens, so a cancelled dialog still leaves the item ready for
      // the next click.
      sndr.IsChecked = false;
      OxyColor color;
      //если цвет не выбран, то ничего менять не будем
      if (!FileViewModel.ShowColorPickerDialog(out color, ParentFileViewModel.ParentWindow, false))
      {
        return;
      }
      // Going through the property recolors all series and redraws the plot.
      SeriesColor = color;
    }

    /// <summary>
    /// Обработчик события "Сохранить в файл CSV...".
    /// </summary>
    private void MMenuItemSaveToCsv_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      var sndr = sender as ContextMenuItemModel;
      if (sndr == null || !"IsChecked".Equals(e.PropertyName) || !sndr.IsChecked)
      {
        return;
      }
      sndr.IsChecked = false;
      if (ChartOne == null)
      {
        return;
      }
      // Only ChartOne's raw Points are written, with its title and unit, even when the strip shows
      // A1, RMS or several signals.
      var dlg = new SaveFileDialog {Filter = "CSV file (*.csv)|*.csv"};
      // SpecialFolder.Personal is the user's documents folder.
      dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      if (dlg.ShowDialog() == true)
      {
        CsvFileReporter.WriteCsvFile(dlg.FileName, ChartOne.Points, ChartOne.Title, ChartOne.Unit);
      }
    }

    /// <summary>
    /// Обработчик события "Добавить уставку".
    /// </summary>
    private void MMenuItemAddHorizontalLine_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      var sndr = sender as ContextMenuItemModel;
      if (sndr == null || !"IsChecked".Equals(e.PropertyName) || !sndr.IsChecked)
      {
        return;
      }
      sndr.IsChecked = false;
      if (ChartOne == null)
      {
        return;
      }

      var inputValueVm = new InputStringValueViewModel("Уставка - " + Channel, "Значение уставки:");
      var inputValueWnd = new InputStringValueWindow
      {
        DataContext = inputValueVm,
        Owner = ParentFileViewModel.ParentWindow
      };
      // A cancelled dialog or blank input does nothing. Text that neither the current nor the
      // invariant culture can parse is also dropped without a message.
      if (inputValueWnd.ShowDialog() == true && !string.IsNullOrWhiteSpace(inputValueVm.Value))
      {
        double val;
        if (double.TryParse(inputValueVm.Value, out val) || double.TryParse(inputValueVm.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
        {
          // AddHorizontalLine can still reject the value if it lies outside the visible Y range.
          AddHorizontalLine(val);
        }
      }
    }
    
    /// <summary>
    /// Обработчик события "Удалить уставки".
    /// </summary>
    private void MMenuItemRemoveHorizontalLines_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      var sndr = sender as ContextMenuItemModel;
      if (sndr == null || !"IsChecked".Equals(e.PropertyName) || !sndr.IsChecked)
      {
        return;
      }
      // Unchecked like the other action items, then every setpoint line is removed.
      sndr.IsChecked = false;
      RemoveHorizontalLines();
    }

    /// <summary>
    /// Обновить значения характеристик в привязках.
    /// </summary>
    private void UpdateAllValues()
    {
      // The flags are set before the notifications, so bindings that re-read on each notification
      // get recomputed values instead of cached ones.
      ResetValues();
      // The indices refer to positions in IGNORABLE_PROPERTIES: 1 to 9 are the cursor, RMS and A1
      // values with their display and unit forms, 34 is "X" and 35 "ComplexValueXY", which the
      // A1 reading above refreshes. Reordering that array changes what gets refreshed here.
      RaisePropertyChanged(IGNORABLE_PROPERTIES[1]);
      RaisePropertyChanged(IGNORABLE_PROPERTIES[2]);
      RaisePropertyChanged(IGNORABLE_PROPERTIES[3]);
      RaisePropertyChanged(IGNORABLE_PROPERTIES[4]);
      RaisePropertyChanged(IGNORABLE_PROPERTIES[5]);
      RaisePropertyChanged(IGNORABLE_PROPERTIES[6]);
      RaisePropertyChanged(IGNORABLE_PROPERTIES[7]);
      RaisePropertyChanged(IGNORABLE_PROPERTIES[8]);
      RaisePropertyChanged(IGNORABLE_PROPERTIES[9]);
      RaisePropertyChanged(IGNORABLE_PROPERTIES[34]);
      RaisePropertyChanged(IGNORABLE_PROPERTIES[35]);
    }

    /// <summary>
    /// Обработчик изменения сигнала.
    /// </summary>
    private void ParentFileViewModel_SignalChanged(object sender, SignalChangedEventArgs e)
    {
      // Other kinds of signal change leave the cached readings as they are.
      if (e.ChangeType != SignalChangeType.SignalConverted)
      {
        return;
      }
      UpdateAllValues();
    }

    /// <summary>
    /// Обработчик события PropertyChanged родительской модели.
    /// </summary>
    private void ParentModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only the parent's "OscillogramHeight" change is relayed under the same name, because this
      // class's OscillogramHeight reads the parent's height.
      if (!IGNORABLE_PROPERTIES[0].Equals(e.PropertyName))
      {
        return;
      }
      RaisePropertyChanged(IGNORABLE_PROPERTIES[0]);
    }

    /// <summary>
    /// Создание линейного графика.
    /// </summary>
    private void CreatePlotModel(bool useBarsForDiscrete, int chartIndex, int chartColorIndex, int chartStyleIndex)
    {
      // Without a signal no model is created and Model stays null.
      if (ChartOne == null)
      {
        return;
      }
      //Создание Модели для графика.
      Model = new SafePlotModel
      {
        //Задание свойств оси X.
        PlotMargins = new OxyThickness(0, double.NaN, double.NaN, double.NaN),
        Padding = new OxyThickness(0, 0, 5, 0),
        PlotAreaBorderThickness = new OxyThickness(1, 0, 0, 0),
        IsLegendVisible = false
      };
      //Задание цвета фона для графика и для области вывода графиков
      var backgroundColor = PlotBackgroundColor;
      // Default colors come from the current index, which is 0 (the system-color entry) unless it
      // was set earlier.
      var plotAreaBackgroundColor = PlotAreaBackgroundColor;
      if (chartIndex >= 0)
      {
        // Charts alternate between the first two entries: even indices get the system colors and
        // odd ones white. For example, chartIndex 5 gives index 1. Both the current and the
        // default index are set, so deselection returns to this stripe.
        _backgroundColorIndex = _backgroundColorIndexDefault = chartIndex % 2;
        backgroundColor = CHART_BACKGROUND_COLORS[_backgroundColorIndex].PlotBackgroundColor;
        plotAreaBackgroundColor = CHART_BACKGROUND_COLORS[_backgroundColorIndex].PlotAreaBackgroundColor;
      }
      Model.Background = backgroundColor;
      Model.PlotAreaBackground = plotAreaBackgroundColor;
      // The X axis is hidden and cannot be zoomed or panned by the user. Its range is set in code
      // by Model_Updated.
      var axisX = new LinearAxis
      {
        IsZoomEnabled = false,
        IsPanEnabled = false,
        MinimumPadding = 0.0,
        MaximumPadding = 0.0,
        TickStyle = TickStyle.None,
        Position = AxisPosition.Bottom,
        IsAxisVisible = false
      };
      // The X axis must be added first and the Y axis second: ModifyPlotModel, UpdateModel and
      // AddHorizontalLine address them as Axes[0] and Axes[1].
      Model.Axes.Add(axisX);
      //Задание свойств оси Y.
      var axisY = new LinearAxis
      {
        IsZoomEnabled = false,
        IsPanEnabled = false,
        MinimumPadding = ANALOG_PADDING,
        MaximumPadding = ANALOG_PADDING,
        TickStyle = TickStyle.None,
        ExtraGridlines = new[] { 0.0 },
        ExtraGridlineStyle = LineStyle.Solid,
        StringFormat = "",
      };
      // The paddings set on this axis are reused by ModifyPlotModel and UpdateModel when they
      // compute explicit Minimum and Maximum values.
      Model.Axes.Add(axisY);
      // Создание остальных компонент.
      ModifyPlotModel(useBarsForDiscrete, -1, chartColorIndex, chartStyleIndex);
    }

    /// <summary>
    /// Модификация линейного графика.
    /// </summary>
    public void ModifyPlotModel(bool useBarsForDiscrete, int chartIndex = -1, int chartColorIndex = -1, int chartStyleIndex = -1)
    {
      if (Model == null)
      {
        return;
      }
      //Задание цвета фона для графика и для области вывода графиков
      if (chartIndex >= 0)
      {
        // Same even/odd alternation as CreatePlotModel, but the stored indices are not changed, so
        // BackgroundColorIndex and selection are unaffected.
        var bcInd = chartIndex % 2;
        Model.Background = CHART_BACKGROUND_COLORS[bcInd].PlotBackgroundColor;
        Model.PlotAreaBackground = CHART_BACKGROUND_COLORS[bcInd].PlotAreaBackgroundColor;
      }
      // Without points the existing series and axis limits are left as they were.
      if (ChartOne?.Points == null)
      {
        return;
      }
      //Создание серий.
      Model.Series.Clear();
      // A strip with several signals gets palette colors even when no index is given, so its
      // signals differ from one another.
      if (chartColorIndex < 0 && mCharts.Length > 1)
      {
        chartColorIndex = 0;
      }
      //Задание свойств серии.
      var type = ChartOne.ChartType;
      var isDiscreteBar = false;
      // The Y range starts from ChartOne and is widened by every signal in the loop, ChartOne
      // included.
      var min = ChartOne.YMin;
      var max = ChartOne.YMax;
      foreach (var ch in mCharts)
      {
        // Создание серии для точек графика (аналогового сигнала и дискретного в режиме show steps).
        var series = new LineSeries { Title = ch.Title };
        // Color precedence per signal: a defined DataColor wins. Otherwise the palette color is
        // used when an index is given, then the phase color for analog signals, then dark blue. A
        // newly chosen color is stored in DataColor, so later rebuilds keep it.
        mSeriesColor = LINE_COLOR_DEFAULT; // Цвет кисти.
        if (chartColorIndex >= 0)
        {
          // The post-increment gives the next signal the next palette color, and the modulo wraps
          // around. For example, index 0 for two signals gives DefaultColors[0] and
          // DefaultColors[1].
          mSeriesColor = Model.DefaultColors[chartColorIndex++ % Model.DefaultColors.Count];
        }
        else if (ch.ChartType == ChartData.EChartType.Analog)
        {
          var phaseColor = OscConstants.PhaseNameToPhaseColor(_phaseName);
          if (phaseColor != OxyColors.Transparent)
          {
            mSeriesColor = phaseColor;
          }
        }
        if (ch.DataColor.IsUndefined())
        {
          ch.DataColor = mSeriesColor;
        }
        else
        {
          mSeriesColor = ch.DataColor;
        }
        series.Color = series.MarkerFill = mSeriesColor;
        // Bars are drawn only when bar mode is requested and the discrete signal has
        // DiscretePoints. Otherwise discrete signals are plotted as ordinary lines from Points.
        isDiscreteBar = (useBarsForDiscrete) && (ch.ChartType == ChartData.EChartType.Discrete)
          && (ch.DiscretePoints != null) && (ch.DiscretePoints.Length > 0);
        if (isDiscreteBar)
        {
          // Each interval between consecutive discrete points becomes its own two-point series.
          // Its height comes from the state at the interval's start: above 0.5 gives BAR_Y_ONE
          // with the thickness multiplied by DISCRETE_LINE_LEVEL_ONE_THICKNESS_COEFF, exactly 0.5
          // gives 0.085 with triple thickness, and anything else gives height 0 with default
          // thickness.
          var pointCount = ch.DiscretePoints.Length;
          // DataPoint is a struct, so AddRange copies the values and this array can be refilled
          // for every segment.
          var discreteStepPoint = new DataPoint[2];
          var dp = ch.DiscretePoints[0];
          var oldDp = dp;
          // The loop covers the intervals that start at points 0 to pointCount-3. The block after
          // it adds the last interval. For example, points at X 0, 1, 2 with states 0, 1, 0 give a
          // segment from 0 to 1 at height 0 and then one from 1 to 2 at height 0.17.
          for (var z = 1; z < pointCount - 1; z++)
          {
            double level = 0;
            if (oldDp.Y > 0.5)
            {
              // Each series is new, so the multiplication always starts from the default
              // LineSeries thickness.
              series.StrokeThickness *= DISCRETE_LINE_LEVEL_ONE_THICKNESS_COEFF;
              level = BAR_Y_ONE;
            }
            else if (oldDp.Y == 0.5)
            {
              series.StrokeThickness *= 3;
              level = 0.085;
            }
            discreteStepPoint[0] = new DataPoint(dp.X, level);
            dp = ch.DiscretePoints[z];
            discreteStepPoint[1] = new DataPoint(dp.X, level);
            series.Points.AddRange(discreteStepPoint);
            Model.Series.Add(series);
            // Later segments get the color but no title, so only the first segment carries the
            // signal's title.
            series = new LineSeries { Color = mSeriesColor };
            oldDp = dp;
          }
          // A signal with a single discrete point produces no series at all.
          if (pointCount > 1)
          {
            double level = 0;
            if (oldDp.Y > 0.5)
            {
              series.StrokeThickness *= DISCRETE_LINE_LEVEL_ONE_THICKNESS_COEFF;
              level = BAR_Y_ONE;
            }
            else if (oldDp.Y == 0.5)
            {
              series.StrokeThickness *= 3;
              level = 0.085;
            }
            discreteStepPoint[0] = new DataPoint(dp.X, level);
            dp = ch.DiscretePoints[pointCount - 1];
            discreteStepPoint[1] = new DataPoint(dp.X, level);
            series.Points.AddRange(discreteStepPoint);
            Model.Series.Add(series);
            if (Model.Series.Count < 2)
            {
              // Обязательное добавить пустую серию - тогда остаётся последний видимый сигнал.
              discreteStepPoint[0] = discreteStepPoint[1];
              // For example, a signal with exactly two discrete points yields one segment, so this
              // zero-length series, placed at the last point, is appended after it.
              var emptySeries = new LineSeries { Color = mSeriesColor };
              emptySeries.Points.AddRange(discreteStepPoint);
              Model.Series.Add(emptySeries);
            }
          }
        }
        else
        {
          if (chartStyleIndex >= 0)
          {
            // The style changes only after each full pass through the palette. For example, with
            // 12 palette colors, style indices 0 to 11 map to LineStyle value 0 and 12 to 23 to
            // value 1, wrapping after 10 values.
            series.LineStyle = (LineStyle)((chartStyleIndex / Model.DefaultColors.Count) % 10);
          }
          // LineStyle.None in the signal means no style has been chosen yet. The first build
          // stores the series style, and later builds reuse the stored one.
          if (ch.DataLineStyle == LineStyle.None)
          {
            ch.DataLineStyle = series.LineStyle;
          }
          else
          {
            series.LineStyle = ch.DataLineStyle;
          }
          series.Points.AddRange(ch.Points);
          Model.Series.Add(series);
        }
        if (ch.YMin < min)
        {
          min = ch.YMin;
        }
        if (ch.YMax > max)
        {
          max = ch.YMax;
        }
      }

      // Задание параметров оси Y.
      var deltaMaxMin = max - min;
      // Axes[1] is the Y axis because CreatePlotModel adds it second.
      var axisY = Model.Axes[1];
      // isDiscreteBar holds the value from the last signal in the loop, and type is ChartOne's
      // type.
      if (isDiscreteBar)
      {
        // The paddings act as absolute offsets here. With 0.05 padding the bar strip spans -0.35
        // to 1.05, which leaves room below the bars' zero line at -0.3.
        axisY.Minimum = DISCRETE_BAR_ZERO_LEVEL - axisY.MinimumPadding;
        axisY.Maximum = 1 + axisY.MaximumPadding;
      }
      else if (type == ChartData.EChartType.Discrete)
      {
        // Discrete step lines span -0.05 to 1.05.
        axisY.Minimum = 0 - axisY.MinimumPadding;
        axisY.Maximum = 1 + axisY.MaximumPadding;
      }
      else
      {
        // For analog signals the padding is a fraction of the span. For example, min -10 and max
        // 30 give a span of 40 and limits -12 and 32. Equal min and max give a zero span, so there
        // is no padding.
        axisY.Minimum = min - deltaMaxMin * axisY.MinimumPadding;
        axisY.Maximum = max + deltaMaxMin * axisY.MaximumPadding;
      }
    }

    /// <summary>
    /// Обработчик событий Updated корневого элемента модели отображения.
    /// </summary>
    private void Model_Updated(object sender, EventArgs e)
    {
      var pm = sender as PlotModel;
      // The handler waits for an update in which the first series already has data with a positive
      // MaxX.
      if (pm == null || pm.Axes.Count <= 0 || pm.Series.Count <= 0)
      {
        return;
      }
      var ls = pm.Series[0] as LineSeries;
      if (ls == null || ls.MaxX <= 0)
      {
        return;
      }

      // Unsubscribing first keeps the invalidation below from running this alignment again.
      pm.Updated -= Model_Updated;
      double xMin;
      double xMax;
      // The X range is taken from the parent's first chart, so every strip shows the same time
      // window. For the first chart itself, this is its own range.
      GetPlotMinMax(out xMin, out xMax);
      var ax = pm.Axes[0];
      // The axis blocks zooming, so it is enabled only around the call so the zoom done in code
      // takes effect.
      ax.IsZoomEnabled = true;
      ax.Zoom(xMin, xMax);
      ax.IsZoomEnabled = false;
      // Passing true makes OxyPlot refresh the series data along with the new axis range.
      pm.InvalidatePlot(true);
      // The parent repositions all cursors to match the newly aligned axis.
      ParentFileViewModel.MoveCursor(FileViewModel.CursorType.All);
    }

    /// <summary>
    /// Задание минимального и максимального значения для оси X всех графиков.
    /// </summary>
    private void GetPlotMinMax(out double xMin, out double xMax)
    {
      // Both limits stay 0 when the parent has no charts or its first chart has no model or axes.
      xMin = 0;
      xMax = 0;
      if (ParentFileViewModel.ChartViews.Count <= 0)
      {
        return;
      }
      var pm1 = ParentFileViewModel.ChartViews[0].Model;
      if (pm1 == null || pm1.Axes.Count <= 0)
      {
        return;
      }
      var ax = pm1.Axes[0];
      xMin = ax.ActualMinimum;
      xMax = ax.ActualMaximum;
    }

    /// <summary>
    /// Обновление модели графика.
    /// </summary>
    private void UpdateModel(DataPoint[] points = null, double pmin = double.NaN, double pmax = double.NaN)
    {
      // Without explicit points, the strip reverts to the raw samples and their stored range,
      // ignoring pmin and pmax.
      if (points == null)
      {
        points = ChartOne.Points;
        pmin = ChartOne.YMin;
        pmax = ChartOne.YMax;
      } 
      else if (double.IsNaN(pmin) || double.IsNaN(pmax))
      {
        // When points are given without a usable range, the range is found by scanning them. For
        // example, Y values 3, -1, 7 give -1 and 7.
        pmin = double.MaxValue;
        pmax = double.MinValue;
        foreach (var dp in points)
        {
          if (dp.Y < pmin)
          {
            pmin = dp.Y;
          }
          if (dp.Y > pmax)
          {
            pmax = dp.Y;
          }
        }
      }
      // Only the first series is replaced. Callers reach here only after checking that the model
      // has exactly one series.
      var ls = Model.Series[0] as LineSeries;
      ls.Points.Clear();
      ls.Points.AddRange(points);
      var diff = pmax - pmin;
      var axisY = Model.Axes[1];
      // Same fractional padding as analog strips in ModifyPlotModel.
      axisY.Minimum = pmin - diff * axisY.MinimumPadding;
      axisY.Maximum = pmax + diff * axisY.MaximumPadding;
      Model.InvalidatePlot(true);
      // The readings point into the arrays just replaced, so they are invalidated and
      // re-announced.
      UpdateAllValues();
    }

    /// <summary>
    /// Пересчитать точки сигнала.
    /// </summary>
    public void Recalculate()
    {
      var csd = ChartOne as CalculatedSignalData;
      // Only a single-series analog strip backed by a calculated signal can be recalculated.
      if (ChartOne.ChartType != ChartData.EChartType.Analog || csd == null || Model.Series.Count != 1)
      {
        return;
      }
      // The calculated signal rebuilds its points first. UpdateModel then reloads ChartOne.Points
      // and its range into the series.
      csd.SetPoints();
      UpdateModel();
    }
    
    /// <summary>
    /// Задать условие показа курсоров.
    /// </summary>
    public void SetCursorsVisibility(bool visible)
    {
      // Если курсор скрыт, то Model.Annotations.Count == 0.
      if (mSavedAnnotations != null)
      {
        // Hiding again while already hidden keeps the saved set.
        if(!visible)
        {
          return;
        }
        // Курсоры были скрыты.
        foreach (var ann in mSavedAnnotations)
        {
          Model.Annotations.Add(ann);
        }
        // Clearing the saved set marks the cursors as visible, so a second show call does nothing.
        mSavedAnnotations = null;
        Model.InvalidatePlot(false);
        return;
      }
      if (visible)
      {
        return;
      }
      // Every annotation is stored, including setpoint lines, so they are hidden and restored
      // together with the cursors.
      var cnt = Model.Annotations.Count;
      if (cnt <= 0)
      {
        return;
      }
      // Курсоры были видны.
      mSavedAnnotations = new LineAnnotation[cnt];
      // The whole set is copied before removal. Removing from the end avoids shifting the
      // remaining elements.
      for (var in0 = 0; in0 < cnt; in0++)
      {
        mSavedAnnotations[in0] = Model.Annotations[in0] as LineAnnotation;
      }
      while (Model.Annotations.Count > 0)
      {
        Model.Annotations.RemoveAt(Model.Annotations.Count - 1);
      }
      Model.InvalidatePlot(false);
    }

    /// <summary>
    /// Задание значения коэффициента трансформации.
    /// </summary>
    public void SetCoefficient(double coeff)
    {
      // Calculated signals, non-analog signals and multi-series strips are left untouched.
      if (ChartOne.ChartType != ChartData.EChartType.Analog || ChartOne is CalculatedSignalData
        || Model.Series.Count != 1)
      {
        return;
      }
      // The signal applies the coefficient. SetYValueType then reloads whichever series is
      // displayed so the plot shows the scaled data.
      ChartOne.SetCoefficient(coeff);
      SetYValueType();
      // The mark shows the number only when a real scaling applies. NaN and 1 both clear it.
      TransformationRatioMark = double.IsNaN(coeff) || coeff == 1 ? null : coeff.ToString();
    }

    /// <summary>
    /// Задание типа применяемых коэффициентов трансформации.
    /// </summary>
    public void SetCoefficient(TransformationCoefficients index = TransformationCoefficients.Current)
    {
      double coeff = double.NaN;
      // Current stands for the choice already stored, so callers can reapply it without knowing
      // it.
      if (index == TransformationCoefficients.Current)
      {
        index = TransformationRatioIndex;
      }
      // None has no case and keeps NaN. Primary yields the ratio only for a signal that provides
      // secondary values, and Secondary only for one that does not. For example, ProvidesSecondary
      // true with 6000 and 100 gives 60 for Primary and NaN for Secondary.
      switch (index)
      {
        // Используем первичные.
        case TransformationCoefficients.Primary:
          coeff = ChartOne.ProvidesSecondary ? TransformationRatio : double.NaN;
          break;
        // Используем вторичные.
        case TransformationCoefficients.Secondary:
          coeff = ChartOne.ProvidesSecondary ? double.NaN : TransformationRatio;
          break;
        // Используем коэффициент трансформации.
        case TransformationCoefficients.TransformationRatio:
          coeff = TransformationRatio;
          break;
      }
      // The inner overload may set a numeric mark, and the lines below always overwrite it.
      SetCoefficient(coeff);
      TransformationRatioIndex = index;
      // Only the explicit ratio mode shows TransformationRatioMarkString. Every other mode clears
      // the mark.
      if (index == TransformationCoefficients.TransformationRatio)
      {
        TransformationRatioMark = TransformationRatioMarkString;
      }
      else
      {
        TransformationRatioMark = null;
      }
    }

    /// <summary>
    /// Устанавливает величину значения y графика согласно его типу.
    /// </summary>
    private void SetYValueType()
    {
      // Switching the displayed value applies only to analog strips with one series, after the
      // model exists.
      if (ChartOne.ChartType != ChartData.EChartType.Analog || Model == null || Model.Series.Count != 1)
      {
        return;
      }
      // Instantaneous leaves points null, and UpdateModel then falls back to ChartOne.Points and
      // ChartOne's own range.
      DataPoint[] points = null;
      double yMin = ChartOne.YMin;
      double yMax = ChartOne.YMax;
      switch (mYValueType)
      {
        case YValueTypes.A1:
          points = ChartOne.A1Points;
          yMin = ChartOne.A1Min;
          yMax = ChartOne.A1Max;
          break;
        case YValueTypes.Rms:
          points = ChartOne.RmsPoints;
          yMin = ChartOne.RmsMin;
          yMax = ChartOne.RmsMax;
          break;
        case YValueTypes.Im:
          points = ChartOne.ImPoints;
          yMin = ChartOne.ImMin;
          yMax = ChartOne.ImMax;
          break;
      }
      // The chosen array and its stored range replace the series, so the Y axis fits the displayed
      // quantity, for example RmsMin to RmsMax in Rms mode.
      UpdateModel(points, yMin, yMax);
      UpdateAllValues();
    }

    /// <summary>
    /// Добавить уставку на аналоговый график.
    /// </summary>
    /// <param name="val">Y-координата уставки.</param>
    /// <returns>Количество уставок.</returns>
    public int AddHorizontalLine(double val)
    {
      // NaN, infinite values and models without a Y axis are ignored, and the current count is
      // still returned.
      if (!Double.IsNaN(val) && !Double.IsInfinity(val) && (Model.Axes.Count > 1))
      {
        var ax = Model.Axes[1] as LinearAxis;
        var min = ax.ActualMinimum;
        var max = ax.ActualMaximum;
        // The value must lie strictly inside the visible Y range. For example, with limits -12 and
        // 32, a setpoint of 40 or of exactly 32 is not added.
        if (val > min && val < max)
        {
          var line = new LineAnnotation
          {
            Type = LineAnnotationType.Horizontal,
            LineStyle = LineStyle.Solid,
            Color = CursorFactory.HorizontalColor,
            StrokeThickness = 1.1,
            Y = val
          };
          // Setpoints are also kept in their own list, so RemoveHorizontalLines deletes only them
          // and leaves cursor annotations in place.
          mHorizontalLines.Add(line);
          Model.Annotations.Add(line);
          Model.InvalidatePlot(false);
        }
      }
      return mHorizontalLines.Count;
    }

    /// <summary>
    /// Удалить уставки с аналоговогов графика.
    /// </summary>
    public void RemoveHorizontalLines()
    {
      // Lines are removed from the model and the list together, last first, until the list is
      // empty.
      while (mHorizontalLines.Count > 0)
      {
        Model.Annotations.Remove(mHorizontalLines[mHorizontalLines.Count - 1]);
        mHorizontalLines.RemoveAt(mHorizontalLines.Count - 1);
      }
      Model.InvalidatePlot(false);
    }

    #endregion

    #region Public const
    /// <summary>
    /// Заголовки свойств, при изменении значений которые графический интерфейс не обновляется.
    /// </summary>
    public static readonly string[] IGNORABLE_PROPERTIES = new[] 
    {
      "OscillogramHeight",
      "CursorXYValueY",
      "Rms",
      "A1",
      "CursorXYValueYDisplay",
      "RmsDisplay",
      "A1Display",
      "CursorXYValueYUnit",
      "RmsUnit",
      "A1Unit",
      "RmsVisible",
      "A1Visible",
      "YValueType",
      "IsSelected",
      "Channel",
      "CoeffPrimary",
      "CoeffPrimaryString",
      "CoeffSecondary",
      "CoeffSecondaryString",
      "TransformationRatio",
      "PhaseName",
      "SectionNumber",
      "Location",
      "TransformationRatioIndex",
      "TransformationRatioMark",
      "MenuItems",
      "SeriesColor",
      "VectorColor",
      "FrequencyColor",
      "ComplexColor",
      "BackgroundColorIndex",
      "PlotBackgroundColor",
      "PlotAreaBackgroundColor",
      "BackgroundBrush",
      "X",
      "ComplexValueXY"
    };
    #endregion

    /// <summary>
    /// Вид значения графика.
    /// </summary>
    public enum YValueTypes
    {
      /// <summary>
      /// Оригинальные данные
      /// </summary>
      Instantaneous,
      /// <summary>
      /// Основная гармоника.
      /// </summary>
      A1,
      /// <summary>
      /// Действующее значение сигнала.
      /// </summary>
      Rms,
      /// <summary>
      /// Сигнал дельта-фи или круг потери устойчивости.
      /// </summary>
      Im,
    }
  }
}
