/*
 * Holds the settings of an angle sector zone and computes, for each sample of a recording, a
 * positive boundary (1BS) and a negative boundary (2BS) in degrees. The adaptive mode is tested
 * first. It reads the boundary from a selected chart, or derives it from an angle signal built out
 * of six voltage charts. The without-delay mode halves the fixed threshold when the angle signal
 * changes sign within half a period. Otherwise the fixed AngleOperationThreshold is used. Both
 * boundary methods work on one private angle signal and one private 200 ms sample count, and both
 * are computed lazily.
 */
using Oscilloscope.Data.CalculatedSignals;
using Oscilloscope.Data.CalculatedSignals.Angle;
using OxyPlot;
using System;
using System.Collections.Generic;

namespace Oscilloscope.Gui.ZoneParametrs
{
    /// <summary>
    /// An instance keeps the zone settings and also caches that persist across calls. The static
    /// list of algorithms is shared by all instances, and each instance starts with its first
    /// entry, Signal.
    /// </summary>
    public class AngleZoneParameters
    {
        /// <summary>
        /// Signal takes the boundary straight from a selected chart. Calculated derives it from the
        /// angle signal built out of the six voltage charts.
        /// </summary>
        public enum UsedTypeForZone
        {
            Signal,
            Calculated
        }

        public bool IsVisibleForVectorChart = false;

        /// <summary>
        /// Порог срабатывания углового сектора
        /// </summary>
        public double AngleOperationThreshold = 14;

        /// <summary>
        /// Порог, при котором срабатывает блокировка углового сектора
        /// </summary>
        public double AngleBlockedThreshold = 35;

        /// <summary>
        /// Флаг активации адаптивного алгоритма
        /// </summary>
        public bool IsActivateAdaptive = false;

        /// <summary>
        /// Флаг активации алгоритма без задержки
        /// </summary>
        public bool IsActivateWithoutDelay = false;

         public bool IsChangeScaleForVectorChart = false;

        /// <summary>
        /// Используемый график + боковой от IA1
        /// </summary>
        public ChartViewModel UsedAngleThreshold_1BS = null;

        /// <summary>
        /// Используемый график + боковой от IA2
        /// </summary>
        public ChartViewModel UsedAngleThreshold_2BS = null;

        #region Расчёт границы срабатывания углового сектора
        /// <summary>
        /// Используемый +график напряжения с первой подстанции для расчёта угла разнонаправленности
        /// </summary>
        public ChartViewModel UsedUa_1BS = null;

        /// <summary>
        /// Используемый +график напряжения с первой подстанции для расчёта угла разнонаправленности
        /// </summary>
        public ChartViewModel UsedUb_1BS = null;

        /// <summary>
        /// Используемый +график напряжения с первой подстанции для расчёта угла разнонаправленности
        /// </summary>
        public ChartViewModel UsedUc_1BS = null;

        /// <summary>
        /// Используемый +график напряжения с второй подстанции для расчёта угла разнонаправленности
        /// </summary>
        public ChartViewModel UsedUa_2BS = null;

        /// <summary>
        /// Используемый +график напряжения с второй подстанции для расчёта угла разнонаправленности
        /// </summary>
        public ChartViewModel UsedUb_2BS = null;

        /// <summary>
        /// Используемый +график напряжения с второй подстанции для расчёта угла разнонаправленности
        /// </summary>
        public ChartViewModel UsedUc_2BS = null;
        #endregion

        /// <summary>
        /// Отслеживаем, нужно ли обновлять данные в расчётных графиках
        /// </summary>
        public bool IsUpdateCalculatedSignals = false; 

        #region Перечень возможных способов выбора порога пуска
        /// <summary>
        /// Статический список, определяющий все возможные способы выбора порога 
        /// срабатывания пуска в РЗА
        /// </summary>
        public static List<SetpointZoneDetectionAlgorithm> ZoneDetectionAlgorithms = new List<SetpointZoneDetectionAlgorithm>
        {
            new SetpointZoneDetectionAlgorithm(){ Type = UsedTypeForZone.Signal, Name = "Сигнал из осциллограммы"},
            new SetpointZoneDetectionAlgorithm(){ Type = UsedTypeForZone.Calculated, Name = "Расчёт на основе напряжений"},
        };

        /// <summary>
        /// Выбранный способ определения порога сработка
        /// </summary>
        public SetpointZoneDetectionAlgorithm UsedSetpointAlgorithm = ZoneDetectionAlgorithms[0];

        /// <summary>
        /// Описание способа выбора порога пуска в РЗА
        /// </summary>
        public class SetpointZoneDetectionAlgorithm
        {
            /// <summary>
            /// The threshold methods compare only this Type against UsedSetpointAlgorithm.Type.
            /// Name is the text shown for the option.
            /// </summary>
            public UsedTypeForZone Type { get; set; }

            public string Name { get; set; }
        }
        #endregion

        #region Расчет угла разнонаправленности от двух стойки
        /// <summary>
        /// Данные сигналов для формулы
        /// </summary>
        private Dictionary<string, CalculatedSignalData.FormulaInputValue> mSourceSignals;

        /// <summary>
        /// Рассчитанный сигнал угла разнонаправленности
        /// </summary>
        private ChartViewModel twoSignalsAngle = null;
        #endregion


        /// <summary>
        /// Внутренее поле, в котором хранится количество точек для задержки адаптива
        /// </summary>
        private int mNumberPointsPer200ms = 0;

        /// <summary>
        /// Расчет порога углового сектора
        /// </summary>
        /// <param name="pointIndex">Индекс расчётной точки</param>
        /// <returns>Расчитанное пороговое значение угла</returns>
        internal double CalculateAngleThreshold_1BS(ref FileViewModel fileViewModel, int pointIndex)
        {
            // Returns the positive sector boundary in degrees for one sample. fileViewModel is
            // only read here and passed on, never reassigned.
            int startPoint, endPoint;
            int frequency = fileViewModel.Data.Frequency;
            int countPointPeriod = fileViewModel.Data.CountPointPeriod;

            // res starts at 0. Any branch that finds no data returns 0, not the fixed threshold.
            double res = 0;
            // Adaptive mode is checked first, so when both flags are set the without-delay branch
            // never runs.
            if (IsActivateAdaptive)
            {
                if (UsedSetpointAlgorithm.Type == UsedTypeForZone.Signal)
                {
                    if (IsActivateAdaptive && UsedAngleThreshold_1BS != null)
                    {
                        // Reads the selected chart at the same index, with no delay. The chart
                        // must hold at least pointIndex + 1 complex values. If no chart is
                        // selected, res stays 0.
                        DataPoint angle = UsedAngleThreshold_1BS.ChartOne.ComplexValues[pointIndex].Point;
                        res = angle.Y;
                    }
                }
                else if (UsedSetpointAlgorithm.Type == UsedTypeForZone.Calculated)
                {
                    // The cached angle signal and IsUpdateCalculatedSignals are shared with
                    // CalculateAngleThreshold_2BS. Whichever method runs first after the flag is
                    // set rebuilds the signal and clears the flag; the other reuses the signal.
                    if (twoSignalsAngle == null || IsUpdateCalculatedSignals == true)
                    {
                        twoSignalsAngle = CalculateTwoSignalsAngle(ref fileViewModel);
                        IsUpdateCalculatedSignals = false;
                    }

                    // The signal is null when any of the six voltage charts is unset, and the
                    // boundary then stays 0.
                    if (twoSignalsAngle != null)
                    {
                        if (mNumberPointsPer200ms == 0)
                        {
                            // frequency * CountPointPeriod is samples per second, 1000 / it is
                            // milliseconds per sample, and 200 / that is samples in 200 ms. At 50
                            // Hz and 20 points per period: 1000 samples/s, 1 ms each, 200 points.
                            // The value is computed once, kept while non-zero, and shared with
                            // CalculateAngleThreshold_2BS.
                            double multiple = frequency * countPointPeriod;
                            multiple = 1000 / multiple;
                            multiple = 200 / multiple;

                            // The cast truncates, so a quotient of 199.9 becomes 199 points. Zero
                            // means the count has not been computed yet.
                            mNumberPointsPer200ms = (int)(multiple);
                        }

                        // The boundary follows the angle 200 ms earlier. With 200 points per 200
                        // ms, pointIndex 500 reads sample 300.
                        if (pointIndex >= mNumberPointsPer200ms)
                        {
                            DataPoint angle = twoSignalsAngle.ChartOne.ComplexValues[pointIndex - mNumberPointsPer200ms].Point;
                            double value = angle.Y;

                            // Maps the delayed angle to a boundary that meets at each range edge.
                            // -20° gives 15, -5° gives 10 and 0° gives 8. 3° gives 2.966 + 151.4 /
                            // 30.07 ≈ 8.0, 5° gives about 4.0 and 15° about 3.0. An angle outside
                            // [-180, 180), or NaN, matches no branch and leaves 0.
                            if (value >= -180 && value < -10)
                            {
                                res = 15;
                            }
                            else if (value >= -10 && value < -3)
                            {
                                res = 5 - value;
                            }
                            else if (value >= -3 && value < 3)
                            {
                                res = 8;
                            }
                            else if (value >= 3 && value < 15)
                            {
                                res = 2.966 + 151.4 / Math.Pow(value, 3.098);
                            }
                            else if (value >= 15 && value < 180)
                            {
                                res = 3;
                            }
                        }
                        else if (pointIndex >= countPointPeriod)
                        {
                            // Until 200 ms of history exist, every index uses the angle at the
                            // last sample of the first period. Before one full period, res stays
                            // 0.
                            DataPoint angle = twoSignalsAngle.ChartOne.ComplexValues[countPointPeriod - 1].Point;
                            double value = angle.Y;

                            // Same mapping as above, applied to that fixed sample.
                            if (value >= -180 && value < -10)
                            {
                                res = 15;
                            }
                            else if (value >= -10 && value < -3)
                            {
                                res = 5 - value;
                            }
                            else if (value >= -3 && value < 3)
                            {
                                res = 8;
                            }
                            else if (value >= 3 && value < 15)
                            {
                                res = 2.966 + 151.4 / Math.Pow(value, 3.098);
                            }
                            else if (value >= 15 && value < 180)
                            {
                                res = 3;
                            }
                        }
                    }
                }
            }
            else if (IsActivateWithoutDelay)
            {
                // Without-delay mode uses the calculated angle signal whatever
                // UsedSetpointAlgorithm is set to.
                if (twoSignalsAngle == null || IsUpdateCalculatedSignals == true)
                {
                    twoSignalsAngle = CalculateTwoSignalsAngle(ref fileViewModel);
                    IsUpdateCalculatedSignals = false;
                }

                // If the signal can't be built, the result here is 0, not AngleOperationThreshold.
                if (twoSignalsAngle != null)
                {
                    if (mNumberPointsPer200ms == 0)
                    {
                        double multiple = frequency * countPointPeriod;
                        multiple = 1000 / multiple;
                        multiple = 200 / multiple;

                        mNumberPointsPer200ms = (int)(multiple);
                    }

                    // Set when some sample in the window is slightly negative now but lay between
                    // 3° and AngleBlockedThreshold half a period earlier.
                    bool needDecreaseThreshold = false;

                    // This lower bound keeps num - countPointPeriod / 2 non-negative across the whole
                    // window. The window spans mNumberPointsPer200ms + 1 samples, ending at
                    // pointIndex.
                    if (pointIndex >= mNumberPointsPer200ms + countPointPeriod/2)
                    {
                        startPoint = pointIndex - mNumberPointsPer200ms;
                        endPoint = pointIndex;
                        for (int num = startPoint; num <= endPoint; num++)
                        {
                            DataPoint angle = twoSignalsAngle.ChartOne.ComplexValues[num].Point;
                            // Take AngleBlockedThreshold 35 and 20 points per period. A sample at
                            // -5° whose value 10 samples earlier was 12° sets the flag. A sample
                            // at -40° now, or one that was 2° earlier, does not.
                            if (angle.Y < 0 && angle.Y > -AngleBlockedThreshold)
                            {
                               angle = twoSignalsAngle.ChartOne.ComplexValues[num - countPointPeriod / 2].Point;
                               if (angle.Y > 3 && angle.Y < AngleBlockedThreshold)
                               {
                                  needDecreaseThreshold = true;
                                  // One match is enough, and the rest of the window is skipped.
                                  break;
                               }
                            }
                        }
                    }
                    else if (pointIndex >= countPointPeriod * 3/2)
                    {
                        // Early on, the scan starts at one and a half periods. That is the first
                        // index whose half-period look-back is at least countPointPeriod: with 20
                        // points, 30 reads back to 20. Below that index no scan runs and the full
                        // threshold is returned.
                        startPoint = countPointPeriod * 3 / 2;
                        endPoint = pointIndex;

                        for (int num = startPoint; num <= endPoint; num++)
                        {
                            DataPoint angle = twoSignalsAngle.ChartOne.ComplexValues[num].Point;
                            if (angle.Y < 0 && angle.Y > -AngleBlockedThreshold)
                            {
                                angle = twoSignalsAngle.ChartOne.ComplexValues[num - countPointPeriod / 2].Point;
                                if (angle.Y > 3 && angle.Y < AngleBlockedThreshold)
                                {
                                    needDecreaseThreshold = true;
                                    break;
                                }
                            }
                        }
                    }
                            
                    
                    if (needDecreaseThreshold)
                    {
                        // The default 14 becomes 7.
                        res = AngleOperationThreshold / 2;
                    }
                    else
                    {
                        res = AngleOperationThreshold;
                    }
                }
            }
            else
            {
                // With neither mode set, the fixed threshold is returned with no signal lookups
                // and no index limits.
                res = AngleOperationThreshold;
            }

            return res;
        }


        /// <summary>
        /// Расчет порога углового сектора
        /// </summary>
        /// <param name="pointIndex">Индекс расчётной точки</param>
        /// <returns>Расчитанное пороговое значение угла</returns>
        internal double CalculateAngleThreshold_2BS(ref FileViewModel fileViewModel, int pointIndex)
        {
            // Every branch yields the negative counterpart of CalculateAngleThreshold_1BS,
            // including -AngleOperationThreshold when no mode is active.
            int startPoint, endPoint;
            int frequency = fileViewModel.Data.Frequency;
            int countPointPeriod = fileViewModel.Data.CountPointPeriod;

            double res = 0;
            if (IsActivateAdaptive)
            {
                if (UsedSetpointAlgorithm.Type == UsedTypeForZone.Signal)
                {
                    if (IsActivateAdaptive && UsedAngleThreshold_2BS != null)
                    {
                        // Unlike the calculated branch, this value is returned as read, not
                        // negated. The sign therefore comes from that chart's data.
                        DataPoint angle = UsedAngleThreshold_2BS.ChartOne.ComplexValues[pointIndex].Point;
                        res = angle.Y;
                    }
                }
                else if (UsedSetpointAlgorithm.Type == UsedTypeForZone.Calculated)
                {
                    if (twoSignalsAngle == null || IsUpdateCalculatedSignals == true)
                    {
                        twoSignalsAngle = CalculateTwoSignalsAngle(ref fileViewModel);
                        IsUpdateCalculatedSignals = false;
                    }

                    if (twoSignalsAngle != null)
                    {
                        if (mNumberPointsPer200ms == 0)
                        {
                            double multiple = frequency * countPointPeriod;
                            multiple = 1000 / multiple;
                            multiple = 200 / multiple;

                            mNumberPointsPer200ms = (int)(multiple);
                        }

                        if (pointIndex >= mNumberPointsPer200ms)
                        {
                            // The same 200 ms delay as the positive boundary. Before 200 ms it
                            // falls back to the first period's last sample, and before one period
                            // it returns 0.
                            DataPoint angle = twoSignalsAngle.ChartOne.ComplexValues[pointIndex - mNumberPointsPer200ms].Point;
                            double value = angle.Y;

                            // The negative boundary is the sign-reversed mirror of
                            // CalculateAngleThreshold_1BS: -3 below -15°, a curve up to -3°, -8
                            // around zero, then -5 - value reaching -15 at 10°, then -15. Angles
                            // outside [-180, 180) leave 0.
                            if (value >= -180 && value < -15)
                            {
                                res = -3;
                            }
                            else if (value >= -15 && value < -3)
                            {
                                // -5° gives -2.966 - 151.4 / 5^3.098 ≈ -4.0. -3° gives about -8.0
                                // and -15° about -3.0, so the curve meets the neighbouring ranges.
                                res = -2.966 - 151.4 / Math.Pow(-value, 3.098);
                            }
                            else if (value >= -3 && value < 3)
                            {
                                res = -8;
                            }
                            else if (value >= 3 && value < 10)
                            {
                                // 3° gives -8 and 10° gives -15.
                                res = -5 - value;
                            }
                            else if (value >= 10 && value < 180)
                            {
                                res = -15;
                            }
                        }
                        else if (pointIndex >= countPointPeriod)
                        {
                            // Until 200 ms of history exist, the angle at the last sample of the
                            // first period is used.
                            DataPoint angle = twoSignalsAngle.ChartOne.ComplexValues[countPointPeriod - 1].Point;
                            double value = angle.Y;

                            if (value >= -180 && value < -15)
                            {
                                res = -3;
                            }
                            else if (value >= -15 && value < -3)
                            {
                                res = -2.966 - 151.4 / Math.Pow(-value, 3.098);
                            }
                            else if (value >= -3 && value < 3)
                            {
                                res = -8;
                            }
                            else if (value >= 3 && value < 10)
                            {
                                res = -5 - value;
                            }
                            else if (value >= 10 && value < 180)
                            {
                                res = -15;
                            }
                        }
                    }
                }
            }
            else if (IsActivateWithoutDelay)
            {
                if (twoSignalsAngle == null || IsUpdateCalculatedSignals == true)
                {
                    twoSignalsAngle = CalculateTwoSignalsAngle(ref fileViewModel);
                    IsUpdateCalculatedSignals = false;
                }

                if (twoSignalsAngle != null)
                {
                    if (mNumberPointsPer200ms == 0)
                    {
                        double multiple = frequency * countPointPeriod;
                        multiple = 1000 / multiple;
                        multiple = 200 / multiple;

                        mNumberPointsPer200ms = (int)(multiple);
                    }

                    bool needDecreaseThreshold = false;

                    if (pointIndex >= mNumberPointsPer200ms + countPointPeriod/2)
                    {
                        startPoint = pointIndex - mNumberPointsPer200ms;
                        endPoint = pointIndex;
                        for (int num = startPoint; num <= endPoint; num++)
                        {
                            DataPoint angle = twoSignalsAngle.ChartOne.ComplexValues[num].Point;
                            // Mirror of the positive test. It flags a sample between 0 and
                            // AngleBlockedThreshold now whose value half a period earlier lay
                            // between -AngleBlockedThreshold and -3°.
                            if (angle.Y > 0 && angle.Y < AngleBlockedThreshold)
                            {
                                angle = twoSignalsAngle.ChartOne.ComplexValues[num - countPointPeriod / 2].Point;
                                if (angle.Y < -3 && angle.Y > -AngleBlockedThreshold)
                                {
                                    needDecreaseThreshold = true;
                                    break;
                                }
                            }
                        }
                    }
                    else if (pointIndex >= countPointPeriod * 3/2)
                    {
                        // The same one-and-a-half-period start as the positive boundary, so the
                        // look-back never reads below countPointPeriod.
                        startPoint = countPointPeriod * 3 / 2;
                        endPoint = pointIndex;

                        for (int num = startPoint; num <= endPoint; num++)
                        {
                            DataPoint angle = twoSignalsAngle.ChartOne.ComplexValues[num].Point;
                            if (angle.Y > 0 && angle.Y < AngleBlockedThreshold)
                            {
                                angle = twoSignalsAngle.ChartOne.ComplexValues[num - countPointPeriod / 2].Point;
                                if (angle.Y < -3 && angle.Y > -AngleBlockedThreshold)
                                {
                                    needDecreaseThreshold = true;
                                    break;
                                }
                            }
                        }
                    }
                            
                    
                    if (needDecreaseThreshold)
                    {
                        // The default 14 gives -7.
                        res = -AngleOperationThreshold / 2;
                    }
                    else
                    {
                        res = -AngleOperationThreshold;
                    }
                }
            }
            else
            {
                // With neither mode set, the negated fixed threshold is returned with no lookups.
                res = -AngleOperationThreshold;
            }

            return res;
        }


        #region Расчет угла разнонаправленности от двух стойки
        /// <summary>
        /// Рассчет угла разнонаправленности
        /// </summary>
        /// <param name="fileViewModel">Связанный файл осциллограммы</param>
        /// <returns>ChartViewModel, содержащий расчитанный результат</returns>
        private ChartViewModel CalculateTwoSignalsAngle(ref FileViewModel fileViewModel)
        {
            // Stays null unless all six voltage charts are set, and the threshold methods treat
            // null as no data.
            ChartViewModel res = null;

            if (UsedUa_1BS != null && UsedUa_2BS != null && UsedUb_1BS != null
                && UsedUb_2BS != null && UsedUc_1BS != null && UsedUc_2BS != null)
            {
                // Rebuilt on each call, replacing the previous inputs. The capacity of 9 matches
                // the nine entries added below.
                mSourceSignals = new Dictionary<string, CalculatedSignalData.FormulaInputValue>(9);
                // The only entry with no chart; it passes the number 1 instead.
                mSourceSignals.Add("TwoSignalsAngleValue", new CalculatedSignalData.FormulaInputValue(null, 1));
                mSourceSignals.Add("1.Ua", new CalculatedSignalData.FormulaInputValue(UsedUa_1BS.ChartOne, null));
                mSourceSignals.Add("1.Ub", new CalculatedSignalData.FormulaInputValue(UsedUb_1BS.ChartOne, null));
                mSourceSignals.Add("1.Uc", new CalculatedSignalData.FormulaInputValue(UsedUc_1BS.ChartOne, null));
                mSourceSignals.Add("2.Ua", new CalculatedSignalData.FormulaInputValue(UsedUa_2BS.ChartOne, null));
                mSourceSignals.Add("2.Ub", new CalculatedSignalData.FormulaInputValue(UsedUb_2BS.ChartOne, null));
                mSourceSignals.Add("2.Uc", new CalculatedSignalData.FormulaInputValue(UsedUc_2BS.ChartOne, null));
                // 1.X and 2.X reuse the phase A chart of each side.
                mSourceSignals.Add("1.X", new CalculatedSignalData.FormulaInputValue(UsedUa_1BS.ChartOne, null));
                mSourceSignals.Add("2.X", new CalculatedSignalData.FormulaInputValue(UsedUa_2BS.ChartOne, null));

                TwoSignalsAngleFormula formula = new TwoSignalsAngleFormula();
                // The signal takes its arms and frequency from the side 1 phase A chart, and its
                // DFT coefficient and points per period from the file. Because the result is
                // cached, later changes to the inputs show up only after IsUpdateCalculatedSignals
                // is set.
                res = new ChartViewModel(fileViewModel, new CalculatedSignalData("TwoSignalsAngle",
                    UsedUa_1BS.ChartOne.arms, UsedUa_1BS.ChartOne.Frequency, formula, mSourceSignals, fileViewModel.Data.CoefficientDFT, fileViewModel.Data.CountPointPeriod));
            }

            return res;
        }
        #endregion
    }
}
