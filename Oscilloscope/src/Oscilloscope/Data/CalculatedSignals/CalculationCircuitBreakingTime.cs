/*
 * Measures switching times from recorded channels and exposes them for display.
 * CalculateCircuitBreakingTime first clears the signal slots. It then sorts the given charts into
 * the slots by signal function, merging duplicates with MergingSignals, and runs CalculateTime six
 * times: a turn-on and a turn-off time for each of 1VV, 2VV and SV. The results stay in fields,
 * NaN when they cannot be found, and one change notification refreshes the bindings. The *_Text
 * properties subtract the relay delay chosen through SelectedDiscreteType, so changing the relay
 * type updates the texts without recalculating.
 */
using static Oscilloscope.Data.ChartData;
using Oscilloscope.Common;
using Oscilloscope.Gui;
using OxyPlot;
using System;
using System.Collections.ObjectModel;
using System.Numerics;

namespace Oscilloscope.Data.CalculatedSignals
{
    public class CalculationCircuitBreakingTime : ViewModelBase
    {
        #region Modes

        /// <summary>
        /// Only these two members exist, and each maps to a fixed relay delay in the
        /// SelectedDiscreteType setter.
        /// </summary>
        public enum DiscretType
        {
            O,
            SO,

        }

        /// <summary>
        /// One entry of DiscreteTypesList, pairing a relay kind with the label shown for it; only
        /// Type affects the calculation.
        /// </summary>
        public class DiscretSetpointType
        {
            public DiscretType Type { get; set; }

            public string Name { get; set; }
        }

        #endregion

        #region Field VM

        /// <summary>
        /// Drives mOutputRelayTime; it is first set in the constructor, so reading Type in the
        /// setter never sees a null selection there.
        /// </summary>
        private DiscretSetpointType mSelectedDiscreteType;

        private ObservableCollection<DiscretSetpointType> mDiscreteTypesList;

        /// <summary>
        /// Working set of charts for one calculation; it is a field so that its members can be
        /// passed by ref to MergingSignals.
        /// </summary>
        private CircuitBreakingSignals mCircuitBreakingSignals;


        #endregion

        #region VM

        /// <summary>
        /// Тип контакта
        /// </summary>
        public DiscretSetpointType SelectedDiscreteType
        {
            get => mSelectedDiscreteType;

            set
            {
                // Set returns false when the same item is chosen again, so the delay is rewritten
                // and texts refreshed only on a real change.
                if (Set(ref mSelectedDiscreteType, value))
                {
                    // The relay delay is kept in milliseconds: 8 ms for ordinary (O) contacts and
                    // 3 ms for fast (SO) contacts.
                    if (mSelectedDiscreteType.Type == DiscretType.O)
                        mOutputRelayTime = 8;
                    if (mSelectedDiscreteType.Type == DiscretType.SO)
                        mOutputRelayTime = 3;
                    // Only the six texts are announced because the delay enters nothing but the
                    // *_Text properties; the raw times are unchanged.
                    RaisePropertyChanged("TurnOnTime_1VV_Text");
                    RaisePropertyChanged("TurnOnTime_2VV_Text");
                    RaisePropertyChanged("TurnOnTime_SV_Text");
                    RaisePropertyChanged("TurnOffTime_1VV_Text");
                    RaisePropertyChanged("TurnOffTime_2VV_Text");
                    RaisePropertyChanged("TurnOffTime_SV_Text");
                }
            }

        }
    
        /// <summary>
        /// Список типов коммутируемых ключей
        /// </summary>
        public ObservableCollection<DiscretSetpointType> DiscreteTypesList => mDiscreteTypesList;

        // Время сигнализации включения 1 в/в
        public double TurnOnTime_1VV => mTurnOnTime_1VV;
        /// <summary>
        /// NaN has to be tested on its own because NaN &lt;= x is false. Example: 45.7 ms with the
        /// SO delay gives 45.7 - 3 = 42.7 ms. Times not above the delay, including negative ones,
        /// show "-".
        /// </summary>
        public string TurnOnTime_1VV_Text => (mTurnOnTime_1VV <= mOutputRelayTime || double.NaN.Equals(mTurnOnTime_1VV)) ? "-" : Math.Round(mTurnOnTime_1VV - mOutputRelayTime, 3).ToString();

        // Время сигнализации включения 2 в/в
        public double TurnOnTime_2VV => mTurnOnTime_2VV;
        /// <summary>
        /// Same rule as TurnOnTime_1VV_Text: the relay delay is subtracted, the result is rounded
        /// to three decimals, and NaN or a time not above the delay gives "-".
        /// </summary>
        public string TurnOnTime_2VV_Text => (mTurnOnTime_2VV <= mOutputRelayTime || double.NaN.Equals(mTurnOnTime_2VV)) ? "-" : Math.Round(mTurnOnTime_2VV - mOutputRelayTime, 3).ToString();

        // Время сигнализации включения с.в
        public double TurnOnTime_SV => mTurnOnTime_SV;
        public string TurnOnTime_SV_Text => (mTurnOnTime_SV <= mOutputRelayTime || double.NaN.Equals(mTurnOnTime_SV)) ? "-" : Math.Round(mTurnOnTime_SV - mOutputRelayTime, 3).ToString();

        // Время сигнализации отключения 1 в/в
        public double TurnOffTime_1VV => mTurnOffTime_1VV;
        public string TurnOffTime_1VV_Text => (mTurnOffTime_1VV <= mOutputRelayTime || double.NaN.Equals(mTurnOffTime_1VV)) ? "-" : Math.Round(mTurnOffTime_1VV - mOutputRelayTime, 3).ToString();

        // Время сигнализации отключения 2 в/в
        public double TurnOffTime_2VV => mTurnOffTime_2VV;
        public string TurnOffTime_2VV_Text => (mTurnOffTime_2VV <= mOutputRelayTime || double.NaN.Equals(mTurnOffTime_2VV)) ? "-" : Math.Round(mTurnOffTime_2VV - mOutputRelayTime, 3).ToString();

        // Время сигнализации отключения с.в
        public double TurnOffTime_SV => mTurnOffTime_SV;
        public string TurnOffTime_SV_Text => (mTurnOffTime_SV <= mOutputRelayTime || double.NaN.Equals(mTurnOffTime_SV)) ? "-" : Math.Round(mTurnOffTime_SV - mOutputRelayTime, 3).ToString();

        #endregion

        #region Field

        /// <summary>
        /// Starts at the SO delay, which matches the item the constructor selects; the
        /// SelectedDiscreteType setter replaces it with 8 or 3.
        /// </summary>
        private double mOutputRelayTime = 3;

        /// <summary>
        /// NaN until a calculation runs, so every text shows "-" before the first call; the five
        /// fields below follow the same rule.
        /// </summary>
        private double mTurnOnTime_1VV = Double.NaN;

        private double mTurnOnTime_2VV = Double.NaN;

        private double mTurnOnTime_SV = Double.NaN;

        private double mTurnOffTime_1VV = Double.NaN;

        private double mTurnOffTime_2VV = Double.NaN;

        private double mTurnOffTime_SV = Double.NaN;

        #endregion

        #region Constructor

        public CalculationCircuitBreakingTime()
        {
            mDiscreteTypesList = new ObservableCollection<DiscretSetpointType>
            {
                new DiscretSetpointType
                {
                    Type = DiscretType.O,
                    Name = "Обычные реле (O)"
                }, 
                new DiscretSetpointType
                {
                    Type = DiscretType.SO,
                    Name = "Быстрые реле (S)"
                }

            };

            // Assigned through the property and not the field, so the setter runs and the texts
            // are announced; index 1 is the SO entry, giving a 3 ms delay.
            SelectedDiscreteType = DiscreteTypesList[1];

        }

        #endregion

        #region Public

        public void CalculateCircuitBreakingTime(ObservableCollection<ChartViewModel> chartViewModels)
        {
            // Clearing the slots is required: FindCircuitBreakingSignals fills only slots that are
            // null, so charts left from a previous call would otherwise be merged with the new
            // ones.
            mCircuitBreakingSignals = SetSignalNull();

            FindCircuitBreakingSignals(ref chartViewModels);

            // For turn-on, the closed contact is the one expected to appear and the open contact
            // the one expected to drop.
            mTurnOnTime_1VV = CalculateTime(mCircuitBreakingSignals.V_COMM_ON_1VV, mCircuitBreakingSignals.RDI_CB_CLOSED_1VV, mCircuitBreakingSignals.RDI_CB_OPEN_1VV);
            mTurnOnTime_2VV = CalculateTime(mCircuitBreakingSignals.V_COMM_ON_2VV, mCircuitBreakingSignals.RDI_CB_CLOSED_2VV, mCircuitBreakingSignals.RDI_CB_OPEN_2VV);
            mTurnOnTime_SV = CalculateTime(mCircuitBreakingSignals.V_COMM_ON_SV, mCircuitBreakingSignals.RDI_CB_CLOSED_SV, mCircuitBreakingSignals.RDI_CB_OPEN_SV);

            // For turn-off the roles swap: the open contact should appear and the closed contact
            // should drop.
            mTurnOffTime_1VV = CalculateTime(mCircuitBreakingSignals.V_COMM_OFF_1VV, mCircuitBreakingSignals.RDI_CB_OPEN_1VV, mCircuitBreakingSignals.RDI_CB_CLOSED_1VV);
            mTurnOffTime_2VV = CalculateTime(mCircuitBreakingSignals.V_COMM_OFF_2VV, mCircuitBreakingSignals.RDI_CB_OPEN_2VV, mCircuitBreakingSignals.RDI_CB_CLOSED_2VV);
            mTurnOffTime_SV = CalculateTime(mCircuitBreakingSignals.V_COMM_OFF_SV, mCircuitBreakingSignals.RDI_CB_OPEN_SV, mCircuitBreakingSignals.RDI_CB_CLOSED_SV);

            // An empty name tells bindings that every property changed, so all times and their
            // texts refresh with the new values.
            RaisePropertyChanged(string.Empty);
        }

        #endregion

        #region Private

        /// <summary>
        /// Charts whose function is not one of the twelve cases are skipped, and a slot stays null
        /// when no chart has its function, which later makes CalculateTime return NaN for the times
        /// that need it.
        /// </summary>
        private void FindCircuitBreakingSignals(ref ObservableCollection<ChartViewModel> chartViewModels)
        {
            foreach (ChartViewModel chartViewModel in chartViewModels)
            {
                switch (chartViewModel.SignalFunctionType)
                {
                    // Each case below follows the same fill-or-merge pattern for its own slot.
                    case SignalFunctionType.RDI_CB_CLOSED_1VV:
                        // The first chart of each function becomes the target. Later charts of the
                        // same function are ORed with it into a copy that replaces it here, so the
                        // charts in the caller's collection are not modified.
                        if (mCircuitBreakingSignals.RDI_CB_CLOSED_1VV == null)
                        {
                            mCircuitBreakingSignals.RDI_CB_CLOSED_1VV = chartViewModel;
                        }
                        else
                        {
                            // ref works here because mCircuitBreakingSignals is a field, so the
                            // struct member is passed directly and not a copy.
                            MergingSignals(ref mCircuitBreakingSignals.RDI_CB_CLOSED_1VV, chartViewModel);
                        }
                        break;

                    case SignalFunctionType.RDI_CB_CLOSED_2VV:
                        if (mCircuitBreakingSignals.RDI_CB_CLOSED_2VV == null)
                        {
                            mCircuitBreakingSignals.RDI_CB_CLOSED_2VV = chartViewModel;
                        }
                        else
                        {
                            MergingSignals(ref mCircuitBreakingSignals.RDI_CB_CLOSED_2VV, chartViewModel);
                        }
                        break;

                    case SignalFunctionType.RDI_CB_CLOSED_SV:
                        if (mCircuitBreakingSignals.RDI_CB_CLOSED_SV == null)
                        {
                            mCircuitBreakingSignals.RDI_CB_CLOSED_SV = chartViewModel;
                        }
                        else
                        {
                            MergingSignals(ref mCircuitBreakingSignals.RDI_CB_CLOSED_SV, chartViewModel);
                        }
                        break;

                    case SignalFunctionType.RDI_CB_OPEN_1VV:
                        if (mCircuitBreakingSignals.RDI_CB_OPEN_1VV == null)
                        {
                            mCircuitBreakingSignals.RDI_CB_OPEN_1VV = chartViewModel;
                        }
                        else
                        {
                            MergingSignals(ref mCircuitBreakingSignals.RDI_CB_OPEN_1VV, chartViewModel);
                        }
                        break;

                    case SignalFunctionType.RDI_CB_OPEN_2VV:
                        if (mCircuitBreakingSignals.RDI_CB_OPEN_2VV == null)
                        {
                            mCircuitBreakingSignals.RDI_CB_OPEN_2VV = chartViewModel;
                        }
                        else
                        {
                            MergingSignals(ref mCircuitBreakingSignals.RDI_CB_OPEN_2VV, chartViewModel);
                        }
                        break;

                    case SignalFunctionType.RDI_CB_OPEN_SV:
                        if (mCircuitBreakingSignals.RDI_CB_OPEN_SV == null)
                        {
                            mCircuitBreakingSignals.RDI_CB_OPEN_SV = chartViewModel;
                        }
                        else
                        {
                            MergingSignals(ref mCircuitBreakingSignals.RDI_CB_OPEN_SV, chartViewModel);
                        }
                        break;

                    case SignalFunctionType.V_COMM_ON_1VV:
                        if (mCircuitBreakingSignals.V_COMM_ON_1VV == null)
                        {
                            mCircuitBreakingSignals.V_COMM_ON_1VV = chartViewModel;
                        }
                        else
                        {
                            MergingSignals(ref mCircuitBreakingSignals.V_COMM_ON_1VV, chartViewModel);
                        }
                        break;

                    case SignalFunctionType.V_COMM_ON_2VV:
                        if (mCircuitBreakingSignals.V_COMM_ON_2VV == null)
                        {
                            mCircuitBreakingSignals.V_COMM_ON_2VV = chartViewModel;
                        }
                        else
                        {
                            MergingSignals(ref mCircuitBreakingSignals.V_COMM_ON_2VV, chartViewModel);
                        }
                        break;

                    case SignalFunctionType.V_COMM_ON_SV:
                        if (mCircuitBreakingSignals.V_COMM_ON_SV == null)
                        {
                            mCircuitBreakingSignals.V_COMM_ON_SV = chartViewModel;
                        }
                        else
                        {
                            MergingSignals(ref mCircuitBreakingSignals.V_COMM_ON_SV, chartViewModel);
                        }
                        break;

                    case SignalFunctionType.V_COMM_OFF_1VV:
                        if (mCircuitBreakingSignals.V_COMM_OFF_1VV == null)
                        {
                            mCircuitBreakingSignals.V_COMM_OFF_1VV = chartViewModel;
                        }
                        else
                        {
                           MergingSignals(ref mCircuitBreakingSignals.V_COMM_OFF_1VV, chartViewModel);
                        }
                        break;

                    case SignalFunctionType.V_COMM_OFF_2VV:
                        if (mCircuitBreakingSignals.V_COMM_OFF_2VV == null)
                        {
                            mCircuitBreakingSignals.V_COMM_OFF_2VV = chartViewModel;
                        }
                        else
                        {
                            MergingSignals(ref mCircuitBreakingSignals.V_COMM_OFF_2VV, chartViewModel);
                        }
                        break;

                    case SignalFunctionType.V_COMM_OFF_SV:
                        if (mCircuitBreakingSignals.V_COMM_OFF_SV == null)
                        {
                            mCircuitBreakingSignals.V_COMM_OFF_SV = chartViewModel;
                        }
                        else
                        {
                            MergingSignals(ref mCircuitBreakingSignals.V_COMM_OFF_SV, chartViewModel);
                        }
                        break;

                }
            }
        }

        /// <summary>
        /// One slot per signal function; each slot holds either a chart from the input or a merged
        /// copy.
        /// </summary>
        private struct CircuitBreakingSignals
        {
            public ChartViewModel RDI_CB_CLOSED_1VV;
            public ChartViewModel RDI_CB_CLOSED_2VV;
            public ChartViewModel RDI_CB_CLOSED_SV;
            public ChartViewModel RDI_CB_OPEN_1VV;
            public ChartViewModel RDI_CB_OPEN_2VV;
            public ChartViewModel RDI_CB_OPEN_SV;
            public ChartViewModel V_COMM_ON_1VV;
            public ChartViewModel V_COMM_ON_2VV;
            public ChartViewModel V_COMM_ON_SV;
            public ChartViewModel V_COMM_OFF_1VV;
            public ChartViewModel V_COMM_OFF_2VV;
            public ChartViewModel V_COMM_OFF_SV;
        }

        /// <summary>
        /// A local struct must have every field assigned before it is returned, hence the twelve
        /// explicit null assignments; the result is the same as an empty slot set.
        /// </summary>
        private CircuitBreakingSignals SetSignalNull()
        {
            CircuitBreakingSignals circuitBreakingSignals;

            circuitBreakingSignals.RDI_CB_CLOSED_1VV = null;
            circuitBreakingSignals.RDI_CB_CLOSED_2VV = null;
            circuitBreakingSignals.RDI_CB_CLOSED_SV = null;
            circuitBreakingSignals.RDI_CB_OPEN_1VV = null;
            circuitBreakingSignals.RDI_CB_OPEN_2VV = null;
            circuitBreakingSignals.RDI_CB_OPEN_SV = null;
            circuitBreakingSignals.V_COMM_ON_1VV = null;
            circuitBreakingSignals.V_COMM_ON_2VV = null;
            circuitBreakingSignals.V_COMM_ON_SV = null;
            circuitBreakingSignals.V_COMM_OFF_1VV = null;
            circuitBreakingSignals.V_COMM_OFF_2VV = null;
            circuitBreakingSignals.V_COMM_OFF_SV = null;

            return circuitBreakingSignals;
        }

        /// <summary>
        /// Sample-by-sample maximum of two signals, which acts as a logical OR for 0/1 discrete
        /// signals. The result is a new discrete chart that replaces oneSignal.
        /// </summary>
        private void MergingSignals(ref ChartViewModel oneSignal, ChartViewModel twoSignal)
        {
            // Создаем новые списки
            DataPoint[] points = new DataPoint[oneSignal.ChartOne.ComplexValues.Length];
            // The arrays are sized from oneSignal, and samples are paired by index with X taken
            // from oneSignal, so twoSignal is expected to have at least as many samples on the
            // same time base.
            DataPointComplex[] complexes = new DataPointComplex[oneSignal.ChartOne.ComplexValues.Length];

            for (int i = 0; i < oneSignal.ChartOne.ComplexValues.Length; i++)
            {
                double x = oneSignal.ChartOne.ComplexValues[i].Point.X;
                double yOne = oneSignal.ChartOne.ComplexValues[i].Point.Y;
                double yTwo = twoSignal.ChartOne.ComplexValues[i].Point.Y;
                // Example: yOne 0 and yTwo 1 give 1, and both 0 give 0, so a merged contact is
                // high whenever either input is high.
                points[i] = new DataPoint(x, Math.Max(yOne, yTwo));
                complexes[i] = new DataPointComplex(points[i]);
            }

            // The merged chart is built as Discrete, so later merges into the same slot keep
            // combining with this copy.
            var merged = new ChartData(EChartType.Discrete);
            merged.SetPoints(complexes);
            // Only the ref slot is replaced; neither input chart is modified.
            oneSignal = new ChartViewModel(null, merged);
        }

        /// <summary>
        /// Returns the switching time in milliseconds, or NaN if any of the three signals is missing
        /// or a contact does not change after the command.
        /// </summary>
        private double CalculateTime(ChartViewModel command, ChartViewModel rise, ChartViewModel fall)
        {

            // One missing chart is enough to make the whole time unavailable.
            if (command == null || rise == null || fall == null) 
            {
                return double.NaN;
            }

            double commandStartTime = 0;
            int indexCommandStartTime = 0;
            // Finds the first sample at or above 0.5. If the command never reaches it, the index
            // stays 0 and the command time is taken as 0.
            for (int i = 0; i < command.ChartOne.Points.Length; i++) // Нахождение момента подачи команды
            {
                if (command.ChartOne.Points[i].Y >= 0.5)
                {
                    indexCommandStartTime = i;
                    commandStartTime = command.ChartOne.Points[i].X;
                    break;
                }
            }

            double riseEndTime = double.NaN;
            // The search starts at the index found on the command chart, so only contact samples
            // from the command onward are considered, read at the same sample positions.
            for (int i = indexCommandStartTime; i < rise.ChartOne.Points.Length; i++) // Нахождение момента появления сигнала
            {
                if (rise.ChartOne.Points[i].Y >= 0.5)
                {
                    // Stays NaN if the signal never rises after the command.
                    riseEndTime = rise.ChartOne.Points[i].X;
                    break;
                }
            }

            double fallEndTime = double.NaN;
            // The test is inclusive, so a contact that is already low at the command sample gives
            // that sample's X as its drop time.
            for (int i = indexCommandStartTime; i < fall.ChartOne.Points.Length; i++) // Нахождение момента пропадания сигнала
            {
                if (fall.ChartOne.Points[i].Y <= 0.5)
                {
                    fallEndTime = fall.ChartOne.Points[i].X;
                    break;
                }
            }

            // Averages the appearance of one contact and the disappearance of the other. Example:
            // command 100 ms, closed 150 ms, open dropped 146 ms gives (150 + 146) / 2 - 100 =
            // 48 ms. If either contact is not found, the result is NaN, which is shown as "-".
            return (fallEndTime + riseEndTime) / 2 - commandStartTime;
        }

        #endregion
    }
}
