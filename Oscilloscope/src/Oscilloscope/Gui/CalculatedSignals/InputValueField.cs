using Oscilloscope.Common;
using Oscilloscope.Data.CalculatedSignals;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Input;

namespace Oscilloscope.Gui.CalculatedSignals
{
    /// <summary>
    /// Base class for Calculated Signal Input fields
    /// </summary>
    internal class InputValueField : ViewModelBase
    {
        #region Public fields

        /// <summary>
        /// Used internally with ValueList to implement the ChangeValueToConfigureCommand
        /// </summary>
        internal class ValueListItem
        {
            public readonly Complex FloatValue;

            public readonly string StringValue;

            public ValueListItem(Complex floatValue, string stringValue = null, CultureInfo cultureInfo = null)
            {
                FloatValue = floatValue;
                // An explicit display string is used as is, even if it does not match floatValue.
                if (stringValue == null)
                {
                    if (cultureInfo == null)
                        cultureInfo = CultureInfo.CurrentCulture;

                    // Purely real values are shown as the real part alone, so Complex(50, 0)
                    // displays as "50". The complex format is used only when the imaginary part is
                    // nonzero.
                    stringValue = FloatValue.Imaginary == 0 ? FloatValue.Real.ToString(cultureInfo) : FloatValue.ToString(cultureInfo);
                }
                StringValue = stringValue;
            }

            public override string ToString()
            {
                return StringValue;
            }
        }

        /// <summary>
        /// Used for Button Input
        /// </summary>
        internal class ButtonCommandHandler : ICommand
        {
            private readonly InputValueField mParent;
            private readonly Action<InputValueField> mAction;

            public event EventHandler CanExecuteChanged;

            public ButtonCommandHandler(InputValueField parent, Action<InputValueField> action)
            {
                mParent = parent;
                mAction = action;
            }

            public bool CanExecute(object parameter)
            {
                // The button is always enabled, and CanExecuteChanged is never raised.
                return true;
            }

            public void Execute(object parameter)
            {
                mAction(mParent);
            }
        }

        /// <summary>
        /// Is this value numeric or non-numeric
        /// </summary>
        public bool IsNumeric = false;
        /// <summary>
        /// Is this value read only
        /// </summary>
        public bool IsReadOnly = false;
        /// <summary>
        /// Should we show a button next to the input field
        /// </summary>
        public bool ShowButton = false;
        /// <summary>
        /// Action to take if the button is pressed
        /// </summary>
        public Action<InputValueField> ButtonAction;
        /// <summary>
        /// Parent view model that we are getting values from
        /// </summary>
        public readonly FileViewModel ParentFileViewModel;

        #endregion

        #region Private fields

        /// <summary>
        /// Filter used to find values in this charts view
        /// </summary>
        private readonly Func<ChartViewModel, bool> mValueFilter;
        /// <summary>
        /// Whether are in the process of ApplyCurrentValue
        /// </summary>
        public bool ApplyingCurrentValue = false;
        /// <summary>
        /// Label for this input
        /// </summary>
        private readonly string mLabel;
        /// <summary>
        /// friendly name for the fIef label
        /// </summary>
        private string mFriendlyLabel = null;
        /// <summary>
        /// Width of the input label
        /// </summary>
        private double mLabelWidth = 60.0;
        /// <summary>
        /// Width of the Button (if any)
        /// </summary>
        private double mButtonWidth = double.NaN;
        /// <summary>
        /// Value of this input field
        /// </summary>
        private string mText;
        /// <summary>
        /// Default value of this input field
        /// </summary>
        private string mDefaultText;
        /// <summary>
        /// If <see cref="IsNumeric"/> = false and CheckBoxText=null then we will show a list
        /// </summary>
        private object[] mValueList;
        /// <summary>
        /// Checkbox text to show
        /// </summary>
        private string mCheckBoxText;
        /// <summary>
        /// Command associated with the button
        /// </summary>
        private ICommand mButtonCommand;
        /// <summary>
        /// Is the user allowed to enter a custom value
        /// </summary>
        private bool mAllowCustomValue;
        /// <summary>
        /// Horizontal Content Alignment of a button
        /// </summary>
        private HorizontalAlignment mButtonHorizontalContentAlignment = HorizontalAlignment.Center;
        /// <summary>
        /// Is the check box checked
        /// </summary>
        private bool mIsCheckBoxChecked = false;
        /// <summary>
        /// The seleted item to show
        /// </summary>
        private object mSelectedItem;
        /// <summary>
        /// Tool tip string
        /// </summary>
        private string mToolTipString;
        /// <summary>
        /// Current Culture that we are using to get and transform the values   
        /// </summary>
        private CultureInfo _cultureInformation = CultureInfo.CurrentCulture;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="label">Label for this input</param>
        public InputValueField(string label, FileViewModel fvm = null, Func<ChartViewModel, bool> valuefilter = null)
        {
            mLabel = label;
            ParentFileViewModel = fvm;
            mValueFilter = valuefilter;
            // The subscription lets bound chart lists refresh whenever the file's ChartViews
            // collection changes.
            if (ParentFileViewModel != null)
                ParentFileViewModel.ChartViews.CollectionChanged += ChartViews_CollectionChanged;
        }

        public ValueField FieldValueField { get; set; }
        public int Group { get; set; }
        /// <summary>
        /// Fields built this way take Label, widths, lists and visibility from valueField. They
        /// have no ParentFileViewModel of their own.
        /// </summary>
        public InputValueField(ValueField valueField, int group = 0)
        {
            FieldValueField = valueField;
            Group = group;
        }
        #endregion
        public InputValueGroup Parent { get; set; }
        #region Properties
        public string Label { get { return FieldValueField != null ? FieldValueField.Label : mLabel; } }

        /// <summary>
        /// friendly name for the fIef label
        /// </summary>
        public string FriendlyLabel
        {
            get {
                if (FieldValueField != null)
                    return FieldValueField.FriendlyLabel;
                // Without a friendly name, the raw label is shown.
                return mFriendlyLabel != null ? mFriendlyLabel : mLabel;
            }
            set
            {
                if (mFriendlyLabel != value)
                {
                    mFriendlyLabel = value;
                    RaisePropertyChanged("FriendlyLabel");
                }
            }
        }

        /// <summary>
        /// Width of the input label
        /// </summary>
        public double LabelWidth
        {
            // While FieldValueField is set, the getter ignores mLabelWidth, even after the setter
            // has stored a value. ValueList, CheckBoxText and AllowCustomValue behave the same
            // way.
            get { return FieldValueField != null ? FieldValueField.LabelWidth : mLabelWidth; }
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
        /// Width of the Button (if any)
        /// </summary>
        public double ButtonWidth
        {
            get
            {
                return mButtonWidth;
            }
            set
            {
                if (mButtonWidth != value)
                {
                    mButtonWidth = value;
                    RaisePropertyChanged("ButtonWidth");
                }
            }
        }


        /// <summary>
        /// Value of this input field
        /// </summary>
        public string Text
        {
            get
            {
                return mText;
            }
            set
            {
                if (mText != value)
                {
                    mText = value;
                    // The new text itself is parsed, even when a checkbox or selection is active,
                    // so the checkbox below follows the text.
                    Complex newValue;
                    if (!Complex.TryParse(mText, NumberStyles.Float, _cultureInformation, out newValue))
                    {
                        double.TryParse(mText, NumberStyles.Float, _cultureInformation, out var fValue);
                        newValue = fValue;
                    }
                    if (IsNumeric)
                    {
                        // Numeric text is rewritten in its parsed form. For example, "2.50"
                        // becomes "2.5" under the invariant culture, and "abc" becomes "0".
                        mText = newValue.Imaginary == 0 ? newValue.Real.ToString(_cultureInformation) : newValue.ToString(_cultureInformation);
                    }

                    // The checkbox follows the real part: any nonzero real part checks it, and
                    // zero unchecks it.
                    mIsCheckBoxChecked = newValue.Real == 0 ? false : true;
                    RaisePropertyChanged("Text");
                    RaisePropertyChanged("FloatValue");
                    RaisePropertyChanged("IsCheckBoxChecked");
                }
            }
        }

        /// <summary>
        /// Default value of this input field.  Use for the "Apply Current Value" button click.
        /// </summary>
        public string DefaultText
        {
            get
            {
                return mDefaultText;
            }
            set
            {
                if (mDefaultText != value)
                {
                    // The new default also becomes the current text and is normalised like Text.
                    // mDefaultText stores the normalised form, so setting "2.50" when "2.5" is
                    // stored still rewrites both.
                    mText = value;
                    Complex newValue = FloatValue;
                    if (IsNumeric)
                    {
                        mText = newValue.Imaginary == 0 ? newValue.Real.ToString(_cultureInformation) : newValue.ToString(_cultureInformation);
                    }
                    mDefaultText = mText;
                    RaisePropertyChanged("DefaultText");
                    RaisePropertyChanged("DefaultFloatValue");
                    RaisePropertyChanged("Text");
                    RaisePropertyChanged("FloatValue");
                }
            }
        }

        /// <summary>
        /// Values lists in this charts view
        /// </summary>
        public IEnumerable<ChartViewModel> Values
        {
            get
            {
                if (FieldValueField != null)
                    return FieldValueField.Values;

                // Null when there is no parent view model. The filter is applied lazily on each
                // enumeration.
                IEnumerable<ChartViewModel> values = ParentFileViewModel?.ChartViews;
                if (values != null && mValueFilter != null)
                    values = values.Where(mValueFilter);

                return values;
            }
        }
        /// <summary>
        /// If <see cref="IsNumeric"/> = false and CheckBoxText=null then we will show a list
        /// </summary>
        public object[] ValueList
        {
            get { return FieldValueField != null ? FieldValueField.ValueList : mValueList; }
            set
            {
                if (mValueList != value)
                {
                    mValueList = value;
                    RaisePropertyChanged("ValueList");
                }
            }
        }

        /// <summary>
        /// Checkbox text to show
        /// </summary>
        public string CheckBoxText
        {
            get { return FieldValueField != null ? FieldValueField.CheckBoxText : mCheckBoxText; }
            set
            {
                if (mCheckBoxText != value)
                {
                    mCheckBoxText = value;
                    RaisePropertyChanged("CheckBoxText");
                    // The visibility properties are all derived from the checkbox text, so they
                    // are re-raised with it.
                    RaisePropertyChanged("IsChartListVisible");
                    RaisePropertyChanged("IsValueListVisible");
                    RaisePropertyChanged("IsTextVisible");
                    RaisePropertyChanged("IsTextBlockVisible");
                    RaisePropertyChanged("IsCheckBoxVisible");
                }
            }
        }

        /// <summary>
        /// Command associated with the button
        /// </summary>
        public ICommand ButtonCommand
        {
            get
            {
                // The command is created on first read and then kept, so a ButtonAction assigned
                // later does not replace it.
                if (mButtonCommand == null && ButtonAction != null)
                {
                    mButtonCommand = new ButtonCommandHandler(this, ButtonAction);
                }
                return mButtonCommand;
            }
        }

        /// <summary>
        /// Horizontal Content Alignment of a button
        /// </summary>
        public HorizontalAlignment ButtonHorizontalContentAlignment
        {
            get
            {
                return mButtonHorizontalContentAlignment;
            }
            set
            {
                if (mButtonHorizontalContentAlignment != value)
                {
                    mButtonHorizontalContentAlignment = value;
                    RaisePropertyChanged("ButtonHorizontalContentAlignment");
                }
            }
        }

        /// <summary>
        /// Is the user allowed to enter a custom value
        /// </summary>
        public bool AllowCustomValue
        {
            get { return FieldValueField != null ? FieldValueField.AllowCustomValue : mAllowCustomValue; }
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
        /// Is the check box checked
        /// </summary>
        public bool IsCheckBoxChecked
        {
            get
            {
                return mIsCheckBoxChecked;
            }
            set
            {
                if (mIsCheckBoxChecked != value)
                {
                    mIsCheckBoxChecked = value;
                    // The checkbox is mirrored into the text as "1" or "0". These digits parse the
                    // same in any culture, so Text and FloatValue stay consistent.
                    mText = mIsCheckBoxChecked ? "1" : "0";
                    RaisePropertyChanged("IsCheckBoxChecked");
                    RaisePropertyChanged("FloatValue");
                    RaisePropertyChanged("Text");
                }
            }
        }

        /// <summary>
        /// The selected item to show
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return mSelectedItem;
            }
            set
            {
                if (mSelectedItem != value)
                {
                    // FloatValue reads SelectedItem, so it is re-raised with every selection
                    // change.
                    mSelectedItem = value;
                    RaisePropertyChanged("SelectedItem");
                    RaisePropertyChanged("SelectedValue");
                    RaisePropertyChanged("FloatValue");
                    // Only a NameGroup selection of a group other than 0 changes visibility (as in
                    // FormulaItem.Clear). Group 0 is always shown;
                    // other groups are shown only when their Group equals the selected one. Parent
                    // and Parent.Parent must be set before SelectedItem is assigned, because the
                    // loop reads them.
                    var group = mSelectedItem as NameGroup;
                    foreach (var item in Parent.Parent.InputGroups)
                    {
                        if (group != null && group.Group != 0)
                        {
                            if (item.Group == 0)
                                item.IsVisible = Visibility.Visible;
                            else if (group != null && item.Group == @group.Group)
                                item.IsVisible = Visibility.Visible;
                            else
                                item.IsVisible = Visibility.Collapsed;
                        }
                    }
                }
            }
        }
        #endregion

        #region Visibility Properties

        /// <summary>
        /// True if a chart list drop dow selection should be visible
        /// </summary>
        public bool IsChartListVisible
        {
            get
            {
                // A chart picker needs a file view model, no button action and no checkbox.
                return FieldValueField != null ? FieldValueField.IsChartListVisible : ParentFileViewModel != null && ButtonAction == null && !IsCheckBoxVisible;
            }
        }

        /// <summary>
        /// True if a drop down list is visible
        /// </summary>
        public bool IsValueListVisible
        {
            // A value list is shown only when a list is set and no checkbox is shown.
            get { return FieldValueField != null ? FieldValueField.IsValueListVisible : mValueList != null && !IsCheckBoxVisible; }
        }

        /// <summary>
        /// Is a text field visible
        /// </summary>
        public bool IsTextVisible
        {
            // IsTextVisible and IsTextBlockVisible differ only by IsReadOnly. When no picker, list
            // or checkbox applies, exactly one of them is true.
            get { return FieldValueField != null ? FieldValueField.IsTextVisible : !IsChartListVisible && !IsValueListVisible && !IsCheckBoxVisible && !IsReadOnly; }
        }

        /// <summary>
        /// Is a text block visible
        /// </summary>
        public bool IsTextBlockVisible
        {
            get { return FieldValueField != null ? FieldValueField.IsTextBlockVisible : !IsChartListVisible && !IsValueListVisible && !IsCheckBoxVisible && IsReadOnly; }
        }

        /// <summary>
        /// Is a check box visible
        /// </summary>
        public bool IsCheckBoxVisible
        {
            get { return FieldValueField != null ? FieldValueField.IsCheckBoxVisible : mCheckBoxText != null; }
        }

        /// <summary>
        /// Is a Button Visible
        /// </summary>
        public bool IsButtonVisible
        {
            // The button appears only with ShowButton set, an action assigned, and non-blank text.
            get { return ShowButton && ButtonAction != null && !string.IsNullOrWhiteSpace(mText); }
        }
        #endregion

        #region Other Properties

        /// <summary>
        /// Descriptive tool tip
        /// </summary>
        public string ToolTipString
        {
            get
            {
                return mToolTipString;
            }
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
        /// Our current culture information
        /// </summary>
        public CultureInfo CultureInformation
        {
            get { return _cultureInformation; }
            set
            {
                if (_cultureInformation != value)
                {
                    _cultureInformation = value;
                    // A null culture falls back to the current culture, so parsing and formatting
                    // always receive a culture. Existing text is not reformatted when the culture
                    // changes.
                    if (_cultureInformation == null)
                        _cultureInformation = CultureInfo.CurrentCulture;
                    RaisePropertyChanged("CultureInformation");
                }
            }
        }



        /// <summary>
        /// The selected value (if any) from <see cref="Values"/>
        /// </summary>
        public ChartViewModel SelectedValue { get { return SelectedItem as ChartViewModel; } }
        /// <summary>
        /// The value of this input field as a float
        /// </summary>
        public Complex FloatValue
        {
            get
            {
                // Precedence is checkbox, then ValueListItem, then NameGroup, then parsing mText.
                // A visible checkbox overrides any selection or text.
                var value = new Complex();
                if (IsCheckBoxVisible)
                {
                    value = new Complex(mIsCheckBoxChecked ? 1f : 0f, 0);
                }
                else if (SelectedItem is ValueListItem)
                {
                    value = ((ValueListItem)SelectedItem).FloatValue;
                }
                else if (SelectedItem is NameGroup)
                {
                    // A NameGroup value becomes a purely real number.
                    value = (double)((NameGroup)SelectedItem).Value;
                }
                else
                {
                    double fValue;
                    // If complex parsing fails, the text is retried as a plain double.
                    // double.TryParse leaves 0 on failure, so empty or unparseable text yields 0.
                    if (!Complex.TryParse(mText, NumberStyles.Float, _cultureInformation, out value))
                    {
                        double.TryParse(mText, NumberStyles.Float, _cultureInformation, out fValue);
                        value = fValue;
                    }
                }
                return value;
            }
            set
            {
                // The text is written without parsing back, so the checkbox state is not updated
                // here.
                mText = value.Imaginary == 0 ? value.Real.ToString(_cultureInformation) : value.ToString(_cultureInformation);
                RaisePropertyChanged("Text");
                RaisePropertyChanged("FloatValue");
            }
        }

        /// <summary>
        /// The default value of this input field as a float
        /// </summary>
        public Complex DefaultFloatValue
        {
            get
            {
                Complex value = new Complex();
                // Only the default text is parsed here; the checkbox and selection are ignored,
                // unlike in FloatValue.
                if (!Complex.TryParse(mDefaultText, NumberStyles.Float, _cultureInformation, out value))
                {
                    double fValue;
                    double.TryParse(mDefaultText, NumberStyles.Float, _cultureInformation, out fValue);
                    value = fValue;
                }
                return value;
            }
            set
            {
                // Setting the default overwrites the current text and syncs the checkbox in the
                // same way the Text setter does.
                mDefaultText = value.Imaginary == 0 ? value.Real.ToString(_cultureInformation) : value.ToString(_cultureInformation);
                mText = mDefaultText;
                mIsCheckBoxChecked = value.Real == 0 ? false : true;
                RaisePropertyChanged("DefaultText");
                RaisePropertyChanged("DefaultFloatValue");
                RaisePropertyChanged("Text");
                RaisePropertyChanged("FloatValue");
                RaisePropertyChanged("IsCheckBoxChecked");
            }
        }
        #endregion


        #region Methods

        /// <summary>
        /// Values collections changed remap our values to be the latest from the view
        /// </summary>
        /// <param name="sender">Dummy</param>
        /// <param name="e">Dummy</param>
        void ChartViews_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("Values");
        }

        /// <summary>
        /// Test the channel for a selected label and optional tag
        /// </summary>
        /// <param name="channel">Channel name</param>
        /// <param name="label">Label to find</param>
        /// <param name="tag">OptionalTag</param>
        /// <returns>True if the label and tag is found</returns>
        private static bool TestChannel(string channel, string label, string tag = null)
        {
            // Each character of label must appear somewhere in the upper-cased channel; order and
            // repeats are ignored. Only channel is upper-cased, so a lowercase letter in label
            // never matches. Example: label "UA" matches channel "Bus a u".
            bool bRet = false;
            if (!string.IsNullOrWhiteSpace(channel))
            {
                char[] channelUpper = channel.ToUpper().ToCharArray();
                bRet = label.ToCharArray().All(c => channelUpper.Contains(c));
                // The tag is a case-insensitive substring test, applied only after the label test
                // passes.
                if (bRet && !string.IsNullOrWhiteSpace(tag))
                    bRet = channel.IndexOf(tag, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
            return bRet;
        }

        /// <summary>
        /// Clear the item
        /// </summary>
        /// <param name="tag">Optional locator tag to use</param>
        /// <param name="applyCurrentValues">Should we also apply the current values to the input fields</param>
        public void Clear(string tag = null, bool applyCurrentValues = false)
        {
            // Auto-selection runs only when not applying current values, or when nothing is
            // selected yet. A selection the user already made survives a Clear with
            // applyCurrentValues set.
            if (!applyCurrentValues || SelectedItem == null)
            {
                IEnumerable<ChartViewModel> sectionCharts = null;
                IEnumerable<ChartViewModel> locationCharts = null;
                IEnumerable<ChartViewModel> phaseCharts = null;
                // With no tag given, sections are matched against "1".
                if (tag == null)
                    tag = "1";
                if (mLabel != null && Values != null)
                {
                    // "Uab" also contains "Ua", so it is excluded here so that line-voltage labels
                    // reach the "Uab" branch below. "Ubc" and "Uca" are excluded from the "Ub" and
                    // "Uc" branches for the same reason.
                    if ((mLabel.Contains("Ia") || mLabel.Contains("Ua")) && !mLabel.Contains("Uab"))
                    {
                        // Only recorded channels are candidates, never a CalculatedSignalData. The
                        // section test is a substring match: with tag "1", SectionNumber "12" also
                        // matches.
                        sectionCharts = Values.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.SectionNumber.IndexOf(tag, StringComparison.CurrentCultureIgnoreCase) >= 0);
                        // Location preference is BusbarSection, then CableLine, then NotDefined.
                        // Each fallback is tried only when the previous one found nothing.
                        locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("BusbarSection", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        // The queries are deferred, so each Count() re-runs the filter over
                        // Values.
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("CableLine", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("NotDefined", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        // A channel without a phase (a digital channel of a 1991 record) is never
                        // picked. PhaseName is matched as a case-insensitive substring, so "AB" and "CA"
                        // also pass the "A" test. The pick then depends on the order of Values.
                        phaseCharts = locationCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.PhaseName?.IndexOf("A", StringComparison.CurrentCultureIgnoreCase) >= 0);
                    }
                    else if ((mLabel.Contains("Ib") || mLabel.Contains("Ub")) && !mLabel.Contains("Ubc"))
                    {
                        sectionCharts = Values.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.SectionNumber.IndexOf(tag, StringComparison.CurrentCultureIgnoreCase) >= 0);
                        locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("BusbarSection", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("CableLine", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("NotDefined", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        phaseCharts = locationCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.PhaseName?.IndexOf("B", StringComparison.CurrentCultureIgnoreCase) >= 0);
                    }
                    else if ((mLabel.Contains("Ic") || mLabel.Contains("Uc")) && !mLabel.Contains("Uca"))
                    {
                        sectionCharts = Values.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.SectionNumber.IndexOf(tag, StringComparison.CurrentCultureIgnoreCase) >= 0);
                        locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("BusbarSection", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("CableLine", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("NotDefined", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        phaseCharts = locationCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.PhaseName?.IndexOf("C", StringComparison.CurrentCultureIgnoreCase) >= 0);
                    }
                    else if (mLabel.Contains("Uab"))
                    {
                        sectionCharts = Values.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.SectionNumber.IndexOf(tag, StringComparison.CurrentCultureIgnoreCase) >= 0);
                        locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("BusbarSection", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("CableLine", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("NotDefined", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        phaseCharts = locationCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.PhaseName?.IndexOf("AB", StringComparison.CurrentCultureIgnoreCase) >= 0);
                    }
                    else if (mLabel.Contains("Ubc"))
                    {
                        sectionCharts = Values.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.SectionNumber.IndexOf(tag, StringComparison.CurrentCultureIgnoreCase) >= 0);
                        locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("BusbarSection", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("CableLine", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("NotDefined", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        phaseCharts = locationCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.PhaseName?.IndexOf("BC", StringComparison.CurrentCultureIgnoreCase) >= 0);
                    }
                    else if (mLabel.Contains("Uca"))
                    {
                        sectionCharts = Values.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.SectionNumber.IndexOf(tag, StringComparison.CurrentCultureIgnoreCase) >= 0);
                        locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("BusbarSection", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("CableLine", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("NotDefined", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        phaseCharts = locationCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.PhaseName?.IndexOf("CA", StringComparison.CurrentCultureIgnoreCase) >= 0);
                    }
                    else if (mLabel.Contains("3I0") || mLabel.Contains("3U0"))
                    {
                        sectionCharts = Values.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.SectionNumber.IndexOf(tag, StringComparison.CurrentCultureIgnoreCase) >= 0);
                        locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("BusbarSection", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("CableLine", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (locationCharts.Count() < 1)
                            locationCharts = sectionCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.Location.IndexOf("NotDefined", StringComparison.CurrentCultureIgnoreCase) >= 0);
                        phaseCharts = locationCharts.Where(cvm => !(cvm.ChartOne is CalculatedSignalData) && cvm.PhaseName?.IndexOf("N", StringComparison.CurrentCultureIgnoreCase) >= 0);
                    }
                }
                // phaseCharts is non-null whenever the label matched a branch, even if no channel
                // passed. In that case FirstOrDefault sets SelectedItem to null and ValueList is
                // not consulted.
                if (phaseCharts != null)
                    SelectedItem = phaseCharts.FirstOrDefault();
                else if (ValueList != null)
                    SelectedItem = ValueList[0];
            }
            // Reset on every call, including when the selection was kept.
            ApplyingCurrentValue = false; // In case Apply button was recently clicked
        }
        #endregion
    }
}
