/*
 * Edits the zone settings of a PR21_Parametrs through bindable properties, keeping pending values
 * apart from the stored ones until they are applied. The constructor loads the stored values
 * through the property setters, which clamp each value into its allowed range, and then calls
 * PR21_Apply, so the clamped values are written straight back. Every setter notifies its own name
 * plus IsEnablePR21Apply and IsEnablePR21Cancel. Both of these turn true as soon as any pending
 * value differs from the stored one. PR21_Apply copies pending values into the parameters object,
 * and PR21_Cancel copies stored values back into the properties.
 */
using System.Windows;
using OxyPlot;
using OxyPlot.Series;

namespace Oscilloscope.Gui.ZoneParametrs
{
    class PR21_ViewModel:ViewModelBase
    {
        public PR21_ViewModel(ref FileViewModel fileViewModel)
        {

            mFileViewModel = fileViewModel;
            // Assigned before any setter runs, because the IsEnable getters dereference it and
            // every setter raises their notifications.
            mPR21_Parametrs = mFileViewModel.PR21_Parametrs;
            X_Threshold = mPR21_Parametrs.X_Threshold;
            Re_Threshold = mPR21_Parametrs.Re_Threshold;
            FimaxSens_Threshold = mPR21_Parametrs.FimaxSens_Threshold;
            IsActivateDirection = mPR21_Parametrs.IsActivateDirection;
            Fi2_Threshold = mPR21_Parametrs.Fi2_Threshold;
            Fi3_Threshold = mPR21_Parametrs.Fi3_Threshold;
            IsActivateOffsetShortCircuit = mPR21_Parametrs.IsActivateOffsetShortCircuit;
            Fi4_Threshold = mPR21_Parametrs.Fi4_Threshold;
            IsActivateLoadCutOff = mPR21_Parametrs.IsActivateLoadCutOff;
            Fi5_Threshold = mPR21_Parametrs.Fi5_Threshold;
            ReLoad_Threshold = mPR21_Parametrs.ReLoad_Threshold;

            // Writes the clamped values back. For example, a stored Fi3_Threshold of 90 arrives as
            // 91 and is saved as 91, and a stored X_Threshold of −5 is saved as 0.
            // TransformationRatioChecked and ResistorTransformationCoefficient are neither read
            // nor written by this class.
            PR21_Apply();
            RaisePropertyChanged("IsEnablePR21Apply");
            RaisePropertyChanged("IsEnablePR21Cancel");
        }
        
        private FileViewModel mFileViewModel;
        private PR21_Parametrs mPR21_Parametrs;
        
        /// <summary>
        /// Backing fields for the pending values. They reach mPR21_Parametrs only through
        /// PR21_Apply.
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
        
        public double X_Threshold
        {
            get { return mX_Threshold; }
            set
            {
                // The early return compares the raw input. An input that clamps to the current
                // value, such as −5 when 0 is stored, still passes and raises notifications.
                if (mX_Threshold == value) return;
                // Reaches cannot be negative: anything not above zero, including 0 itself, is
                // stored as 0.
                if (value > 0)
                    mX_Threshold = value;
                else
                    mX_Threshold = 0;
                RaisePropertyChanged("X_Threshold");
                RaisePropertyChanged("IsEnablePR21Apply");
                RaisePropertyChanged("IsEnablePR21Cancel");
            }
        }
        public double Re_Threshold
        {
            get { return mRe_Threshold; }
            set
            {
                if (mRe_Threshold == value) return;
                if (value > 0)
                    mRe_Threshold = value;
                else
                    mRe_Threshold = 0;
                RaisePropertyChanged("Re_Threshold");
                RaisePropertyChanged("IsEnablePR21Apply");
                RaisePropertyChanged("IsEnablePR21Cancel");
            }
        }
        public double FimaxSens_Threshold
        {
            get { return mFimaxSens_Threshold; }
            set
            {
                if (mFimaxSens_Threshold == value) return;
                // Kept within 0..89, so ZoneXY_Area never takes the tangent at 90° or beyond. For
                // example, 95 is stored as 89 and −3 as 0.
                if (value > 89)
                    mFimaxSens_Threshold = 89;
                else if (value < 0)
                    mFimaxSens_Threshold = 0;
                else
                    mFimaxSens_Threshold = value;
                RaisePropertyChanged("FimaxSens_Threshold");
                RaisePropertyChanged("IsEnablePR21Apply");
                RaisePropertyChanged("IsEnablePR21Cancel");
            }
        }
        
        public bool IsActivateDirection
        {
            get { return mIsActivateDirection; }
            set
            {
                if (mIsActivateDirection == value) return;
                mIsActivateDirection = value;
                RaisePropertyChanged("IsActivateDirection");
                RaisePropertyChanged("IsEnablePR21Apply");
                RaisePropertyChanged("IsEnablePR21Cancel");
            }
        }
        public double Fi2_Threshold
        {
            get { return mFi2_Threshold; }
            set
            {
                if (mFi2_Threshold == value) return;
                // Kept within −89..0: any positive input becomes 0 and anything below −89 becomes
                // −89.
                if (value > 0)
                    mFi2_Threshold = 0;
                else if (value < -89)
                    mFi2_Threshold = -89;
                else
                    mFi2_Threshold = value;
                RaisePropertyChanged("Fi2_Threshold");
                RaisePropertyChanged("IsEnablePR21Apply");
                RaisePropertyChanged("IsEnablePR21Cancel");
            }
        }
        public double Fi3_Threshold
        {
            get { return mFi3_Threshold; }
            set
            {
                if (mFi3_Threshold == value) return;
                // Kept within 0..180, and exactly 90 is moved to 91. Nearby values such as 89.5 or
                // 90.5 pass unchanged.
                if (value>180)
                    mFi3_Threshold = 180;
                else if (value == 90)
                    mFi3_Threshold = 91;
                else if (value < 0)
                    mFi3_Threshold = 0;
                else
                    mFi3_Threshold = value;
                RaisePropertyChanged("Fi3_Threshold");
                RaisePropertyChanged("IsEnablePR21Apply");
                RaisePropertyChanged("IsEnablePR21Cancel");
            }
        }
        
        public bool IsActivateOffsetShortCircuit
        {
            get { return mIsActivateOffsetShortCircuit; }
            set
            {
                if (mIsActivateOffsetShortCircuit == value) return;
                mIsActivateOffsetShortCircuit = value;
                RaisePropertyChanged("IsActivateOffsetShortCircuit");
                RaisePropertyChanged("IsEnablePR21Apply");
                RaisePropertyChanged("IsEnablePR21Cancel");
            }
        }
        public double Fi4_Threshold
        {
            get { return mFi4_Threshold; }
            set
            {
                if (mFi4_Threshold == value) return;
                // Same −89..0 range as Fi2_Threshold.
                if (value > 0)
                    mFi4_Threshold = 0;
                else if (value < -89)
                    mFi4_Threshold = -89;
                else
                    mFi4_Threshold = value;
                RaisePropertyChanged("Fi4_Threshold");
                RaisePropertyChanged("IsEnablePR21Apply");
                RaisePropertyChanged("IsEnablePR21Cancel");
            }
        }
        
        public bool IsActivateLoadCutOff
        {
            get { return mIsActivateLoadCutOff; }
            set
            {
                if (mIsActivateLoadCutOff == value) return;
                mIsActivateLoadCutOff = value;
                RaisePropertyChanged("IsActivateLoadCutOff");
                RaisePropertyChanged("IsEnablePR21Apply");
                RaisePropertyChanged("IsEnablePR21Cancel");
            }
        }
        public double Fi5_Threshold
        {
            get { return mFi5_Threshold; }
            set
            {
                if (mFi5_Threshold == value) return;
                // Kept within 0..89; LoadZoneXY_Area and LoadPolar_Area start their arc at this
                // angle.
                if (value > 89)
                    mFi5_Threshold = 89;
                else if (value < 0)
                    mFi5_Threshold = 0;
                else
                    mFi5_Threshold = value;
                RaisePropertyChanged("Fi5_Threshold");
                RaisePropertyChanged("IsEnablePR21Apply");
                RaisePropertyChanged("IsEnablePR21Cancel");
            }
        }
        public double ReLoad_Threshold
        {
            get { return mReLoad_Threshold; }
            set
            {
                if (mReLoad_Threshold == value) return;
                if (value > 0)
                    mReLoad_Threshold = value;
                else
                    mReLoad_Threshold = 0;
                RaisePropertyChanged("ReLoad_Threshold");
                RaisePropertyChanged("IsEnablePR21Apply");
                RaisePropertyChanged("IsEnablePR21Cancel");
            }
        }
        
        /// <summary>
        /// True when at least one of the eleven edited values differs from the stored parameters.
        /// Right after PR21_Apply or a full PR21_Cancel, it reads false.
        /// </summary>
        public bool IsEnablePR21Apply
        {
            get
            {
                bool flag = false;
                if ((X_Threshold != mPR21_Parametrs.X_Threshold) ||
                    (Re_Threshold != mPR21_Parametrs.Re_Threshold) ||
                    (FimaxSens_Threshold != mPR21_Parametrs.FimaxSens_Threshold) ||
                    (IsActivateDirection != mPR21_Parametrs.IsActivateDirection) ||
                    (Fi2_Threshold != mPR21_Parametrs.Fi2_Threshold) ||
                    (Fi3_Threshold != mPR21_Parametrs.Fi3_Threshold) ||
                    (IsActivateOffsetShortCircuit != mPR21_Parametrs.IsActivateOffsetShortCircuit) ||
                    (Fi4_Threshold != mPR21_Parametrs.Fi4_Threshold) ||
                    (IsActivateLoadCutOff != mPR21_Parametrs.IsActivateLoadCutOff) ||
                    (Fi5_Threshold != mPR21_Parametrs.Fi5_Threshold) ||
                    (ReLoad_Threshold != mPR21_Parametrs.ReLoad_Threshold))
                    flag = true;
                return flag;
            }
            
        }
        /// <summary>
        /// Uses the same comparison as IsEnablePR21Apply, so both flags always agree.
        /// </summary>
        public bool IsEnablePR21Cancel
        {
            get
            {
                bool flag = false;
                if ((X_Threshold != mPR21_Parametrs.X_Threshold) ||
                    (Re_Threshold != mPR21_Parametrs.Re_Threshold) ||
                    (FimaxSens_Threshold != mPR21_Parametrs.FimaxSens_Threshold) ||
                    (IsActivateDirection != mPR21_Parametrs.IsActivateDirection) ||
                    (Fi2_Threshold != mPR21_Parametrs.Fi2_Threshold) ||
                    (Fi3_Threshold != mPR21_Parametrs.Fi3_Threshold) ||
                    (IsActivateOffsetShortCircuit != mPR21_Parametrs.IsActivateOffsetShortCircuit) ||
                    (Fi4_Threshold != mPR21_Parametrs.Fi4_Threshold) ||
                    (IsActivateLoadCutOff != mPR21_Parametrs.IsActivateLoadCutOff) ||
                    (Fi5_Threshold != mPR21_Parametrs.Fi5_Threshold) ||
                    (ReLoad_Threshold != mPR21_Parametrs.ReLoad_Threshold))
                    flag = true;
                return flag;
            }
            
        }
        
        /// <summary>
        /// Copies every pending value into the parameters object. The shape builders read those
        /// fields at call time, so later drawing calls use the new values.
        /// </summary>
        public void PR21_Apply()
        {
            mPR21_Parametrs.X_Threshold = X_Threshold;
            mPR21_Parametrs.Re_Threshold = Re_Threshold;
            mPR21_Parametrs.FimaxSens_Threshold = FimaxSens_Threshold;
            mPR21_Parametrs.IsActivateDirection = IsActivateDirection;
            mPR21_Parametrs.Fi2_Threshold = Fi2_Threshold;
            mPR21_Parametrs.Fi3_Threshold = Fi3_Threshold;
            mPR21_Parametrs.IsActivateOffsetShortCircuit = IsActivateOffsetShortCircuit;
            mPR21_Parametrs.Fi4_Threshold = Fi4_Threshold;
            mPR21_Parametrs.IsActivateLoadCutOff = IsActivateLoadCutOff;
            mPR21_Parametrs.Fi5_Threshold = Fi5_Threshold;
            mPR21_Parametrs.ReLoad_Threshold = ReLoad_Threshold;
            // This notification carries the method's own name rather than a property name.
            RaisePropertyChanged("PR21_Apply");
            RaisePropertyChanged("IsEnablePR21Apply");
            RaisePropertyChanged("IsEnablePR21Cancel");
        }
        /// <summary>
        /// Restores the pending values from the stored parameters.
        /// </summary>
        public void PR21_Cancel()
        {
            // Each assignment goes through its setter, so values are re-clamped and changed ones
            // raise their own notifications. Values already equal return early without notifying.
            X_Threshold = mPR21_Parametrs.X_Threshold;
            Re_Threshold = mPR21_Parametrs.Re_Threshold;
            FimaxSens_Threshold = mPR21_Parametrs.FimaxSens_Threshold;
            IsActivateDirection = mPR21_Parametrs.IsActivateDirection;
            Fi2_Threshold = mPR21_Parametrs.Fi2_Threshold;
            Fi3_Threshold = mPR21_Parametrs.Fi3_Threshold;
            IsActivateOffsetShortCircuit = mPR21_Parametrs.IsActivateOffsetShortCircuit;
            Fi4_Threshold = mPR21_Parametrs.Fi4_Threshold;
            IsActivateLoadCutOff = mPR21_Parametrs.IsActivateLoadCutOff;
            Fi5_Threshold = mPR21_Parametrs.Fi5_Threshold;
            ReLoad_Threshold = mPR21_Parametrs.ReLoad_Threshold;
            RaisePropertyChanged("PR21_Cancel");
            RaisePropertyChanged("IsEnablePR21Apply");
            RaisePropertyChanged("IsEnablePR21Cancel");
        }
    }
}
