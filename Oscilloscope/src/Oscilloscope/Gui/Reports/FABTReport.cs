/*
 * Analyses a recording of two bus sections for an FABT operation and writes the findings as a
 * report document. ReportFABT is the only entry point. It collects the needed channels for each
 * section into a ReportSignals holder and derives missing quantities into a CalculateSignals
 * holder. It then finds the operation, fault and switching moments and lays out text, two vector
 * diagrams, two value tables and waveform plots. The detection helpers all write into one shared
 * CalculateSignals object and must run in the order ReportFABT uses, because later steps read the
 * section, index and time that earlier ones set. The EmergencySignal dictionary records which
 * under-voltage or angle discretes operated, for both the report text and the table highlighting
 * in CreateTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Oscilloscope.Common;
using Oscilloscope.Data;
using Oscilloscope.Data.CalculatedSignals;
using Oscilloscope.Data.ComtradeFileFormat;
using OxyPlot;
using OxyPlot.Reporting;

using ReportingHelper;
using SelbeNex.ViewModels;

namespace Oscilloscope.Gui.Reports
{
    /// <summary>
    /// Формирование отчета по срабатыванию БАВР
    /// </summary>
    class FABTReport
    {
        /// <summary>
        /// Объект ViewModel осциллограммы
        /// </summary>
        private FileViewModel mFileViewModel;

        /// <summary>
        /// Данные осциллограммы
        /// </summary>
        private FileDataModel mFileData;

        /// <summary>
        /// Надписи приложения
        /// </summary>
        private ApplicationTextViewModel mAppText;

        /// <summary>
        /// Осциллограмма напряжения для расчётов
        /// </summary>
        private ChartViewModel mChartReference;

        /// <summary>
        /// Данные осциллограммы напряжения для расчётов
        /// </summary>
        private ChartData mChartDataReference;

        /// <summary>
        /// Кол-во точки в одном периоде
        /// </summary>
        private int mCountPointPeriod;

        /// <summary>
        /// Кол-во точек в осциллограмме
        /// </summary>
        private int mPointCount;

        /// <summary>
        /// Кол-во секций шин
        /// </summary>
        private const int mBusCount = 2;

        /// <summary>
        /// Сформировать отчёт
        /// </summary>
        /// <param name="appText">Надписи приложения</param>
        /// <param name="fileViewModel">Объект ViewModel осциллограммы</param>
        public void ReportFABT(ApplicationTextViewModel appText, FileViewModel fileViewModel)
        {
            // The wait cursor is cleared in two places: at the end of the method on success, and
            // inside the catch block on failure. The finally block only restores the chart
            // coefficients and never touches the cursor.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                // These instance fields are read by every helper and Calculate method below, so
                // they must be set before FindReportSignals runs. They are fields rather than
                // parameters, so they keep their values after this call returns.
                mFileViewModel = fileViewModel;
                mFileData = mFileViewModel.FileData;
                mAppText = appText;

                // Bound of the derivation loop. The ReportSignals and CalculateSignals arrays are
                // sized by the same constant, so index 0 always means section number "1" and index
                // 1 means section "2", matching the (bus + 1).ToString() tests in the search
                // methods.
                int busCount = mBusCount;

                // The recording's file name without directory or extension becomes the report
                // title and the first paragraph of text.
                string filename = System.IO.Path.GetFileNameWithoutExtension(mFileData.FilePath);

                // create a new report which will contain different content items.
                var reportStyle = new OxyPlot.Reporting.ReportStyle("Calibri Light", "Calibri", "Calibri")
                {
                    TableCaptionFormatString = "{1}",
                    FigureTextFormatString = "{1}",
                };

                // создаём стиль для текста параграфа, для выделения ячеек с сигналом - причиной срабатывания БАВР
                var highlightStyle = new ParagraphStyle
                {
                    BasedOn = reportStyle.TableTextStyle,
                    TextColor = OxyColors.DarkOrange,
                    Bold = true,
                    StyleId = "HighlightText",
                    StyleName = "Highlight text",
                };
                // CreateTable tags rows of operated signals with the string "HighlightText", which
                // must stay equal to the StyleId given here for the orange bold text to be tied to
                // those rows.
                reportStyle.CustomStyles = new[] { highlightStyle };


                // Content items are added in call order, so the header and the recording details
                // below always come first, whether or not the analysis runs.
                var report = new Report
                {
                    // Метаинформация
                    Title = filename
                };
                report.AddHeader(1, "Анализ срабатывания БАВР");
                report.AddParagraph("Осциллограмма: " + filename);
                report.AddParagraph("Станция: " + mFileData.StationName);
                report.AddParagraph("Номер регистратора: " + mFileData.RecDevId);
                // The "/" in the pattern is the current culture's date separator. FFFFFF prints up
                // to six fractional digits and drops trailing zeros, so half a second shows as .5
                // rather than .500000.
                report.AddParagraph(string.Format("Начало записи: {0}", mFileData.StartTime.ToString("dd/MM/yyyy HH:mm:ss.FFFFFF")));
                report.AddParagraph(string.Format("Момент запуска: {0}", mFileData.TriggerPointTime.ToString("dd/MM/yyyy HH:mm:ss.FFFFFF")));

                // The analysis runs only when the cursor sets a start index. Otherwise, and also
                // when required channels are missing, the document holds just the header
                // paragraphs and a line saying why.
                if (mFileViewModel.IndexStartTimeOscilloscope >= 0)
                {
                    /*
                     * ищем сигналы для расчётов
                     */
                    if (!mFileViewModel.TransformationRatioChecked)
                        mFileViewModel.SetChartCoeff(ChartViewModel.TransformationCoefficients.Primary);

                    // Every slot in the new holder starts null. FindReportSignals fills the slots
                    // for both sections, and the condition below decides from those nulls whether
                    // the analysis can run at all.
                    var reportSignals = new ReportSignals();
                    FindReportSignals(reportSignals);

                    // Required for both sections: phase A and C currents, an FABT operation
                    // discrete, and either all three phase voltages or the AB and BC line pair.
                    // Phase B current, CA voltage, zero-sequence voltage, PDR discretes and
                    // adaptive thresholds are optional and are handled by null checks further on.
                    if ((reportSignals.Ia[0] != null && reportSignals.Ic[0] != null) &&
                        (reportSignals.Ia[1] != null && reportSignals.Ic[1] != null) &&
                        ((reportSignals.Ua[0] != null &&
                          reportSignals.Ub[0] != null &&
                          reportSignals.Uc[0] != null) ||
                          (reportSignals.Uab[0] != null && reportSignals.Ubc[0] != null)) &&
                        ((reportSignals.Ua[1] != null &&
                          reportSignals.Ub[1] != null &&
                          reportSignals.Uc[1] != null) ||
                          (reportSignals.Uab[1] != null && reportSignals.Ubc[1] != null)) &&
                        (reportSignals.OperationFABT[0] != null &&
                        reportSignals.OperationFABT[1] != null))
                    {
                        // Holds the derived charts and every detected moment. Its time and index
                        // fields start at 0, and the detection steps and the report text treat 0
                        // as "not found".
                        var calculateSignals = new CalculateSignals();

                        // Section index 0's phase A voltage is the phase reference when it was
                        // recorded, otherwise its AB line voltage. The required-signal check
                        // guarantees that one of the two exists. Every calculated chart takes its
                        // arms and frequency from this chart, and table angles are measured
                        // against it.
                        mChartReference = reportSignals.Ua[0] ?? reportSignals.Uab[0];
                        mChartDataReference = mChartReference.ChartOne;
                        // Point counts come from the reference chart. The detection loops run up
                        // to mPointCount and use it to index other charts as well.
                        mCountPointPeriod = mChartDataReference.CountPointPeriod;
                        mPointCount = mChartDataReference.ComplexValues.Length;

                        /*
                         * Расчёт вспомогательных сигналов
                         */
                        for (int i = 0; i < busCount; i++)
                        {
                            // Phase B current is calculated first in each pass. The PDR
                            // calculations for the same section read reportSignals.Ib or, when
                            // that is null, this calculated chart, so it must exist before they
                            // run.
                            if (reportSignals.Ib[i] == null)
                                calculateSignals.Ib[i] = CalculateIb(reportSignals, i);

                            // Line voltages and phase PDR are calculated only from three phase
                            // voltages. With only the AB/BC pair, U1 and Uca = −(Uab + Ubc) are
                            // derived, and calculated Uab/Ubc stay null.
                            if (reportSignals.Ua[i] != null &&
                                reportSignals.Ub[i] != null &&
                                reportSignals.Uc[i] != null)
                            {
                                // Line voltages are calculated here even when recorded ones exist.
                                // Readers prefer the recorded chart through the reportSignals.X ??
                                // calculateSignals.X pattern, so the calculated charts only fill
                                // gaps.
                                calculateSignals.U1[i] = CalculatePositiveSequenceVoltage(reportSignals, i);
                                calculateSignals.Uab[i] = CalculateLineVoltage(reportSignals, i, ElectricPhase.PhaseAB);
                                calculateSignals.Ubc[i] = CalculateLineVoltage(reportSignals, i, ElectricPhase.PhaseBC);
                                calculateSignals.Uca[i] = CalculateLineVoltage(reportSignals, i, ElectricPhase.PhaseCA);

                                // Phase PDR is calculated when all three phase PDR discretes
                                // exist. Otherwise positive-sequence PDR is calculated. Both also
                                // read the other section's phase voltages; without them no PDR.
                                if (reportSignals.Ua[1 - i] == null || reportSignals.Ub[1 - i] == null || reportSignals.Uc[1 - i] == null)
                                    continue;
                                // The three per-phase PDR discretes only choose between the two
                                // PDR formulas here; the discrete charts themselves are not passed
                                // to the calculation. CreateTable repeats the same three-discrete
                                // test, so its rows match what was calculated.
                                if (reportSignals.PDRA[i] != null &&
                                    reportSignals.PDRB[i] != null &&
                                    reportSignals.PDRC[i] != null)
                                {
                                    calculateSignals.PDRA[i] = CalculatePhasePDR(reportSignals, calculateSignals, i, ElectricPhase.PhaseA);
                                    calculateSignals.PDRB[i] = CalculatePhasePDR(reportSignals, calculateSignals, i, ElectricPhase.PhaseB);
                                    calculateSignals.PDRC[i] = CalculatePhasePDR(reportSignals, calculateSignals, i, ElectricPhase.PhaseC);
                                }
                                else
                                    calculateSignals.PDR1[i] = CalculatePositiveSequencePDR(reportSignals, calculateSignals, i);
                            }
                            else if (reportSignals.Uab[i] != null &&
                                     reportSignals.Ubc[i] != null)
                            {
                                // With only the AB and BC pair, the positive sequence is taken
                                // from the line voltages alone and no PDR chart is made, so the
                                // analog PDR rows in CreateTable for this section show empty
                                // values.
                                calculateSignals.U1[i] = CalculatePositiveSequenceVoltageByLine(reportSignals, i);
                                calculateSignals.Uca[i] = CalculateLineVoltageByLine(reportSignals, i);
                            }
                        }

                        /*
                         * формируем таблицу значений
                         */
                        var itemsTableFields = new List<ItemsTableField> {
                            new ItemsTableField("№", nameof(ItemTable.Number), null, Alignment.Center) { Width = 10 },
                            new ItemsTableField("Наименование сигнала", nameof(ItemTable.Name), null, Alignment.Center) { Width = 300 },
                            new ItemsTableField("Первичное значение", nameof(ItemTable.PrimaryValueDisplay), null, Alignment.Center) { Width = 60 },
                            new ItemsTableField("Вторичное значение", nameof(ItemTable.SecondaryValueDisplay), null, Alignment.Center) { Width = 60 },
                            new ItemsTableField("Ктр", nameof(ItemTable.TransformationRatioDisplay), null, Alignment.Center) { Width = 35 },
                            new ItemsTableField("Угол", nameof(ItemTable.AngleDisplay), null, Alignment.Center) { Width = 40 },
                        };

                        // ItemsTableField binds columns by property name through nameof, so the
                        // binding follows renames of ItemTable properties. The vector model in the
                        // using block is disposed after both diagrams are added. Each AddPlot call
                        // receives vectorChartModel.Model, and ChartModels is replaced between the
                        // pre-fault and the operation-point diagram.
                        using (VectorChartViewModel vectorChartModel = new VectorChartViewModel { IsLegendListViewVisible = false, VectorLabelsVisible = true })
                        {
                            // собираем сигналы напряжений прямой последовательности
                            var chartListSections = new List<ToolChartViewModel.ChartListSection>(1);
                            // These defaults apply when FindEmergencySection finds no sample above
                            // 0.5 on either operation discrete. Section index 1 is taken as
                            // faulted, the cursor index as the operation point, and the time is
                            // read from the index-0 operation discrete at that index.
                            // HealthySection keeps its default 0, so the pair stays consistent.
                            calculateSignals.EmergencySection = 1;
                            calculateSignals.operationPointIndex = mFileViewModel.IndexStartTimeOscilloscope;
                            calculateSignals.operationFABTTime = reportSignals.OperationFABT[0].ChartOne.ComplexValues[mFileViewModel.IndexStartTimeOscilloscope].Point.X;
                            // The order matters. FindEmergencySection sets EmergencySection,
                            // HealthySection, operationPointIndex and operationFABTTime, and both
                            // fault detectors read these to choose their section and to drop
                            // zero-sequence crossings that come after the operation.
                            FindEmergencySection(reportSignals, calculateSignals);
                            DetectEmergencyTimeByZeroVoltage(reportSignals, calculateSignals);
                            // The line-voltage detector always runs, even when the zero-sequence
                            // one succeeded. Its result is used for the pre-fault point only when
                            // emergencyPointIndexPerUn is 0, and in the timing text only when the
                            // zero-sequence fault or switching time is missing.
                            DetectEmergencyTimeByLineVoltage(reportSignals, calculateSignals);
                            // This is the duration of one period: the time of the second sample
                            // (the sample step, if the recording starts at zero) times the points
                            // per period. For example, 0.25 ms × 80 points gives 20 ms.
                            calculateSignals.beforeEmergencyTime = mChartDataReference.ComplexValues[1].Point.X * mCountPointPeriod;
                            // The default pre-fault point is one period in, at index
                            // mCountPointPeriod, which matches the time just computed above.
                            calculateSignals.beforeEmergencyPointIndex = mCountPointPeriod;

                            // A pre-fault point five periods before the fault is used only when
                            // the fault lies more than six periods in, so the point never falls
                            // within the first period. Example at 20 ms and 80 points per period:
                            // a fault at 150 ms (index 600) gives 150 − 100 = 50 > 20, so the
                            // index becomes 600 − 400 = 200. A fault at 110 ms gives 10, and the
                            // default stays.
                            if (calculateSignals.emergencyPointIndexPerUn != 0)
                            {
                                if (calculateSignals.emergencyTimePerUn - 5 * calculateSignals.beforeEmergencyTime > calculateSignals.beforeEmergencyTime)
                                    calculateSignals.beforeEmergencyPointIndex = calculateSignals.emergencyPointIndexPerUn - 5 * mCountPointPeriod;
                            }
                            else
                            {
                                // When neither detector found a fault, emergencyTimePerUlin is 0.
                                // The test 0 − 5T > T then fails and the default one-period point
                                // stays.
                                if (calculateSignals.emergencyTimePerUlin - 5 * calculateSignals.beforeEmergencyTime > calculateSignals.beforeEmergencyTime)
                                    calculateSignals.beforeEmergencyPointIndex = calculateSignals.emergencyPointIndexPerUlin - 5 * mCountPointPeriod;
                            }
                            // The time is re-read from the chosen sample, so the paragraph,
                            // diagram and table refer to one real sample. The paragraph prints it
                            // with three decimals as milliseconds from the start, and
                            // operationFABTTime, also in milliseconds, is added to StartTime.
                            calculateSignals.beforeEmergencyTime = mChartDataReference.ComplexValues[calculateSignals.beforeEmergencyPointIndex].Point.X;

                            // Switching detection runs only after operationPointIndex is final,
                            // because both detectors scan forward from it. Both look at the
                            // healthy section, the one that did not fault.
                            DetectSwitchingTimeByZeroVoltage(reportSignals, calculateSignals);
                            // The current detector also runs every time. Its result, already moved
                            // back one period, is used in the text only when the zero-sequence
                            // fault or switching time is 0.
                            DetectSwitchingTimeByCurrent(reportSignals, calculateSignals);

                            // This operation-point angle is what FindEmergencySignal stores as the
                            // Fi value, so it must be computed before that call and not after the
                            // overwrite below.
                            calculateSignals.angleUStraightBetween = OscMath.Rad2Deg(OscMath.CalcVectorAngle(calculateSignals.U1[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].A1, calculateSignals.U1[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].A1, true));

                            // Fills the EmergencySignal field for the faulted section's discretes
                            // that equal 1 at the operation point, and returns their channel names
                            // joined by commas. It returns an empty builder if none operated.
                            StringBuilder emergencySignalDescription = FindEmergencySignal(reportSignals, calculateSignals, EmergencySignal);

                            // angleUStraightBetween is now overwritten with the angle at the
                            // pre-fault point, which CreateTable puts in its last row. The
                            // operation-point angle survives only in EmergencySignal["Fi"] until
                            // it is recomputed for the second table.
                            calculateSignals.angleUStraightBetween = OscMath.Rad2Deg(OscMath.CalcVectorAngle(calculateSignals.U1[0].ChartOne.ComplexValues[calculateSignals.beforeEmergencyPointIndex].A1, calculateSignals.U1[1].ChartOne.ComplexValues[calculateSignals.beforeEmergencyPointIndex].A1, true));

                            /*
                             * До аварии
                             */
                            report.AddParagraph(string.Format("Срабатывание БАВР произошло в {0}. При этом в доаварийном режиме ({1:F3} мс от начала осциллограммы) были следующие параметры:",
                                    mFileData.StartTime.AddMilliseconds(calculateSignals.operationFABTTime).ToString("dd/MM/yyyy HH:mm:ss.FFFFFF"),
                                    calculateSignals.beforeEmergencyTime));

                            // Every row is evaluated at beforeEmergencyPointIndex. The returned
                            // list is kept and later serves as the template for the
                            // operation-point table.
                            var itemsTableRows = CreateTable(reportSignals, calculateSignals);

                            // These two properties select the sample the vector diagram shows.
                            // Each ChartListSection is also given the same index and the reference
                            // chart, so the vectors are drawn relative to it.
                            vectorChartModel.PointIndexUseForFABT = calculateSignals.beforeEmergencyPointIndex;
                            vectorChartModel.XUseForFABT = calculateSignals.beforeEmergencyTime;
                            // Only the two positive-sequence voltages are drawn, one vector per
                            // section. U1 is set for both sections by the derivation loop.
                            var charts = new List<ChartViewModel>(2);
                            charts.Add(calculateSignals.U1[0]);
                            charts.Add(calculateSignals.U1[1]);
                            chartListSections.Clear();
                            chartListSections.Add(new ToolChartViewModel.ChartListSection(charts, calculateSignals.beforeEmergencyPointIndex, mChartReference));
                            vectorChartModel.ChartModels = chartListSections;

                            // Vector diagrams are square at 800 × 800. The waveform plots at the
                            // end use 800 × 200.
                            report.AddPlot(vectorChartModel.Model,
                                    "Векторная диаграмма напряжений прямой последовательности до аварии",
                                    800, 800);
                            report.AddItemsTable("", itemsTableRows, itemsTableFields);
                            // Rows whose names end in an asterisk are exactly those with
                            // ChartReference set, so their angles are relative to the reference
                            // chart. The note text from mAppText follows each of the two tables.
                            report.AddParagraph(mAppText.AngleNoteText);

                            report.AddParagraph("");

                            /*
                             * В момент аварии
                             */

                            report.AddHeader(2, string.Format("Описание срабатывания"));

                            // When no discrete operated, the description is empty and the quotes
                            // in this sentence stay empty. The bullet list below then states that
                            // no specific signal was found.
                            report.AddParagraph(string.Format("Пуск БАВР произошел по \"{0}\". При этом значение сигналов в момент аварии составляло:", emergencySignalDescription.ToString()));

                            // hasSignal records whether any bullet was written. The "Uall" key is
                            // not among the keys checked here.
                            bool hasSignal = false;
                            if (EmergencySignal["Uab"].isOperate)
                            {
                                hasSignal = true;
                                // The primary value is printed with the kilo unit text because
                                // FindEmergencySignal divided the magnitude by 1000. A NaN value
                                // prints a "not found" text instead of a number.
                                report.AddParagraph(string.Format("- Первичное значение UАВ = {0} {1}",
                                    !double.IsNaN(EmergencySignal["Uab"].PrimaryValue) ? EmergencySignal["Uab"].PrimaryValue.ToString("F2") : "не найден",
                                    mAppText.VoltKiloUnitText));
                                // The secondary value is the magnitude divided by the chart's
                                // TransformationRatio. For example, 6300 / 60 prints as 105.0 with
                                // F1.
                                report.AddParagraph(string.Format("- Вторичное значение UАВ = {0} {1}",
                                    !double.IsNaN(EmergencySignal["Uab"].SecondaryValue) ? EmergencySignal["Uab"].SecondaryValue.ToString("F1") : "не найден",
                                    mAppText.VoltUnitText));
                            }
                            if (EmergencySignal["Ubc"].isOperate)
                            {
                                hasSignal = true;
                                report.AddParagraph(string.Format("- Первичное значение UВС = {0} {1}",
                                    !double.IsNaN(EmergencySignal["Ubc"].PrimaryValue) ? EmergencySignal["Ubc"].PrimaryValue.ToString("F2") : "не найден",
                                    mAppText.VoltKiloUnitText));
                                report.AddParagraph(string.Format("- Вторичное значение UВС = {0} {1}",
                                    !double.IsNaN(EmergencySignal["Ubc"].SecondaryValue) ? EmergencySignal["Ubc"].SecondaryValue.ToString("F1") : "не найден",
                                    mAppText.VoltUnitText));
                            }
                            if (EmergencySignal["Uca"].isOperate)
                            {
                                hasSignal = true;
                                report.AddParagraph(string.Format("- Первичное значение UСА = {0} {1}",
                                    !double.IsNaN(EmergencySignal["Uca"].PrimaryValue) ? EmergencySignal["Uca"].PrimaryValue.ToString("F2") : "не найден",
                                    mAppText.VoltKiloUnitText));
                                report.AddParagraph(string.Format("- Вторичное значение UСА = {0} {1}",
                                    !double.IsNaN(EmergencySignal["Uca"].SecondaryValue) ? EmergencySignal["Uca"].SecondaryValue.ToString("F2") : "не найден",
                                    mAppText.VoltUnitText));
                            }
                            // The Fi primary value is the angle between the two sections'
                            // positive-sequence voltages at the operation point. It was stored
                            // before angleUStraightBetween was overwritten with the pre-fault
                            // angle.
                            if (EmergencySignal["Fi"].isOperate)
                            {
                                hasSignal = true;
                                report.AddParagraph(string.Format("- Угол между U1 1СШ и U1 2СШ = {0:F1} {1}",
                                    EmergencySignal["Fi"].PrimaryValue,
                                    mAppText.DegreeUnitText));
                            }
                            // The "Uall" discrete adds its channel name to the description but
                            // gets no bullet. With only that discrete operated, the list still
                            // reports that no specific signal was found.
                            if (!hasSignal)
                            {
                                report.AddParagraph(string.Format("- Конкретный сигнал не выявлен"));
                            }
                            
                            // When IsProVersion is true, measured times are reported. Otherwise
                            // the report prints a line of underscores in place of the
                            // fault-to-operation time and the breaker time held by the view
                            // model's CircuitBreakingTime.
                            if (mFileViewModel.IsProVersion)
                            {
                                // Zero-sequence timing is used only when both its fault moment and
                                // its switching moment are nonzero. Zero is the "not found" marker
                                // for every time in CalculateSignals.
                                if (calculateSignals.emergencyTimePerUn != 0 && calculateSignals.switchingTimePerUn != 0)
                                {
                                    report.AddParagraph(string.Format("Время начала аварии и момента переключения определено по всплеску 3U0."));

                                    report.AddParagraph(string.Format("{0}: {1:F3} {2}.",
                                        mAppText.EmergencyTimeStartText,
                                        calculateSignals.emergencyTimePerUn,
                                        mAppText.MillisecondUnitText));

                                    // Times are in milliseconds. For example, operation at 215 ms
                                    // with a fault at 150 ms gives a reaction of 65.000 ms.
                                    report.AddParagraph(string.Format("{0}: {1:F3} {2}.",
                                        mAppText.FabtReactionTimeText,
                                        calculateSignals.operationFABTTime - calculateSignals.emergencyTimePerUn,
                                        mAppText.MillisecondUnitText));

                                    // The full time runs from the fault to the detected switching.
                                    // For example, switching at 290 ms and a fault at 150 ms give
                                    // 140.000 ms.
                                    report.AddParagraph(string.Format("{0}: {1:F3} {2}.",
                                        mAppText.FabtFullTimeText,
                                        calculateSignals.switchingTimePerUn - calculateSignals.emergencyTimePerUn,
                                        mAppText.MillisecondUnitText));
                                }
                                else
                                {
                                    // In the fallback, this explanatory line is always printed
                                    // before the outcome of the two detectors below.
                                    report.AddParagraph(string.Format("Время начала аварии определяется по скорости падения линейного напряжения, а момента переключения по броску тока."));
                                    // Four outcomes are possible. When both are found, the three
                                    // times are printed. When only the switching point is found,
                                    // only the fault point is found, or neither is found, one
                                    // message names what is missing.
                                    if (calculateSignals.emergencyTimePerUlin != 0 && calculateSignals.switchingTimePerI != 0)
                                    {
                                        report.AddParagraph(string.Format("{0}: {1:F3} {2}.",
                                            mAppText.EmergencyTimeStartText,
                                            calculateSignals.emergencyTimePerUlin,
                                            mAppText.MillisecondUnitText));

                                        report.AddParagraph(string.Format("{0}: {1:F3} {2}.",
                                        mAppText.FabtReactionTimeText,
                                        calculateSignals.operationFABTTime - calculateSignals.emergencyTimePerUlin,
                                        mAppText.MillisecondUnitText));

                                        // switchingTimePerI was already moved back one period by
                                        // DetectSwitchingTimeByCurrent, so this full time includes
                                        // that shift.
                                        report.AddParagraph(string.Format("{0}: {1:F3} {2}.",
                                            mAppText.FabtFullTimeText,
                                            calculateSignals.switchingTimePerI - calculateSignals.emergencyTimePerUlin,
                                            mAppText.MillisecondUnitText));
                                    }
                                    else if (calculateSignals.switchingTimePerI != 0)
                                    {
                                        report.AddParagraph(string.Format("Точка начала аварии не найдена"));
                                    }
                                    else if (calculateSignals.emergencyTimePerUlin != 0)
                                    {
                                        report.AddParagraph(string.Format("Точка переключения не найдена"));
                                    }
                                    else
                                    {
                                        report.AddParagraph(string.Format("Точки начала аварии и переключения не найдены"));
                                    }
                                }
                            }
                            else
                            {
                                report.AddParagraph(string.Format("Время от начала аварии до момента срабатывания БАВР составило: _____________ {0}.",
                                    "мс"));
                                report.AddParagraph(string.Format("Время от подачи команды до включения СВ составило: {0:F3} {1}.",
                                    mFileViewModel.CircuitBreakingTime.TurnOnTime_SV,
                                    "мс"));
                            }

                            /*
                              * Момент срабатывания
                              */
                            report.AddParagraph(string.Format(""));

                            // Every adaptive setting below is read as the raw Y sample of its
                            // chart at the operation point, not as an A1 magnitude, and is printed
                            // with two decimals.
                            report.AddHeader(2, string.Format("Адаптивные уставки на момент срабатывания"));

                            // isPresent stays false only when no complete pair of threshold charts
                            // was found. In that case the section ends with a "not used" message.
                            bool isPresent = false;

                            

                            // Both sections' charts are needed. A threshold recorded for only one
                            // section is left out of the report.
                            if ((reportSignals.AdaptiveAngleThreshold[0] != null) &&
                                (reportSignals.AdaptiveAngleThreshold[1] != null))
                            {
                                isPresent = true;
                                report.AddHeader(3, string.Format("Пуск по углу:"));
                                report.AddParagraph(string.Format("- Уставка срабатывания 1СШ = {0} {1}",
                                    reportSignals.AdaptiveAngleThreshold[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                    mAppText.DegreeUnitText));
                                report.AddParagraph(string.Format("- Уставка срабатывания 2СШ = {0} {1}",
                                    reportSignals.AdaptiveAngleThreshold[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                    mAppText.DegreeUnitText));
                            }

                            // The outer test repeats the six alternatives handled inside, so the
                            // PDR heading is printed only when at least one group will be listed.
                            // It must stay in step with the inner conditions.
                            if (((reportSignals.AdaptivePDRThreshold_FiMaxSensitivity[0] != null) &&
                                (reportSignals.AdaptivePDRThreshold_FiMaxSensitivity[1] != null)) ||
                                ((reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_A[0] != null) &&
                                (reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_A[1] != null) &&
                                (reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_B[0] != null) &&
                                (reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_B[1] != null) &&
                                (reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_C[0] != null) &&
                                (reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_C[1] != null)) ||
                                ((reportSignals.AdaptivePDRThreshold_Alpha[0] != null) &&
                                (reportSignals.AdaptivePDRThreshold_Alpha[1] != null)) ||
                                ((reportSignals.AdaptivePDRThreshold_Alpha_A[0] != null) &&
                                (reportSignals.AdaptivePDRThreshold_Alpha_A[1] != null) &&
                                (reportSignals.AdaptivePDRThreshold_Alpha_B[0] != null) &&
                                (reportSignals.AdaptivePDRThreshold_Alpha_B[1] != null) &&
                                (reportSignals.AdaptivePDRThreshold_Alpha_C[0] != null) &&
                                (reportSignals.AdaptivePDRThreshold_Alpha_C[1] != null)) ||
                                ((reportSignals.AdaptivePDRThreshold_Current[0] != null) &&
                                (reportSignals.AdaptivePDRThreshold_Current[1] != null)) ||
                                ((reportSignals.AdaptivePDRThreshold_Current_A[0] != null) &&
                                (reportSignals.AdaptivePDRThreshold_Current_A[1] != null) &&
                                (reportSignals.AdaptivePDRThreshold_Current_B[0] != null) &&
                                (reportSignals.AdaptivePDRThreshold_Current_B[1] != null) &&
                                (reportSignals.AdaptivePDRThreshold_Current_C[0] != null) &&
                                (reportSignals.AdaptivePDRThreshold_Current_C[1] != null)))
                            {
                                isPresent = true;
                                report.AddHeader(3, string.Format("РНМ:"));

                                // For each threshold kind, the combined chart pair is preferred.
                                // The per-phase set is listed only when the combined pair is
                                // incomplete, and all six per-phase charts (A, B, C for both
                                // sections) must exist.
                                if ((reportSignals.AdaptivePDRThreshold_FiMaxSensitivity[0] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_FiMaxSensitivity[1] != null))
                                {
                                    report.AddHeader(4, string.Format("Адаптивный угол максимальной чувствительности:"));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 1СШ = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_FiMaxSensitivity[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 2СШ = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_FiMaxSensitivity[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                }
                                else if ((reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_A[0] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_A[1] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_B[0] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_B[1] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_C[0] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_C[1] != null))
                                {
                                    report.AddHeader(4, string.Format("Адаптивный угол максимальной чувствительности:"));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 1СШ фаза A = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_A[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 1СШ фаза B = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_B[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 1СШ фаза C = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_C[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 2СШ фаза A = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_A[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 2СШ фаза B = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_B[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 2СШ фаза C = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_C[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                }

                                if ((reportSignals.AdaptivePDRThreshold_Alpha[0] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_Alpha[1] != null))
                                {
                                    report.AddHeader(4, string.Format("Адаптивный угол α:"));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 1СШ = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Alpha[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 2СШ = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Alpha[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                }
                                else if ((reportSignals.AdaptivePDRThreshold_Alpha_A[0] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_Alpha_A[1] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_Alpha_B[0] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_Alpha_B[1] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_Alpha_C[0] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_Alpha_C[1] != null))
                                {
                                    report.AddHeader(4, string.Format("Адаптивный угол α:"));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 1СШ фаза A = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Alpha_A[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 1СШ фаза B = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Alpha_B[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 1СШ фаза C = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Alpha_C[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 2СШ фаза A = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Alpha_A[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 2СШ фаза B = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Alpha_B[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 2СШ фаза C = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Alpha_C[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.DegreeUnitText));
                                }

                                // Current thresholds are printed with the ampere unit text and a
                                // footnote about primary and secondary values. The angle
                                // thresholds above use the degree unit text.
                                if ((reportSignals.AdaptivePDRThreshold_Current[0] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_Current[1] != null))
                                {
                                    report.AddHeader(4, string.Format("Адаптивная уставка по току*:"));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 1СШ = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Current[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.AmpereUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 2СШ = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Current[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.AmpereUnitText));
                                    report.AddParagraph("");
                                    report.AddParagraph(string.Format("* Уставка отображается в тех величинах (перв. / вторич.), которые выбраны в программе на момент создания отчёта"));
                                }
                                else if ((reportSignals.AdaptivePDRThreshold_Current_A[0] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_Current_A[1] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_Current_B[0] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_Current_B[1] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_Current_C[0] != null) &&
                                    (reportSignals.AdaptivePDRThreshold_Current_C[1] != null))
                                {
                                    report.AddHeader(4, string.Format("Адаптивная уставка по току*:"));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 1СШ фаза A = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Current_A[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.AmpereUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 1СШ фаза B = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Current_B[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.AmpereUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 1СШ фаза C = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Current_C[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.AmpereUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 2СШ фаза A = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Current_A[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.AmpereUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 2СШ фаза B = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Current_B[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.AmpereUnitText));
                                    report.AddParagraph(string.Format("- Уставка срабатывания 2СШ фаза C = {0} {1}",
                                        reportSignals.AdaptivePDRThreshold_Current_C[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y.ToString("F2"),
                                        mAppText.AmpereUnitText));
                                    report.AddParagraph("");
                                    report.AddParagraph(string.Format("* Уставка отображается в тех величинах (перв. / вторич.), которые выбраны в программе на данный момент."));
                                }
                            }

                            // Printed only when none of the four groups (angle threshold and the
                            // three PDR threshold kinds) had both sections present.
                            if (!isPresent)
                            {
                                report.AddParagraph(string.Format("Адаптивные уставки не использовались."));
                            }

                            // The same vector model is reused for the operation-point diagram. The
                            // index and time switch to the operation point, and ChartModels gets a
                            // new section list.
                            vectorChartModel.PointIndexUseForFABT = calculateSignals.operationPointIndex;
                            vectorChartModel.XUseForFABT = calculateSignals.operationFABTTime;
                            chartListSections.Clear();
                            charts = new List<ChartViewModel>(2);
                            charts.Add(calculateSignals.U1[0]);
                            charts.Add(calculateSignals.U1[1]);
                            chartListSections.Add(new ToolChartViewModel.ChartListSection(charts, calculateSignals.operationPointIndex, mChartReference));
                            vectorChartModel.ChartModels = chartListSections;

                            report.AddPlot(vectorChartModel.Model,
                                    "Векторная диаграмма напряжений прямой последовательности в момент срабатывания БАВР",
                                    800, 800);

                            // operationPointIndex comes either from the cursor index checked at
                            // the top or from FindEmergencySection's loop. The second table, the
                            // cursor move and the waveform plots are all inside this test.
                            if (calculateSignals.operationPointIndex >= 0)
                            {
                                // The angle at the operation point is computed again. It is the
                                // same value stored for Fi, and it goes into the copied table's
                                // last row.
                                calculateSignals.angleUStraightBetween = OscMath.Rad2Deg(OscMath.CalcVectorAngle(calculateSignals.U1[0].ChartOne.ComplexValues[calculateSignals.operationPointIndex].A1, calculateSignals.U1[1].ChartOne.ComplexValues[calculateSignals.operationPointIndex].A1, true));

                                // Each row is copied with the ItemTable copy constructor, which
                                // re-reads charted rows at the operation point. The copies keep
                                // the highlight style ids of the pre-fault table.
                                var newItemsTableRows = new List<ItemsTableRow>(itemsTableRows.Count);
                                foreach (var itemsTableRow in itemsTableRows)
                                {
                                    newItemsTableRows.Add(new ItemsTableRow(new ItemTable(itemsTableRow.Data as ItemTable, calculateSignals.operationPointIndex), itemsTableRow.RowStyleId));
                                }
                                (newItemsTableRows[newItemsTableRows.Count - 1].Data as ItemTable).Angle = calculateSignals.angleUStraightBetween;

                                report.AddItemsTable("Значения сигналов при этом:", newItemsTableRows, itemsTableFields);
                                report.AddParagraph(mAppText.AngleNoteText);

                                report.AddParagraph("");
                                report.AddParagraph("Далее приводятся осциллограммы сигналов в первичных значениях. Визир установлен в момент срабатывания БАВР");
                                // The XY cursor is moved to the operation time before the loop.
                                // The cursor Y, RMS and A1 texts in each plot caption are read
                                // from the chart views after this move.
                                mFileViewModel.MoveCursor(FileViewModel.CursorType.XY, calculateSignals.operationFABTTime);
                                // Every chart view of the recording is tested, not only those
                                // found for the analysis. Analog voltage and current channels and
                                // the four threshold-related function types are plotted in
                                // ChartViews order.
                                foreach (ChartViewModel chartView in mFileViewModel.ChartViews)
                                {
                                    if ((chartView.ChartOne.ChartType == ChartData.EChartType.Analog && chartView.ChartOne.UnitType == UnitType.Voltage) ||
                                        (chartView.ChartOne.ChartType == ChartData.EChartType.Analog && chartView.ChartOne.UnitType == UnitType.Current) ||
                                        (chartView.SignalFunctionType == SignalFunctionType.AdaptiveThreshold) ||
                                        (chartView.SignalFunctionType == SignalFunctionType.FimaxSensitivity) ||
                                        (chartView.SignalFunctionType == SignalFunctionType.Alpha) ||
                                        (chartView.SignalFunctionType == SignalFunctionType.I_Treduce))
                                    {
                                        report.AddPlot(chartView.Model, 
                                            string.Format("{0}, Визир 1 Y: {1:F3} {2}, СКЗ: {3:F3} {4}, A1: {5:F3} {6}",
                                            chartView.Channel, chartView.CursorXYValueYDisplay, chartView.CursorXYValueYUnit, chartView.RmsDisplay, chartView.RmsUnit, chartView.A1Display, chartView.A1Unit),
                                            800, 200);
                                    }
                                }
                            }
                        }

                    }
                    else
                        report.AddParagraph("Анализ не выполнен: не найдены токи фаз A и C, напряжения или срабатывание БАВР обеих секций шин.");
                }
                else
                    report.AddParagraph("Анализ не выполнен: не найден момент пуска осциллографа.");

                // The document is created even when the analysis was skipped, so it then holds
                // only the header paragraphs and the reason. It is written beside the record.
                WordDocumentReporter.CreateReport(report, reportStyle, true, System.IO.Path.ChangeExtension(mFileData.FilePath, null), "Анализ срабатывания БАВР");
            }
            catch (Exception ex)
            {
                // The document is created only by the last statement of the try block, so an
                // earlier exception skips it. The finally block still runs before this return.
                Mouse.OverrideCursor = null;
                MessageBox.Show("Ошибка! " + ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally
            {
                // The values shown before primary was forced come back on every path (after the
                // plots are rendered), as the unchecked ratio box sets them.
                if (mFileViewModel?.IndexStartTimeOscilloscope >= 0 && !mFileViewModel.TransformationRatioChecked)
                    mFileViewModel.SetChartCoeff(ChartViewModel.TransformationCoefficients.None);
            }

            // Reached only when the try block completed normally. The catch path clears the cursor
            // itself.
            Mouse.OverrideCursor = null;

        }

        /// <summary>
        /// Создаём таблицу со значениями сигналов
        /// </summary>
        /// <param name="reportSignals">Собранные сигналы для отчёта</param>
        /// <param name="calculateSignals">Рассчитанные сигналы для отчёта</param>
        /// <returns></returns>
        private List<ItemsTableRow> CreateTable(ReportSignals reportSignals, CalculateSignals calculateSignals)
        {
            // The capacity is only a hint. The table has 19 rows when neither section has all
            // three per-phase PDR discretes, 27 when both do, and 23 when one does: 13 or 9 rows
            // per section plus the angle row.
            var itemsTableRows = new List<ItemsTableRow>(25);
            string resultStyleId;

            ItemTable itemTable;
            // Number is incremented before each row, so rows are numbered from 1 without gaps
            // whichever PDR branch runs.
            int Number = 0;

            /*
             * Создаём таблицу значений до аварии
             */
            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = "Напряжение «AB» первой секции шин, {0}*",
                Chart = reportSignals.Uab[0] ?? calculateSignals.Uab[0],
                ChartReference = mChartReference,
                Unit = mAppText.VoltUnitText,
            };
            // SetPointIndex must follow the initializer because it reads Chart, ChartReference and
            // IsSignalAnalog. It fills the value, ratio and angle at the pre-fault point, or
            // leaves them NaN when the chart is null.
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            // Only the faulted section's line-voltage rows can be highlighted, and only for lines
            // whose EmergencySignal entry operated. A null style id adds no custom style to the
            // row.
            resultStyleId
                = calculateSignals.EmergencySection == 0 && EmergencySignal["Uab"].isOperate ?
                                            "HighlightText" :
                                            null;
            itemsTableRows.Add(new ItemsTableRow(itemTable, resultStyleId));

            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = "Напряжение «BC» первой секции шин, {0}*",
                Chart = reportSignals.Ubc[0] ?? calculateSignals.Ubc[0],
                ChartReference = mChartReference,
                Unit = mAppText.VoltUnitText,
            };
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            resultStyleId
                = calculateSignals.EmergencySection == 0 && EmergencySignal["Ubc"].isOperate ?
                                            "HighlightText" :
                                            null;
            itemsTableRows.Add(new ItemsTableRow(itemTable, resultStyleId));

            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = "Напряжение «CA» первой секции шин, {0}*",
                Chart = reportSignals.Uca[0] ?? calculateSignals.Uca[0],
                ChartReference = mChartReference,
                Unit = mAppText.VoltUnitText,
            };
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            resultStyleId
                = calculateSignals.EmergencySection == 0 && EmergencySignal["Uca"].isOperate ?
                                            "HighlightText" :
                                            null;
            itemsTableRows.Add(new ItemsTableRow(itemTable, resultStyleId));

            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = "Напряжение прямой последовательности первой секции шин, {0}*",
                Chart = calculateSignals.U1[0],
                ChartReference = mChartReference,
                Unit = mAppText.VoltUnitText,
            };
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            // The positive-sequence row is never highlighted, because no EmergencySignal key
            // refers to it.
            itemsTableRows.Add(new ItemsTableRow(itemTable));

            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = "Значение тока фазы «A» первой секции шин, {0}*",
                Chart = reportSignals.Ia[0],
                ChartReference = mChartReference,
                Unit = mAppText.AmpereUnitText,
            };
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            itemsTableRows.Add(new ItemsTableRow(itemTable));

            // The row name tells whether phase B current was recorded or calculated, and the chart
            // follows the same choice.
            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = reportSignals.Ib[0] != null ? "Значение тока фазы «B» первой секции шин, {0}*" : "Значение расчётного тока фазы «B» первой секции шин, {0}*",
                Chart = reportSignals.Ib[0] ?? calculateSignals.Ib[0],
                ChartReference = mChartReference,
                Unit = mAppText.AmpereUnitText,
            };
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            itemsTableRows.Add(new ItemsTableRow(itemTable));

            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = "Значение тока фазы «C» первой секции шин, {0}*",
                Chart = reportSignals.Ic[0],
                ChartReference = mChartReference,
                Unit = mAppText.AmpereUnitText,
            };
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            itemsTableRows.Add(new ItemsTableRow(itemTable));

            // This is the same three-discrete test ReportFABT used. When it passes, the analog PDR
            // charts exist unless a section lacked phase voltages; in that case those rows show
            // empty values.
            if (reportSignals.PDRA[0] != null &&
                reportSignals.PDRB[0] != null &&
                reportSignals.PDRC[0] != null)
            {

                // Analog PDR rows have no ChartReference, so their angle is the chart's own A1
                // phase, and their names carry no asterisk.
                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ фазы «A» первой секции шин как аналогового сигнала, {0}",
                    Chart = calculateSignals.PDRA[0],
                    Unit = mAppText.AmpereUnitText,
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));

                // Discrete rows show the raw sample Y at the point with F0, so a 0/1 signal prints
                // as 0 or 1. The name has no {0}, so the empty Unit leaves it unchanged. Ratio,
                // secondary and angle stay NaN and print empty.
                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ фазы «A» первой секции шин как дискретного сигнала, 0/1",
                    Chart = reportSignals.PDRA[0],
                    PrimaryValueFormatString = "F0",
                    IsSignalAnalog = false,
                    Unit = "",
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));

                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ фазы «B» первой секции шин как аналогового сигнала, {0}",
                    Chart = calculateSignals.PDRB[0],
                    Unit = mAppText.AmpereUnitText,
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));

                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ фазы «B» первой секции шин как дискретного сигнала, 0/1",
                    Chart = reportSignals.PDRB[0],
                    PrimaryValueFormatString = "F0",
                    IsSignalAnalog = false,
                    Unit = "",
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));

                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ фазы «C» первой секции шин как аналогового сигнала, {0}",
                    Chart = calculateSignals.PDRC[0],
                    Unit = mAppText.AmpereUnitText,
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));

                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ фазы «C» первой секции шин как дискретного сигнала, 0/1",
                    Chart = reportSignals.PDRC[0],
                    PrimaryValueFormatString = "F0",
                    IsSignalAnalog = false,
                    Unit = "",
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));
            }
            else
            {
                // Without the full per-phase set, one positive-sequence pair of rows is shown. The
                // discrete chart is null when no unphased PDR discrete was found, and its value
                // then stays empty.
                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ прямой последовательности первой секции шин как аналогового сигнала, {0}",
                    Chart = calculateSignals.PDR1[0],
                    Unit = mAppText.AmpereUnitText,
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));

                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ прямой последовательности первой секции шин как дискретного сигнала, 0/1",
                    Chart = reportSignals.PDR1[0],
                    PrimaryValueFormatString = "F0",
                    IsSignalAnalog = false,
                    Unit = "",
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));
            }

            /*
             * Значение 2 секции
             */
            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = "Напряжение «AB» второй секции шин, {0}*",
                Chart = reportSignals.Uab[1] ?? calculateSignals.Uab[1],
                ChartReference = mChartReference,
                Unit = mAppText.VoltUnitText,
            };
            // The second section's rows mirror the first, using index 1 in every array and
            // EmergencySection == 1 for highlighting.
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            resultStyleId
                = calculateSignals.EmergencySection == 1 && EmergencySignal["Uab"].isOperate ?
                                            "HighlightText" :
                                            null;
            itemsTableRows.Add(new ItemsTableRow(itemTable, resultStyleId));

            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = "Напряжение «BC» второй секции шин, {0}*",
                Chart = reportSignals.Ubc[1] ?? calculateSignals.Ubc[1],
                ChartReference = mChartReference,
                Unit = mAppText.VoltUnitText,
            };
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            resultStyleId
                = calculateSignals.EmergencySection == 1 && EmergencySignal["Ubc"].isOperate ?
                                            "HighlightText" :
                                            null;
            itemsTableRows.Add(new ItemsTableRow(itemTable, resultStyleId));

            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = "Напряжение «CA» второй секции шин, {0}*",
                Chart = reportSignals.Uca[1] ?? calculateSignals.Uca[1],
                ChartReference = mChartReference,
                Unit = mAppText.VoltUnitText,
            };
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            resultStyleId
                = calculateSignals.EmergencySection == 1 && EmergencySignal["Uca"].isOperate ?
                                            "HighlightText" :
                                            null;
            itemsTableRows.Add(new ItemsTableRow(itemTable, resultStyleId));

            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = "Напряжение прямой последовательности второй секции шин, {0}*",
                Chart = calculateSignals.U1[1],
                ChartReference = mChartReference,
                Unit = mAppText.VoltUnitText,
            };
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            itemsTableRows.Add(new ItemsTableRow(itemTable));

            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = "Значение тока фазы «A» второй секции шин, {0}*",
                Chart = reportSignals.Ia[1],
                ChartReference = mChartReference,
                Unit = mAppText.AmpereUnitText,
            };
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            itemsTableRows.Add(new ItemsTableRow(itemTable));

            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = reportSignals.Ib[1] != null ? "Значение тока фазы «B» второй секции шин, {0}*" : "Значение расчётного тока фазы «B» второй секции шин, {0}*",
                Chart = reportSignals.Ib[1] ?? calculateSignals.Ib[1],
                ChartReference = mChartReference,
                Unit = mAppText.AmpereUnitText,
            };
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            itemsTableRows.Add(new ItemsTableRow(itemTable));

            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = "Значение тока фазы «C» второй секции шин, {0}*",
                Chart = reportSignals.Ic[1],
                ChartReference = mChartReference,
                Unit = mAppText.AmpereUnitText,
            };
            itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
            itemsTableRows.Add(new ItemsTableRow(itemTable));

            if (reportSignals.PDRA[1] != null &&
                reportSignals.PDRB[1] != null &&
                reportSignals.PDRC[1] != null)
            {
                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ фазы «A» второй секции шин как аналогового сигнала, {0}",
                    Chart = calculateSignals.PDRA[1],
                    Unit = mAppText.AmpereUnitText,
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));

                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ фазы «A» второй секции шин как дискретного сигнала, 0/1",
                    Chart = reportSignals.PDRA[1],
                    PrimaryValueFormatString = "F0",
                    IsSignalAnalog = false,
                    Unit = "",
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));

                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ фазы «B» второй секции шин как аналогового сигнала, {0}",
                    Chart = calculateSignals.PDRB[1],
                    Unit = mAppText.AmpereUnitText,
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));

                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ фазы «B» второй секции шин как дискретного сигнала, 0/1",
                    Chart = reportSignals.PDRB[1],
                    IsSignalAnalog = false,
                    PrimaryValueFormatString = "F0",
                    Unit = "",
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));

                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ фазы «C» второй секции шин как аналогового сигнала, {0}",
                    Chart = calculateSignals.PDRC[1],
                    Unit = mAppText.AmpereUnitText,
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));

                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ фазы «C» второй секции шин как дискретного сигнала, 0/1",
                    Chart = reportSignals.PDRC[1],
                    IsSignalAnalog = false,
                    PrimaryValueFormatString = "F0",
                    Unit = "",
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));
            }
            else
            {
                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ прямой последовательности второй секции шин как аналогового сигнала, {0}",
                    Chart = calculateSignals.PDR1[1],
                    Unit = mAppText.AmpereUnitText,
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));

                itemTable = new ItemTable
                {
                    Number = ++Number,
                    Name = "Значение РНМ прямой последовательности второй секции шин как дискретного сигнала, 0/1",
                    Chart = reportSignals.PDR1[1],
                    IsSignalAnalog = false,
                    PrimaryValueFormatString = "F0",
                    Unit = "",
                };
                itemTable.SetPointIndex(calculateSignals.beforeEmergencyPointIndex);
                itemsTableRows.Add(new ItemsTableRow(itemTable));
            }

            // The last row carries only the angle between the two positive-sequence voltages. It
            // has no chart, so the copy constructor's SetPointIndex returns early and ReportFABT
            // sets Angle directly on the copy. NaN primary, secondary and ratio print as empty
            // cells.
            itemTable = new ItemTable
            {
                Number = ++Number,
                Name = "Угол между напряжениями прямой последовательности первой и второй секций шин, {0}",
                PrimaryValue = double.NaN,
                SecondaryValue = double.NaN,
                TransformationRatio = double.NaN,
                Angle = calculateSignals.angleUStraightBetween,
                Unit = mAppText.DegreeUnitText,
            };
            // Highlighted whenever the faulted section's angle discrete operated, in both tables,
            // since the copies keep their style ids.
            resultStyleId
                = EmergencySignal["Fi"].isOperate ?
                                            "HighlightText" :
                                            null;
            itemsTableRows.Add(new ItemsTableRow(itemTable, resultStyleId));


            return itemsTableRows;
        }

        /// <summary>
        /// Определение времени переключения пуском по току несрабатывавшего фидера
        /// </summary>
        /// <param name="reportSignals">Собранные сигналы для отчёта</param>
        /// <param name="calculateSignals">Рассчитанные сигналы для отчёта</param>
        private void DetectSwitchingTimeByCurrent(ReportSignals reportSignals, CalculateSignals calculateSignals)
        {
            // Uses the section that did not fault. After ReportFABT's defaults and
            // FindEmergencySection, HealthySection is always the other index from
            // EmergencySection.
            int healthySection = calculateSignals.HealthySection;

            ChartData chartDataIAHealthySection = reportSignals.Ia[healthySection].ChartOne;
            // Phase B falls back to the calculated current created in ReportFABT's derivation
            // loop.
            ChartData chartDataIBHealthySection = (reportSignals.Ib[healthySection] ?? calculateSignals.Ib[healthySection]).ChartOne;
            ChartData chartDataICHealthySection = reportSignals.Ic[healthySection].ChartOne;

            // Scans forward from the operation point for the first sample where any phase's A1
            // magnitude exceeds 99 % of that phase's A1Max; the test is written as ×100 > 99× to
            // avoid a division. Example: A1Max 500 triggers above 495. If no sample qualifies,
            // switchingTimePerI stays 0.
            for (int i = calculateSignals.operationPointIndex; i < mPointCount; i++)
            {
                if (chartDataIAHealthySection.ComplexValues[i].A1.Magnitude * 100 > 99 * chartDataIAHealthySection.A1Max ||
                    chartDataIBHealthySection.ComplexValues[i].A1.Magnitude * 100 > 99 * chartDataIBHealthySection.A1Max ||
                    chartDataICHealthySection.ComplexValues[i].A1.Magnitude * 100 > 99 * chartDataICHealthySection.A1Max)
                {
                    // Time and index are both moved back one period. The time uses 1000/Frequency ms
                    // and the index uses mCountPointPeriod, so the two agree only when points per
                    // period × sample step equals one period. At 50 Hz the shift is 20 ms.
                    calculateSignals.switchingTimePerI = chartDataIAHealthySection.ComplexValues[i].Point.X - 1000.0 / mChartReference.ChartOne.Frequency;
                    calculateSignals.switchingPointIndexPerI = i - mCountPointPeriod;
                    break;
                }
            }
        }

        /// <summary>
        /// Определить время переключения по прохождению 0
        /// </summary>
        /// <param name="reportSignals">Собранные сигналы для отчёта</param>
        /// <param name="calculateSignals">Рассчитанные сигналы для отчёта</param>
        private void DetectSwitchingTimeByZeroVoltage(ReportSignals reportSignals, CalculateSignals calculateSignals)
        {
            // Picks the zero-sequence voltage of the section that did not fault. Without that
            // chart, the switching fields keep their 0 "not found" value.
            ChartViewModel zeroSignal = reportSignals.Un[calculateSignals.EmergencySection != 0 ? 0 : 1];

            if (zeroSignal != null)
            {
                /* Определяем  применим ли к сигналу перехда в 0 */
                double U0PerISZ = zeroSignal.ChartOne.ComplexValues[mCountPointPeriod].A1.Magnitude;
                // The peak is the larger absolute extreme of the instantaneous samples. The early
                // level above is the A1 magnitude at index mCountPointPeriod, one period in.
                double maxU0PerIsz = Math.Abs(zeroSignal.ChartOne.YMax) > Math.Abs(zeroSignal.ChartOne.YMin) ? zeroSignal.ChartOne.YMax : Math.Abs(zeroSignal.ChartOne.YMin);
                // The detector applies only when the peak divided by √2 is more than twice the
                // early level. Example: early level 5 and peak 40 give 28.3 > 10, so the scan
                // runs. A peak of 12 gives 8.5, which is not above 10, so both fields are set to
                // 0.
                if (maxU0PerIsz / OscMath.SQRT2 > 2 * U0PerISZ)
                {
                    DataPoint[] dataPoints = zeroSignal.ChartOne.Points;
                    // Scans from the operation point for the first instantaneous sample beyond 90
                    // % of the peak. With a peak of 40, that is the first |Y| above 36.
                    for (int i = calculateSignals.operationPointIndex; i < dataPoints.Length; i++)
                    {
                        if (Math.Abs(dataPoints[i].Y) > 0.9 * maxU0PerIsz)
                        {
                            calculateSignals.switchingTimePerUn = dataPoints[i].X;
                            calculateSignals.switchingPointIndexPerUn = i;
                            break;
                        }
                    }

                    // A time before the operation, including the 0 left when no sample qualified,
                    // is stored as 0 together with its index.
                    if (calculateSignals.switchingTimePerUn < calculateSignals.operationFABTTime)
                    {
                        calculateSignals.switchingTimePerUn = 0;
                        calculateSignals.switchingPointIndexPerUn = 0;
                    }
                }
                else
                {
                    calculateSignals.switchingTimePerUn = 0;
                    calculateSignals.switchingPointIndexPerUn = 0;
                }
            }
        }

        /// <summary>
        /// Определить время возникновения аварии по скорости протекания линейных напряжений
        /// </summary>
        /// <param name="reportSignals">Собранные сигналы для отчёта</param>
        /// <param name="calculateSignals">Рассчитанные сигналы для отчёта</param>
        private void DetectEmergencyTimeByLineVoltage(ReportSignals reportSignals, CalculateSignals calculateSignals)
        {
            // The faulted section's line voltages are examined, so this depends on
            // FindEmergencySection having run first.
            int emergencySection = calculateSignals.EmergencySection;
            // Recorded line voltages are preferred over calculated ones. At least one must exist
            // for the faulted section. With only the AB/BC pair recorded, CA is the calculated one.
            ChartData chartDataVAB = (reportSignals.Uab[emergencySection] ?? calculateSignals.Uab[emergencySection]).ChartOne;
            ChartData chartDataVBC = (reportSignals.Ubc[emergencySection] ?? calculateSignals.Ubc[emergencySection]).ChartOne;
            ChartData chartDataVCA = (reportSignals.Uca[emergencySection] ?? calculateSignals.Uca[emergencySection]).ChartOne;

            // Normalising by the largest A1Max of the three line voltages puts all three rates on
            // one scale, so one threshold serves all three.
            double lineVoltageA1Max = Math.Max(chartDataVAB.A1Max, Math.Max(chartDataVBC.A1Max, chartDataVCA.A1Max));

            double v;
            double u;
            double w;
            // The loop starts one period plus one sample in, so each difference compares two
            // samples at or after index mCountPointPeriod.
            for (int i = mCountPointPeriod + 1; i < mPointCount; i++)
            {
                // Each rate is the change in A1 magnitude between consecutive samples, divided by
                // the largest A1Max and then by the X of sample 1, which is one sample step when
                // the recording starts at zero. The AB chart's step serves all three lines.
                v = (chartDataVAB.ComplexValues[i].A1.Magnitude - chartDataVAB.ComplexValues[i - 1].A1.Magnitude) / lineVoltageA1Max / (chartDataVAB.ComplexValues[1].Point.X);
                u = (chartDataVBC.ComplexValues[i].A1.Magnitude - chartDataVBC.ComplexValues[i - 1].A1.Magnitude) / lineVoltageA1Max / (chartDataVAB.ComplexValues[1].Point.X);
                w = (chartDataVCA.ComplexValues[i].A1.Magnitude - chartDataVCA.ComplexValues[i - 1].A1.Magnitude) / lineVoltageA1Max / (chartDataVAB.ComplexValues[1].Point.X);

                // The fault is the first sample where any rate's absolute value exceeds 0.003 per
                // millisecond, so both rises and drops count. Example: A1Max 10 000 and a 0.25 ms
                // step trigger on a change above 7.5 between samples. With no trigger, the fields
                // stay 0.
                if (Math.Abs(v) * 100 > 0.3 ||
                    Math.Abs(u) * 100 > 0.3 ||
                    Math.Abs(w) * 100 > 0.3
                    )
                {
                    calculateSignals.emergencyTimePerUlin = chartDataVAB.ComplexValues[i].Point.X;
                    calculateSignals.emergencyPointIndexPerUlin = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Определить время возникновения аварии по всплеску напряжения нулевой последовательности
        /// </summary>
        /// <param name="reportSignals">Собранные сигналы для отчёта</param>
        /// <param name="calculateSignals">Рассчитанные сигналы для отчёта</param>
        private void DetectEmergencyTimeByZeroVoltage(ReportSignals reportSignals, CalculateSignals calculateSignals)
        {
            int emergencySection = calculateSignals.EmergencySection;
            // Picks the faulted section's zero-sequence voltage. When it is null, the fields stay
            // 0 and ReportFABT falls back to the line-voltage result.
            ChartViewModel zeroSignal = reportSignals.Un[emergencySection];

            if (zeroSignal != null)
            {
                /* Определяем  применим ли к сигналу перехда в 0 */
                ChartData zeroChartData = zeroSignal.ChartOne;
                double U0PerISZ = zeroChartData.ComplexValues[mCountPointPeriod].A1.Magnitude;
                double maxU0PerIsz = Math.Abs(zeroChartData.YMax) > Math.Abs(zeroChartData.YMin) ? zeroChartData.YMax : Math.Abs(zeroChartData.YMin);
                // This is the same applicability test as the switching detector, but a failing
                // test here leaves the fields untouched instead of writing 0 to them.
                if (maxU0PerIsz / OscMath.SQRT2 > 2 * U0PerISZ)
                {
                    DataPoint[] dataPoints = zeroChartData.Points;
                    // Unlike the switching scan, this one starts at sample 0 and takes the first
                    // |Y| above 90 % of the peak, written as ×100 > 90×.
                    for (int i = 0; i < dataPoints.Length; i++)
                    {
                        if (Math.Abs(dataPoints[i].Y) * 100 > 90 * maxU0PerIsz)
                        {
                            calculateSignals.emergencyTimePerUn = dataPoints[i].X;
                            calculateSignals.emergencyPointIndexPerUn = i;
                            break;
                        }
                    }

                    // A crossing later than the operation time is cleared to 0. ReportFABT then
                    // uses the line-voltage result for the pre-fault point and for the timing
                    // text.
                    if (calculateSignals.emergencyTimePerUn > calculateSignals.operationFABTTime)
                    {
                        calculateSignals.emergencyTimePerUn = 0;
                        calculateSignals.emergencyPointIndexPerUn = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Определяем секция нормального режима и на какой секции произошла авария
        /// </summary>
        /// <param name="reportSignals">Собранные сигналы для отчёта</param>
        /// <param name="calculateSignals">Рассчитанные сигналы для отчёта</param>
        private void FindEmergencySection(ReportSignals reportSignals, CalculateSignals calculateSignals)
        {
            // The outer loop runs over samples and the inner over sections, so the earliest sample
            // where either operation discrete exceeds 0.5 wins; at the same sample, section index
            // 0 wins. If no sample qualifies, the method returns without changes and ReportFABT's
            // defaults stay.
            for (int i = 0; i < mPointCount; i++)
            {
                for (int j = 0; j < mBusCount; j++)
                {
                    if (reportSignals.OperationFABT[j].ChartOne.ComplexValues[i].Point.Y > 0.5)
                    {
                        calculateSignals.EmergencySection = j;
                        // There are only two sections, so the healthy one is always the other
                        // index.
                        calculateSignals.HealthySection = j != 0 ? 0 : 1;
                        calculateSignals.operationPointIndex = i;
                        calculateSignals.operationFABTTime = reportSignals.OperationFABT[j].ChartOne.ComplexValues[i].Point.X;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Поиск причин срабатывания БАВР
        /// </summary>
        /// <param name="reportSignals"></param>
        /// <param name="calculateSignals"></param>
        /// <returns></returns>
        private StringBuilder FindEmergencySignal(ReportSignals reportSignals,
                CalculateSignals calculateSignals,
                Dictionary<string, EmergencyValue> emergencySignal)
        {
            // Only the faulted section's discretes are examined, each at operationPointIndex. A
            // discrete counts only when its sample equals exactly 1.
            int section = calculateSignals.EmergencySection;
            var builder = new StringBuilder();

            /*
             * Уу
             */
            if (reportSignals.OperationLowerVoltageAB_A[section] != null)
            {
                if (reportSignals.OperationLowerVoltageAB_A[section].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y == 1)
                {
                    // The recorded line voltage is used, else the calculated one (from three phase
                    // voltages, or CA from the AB/BC pair).
                    var uu = reportSignals.Uab[section] ?? calculateSignals.Uab[section];
                    builder.Append(reportSignals.OperationLowerVoltageAB_A[section].Channel);
                    // The primary value is the A1 magnitude divided by 1000, printed with the kilo
                    // unit text. The secondary value divides the magnitude by the chart's
                    // TransformationRatio. Example: magnitude 6300 and ratio 60 give 6.3 and 105.
                    emergencySignal["Uab"] = new EmergencyValue()
                        {
                            isOperate = true,
                            PrimaryValue = uu.ChartOne.ComplexValues[calculateSignals.operationPointIndex].A1.Magnitude / 1000,
                            SecondaryValue = uu.ChartOne.ComplexValues[calculateSignals.operationPointIndex].A1.Magnitude / uu.TransformationRatio,
                        };
                }
            }

            if (reportSignals.OperationLowerVoltageBC_B[section] != null)
            {
                if (reportSignals.OperationLowerVoltageBC_B[section].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y == 1)
                {
                    var uu = reportSignals.Ubc[section] ?? calculateSignals.Ubc[section];
                    // Channel names are joined with ", " in a fixed order: AB, BC, CA, general
                    // under-voltage, then angle.
                    if (builder.Length > 0)
                    {
                        builder.Append(", ");
                        builder.Append(reportSignals.OperationLowerVoltageBC_B[section].Channel);
                    }
                    else
                    {
                        builder.Append(reportSignals.OperationLowerVoltageBC_B[section].Channel);
                    }
                    // EmergencyValue is a struct, so the dictionary entry is replaced as a whole
                    // value rather than changed field by field through the indexer.
                    emergencySignal["Ubc"] = new EmergencyValue()
                    {
                        isOperate = true,
                        PrimaryValue = uu.ChartOne.ComplexValues[calculateSignals.operationPointIndex].A1.Magnitude / 1000,
                        SecondaryValue = uu.ChartOne.ComplexValues[calculateSignals.operationPointIndex].A1.Magnitude / uu.TransformationRatio,
                    };
                }
            }

            if (reportSignals.OperationLowerVoltageCA_C[section] != null)
            {
                if (reportSignals.OperationLowerVoltageCA_C[section].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y == 1)
                {
                    var uu = reportSignals.Uca[section] ?? calculateSignals.Uca[section];
                    if (builder.Length > 0)
                    {
                        builder.Append(", ");
                        builder.Append(reportSignals.OperationLowerVoltageCA_C[section].Channel);
                    }
                    else
                    {
                        builder.Append(reportSignals.OperationLowerVoltageCA_C[section].Channel);
                    }
                    emergencySignal["Uca"] = new EmergencyValue()
                    {
                        isOperate = true,
                        PrimaryValue = uu.ChartOne.ComplexValues[calculateSignals.operationPointIndex].A1.Magnitude / 1000,
                        SecondaryValue = uu.ChartOne.ComplexValues[calculateSignals.operationPointIndex].A1.Magnitude / uu.TransformationRatio,
                    };
                }
            }

            if (reportSignals.OperationLowerVoltage[section] != null)
            {
                // The general under-voltage discrete counts only when at least one per-line
                // discrete is missing. When all three exist, it is ignored even if it operated.
                if (reportSignals.OperationLowerVoltageAB_A[section] == null ||
                    reportSignals.OperationLowerVoltageBC_B[section] == null ||
                    reportSignals.OperationLowerVoltageCA_C[section] == null)
                {
                    if (reportSignals.OperationLowerVoltage[section].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y == 1)
                    {
                        if (builder.Length > 0)
                        {
                            builder.Append(", ");
                            builder.Append(reportSignals.OperationLowerVoltage[section].Channel);
                        }
                        else
                        {
                            builder.Append(reportSignals.OperationLowerVoltage[section].Channel);
                        }
                        // Only the flag is set. PrimaryValue and SecondaryValue take the struct
                        // default of 0 here, not the NaN of the initial entries.
                        emergencySignal["Uall"] = new EmergencyValue()
                        {
                            isOperate = true,
                        };
                    }
                }
            }

            if (reportSignals.OperationAngle[section] != null)
            {
                if (reportSignals.OperationAngle[section].ChartOne.ComplexValues[calculateSignals.operationPointIndex].Point.Y == 1)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(", ");
                        builder.Append(reportSignals.OperationAngle[section].Channel);
                    }
                    else
                    {
                        builder.Append(reportSignals.OperationAngle[section].Channel);
                    }
                    // The stored angle is whatever angleUStraightBetween holds at call time.
                    // ReportFABT sets it to the operation-point angle just before this call.
                    emergencySignal["Fi"] = new EmergencyValue()
                    {
                        isOperate = true,
                        PrimaryValue = calculateSignals.angleUStraightBetween
                    };
                }
            }

            // Returned as a StringBuilder; ReportFABT calls ToString when writing the description
            // sentence.
            return builder;
        }

        /// <summary>
        /// Поиск сигналов для отчёта по всем секциям шин
        /// </summary>
        /// <param name="reportSignals">Собранные сигналы для отчёта</param>
        private void FindReportSignals(ReportSignals reportSignals)
        {
            // For each section, the search order is voltages, currents, thresholds, then
            // discretes. Each step writes only its own slots, so changing the order would not
            // change the result.
            for (int bus = 0; bus < mBusCount; bus++)
            {
                FindSignalVoltage(reportSignals, bus);
                FindSignalCurrent(reportSignals, bus);
                FindSignalAdaptiveThreshold(reportSignals, bus);
                FindSignalDiscrete(reportSignals, bus);
            }
        }

        /// <summary>
        /// Поиск сигналов напряжения секции шин
        /// </summary>
        /// <param name="reportSignals">Собранные сигналы для отчёта</param>
        /// <param name="bus">Индекс секции шин</param>
        private void FindSignalVoltage(ReportSignals reportSignals, int bus)
        {
            // Matches by section number text ("1" for index 0), bus location, analog type, voltage
            // unit and a set phase. The && chain parses Location only for charts that passed the
            // section test. Enum.Parse throws on text it can't parse, and that exception ends in
            // ReportFABT's catch.
            var busVoltages = mFileViewModel.ChartViews.Where(cvm =>
                cvm.SectionNumber == (bus + 1).ToString() &&
                Enum.Parse<LocationType>(cvm.Location, true) == LocationType.Bus &&
                cvm.ChartOne.ChartType == ChartData.EChartType.Analog &&
                cvm.ChartOne.UnitType == UnitType.Voltage &&
                cvm.ElectricPhase != ElectricPhase.None);
            // A later chart with the same phase replaces an earlier one, so the last match in
            // ChartViews order wins.
            foreach (ChartViewModel chartView in busVoltages)
                SetVoltageSignal(reportSignals, bus, chartView);

            // The fallback runs only when neither a full phase set nor the AB and BC pair was
            // found on the bus. Line charts must also be visible, and they write into the same
            // slots, replacing bus charts of the same phase.
            if ((reportSignals.Ua[bus] == null || reportSignals.Ub[bus] == null || reportSignals.Uc[bus] == null) &&
                (reportSignals.Uab[bus] == null || reportSignals.Ubc[bus] == null))
            {
                // Если на шинах напряжений нет, берём видимые напряжения присоединений
                var lineVoltages = mFileViewModel.ChartViews.Where(cvm =>
                    cvm.IsVisible &&
                    cvm.SectionNumber == (bus + 1).ToString() &&
                    Enum.Parse<LocationType>(cvm.Location, true) == LocationType.Line &&
                    cvm.ChartOne.ChartType == ChartData.EChartType.Analog &&
                    cvm.ChartOne.UnitType == UnitType.Voltage &&
                    cvm.ElectricPhase != ElectricPhase.None);
                foreach (ChartViewModel chartView in lineVoltages)
                    SetVoltageSignal(reportSignals, bus, chartView);
            }
        }

        /// <summary>
        /// Запомнить сигнал напряжения по его фазе
        /// </summary>
        /// <param name="reportSignals">Собранные сигналы для отчёта</param>
        /// <param name="bus">Индекс секции шин</param>
        /// <param name="chartView">Сигнал напряжения</param>
        private void SetVoltageSignal(ReportSignals reportSignals, int bus, ChartViewModel chartView)
        {
            // Phases other than the seven listed are ignored. PhaseN fills Un, the slot the
            // zero-sequence detectors read.
            switch (chartView.ElectricPhase)
            {
                case ElectricPhase.PhaseA:
                    reportSignals.Ua[bus] = chartView;
                    break;
                case ElectricPhase.PhaseB:
                    reportSignals.Ub[bus] = chartView;
                    break;
                case ElectricPhase.PhaseC:
                    reportSignals.Uc[bus] = chartView;
                    break;
                case ElectricPhase.PhaseAB:
                    reportSignals.Uab[bus] = chartView;
                    break;
                case ElectricPhase.PhaseBC:
                    reportSignals.Ubc[bus] = chartView;
                    break;
                case ElectricPhase.PhaseCA:
                    reportSignals.Uca[bus] = chartView;
                    break;
                case ElectricPhase.PhaseN:
                    reportSignals.Un[bus] = chartView;
                    break;
            }
        }

        /// <summary>
        /// Поиск сигналов тока секции шин
        /// </summary>
        /// <param name="reportSignals">Собранные сигналы для отчёта</param>
        /// <param name="bus">Индекс секции шин</param>
        private void FindSignalCurrent(ReportSignals reportSignals, int bus)
        {
            // No location filter applies to currents, so any analog current of the section with a
            // phase is taken. The last one per phase wins, and phases other than A, B and C fall
            // through the switch.
            var currents = mFileViewModel.ChartViews.Where(cvm =>
                cvm.SectionNumber == (bus + 1).ToString() &&
                cvm.ChartOne.ChartType == ChartData.EChartType.Analog &&
                cvm.ChartOne.UnitType == UnitType.Current &&
                cvm.ElectricPhase != ElectricPhase.None);
            foreach (ChartViewModel chartView in currents)
            {
                switch (chartView.ElectricPhase)
                {
                    case ElectricPhase.PhaseA:
                        reportSignals.Ia[bus] = chartView;
                        break;
                    case ElectricPhase.PhaseB:
                        reportSignals.Ib[bus] = chartView;
                        break;
                    case ElectricPhase.PhaseC:
                        reportSignals.Ic[bus] = chartView;
                        break;
                }
            }
        }

        /// <summary>
        /// Поиск сигналов адаптивных уставок секции шин
        /// </summary>
        /// <param name="reportSignals">Собранные сигналы для отчёта</param>
        /// <param name="bus">Индекс секции шин</param>
        private void FindSignalAdaptiveThreshold(ReportSignals reportSignals, int bus)
        {
            // Candidates are the section's analog charts in current or angle units. Each function
            // type then routes by phase, and any phase other than A, B or C goes to the combined
            // slot.
            var thresholds = mFileViewModel.ChartViews.Where(cvm =>
                cvm.SectionNumber == (bus + 1).ToString() &&
                cvm.ChartOne.ChartType == ChartData.EChartType.Analog &&
                (cvm.ChartOne.UnitType == UnitType.Current || cvm.ChartOne.UnitType == UnitType.Angle));
            foreach (ChartViewModel chartView in thresholds)
            {
                // AdaptiveThreshold charts fill the angle-threshold slot whatever their phase, and
                // later ones replace earlier ones.
                if (chartView.SignalFunctionType == SignalFunctionType.AdaptiveThreshold)
                    reportSignals.AdaptiveAngleThreshold[bus] = chartView;

                if (chartView.SignalFunctionType == SignalFunctionType.FimaxSensitivity)
                {
                    if (chartView.ElectricPhase == ElectricPhase.PhaseA)
                        reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_A[bus] = chartView;
                    else if (chartView.ElectricPhase == ElectricPhase.PhaseB)
                        reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_B[bus] = chartView;
                    else if (chartView.ElectricPhase == ElectricPhase.PhaseC)
                        reportSignals.AdaptivePDRThreshold_FiMaxSensitivity_C[bus] = chartView;
                    else
                        reportSignals.AdaptivePDRThreshold_FiMaxSensitivity[bus] = chartView;
                }

                if (chartView.SignalFunctionType == SignalFunctionType.Alpha)
                {
                    if (chartView.ElectricPhase == ElectricPhase.PhaseA)
                        reportSignals.AdaptivePDRThreshold_Alpha_A[bus] = chartView;
                    else if (chartView.ElectricPhase == ElectricPhase.PhaseB)
                        reportSignals.AdaptivePDRThreshold_Alpha_B[bus] = chartView;
                    else if (chartView.ElectricPhase == ElectricPhase.PhaseC)
                        reportSignals.AdaptivePDRThreshold_Alpha_C[bus] = chartView;
                    else
                        reportSignals.AdaptivePDRThreshold_Alpha[bus] = chartView;
                }

                if (chartView.SignalFunctionType == SignalFunctionType.I_Treduce)
                {
                    if (chartView.ElectricPhase == ElectricPhase.PhaseA)
                        reportSignals.AdaptivePDRThreshold_Current_A[bus] = chartView;
                    else if (chartView.ElectricPhase == ElectricPhase.PhaseB)
                        reportSignals.AdaptivePDRThreshold_Current_B[bus] = chartView;
                    else if (chartView.ElectricPhase == ElectricPhase.PhaseC)
                        reportSignals.AdaptivePDRThreshold_Current_C[bus] = chartView;
                    else
                        reportSignals.AdaptivePDRThreshold_Current[bus] = chartView;
                }
            }
        }

        /// <summary>
        /// Поиск дискретных сигналов секции шин
        /// </summary>
        /// <param name="reportSignals">Собранные сигналы для отчёта</param>
        /// <param name="bus">Индекс секции шин</param>
        private void FindSignalDiscrete(ReportSignals reportSignals, int bus)
        {
            // Unlike the analog slots, repeated discretes of one function and phase are merged
            // through AddSignal instead of replaced.
            var discretes = mFileViewModel.ChartViews.Where(cvm =>
                cvm.SectionNumber == (bus + 1).ToString() &&
                cvm.ChartOne.ChartType == ChartData.EChartType.Discrete);
            foreach (ChartViewModel chartView in discretes)
            {
                switch (chartView.SignalFunctionType)
                {
                    case SignalFunctionType.StartFABT:
                        AddSignal(reportSignals.StartFABT, bus, chartView);
                        break;
                    case SignalFunctionType.OperationFABT:
                        AddSignal(reportSignals.OperationFABT, bus, chartView);
                        break;
                    // PDR discretes without phase A, B or C go to PDR1, which CreateTable shows
                    // when the per-phase set is incomplete.
                    case SignalFunctionType.PDR:
                        if (chartView.ElectricPhase == ElectricPhase.PhaseA)
                            AddSignal(reportSignals.PDRA, bus, chartView);
                        else if (chartView.ElectricPhase == ElectricPhase.PhaseB)
                            AddSignal(reportSignals.PDRB, bus, chartView);
                        else if (chartView.ElectricPhase == ElectricPhase.PhaseC)
                            AddSignal(reportSignals.PDRC, bus, chartView);
                        else
                            AddSignal(reportSignals.PDR1, bus, chartView);
                        break;
                    case SignalFunctionType.LowerVoltage:
                        // Line and phase labels share a slot, so both a PhaseA and a PhaseAB
                        // under-voltage discrete count as the AB/A signal.
                        if (chartView.ElectricPhase == ElectricPhase.PhaseAB || chartView.ElectricPhase == ElectricPhase.PhaseA)
                            AddSignal(reportSignals.OperationLowerVoltageAB_A, bus, chartView);
                        else if (chartView.ElectricPhase == ElectricPhase.PhaseBC || chartView.ElectricPhase == ElectricPhase.PhaseB)
                            AddSignal(reportSignals.OperationLowerVoltageBC_B, bus, chartView);
                        else if (chartView.ElectricPhase == ElectricPhase.PhaseCA || chartView.ElectricPhase == ElectricPhase.PhaseC)
                            AddSignal(reportSignals.OperationLowerVoltageCA_C, bus, chartView);
                        else
                            AddSignal(reportSignals.OperationLowerVoltage, bus, chartView);
                        break;
                    case SignalFunctionType.OperationAngle:
                        AddSignal(reportSignals.OperationAngle, bus, chartView);
                        break;
                }
            }

            // This fallback runs only when no OperationAngle function type was found. Visible
            // discretes of any section number are matched by chart name, with one fixed fragment
            // for index 0 and another for index 1, and are merged as above.
            if (reportSignals.OperationAngle[bus] == null)
            {
                // Пуск по углу ищем по имени сигнала среди видимых дискретных
                var visibleDiscretes = mFileViewModel.ChartViews.Where(cvm =>
                    cvm.IsVisible &&
                    cvm.ChartOne.ChartType == ChartData.EChartType.Discrete);
                foreach (ChartViewModel chartView in visibleDiscretes)
                {
                    if ((chartView.ChartOne.ChartName.Contains("Пуск_по_Углу Fi > Уст") && bus == 0) ||
                        (chartView.ChartOne.ChartName.Contains("Пуск_по_Углу Fi < -Уст") && bus == 1))
                    {
                        AddSignal(reportSignals.OperationAngle, bus, chartView);
                    }
                }
            }
        }

        /// <summary>
        /// Добавить сигнал секции, объединив его с уже найденным
        /// </summary>
        /// <param name="signals">Сигналы по секциям шин</param>
        /// <param name="bus">Индекс секции шин</param>
        /// <param name="chartView">Найденный сигнал</param>
        private void AddSignal(ChartViewModel[] signals, int bus, ChartViewModel chartView)
        {
            // The first chart found for a slot is kept, and every later one is OR-merged with it
            // into a copy that takes the slot.
            if (signals[bus] == null)
                signals[bus] = chartView;
            else
                MergingSignals(ref signals[bus], chartView);
        }

        /// <summary>
        /// Объединение двух дискретных сигналов (логическое ИЛИ) в копию первого сигнала
        /// </summary>
        /// <param name="oneSignal">Сигнал, заменяемый копией с результатом</param>
        /// <param name="twoSignal">Добавляемый сигнал</param>
        private void MergingSignals(ref ChartViewModel oneSignal, ChartViewModel twoSignal)
        {
            // The length comes from the first chart, and the second chart is read at the same
            // indices. The max of two 0/1 samples is their logical OR: 0 and 1 give 1, 0 and 0
            // give 0. X values come from the first chart.
            var merged = new ChartData.DataPointComplex[oneSignal.ChartOne.ComplexValues.Length];
            for (int i = 0; i < oneSignal.ChartOne.ComplexValues.Length; i++)
            {
                double x = oneSignal.ChartOne.ComplexValues[i].Point.X;
                double y = Math.Max(oneSignal.ChartOne.ComplexValues[i].Point.Y, twoSignal.ChartOne.ComplexValues[i].Point.Y);
                merged[i] = new ChartData.DataPointComplex(new DataPoint(x, y));
            }
            // The result is a new discrete chart under the first one's channel name, so the
            // record's own charts keep their samples.
            var mergedData = new ChartData(ChartData.EChartType.Discrete);
            mergedData.SetPoints(merged);
            // Because the parameter is passed by ref, this assignment replaces the array slot
            // AddSignal passed in. The new view model gets null as its first argument and the
            // first chart's Channel as its name.
            oneSignal = new ChartViewModel(null, new[] { mergedData }, oneSignal.Channel);
        }

        /// <summary>
        /// Keyed by "Uab", "Ubc", "Uca", "Uall" and "Fi"; all five start as not operating with NaN
        /// values. ReportFABT and CreateTable index it by these exact keys, and a key not present
        /// would throw KeyNotFoundException. FindEmergencySignal replaces only the entries whose
        /// discrete operated.
        /// </summary>
        Dictionary<string, EmergencyValue> EmergencySignal = new Dictionary<string, EmergencyValue>
            {
                    {"Uab", new EmergencyValue() {
                                isOperate = false,
                                PrimaryValue = double.NaN,
                                SecondaryValue = double.NaN,
                            }},
                    {"Ubc", new EmergencyValue() {
                                isOperate = false,
                                PrimaryValue = double.NaN,
                                SecondaryValue = double.NaN,
                            }},
                    {"Uca", new EmergencyValue() {
                                isOperate = false,
                                PrimaryValue = double.NaN,
                                SecondaryValue = double.NaN,
                            }},
                    {"Uall", new EmergencyValue() {
                                isOperate = false,
                                PrimaryValue = double.NaN,
                                SecondaryValue = double.NaN,
                            }},
                    {"Fi", new EmergencyValue() {
                                isOperate = false,
                                PrimaryValue = double.NaN,
                                SecondaryValue = double.NaN,
                            }},
            };

        /// <summary>
        /// Сигналы осциллограммы, найденные для отчёта
        /// </summary>
        class ReportSignals
        {
            /*
             * Аналоговые
             */
            // Для контроля линейных напряжений
            public ChartViewModel[] Ua = new  ChartViewModel[mBusCount];
            /// <summary>
            /// Each array has one slot per section, index 0 for section number "1". A null slot
            /// means no channel was found. Together with Ua and Uc, these phase voltages feed the
            /// positive-sequence, line-voltage and PDR calculations.
            /// </summary>
            public ChartViewModel[] Ub = new  ChartViewModel[mBusCount];
            public ChartViewModel[] Uc = new  ChartViewModel[mBusCount];
            // Линейные напряжения
            public ChartViewModel[] Uab = new ChartViewModel[mBusCount];
            /// <summary>
            /// These are the line voltages recorded in the file. Their calculated counterparts live
            /// in CalculateSignals and are used only where these slots are null.
            /// </summary>
            public ChartViewModel[] Ubc = new ChartViewModel[mBusCount];
            public ChartViewModel[] Uca = new ChartViewModel[mBusCount];
            // Напряжения нулевой последовательностиа
            public ChartViewModel[] Un = new ChartViewModel[mBusCount];
            // Ток фаз
            public ChartViewModel[] Ia = new ChartViewModel[mBusCount];
            /// <summary>
            /// Phase B current is optional; ReportFABT calculates it from phases A and C when this
            /// slot is null.
            /// </summary>
            public ChartViewModel[] Ib = new ChartViewModel[mBusCount];
            public ChartViewModel[] Ic = new ChartViewModel[mBusCount];

            /// <summary>
            /// Filled by FindSignalAdaptiveThreshold and read only at the operation point in the
            /// report text.
            /// </summary>
            public ChartViewModel[] AdaptiveAngleThreshold = new ChartViewModel[mBusCount];
            /// <summary>
            /// Each PDR threshold kind has one combined slot and three per-phase slots, and the
            /// report prefers the combined one.
            /// </summary>
            public ChartViewModel[] AdaptivePDRThreshold_FiMaxSensitivity = new ChartViewModel[mBusCount];
            public ChartViewModel[] AdaptivePDRThreshold_FiMaxSensitivity_A = new ChartViewModel[mBusCount];
            public ChartViewModel[] AdaptivePDRThreshold_FiMaxSensitivity_B = new ChartViewModel[mBusCount];
            public ChartViewModel[] AdaptivePDRThreshold_FiMaxSensitivity_C = new ChartViewModel[mBusCount];
            public ChartViewModel[] AdaptivePDRThreshold_Alpha = new ChartViewModel[mBusCount];
            public ChartViewModel[] AdaptivePDRThreshold_Alpha_A = new ChartViewModel[mBusCount];
            public ChartViewModel[] AdaptivePDRThreshold_Alpha_B = new ChartViewModel[mBusCount];
            public ChartViewModel[] AdaptivePDRThreshold_Alpha_C = new ChartViewModel[mBusCount];
            public ChartViewModel[] AdaptivePDRThreshold_Current = new ChartViewModel[mBusCount];
            public ChartViewModel[] AdaptivePDRThreshold_Current_A = new ChartViewModel[mBusCount];
            public ChartViewModel[] AdaptivePDRThreshold_Current_B = new ChartViewModel[mBusCount];
            public ChartViewModel[] AdaptivePDRThreshold_Current_C = new ChartViewModel[mBusCount];

            /*
             * Дискретные
             */
            public ChartViewModel[] StartFABT = new ChartViewModel[mBusCount];
            /// <summary>
            /// Required for both sections. FindEmergencySection scans these for the first sample
            /// above 0.5, and several matching discretes are OR-merged into one.
            /// </summary>
            public ChartViewModel[] OperationFABT = new ChartViewModel[mBusCount];
            public ChartViewModel[] PDRA = new ChartViewModel[mBusCount];
            public ChartViewModel[] PDRB = new ChartViewModel[mBusCount];
            public ChartViewModel[] PDRC = new ChartViewModel[mBusCount];
            public ChartViewModel[] PDR1 = new ChartViewModel[mBusCount];
            /// <summary>
            /// Under-voltage discretes per line or phase. OperationLowerVoltage takes those whose
            /// phase matches none of the three pairs.
            /// </summary>
            public ChartViewModel[] OperationLowerVoltageAB_A = new ChartViewModel[mBusCount];
            public ChartViewModel[] OperationLowerVoltageBC_B = new ChartViewModel[mBusCount];
            public ChartViewModel[] OperationLowerVoltageCA_C = new ChartViewModel[mBusCount];
            public ChartViewModel[] OperationLowerVoltage = new ChartViewModel[mBusCount];
            public ChartViewModel[] OperationAngle = new ChartViewModel[mBusCount];
        }

        /// <summary>
        /// Сигналы для расчётов
        /// </summary>
        class CalculateSignals
        {
            /*
             * Расчётные
             */
            public ChartViewModel[] Ib = new ChartViewModel[mBusCount];
            /// <summary>
            /// U1 is set for every section that passed the required-signal check, by one of two
            /// formulas, so later code indexes U1[0] and U1[1] without null tests.
            /// </summary>
            public ChartViewModel[] U1 = new ChartViewModel[mBusCount];
            public ChartViewModel[] Uab = new ChartViewModel[mBusCount];
            public ChartViewModel[] Ubc = new ChartViewModel[mBusCount];
            public ChartViewModel[] Uca = new ChartViewModel[mBusCount];
            /// <summary>
            /// PDR charts stay null when this section or the other one lacks phase voltages.
            /// </summary>
            public ChartViewModel[] PDR1 = new ChartViewModel[mBusCount];
            public ChartViewModel[] PDRA = new ChartViewModel[mBusCount];
            public ChartViewModel[] PDRB = new ChartViewModel[mBusCount];
            public ChartViewModel[] PDRC = new ChartViewModel[mBusCount];

            /// <summary>
            /// EmergencySection and HealthySection start at 0, but ReportFABT sets EmergencySection
            /// to 1 before detection, and FindEmergencySection may then set both.
            /// </summary>
            public int EmergencySection = 0;
            public int HealthySection = 0;
            /// <summary>
            /// operationPointIndex indexes ComplexValues of every chart, and operationFABTTime is
            /// the matching X value in milliseconds.
            /// </summary>
            public int operationPointIndex = 0;
            public double operationFABTTime = 0;

            // Значения усечённый угла и времени для дополнительной проверки
            // углов на векторной диаграмме, в отчёте
            public double angleUStraightBetween = 0;
            public double emergencyTimePerUn = 0;
            public int emergencyPointIndexPerUn = 0;
            public double emergencyTimePerUlin = 0;
            public int emergencyPointIndexPerUlin = 0;
            /// <summary>
            /// Holds one period's length at first, then the X value at beforeEmergencyPointIndex.
            /// </summary>
            public double beforeEmergencyTime = 0;
            public int beforeEmergencyPointIndex = 0;
            /// <summary>
            /// switchingTimePerUn comes from the zero-sequence detector and switchingTimePerI from
            /// the current detector, the latter already moved back one period.
            /// </summary>
            public double switchingTimePerUn = 0;
            public int switchingPointIndexPerUn = 0;
            public double switchingTimePerI = 0;
            public int switchingPointIndexPerI = 0;
        }

        /// <summary>
        /// Строка таблицы с значениями
        /// </summary>
        class ItemTable
        {
            /// <summary>
            /// Chart supplies the row's value. A null Chart leaves every value as set in the
            /// initializer.
            /// </summary>
            public ChartViewModel Chart
            {
                get
                {
                    return mChart;
                }

                set
                {
                    mChart = value;
                }
            }

            /// <summary>
            /// When set, the row's angle is measured from this chart's phase at the same point.
            /// </summary>
            public ChartViewModel ChartReference
            {
                get
                {
                    return mChartReference;
                }

                set
                {
                    mChartReference = value;
                }
            }

            public int Number { get; set; }

            public string Name
            {
                get
                {
                    // The stored name is a format string whose {0} is replaced by Unit when read.
                    // For example, "…, {0}*" with unit "V" reads "…, V*". Names without {0} come
                    // back unchanged.
                    return string.Format(mName, Unit ?? string.Empty);
                }
                set
                {
                    mName = value;
                }
            }

            public string Unit;

            /// <summary>
            /// NaN marks "no value", and every Display property returns an empty string for it.
            /// </summary>
            public double PrimaryValue { get; set; } = double.NaN;
            public double SecondaryValue { get; set; } = double.NaN;
            public double TransformationRatio { get; set; } = double.NaN;
            public double Angle { get; set; } = double.NaN;

            /// <summary>
            /// Null format strings fall back to F2 for primary, F3 for secondary, F1 for angle and
            /// F0 for ratio.
            /// </summary>
            public string PrimaryValueFormatString;
            public string SecondaryValueFormatString;
            public string TransformationRatioFormatString;
            public string AngleFormatString;

            public string PrimaryValueDisplay
            {
                get
                {
                    if (double.IsNaN(PrimaryValue))
                        return string.Empty;
                    // The value and the unit both come from OscConstants given the same
                    // PrimaryValue, so the printed number and unit are derived together.
                    var value = OscConstants.GetMultipleValue(PrimaryValue);
                    var unit = OscConstants.GetMultipleUnit(PrimaryValue, Unit ?? string.Empty);
                    var formatString = PrimaryValueFormatString ?? "F2";
                    // An empty or blank format string adds no specifier, giving a plain "{0} {1}".
                    // Otherwise F2, for example, becomes "{0:F2} {1}".
                    if (!string.IsNullOrWhiteSpace(formatString))
                        formatString = ":" + formatString;
                    return string.Format("{0" + formatString + "} {1}", value, unit);
                }
            }

            public string SecondaryValueDisplay
            {
                get
                {
                    if (double.IsNaN(SecondaryValue))
                        return string.Empty;
                    var value = OscConstants.GetMultipleValue(SecondaryValue);
                    var unit = OscConstants.GetMultipleUnit(SecondaryValue, Unit ?? string.Empty);
                    var formatString = SecondaryValueFormatString ?? "F3";
                    if (!string.IsNullOrWhiteSpace(formatString))
                        formatString = ":" + formatString;
                    return string.Format("{0" + formatString + "} {1}", value, unit);
                }
            }

            public string AngleDisplay
            {
                get
                {
                    if (!double.IsNaN(Angle))
                        return Angle.ToString(AngleFormatString ?? "F1");
                    return string.Empty;
                }
            }

            public string TransformationRatioDisplay
            {
                get
                {
                    if (!double.IsNaN(TransformationRatio))
                        return TransformationRatio.ToString(TransformationRatioFormatString ?? "F0");
                    return string.Empty;
                }
            }

            /// <summary>
            /// For true, SetPointIndex reads A1 at the point. For false, it reads the raw sample Y
            /// and sets only PrimaryValue.
            /// </summary>
            public bool IsSignalAnalog { get; set; } = true;

            /// <summary>
            /// Установка значения сигнала для индекса точки
            /// </summary>
            /// <param name="pointIndex">Индекс точки осциллограммы</param>
            public void SetPointIndex(long pointIndex)
            {
                if (IsSignalAnalog)
                {
                    if (mChart == null)
                        return;

                    // The ratio is read from the chart on every call, so the copy constructor
                    // refreshes it as well.
                    TransformationRatio = mChart.TransformationRatio;

                    Complex value = mChart.ChartOne.ComplexValues[pointIndex].A1;
                    // The phase is rotated by the reference's phase at the same point while the
                    // magnitude is kept. Example: a value at 30° against a reference at −90° gives
                    // 120°, and the reference chart's own row gives 0°.
                    if (mChartReference != null)
                    {
                        double magnitude = value.Magnitude;
                        double phase = value.Phase;
                        Complex referenceValue = mChartReference.ChartOne.ComplexValues[pointIndex].A1;
                        value = Complex.FromPolarCoordinates(magnitude, phase - referenceValue.Phase);
                    }

                    PrimaryValue = value.Magnitude;
                    SecondaryValue = value.Magnitude / TransformationRatio;
                    // Complex.Phase returns radians between −π and π, so rebuilding through
                    // FromPolarCoordinates keeps the angle between −180° and 180°.
                    Angle = OscMath.Rad2Deg(value.Phase);
                }
                else
                {
                    if (mChart == null)
                        return;

                    // Discrete rows use the sample itself, not A1, so the value is the recorded
                    // state at the point.
                    var value = mChart.ChartOne.ComplexValues[pointIndex];
                    PrimaryValue = value.Point.Y;
                }
            }

            private ChartViewModel mChart;

            private ChartViewModel mChartReference;

            private string mName;

            /// <summary>
            /// Создание новой записи из
            /// </summary>
            /// <param name="src">Исходная запись</param>
            /// <param name="pointIndex">Индекс точки осциллограммы показания которой нужно отобразить дополнительно</param>
            public ItemTable(ItemTable src, long pointIndex)
            {
                // The raw format string mName is copied, not the formatted Name, so the copy
                // formats with its own Unit.
                Number = src.Number;
                mName = src.mName;
                mChart = src.mChart;
                mChartReference = src.mChartReference;
                Unit = src.Unit;

                PrimaryValueFormatString = src.PrimaryValueFormatString;
                SecondaryValueFormatString = src.SecondaryValueFormatString;
                TransformationRatioFormatString = src.TransformationRatioFormatString;
                AngleFormatString = src.AngleFormatString;

                PrimaryValue = src.PrimaryValue;
                SecondaryValue = src.SecondaryValue;
                TransformationRatio = src.TransformationRatio;
                Angle = src.Angle;
                IsSignalAnalog = src.IsSignalAnalog;

                // Recomputes the values at the new point for rows with a chart. Rows without one
                // keep the copied values.
                SetPointIndex(pointIndex);
            }

            /// <summary>
            /// Создание новой записи
            /// </summary>
            public ItemTable()
            {

            }
        }

        /// <summary>
        /// Расчет линейных напряжений прямой последовательности для дискретного срабатывания БАВР
        /// </summary>
        /// <param name="reportSignals">Список сигналов, дискректных и аналоговых</param>
        /// <returns></returns>
        private ChartViewModel CalculatePositiveSequenceVoltageByLine(ReportSignals reportSignals, int bus)
        {
            // The dictionary keys name the formula inputs. Both come from recorded line voltages,
            // which the caller checked are present.
            var formulaInputs = new Dictionary<string, CalculatedSignalData.FormulaInputValue>();
            formulaInputs.Add("Uab", new CalculatedSignalData.FormulaInputValue(reportSignals.Uab[bus].ChartOne, null));
            formulaInputs.Add("Ubc", new CalculatedSignalData.FormulaInputValue(reportSignals.Ubc[bus].ChartOne, null));

            var formula = new Oscilloscope.Data.CalculatedSignals.Voltage.PositiveSequenceLineFormula();
            // Every calculated chart is built the same way: a display name with the 1-based
            // section number, the reference chart's arms and frequency, the formula and inputs,
            // CoefficientDFT and points per period, wrapped in a ChartViewModel with fixed
            // constructor arguments.
            var calculatedSignalData = new CalculatedSignalData(string.Format("U1 {0}B", bus + 1), mChartReference.ChartOne.arms, mChartReference.ChartOne.Frequency, formula, formulaInputs,
                mFileData.CoefficientDFT, mCountPointPeriod);

            return new ChartViewModel(mFileViewModel, calculatedSignalData, false, -1, 0, 0, FileViewModel.ChartInsertPosition.None);
        }

        /// <summary>
        /// Расчет линейных напряжений для дискретного срабатывания БАВР
        /// </summary>
        /// <param name="reportSignals">Список сигналов, дискректных и аналоговых</param>
        /// <returns></returns>
        private ChartViewModel CalculateLineVoltage(ReportSignals reportSignals, int bus, ElectricPhase phase)
        {
            // All three phase voltages are passed for every line, and the phase argument given to
            // the formula picks which line it returns.
            var formulaInputs = new Dictionary<string, CalculatedSignalData.FormulaInputValue>();
            formulaInputs.Add("Ua", new CalculatedSignalData.FormulaInputValue(reportSignals.Ua[bus].ChartOne, null));
            formulaInputs.Add("Ub", new CalculatedSignalData.FormulaInputValue(reportSignals.Ub[bus].ChartOne, null));
            formulaInputs.Add("Uc", new CalculatedSignalData.FormulaInputValue(reportSignals.Uc[bus].ChartOne, null));

            var formula = new Oscilloscope.Data.CalculatedSignals.Voltage.LineVoltageFormula(mFileData.PointCount, mCountPointPeriod, mFileData.CoefficientDFT, phase);
            var calculatedSignalData = new CalculatedSignalData(string.Format("U{0} {1}B", phase, bus + 1), mChartReference.ChartOne.arms, mChartReference.ChartOne.Frequency, formula, formulaInputs,
                mFileData.CoefficientDFT, mCountPointPeriod);

            return new ChartViewModel(mFileViewModel, calculatedSignalData, false, -1, 0, 0, FileViewModel.ChartInsertPosition.None);
        }

        /// <summary>
        /// Расчет линейного напряжения CA по напряжениям AB и BC
        /// </summary>
        /// <param name="reportSignals">Список сигналов, дискректных и аналоговых</param>
        /// <returns></returns>
        private ChartViewModel CalculateLineVoltageByLine(ReportSignals reportSignals, int bus)
        {
            // The three line voltages sum to zero, so Uca = −(Uab + Ubc): the formula of the
            // calculated phase-B current, −(Ia + Ic), fed with the AB and BC line voltages.
            var formulaInputs = new Dictionary<string, CalculatedSignalData.FormulaInputValue>();
            formulaInputs.Add("Ia", new CalculatedSignalData.FormulaInputValue(reportSignals.Uab[bus].ChartOne, null));
            formulaInputs.Add("Ic", new CalculatedSignalData.FormulaInputValue(reportSignals.Ubc[bus].ChartOne, null));

            var formula = new Oscilloscope.Data.CalculatedSignals.Current.CalculatedPhaseBCurrentFormula(mFileData.PointCount, mCountPointPeriod, mFileData.CoefficientDFT);
            var calculatedSignalData = new CalculatedSignalData(string.Format("U{0} {1}B", ElectricPhase.PhaseCA, bus + 1), mChartReference.ChartOne.arms, mChartReference.ChartOne.Frequency, formula, formulaInputs,
                mFileData.CoefficientDFT, mCountPointPeriod);

            return new ChartViewModel(mFileViewModel, calculatedSignalData, false, -1, 0, 0, FileViewModel.ChartInsertPosition.None);
        }

        /// <summary>
        /// Расчет мощности определенной фазы для абзарийного режима
        /// </summary>
        /// <param name="reportSignals">Список сигналов, дискректных и аналоговых</param>
        /// <returns></returns>
        private ChartViewModel CalculatePhasePDR(ReportSignals reportSignals, CalculateSignals calculateSignals, int bus, ElectricPhase phase)
        {
            var formulaInputs = new Dictionary<string, CalculatedSignalData.FormulaInputValue>();
            // kpKey and dFiKey are passed as fixed numbers with no chart. Phase currents come from
            // this section, and phase voltages from both sections under the prefixes "1." and
            // "2.".
            formulaInputs.Add("kpKey", new CalculatedSignalData.FormulaInputValue(null, 0.1));
            formulaInputs.Add("dFiKey", new CalculatedSignalData.FormulaInputValue(null, 0));
            formulaInputs.Add("Ia", new CalculatedSignalData.FormulaInputValue(reportSignals.Ia[bus].ChartOne, null));
            // Phase B falls back to the calculated current, which ReportFABT creates earlier in
            // the same loop pass.
            formulaInputs.Add("Ib", new CalculatedSignalData.FormulaInputValue((reportSignals.Ib[bus] ?? calculateSignals.Ib[bus]).ChartOne, null));
            formulaInputs.Add("Ic", new CalculatedSignalData.FormulaInputValue(reportSignals.Ic[bus].ChartOne, null));
            formulaInputs.Add("1.Ua", new CalculatedSignalData.FormulaInputValue(reportSignals.Ua[0].ChartOne, null));
            formulaInputs.Add("1.Ub", new CalculatedSignalData.FormulaInputValue(reportSignals.Ub[0].ChartOne, null));
            formulaInputs.Add("1.Uc", new CalculatedSignalData.FormulaInputValue(reportSignals.Uc[0].ChartOne, null));
            formulaInputs.Add("2.Ua", new CalculatedSignalData.FormulaInputValue(reportSignals.Ua[1].ChartOne, null));
            formulaInputs.Add("2.Ub", new CalculatedSignalData.FormulaInputValue(reportSignals.Ub[1].ChartOne, null));
            formulaInputs.Add("2.Uc", new CalculatedSignalData.FormulaInputValue(reportSignals.Uc[1].ChartOne, null));
            // SectionNumberKey carries the 1-based section number, bus + 1.
            formulaInputs.Add("SectionNumberKey", new CalculatedSignalData.FormulaInputValue(null, bus + 1));
            formulaInputs.Add(Oscilloscope.Data.CalculatedSignals.Power.PDR_PhaseFormula.PhasePDRKey, new CalculatedSignalData.FormulaInputValue(null, (int)phase));

            var formula = new Oscilloscope.Data.CalculatedSignals.Power.PDR_PhaseFormula(mFileData.PointCount, mCountPointPeriod, mFileData.CoefficientDFT, phase);
            var calculatedSignalData = new CalculatedSignalData(string.Format("PDRph{0} {1}B", phase, bus + 1), mChartReference.ChartOne.arms, mChartReference.ChartOne.Frequency, formula, formulaInputs,
                mFileData.CoefficientDFT, mCountPointPeriod);

            return new ChartViewModel(mFileViewModel, calculatedSignalData, false, -1, 0, 0, FileViewModel.ChartInsertPosition.None);
        }

        /// <summary>
        /// Расчет мощности прямой последовательности для абзарийного режима
        /// </summary>
        /// <param name="reportSignals">Список сигналов, дискректных и аналоговых</param>
        /// <returns></returns>
        private ChartViewModel CalculatePositiveSequencePDR(ReportSignals reportSignals, CalculateSignals calculateSignals, int bus)
        {
            // The inputs are the same as in CalculatePhasePDR except for the phase key, and this
            // formula object takes no constructor arguments.
            var formulaInputs = new Dictionary<string, CalculatedSignalData.FormulaInputValue>();
            formulaInputs.Add("kpKey", new CalculatedSignalData.FormulaInputValue(null, 0.1));
            formulaInputs.Add("dFiKey", new CalculatedSignalData.FormulaInputValue(null, 0));
            formulaInputs.Add("Ia", new CalculatedSignalData.FormulaInputValue(reportSignals.Ia[bus].ChartOne, null));
            formulaInputs.Add("Ib", new CalculatedSignalData.FormulaInputValue((reportSignals.Ib[bus] ?? calculateSignals.Ib[bus]).ChartOne, null));
            formulaInputs.Add("Ic", new CalculatedSignalData.FormulaInputValue(reportSignals.Ic[bus].ChartOne, null));
            formulaInputs.Add("1.Ua", new CalculatedSignalData.FormulaInputValue(reportSignals.Ua[0].ChartOne, null));
            formulaInputs.Add("1.Ub", new CalculatedSignalData.FormulaInputValue(reportSignals.Ub[0].ChartOne, null));
            formulaInputs.Add("1.Uc", new CalculatedSignalData.FormulaInputValue(reportSignals.Uc[0].ChartOne, null));
            formulaInputs.Add("2.Ua", new CalculatedSignalData.FormulaInputValue(reportSignals.Ua[1].ChartOne, null));
            formulaInputs.Add("2.Ub", new CalculatedSignalData.FormulaInputValue(reportSignals.Ub[1].ChartOne, null));
            formulaInputs.Add("2.Uc", new CalculatedSignalData.FormulaInputValue(reportSignals.Uc[1].ChartOne, null));
            formulaInputs.Add("SectionNumberKey", new CalculatedSignalData.FormulaInputValue(null, bus + 1));

            var formula = new Oscilloscope.Data.CalculatedSignals.Power.PDR_PositiveSequenceFormula();
            var calculatedSignalData = new CalculatedSignalData(string.Format("PDR1 {0}B", bus + 1), mChartReference.ChartOne.arms, mChartReference.ChartOne.Frequency, formula, formulaInputs,
                mFileData.CoefficientDFT, mCountPointPeriod);

            return new ChartViewModel(mFileViewModel, calculatedSignalData, false, -1, 0, 0, FileViewModel.ChartInsertPosition.None);
        }

        /// <summary>
        /// Расчет напряжения прямой последовательности
        /// </summary>
        /// <param name="reportSignals">Список сигналов, дискректных и аналоговых</param>
        /// <returns></returns>
        private ChartViewModel CalculatePositiveSequenceVoltage(ReportSignals reportSignals, int bus)
        {
            var formulaInputs = new Dictionary<string, CalculatedSignalData.FormulaInputValue>();
            formulaInputs.Add("Ua", new CalculatedSignalData.FormulaInputValue(reportSignals.Ua[bus].ChartOne, null));
            formulaInputs.Add("Ub", new CalculatedSignalData.FormulaInputValue(reportSignals.Ub[bus].ChartOne, null));
            formulaInputs.Add("Uc", new CalculatedSignalData.FormulaInputValue(reportSignals.Uc[bus].ChartOne, null));

            // The chart name "U1 nB" is the same one CalculatePositiveSequenceVoltageByLine gives,
            // so both branches yield charts of identical name.
            var formula = new Oscilloscope.Data.CalculatedSignals.Voltage.PositiveSequenceVoltageFormula();
            var calculatedSignalData = new CalculatedSignalData(string.Format("U1 {0}B", bus + 1), mChartReference.ChartOne.arms, mChartReference.ChartOne.Frequency, formula, formulaInputs,
                mFileData.CoefficientDFT, mCountPointPeriod);

            return new ChartViewModel(mFileViewModel, calculatedSignalData, false, -1, 0, 0, FileViewModel.ChartInsertPosition.None);
        }

        /// <summary>
        /// Расчет тока для отображения
        /// </summary>
        /// <param name="reportSignals">Список сигналов, дискректных и аналоговых</param>
        /// <returns></returns>
        private ChartViewModel CalculateIb(ReportSignals reportSignals, int bus)
        {
            var formulaInputs = new Dictionary<string, CalculatedSignalData.FormulaInputValue>();
            // Phase A and C currents are required for both sections, so these inputs are present
            // whenever this method is called.
            formulaInputs.Add("Ia", new CalculatedSignalData.FormulaInputValue(reportSignals.Ia[bus].ChartOne, null));
            formulaInputs.Add("Ic", new CalculatedSignalData.FormulaInputValue(reportSignals.Ic[bus].ChartOne, null));

            var formula = new Oscilloscope.Data.CalculatedSignals.Current.CalculatedPhaseBCurrentFormula(mFileData.PointCount, mCountPointPeriod, mFileData.CoefficientDFT);
            var calculatedSignalData = new CalculatedSignalData(string.Format("Ib {0}B (расч.)", bus + 1), mChartReference.ChartOne.arms, mChartReference.ChartOne.Frequency, formula, formulaInputs,
                mFileData.CoefficientDFT, mCountPointPeriod);

            return new ChartViewModel(mFileViewModel, calculatedSignalData, false, -1, 0, 0, FileViewModel.ChartInsertPosition.None);
        }

        struct EmergencyValue
        {
            /// <summary>
            /// isOperate true marks a discrete that was 1 at the operation point, and the two
            /// doubles hold the values printed in the report.
            /// </summary>
            public bool isOperate;
            public double PrimaryValue;
            public double SecondaryValue;
        }
    }
}
