/*
 * Produces per-sample angle thresholds for two ends: a positive one for 1BS and a mirrored
 * negative one for 2BS, both driven by settings held in public fields. Each call picks one of
 * three modes. With IsActivateAdaptive set, the threshold is read from a chosen chart or derived
 * from a calculated angle chart 200 ms earlier. With only IsActivateWithoutDelay set,
 * AngleOperationThreshold is halved when the calculated angle recently swung across zero.
 * Otherwise AngleOperationThreshold is used as is. Both threshold methods share one lazily built
 * angle chart and one cached 200 ms point count, and either rebuilds the chart when
 * IsUpdateCalculatedSignals is set.
 */
using System;
using System.Collections.Generic;
using static OxyPlot.Axes.Axis;
using Oscilloscope.Common;
using System.Numerics;
using System.Windows;
using Oscilloscope.Data.CalculatedSignals.Angle;
using Oscilloscope.Data.CalculatedSignals;
using Oscilloscope.Data;

namespace Oscilloscope.Gui.ZoneParameters
{
    public class AngleZoneParameters
    {
        /// <summary>
        /// Choices for UsedSetpointAlgorithm. The list is static and shared by every instance, and
        /// the threshold methods compare only each entry's Type, never its Name.
        /// </summary>
        public static List<SetpointZoneDetectionAlgorithm> ZoneDetectionAlgorithms = new List<SetpointZoneDetectionAlgorithm>
        {
            new SetpointZoneDetectionAlgorithm {
                Type = UsedTypeForZone.Signal,
                Name = "Сигнал из осциллограммы"
            },
            new SetpointZoneDetectionAlgorithm {
                Type = UsedTypeForZone.Calculated,
                Name = "Расчёт на основе напряжений"
            },
        };
        /// <summary>
        /// Signal takes the threshold straight from UsedAngleThreshold_1BS or
        /// UsedAngleThreshold_2BS; Calculated derives it from the angle chart built by
        /// CalculateTwoSignalsAngle.
        /// </summary>
        public enum UsedTypeForZone
        {
            Signal,
            Calculated
        }
        public class SetpointZoneDetectionAlgorithm
        {
            public UsedTypeForZone Type { get; set; }
            public string Name { get; set; }
        }

        public bool IsVisibleForVectorChart = false;
        public bool IsActivateAdaptive = false;
        public bool IsActivateWithoutDelay = false;
        public bool IsChangeScaleForVectorChart = false;
        /// <summary>
        /// Base magnitude: the 1BS method returns it as is and the 2BS method returns its negative,
        /// halved in the without-delay mode when a swing is found.
        /// </summary>
        public double AngleOperationThreshold = 14;
        /// <summary>
        /// Bounds the swing test in the without-delay mode: both the current sample and the one
        /// half a period earlier must lie within this magnitude of zero.
        /// </summary>
        public double AngleBlockedThreshold = 35;
        /// <summary>
        /// Defaults to the Signal entry; since only Type is compared, any entry whose Type is
        /// Calculated selects the calculated path.
        /// </summary>
        public SetpointZoneDetectionAlgorithm UsedSetpointAlgorithm = ZoneDetectionAlgorithms[0];
        /// <summary>
        /// Charts whose Y values are returned directly in adaptive Signal mode; while the chart is
        /// null, that mode returns 0.
        /// </summary>
        public ChartViewModel UsedAngleThreshold_1BS = null;
        public ChartViewModel UsedAngleThreshold_2BS = null;
        /// <summary>
        /// Phase voltages of both ends. CalculateTwoSignalsAngle builds nothing unless all six are
        /// set, and until then both calculated modes return 0.
        /// </summary>
        public ChartViewModel UsedUa_1BS = null;
        public ChartViewModel UsedUb_1BS = null;
        public ChartViewModel UsedUc_1BS = null;
        public ChartViewModel UsedUa_2BS = null;
        public ChartViewModel UsedUb_2BS = null;
        public ChartViewModel UsedUc_2BS = null;
        /// <summary>
        /// Set true to make the next threshold call rebuild the cached angle chart. Whichever
        /// method rebuilds it clears the flag, so the other method then reuses the new chart.
        /// </summary>
        public bool IsUpdateCalculatedSignals = false;

        /// <summary>
        /// Formula inputs from the latest rebuild, replaced on each call to
        /// CalculateTwoSignalsAngle.
        /// </summary>
        Dictionary<string, CalculatedSignalData.FormulaInputValue> mSourceSignals;
        /// <summary>
        /// Number of samples in 200 ms; 0 means not yet computed, and once computed it is kept for
        /// every later call.
        /// </summary>
        int mNumberPointsPer200ms = 0;
        /// <summary>
        /// Cached calculated angle chart shared by both threshold methods.
        /// </summary>
        ChartViewModel twoSignalsAngle;
        /// <summary>
        /// Returns the 1BS threshold at sample pointIndex. The adaptive mode wins when both mode
        /// flags are set. The result stays 0 when a needed chart is missing, or in adaptive
        /// Calculated mode before the first full period.
        /// </summary>
        internal double CalculateAngleThreshold_1BS(FileViewModel fileViewModel, int pointIndex)
        {
            int Frequency = fileViewModel.FileData.Frequency;
            int CountPointPeriod = fileViewModel.FileData.CountPointPeriod;
            double angleThreshold = 0;

            OxyPlot.DataPoint pointForYValue;
            if (IsActivateAdaptive)
            {
                if (UsedSetpointAlgorithm.Type == UsedTypeForZone.Signal)
                {
                    if (IsActivateAdaptive && UsedAngleThreshold_1BS != null)
                    {
                        // The chart is indexed by the same pointIndex, so it must have at least as
                        // many samples as the record being scanned.
                        pointForYValue = UsedAngleThreshold_1BS.ChartOne.ComplexValues[pointIndex].Point;
                        angleThreshold = pointForYValue.Y;
                    }
                }
                else if (UsedSetpointAlgorithm.Type == UsedTypeForZone.Calculated)
                {
                    // Builds the angle chart on first use or after IsUpdateCalculatedSignals was
                    // set. The build returns null while any of the six voltages is missing, so it
                    // is retried on every call.
                    if (twoSignalsAngle == null || IsUpdateCalculatedSignals)
                    {
                        twoSignalsAngle = CalculateTwoSignalsAngle(fileViewModel);
                        IsUpdateCalculatedSignals = false;
                    }
                    if (twoSignalsAngle != null)
                    {
                        // If Frequency * CountPointPeriod is 0, the division chain yields 0, so
                        // the count stays 0 and is recomputed on each call.
                        if (mNumberPointsPer200ms == 0)
                        {
                            // Frequency * CountPointPeriod is samples per second, 1000 over it is
                            // milliseconds per sample, and 200 over that is samples in 200 ms:
                            // Frequency 50 with 20 points per period gives 1000 samples/s, 1 ms
                            // per sample and 200 points.
                            double doublePoint = Frequency * CountPointPeriod;
                            doublePoint = 1000 / doublePoint;
                            doublePoint = 200 / doublePoint;
                            // The cast truncates, so a fractional count is rounded toward zero.
                            mNumberPointsPer200ms = (int)doublePoint;
                        }
                        // The threshold follows the calculated angle 200 ms earlier, not the
                        // current sample.
                        if (pointIndex >= mNumberPointsPer200ms)
                        {
                            pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[pointIndex - mNumberPointsPer200ms].Point;
                            var yToCalcangleThreshold = pointForYValue.Y;
                            // Maps the delayed angle y to a threshold along a continuous curve: 15
                            // below -10; 5 - y from -10 up to -3 (15 down to 8); 8 around zero; a
                            // falling power curve from 3 to 15; and 3 from 15 on. An angle outside
                            // [-180, 180), including NaN, matches no band and leaves 0.
                            if (yToCalcangleThreshold >= -180 && yToCalcangleThreshold < -10)
                            {
                                angleThreshold = 15;
                            }
                            else if (yToCalcangleThreshold >= -10 && yToCalcangleThreshold < -3)
                            {
                                angleThreshold = 5 - yToCalcangleThreshold;
                            }
                            else if (yToCalcangleThreshold >= -3 && yToCalcangleThreshold < 3)
                            {
                                angleThreshold = 8;
                            }
                            else if (yToCalcangleThreshold >= 3 && yToCalcangleThreshold < 15)
                            {
                                // Joins the neighbouring bands: y = 3 gives 3^3.098 ≈ 30.07 and
                                // 2.966 + 5.03 ≈ 8.0, while y = 15 gives 15^3.098 ≈ 4398 and 2.966
                                // + 0.034 ≈ 3.0.
                                angleThreshold = 2.966 + 151.4 / Math.Pow(yToCalcangleThreshold, 3.098);
                            }
                            else if (yToCalcangleThreshold >= 15 && yToCalcangleThreshold < 180)
                            {
                                angleThreshold = 3;
                            }
                        }
                        else if (pointIndex >= CountPointPeriod)
                        {
                            pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[CountPointPeriod - 1].Point;
                            var yToCalcangleThreshold = pointForYValue.Y;
                            if (yToCalcangleThreshold >= -180 && yToCalcangleThreshold < -10)
                            {
                                angleThreshold = 15;
                            }
                            else if (yToCalcangleThreshold >= -10 && yToCalcangleThreshold < -3)
                            {
                                angleThreshold = 5 - yToCalcangleThreshold;
                            }
                            else if (yToCalcangleThreshold >= -3 && yToCalcangleThreshold < 3)
                            {
                                angleThreshold = 8;
                            }
                            else if (yToCalcangleThreshold >= 3 && yToCalcangleThreshold < 15)
                            {
                                angleThreshold = 2.966 + 151.4 / Math.Pow(yToCalcangleThreshold, 3.098);
                            }
                            else if (yToCalcangleThreshold >= 15 && yToCalcangleThreshold < 180)
                            {
                                angleThreshold = 3;
                            }
                        }
                    }
                }
            }
            else if (IsActivateWithoutDelay)
            {
                if (twoSignalsAngle == null || IsUpdateCalculatedSignals)
                {
                    twoSignalsAngle = CalculateTwoSignalsAngle(fileViewModel);
                    IsUpdateCalculatedSignals = false;
                }
                if (twoSignalsAngle != null) 
                {
                    if (mNumberPointsPer200ms == 0)
                    {
                        double doublePoint = Frequency * CountPointPeriod;
                        doublePoint = 1000 / doublePoint;
                        doublePoint = 200 / doublePoint;
                        mNumberPointsPer200ms = (int)doublePoint;
                    }
                    // A swing is a sample i whose angle lies in (-AngleBlockedThreshold, 0) while
                    // the sample half a period before lies in (3, AngleBlockedThreshold). With the
                    // defaults, that is a move from between 3 and 35 to between -35 and 0.
                    var isDrop = false;
                    // This guard keeps i - CountPointPeriod / 2 non-negative for the first scanned
                    // index, pointIndex - mNumberPointsPer200ms. The window holds
                    // mNumberPointsPer200ms + 1 samples ending at pointIndex.
                    if (pointIndex >= mNumberPointsPer200ms + CountPointPeriod / 2)
                    {
                        for (int i = pointIndex - mNumberPointsPer200ms; i <= pointIndex; i++)
                        {
                            pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i].Point;
                            if (pointForYValue.Y < 0)
                            {
                                pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i].Point;
                                if (pointForYValue.Y > -AngleBlockedThreshold)  // -35
                                {
                                    pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i - CountPointPeriod / 2].Point;
                                    if (pointForYValue.Y > 3)
                                    {
                                        pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i - CountPointPeriod / 2].Point;
                                        if (pointForYValue.Y < AngleBlockedThreshold)
                                        {
                                            isDrop = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (pointIndex >= CountPointPeriod * 3 / 2)
                    {
                        for (int i = CountPointPeriod * 3 / 2; i <= pointIndex; i++)
                        {
                            pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i].Point;
                            if (pointForYValue.Y < 0)
                            {
                                pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i].Point;
                                if (pointForYValue.Y > -AngleBlockedThreshold)  // -35
                                {
                                    pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i - CountPointPeriod / 2].Point;
                                    if (pointForYValue.Y > 3)
                                    {
                                        pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i - CountPointPeriod / 2].Point;
                                        if (pointForYValue.Y < AngleBlockedThreshold)
                                        {
                                            isDrop = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (isDrop)
                    {
                        // With AngleOperationThreshold 14, a swing gives 7.
                        angleThreshold = AngleOperationThreshold / 2;
                    }
                    else
                    {
                        angleThreshold = AngleOperationThreshold;
                    }
                }
            }
            else
            {
                angleThreshold = AngleOperationThreshold;
            }
            return angleThreshold;
        }

        /// <summary>
        /// Mirror of CalculateAngleThreshold_1BS for 2BS. Thresholds are negative, and for angles
        /// inside (-180, 180) the delayed-angle curve satisfies T2(y) = -T1(-y), so the same bands
        /// apply with both signs flipped. It shares twoSignalsAngle, mNumberPointsPer200ms and
        /// IsUpdateCalculatedSignals with the 1BS method.
        /// </summary>
        internal double CalculateAngleThreshold_2BS(FileViewModel fileViewModel, int pointIndex)
        {
            int Frequency = fileViewModel.FileData.Frequency;
            int CountPointPeriod = fileViewModel.FileData.CountPointPeriod;
            double angleThreshold = 0;

            OxyPlot.DataPoint pointForYValue;
            if (IsActivateAdaptive)
            {
                if (UsedSetpointAlgorithm.Type == UsedTypeForZone.Signal)
                {
                    if (IsActivateAdaptive && UsedAngleThreshold_2BS != null)
                    {
                        pointForYValue = UsedAngleThreshold_2BS.ChartOne.ComplexValues[pointIndex].Point;
                        angleThreshold = pointForYValue.Y;
                    }
                }
                else if (UsedSetpointAlgorithm.Type == UsedTypeForZone.Calculated)
                {
                    if (twoSignalsAngle == null || IsUpdateCalculatedSignals)
                    {
                        twoSignalsAngle = CalculateTwoSignalsAngle(fileViewModel);
                        IsUpdateCalculatedSignals = false;
                    }
                    if (twoSignalsAngle != null)
                    {
                        if (mNumberPointsPer200ms == 0)
                        {
                            double doublePoint = Frequency * CountPointPeriod;
                            doublePoint = 1000 / doublePoint;
                            doublePoint = 200 / doublePoint;
                            mNumberPointsPer200ms = (int)doublePoint;
                        }
                        if (pointIndex >= mNumberPointsPer200ms)
                        {
                            pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[pointIndex - mNumberPointsPer200ms].Point;
                            var yToCalcangleThreshold = pointForYValue.Y;
                            // Bands: -3 below -15; a power curve from -15 up to -3 (-3 to -8); -8
                            // around zero; -5 - y from 3 up to 10 (-8 to -15); and -15 from 10 on.
                            if (yToCalcangleThreshold >= -180 && yToCalcangleThreshold < -15)
                            {
                                angleThreshold = -3;
                            }
                            else if (yToCalcangleThreshold >= -15 && yToCalcangleThreshold < -3)
                            {
                                // Math.Pow receives -y, which is positive here, so the fractional
                                // exponent stays defined: y = -3 gives -(2.966 + 5.03) ≈ -8.0.
                                angleThreshold = -(2.966 + 151.4 / Math.Pow(-yToCalcangleThreshold, 3.098));
                            }
                            else if (yToCalcangleThreshold >= -3 && yToCalcangleThreshold < 3)
                            {
                                angleThreshold = -8;
                            }
                            else if (yToCalcangleThreshold >= 3 && yToCalcangleThreshold < 10)
                            {
                                angleThreshold = -5 - yToCalcangleThreshold;
                            }
                            else if (yToCalcangleThreshold >= 10 && yToCalcangleThreshold < 180)
                            {
                                angleThreshold = -15;
                            }
                        }
                        else if (pointIndex >= CountPointPeriod)
                        {
                            pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[CountPointPeriod - 1].Point;
                            var yToCalcangleThreshold = pointForYValue.Y;
                            if (yToCalcangleThreshold >= -180 && yToCalcangleThreshold < -15)
                            {
                                angleThreshold = -3;
                            }
                            else if (yToCalcangleThreshold >= -15 && yToCalcangleThreshold < -3)
                            {
                                angleThreshold = -(2.966 + 151.4 / Math.Pow(-yToCalcangleThreshold, 3.098));
                            }
                            else if (yToCalcangleThreshold >= -3 && yToCalcangleThreshold < 3)
                            {
                                angleThreshold = -8;
                            }
                            else if (yToCalcangleThreshold >= 3 && yToCalcangleThreshold < 10)
                            {
                                angleThreshold = -5 - yToCalcangleThreshold;
                            }
                            else if (yToCalcangleThreshold >= 10 && yToCalcangleThreshold < 180)
                            {
                                angleThreshold = -15;
                            }
                        }
                    }
                }
            }
            else if (IsActivateWithoutDelay)
            {
                if (twoSignalsAngle == null || IsUpdateCalculatedSignals)
                {
                    twoSignalsAngle = CalculateTwoSignalsAngle(fileViewModel);
                    IsUpdateCalculatedSignals = false;
                }
                if (twoSignalsAngle != null)
                {
                    if (mNumberPointsPer200ms == 0)
                    {
                        double doublePoint = Frequency * CountPointPeriod;
                        doublePoint = 1000 / doublePoint;
                        doublePoint = 200 / doublePoint;
                        mNumberPointsPer200ms = (int)doublePoint;
                    }
                    // Same swing test with signs flipped: the angle now lies in (0,
                    // AngleBlockedThreshold) and the sample half a period before lies in
                    // (-AngleBlockedThreshold, -3).
                    var isDrop = false;
                    if (pointIndex >= mNumberPointsPer200ms + CountPointPeriod / 2)
                    {
                        for (int i = pointIndex - mNumberPointsPer200ms; i <= pointIndex; i++)
                        {
                            pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i].Point;
                            if (pointForYValue.Y > 0)
                            {
                                pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i].Point;
                                if (pointForYValue.Y < AngleBlockedThreshold)  // 35
                                {
                                    pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i - CountPointPeriod / 2].Point;
                                    if (pointForYValue.Y < -3)
                                    {
                                        pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i - CountPointPeriod / 2].Point;
                                        if (pointForYValue.Y > -AngleBlockedThreshold)
                                        {
                                            isDrop = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (pointIndex >= CountPointPeriod * 3 / 2)
                    {
                        for (int i = CountPointPeriod * 3 / 2; i <= pointIndex; i++)
                        {
                            pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i].Point;
                            if (pointForYValue.Y > 0)
                            {
                                pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i].Point;
                                if (pointForYValue.Y < AngleBlockedThreshold)  // 35
                                {
                                    pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i - CountPointPeriod / 2].Point;
                                    if (pointForYValue.Y < -3)
                                    {
                                        pointForYValue = twoSignalsAngle.ChartOne.ComplexValues[i - CountPointPeriod / 2].Point;
                                        if (pointForYValue.Y > -AngleBlockedThreshold)
                                        {
                                            isDrop = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // With AngleOperationThreshold 14, this gives -7 on a swing and -14 otherwise.
                    if (isDrop)
                    {
                        angleThreshold = -AngleOperationThreshold / 2;
                    }
                    else
                    {
                        angleThreshold = -AngleOperationThreshold;
                    }
                }
            }
            else
            {
                angleThreshold = -AngleOperationThreshold;
            }
            return angleThreshold;
        }

        /// <summary>
        /// Builds the calculated angle chart from the six phase voltages of both ends, or returns
        /// null if any of them is unset; callers cache the result in twoSignalsAngle.
        /// </summary>
        private ChartViewModel CalculateTwoSignalsAngle(FileViewModel fileViewModel)
        {
            ChartViewModel twoSignalsAngle = null;
            if (UsedUa_1BS != null && UsedUa_2BS != null
                && UsedUb_1BS != null && UsedUb_2BS != null
                && UsedUc_1BS != null && UsedUc_2BS != null)
            {
                // Nine inputs, matching the initial capacity. The keys are fixed strings, so Add
                // never meets a duplicate. TwoSignalsAngleValue carries no chart, only the value
                // 1, and 1.X and 2.X reuse the phase A charts.
                mSourceSignals = new Dictionary<string, CalculatedSignalData.FormulaInputValue>(9);
                mSourceSignals.Add("TwoSignalsAngleValue", new CalculatedSignalData.FormulaInputValue(null, 1));
                mSourceSignals.Add("1.Ua", new CalculatedSignalData.FormulaInputValue(UsedUa_1BS.ChartOne));
                mSourceSignals.Add("1.Ub", new CalculatedSignalData.FormulaInputValue(UsedUb_1BS.ChartOne));
                mSourceSignals.Add("1.Uc", new CalculatedSignalData.FormulaInputValue(UsedUc_1BS.ChartOne));
                mSourceSignals.Add("2.Ua", new CalculatedSignalData.FormulaInputValue(UsedUa_2BS.ChartOne));
                mSourceSignals.Add("2.Ub", new CalculatedSignalData.FormulaInputValue(UsedUb_2BS.ChartOne));
                mSourceSignals.Add("2.Uc", new CalculatedSignalData.FormulaInputValue(UsedUc_2BS.ChartOne));
                mSourceSignals.Add("1.X", new CalculatedSignalData.FormulaInputValue(UsedUa_1BS.ChartOne));
                mSourceSignals.Add("2.X", new CalculatedSignalData.FormulaInputValue(UsedUa_2BS.ChartOne));
                TwoSignalsAngleFormula formula = new TwoSignalsAngleFormula();
                // Channel parameters and frequency come from phase A of the first end. The chart is
                // only calculated, not added to the record's strips.
                var calcData = new CalculatedSignalData("TwoSignalsAngle", UsedUa_1BS.ChartOne.arms, UsedUa_1BS.ChartOne.Frequency,
                    formula, mSourceSignals, fileViewModel.FileData.CoefficientDFT, fileViewModel.FileData.CountPointPeriod);
                twoSignalsAngle = new ChartViewModel(fileViewModel, calcData, insertPosition: FileViewModel.ChartInsertPosition.None);
            }
            return twoSignalsAngle;
        }
    }
}
