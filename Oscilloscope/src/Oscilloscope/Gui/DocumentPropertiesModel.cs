/*
 * Holds a document view's display settings as bindable properties. Each setter stores a new value
 * and raises a change notification through the base class's RaisePropertyChanged only when the
 * value actually differs. ThemeColor and ThemeColorBrush are kept in step: setting either one
 * updates the other and raises notifications for both. A transparent color or a null brush falls
 * back to FileViewModel.ThemeColorDefault. ModeIsVisible is the one plain auto-property and raises
 * no notification.
 */
using System.Windows.Media;

namespace Oscilloscope.Gui
{
    public class DocumentPropertiesModel : ViewModelBase
    {

        #region fields

        /// <summary>
        /// The constructor sets none of these backing fields, so they start at their language
        /// defaults: false for flags and 0 for the thicknesses, frequency and mode.
        /// </summary>
        private bool _saveOpenDocumentsToProject;
        private double _strokeThickness;
        private double _cursorThickness;
        private bool _markersVisible;
        private bool _vectorAxesVisible;
        private bool _vectorLabelsVisible;
        private bool _frequencyValuesVisible;
        /// <summary>
        /// As an auto-property, it raises no change notification. A binding reads whatever value is
        /// present when it evaluates and is not told of later writes.
        /// </summary>
        public bool ModeIsVisible { get; set; }
        private bool _useBarsForDiscrete;
        private bool _moveVisibleCursor;
        private bool mEnableChartVerticalResize;
        private int mCurrentFrequency;
        private int mMode;

        #endregion

        #region properties

        /// <summary>
        /// Both theme fields start from the same default, so color and brush already agree before
        /// either setter runs.
        /// </summary>
        private System.Windows.Media.Color mThemeColor = FileViewModel.ThemeColorDefault;
        /// <summary>
        /// The ThemeColor setter recolors this brush object in place. Anything already holding a
        /// reference to it sees the new color without re-reading the property.
        /// </summary>
        private System.Windows.Media.SolidColorBrush mThemeColorBrush = new SolidColorBrush(FileViewModel.ThemeColorDefault);

        #endregion

        /////////////////////////////////////
        //constructor
        /////////////////////////////////////
        #region constructor

        public DocumentPropertiesModel ()
        {
            this.ModeIsVisible = false;
        }

        #endregion

        #region properties
        public bool SaveOpenDocumentsToProject
        {
            get { return _saveOpenDocumentsToProject; }
            set
            {
                // Writing the value the property already holds returns without raising anything.
                // All the simple properties below follow this pattern.
                if (_saveOpenDocumentsToProject != value)
                {
                    _saveOpenDocumentsToProject = value;
                    this.RaisePropertyChanged(nameof(SaveOpenDocumentsToProject));
                }
            }
        }

        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                // Doubles are compared exactly, so 1.0 and 1.0000001 count as different and raise
                // a notification.
                if (_strokeThickness != value)
                {
                    _strokeThickness = value;
                    this.RaisePropertyChanged(nameof(StrokeThickness));
                }
            }
        }
        public double CursorThickness
        {
            get { return _cursorThickness; }
            set
            {
                if (_cursorThickness != value)
                {
                    _cursorThickness = value;
                    this.RaisePropertyChanged(nameof(CursorThickness));
                }
            }
        }

        public bool MarkersVisible
        {
            get { return _markersVisible; }
            set
            {
                if (_markersVisible != value)
                {
                    _markersVisible = value;
                    this.RaisePropertyChanged(nameof(MarkersVisible));
                }
            }
        }

        public bool VectorAxesVisible
        {
            get { return _vectorAxesVisible; }
            set
            {
                if (_vectorAxesVisible != value)
                {
                    _vectorAxesVisible = value;
                    this.RaisePropertyChanged(nameof(VectorAxesVisible));
                }
            }
        }

        public bool VectorLabelsVisible
        {
            get { return _vectorLabelsVisible; }
            set
            {
                if (_vectorLabelsVisible != value)
                {
                    _vectorLabelsVisible = value;
                    this.RaisePropertyChanged(nameof(VectorLabelsVisible));
                }
            }
        }

        public bool FrequencyValuesVisible
        {
            get { return _frequencyValuesVisible; }
            set
            {
                if (_frequencyValuesVisible != value)
                {
                    _frequencyValuesVisible = value;
                    this.RaisePropertyChanged(nameof(FrequencyValuesVisible));
                }
            }
        }

        public bool UseBarsForDiscrete
        {
            get { return _useBarsForDiscrete; }
            set
            {
                if (_useBarsForDiscrete != value)
                {
                    _useBarsForDiscrete = value;
                    this.RaisePropertyChanged(nameof(UseBarsForDiscrete));
                }
            }
        }

        public bool MoveVisibleCursor
        {
            get { return _moveVisibleCursor; }
            set
            {
                if (_moveVisibleCursor != value)
                {
                    _moveVisibleCursor = value;
                    this.RaisePropertyChanged(nameof(MoveVisibleCursor));
                }
            }
        }

        /// <summary>
        /// toggles whether the chart changes its height according to its content
        /// </summary>
        public bool EnableChartVerticalResize
        {
            get { return mEnableChartVerticalResize; }
            set
            {
                if (mEnableChartVerticalResize != value)
                {
                    mEnableChartVerticalResize = value;
                    this.RaisePropertyChanged(nameof(EnableChartVerticalResize));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the frequency on which the polar values should be displayed
        /// </summary>
        public int CurrentFrequency
        {
            get { return this.mCurrentFrequency; }
            set
            {
                // No range check is made, so any int, including zero or a negative value, is
                // stored and announced.
                if (mCurrentFrequency != value)
                {
                    this.mCurrentFrequency = value;
                    this.RaisePropertyChanged(nameof(CurrentFrequency));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the mode of the Polar chart
        /// </summary>
        public int Mode
        {
            get { return this.mMode; }
            set
            {
                // Any int is accepted as a mode. Nothing here limits it to a set of known values.
                if (mMode != value)
                {
                    this.mMode = value;
                    this.RaisePropertyChanged(nameof(Mode));
                }
            }
        }

        public System.Windows.Media.Color ThemeColor
        {
            get { return this.mThemeColor; }
            set
            {
                // The comparison uses the incoming value before the transparent fallback. If the
                // current color is the default and Transparent is assigned, the field is set to
                // Transparent and then back to the default. Both notifications are still raised,
                // even though the stored color ends where it started.
                if (this.mThemeColor != value)
                {
                    this.mThemeColor = value;
                    if (this.mThemeColor == System.Windows.Media.Colors.Transparent)
                    {
                        this.mThemeColor = FileViewModel.ThemeColorDefault;
                    }
                    // Recoloring the existing brush keeps the object identity that bindings
                    // already hold. A new brush is made only when none exists.
                    if (this.mThemeColorBrush != null)
                    {
                        this.mThemeColorBrush.Color = this.mThemeColor;
                    }
                    else
                    {
                        this.mThemeColorBrush = new System.Windows.Media.SolidColorBrush(this.mThemeColor);
                    }
                    // Both names are raised because the brush's color changed along with
                    // ThemeColor.
                    this.RaisePropertyChanged(nameof(ThemeColor));
                    this.RaisePropertyChanged(nameof(ThemeColorBrush));
                }
            }
        }

        public System.Windows.Media.SolidColorBrush ThemeColorBrush
        {
            get { return this.mThemeColorBrush; }
            set
            {
                // Brushes are compared by reference. A different brush object with the same color
                // still counts as a change, while the same object with an altered color does not.
                if (this.mThemeColorBrush != value)
                {
                    this.mThemeColorBrush = value;
                    // A null or transparent brush is not stored. It is replaced by a new brush in
                    // the default color, so the caller's brush object is dropped.
                    if (this.mThemeColorBrush == null || this.mThemeColorBrush.Color == System.Windows.Media.Colors.Transparent)
                    {
                        this.mThemeColorBrush = new System.Windows.Media.SolidColorBrush(FileViewModel.ThemeColorDefault);
                    }
                    // The color is copied from the brush once, at assignment. If the brush's Color
                    // is later changed directly on the object, mThemeColor does not follow it.
                    this.mThemeColor = this.mThemeColorBrush.Color;
                    this.RaisePropertyChanged(nameof(ThemeColorBrush));
                    // ThemeColor is raised as well because its value was just overwritten from the
                    // brush.
                    this.RaisePropertyChanged(nameof(ThemeColor));
                }
            }
        }
        #endregion

    }
}
