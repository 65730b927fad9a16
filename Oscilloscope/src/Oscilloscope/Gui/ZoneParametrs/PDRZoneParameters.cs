/*
 * Holds the settings of a zone check and computes three per-sample adaptive values from selected
 * current and voltage charts. They are a correction to the maximum sensitivity angle, a correction
 * to the angular width, and a current threshold that follows recorded current. Each method returns
 * its neutral value (0, or the fixed current setpoint) until its flag is on, its charts are set
 * and the index is past the first period. The current threshold is held at a fraction of an
 * earlier current unless IsToResetMemory sees a drop or a surge, which returns it to the setpoint.
 * Lags in milliseconds become sample counts by dividing by the X of the chart's second point.
 */
using Oscilloscope.Data.CalculatedSignals;
using Oscilloscope.Data.CalculatedSignals.Angle;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Oscilloscope.Gui.ZoneParametrs
{
    public class PDRZoneParameters 
    {
        // Уставка I0 первичная
        public double PrimaryCurrentThreshold = 50; // 50 А 

        // Уставка I0 вторичная
        public double SecondaryCurrentThreshold = 0.833; // 0.833 А

        // Угол максимальной чувствительности
        public double MaximumSensitivityAngleThreshold = -45; //DEG

        //Интревал интегрирования тока для угла максимальной чувствительности
        public int TimeLagAdaptiveMaximumSensitivityAngle = 200; //мс

        //Уставка сигнала КЗРП
        public double ShortCircuitCurrentThreshold = 10000; //A

        public bool IsVisibleForVectorChart = false;

        public bool IsVisibleForComplexChart = false;

        public bool IsActivatedAdaptivePDR = false;

        public bool IsDisplayStandardAndAdaptivePDR = false;

        //Адаптивный угол максимальной чувствительности
        public bool IsActivatedAdaptiveMaxSensAngle = false;

        public ChartViewModel UsedVoltageForMaxSensAngle = null;

        public ChartViewModel UsedCurrentForMaxSensAngle = null;

        //Адаптивная ширина 3I0
        public bool IsActivatedAdaptiveWidthZone = false;

        public ChartViewModel UsedCurrentForWidthZone = null;

        //Адаптивная уставка по току
        public bool IsActivatedAdaptiveCurrentZone = false;

        public ChartViewModel UsedCurrentForAdaptiveCurrentZone = null;

        /// <summary>
        /// Multiplies the remembered current: 0.8 times 2.0 A gives 1.6 A, but never below the
        /// fixed setpoint.
        /// </summary>
        public double SafetyFactor = 0.8; //коэффициент запаса для тока

        /// <summary>
        /// Divided by Points[1].X of the current chart to get samples, so at 1 ms spacing 200 gives
        /// 200 samples. The reset checks use it as their window length too.
        /// </summary>
        public int TimeLagAdaptiveCurrentZone = 200; //мс

        public enum CalculateType
        {
            SetTimeBefore,
            MinimumCurrunt
        }

        public class CurrentSetpointType
        {
            public CalculateType Type { get; set; }

            public string Name { get; set; }
        }

        public static List<CurrentSetpointType> AdaptiveCurrentZoneTypes = new List<CurrentSetpointType>
        {
            new CurrentSetpointType(){ Type = CalculateType.SetTimeBefore, Name = "Фиксированное время назад"},
            new CurrentSetpointType(){ Type = CalculateType.MinimumCurrunt, Name = "Минимальное значение тока за указанный промежуток"},
        };

        /// <summary>
        /// Starts as the first option. The methods compare only its Type.
        /// </summary>
        public CurrentSetpointType AdaptiveCurrentZoneType = AdaptiveCurrentZoneTypes[0];

        /// <summary>
        /// With the low border off, CalculateAdaptiveCurrentThreshold always returns the fixed
        /// setpoint.
        /// </summary>
        public bool IsAdaptiveCurrentThresholdLowBorder = true;
        public bool IsAdaptiveCurrentThresholdUpperBorder = true;

        /// <summary>
        /// Upper limit for the reset check. It is multiplied by the chart's transformation ratio
        /// when TransformationRatioChecked is true.
        /// </summary>
        public double NominalCurrent = 1; //1A
        internal double CalculateMaxSensAngleCorrect(ref FileViewModel fileViewModel, double x, int pointIndex)
        {
            int countPointPeriod = fileViewModel.Data.CountPointPeriod;
            int frequency = fileViewModel.Data.Frequency;

            double res = 0;
            if (IsActivatedAdaptiveMaxSensAngle && UsedVoltageForMaxSensAngle != null &&
                UsedCurrentForMaxSensAngle != null && pointIndex > countPointPeriod)
            {
                int lagPointIndex;
                // Needs the lag plus one period of history (1000 / frequency ms, 20 ms at 50 Hz).
                // Otherwise the sample at the end of the first period is used.
                if (x > TimeLagAdaptiveMaximumSensitivityAngle + (1000.0 / frequency))
                {
                    // Points[1].X serves as the sample spacing. At 1 ms, x = 500 with a 200 ms lag
                    // gives index 300.
                    lagPointIndex = (int)((x - TimeLagAdaptiveMaximumSensitivityAngle) / UsedVoltageForMaxSensAngle.ChartOne.Points[1].X);

                    res = UsedCurrentForMaxSensAngle.ChartOne.ComplexValues[lagPointIndex].A1.Phase -
                        UsedVoltageForMaxSensAngle.ChartOne.ComplexValues[lagPointIndex].A1.Phase;
                }
                else
                {
                    res = UsedCurrentForMaxSensAngle.ChartOne.ComplexValues[countPointPeriod].A1.Phase -
                        UsedVoltageForMaxSensAngle.ChartOne.ComplexValues[countPointPeriod].A1.Phase;
                }

                // Radians to degrees (180/π).
                res *= 57.29577951308232;

                // A single wrap into [-180, 180]: 200° becomes -160°.
                if (res > 180)
                {
                    res -= 360;
                }

                if (res < -180)
                {
                    res += 360;
                }

                // The correction is half the angle, capped at ±10°. 12° gives 6, while -160° gives
                // -80 and is capped to -10.
                res = res / 2;

                if (res < -10)
                {
                    res = -10;
                }

                if (res > 10)
                {
                    res = 10;
                }
            }

            return res;
        }

        internal double CalculateAngleWidthCorrect(ref FileViewModel fileViewModel, int pointIndex)
        {
            int countPointPeriod = fileViewModel.Data.CountPointPeriod;

            double res = 0;
            if (IsActivatedAdaptiveWidthZone && UsedCurrentForWidthZone != null && pointIndex > countPointPeriod)
            {
                double transformationRatio = UsedCurrentForWidthZone.TransformationRatio;
                res = UsedCurrentForWidthZone.ChartOne.ComplexValues[pointIndex].A1.Magnitude;

                // Scaled by the chart's ratio when TransformationRatioChecked is false, before
                // comparing with ShortCircuitCurrentThreshold.
                res = (fileViewModel.TransformationRatioChecked == true) ? res : res * transformationRatio;

                // Computes 1 / (4·sqrt(1 + Ik / I)) radians, then converts to degrees. I = Ik =
                // 10000 gives 0.177 rad ≈ 10.1°, which is capped to 10. I = 2500 gives 0.112 rad ≈
                // 6.4°. Zero current makes 1/res infinite and the result 0.
                res /= ShortCircuitCurrentThreshold;
                res = 1 + 1 / res;
                res = 4 * Math.Sqrt(res);
                res = 1 / res;
                res *= 57.29577951308232;

                if (res > 10)
                {
                    res = 10;
                }
            }

            return res;
        }
        
        internal double CalculateAdaptiveCurrentThreshold(ref FileViewModel fileViewModel, double x, int pointIndex)
        {
            int countPointPeriod = fileViewModel.Data.CountPointPeriod;
            // The setpoint comes from fileViewModel.PDRParameters, not from this instance's
            // fields. It is the primary value when TransformationRatioChecked is true, else the
            // secondary one.
            double Ithresh = (fileViewModel.TransformationRatioChecked == true) ? fileViewModel.PDRParameters.PrimaryCurrentThreshold :
                fileViewModel.PDRParameters.SecondaryCurrentThreshold;

            double res = Ithresh;
            if (IsActivatedAdaptiveCurrentZone && UsedCurrentForAdaptiveCurrentZone != null && pointIndex > countPointPeriod)
            {
                int subtrahendFix = (int)(TimeLagAdaptiveCurrentZone / UsedCurrentForAdaptiveCurrentZone.ChartOne.Points[1].X);
                
                if (AdaptiveCurrentZoneType.Type == CalculateType.SetTimeBefore)
                {
                    // Too early for the full lag, so fall back to the sample at the end of the
                    // first period.
                    if (pointIndex - subtrahendFix >= countPointPeriod)
                    {
                        res = UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[pointIndex - subtrahendFix].A1.Magnitude;
                    }
                    else
                    {
                        res = UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[countPointPeriod].A1.Magnitude;
                    }
                }
                else
                {
                    if (pointIndex - subtrahendFix >= countPointPeriod)
                    {
                        // The minimum runs from pointIndex - subtrahendFix up to, but not
                        // including, the sample 100 ms before x. At 1 ms, x = 500 and a 200 ms lag
                        // scan 300 to 399. If windowEndIndex is not past the start, only the start
                        // sample counts.
                        int windowEndIndex = (int)((x - 100) / UsedCurrentForAdaptiveCurrentZone.ChartOne.Points[1].X);

                        res = UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[pointIndex - subtrahendFix].A1.Magnitude;
                        for (int num = pointIndex - subtrahendFix; num < windowEndIndex; num++)
                        {
                            if (UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[num].A1.Magnitude < res)
                            {
                                res = UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[num].A1.Magnitude;
                            }
                        }
                    }
                    else
                    {
                        res = UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[countPointPeriod].A1.Magnitude;
                    }
                }
                
                // A remembered 2.0 A gives 1.6 A. A remembered 0.9 A gives 0.72, which is raised
                // to a 0.833 A setpoint.
                if (IsToResetMemory(ref fileViewModel, pointIndex) == false && IsAdaptiveCurrentThresholdLowBorder)
                {
                    res = SafetyFactor * res;
                    res = (res < Ithresh) ? Ithresh : res;
                }
                else //сбрасываем в установку 
                {
                    res = Ithresh;
                }
            }            

            return res;
        }

        /// <summary>
        /// Проверка условий сброса памяти (возврата к уставке)
        /// </summary>
        /// <param name="pointIndex">Индекс расчетной точки</param>
        /// <returns>true - происходит сброс памяти (возврат к уставке) </returns>
        private bool IsToResetMemory(ref FileViewModel fileViewModel, int pointIndex) 
        {
            int countPointPeriod = fileViewModel.Data.CountPointPeriod;
            double Ithresh = (fileViewModel.TransformationRatioChecked == true) ? fileViewModel.PDRParameters.PrimaryCurrentThreshold :
                fileViewModel.PDRParameters.SecondaryCurrentThreshold;
        
            // Проверка условия нижней границы уставки
            bool r1 = false;
            // Needs UsedCurrentForAdaptiveCurrentZone to be non-null, which its caller checks
            // before calling.
            int NumberPoint = (int)(TimeLagAdaptiveCurrentZone / UsedCurrentForAdaptiveCurrentZone.ChartOne.Points[1].X);
            if (IsAdaptiveCurrentThresholdLowBorder)
            {
                if (pointIndex >= countPointPeriod)
                {
                    if (pointIndex - NumberPoint >= countPointPeriod)
                    {
                        // r1 is set by any magnitude below the setpoint within the last
                        // NumberPoint samples, or since the first period when less history exists.
                        for (int i = pointIndex - NumberPoint + 1; i <= pointIndex; i++)
                        {
                            if (UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[i].A1.Magnitude < Ithresh)
                            {
                                r1 = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = countPointPeriod + 1; i <= pointIndex; i++)
                        {
                            if (UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[i].A1.Magnitude < Ithresh)
                            {
                                r1 = true;
                                break;
                            }
                        }
                    }
                }
            }
            
            // Проверка условия верхней границы уставки
            bool r2 = false;
            if (IsAdaptiveCurrentThresholdUpperBorder)
            {
                if (pointIndex >= countPointPeriod)
                {
                    double transformationRatio = UsedCurrentForAdaptiveCurrentZone.TransformationRatio;

                    double Imax = (fileViewModel.TransformationRatioChecked == true)? NominalCurrent * transformationRatio : NominalCurrent;

                    var values = UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues;
                    
                    // With six lags of history, the last five lags are scanned, each sample
                    // against the one a lag earlier. Six keeps i - NumberPoint at or above
                    // countPointPeriod + 1.
                    if (pointIndex - 6 * NumberPoint >= countPointPeriod)
                    {
                        for (int i = pointIndex - 5 * NumberPoint + 1; i <= pointIndex; i++)
                        {
                            // A surge is a magnitude above Imax or above three times the
                            // reference, so 3.1 A after 1.0 A one lag earlier counts.
                            if (values[i].A1.Magnitude > Imax || values[i].A1.Magnitude > 3 * values[i - NumberPoint].A1.Magnitude)
                            {
                                r2 = true;
                                break;
                            }
                        }
                    }
                    else if (pointIndex - NumberPoint >= countPointPeriod)
                    {
                        // Samples within the first lag after the first period compare with the
                        // sample at countPointPeriod. Later samples compare with the one a lag
                        // earlier.
                        for (int i = countPointPeriod + 1; i <= NumberPoint + countPointPeriod; i++)
                        {
                            if (values[i].A1.Magnitude > Imax || values[i].A1.Magnitude > 3 * values[countPointPeriod].A1.Magnitude)
                            {
                                r2 = true;
                                break;
                            }
                        }

                        for (int i = NumberPoint + countPointPeriod + 1; i <= pointIndex; i++)
                        {
                            if (values[i].A1.Magnitude > Imax || values[i].A1.Magnitude > 3 * values[i - NumberPoint].A1.Magnitude)
                            {
                                r2 = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With less than one lag of history, every sample compares with the one at
                        // countPointPeriod.
                        for (int i = countPointPeriod + 1; i <= pointIndex; i++)
                        {
                            if (values[i].A1.Magnitude > Imax || values[i].A1.Magnitude > 3 * values[countPointPeriod].A1.Magnitude)
                            {
                                r2 = true;
                                break;
                            }
                        }
                    }
                }
            }

            // Either border condition resets the memory to the setpoint.
            return r1 || r2;
        }
    }
}
