/*
 * Base for editors with Apply and Cancel buttons. SetWithButton stores a property value and
 * refreshes both button states when the value changes. IsApply and IsCancel read mIsChanged, which
 * UpdateButton copies from IsChanged, so they change only after UpdateButton runs. IsApply also
 * requires IsValid, and changing IsValid announces only IsApply. ApplyObject and CancelObject are
 * empty here.
 */
using System.Runtime.CompilerServices;

namespace Oscilloscope.Gui
{
    public class ButtonPanelViewModel : ViewModelBase
    {
        protected bool mIsInitialization = true; // Сделано для того чтобы устанавливать значения в моделях без запоминания той илои иной структуры

        private bool mIsChanged;
        private bool mIsValid = true;

        public virtual bool IsChanged { get; set; }

        public virtual bool IsApply{ get { return mIsChanged && (IsValid); } }

        public virtual bool IsCancel {  get { return mIsChanged; } }


        /// <summary>
        /// Returns Set's result, so the buttons are not refreshed when the new value equals the old
        /// one.
        /// </summary>
        protected bool SetWithButton<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Set(ref field, value, propertyName))
            {
                UpdateButton();
                return true;
            }
            return false;
        }

        public void UpdateButton()
        {
            // Snapshot read by IsApply and IsCancel; assigning IsChanged without calling this
            // leaves the buttons as they were.
            mIsChanged = IsChanged;
            RaisePropertyChanged("IsApply");
            RaisePropertyChanged("IsCancel");
        }

        public bool IsValid
        {
            get
            {
                return mIsValid;
            }
            set
            {
                // IsCancel does not depend on validity, so only IsApply is announced here.
                if (Set(ref mIsValid, value))
                {
                    RaisePropertyChanged("IsApply");
                }
            }
        }

        public virtual void ApplyObject()
        {

        }

        public virtual void CancelObject()
        {
            
        }
    }
}
