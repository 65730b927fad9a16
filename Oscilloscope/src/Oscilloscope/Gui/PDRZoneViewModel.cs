/*
 * Edits the PDR and adaptive zone settings of one oscilloscope file through a working copy kept in
 * this view model's own fields. The constructor collects candidate voltage and current signals
 * from the file's charts, fills any signal choice still null in the stored parameters with the
 * first candidate, and then loads the working fields through CancelObject. Bound setters clamp
 * their input and call UpdateButton, and IsChanged compares every working value with the stored
 * parameters object. ApplyObject writes the working values back into that object, which is the one
 * FileViewModel.PDRParameters returns, and CancelObject reloads from it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Oscilloscope.Common;
using static Oscilloscope.Data.ChartData;
using Oscilloscope.Gui.ZoneParameters;

namespace Oscilloscope.Gui
{
    /// <summary>
    /// Представляет класс окна параметров зоны ПДР и Адаптивная зона
    /// </summary>
    class PDRZoneViewModel : ButtonPanelViewModel
    {
        #region Fields

        /// <summary>
        /// Ссылка на файл осциллографа
        /// </summary>
        private readonly FileViewModel mFileViewModel;

        /// <summary>
        /// Набор параметров индикатора оператора ПДР и Адаптивная зона
        /// </summary>
        private readonly PDRZoneParameters mParameters;

        /// <summary>
        /// Коэффициент трансформации тока подключения
        /// </summary>
        private double mCurrentTransformationCoefficient;

        /// <summary>
        /// Доступные сигналы для углов максимальной чувствительности
        /// </summary>
        private readonly ObservableCollection<ChartViewModel> mVoltagesForMaxSensAngle;

        /// <summary>
        /// Доступные сигналы для углов максимальной чувствительности
        /// </summary>
        private readonly ObservableCollection<ChartViewModel> mCurrentsForMaxSensAngle;

        /// <summary>
        /// Доступные сигналы для адаптивной зоны
        /// </summary>
        private readonly ObservableCollection<ChartViewModel> mCurrentsForWidthZone;

        /// <summary>
        /// Доступные сигналы для адаптивной токовой зоны
        /// </summary>
        private readonly ObservableCollection<ChartViewModel> mCurrentsForAdaptiveCurrentZone;

        /// <summary>
        /// Первичная установка тока ПДР
        /// </summary>
        private double mPrimaryCurrentThreshold;

        /// <summary>
        /// Вторичная установка тока ПДР
        /// </summary>
        private double mSecondaryCurrentThreshold;

        /// <summary>
        /// Порог установки угла максимальной чувствительности
        /// </summary>
        private double mMaximumSensitivityAngleThreshold;

        /// <summary>
        /// Признак активации адаптивной ПДР
        /// </summary>
        private bool mIsActivatedAdaptivePDR;

        /// <summary>
        /// Признак отображения стандартной и адаптивной ПДР
        /// </summary>
        private bool mIsDisplayStandardAndAdaptivePDR;

        /// <summary>
        /// Признак активации адаптивной угла максимальной чувствительности
        /// </summary>
        private bool mIsActivatedAdaptiveMaxSensAngle;

        /// <summary>
        /// Сигнал используемый для углов максимальной чувствительности
        /// </summary>
        private ChartViewModel mUsedVoltageForMaxSensAngle;

        /// <summary>
        /// Сигнал используемый для углов максимальной чувствительности
        /// </summary>
        private ChartViewModel mUsedCurrentForMaxSensAngle;

        /// <summary>
        /// Временной порог для углов максимальной чувствительности
        /// </summary>
        private int mTimeLagAdaptiveMaximumSensitivityAngle;

        /// <summary>
        /// Признак активации адаптивной зоны
        /// </summary>
        private bool mIsActivatedAdaptiveWidthZone;

        /// <summary>
        /// Порог установки тока кз
        /// </summary>
        private double mShortCircuitCurrentThreshold;

        /// <summary>
        /// Коэффициент запаса
        /// </summary>
        private double mSafetyFactor;

        /// <summary>
        /// Сигнал тока используемый для адаптивной зоны
        /// </summary>
        private ChartViewModel mUsedCurrentForWidthZone;

        /// <summary>
        /// Признак активации адаптивной токовой зоны
        /// </summary>
        private bool mIsActivatedAdaptiveCurrentZone;

        /// <summary>
        /// Временной порог для адаптивной токовой зоны
        /// </summary>
        private int mTimeLagAdaptiveCurrentZone;

        /// <summary>
        /// Сигнал используемый для адаптивной токовой зоны
        /// </summary>
        private ChartViewModel mUsedCurrentForAdaptiveCurrentZone;

        /// <summary>
        /// Selected setpoint type for the adaptive current zone; IsChanged compares only its Type
        /// member, so another instance with the same Type counts as unchanged.
        /// </summary>
        private PDRZoneParameters.CurrentSetpointType mAdaptiveCurrentZoneType;

        /// <summary>
        /// Фиксация установки нижнего порога тока для адаптивной зоны
        /// </summary>
        private bool mIsAdaptiveCurrentThresholdLowBorder;

        /// <summary>
        /// Фиксация установки верхнего порога тока для адаптивной зоны
        /// </summary>
        private bool mIsAdaptiveCurrentThresholdUpperBorder;

        /// <summary>
        /// Номинальный ток
        /// </summary>
        private double mNominalCurrent;

        /// <summary>
        /// Видимость номинального тока
        /// </summary>
        private string mIsCurrentNominalVisible = "Visible";

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Конструктор
        /// </summary>
        public PDRZoneViewModel(FileViewModel fileViewModel,
            double currentTransformationCoefficient = 1.0)
        {
            mFileViewModel = fileViewModel;
            // The parameters are held by reference, not copied: mParameters is a readonly field
            // whose properties are assigned, so its type must be a class, and every write below
            // lands in the object the file view model exposes.
            mParameters = mFileViewModel.PDRParameters;
            // This must be set before CancelObject runs, because the PrimaryCurrentThreshold
            // setter divides by it.
            mCurrentTransformationCoefficient = currentTransformationCoefficient;
            // The lists are built before the null checks and before CancelObject, because the
            // Used* getters fall back on them.
            mVoltagesForMaxSensAngle = FindSignalVoltage();
            // Each current list comes from a separate FindSignalCurrent call, so the three
            // selectors get distinct collection instances that hold the same ChartViewModel
            // objects.
            mCurrentsForMaxSensAngle = FindSignalCurrent();
            mCurrentsForWidthZone = FindSignalCurrent();
            mCurrentsForAdaptiveCurrentZone = FindSignalCurrent();

            // The defaults go into the stored parameters, not into the working fields, so the
            // first signal becomes the saved choice without Apply and IsChanged does not report
            // it; when a list is empty, FirstOrDefault leaves the choice null.
            if(mParameters.UsedVoltageForMaxSensAngle == null)
            {
                mParameters.UsedVoltageForMaxSensAngle = mVoltagesForMaxSensAngle.FirstOrDefault();
            }

            if(mParameters.UsedCurrentForMaxSensAngle == null)
            {
                mParameters.UsedCurrentForMaxSensAngle = mCurrentsForMaxSensAngle.FirstOrDefault();
            }

            if(mParameters.UsedCurrentForWidthZone == null)
            {
                mParameters.UsedCurrentForWidthZone = mCurrentsForWidthZone.FirstOrDefault();
            }

            if(mParameters.UsedCurrentForAdaptiveCurrentZone == null)
            {
                mParameters.UsedCurrentForAdaptiveCurrentZone = mCurrentsForAdaptiveCurrentZone.FirstOrDefault();
            }

            // Loads the working fields from the stored parameters now that the lists and defaults
            // exist.
            CancelObject();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Признак наличия изменений настроек
        /// </summary>
        public override bool IsChanged
        {
            get
            {
                // The mIsInitialization flag is set only while CancelObject reloads fields one by
                // one; during that time each setter's UpdateButton sees no change, even though
                // some fields already hold new values and others still hold old ones.
                if(mIsInitialization)
                {
                    return false;
                }

                // Compares the properties rather than the fields, so the Used* getters may first
                // substitute the first list entry for a null field. AdaptiveCurrentZoneType is
                // compared through its Type member, which both sides must hold non-null.
                if(PrimaryCurrentThreshold != mParameters.PrimaryCurrentThreshold
                    || SecondaryCurrentThreshold != mParameters.SecondaryCurrentThreshold
                    || MaximumSensitivityAngleThreshold != mParameters.MaximumSensitivityAngleThreshold
                    || IsActivatedAdaptivePDR != mParameters.IsActivatedAdaptivePDR
                    || IsDisplayStandardAndAdaptivePDR != mParameters.IsDisplayStandardAndAdaptivePDR
                    || IsActivatedAdaptiveMaxSensAngle != mParameters.IsActivatedAdaptiveMaxSensAngle
                    || UsedVoltageForMaxSensAngle != mParameters.UsedVoltageForMaxSensAngle
                    || UsedCurrentForMaxSensAngle != mParameters.UsedCurrentForMaxSensAngle
                    || TimeLagAdaptiveMaximumSensitivityAngle != mParameters.TimeLagAdaptiveMaximumSensitivityAngle
                    || IsActivatedAdaptiveWidthZone != mParameters.IsActivatedAdaptiveWidthZone
                    || ShortCircuitCurrentThreshold != mParameters.ShortCircuitCurrentThreshold
                    || SafetyFactor != mParameters.SafetyFactor
                    || UsedCurrentForWidthZone != mParameters.UsedCurrentForWidthZone
                    || IsActivatedAdaptiveCurrentZone != mParameters.IsActivatedAdaptiveCurrentZone
                    || TimeLagAdaptiveCurrentZone != mParameters.TimeLagAdaptiveCurrentZone
                    || UsedCurrentForAdaptiveCurrentZone != mParameters.UsedCurrentForAdaptiveCurrentZone
                    || AdaptiveCurrentZoneType.Type != mParameters.AdaptiveCurrentZoneType.Type
                    || IsAdaptiveCurrentThresholdLowBorder != mParameters.IsAdaptiveCurrentThresholdLowBorder
                    || IsAdaptiveCurrentThresholdUpperBorder != mParameters.IsAdaptiveCurrentThresholdUpperBorder
                    || NominalCurrent != mParameters.NominalCurrent
                    )
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Apply also puts a zone not yet shown on the vector chart, with the values as they stand.
        /// </summary>
        public override bool IsApply => base.IsApply || !mParameters.IsVisibleForVectorChart;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Отмена изменений настроек
        /// </summary>
        override public void CancelObject()
        {
            // The order of the assignments below matters. Setting PrimaryCurrentThreshold also
            // recalculates SecondaryCurrentThreshold, so the stored secondary value has to be
            // assigned after it to win.
            mIsInitialization = true;

            // The primary setter returns early when the value is equal, so in that case it does
            // not touch the secondary threshold.
            PrimaryCurrentThreshold = mParameters.PrimaryCurrentThreshold;
            // Overwrites the secondary value that the primary setter derived, restoring the stored
            // value exactly even when it differs from primary divided by the coefficient.
            SecondaryCurrentThreshold = mParameters.SecondaryCurrentThreshold;
            MaximumSensitivityAngleThreshold = mParameters.MaximumSensitivityAngleThreshold;
            IsActivatedAdaptivePDR = mParameters.IsActivatedAdaptivePDR;
            IsDisplayStandardAndAdaptivePDR = mParameters.IsDisplayStandardAndAdaptivePDR;
            IsActivatedAdaptiveMaxSensAngle = mParameters.IsActivatedAdaptiveMaxSensAngle;
            UsedVoltageForMaxSensAngle = mParameters.UsedVoltageForMaxSensAngle;
            UsedCurrentForMaxSensAngle = mParameters.UsedCurrentForMaxSensAngle;
            TimeLagAdaptiveMaximumSensitivityAngle = mParameters.TimeLagAdaptiveMaximumSensitivityAngle;
            IsActivatedAdaptiveWidthZone = mParameters.IsActivatedAdaptiveWidthZone;
            ShortCircuitCurrentThreshold = mParameters.ShortCircuitCurrentThreshold;
            SafetyFactor = mParameters.SafetyFactor;
            UsedCurrentForWidthZone = mParameters.UsedCurrentForWidthZone;
            IsActivatedAdaptiveCurrentZone = mParameters.IsActivatedAdaptiveCurrentZone;
            TimeLagAdaptiveCurrentZone = mParameters.TimeLagAdaptiveCurrentZone;
            UsedCurrentForAdaptiveCurrentZone = mParameters.UsedCurrentForAdaptiveCurrentZone;
            // Takes the same type instance the parameters hold, and ApplyObject later hands that
            // reference back.
            AdaptiveCurrentZoneType = mParameters.AdaptiveCurrentZoneType;
            IsAdaptiveCurrentThresholdLowBorder = mParameters.IsAdaptiveCurrentThresholdLowBorder;
            IsAdaptiveCurrentThresholdUpperBorder = mParameters.IsAdaptiveCurrentThresholdUpperBorder;
            // Stored values outside a setter's range are clamped on the way in: a stored
            // SafetyFactor of 1.5 becomes 1. After the flag is cleared, IsChanged then reads true,
            // although no UpdateButton call follows here.
            NominalCurrent = mParameters.NominalCurrent;

            // Clearing the flag lets IsChanged compare values again for the edits that follow.
            mIsInitialization = false;
        }

        /// <summary>
        /// Применение изменений настроек
        /// </summary>
        override public void ApplyObject()
        {
            // Copies every working value without further checks, since the setters have already
            // clamped them; the copy goes into the shared parameters object, so anything reading
            // FileViewModel.PDRParameters sees the new values.
            mParameters.PrimaryCurrentThreshold = PrimaryCurrentThreshold;
            mParameters.SecondaryCurrentThreshold = SecondaryCurrentThreshold;
            mParameters.MaximumSensitivityAngleThreshold = MaximumSensitivityAngleThreshold;
            mParameters.IsActivatedAdaptivePDR = IsActivatedAdaptivePDR;
            mParameters.IsDisplayStandardAndAdaptivePDR = IsDisplayStandardAndAdaptivePDR;
            mParameters.IsActivatedAdaptiveMaxSensAngle = IsActivatedAdaptiveMaxSensAngle;
            mParameters.UsedVoltageForMaxSensAngle = UsedVoltageForMaxSensAngle;
            mParameters.UsedCurrentForMaxSensAngle = UsedCurrentForMaxSensAngle;
            mParameters.TimeLagAdaptiveMaximumSensitivityAngle = TimeLagAdaptiveMaximumSensitivityAngle;
            mParameters.IsActivatedAdaptiveWidthZone = IsActivatedAdaptiveWidthZone;
            mParameters.ShortCircuitCurrentThreshold = ShortCircuitCurrentThreshold;
            mParameters.SafetyFactor = SafetyFactor;
            mParameters.UsedCurrentForWidthZone = UsedCurrentForWidthZone;
            mParameters.IsActivatedAdaptiveCurrentZone = IsActivatedAdaptiveCurrentZone;
            mParameters.TimeLagAdaptiveCurrentZone = TimeLagAdaptiveCurrentZone;
            mParameters.UsedCurrentForAdaptiveCurrentZone = UsedCurrentForAdaptiveCurrentZone;
            mParameters.AdaptiveCurrentZoneType = AdaptiveCurrentZoneType;
            mParameters.IsAdaptiveCurrentThresholdLowBorder = IsAdaptiveCurrentThresholdLowBorder;
            mParameters.IsAdaptiveCurrentThresholdUpperBorder = IsAdaptiveCurrentThresholdUpperBorder;
            mParameters.NominalCurrent = NominalCurrent;
            // Applied settings are shown as the zone on the vector chart.
            mParameters.IsVisibleForVectorChart = true;

            // This is called only after every field is copied, so IsChanged reads false and
            // IsApply and IsCancel, which the buttons bind to, turn false.
            UpdateButton();
        }

        /// <summary>
        /// Поиск сигналов напряжения для углов максимальной чувствительности
        /// </summary>
        private ObservableCollection<ChartViewModel> FindSignalVoltage()
        {
            // A new collection is returned on each call. It keeps the order of ChartViews and is
            // empty when no chart matches.
            ObservableCollection<ChartViewModel> voltages = new ObservableCollection<ChartViewModel>();
            // Keeps only analog charts measured in volts that have an electric phase; charts with
            // ElectricPhase.NONE are left out.
            foreach (ChartViewModel chartViewModel in mFileViewModel.ChartViews
                .Where(cvm =>cvm.ChartOne.ChartType == EChartType.Analog
                    &&cvm.ChartOne.UnitType == UnitType.VOLT 
                    && cvm.ElectricPhase != Oscilloscope.Common.ElectricPhase.NONE))
            {
                voltages.Add(chartViewModel);
            }

            return voltages;
        }

        /// <summary>
        /// Поиск сигналов тока
        /// </summary>
        private ObservableCollection<ChartViewModel> FindSignalCurrent()
        {
            // Works the same way as FindSignalVoltage but matches ampere units, so it supplies the
            // candidates for all three current selectors.
            ObservableCollection<ChartViewModel> currents = new ObservableCollection<ChartViewModel>();
            foreach (ChartViewModel chartViewModel in mFileViewModel.ChartViews
                .Where(cvm => cvm.ChartOne.ChartType == EChartType.Analog
                    && cvm.ChartOne.UnitType == UnitType.AMPERE
                    && cvm.ElectricPhase != Oscilloscope.Common.ElectricPhase.NONE))
            {
                currents.Add(chartViewModel);
            }

            return currents;
        }

        #endregion Methods

        #region Binding properties

        /// <summary>
        /// Первичная установка тока ПДР
        /// </summary>
        public double PrimaryCurrentThreshold
        {
            get
            {
                return mPrimaryCurrentThreshold;
            }

            set
            {
                // The equality check is made before clamping, so setting -5 while the value is 0
                // still passes and is then clamped back to 0.
                if(mPrimaryCurrentThreshold == value)
                {
                    return;
                }

                // Zero and negative inputs are stored as 0.
                if(value > 0)
                {
                    mPrimaryCurrentThreshold = value;
                }
                else
                {
                    mPrimaryCurrentThreshold = 0;
                }

                // The secondary threshold follows the primary by dividing it by the transformation
                // coefficient: with a coefficient of 120, a primary of 600 gives 5, and a primary
                // of -10 becomes 0 and gives 0. The secondary setter raises its own notification
                // and button update.
                SecondaryCurrentThreshold = mPrimaryCurrentThreshold / mCurrentTransformationCoefficient;
                RaisePropertyChanged(nameof(PrimaryCurrentThreshold));
                // This runs after the secondary update, so the button state reflects both changed
                // fields.
                UpdateButton();
            }
        }

        /// <summary>
        /// Вторичная установка тока ПДР
        /// </summary>
        public double SecondaryCurrentThreshold
        {
            get
            {
                return mSecondaryCurrentThreshold;
            }

            set
            {
                // This setter does no clamping and does not recalculate the primary value, so an
                // edited secondary threshold can differ from primary divided by the coefficient.
                SetWithButton(ref mSecondaryCurrentThreshold, value, nameof(SecondaryCurrentThreshold));
            }
        }

        /// <summary>
        /// Порог установки угла максимальной чувствительности
        /// </summary>
        public double MaximumSensitivityAngleThreshold
        {
            get
            {
                return mMaximumSensitivityAngleThreshold;
            }

            set
            {
                // The angle threshold is accepted as entered, with no range applied.
                SetWithButton(ref mMaximumSensitivityAngleThreshold, value, nameof(MaximumSensitivityAngleThreshold));
            }
        }

        /// <summary>
        /// Признак активации адаптивной ПДР
        /// </summary>
        public bool IsActivatedAdaptivePDR
        {
            get
            {
                return mIsActivatedAdaptivePDR;
            }

            set
            {
                SetWithButton(ref mIsActivatedAdaptivePDR, value, nameof(IsActivatedAdaptivePDR));
            }
        }

        /// <summary>
        /// Признак отображения стандартной и адаптивной ПДР
        /// </summary>
        public bool IsDisplayStandardAndAdaptivePDR
        {
            get
            {
                return mIsDisplayStandardAndAdaptivePDR;
            }

            set
            {
                SetWithButton(ref mIsDisplayStandardAndAdaptivePDR, value, nameof(IsDisplayStandardAndAdaptivePDR));
            }
        }

        /// <summary>
        /// Признак активации адаптивной угла максимальной чувствительности
        /// </summary>
        public bool IsActivatedAdaptiveMaxSensAngle
        {
            get
            {
                return mIsActivatedAdaptiveMaxSensAngle;
            }

            set
            {
                SetWithButton(ref mIsActivatedAdaptiveMaxSensAngle, value, nameof(IsActivatedAdaptiveMaxSensAngle));
            }
        }

        /// <summary>
        /// Доступные сигналы напряжения для углов максимальной чувствительности
        /// </summary>
        public ObservableCollection<ChartViewModel> VoltagesForMaxSensAngle
        {
            get
            {
                return mVoltagesForMaxSensAngle;
            }
        }

        /// <summary>
        /// Сигнал используемый для углы максимальной чувствительности
        /// </summary>
        public ChartViewModel UsedVoltageForMaxSensAngle
        {
            get
            {
                // When nothing is selected, the getter quietly picks the first candidate; that
                // assignment bypasses SetWithButton, so no change notification is raised. It stays
                // null only while the list is empty.
                if(mUsedVoltageForMaxSensAngle == null
                    && mVoltagesForMaxSensAngle.Count > 0)
                {
                    mUsedVoltageForMaxSensAngle = mVoltagesForMaxSensAngle
                        .First();
                }

                return mUsedVoltageForMaxSensAngle;
            }

            set
            {
                SetWithButton(ref mUsedVoltageForMaxSensAngle, value, nameof(UsedVoltageForMaxSensAngle));
            }
        }

        /// <summary>
        /// Доступные сигналы для углов максимальной чувствительности
        /// </summary>
        public ObservableCollection<ChartViewModel> CurrentsForMaxSensAngle
        {
            get
            {
                return mCurrentsForMaxSensAngle;
            }
        }

        /// <summary>
        /// Сигнал используемый для углов максимальной чувствительности
        /// </summary>
        public ChartViewModel UsedCurrentForMaxSensAngle
        {
            get
            {
                if(mUsedCurrentForMaxSensAngle == null
                    && mCurrentsForMaxSensAngle.Count > 0)
                {
                    mUsedCurrentForMaxSensAngle = mCurrentsForMaxSensAngle
                        .First();
                }

                return mUsedCurrentForMaxSensAngle;
            }

            set
            {
                SetWithButton(ref mUsedCurrentForMaxSensAngle, value, nameof(UsedCurrentForMaxSensAngle));
            }
        }

        /// <summary>
        /// Временной порог для углов максимальной чувствительности
        /// </summary>
        public int TimeLagAdaptiveMaximumSensitivityAngle
        {
            get
            {
                return mTimeLagAdaptiveMaximumSensitivityAngle;
            }

            set
            {
                // The equality check comes first, so setting the same value raises no
                // notification.
                if(mTimeLagAdaptiveMaximumSensitivityAngle == value)
                {
                    return;
                }

                // Zero and negative time lags are stored as 0.
                if(value > 0)
                {
                    mTimeLagAdaptiveMaximumSensitivityAngle = value;
                }
                else
                {
                    mTimeLagAdaptiveMaximumSensitivityAngle = 0;
                }

                RaisePropertyChanged(nameof(TimeLagAdaptiveMaximumSensitivityAngle));
                UpdateButton();
            }
        }

        /// <summary>
        /// Признак активации адаптивной зоны
        /// </summary>
        public bool IsActivatedAdaptiveWidthZone
        {
            get
            {
                return mIsActivatedAdaptiveWidthZone;
            }

            set
            {
                SetWithButton(ref mIsActivatedAdaptiveWidthZone, value, nameof(IsActivatedAdaptiveWidthZone));
            }
        }

        /// <summary>
        /// Порог установки тока кз
        /// </summary>
        public double ShortCircuitCurrentThreshold
        {
            get
            {
                return mShortCircuitCurrentThreshold;
            }

            set
            {
                // Applies the same rule as PrimaryCurrentThreshold: equal input returns early, and
                // zero or negative input is stored as 0, with no derived value.
                if(mShortCircuitCurrentThreshold == value)
                {
                    return;
                }

                if(value > 0)
                {
                    mShortCircuitCurrentThreshold = value;
                }
                else
                {
                    mShortCircuitCurrentThreshold = 0;
                }

                RaisePropertyChanged(nameof(ShortCircuitCurrentThreshold));
                UpdateButton();
            }
        }

        /// <summary>
        /// Коэффициент запаса
        /// </summary>
        public double SafetyFactor
        {
            get
            {
                return mSafetyFactor;
            }

            set
            {
                // Clamps the input to the range 0 to 1: 1.2 becomes 1, -0.3 becomes 0, and 0.8
                // stays. NaN fails both comparisons and is stored as is. There is no early return,
                // so every assignment notifies and updates the buttons.
                if(value > 1)
                {
                    mSafetyFactor = 1;
                }
                else if(value < 0)
                {
                    mSafetyFactor = 0;
                }
                else
                {
                    mSafetyFactor = value;
                }

                RaisePropertyChanged(nameof(SafetyFactor));
                UpdateButton();
            }
        }

        /// <summary>
        /// Доступные сигналы для адаптивной зоны
        /// </summary>
        public ObservableCollection<ChartViewModel> CurrentsForWidthZone
        {
            get
            {
                return mCurrentsForWidthZone;
            }
        }

        /// <summary>
        /// Сигнал используемый для адаптивной зоны
        /// </summary>
        public ChartViewModel UsedCurrentForWidthZone
        {
            get
            {
                // Lazily picks the first current candidate, as UsedVoltageForMaxSensAngle does,
                // without raising a notification.
                if(mUsedCurrentForWidthZone == null
                    && mCurrentsForWidthZone.Count > 0)
                {
                    mUsedCurrentForWidthZone = mCurrentsForWidthZone
                        .First();
                }

                return mUsedCurrentForWidthZone;
            }

            set
            {
                SetWithButton(ref mUsedCurrentForWidthZone, value, nameof(UsedCurrentForWidthZone));
            }
        }

        /// <summary>
        /// Признак активации адаптивной токовой зоны
        /// </summary>
        public bool IsActivatedAdaptiveCurrentZone
        {
            get
            {
                return mIsActivatedAdaptiveCurrentZone;
            }

            set
            {
                SetWithButton(ref mIsActivatedAdaptiveCurrentZone, value, nameof(IsActivatedAdaptiveCurrentZone));
            }
        }

        /// <summary>
        /// Временной порог для адаптивной токовой зоны
        /// </summary>
        public int TimeLagAdaptiveCurrentZone
        {
            get
            {
                return mTimeLagAdaptiveCurrentZone;
            }

            set
            {
                if(mTimeLagAdaptiveCurrentZone == value)
                {
                    return;
                }

                if(value > 0)
                {
                    mTimeLagAdaptiveCurrentZone = value;
                }
                else
                {
                    mTimeLagAdaptiveCurrentZone = 0;
                }

                RaisePropertyChanged(nameof(TimeLagAdaptiveCurrentZone));
                UpdateButton();
            }
        }

        /// <summary>
        /// Доступные сигналы для адаптивной токовой зоны
        /// </summary>
        public ObservableCollection<ChartViewModel> CurrentsForAdaptiveCurrentZone
        {
            get
            {
                return mCurrentsForAdaptiveCurrentZone;
            }
        }

        /// <summary>
        /// Сигнал используемый для адаптивной токовой зоны
        /// </summary>
        public ChartViewModel UsedCurrentForAdaptiveCurrentZone
        {
            get
            {
                // Follows the same lazy default as the other signal selectors, using this zone's
                // own candidate list.
                if(mUsedCurrentForAdaptiveCurrentZone == null
                    && mCurrentsForAdaptiveCurrentZone.Count > 0)
                {
                    mUsedCurrentForAdaptiveCurrentZone = mCurrentsForAdaptiveCurrentZone
                        .First();
                }

                return mUsedCurrentForAdaptiveCurrentZone;
            }

            set
            {
                SetWithButton(ref mUsedCurrentForAdaptiveCurrentZone, value, nameof(UsedCurrentForAdaptiveCurrentZone));
            }
        }

        /// <summary>
        /// Exposes the choices for the setpoint type selector straight from the static list on
        /// PDRZoneParameters, so every instance shares them.
        /// </summary>
        public List<PDRZoneParameters.CurrentSetpointType> AdaptiveCurrentZoneTypes
        {
            get { return PDRZoneParameters.AdaptiveCurrentZoneTypes; }
        }

        public PDRZoneParameters.CurrentSetpointType AdaptiveCurrentZoneType
        {
            get
            {
                return mAdaptiveCurrentZoneType;
            }

            set
            {
                // The selected type is stored as given, and IsChanged later compares only its Type
                // member.
                SetWithButton<PDRZoneParameters.CurrentSetpointType>(ref mAdaptiveCurrentZoneType, value, nameof(AdaptiveCurrentZoneType));
            }
        }

        public bool IsAdaptiveCurrentThresholdLowBorder
        {
            get
            {
                return mIsAdaptiveCurrentThresholdLowBorder;
            }

            set
            {
                // No other property depends on the lower border, so nothing beyond its own
                // notification is raised.
                SetWithButton<bool>(ref mIsAdaptiveCurrentThresholdLowBorder, value, nameof(IsAdaptiveCurrentThresholdLowBorder));
            }
        }

        public bool IsAdaptiveCurrentThresholdUpperBorder
        {
            get
            {
                return mIsAdaptiveCurrentThresholdUpperBorder;
            }

            set
            {
                // IsCurrentNominalVisible is notified only when SetWithButton returns true,
                // because its value is derived from this flag.
                if (SetWithButton<bool>(ref mIsAdaptiveCurrentThresholdUpperBorder, value, nameof(IsAdaptiveCurrentThresholdUpperBorder)))
                {
                    RaisePropertyChanged(nameof(IsCurrentNominalVisible));
                }
            }
        }

        public string IsCurrentNominalVisible
        {
            get
            {
                // Returns a string matching a WPF Visibility value name, so the nominal current
                // input is shown only while the upper border is fixed. The field is rewritten on
                // every read, so its initial value never survives.
                if (mIsAdaptiveCurrentThresholdUpperBorder == true)
                {
                    mIsCurrentNominalVisible = "Visible";
                }
                else
                {
                    mIsCurrentNominalVisible = "Collapsed";
                }
                return mIsCurrentNominalVisible;
            }

            // Writes are ignored, so a binding cannot change the visibility; it follows
            // IsAdaptiveCurrentThresholdUpperBorder alone.
            set
            {
            }
        }

        /// <summary>
        /// Номинальный ток
        /// </summary>
        public double NominalCurrent
        {
            get
            {
                return mNominalCurrent;
            }

            set
            {
                // Uses the same pattern as the other current fields: an equal value returns early,
                // and zero or negative input is stored as 0 before notifying.
                if (mNominalCurrent == value)
                {
                    return;
                }

                if (value > 0)
                {
                    mNominalCurrent = value;
                }
                else
                {
                    mNominalCurrent = 0;
                }

                RaisePropertyChanged(nameof(NominalCurrent));
                UpdateButton();
            }
        }

        #endregion Binding properties
    }
}
