/*
 * Computes three per-sample adaptive adjustments from settings held in public fields. The first is
 * a maximum-sensitivity angle correction taken from the current-to-voltage phase difference at a
 * lagged sample. The second is a width angle that grows with current magnitude. The third is a
 * current threshold that follows an earlier or minimum current. Each returns its neutral value (0,
 * or the base threshold) when its flag is off, a chart is unset, or pointIndex lies within the
 * first period. Times become sample counts by dividing by Points[1].X of the chart used.
 */
using System;
using System.Collections.Generic;
using Oscilloscope.Common;

namespace Oscilloscope.Gui.ZoneParameters
{
    public class PDRZoneParameters
    {
        /// <summary>
        /// Choices for AdaptiveCurrentZoneType. Only Type is compared, and any Type other than
        /// SetTimeBefore takes the minimum-current path.
        /// </summary>
        public static List<CurrentSetpointType> AdaptiveCurrentZoneTypes = new List<CurrentSetpointType>
        {
            new CurrentSetpointType {
                Type = CalculateType.SetTimeBefore,
                Name = "Фиксированное время назад"
            },
            new CurrentSetpointType {
                Type = CalculateType.MinimumCurrunt,
                Name = "Минимальное значение тока за указанный промежуток"
            },
        };
        public enum CalculateType
        {
            SetTimeBefore,
            MinimumCurrunt,
        }
        public class CurrentSetpointType
        {
            public CalculateType Type { get; set; }
            public string Name { get; set; }
        }

        public bool IsVisibleForVectorChart = false;
        public bool IsVisibleForComplexChart = false;
        public bool IsActivatedAdaptivePDR = false;
        public bool IsDisplayStandardAndAdaptivePDR = false;
        /// <summary>
        /// Base current thresholds; the methods read them through fileViewModel.PDRParameters,
        /// taking the primary one when TransformationRatioChecked is set.
        /// </summary>
        public double PrimaryCurrentThreshold = 50;
        public double SecondaryCurrentThreshold = 0.833;
        public double MaximumSensitivityAngleThreshold = -45;
        public bool IsActivatedAdaptiveMaxSensAngle = false;
        /// <summary>
        /// Lag in the units of the chart X values; dividing it by Points[1].X gives a sample count.
        /// </summary>
        public int TimeLagAdaptiveMaximumSensitivityAngle = 200;
        /// <summary>
        /// Divisor in the width correction; a current equal to it gives a correction of about 10.
        /// </summary>
        public double ShortCircuitCurrentThreshold = 10000;
        public ChartViewModel UsedVoltageForMaxSensAngle = null;
        public ChartViewModel UsedCurrentForMaxSensAngle = null;
        public bool IsActivatedAdaptiveWidthZone = false;
        public ChartViewModel UsedCurrentForWidthZone = null;
        /// <summary>
        /// Multiplier applied to the remembered current before it is floored at the base threshold.
        /// </summary>
        public double SafetyFactor = 0.8;
        public bool IsActivatedAdaptiveCurrentZone = false;
        public int TimeLagAdaptiveCurrentZone = 200;
        public CurrentSetpointType AdaptiveCurrentZoneType = AdaptiveCurrentZoneTypes[0];
        public ChartViewModel UsedCurrentForAdaptiveCurrentZone = null;
        /// <summary>
        /// Clearing the lower-border flag makes the adaptive threshold always equal the base and
        /// skips the low-current reset check; clearing the upper-border flag skips only the rise
        /// check.
        /// </summary>
        public bool IsAdaptiveCurrentThresholdLowBorder = true;
        public bool IsAdaptiveCurrentThresholdUpperBorder = true;
        public double NominalCurrent = 1;

        /// <summary>
        /// Returns a correction in [-10, 10]: half of the current's phase minus the voltage's
        /// phase, taken TimeLagAdaptiveMaximumSensitivityAngle before x.
        /// </summary>
        internal double CalculateMaxSensAngleCorrect(FileViewModel fileViewModel, double x, int pointIndex)
        {
            int countPointPeriod = fileViewModel.FileData.CountPointPeriod;
            int Frequency = fileViewModel.FileData.Frequency;
            double maxSensAngleCorrect = 0;
            if (IsActivatedAdaptiveMaxSensAngle && UsedVoltageForMaxSensAngle != null
                && UsedCurrentForMaxSensAngle != null && pointIndex > countPointPeriod)
            {
                int pointIndexCalc;
                // x must exceed the lag plus 1000 / Frequency (20 for Frequency 50); otherwise the
                // sample at countPointPeriod is used. Points[1].X serves as the sample step, so x
                // = 500, a lag of 200 and a step of 1 read sample 300.
                if (x > TimeLagAdaptiveMaximumSensitivityAngle + 1000.0 / Frequency)
                {
                    pointIndexCalc = (int)((x - TimeLagAdaptiveMaximumSensitivityAngle) / UsedVoltageForMaxSensAngle.ChartOne.Points[1].X);
                    var calcPhase = UsedCurrentForMaxSensAngle.ChartOne.ComplexValues[pointIndexCalc].A1.Phase;
                    calcPhase -= UsedVoltageForMaxSensAngle.ChartOne.ComplexValues[pointIndexCalc].A1.Phase;
                    maxSensAngleCorrect = calcPhase;
                }
                else
                {
                    var calcPhase = UsedCurrentForMaxSensAngle.ChartOne.ComplexValues[countPointPeriod].A1.Phase;
                    calcPhase -= UsedVoltageForMaxSensAngle.ChartOne.ComplexValues[countPointPeriod].A1.Phase;
                    maxSensAngleCorrect = calcPhase;
                }
                // The difference passes through Rad2rangePi_Pi and Rad2Deg, then is halved and
                // clamped: 30 becomes 15 and is cut to 10.
                maxSensAngleCorrect = OscMath.Rad2Deg(OscMath.Rad2rangePi_Pi(maxSensAngleCorrect));
                maxSensAngleCorrect /= 2;
                if (maxSensAngleCorrect < -10)
                {
                    maxSensAngleCorrect = -10;
                }
                if (maxSensAngleCorrect > 10)
                {
                    maxSensAngleCorrect = 10;
                }
            }
            return maxSensAngleCorrect;
        }

        /// <summary>
        /// Returns a width correction of at most 10 that grows with the current magnitude at
        /// pointIndex.
        /// </summary>
        internal double CalculateAngleWidthCorrect(FileViewModel fileViewModel, int pointIndex)
        {
            int countPointPeriod = fileViewModel.FileData.CountPointPeriod;
            double angleWidthCorrect = 0;
            if (IsActivatedAdaptiveWidthZone && UsedCurrentForWidthZone != null && pointIndex > countPointPeriod)
            {
                var transformationRatio = UsedCurrentForWidthZone.TransformationRatio;
                var current = UsedCurrentForWidthZone.ChartOne.ComplexValues[pointIndex].A1.Magnitude;
                // The magnitude is used as is when TransformationRatioChecked is set, and
                // multiplied by the channel's ratio otherwise.
                angleWidthCorrect = fileViewModel.TransformationRatioChecked ? current : current * transformationRatio;
                angleWidthCorrect /= ShortCircuitCurrentThreshold;
                // With r as the current over ShortCircuitCurrentThreshold, the value is 1 / (4 *
                // sqrt(1 + 1 / r)) radians. r = 1 gives 0.177, about 10.1 after Rad2Deg, cut to
                // 10; r = 0.1 gives 0.0754, about 4.3; zero current makes the inner term infinite
                // and the result 0.
                angleWidthCorrect = 1 + 1 / angleWidthCorrect;
                angleWidthCorrect = 4 * Math.Sqrt(angleWidthCorrect);
                angleWidthCorrect = 1 / angleWidthCorrect;
                angleWidthCorrect = OscMath.Rad2Deg(angleWidthCorrect);
                if (angleWidthCorrect > 10)
                {
                    angleWidthCorrect = 10;
                }
            }
            return angleWidthCorrect;
        }

        /// <summary>
        /// Returns the base threshold, or SafetyFactor times a remembered current magnitude,
        /// floored at that base.
        /// </summary>
        internal double CalculateAdaptiveCurrentThreshold(FileViewModel fileViewModel, double x, int pointIndex)
        {
            var countPointPeriod = fileViewModel.FileData.CountPointPeriod;
            //если образцовый измерительный преобразователь
            double baseThreshold = fileViewModel.TransformationRatioChecked ? fileViewModel.PDRParameters.PrimaryCurrentThreshold
                : fileViewModel.PDRParameters.SecondaryCurrentThreshold;
            var threshold = baseThreshold;
            if (IsActivatedAdaptiveCurrentZone && UsedCurrentForAdaptiveCurrentZone != null && pointIndex  > countPointPeriod)
            {
                // Lag in samples: a TimeLagAdaptiveCurrentZone of 200 with a step of 1 gives 200.
                int pointIndexTimeLag = (int)(TimeLagAdaptiveCurrentZone / UsedCurrentForAdaptiveCurrentZone.ChartOne.Points[1].X);
                if (AdaptiveCurrentZoneType.Type == CalculateType.SetTimeBefore)
                {
                    // While the lag still reaches back into the first period, the sample at
                    // countPointPeriod is used instead.
                    if (pointIndex - pointIndexTimeLag >= countPointPeriod)
                    {
                        threshold = UsedCurrentForAdaptiveCurrentZone.ChartOne
                        .ComplexValues[pointIndex - pointIndexTimeLag].A1.Magnitude;
                    }
                    else
                    {
                        threshold = UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[countPointPeriod].A1.Magnitude;
                    }
                }
                else
                {
                    if (pointIndex - pointIndexTimeLag >= countPointPeriod)
                    {
                        // The window ends 100 units before x, in steps of the current channel.
                        // If that end is not after the start, the loop does not run and the
                        // lagged sample stands.
                        int windowEndIndex =(int)((x - 100) / UsedCurrentForAdaptiveCurrentZone.ChartOne.Points[1].X);
                        // Starts from the lagged sample and keeps the smallest magnitude from
                        // there up to, but not including, windowEndIndex.
                        threshold = UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[pointIndex - pointIndexTimeLag].A1.Magnitude;

                        for (int i = pointIndex - pointIndexTimeLag; i < windowEndIndex; i++)
                        {
                            if (UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[i].A1.Magnitude < threshold)
                            {
                                threshold = UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[i].A1.Magnitude;
                            }
                        }
                    }
                    else
                    {
                        threshold = UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[countPointPeriod].A1.Magnitude;
                    }
                }
                // IsToResetMemory is evaluated first; its result, or a cleared lower-border flag,
                // drops the memory. Otherwise a remembered 2.0 with SafetyFactor 0.8 gives 1.6,
                // while a remembered 0.9 gives 0.72, which is raised to a base of 0.833.
                if (IsToResetMemory(fileViewModel, pointIndex) || !IsAdaptiveCurrentThresholdLowBorder)
                {
                    threshold = baseThreshold;
                }
                else
                {
                    threshold = SafetyFactor * threshold;
                    threshold = threshold < baseThreshold ? baseThreshold : threshold;
                }
            }
            return threshold;
        }
        /// <summary>
        /// True when the recent current falls below the base threshold or rises sharply.
        /// UsedCurrentForAdaptiveCurrentZone is read without a null check, so callers must have
        /// checked it, as CalculateAdaptiveCurrentThreshold does.
        /// </summary>
        private bool IsToResetMemory(FileViewModel fileViewModel, int pointIndex)
        {
            int countPointPeriod = fileViewModel.FileData.CountPointPeriod;
            //если образцовый измерительный преобразователь
            double baseThreshold = fileViewModel.TransformationRatioChecked ? fileViewModel.PDRParameters.PrimaryCurrentThreshold
                : fileViewModel.PDRParameters.SecondaryCurrentThreshold;
            var pointIndexTimeLag = (int)(TimeLagAdaptiveCurrentZone / UsedCurrentForAdaptiveCurrentZone.ChartOne.Points[1].X);
            bool flag1 = false;
            // Low check: any sample from pointIndex - lag + 1 through pointIndex below the base
            // threshold. When the lag reaches into the first period, the scan starts just after
            // that period.
            if (IsAdaptiveCurrentThresholdLowBorder && pointIndex >= countPointPeriod)
            {
                if (pointIndex - pointIndexTimeLag >= countPointPeriod)
                {
                    for (int i = pointIndex - pointIndexTimeLag + 1; i <= pointIndex; i++)
                    {
                        if (UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[i].A1.Magnitude < baseThreshold)
                        {
                            flag1 = true;
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = countPointPeriod + 1; i <= pointIndex; i++)
                    {
                        if (UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues[i].A1.Magnitude < baseThreshold)
                        {
                            flag1 = true;
                            break;
                        }
                    }
                }
            }

            bool flag2 = false;
            // Rise check: a sample above maxCurrent, or more than three times the sample it is
            // compared with (3.5 after 1.0 counts).
            if (IsAdaptiveCurrentThresholdUpperBorder && pointIndex >= countPointPeriod)
            {
                var transformationRatio = UsedCurrentForAdaptiveCurrentZone.TransformationRatio;
                // NominalCurrent is scaled by the channel ratio only when
                // TransformationRatioChecked is set.
                var maxCurrent = fileViewModel.TransformationRatioChecked ? NominalCurrent * transformationRatio : NominalCurrent;
                var current = UsedCurrentForAdaptiveCurrentZone.ChartOne.ComplexValues;
                // Six lags of history keep every i - pointIndexTimeLag after the first period while five
                // lags are scanned.
                if (pointIndex - 6 * pointIndexTimeLag >= countPointPeriod)
                {
                    for (int i = pointIndex - 5 * pointIndexTimeLag + 1; i <= pointIndex; i++)
                    {
                        if (current[i].A1.Magnitude > maxCurrent || current[i].A1.Magnitude
                            > 3 * current[i - pointIndexTimeLag].A1.Magnitude)
                        {
                            flag2 = true;
                            break;
                        }
                    }
                }
                else if (pointIndex - pointIndexTimeLag >= countPointPeriod)
                {
                    for (int i = countPointPeriod + 1; i <= pointIndexTimeLag + countPointPeriod; i++)
                    {
                        if (current[i].A1.Magnitude > maxCurrent || current[i].A1.Magnitude
                            > 3 * current[countPointPeriod].A1.Magnitude)
                        {
                            flag2 = true;
                            break;
                        }
                    }
                    for (int i = pointIndexTimeLag + countPointPeriod + 1; i <= pointIndex; i++)
                    {
                        if (current[i].A1.Magnitude > maxCurrent || current[i].A1.Magnitude
                            > 3 * current[i - pointIndexTimeLag].A1.Magnitude || flag2)
                        {
                            flag2 = true;
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = countPointPeriod + 1; i <= pointIndex; i++)
                    {
                        if (current[i].A1.Magnitude > maxCurrent || current[i].A1.Magnitude
                            > 3 * current[countPointPeriod].A1.Magnitude)
                        {
                            flag2 = true;
                            break;
                        }
                    }
                }
            }
            return flag1 || flag2;
        }
    }
}
