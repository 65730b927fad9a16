/*
 * Edits the angle-zone settings held in the file view model's AngleZoneParameters through a draft
 * copy that the UI binds to. The constructor builds candidate signal lists from the file's
 * ChartViews and fills any still-null signal choice in the parameters with a default. It then
 * calls CancelObject to load every parameter into the draft fields. Setters store draft values
 * through the base SetWithButton and, when it reports a change, raise notifications for the
 * Visibility strings that depend on them. IsChanged compares draft against parameters, and
 * ApplyObject writes the draft back, marks the sector visible on the vector chart and flags
 * calculated signals for refresh when a voltage choice moved.
 */
using Oscilloscope.Common;
using Oscilloscope.Data;
using Oscilloscope.Gui.ZoneParameters;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Oscilloscope.Gui
{
    /// <summary>
    /// 각도 zone 뷰 모델 클래스
    /// </summary>
    class AngleZoneViewModel : ButtonPanelViewModel
    {
        /// <summary>
        /// Source of the chart list and of the parameters object; the signal searches in the
        /// constructor read its ChartViews.
        /// </summary>
        private readonly FileViewModel mFileViewModel;
        /// <summary>
        /// The saved settings: IsChanged compares the draft fields with it, CancelObject copies
        /// from it, and ApplyObject copies into it.
        /// </summary>
        private readonly AngleZoneParameters mParameters;

        #region Private Parameters
        /// <summary>
        /// Every chart of the file, taken as-is from the file view model's ChartViews.
        /// </summary>
        private readonly ObservableCollection<ChartViewModel> mAllSignal;
        /// <summary>
        /// Voltage candidates built once by FindSignalVoltage in the constructor; charts added to
        /// ChartViews later do not appear here.
        /// </summary>
        private readonly ObservableCollection<ChartViewModel> mVoltages;
        /// <summary>
        /// 적응형 사용 여부
        /// </summary>
        private bool mIsActivateAdaptive;
        /// <summary>
        /// Delay 없이 사용 여부
        /// </summary>
        private bool mIsActivateWithoutDelay;
        /// <summary>
        /// 벡터 차트의 스케일 변경 여부
        /// </summary>
        private bool mIsChangeScaleForVectorChart;
        /// <summary>
        /// 각도 동작 기준 값
        /// </summary>
        private double mAngleOperationThreshold;
        /// <summary>
        /// 각도 차단 기준 값
        /// </summary>
        private double mAngleBlockedThreshold;
        /// <summary>
        /// 계산에 사용될 셋포인트 알고리즘
        /// </summary>
        private AngleZoneParameters.SetpointZoneDetectionAlgorithm mUsedSetpointAlgorithm;
        /// <summary>
        /// 1번 모선에서 선택 가능한 각도 기준 신호 목록
        /// </summary>
        private ObservableCollection<ChartViewModel> mListAngleThreshold_1BS;
        /// <summary>
        /// 1번 모선에서 사용될 각도 기준 신호
        /// </summary>
        private ChartViewModel mUsedAngleThreshold_1BS;
        /// <summary>
        /// 2번 모선에서 선택 가능한 각도 기준 신호 목록
        /// </summary>
        private ObservableCollection<ChartViewModel> mListAngleThreshold_2BS;
        /// <summary>
        /// 2번 모선에서 사용될 각도 기준 신호
        /// </summary>
        private ChartViewModel mUsedAngleThreshold_2BS;
        /// <summary>
        /// 1번 모선에서 계산에 사용될 A상 전압 신호
        /// </summary>
        private ChartViewModel mUsedUa_1BS;
        /// <summary>
        /// 1번 모선에서 계산에 사용될 B상 전압 신호
        /// </summary>
        private ChartViewModel mUsedUb_1BS;
        /// <summary>
        /// 1번 모선에서 계산에 사용될 C상 전압 신호
        /// </summary>
        private ChartViewModel mUsedUc_1BS;
        /// <summary>
        /// 2번 모선에서 계산에 사용될 A상 전압 신호
        /// </summary>
        private ChartViewModel mUsedUa_2BS;
        /// <summary>
        /// 2번 모선에서 계산에 사용될 B상 전압 신호
        /// </summary>
        private ChartViewModel mUsedUb_2BS;
        /// <summary>
        /// 2번 모선에서 계산에 사용될 C상 전압 신호
        /// </summary>
        private ChartViewModel mUsedUc_2BS;
        #endregion

        #region Override ButtonPanelViewModel
        /// <summary>
        /// 이전 상태와 현재 설정 모델을 비교하여 변경을 알려줍니다.
        /// </summary>
        public override bool IsChanged
        {
            get
            {
                // CancelObject raises this flag while it copies the parameters into the draft, so
                // during that copy the panel reports no change even though some fields are not yet
                // copied.
                if (mIsInitialization)
                {
                    return false;
                }

                // Plain != per field: the doubles must match exactly, and chart selections use the
                // ChartViewModel != operator, so a difference in any one of the fourteen fields
                // reports a change.
                if (IsActivateAdaptive != mParameters.IsActivateAdaptive ||
                    IsActivateWithoutDelay != mParameters.IsActivateWithoutDelay ||
                    IsChangeScaleForVectorChart != mParameters.IsChangeScaleForVectorChart ||
                    AngleOperationThreshold != mParameters.AngleOperationThreshold ||
                    AngleBlockedThreshold != mParameters.AngleBlockedThreshold ||
                    UsedSetpointAlgorithm != mParameters.UsedSetpointAlgorithm ||
                    UsedAngleThreshold_1BS != mParameters.UsedAngleThreshold_1BS ||
                    UsedAngleThreshold_2BS != mParameters.UsedAngleThreshold_2BS ||
                    UsedUa_1BS != mParameters.UsedUa_1BS ||
                    UsedUb_1BS != mParameters.UsedUb_1BS ||
                    UsedUc_1BS != mParameters.UsedUc_1BS ||
                    UsedUa_2BS != mParameters.UsedUa_2BS ||
                    UsedUb_2BS != mParameters.UsedUb_2BS ||
                    UsedUc_2BS != mParameters.UsedUc_2BS)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Apply also puts a sector not yet shown on the vector chart, with the values as they stand.
        /// </summary>
        public override bool IsApply => base.IsApply || !mParameters.IsVisibleForVectorChart;

        /// <summary>
        /// 이전 상태의 객체로 현재 객체의 내용을 변경하여 주는 역할을 합니다.
        /// (취소 이벤트)
        /// </summary>
        public override void CancelObject()
        {
            mIsInitialization = true;

            // Copies each saved value through the public setters rather than the backing fields,
            // so the dependent Visibility notifications follow the restored values.
            IsActivateAdaptive = mParameters.IsActivateAdaptive;
            IsActivateWithoutDelay = mParameters.IsActivateWithoutDelay;
            IsChangeScaleForVectorChart = mParameters.IsChangeScaleForVectorChart;
            AngleOperationThreshold = mParameters.AngleOperationThreshold;
            AngleBlockedThreshold = mParameters.AngleBlockedThreshold;
            UsedSetpointAlgorithm = mParameters.UsedSetpointAlgorithm;
            UsedAngleThreshold_1BS = mParameters.UsedAngleThreshold_1BS;
            UsedAngleThreshold_2BS = mParameters.UsedAngleThreshold_2BS;
            UsedUa_1BS = mParameters.UsedUa_1BS;
            UsedUb_1BS = mParameters.UsedUb_1BS;
            UsedUc_1BS = mParameters.UsedUc_1BS;
            UsedUa_2BS = mParameters.UsedUa_2BS;
            UsedUb_2BS = mParameters.UsedUb_2BS;
            UsedUc_2BS = mParameters.UsedUc_2BS;

            // Cleared only after the last field so IsChanged compares again.
            mIsInitialization = false;
        }

        /// <summary>
        /// 각 component에서 지정한 객체에 UI에 지정한 내용을 적용하여 줍니다.
        /// </summary>
        public override void ApplyObject()
        {
            // Computed before the write-back below; once the parameters are overwritten every pair
            // would compare equal and a voltage change could no longer be detected.
            bool isVoltageChanged = UsedUa_1BS != mParameters.UsedUa_1BS ||
                    UsedUb_1BS != mParameters.UsedUb_1BS ||
                    UsedUc_1BS != mParameters.UsedUc_1BS ||
                    UsedUa_2BS != mParameters.UsedUa_2BS ||
                    UsedUb_2BS != mParameters.UsedUb_2BS ||
                    UsedUc_2BS != mParameters.UsedUc_2BS;

            mParameters.IsActivateAdaptive = IsActivateAdaptive;
            mParameters.IsActivateWithoutDelay = IsActivateWithoutDelay;
            mParameters.IsChangeScaleForVectorChart = IsChangeScaleForVectorChart;
            mParameters.AngleOperationThreshold = AngleOperationThreshold;
            mParameters.AngleBlockedThreshold = AngleBlockedThreshold;
            mParameters.UsedSetpointAlgorithm = UsedSetpointAlgorithm;
            mParameters.UsedAngleThreshold_1BS = UsedAngleThreshold_1BS;
            mParameters.UsedAngleThreshold_2BS = UsedAngleThreshold_2BS;
            mParameters.UsedUa_1BS = UsedUa_1BS;
            mParameters.UsedUb_1BS = UsedUb_1BS;
            mParameters.UsedUc_1BS = UsedUc_1BS;
            mParameters.UsedUa_2BS = UsedUa_2BS;
            mParameters.UsedUb_2BS = UsedUb_2BS;
            mParameters.UsedUc_2BS = UsedUc_2BS;
            // Applied settings are shown as the sector on the vector chart.
            mParameters.IsVisibleForVectorChart = true;

            // Only a change in one of the six bus voltage selections sets this flag; editing
            // thresholds, the algorithm or the angle signals leaves it as it was, and a true set
            // earlier is not cleared here.
            if (isVoltageChanged)
            {
                // 설정한 전압 신호가 바뀌었을 경우 지능형 신호를 업데이트 합니다.
                mParameters.IsUpdateCalculatedSignals = true;
            }

            // Runs after the write-back, so the buttons are refreshed against parameters that now
            // equal the draft.
            UpdateButton();
        }
        #endregion

        #region 외부 접근 가능 메소드
        /// <summary>
        /// Needs a file view model whose ChartViews and AngleZoneParameters are already available,
        /// since both are read at once.
        /// </summary>
        public AngleZoneViewModel(FileViewModel fileViewModel)
        {
            mFileViewModel = fileViewModel;
            mParameters = mFileViewModel.AngleZoneParameters;

            // 챠트 뷰 모델 가져오기
            mAllSignal = mFileViewModel.ChartViews;
            mVoltages = FindSignalVoltage();

            // 사용 가능한 각도 기준 신호 가져오기 
            mListAngleThreshold_1BS = FindSpecificSignal(SignalFunctionType.Angle, 0);
            mListAngleThreshold_2BS = FindSpecificSignal(SignalFunctionType.Angle, 1);

            // Defaults go straight into the parameters, not the draft, so CancelObject at the end
            // loads them as saved values and the panel starts with no change. An empty list leaves
            // the selection null.
            if (mParameters.UsedAngleThreshold_1BS is null && mListAngleThreshold_1BS.Count != 0)
            {
                mParameters.UsedAngleThreshold_1BS = mListAngleThreshold_1BS[0];
            }

            if (mParameters.UsedAngleThreshold_2BS is null && mListAngleThreshold_2BS.Count != 0)
            {
                mParameters.UsedAngleThreshold_2BS = mListAngleThreshold_2BS[0];
            }

            // 계산에 사용할 전압 신호 지정하기
            // 1번 모선
            if (mParameters.UsedUa_1BS is null)
            {
                // Each phase takes the first matching voltage on the bus, or stays null when none
                // matches; a choice already present is never replaced.
                mParameters.UsedUa_1BS = FindPhaseVoltage(mVoltages, ElectricPhase.A, 0);
            }
            if (mParameters.UsedUb_1BS is null)
            {
                mParameters.UsedUb_1BS = FindPhaseVoltage(mVoltages, ElectricPhase.B, 0);
            }
            if (mParameters.UsedUc_1BS is null)
            {
                mParameters.UsedUc_1BS = FindPhaseVoltage(mVoltages, ElectricPhase.C, 0);
            }

            // 2번 모선
            if (mParameters.UsedUa_2BS is null)
            {
                // Bus index 1 searches section number 2, e.g. phase B on the second bus needs
                // ChartOne.SectionNumber == 2.
                mParameters.UsedUa_2BS = FindPhaseVoltage(mVoltages, ElectricPhase.A, 1);
            }
            if (mParameters.UsedUb_2BS is null)
            {
                mParameters.UsedUb_2BS = FindPhaseVoltage(mVoltages, ElectricPhase.B, 1);
            }
            if (mParameters.UsedUc_2BS is null)
            {
                mParameters.UsedUc_2BS = FindPhaseVoltage(mVoltages, ElectricPhase.C, 1);
            }

            // Loads the parameters, defaults included, into the draft fields; without it the bound
            // properties would keep their type defaults.
            CancelObject();
        }
        #endregion

        #region Button Properties
        public bool IsActivateAdaptive
        {
            get { return mIsActivateAdaptive; }
            set
            {
                // SetWithButton's result gates the notifications, and every one of these five
                // Visibility strings reads IsActivateAdaptive.
                if (SetWithButton(ref mIsActivateAdaptive, value))
                {
                    RaisePropertyChanged(nameof(VisibilityFromActivateAdaptive));
                    RaisePropertyChanged(nameof(VisibilityFromDeActivateAdaptive));
                    RaisePropertyChanged(nameof(VisibilityFromZoneThreshold));
                    RaisePropertyChanged(nameof(VisibilityFromZoneAlgorithms_Calculated));
                    RaisePropertyChanged(nameof(VisibilityFromZoneAlgorithms_Signal));
                }
            }
        }
        /// <summary>
        /// Returns strings matching the WPF Visibility names: Visible when adaptive mode is on,
        /// Collapsed otherwise.
        /// </summary>
        public string VisibilityFromActivateAdaptive
        {
            get
            {
                if (IsActivateAdaptive)
                {
                    return "Visible";
                }
                else
                {
                    return "Collapsed";
                }
            }
        }
        /// <summary>
        /// The inverse of VisibilityFromActivateAdaptive, so exactly one of the two is Visible at
        /// any time.
        /// </summary>
        public string VisibilityFromDeActivateAdaptive
        {
            get
            {
                if (!IsActivateAdaptive)
                {
                    return "Visible";
                }
                else
                {
                    return "Collapsed";
                }
            }
        }

        public bool IsActivateWithoutDelay
        {
            get { return mIsActivateWithoutDelay; }
            set
            {
                // VisibilityFromZoneAlgorithms_Signal is not raised here because it does not read
                // IsActivateWithoutDelay.
                if (SetWithButton(ref mIsActivateWithoutDelay, value))
                {
                    RaisePropertyChanged(nameof(VisibilityFromZoneThreshold));
                    RaisePropertyChanged(nameof(VisibilityFromZoneAlgorithms_Calculated));
                }
            }
        }

        public string VisibilityFromZoneThreshold
        {
            get
            {
                // Either mode switched on shows the threshold section; both off collapses it.
                if (IsActivateAdaptive || IsActivateWithoutDelay)
                {
                    return "Visible";
                }
                else
                {
                    return "Collapsed";
                }
            }
        }

        public bool IsChangeScaleForVectorChart
        {
            get { return mIsChangeScaleForVectorChart; }
            set
            {
                // No Visibility property reads this flag, so the result of SetWithButton is not
                // checked.
                SetWithButton(ref mIsChangeScaleForVectorChart, value);
            }
        }
        public double AngleOperationThreshold
        {
            get => mAngleOperationThreshold;
            set
            {
                // The equality test uses the incoming value before clamping: with a current value
                // of 0, setting -5 passes the test, stores 0 again and still raises the
                // notification and the button update.
                if (mAngleOperationThreshold == value)
                {
                    return;
                }

                // Values at or below zero become 0, e.g. -3.5 is stored as 0 while 12.0 stays
                // 12.0.
                if (value > 0)
                {
                    mAngleOperationThreshold = value;
                }
                else
                {
                    mAngleOperationThreshold = 0;
                }

                // Because the clamp replaces SetWithButton here, the notification and UpdateButton
                // are raised by hand.
                RaisePropertyChanged("AngleOperationThreshold");
                UpdateButton();
            }
        }
        public double AngleBlockedThreshold
        {
            get => mAngleBlockedThreshold;
            set
            {
                // Same clamp and ordering as AngleOperationThreshold, including the notification
                // when a negative value replaces 0.
                if (mAngleBlockedThreshold == value)
                {
                    return;
                }

                if (value > 0)
                {
                    mAngleBlockedThreshold = value;
                }
                else
                {
                    mAngleBlockedThreshold = 0;
                }

                RaisePropertyChanged("AngleBlockedThreshold");
                UpdateButton();
            }
        }

        /// <summary>
        /// The choices come from the AngleZoneParameters type itself, not from the instance in
        /// mParameters, so every panel offers the same list.
        /// </summary>
        public List<AngleZoneParameters.SetpointZoneDetectionAlgorithm> ZoneDetectionAlgorithms { get => AngleZoneParameters.ZoneDetectionAlgorithms; }
        public AngleZoneParameters.SetpointZoneDetectionAlgorithm UsedSetpointAlgorithm
        {
            get => mUsedSetpointAlgorithm;
            set
            {
                // Refreshes both algorithm Visibility strings, which read the Type of the chosen
                // algorithm.
                if (SetWithButton(ref mUsedSetpointAlgorithm, value))
                {
                    RaisePropertyChanged(nameof(VisibilityFromZoneAlgorithms_Calculated));
                    RaisePropertyChanged(nameof(VisibilityFromZoneAlgorithms_Signal));
                }
            }
        }
        public string VisibilityFromZoneAlgorithms_Calculated
        {
            get
            {
                // Visible for a Calculated algorithm with adaptive on, or with adaptive off and
                // without-delay on; e.g. adaptive off and without-delay off gives Collapsed
                // whatever the algorithm.
                if ((mUsedSetpointAlgorithm.Type == AngleZoneParameters.UsedTypeForZone.Calculated && IsActivateAdaptive) ||
                    (IsActivateWithoutDelay && !IsActivateAdaptive))
                {
                    return "Visible";
                }
                else
                {
                    return "Collapsed";
                }
            }
        }
        public string VisibilityFromZoneAlgorithms_Signal
        {
            get
            {
                // Needs adaptive on and a Signal-type algorithm; without-delay mode plays no part.
                if (mUsedSetpointAlgorithm.Type == AngleZoneParameters.UsedTypeForZone.Signal &&  IsActivateAdaptive)
                {
                    return "Visible";
                }
                else
                {
                    return "Collapsed";
                }
            }
        }

        /// <summary>
        /// The list built once in the constructor for bus index 0, section number 1.
        /// </summary>
        public ObservableCollection<ChartViewModel> ListUsedAngleThreshold_1BS { get => mListAngleThreshold_1BS; }
        public ChartViewModel UsedAngleThreshold_1BS
        {
            get => mUsedAngleThreshold_1BS;
            // Angle signal choices go through SetWithButton only; no Visibility string depends on
            // them.
            set => SetWithButton(ref mUsedAngleThreshold_1BS, value);
        }

        public ObservableCollection<ChartViewModel> ListUsedAngleThreshold_2BS { get => mListAngleThreshold_2BS; }
        public ChartViewModel UsedAngleThreshold_2BS
        {
            get => mUsedAngleThreshold_2BS;
            set => SetWithButton(ref mUsedAngleThreshold_2BS, value);
        }

        /// <summary>
        /// The one voltage list offered for all six selections; the setters below accept any chart,
        /// whatever its bus or phase.
        /// </summary>
        public ObservableCollection<ChartViewModel> Voltages { get => mVoltages; }

        public ChartViewModel UsedUa_1BS
        {
            get => mUsedUa_1BS;
            set => SetWithButton(ref mUsedUa_1BS, value);
        }
        public ChartViewModel UsedUb_1BS
        {
            get => mUsedUb_1BS;
            set => SetWithButton(ref mUsedUb_1BS, value);
        }
        public ChartViewModel UsedUc_1BS
        {
            get => mUsedUc_1BS;
            set => SetWithButton(ref mUsedUc_1BS, value);
        }

        public ChartViewModel UsedUa_2BS
        {
            get => mUsedUa_2BS;
            set => SetWithButton(ref mUsedUa_2BS, value);
        }
        public ChartViewModel UsedUb_2BS
        {
            get => mUsedUb_2BS;
            set => SetWithButton(ref mUsedUb_2BS, value);
        }
        public ChartViewModel UsedUc_2BS
        {
            get => mUsedUc_2BS;
            set => SetWithButton(ref mUsedUc_2BS, value);
        }
        #endregion

        #region Private Method

        /// <summary>
        /// 전압 신호 찾기
        /// </summary>
        private ObservableCollection<ChartViewModel> FindSignalVoltage()
        {
            // Keeps analog charts in voltage units, excluding the Van phase, in ChartViews order,
            // so FindPhaseVoltage later picks the earliest match.
            ObservableCollection<ChartViewModel> foundList = new ObservableCollection<ChartViewModel>();

            foreach (ChartViewModel cvm in mFileViewModel.ChartViews.Where(
                cvm => cvm.ChartOne.ChartType == Data.ChartData.EChartType.Analog &&
                cvm.ChartOne.UnitType == UnitType.Voltage &&
                cvm.ElectricPhase != ElectricPhase.Van))
            {
                foundList.Add(cvm);
            }

            return foundList;
        }

        /// <summary>
        /// 주어진 챠트 리스트에서 모선 번호에 맞는 상 신호를 찾습니다.
        /// </summary>
        private ChartViewModel FindPhaseVoltage(ObservableCollection<ChartViewModel> chartViewModels, ElectricPhase electricPhase, int bus)
        {
            // Stays null when no chart matches, which leaves the parameter unset.
            ChartViewModel foundChartViewModel = null;
            // Matches phase, bus location and section number bus + 1; e.g. phase C with bus 0
            // needs ElectricPhase.C, LocationType.Bus and SectionNumber 1.
            foreach (ChartViewModel cvm in chartViewModels.Where(cvm =>
                {
                    if (cvm.ElectricPhase == electricPhase &&
                        cvm.ChartOne.Location == LocationType.Bus &&
                        cvm.ChartOne.SectionNumber == bus + 1)
                    {
                        return true;
                    }
                    return false;
                }))
            {
                // The break keeps the first match in list order; later charts with the same bus
                // and phase are ignored.
                foundChartViewModel = cvm;
                break;
            }

            return foundChartViewModel;
        }

        /// <summary>
        /// 주어진 시그널에 맞는 채널을 찾습니다.
        /// </summary>
        private ObservableCollection<ChartViewModel> FindSpecificSignal(SignalFunctionType specificSignal, int bus)
        {
            // Returns an empty collection rather than null when nothing matches, which the
            // constructor's Count checks rely on.
            ObservableCollection<ChartViewModel> foundList = new ObservableCollection<ChartViewModel>();

            // 지정한 시그널을 찾아 추가합니다.
            foreach (ChartViewModel cvm in mFileViewModel.ChartViews.Where(
                cvm =>
                {
                    // Unlike FindPhaseVoltage, the chart location is not checked, only the chart
                    // type, the signal function and section number bus + 1.
                    if (cvm.ChartOne.ChartType == Data.ChartData.EChartType.Analog &&
                        cvm.SignalFunctionType == specificSignal &&
                        cvm.ChartOne.SectionNumber == bus + 1)
                    {
                        return true;
                    }
                    return false;
                }))
            {
                foundList.Add(cvm);
            }

            return foundList;
        }
        #endregion
    }
}
