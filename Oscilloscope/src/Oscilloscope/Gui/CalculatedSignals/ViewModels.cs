/*
 * View models for the named input fields of a formula item. ValueGroup holds a set of
 * InputValueField items with a prefix and tag string. InputValueGroup wraps one for binding,
 * points each field's Parent at itself and clears the fields using the group's tag. ValueField
 * describes how one labelled input is edited. Its Is...Visible properties pick the editor from
 * which of ParentFileViewModel, ValueList and CheckBoxText are set, and it re-raises Values
 * whenever the file's chart collection changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Collections;
using System.Collections.Specialized;
using Oscilloscope.Data;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace Oscilloscope.Gui.CalculatedSignals
{
    /// <summary>
    /// FieldValueGroup must be non-null for the constructor, Clear and the TagString/Prefix
    /// setters; only the getters tolerate null.
    /// </summary>
    class InputValueGroup : ViewModelBase
    {
        #region fields and properties

        private Visibility _isVisible;
        public ValueGroup FieldValueGroup { get; set; }
        public string TagString { get { return FieldValueGroup?.TagString; } set { FieldValueGroup.TagString = value; } }
        public string Prefix { get { return FieldValueGroup?.Prefix; } set { FieldValueGroup.Prefix = value; } }
        public InputValueField[] InputFields { get { return FieldValueGroup?.InputFields; } }
        public FormulaItem Parent { get; set; }
        public int Group { get; set; }

        /// <summary>
        /// Gives "" rather than null when no group is set, so bound text never receives null.
        /// </summary>
        public string Name { get { if (FieldValueGroup == null) return ""; return FieldValueGroup.Name; } }

        #endregion

        #region methods

        /// <summary>
        /// Rewrites Parent on every field, so wrapping the same ValueGroup twice leaves its fields
        /// pointing at the second wrapper.
        /// </summary>
        public InputValueGroup(ValueGroup valueGroup, int group = 0)
        {
            FieldValueGroup = valueGroup;
            Group = group;

            if (FieldValueGroup.InputFields != null)
            {
                foreach (InputValueField ivf in FieldValueGroup.InputFields)
                {
                    ivf.Parent = this;
                }
            }
        }

        public Visibility IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible)
                {
                    return;
                }

                _isVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }


        /// <summary>
        /// Each field is cleared with this group's TagString, and applyCurrentValues is forwarded
        /// unchanged; a null InputFields makes this a no-op.
        /// </summary>
        public void Clear(bool applyCurrentValues = false)
        {
            if (FieldValueGroup.InputFields != null)
            {
                foreach (var ivf in FieldValueGroup.InputFields)
                {
                    ivf.Clear(FieldValueGroup.TagString, applyCurrentValues);
                }
            }

        }

        #endregion

    }

    class ValueField : ViewModelBase
    {
        /// <summary>
        /// When set, the field is edited by choosing a chart from the file's ChartViews rather than
        /// by typing.
        /// </summary>
        public readonly FileViewModel ParentFileViewModel;

        public bool IsReadOnly;
        public bool IsNumeric;

        private readonly string mLabel;
        private string mFriendlyLabel;
        private object[] mValueList;
        private string mCheckBoxText;
        private bool mAllowCustomValue;
        private string mToolTipString;
        /// <summary>
        /// Default label column width, used until a view sets another.
        /// </summary>
        private double mLabelWidth = 60;
        /// <summary>
        /// Captured when the field is constructed; a null assignment later falls back to the
        /// culture current at that time.
        /// </summary>
        private System.Globalization.CultureInfo _cultureInformation = System.Globalization.CultureInfo.CurrentCulture;

        public ValueField(string label, FileViewModel fvm = null)
        {
            mLabel = label;
            ParentFileViewModel = fvm;
            if (ParentFileViewModel != null)
            {
                // The handler makes ChartViews hold a reference to this field for as long as that
                // collection lives.
                ParentFileViewModel.ChartViews.CollectionChanged += ChartViews_CollectionChanged;
            }
        }

        private void ChartViews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Re-announces Values so that a bound chart list re-reads the collection when charts
            // are added or removed.
            RaisePropertyChanged("Values");
        }

        public string Label { get { return mLabel; } }
        public string FriendlyLabel
        {
            // Falls back to Label while unset; assigning null restores the fallback.
            get { if (mFriendlyLabel != null) return mFriendlyLabel; else return mLabel; }
            set
            {
                if (mFriendlyLabel != value)
                {
                    mFriendlyLabel = value;
                    RaisePropertyChanged("FriendlyLabel");
                }
            }
        }

        public double LabelWidth
        {
            get { return mLabelWidth; }
            set
            {
                if (mLabelWidth != value)
                {
                    mLabelWidth = value;
                    RaisePropertyChanged("LabelWidth");
                }
            }
        }
        /// <summary>
        /// Null when there is no parent file view model, which also keeps the chart list hidden.
        /// </summary>
        public IEnumerable<ChartViewModel> Values { get { return ParentFileViewModel?.ChartViews; } }

        public object[] ValueList
        {
            get { return mValueList; }
            set
            {
                // Compares references, so changing elements inside the same array raises no
                // notification.
                if (mValueList != value)
                {
                    mValueList = value;
                    RaisePropertyChanged("ValueList");
                }
            }
        }

        public string CheckBoxText
        {
            get { return mCheckBoxText; }
            set
            {
                // All five visibility properties depend on CheckBoxText, so each is re-announced.
                // Example: setting "Enable" makes IsCheckBoxVisible true and the other four false.
                if (mCheckBoxText != value)
                {
                    mCheckBoxText = value;
                    RaisePropertyChanged("CheckBoxText");
                    RaisePropertyChanged("IsChartListVisible");
                    RaisePropertyChanged("IsValueListVisible");
                    RaisePropertyChanged("IsTextVisible");
                    RaisePropertyChanged("IsTextBlockVisible");
                    RaisePropertyChanged("IsCheckBoxVisible");
                }
            }
        }

        public bool AllowCustomValue
        {
            get { return mAllowCustomValue; }
            set
            {
                if (mAllowCustomValue != value)
                {
                    mAllowCustomValue = value;
                    RaisePropertyChanged("AllowCustomValue");
                }
            }
        }

        /// <summary>
        /// The check box takes precedence over both lists. The text box and text block show only
        /// when none of the three is set. With a parent and a ValueList but no check box, both
        /// lists report visible.
        /// </summary>
        public bool IsChartListVisible { get { return ParentFileViewModel != null && IsCheckBoxVisible == false; } }
        public bool IsValueListVisible { get { return mValueList != null && IsCheckBoxVisible == false; } }
        /// <summary>
        /// IsReadOnly is a plain field, so changing it raises nothing; bindings see the new value
        /// only when another change makes them re-read.
        /// </summary>
        public bool IsTextVisible { get { return IsChartListVisible == false && IsValueListVisible == false && IsCheckBoxVisible == false && IsReadOnly == false; } }
        public bool IsTextBlockVisible { get { return IsChartListVisible == false && IsValueListVisible == false && IsCheckBoxVisible == false && IsReadOnly == true; } }
        public bool IsCheckBoxVisible { get { return mCheckBoxText != null; } }
        public string ToolTipString
        {
            get { return mToolTipString; }
            set
            {
                if (mToolTipString != value)
                {
                    mToolTipString = value;
                    RaisePropertyChanged("ToolTipString");
                }
            }
        }
        /// <summary>
        /// Change detection runs before the null fallback, so assigning null always raises the
        /// notification once and then stores CurrentCulture.
        /// </summary>
        public System.Globalization.CultureInfo CultureInformation
        {
            get { return _cultureInformation; }
            set
            {
                if (_cultureInformation != value)
                {
                    _cultureInformation = value;
                    if (_cultureInformation == null)
                    {
                        _cultureInformation = System.Globalization.CultureInfo.CurrentCulture;
                    }

                    RaisePropertyChanged("CultureInformation");
                }
            }
        }

    }

    /// <summary>
    /// Plain data holder whose Prefix and TagString are public fields, so InputValueGroup can
    /// change them after construction.
    /// </summary>
    class ValueGroup : ViewModelBase
    {
        public string Name { get; }
        public InputValueField[] InputFields { get; }
        public string Prefix;
        public string TagString;

        public ValueGroup(string name, InputValueField[] inputFields, string prefix = null, string tagString = null)
        {
            Name = name;
            InputFields = inputFields;
            Prefix = prefix;
            // TagString defaults to Prefix; e.g. a group created with prefix "G" and no tag string
            // gets TagString "G".
            TagString = tagString ?? Prefix;
        }
    }
}
