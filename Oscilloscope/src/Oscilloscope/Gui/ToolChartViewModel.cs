using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Media;
using OxyPlot;
using Oscilloscope.Data;

namespace Oscilloscope.Gui
{
    /// <summary>
    /// Abstract data and functions associated with ToolChart
    /// </summary>
    public abstract class ToolChartViewModel : ToolViewModel, IDisposable
    {
        private static readonly ImageSourceConverter ISC = new ImageSourceConverter();

        protected PlotModel mModel;
        protected FileViewModel mFileViewModel;
        protected ObservableCollection<ToolChartLegendItem> mLegendItemList;
        public List<ChartListSection> ChartModels;
        private bool mRatioIsSet;

        private readonly BackgroundWorker mWorker;

        public struct ChartListSection
        {
            public IEnumerable<ChartViewModel> ChartModels;
            public int XValueIndex;
            public ChartViewModel ChartZero;

            /// <summary>
            /// An index of -1 is what the fallback section in GetChartModels uses.
            /// </summary>
            public ChartListSection(IEnumerable<ChartViewModel> chartModels, int index = -1, ChartViewModel chartZero = null)
            {
                ChartModels = chartModels;
                XValueIndex = index;
                ChartZero = chartZero;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="title"></param>
        /// <param name="iconName"></param>
        /// <param name="isLegendListViewVisible"></param>
        /// <param name="useSetRatio"></param>
        public ToolChartViewModel(string title, string iconName, bool isLegendListViewVisible, bool useSetRatio = false) : base(title)
        {
            // Builds a pack URI to images/<iconName>.png in the application resources. A result
            // that is not an ImageSource leaves IconSource null.
            IconSource =
                ISC.ConvertFromInvariantString("pack://application:,,,/images/" + iconName + ".png")
                as ImageSource; 
            
            mIsLegendListViewVisible = isLegendListViewVisible;

            // Without the legend list view the list stays null, and GetModel and PostProcessModel
            // check for that.
            if (mIsLegendListViewVisible)
                mLegendItemList = new ObservableCollection<ToolChartLegendItem>();

            // Only charts built with useSetRatio get a worker; SetRatio does nothing without it.
            if (useSetRatio)
            {
                mWorker = new BackgroundWorker();
                mWorker.DoWork += worker_DoWork;
                mWorker.RunWorkerCompleted += worker_RunWorkerCompleted;
            }
        }

        /// <summary>
        /// Waits for event model to complete rendering.
        /// </summary>
        private const int MODEL_AFTER_UPDATE_WAIT_MILLISECONDS = 500;
        /// <summary>
        /// Runs off the UI thread. The pause only delays the completion handler, so the plot area
        /// has its final size before the model is rebuilt.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(MODEL_AFTER_UPDATE_WAIT_MILLISECONDS);
        }

        /// <summary>
        /// Recalculate model once event model has completed rendering.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker raises this on the context that started it, so when SetRatio runs
            // on the UI thread the notification is raised there. The binding then re-reads Model,
            // which rebuilds the plot.
            RaisePropertyChanged("Model");
        }

        /// <summary>
        /// Gets or sets the data file shown in the chart
        /// </summary>
        public FileViewModel DataSource
        {
            get { return mFileViewModel; }
            set
            {
                mFileViewModel = value;
                // Always refreshes, even when the same file is assigned again.
                Update(null, true);
            }
        }

        /// <summary>
        /// Update data to chart
        /// </summary>
        /// <param name="fileViewModel"></param>
        /// <param name="updateMenu"></param>
        public void Update(FileViewModel fileViewModel = null, bool updateMenu = true)
        {
            // A null argument refreshes unconditionally. Otherwise only the file this chart shows
            // triggers a refresh. Raising Model makes bindings rebuild the plot through GetModel.
            if (fileViewModel == null || fileViewModel == mFileViewModel)
            {
                RaisePropertyChanged("Model");

                if (updateMenu)
                    RaisePropertyChanged("MenuItems");
            }
        }

        protected virtual List<ChartListSection> GetChartModels()
        {
            var result = ChartModels;

            // A null or empty ChartModels falls back to one section of all channels, filtered by
            // SelectChartModels, with index -1 and no zero chart. A non-empty list is returned as
            // it is.
            if (ChartModels == null || ChartModels.Count <= 0)
            {
                // there's only one list of ToolChart and the zero line used in this list is Zero line
                result = new List<ChartListSection>(1);
                result.Add(new ChartListSection(SelectChartModels(GetChannels())));
            }

            return result;
        }

        protected virtual IEnumerable<ChartViewModel> SelectChartModels(IEnumerable<ChartViewModel> charts)
        {
            return charts;
        }

        #region Channel

        /// <summary>
        /// Evaluated on every read; the channel list is not cached.
        /// </summary>
        public IEnumerable<ChartViewModel> Channels
        {
            get { return GetChannels(); }
        }

        /// <summary>
        /// Get channel list
        /// </summary>
        /// <returns></returns>
        protected abstract IEnumerable<ChartViewModel> GetChannels();

        #endregion

        #region Contextual menu

        /// <summary>
        /// Built anew by GetMenuItems on every read, which is why Update raises this name to
        /// refresh the menu.
        /// </summary>
        public IEnumerable<ContextMenuItemModel> MenuItems
        {
            get { return GetMenuItems(); }
        }
        
        /// <summary>
        /// Get menu items
        /// </summary>
        /// <returns></returns>
        protected abstract IEnumerable<ContextMenuItemModel> GetMenuItems();

        #endregion

        #region Model
        /// <summary>
        /// Get chart model
        /// </summary>
        public PlotModel Model
        {
            get { return GetModel(); }
        }

        /// <summary>
        /// Get chart model
        /// </summary>
        /// <returns></returns>
        protected virtual PlotModel GetModel()
        {
            // Every read of Model rebuilds from scratch. The previous model is dropped and the
            // legend list emptied, so ProcessSection can add legend entries without duplicates.
            mModel = null;

            if (mLegendItemList != null)
                mLegendItemList.Clear();

            // x is NaN when no file is open, and PrepareModel and ProcessSection receive it as is.
            double x = mFileViewModel != null ? mFileViewModel.CursorXYValueX : double.NaN;

            int lastPointIndex = -1;

            // Get list of chart models to be used
            List<ChartListSection> charts = GetChartModels();
            if (charts != null && charts.Count > 0)
            {
                // The first section's XValueIndex is the starting point index. A later section
                // replaces it only when ProcessSection returns 0 or more, so the last section with
                // visible channels wins.
                lastPointIndex = charts[0].XValueIndex;

                // Get and Prepare chart model
                mModel = PrepareModel(lastPointIndex, x);
                if (mModel != null)
                {
                    // For each list of chart models in the ToolChart

                    int chartListIndex = 0;
                    foreach (ChartListSection section in charts)
                    {
                        int sectionPointIndex = ProcessSection(section, chartListIndex++, x);

                        // Update lastPointIndex only if some channels are visible
                        if (sectionPointIndex >= 0)
                        {
                            lastPointIndex = sectionPointIndex;
                        }
                    }
                }
            }
            // Runs even when there are no sections or PrepareModel returned null, with index -1,
            // so the legend height is reset on every rebuild.
            PostProcessModel(lastPointIndex, x);
            return mModel;
        }

        /// <summary>
        /// Prepare chart model
        /// </summary>
        /// <param name="pointIndex"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        protected abstract PlotModel PrepareModel(int pointIndex, double x);

        /// <summary>
        /// Process each section of toolchart
        /// </summary>
        /// <param name="section"></param>
        /// <param name="sectionIndex"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        protected abstract int ProcessSection(ChartListSection section, int sectionIndex, double x);

        protected virtual void PostProcessModel(int pointIndex, double x)
        {
            // The legend area is 100 units tall when it has entries and 23 otherwise.
            LegendListViewHeight = mLegendItemList != null && mLegendItemList.Count > 0 ? 100.0 : 23;
        }
        #endregion

        #region DiscreteSignal

        private bool _discreteSignalListVisible;
        /// <summary>
        /// Get boolean to show / hide discrete signal list in chart
        /// </summary>
        public bool DiscreteSignalListVisible
        {
            get { return _discreteSignalListVisible; }
            set
            {
                if (_discreteSignalListVisible != value)
                {
                    _discreteSignalListVisible = value;
                    RaisePropertyChanged("DiscreteSignalListVisible");
                }
            }
        }

        private double _discreteSignalListHeight;
        /// <summary>
        /// Get discrete signal list height
        /// </summary>
        public double DiscreteSignalListHeight
        {
            get { return _discreteSignalListHeight; }
            set
            {
                if (_discreteSignalListHeight != value)
                {
                    _discreteSignalListHeight = value;
                    RaisePropertyChanged("DiscreteSignalListHeight");
                }
            }
        }

        /// <summary>
        /// Get an oberservable collection of discretesignal
        /// </summary>
        public ObservableCollection<DiscreteSignalState> DiscreteSignalList
        {
            get { return GetDiscreteSignalList(); }
        }

        /// <summary>
        /// Get observable collection of discretesignal
        /// </summary>
        /// <returns></returns>
        protected virtual ObservableCollection<DiscreteSignalState> GetDiscreteSignalList() { return null; }

        #endregion

        #region Legend

        private bool mIsLegendVisible;
        /// <summary>
        /// Show / hide legend from chart
        /// </summary>
        public bool IsLegendVisible
        {
            get { return mIsLegendVisible; }
            set
            {
                if (mIsLegendVisible != value)
                {
                    mIsLegendVisible = value;
                    RaisePropertyChanged("IsLegendVisible");
                }
            }
        }

        private bool mIsLegendListViewVisible;
        /// <summary>
        /// Get boolean to check if legend can be visible in chart
        /// </summary>
        public bool IsLegendListViewVisible
        {
            get { return mIsLegendListViewVisible; }
            set
            {
                if (mIsLegendListViewVisible != value)
                {
                    mIsLegendListViewVisible = value;
                    RaisePropertyChanged("IsLegendListViewVisible");
                }
            }
        }

        private double _legendListViewHeight;
        public double LegendListViewHeight
        {
            get { return _legendListViewHeight; }
            set
            {
                if (_legendListViewHeight != value)
                {
                    _legendListViewHeight = value;
                    RaisePropertyChanged("LegendListViewHeight");
                }
            }
        }

        /// <summary>
        /// Get ToolChartLegend list as observable collection
        /// </summary>
        public ObservableCollection<ToolChartLegendItem> LegendListViewItems
        {
            get
            {
                return GetLegendListViewItems();
            }
        }

        /// <summary>
        /// Get ToolChartLegend list as observable collection
        /// </summary>
        /// <returns></returns>
        protected virtual ObservableCollection<ToolChartLegendItem> GetLegendListViewItems()
        {
            return mLegendItemList;
        }

        private double _gridHeight;
        public double GridHeight
        {
            get { return _gridHeight; }
            set
            {
                if (_gridHeight != value)
                {
                    _gridHeight = value;
                    RaisePropertyChanged("GridHeight");
                }
            }
        }

        private string mLegendLabelText;
        /// <summary>
        /// Get legend label text
        /// </summary>
        public string LegendLabelText
        {
            get { return mLegendLabelText; }
            set
            {
                if (mLegendLabelText != value)
                {
                    mLegendLabelText = value;
                    RaisePropertyChanged("LegendLabelText");
                    // LegendTextVisible is derived from this text, so its binding must be notified
                    // as well.
                    RaisePropertyChanged("LegendTextVisible");
                }
            }
        }

        private double mLegendValue;
        /// <summary>
        /// Get legend value
        /// </summary>
        public double LegendValue
        {
            get { return mLegendValue; }
            set
            {
                if (mLegendValue != value)
                {
                    mLegendValue = value;
                    RaisePropertyChanged("LegendValue");
                }
            }
        }

        private string mLegendUnit;
        /// <summary>
        /// Get legend unit
        /// </summary>
        public string LegendUnit
        {
            get { return mLegendUnit; }
            set
            {
                if (mLegendUnit != value)
                {
                    mLegendUnit = value;
                    RaisePropertyChanged("LegendUnit");
                }
            }
        }

        /// <summary>
        /// Get boolean to check if legend label is visible or not
        /// </summary>
        public bool LegendTextVisible
        {
            get { return !string.IsNullOrEmpty(mLegendLabelText); }
        }

        #endregion

        #region Zoom

        // Height To Width ratio of the chart. Must be strictly greater than zero.
        protected double mHeightToWidthRatio = 1.0;

        /// <summary>
        /// Records the plot area's height-to-width ratio and schedules one delayed redraw when it
        /// shifts by more than 0.05. It does nothing unless the view-model was built with
        /// useSetRatio and a model exists. The first measurement only sets the baseline. Example:
        /// 400 wide by 300 high gives 0.75; a resize to 330 high gives 0.825, a change of 0.075, so
        /// a redraw follows.
        /// </summary>
        public void SetRatio()
        {
            if (mModel != null && mWorker != null)
            {
                var r = mModel.PlotArea;
                // A zero width or height would divide by zero or give a zero ratio, which the
                // ratio field must never hold.
                if (r.Width > 0 && r.Height > 0)
                {
                    var old = mHeightToWidthRatio;
                    mHeightToWidthRatio = r.Height / r.Width;

                    // IsBusy keeps further resizes during the wait from starting a second run. The
                    // ratio is still updated, so the pending redraw sees the latest value.
                    if (mRatioIsSet && !mWorker.IsBusy && Math.Abs(mHeightToWidthRatio - old) > 0.05)
                    {
                        mWorker.RunWorkerAsync();
                    }
                    mRatioIsSet = true;
                }
            }
        }

        #endregion

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls
        /// <summary>
        /// Only the worker needs releasing. The flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (mWorker != null)
                    {
                        mWorker.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
