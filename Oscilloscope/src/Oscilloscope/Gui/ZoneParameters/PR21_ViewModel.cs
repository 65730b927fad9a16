/*
 * Keeps an editable copy of the PR21 zone settings taken from a file's PR21_Parameters, so the
 * window can change values without touching the stored object until they are applied. The
 * constructor loads the copy through CancelObject. Each numeric setter clamps its input to a fixed
 * range, raises a property notification and refreshes the button state. IsChanged compares the
 * copy field by field with the stored object. ApplyObject writes the copy back, and CancelObject
 * overwrites the copy from the stored object while mIsInitialization is set.
 */
namespace Oscilloscope.Gui.ZoneParameters
{
    /// <summary>
    /// The base class supplies mIsInitialization, UpdateButton, SetWithButton, RaisePropertyChanged
    /// and the base IsApply used below.
    /// </summary>
    class PR21_ViewModel : ButtonPanelViewModel
    {
        private readonly FileViewModel mFileViewModel;
        /// <summary>
        /// This object is shared with the FileViewModel that owns it, and this class writes to it
        /// only in ApplyObject.
        /// </summary>
        private readonly PR21_Parameters mParameters;

        /// <summary>
        /// These fields hold working copies of the eleven edited values, and each one stays inside
        /// the range its setter enforces.
        /// </summary>
        private double mX_Threshold;
        private double mRe_Threshold;
        private double mFimaxSens_Threshold;

        private bool mIsActivateDirection;
        private double mFi2_Threshold;
        private double mFi3_Threshold;

        private bool mIsActivateOffsetShortCircuit;
        private double mFi4_Threshold;

        private bool mIsActivateLoadCutOff;
        private double mFi5_Threshold;

        private double mReLoad_Threshold;

        public override bool IsChanged
        {
            get
            {
                // While CancelObject is reloading, any read returns false, even when only some
                // fields have been copied so far.
                if (mIsInitialization) 
                { 
                    return false; 
                }
                // The comparison uses exact equality on clamped values. A stored value outside a
                // setter's range therefore stays "changed" after a cancel: a stored Fi2_Threshold
                // of 10 loads as 0, and 0 != 10.
                if (this.X_Threshold != mParameters.X_Threshold
                    || this.Re_Threshold != mParameters.Re_Threshold
                    || this.FimaxSens_Threshold != mParameters.FimaxSens_Threshold
                    || this.IsActivateDirection != mParameters.IsActivateDirection 
                    || this.Fi2_Threshold != mParameters.Fi2_Threshold
                    || this.Fi3_Threshold != mParameters.Fi3_Threshold
                    || this.IsActivateOffsetShortCircuit != mParameters.IsActivateOffsetShortCircuit
                    || this.Fi4_Threshold != mParameters.Fi4_Threshold
                    || this.IsActivateLoadCutOff != mParameters.IsActivateLoadCutOff
                    || this.Fi5_Threshold != mParameters.Fi5_Threshold 
                    || this.ReLoad_Threshold != mParameters.ReLoad_Threshold)
                {
                    return true;
                }
                else { return false; }
            }
        }
        /// <summary>
        /// Apply also puts a zone not yet shown on the hodograph, with the values as they stand.
        /// </summary>
        public override bool IsApply => base.IsApply || !mParameters.IsVisibleForComplexChart;
        public override void CancelObject()
        {
            // The flag must be raised before the first assignment, so that the UpdateButton calls
            // made by each setter during the copy see no change.
            this.mIsInitialization = true;

            this.X_Threshold = mParameters.X_Threshold;
            this.Re_Threshold = mParameters.Re_Threshold;
            this.FimaxSens_Threshold = mParameters.FimaxSens_Threshold;

            this.IsActivateDirection = mParameters.IsActivateDirection;
            this.Fi2_Threshold = mParameters.Fi2_Threshold;
            this.Fi3_Threshold = mParameters.Fi3_Threshold;

            this.IsActivateOffsetShortCircuit = mParameters.IsActivateOffsetShortCircuit;
            this.Fi4_Threshold = mParameters.Fi4_Threshold;

            this.IsActivateLoadCutOff = mParameters.IsActivateLoadCutOff;
            this.Fi5_Threshold = mParameters.Fi5_Threshold;

            this.ReLoad_Threshold = mParameters.ReLoad_Threshold;

            // The flag is cleared only after all eleven values are reloaded, so IsChanged compares
            // again from here on.
            this.mIsInitialization = false;
        }
        /// <summary>
        /// Copies the eleven edited values and turns the zone on for the hodograph;
        /// TransformationRatioChecked and ResistorTransformationCoefficient are left untouched.
        /// UpdateButton runs after the copy, once the values match again.
        /// </summary>
        public override void ApplyObject()
        {
            mParameters.X_Threshold = this.X_Threshold;
            mParameters.Re_Threshold = this.Re_Threshold;
            mParameters.FimaxSens_Threshold = this.FimaxSens_Threshold;
            mParameters.IsActivateDirection = this.IsActivateDirection;
            mParameters.Fi2_Threshold = this.Fi2_Threshold;
            mParameters.Fi3_Threshold = this.Fi3_Threshold;
            mParameters.IsActivateOffsetShortCircuit = this.IsActivateOffsetShortCircuit;
            mParameters.Fi4_Threshold = this.Fi4_Threshold;
            mParameters.IsActivateLoadCutOff = this.IsActivateLoadCutOff;
            mParameters.Fi5_Threshold = this.Fi5_Threshold;
            mParameters.ReLoad_Threshold = this.ReLoad_Threshold;
            // Applied settings are shown as the zone on the hodograph.
            mParameters.IsVisibleForComplexChart = true;

            UpdateButton();
        }
        public PR21_ViewModel(FileViewModel fileViewModel)
        {
            // mParameters has to be set before CancelObject runs, because CancelObject reads every
            // initial value from it.
            mFileViewModel = fileViewModel;
            mParameters = mFileViewModel.PR21_Parameters;
            CancelObject();
        }
        public double X_Threshold
        {
            get { return mX_Threshold; }
            set
            {
                // This check compares the raw input, not the clamped one. Setting -5 while the
                // field holds 0 stores 0 again but still raises the notification and refreshes the
                // button.
                if (mX_Threshold == value) 
                { 
                    return; 
                }
                // A non-positive input becomes 0: -3 gives 0, while 12.5 is kept as is.
                if (value > 0) { mX_Threshold = value; }
                else { mX_Threshold = 0; }
                RaisePropertyChanged("X_Threshold");
                UpdateButton();
            }
        }
        public double Re_Threshold
        {
            get { return mRe_Threshold; }
            set
            {
                if (mRe_Threshold == value) 
                { 
                    return; 
                }
                if (value > 0) {  mRe_Threshold = value; }
                else { mRe_Threshold = 0; }
                RaisePropertyChanged("Re_Threshold");
                UpdateButton();
            }
        }
        public double FimaxSens_Threshold
        {
            get { return mFimaxSens_Threshold; }
            set
            {
                if (mFimaxSens_Threshold == value) 
                { 
                    return; 
                }

                // The value is kept within 0..89: 95 gives 89, -1 gives 0, and 70 is kept.
                if (value > 89) { mFimaxSens_Threshold = 89; }
                else if (value < 0) { mFimaxSens_Threshold = 0; }
                else { mFimaxSens_Threshold = value; }
                RaisePropertyChanged("FimaxSens_Threshold");
                UpdateButton();
            }
        }
        public bool IsActivateDirection
        {
            get { return mIsActivateDirection; }
            set { this.SetWithButton(ref mIsActivateDirection, value); }
        }
        /// <summary>
        /// Fi2(THR)
        /// </summary>
        public double Fi2_Threshold
        {
            get { return mFi2_Threshold; }
            set
            {
                if (mFi2_Threshold == value) 
                { 
                    return; 
                }

                // The value is kept within -89..0: 10 gives 0, -120 gives -89, and the default -15
                // is kept.
                if (value > 0) 
                {
                    mFi2_Threshold = 0;
                }
                else if(value < -89)
                {
                    mFi2_Threshold = -89;
                }
                else 
                { 
                    mFi2_Threshold = value; 
                }
                RaisePropertyChanged("Fi2_Threshold");
                UpdateButton();
            }
        }
        /// <summary>
        /// Fi3(THR)
        /// </summary>
        public double Fi3_Threshold
        {
            get { return mFi3_Threshold; }
            set
            {
                if (mFi3_Threshold == value)
                {
                    return;
                }

                // The value is kept within 0..180, and exactly 90 is moved to 91: 200 gives 180,
                // -5 gives 0, 90 gives 91, and 90.5 is kept.
                if (value > 180)
                {
                    mFi3_Threshold = 180;
                }
                else if(value == 90)
                {
                    mFi3_Threshold = 91;
                }
                else if(value < 0)
                {
                    mFi3_Threshold = 0;
                }
                else
                {
                    mFi3_Threshold = value;
                }
                RaisePropertyChanged("Fi3_Threshold");
                UpdateButton();
            }
        }
        public bool IsActivateOffsetShortCircuit
        {
            get { return mIsActivateOffsetShortCircuit; }
            set { this.SetWithButton(ref mIsActivateOffsetShortCircuit, value); }
        }

        /// <summary>
        /// Fi4(THR)
        /// </summary>
        public double Fi4_Threshold
        {
            get { return mFi4_Threshold; }
            set
            {
                if (mFi4_Threshold == value)
                {
                    return;
                }
                
                // Same range as Fi2_Threshold, -89..0: 5 gives 0, -100 gives -89.
                if (value > 0)
                {
                    mFi4_Threshold = 0;
                }
                else if( value < -89)
                {
                    mFi4_Threshold = -89;
                }
                else
                {
                    mFi4_Threshold = value;
                }
                RaisePropertyChanged("Fi4_Threshold");
                UpdateButton();
            }
        }
        public bool IsActivateLoadCutOff
        {
            get { return mIsActivateLoadCutOff; }
            set { this.SetWithButton(ref mIsActivateLoadCutOff, value); }
        }

        /// <summary>
        /// Fi5(THR)
        /// </summary>
        public double Fi5_Threshold
        {
            get { return mFi5_Threshold; }
            set
            {
                if (mFi5_Threshold == value)
                {
                    return;
                }
                // The value is kept within 0..89: 120 gives 89, -10 gives 0, and the default 45 is
                // kept.
                if (value > 89)
                {
                    mFi5_Threshold = 89;
                }
                else if(value < 0)
                {
                    mFi5_Threshold = 0;
                }
                else
                {
                    mFi5_Threshold = value;
                }
                RaisePropertyChanged("Fi5_Threshold");
                UpdateButton();
            }
        }

        public double ReLoad_Threshold
        {
            get { return mReLoad_Threshold; }
            set
            {
                if (mReLoad_Threshold == value) 
                { 
                    return; 
                }
                
                // A non-positive input becomes 0. The equality check above compares the raw input,
                // as in X_Threshold.
                if (value > 0) { mReLoad_Threshold = value; }
                else { mReLoad_Threshold = 0; }
                
                RaisePropertyChanged("ReLoad_Threshold");
                UpdateButton();
            }
        }
    }
}
