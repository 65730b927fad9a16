/*
 * Holds the state of the main window: the open recording documents, the active one, three tool
 * charts and the shared display settings. A document comes in through OpenFile or LoadDataFiles
 * and then LoadFile, which parses it with CfgDataReader, wraps it in a FileViewModel and
 * subscribes to its events. Setting ActiveDocument makes it the data source of every tool chart.
 * Document events then make the tool charts redraw. Display settings move between
 * DocumentPropertiesModel, the documents and the charts through ApplyProperties and
 * InitializeProperties. Those settings, the file list, the user formulas and the docking layout go
 * to and from a project file, and the active document's chart data can be exported to an .xlsx
 * workbook or a CSV file.
 */
using Microsoft.Win32;
using Oscilloscope.Data;
using Oscilloscope.Data.CfgFileFormat;
using Oscilloscope.Data.ComtradeFileFormat;
using Oscilloscope.Gui.CalculatedSignals;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace Oscilloscope.Gui
{
    /// <summary>
    /// Relies on the fixed order of ToolCharts: index 0 is the vector chart, 1 the frequency chart
    /// and 2 the complex chart. The visibility setters, the constructor and ApplyProperties address
    /// the charts by these indices.
    /// </summary>
    public class MainWindowModel : ViewModelBase
    {
        /// <summary>
        /// These two extensions have no leading dot and are joined with one when compared, while
        /// PROJECT_FILE_EXTENSION keeps its dot because it is compared directly with
        /// Path.GetExtension.
        /// </summary>
        private const string EXCEL_FILE_EXTENSION = "xlsx";
        private const string CSV_FILE_EXTENSION = "csv";
        private const string PROJECT_FILE_EXTENSION = ".selbenex";

        private readonly bool mExtendedMode;
        private readonly bool mCopySource;
        /// <summary>
        /// Stays null until a project is loaded or saved. SaveProject reuses it when no path is
        /// given, and SaveDataToExcel derives its default CSV path from it.
        /// </summary>
        private string mProjectFilePath = null;
        private readonly DockingManager mDockManager;
        private readonly Window ParentWindow;
        /// <summary>
        /// The one formula list for the window, refilled by LoadProject, written by SaveProject and
        /// handed by reference to the calculated-signal dialog.
        /// </summary>
        private readonly List<UserFormulaData> UserFormulaList = new List<UserFormulaData>();

        public ObservableCollection<FileViewModel> FileViewModels { get; private set; } = new ObservableCollection<FileViewModel>();
        /// <summary>
        /// Collection initializers run before the constructor body, so the three charts exist when
        /// the constructor sets their visibility and subscribes to them.
        /// </summary>
        public ObservableCollection<ToolChartViewModel> ToolCharts { get; private set; } = new ObservableCollection<ToolChartViewModel>
        {
            new VectorChartViewModel("Векторная диаграмма", "document-vector"),
            new FrequencyChartViewModel(),
            new ComplexChartViewModel()
        };

        private readonly DocumentPropertiesModel mDocumentProperties = new DocumentPropertiesModel();

        /// <summary>
        /// dockManager is optional. When it is null, project load and save skip the layout file.
        /// </summary>
        public MainWindowModel(
            Window parentWindow,
            DockingManager dockManager = null,
            bool extendedMode = false,
            bool copySource = false)
        {
            Title = "SelbeNex Lite";
            IsProVersion = false;
            ParentWindow = parentWindow;
            mDockManager = dockManager;
            mExtendedMode = extendedMode;
            // Copying the source is only allowed outside extended mode. With extendedMode true,
            // mCopySource is false whatever copySource says.
            mCopySource = !mExtendedMode && copySource;

            // Visibility is pushed into the charts before the handler is attached below, so these
            // assignments do not echo back through ToolChart_PropertyChanged.
            ToolCharts[0].IsVisible = _vectorChartVisible;
            ToolCharts[1].IsVisible = _frequencyChartVisible;
            ToolCharts[2].IsVisible = _complexChartVisible;
            foreach (var tool in ToolCharts)
            {
                tool.PropertyChanged += ToolChart_PropertyChanged;
            }
        }

        /// <summary>
        /// Mirrors changes made on a tool chart back into this model. IsVisible updates the
        /// matching backing field and raises the property change so bound menu items follow. The
        /// axis, label and frequency-value flags are copied into mDocumentProperties so that a
        /// later save or ApplyProperties uses them.
        /// </summary>
        private void ToolChart_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("IsVisible".Equals(e.PropertyName))
            {
                if (sender is ToolChartViewModel toolChart)
                {
                    if (toolChart is VectorChartViewModel vectorChartViewModel)
                    {
                        var isVisible = vectorChartViewModel.IsVisible;
                        // The inequality test, together with the matching test in the
                        // VectorChartVisible setter, stops the two sides from setting each other
                        // in a loop: once both hold the same value, neither assigns again.
                        if (isVisible != _vectorChartVisible)
                        {
                            _vectorChartVisible = isVisible;
                            RaisePropertyChanged(nameof(VectorChartVisible));
                        }
                    }
                    else if (toolChart is FrequencyChartViewModel frequencyChartViewModel)
                    {
                        var isVisible = frequencyChartViewModel.IsVisible;
                        if (isVisible != _frequencyChartVisible)
                        {
                            _frequencyChartVisible = isVisible;
                            RaisePropertyChanged(nameof(FrequencyChartVisible));
                        }
                    }
                    else if (toolChart is ComplexChartViewModel complexChartViewModel)
                    {
                        var isVisible = complexChartViewModel.IsVisible;
                        if (isVisible != _complexChartVisible)
                        {
                            _complexChartVisible = isVisible;
                            RaisePropertyChanged(nameof(ComplexChartVisible));
                        }
                    }
                }
            }
            else if ("VectorAxesVisible".Equals(e.PropertyName))
            {
                // The axis and label flags exist only on the vector chart, so a property with this
                // name raised by another chart type is ignored.
                if (sender is ToolChartViewModel toolChart && toolChart is VectorChartViewModel vectorChartViewModel)
                {
                    mDocumentProperties.VectorAxesVisible = vectorChartViewModel.VectorAxesVisible;
                }
            }
            else if ("VectorLabelsVisible".Equals(e.PropertyName))
            {
                if (sender is ToolChartViewModel toolChart && toolChart is VectorChartViewModel vectorChartViewModel)
                {
                    mDocumentProperties.VectorLabelsVisible = vectorChartViewModel.VectorLabelsVisible;
                }
            }
            else if ("FrequencyValuesVisible".Equals(e.PropertyName))
            {
                if (sender is ToolChartViewModel toolChart && toolChart is FrequencyChartViewModel frequencyChartViewModel)
                {
                    mDocumentProperties.FrequencyValuesVisible = frequencyChartViewModel.FrequencyValuesVisible;
                }
            }
        }

        
        public bool IsProVersion { get; set; }

        public string Title { get; set; }

        public DocumentPropertiesModel DocumentProperties => mDocumentProperties;

        public bool ExtendedControlsVisible => mExtendedMode;

        private FileViewModel _activeDocument = null;
        /// <summary>
        /// Changing the active document rebinds every tool chart to it, syncs the ratio check box
        /// and then raises ActiveDocumentChanged. Assigning the same instance again does nothing.
        /// </summary>
        public FileViewModel ActiveDocument
        {
            get { return _activeDocument; }
            set
            {
                if (_activeDocument != value)
                {
                    _activeDocument = value;
                    RaisePropertyChanged(nameof(ActiveDocument));
                    // The charts get the new source before TransformationRatioChecked is set
                    // below, so the chart updates that its setter triggers already draw the new
                    // document. Setting null leaves the check box unchanged.
                    foreach (var chart in ToolCharts)
                    {
                        chart.DataSource = _activeDocument;
                    }
                    // The ratio check box follows the selected document.
                    if (_activeDocument != null)
                        TransformationRatioChecked = _activeDocument.IsTransformationRatio;
                    // Raised last, so handlers see the charts and the check box already matching
                    // the new document.
                    ActiveDocumentChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ActiveDocumentChanged;

        private bool _vectorChartVisible = false;
        /// <summary>
        /// Drives ToolCharts[0]. The handler in ToolChart_PropertyChanged covers the reverse
        /// direction, when the chart itself is hidden or shown.
        /// </summary>
        public bool VectorChartVisible
        {
            get { return _vectorChartVisible; }
            set
            {
                if (_vectorChartVisible != value)
                {
                    _vectorChartVisible = value;
                    RaisePropertyChanged(nameof(VectorChartVisible));
                    // Assigns only on a difference, so a value that came from the chart does not
                    // set the chart again.
                    if (ToolCharts[0].IsVisible != _vectorChartVisible)
                    {
                        ToolCharts[0].IsVisible = _vectorChartVisible;
                    }
                }
            }
        }

        private bool _frequencyChartVisible = false;
        public bool FrequencyChartVisible
        {
            get { return _frequencyChartVisible; }
            set
            {
                if (_frequencyChartVisible != value)
                {
                    _frequencyChartVisible = value;
                    RaisePropertyChanged(nameof(FrequencyChartVisible));
                    if (ToolCharts[1].IsVisible != _frequencyChartVisible)
                    {
                        ToolCharts[1].IsVisible = _frequencyChartVisible;
                    }
                }
            }
        }

        private bool _complexChartVisible = false;
        public bool ComplexChartVisible
        {
            get { return _complexChartVisible; }
            set
            {
                if (_complexChartVisible != value)
                {
                    _complexChartVisible = value;
                    RaisePropertyChanged(nameof(ComplexChartVisible));
                    if (ToolCharts[2].IsVisible != _complexChartVisible)
                    {
                        ToolCharts[2].IsVisible = _complexChartVisible;
                    }
                }
            }
        }

        private ChartViewModel.YValueTypes mYValueType;
        /// <summary>
        /// Exposed as an int for binding and cast to ChartViewModel.YValueTypes without a range
        /// check. Every set raises the change and applies the value to the active document only.
        /// Other documents keep their own type, and changing ActiveDocument later does not reapply
        /// this value.
        /// </summary>
        public int YValueType
        {
            get { return (int)mYValueType; }
            set
            {
                mYValueType = (ChartViewModel.YValueTypes)value;
                RaisePropertyChanged(nameof(YValueType));
                var activeDocument = ActiveDocument;
                if (activeDocument != null)
                {
                    activeDocument.SetYValueType(mYValueType);
                }
            }
        }

        private bool _transformationRatioChecked = false;
        /// <summary>
        /// Switches the active document between the transformation-ratio coefficient and none. Then
        /// all tool charts rebuild with Update(null, true), because their values scale with the
        /// coefficient.
        /// </summary>
        public bool TransformationRatioChecked
        {
            get { return _transformationRatioChecked; }
            set
            {
                if (_transformationRatioChecked != value)
                {
                    _transformationRatioChecked = value;
                    RaisePropertyChanged(nameof(TransformationRatioChecked));
                    // With no active document, only the flag and the tool charts change.
                    _activeDocument?.SetChartCoeff(_transformationRatioChecked ? ChartViewModel.TransformationCoefficients.TransformationRatio : ChartViewModel.TransformationCoefficients.None);
                    foreach (var chart in ToolCharts)
                    {
                        chart.Update(null, true);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the short form used in error boxes, the exception type name then its message, for
        /// example "FileNotFoundException: &lt;message&gt;".
        /// </summary>
        private static string FormatException(Exception ex)
        {
            return string.Format("{0}: {1}", ex.GetType().Name, ex.Message);
        }

        private static void ErrorMessage(string message)
        {
            MessageBox.Show(message, string.Format("{0} - {1}", Properties.Resources.ApplicationName, Properties.Resources.ErrorTitle), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

        /// <summary>
        /// Puts the caller's message on the first line and the formatted exception on the second,
        /// under the same title as the single-argument overload.
        /// </summary>
        private static void ErrorMessage(string message, Exception ex)
        {
            MessageBox.Show(string.Format("{0}\n{1}", message, FormatException(ex)), string.Format("{0} - {1}", Properties.Resources.ApplicationName, Properties.Resources.ErrorTitle), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

        /// <summary>
        /// Returns how many files LoadDataFiles loaded. It returns 0 when the dialog is cancelled.
        /// Multiselect lets several CFG or project files load in one pass.
        /// </summary>
        public int OpenFile()
        {
            int count = 0;

            var dlg = new OpenFileDialog();
            dlg.Filter = "CFG files|*.cfg|SelbeNex project files|*.selbenex";
            dlg.Multiselect = true;

            if (dlg.ShowDialog() == true)
            {
                count = LoadDataFiles(dlg.FileNames);
            }

            return count;
        }

        /// <summary>
        /// Loads each path in turn under a wait cursor and counts the successes. A missing file
        /// gets an error box and is skipped, so one bad path does not stop the rest. After at least
        /// one success, the last entry in FileViewModels becomes active.
        /// </summary>
        public int LoadDataFiles(string[] fileNames)
        {
            int count = 0;

            // The previous override cursor is kept and restored at the end, so a nested call (a
            // project loaded from this loop calls LoadDataFiles again) gives back the outer wait
            // cursor.
            Cursor storedCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            foreach (var filePath in fileNames)
            {
                if (!File.Exists(filePath))
                {
                    ErrorMessage(Oscilloscope.Gui.Properties.Resources.FileNotFound, new FileNotFoundException(Oscilloscope.Gui.Properties.Resources.FileNotFound, filePath));
                    continue;
                }
                if (LoadFile(filePath))
                {
                    ++count;
                }
            }
            // count > 0 means some file loaded in this call. The last collection entry is taken
            // because LoadFile appends, so it is the newest document, or the last file of a
            // project loaded in the loop.
            if (count > 0 && FileViewModels.Count > 0)
            {
                ActiveDocument = FileViewModels[FileViewModels.Count - 1];
                // Repeats the sync done in the ActiveDocument setter. This matters when the
                // activated document was already active, because then the setter returns early.
                TransformationRatioChecked = ActiveDocument.IsTransformationRatio;
            }
            Mouse.OverrideCursor = storedCursor;

            return count;
        }

        /// <summary>
        /// Raised when a document is closed. Removing it from FileViewModels takes it out of the
        /// docked views and out of later project saves.
        /// </summary>
        private void FileViewModel_ModelClosed(object sender, EventArgs e)
        {
            var fileViewModel = sender as FileViewModel;
            if (fileViewModel != null)
            {
                FileViewModels.Remove(fileViewModel);
            }
        }

        private void FileViewModel_SignalChanged(object sender, SignalChangedEventArgs e)
        {
            var fileViewModel = sender as FileViewModel;
            if (fileViewModel != null)
            {
                foreach (var chart in ToolCharts)
                {
                    // A change of the values at the cursor only redraws. Any other change type
                    // also rebuilds the menus.
                    chart.Update(fileViewModel, (e.ChangeType != SignalChangeType.SignalConverted));
                }
            }
        }

        /// <summary>
        /// A color change only needs a redraw, so false is passed, as for a converted signal.
        /// </summary>
        private void FileViewModel_SignalEditColor(object sender, EventArgs eventArgs)
        {
            var fileViewModel = sender as FileViewModel;
            if (fileViewModel != null)
            {
                foreach (var chart in ToolCharts)
                {
                    chart.Update(fileViewModel, false);
                }
            }
        }

        /// <summary>
        /// Pushes the shared settings into every open document. Each document learns whether it is
        /// the active one. The chart-specific flags then go to the vector and frequency charts
        /// found by their fixed indices.
        /// </summary>
        public void ApplyProperties()
        {
            foreach (var fileModel in FileViewModels)
            {
                fileModel.ApplyProperties(mDocumentProperties, (fileModel == ActiveDocument));
            }
            var vectorChartViewModel = ToolCharts[0] as VectorChartViewModel;
            var frequencyChartViewModel = ToolCharts[1] as FrequencyChartViewModel;
            vectorChartViewModel.VectorAxesVisible = mDocumentProperties.VectorAxesVisible;
            vectorChartViewModel.VectorLabelsVisible = mDocumentProperties.VectorLabelsVisible;
            frequencyChartViewModel.FrequencyValuesVisible = mDocumentProperties.FrequencyValuesVisible;
        }

        /// <summary>
        /// Works in the opposite direction from ApplyProperties: it reads the settings back from
        /// the active document, or from the first one when none is active. In that case it passes
        /// false as the active flag. With no documents, mDocumentProperties keeps its values.
        /// </summary>
        public void InitializeProperties()
        {
            var fileViewModel = ActiveDocument;
            if (fileViewModel == null && FileViewModels.Count > 0)
            {
                fileViewModel = FileViewModels[0];
            }

            if (fileViewModel != null)
            {
                fileViewModel.GetProperties(mDocumentProperties, (fileViewModel == ActiveDocument));
            }
        }

        public void ToggleA1ValueVisible()
        {
            var activeDocument = ActiveDocument;
            if (activeDocument == null)
            {
                return;
            }

            activeDocument.ToggleA1ValueVisible();
        }

        public void ToggleRmsValueVisible()
        {
            var activeDocument = ActiveDocument;
            if (activeDocument == null)
            {
                return;
            }

            activeDocument.ToggleRmsValueVisible();
        }

        /// <summary>
        /// Returns false for a blank or missing path and when ProjectFileData.Load returns null.
        /// Exceptions from loading reach the caller, and LoadFile catches them.
        /// </summary>
        public bool LoadProject(string filePath)
        {
            bool isSucceeded = false;

            if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
            {
                ProjectFileData projectFile = ProjectFileData.Load(filePath);

                if (projectFile != null)
                {
                    // The lists are replaced only when the project has entries. A project with no
                    // data files keeps the documents already open, and one with no formulas keeps
                    // the current formula list.
                    if (projectFile.DataFiles.Count > 0)
                    {
                        FileViewModels.Clear();
                        LoadDataFiles(projectFile.DataFiles.ToArray());
                    }
                    if (projectFile.UserFormulas.Count > 0)
                    {
                        UserFormulaList.Clear();
                        UserFormulaList.AddRange(projectFile.UserFormulas);
                    }

                    mDocumentProperties.MarkersVisible = projectFile.MarkersVisible;
                    mDocumentProperties.VectorAxesVisible = projectFile.VectorAxesVisible;
                    mDocumentProperties.VectorLabelsVisible = projectFile.VectorLabelsVisible;
                    mDocumentProperties.FrequencyValuesVisible = projectFile.FrequencyValuesVisible;
                    mDocumentProperties.UseBarsForDiscrete = projectFile.UseBarsForDiscrete;
                    mDocumentProperties.MoveVisibleCursor = projectFile.MoveVisibleCursor;
                    mDocumentProperties.EnableChartVerticalResize = projectFile.EnableChartVerticalResize;
                    mDocumentProperties.Mode = projectFile.Mode;
                    // A thickness of 0 or less in the file keeps the current value instead of
                    // writing an invalid one.
                    if (projectFile.StrokeThickness > 0.0)
                    {
                        mDocumentProperties.StrokeThickness = projectFile.StrokeThickness;
                    }
                    if (projectFile.CursorThickness > 0.0)
                    {
                        mDocumentProperties.CursorThickness = projectFile.CursorThickness;
                    }
                    // Unpacks the color as SaveProject packs it: red in bits 0–7, green in 8–15,
                    // blue in 16–23 and alpha in 24–31. For example, 0xFF0000FF gives A=255,
                    // R=255, G=0, B=0, opaque red. A stored 0 selects Colors.Transparent.
                    if (projectFile.ThemeColor != 0)
                    {
                        mDocumentProperties.ThemeColor = Color.FromArgb((byte)(projectFile.ThemeColor >> 24), (byte)(projectFile.ThemeColor >> 0), (byte)(projectFile.ThemeColor >> 8), (byte)(projectFile.ThemeColor >> 16));
                    }
                    else
                    {
                        mDocumentProperties.ThemeColor = Colors.Transparent;
                    }

                    // Runs after the data files are loaded, so the newly created documents and the
                    // tool charts receive the project settings.
                    ApplyProperties();

                    if (mDockManager != null)
                    {
                        // The layout is kept next to the project, for example "a.selbenex"
                        // uses "a.selbenex.Layout.config". A missing layout file is simply
                        // skipped.
                        var layoutFilePath = filePath + ".Layout.config";
                        if (File.Exists(layoutFilePath))
                        {
                            var layoutSerializer = new XmlLayoutSerializer(mDockManager);
                            layoutSerializer.Deserialize(layoutFilePath);
                        }
                    }

                    // Stored only after a full load, so a failed load keeps the previous project
                    // path.
                    mProjectFilePath = filePath;
                    isSucceeded = true;
                }
            }

            return isSucceeded;
        }

        /// <summary>
        /// Resolves the target path in order: the argument, then the stored project path unless
        /// saveAs is true, then a save dialog. Cancelling the dialog returns false and writes
        /// nothing.
        /// </summary>
        public bool SaveProject(string filePath = null, bool saveAs = false)
        {
            bool isSucceeded = false;

            // With saveAs true and a path given, that path is used directly. Only with saveAs true
            // and no path does the dialog open.
            if (!saveAs && String.IsNullOrWhiteSpace(filePath))
            {
                filePath = mProjectFilePath;
            }

            if (String.IsNullOrWhiteSpace(filePath))
            {
                var saveFileDlg = new SaveFileDialog();
                saveFileDlg.Filter = "SelbeNex project files|*.selbenex";
                if (saveFileDlg.ShowDialog() == true)
                {
                    filePath = saveFileDlg.FileName;
                }
            }

            if (!String.IsNullOrWhiteSpace(filePath))
            {
                mProjectFilePath = filePath;

                var projectFile = new ProjectFileData();
                // Paths of open documents are written only when the SaveOpenDocumentsToProject
                // setting allows it. Otherwise the project holds settings and formulas only.
                if (FileViewModels.Count > 0 && mDocumentProperties.SaveOpenDocumentsToProject)
                {
                    foreach (var documentViewModel in FileViewModels)
                    {
                        projectFile.DataFiles.Add(documentViewModel.Data.FilePath);
                    }
                }

                if (UserFormulaList.Count > 0)
                {
                    projectFile.UserFormulas.AddRange(UserFormulaList);
                }

                // Refreshes mDocumentProperties from the active document first, so the values
                // copied below are what the user currently sees.
                InitializeProperties();
                projectFile.MarkersVisible = mDocumentProperties.MarkersVisible;
                projectFile.VectorAxesVisible = mDocumentProperties.VectorAxesVisible;
                projectFile.VectorLabelsVisible = mDocumentProperties.VectorLabelsVisible;
                projectFile.FrequencyValuesVisible = mDocumentProperties.FrequencyValuesVisible;
                projectFile.StrokeThickness = mDocumentProperties.StrokeThickness;
                projectFile.CursorThickness = mDocumentProperties.CursorThickness;
                projectFile.UseBarsForDiscrete = mDocumentProperties.UseBarsForDiscrete;
                projectFile.MoveVisibleCursor = mDocumentProperties.MoveVisibleCursor;
                projectFile.EnableChartVerticalResize = mDocumentProperties.EnableChartVerticalResize;
                projectFile.Mode = mDocumentProperties.Mode;
                // The inverse of the unpacking in LoadProject. Opaque red, for example, packs to
                // 0xFF0000FF.
                projectFile.ThemeColor = mDocumentProperties.ThemeColor.R | (mDocumentProperties.ThemeColor.G << 8) | (mDocumentProperties.ThemeColor.B << 16) | (mDocumentProperties.ThemeColor.A << 24);

                projectFile.Save(filePath);

                if (mDockManager != null)
                {
                    var layoutSerializer = new XmlLayoutSerializer(mDockManager);
                    // Uses the same "<project>.Layout.config" name that LoadProject looks for.
                    layoutSerializer.Serialize(filePath + ".Layout.config");
                }

                isSucceeded = true;
            }

            return isSucceeded;
        }


        /// <summary>
        /// Exports the active document's chart data either as an .xlsx workbook, written through
        /// Excel automation on a worker thread behind a modal progress window, or as a
        /// semicolon-separated CSV file that is then opened in Excel. Returns true once a file was
        /// written and false when no path was chosen.
        /// </summary>
        public bool SaveDataToExcel(Window owner, SolidColorBrush themeColorBrush, string filePath = null, bool saveAs = false)
        {
            bool result = false;
        
            // The order of these entries gives the order of the dialog filters. FilterIndex is
            // matched back to a key by position below.
            Dictionary<string, string> filters = new Dictionary<string, string>
            {
                { EXCEL_FILE_EXTENSION, "Excel files" },
                { CSV_FILE_EXTENSION, "CSV" },
            };
        
            string fileExtension = "";
        
            // Without saveAs, a blank path falls back to the project path with the CSV extension,
            // so the project file itself is never overwritten.
            if (!saveAs && String.IsNullOrWhiteSpace(filePath))
            {
                // When no project has been saved or loaded, mProjectFilePath is null,
                // Path.ChangeExtension returns null, and the dialog below is used instead.
                filePath = Path.ChangeExtension(mProjectFilePath, CSV_FILE_EXTENSION);
            }
        
            if (String.IsNullOrWhiteSpace(filePath))
            {
                var saveFileDlg = new SaveFileDialog
                {
                    Filter = string.Join(
                        "|",
                        filters.Select(x => x.Value + "|*" + x.Key).ToArray()
                    ),
                    AddExtension = true
                };
        
                if (saveFileDlg.ShowDialog() == true)
                {
                    filePath = saveFileDlg.FileName;
                    string fileExtensionExt = System.IO.Path.GetExtension(filePath);
                    // FilterIndex is 1-based, so 1 selects "xlsx" and 2 selects "csv". If the
                    // typed name does not end in that extension, it is added. For example,
                    // "report.txt" saved under the CSV filter becomes "report.txt.csv".
                    fileExtension = filters.Keys.ElementAt(saveFileDlg.FilterIndex - 1);
                    if (!$".{fileExtension}".Equals(fileExtensionExt, StringComparison.InvariantCultureIgnoreCase))
                    {
                        filePath = $"{filePath}.{fileExtension}";
                    }
                }
            }
        
            // A cancelled dialog leaves the path blank and the method returns false.
            if (String.IsNullOrWhiteSpace(filePath))
            {
                return result;
            }
        
            // The path's own extension picks the format, so a path passed in that ends in ".xlsx"
            // is written by Excel and any other by the CSV branch.
            if ($".{EXCEL_FILE_EXTENSION}".Equals(Path.GetExtension(filePath), StringComparison.InvariantCultureIgnoreCase))
            {
                // Progress runs from 0 to 100. The window is shown modally only after the worker
                // is started, and the worker closes it with Hide.
                var tempWindow = new ProgressWindow(owner, themeColorBrush, "Создание файла", 0, 100);
                Task.Run(async () =>
                {
                    // Row 1 holds the headers: column 1 is left empty, column 2 is "T" and each
                    // chart's name goes in column i + 3. Data starts in row 2.
                    var excelApp = new Microsoft.Office.Interop.Excel.Application();
                    excelApp.Workbooks.Add();
                    //// Работаем с первой страницей
                    var workSheet = (Microsoft.Office.Interop.Excel.Worksheet)excelApp.ActiveSheet;
                    workSheet.Rows[1].EntireRow.Font.Bold = true;
                    //// Вывод заголовка
                    workSheet.Cells[1, 2] = "T";
                    //// Вывод данных
                    const int CHART_ROW_SHIFT = 2;
                    const int COLUMN_SHIFT = 3;
                    workSheet.Columns.EntireColumn.ColumnWidth = 10;
                    // The outer loop walks the charts in order. The inner loop fills one column
                    // per chart with its Y values rounded to three decimals.
                    for (int i = 0; i < ActiveDocument.Data.ChartData.Count; i++)
                    {
                        // Copies the loop variable so the dispatched lambda reports this chart's
                        // index and not a later one.
                        int index = i;
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // Reports the share of charts started before this one. With 4 charts,
                            // it shows 0, 25, 50 and 75 and never reaches 100 before the window is
                            // hidden.
                            tempWindow.Progress = (int)((double)index / ActiveDocument.Data.ChartData.Count * 100);
                        });
                        workSheet.Cells[1, i + COLUMN_SHIFT] = ActiveDocument.Data.ChartData[i].ChartName;
                        int j;
                        for (j = 0; j < ActiveDocument.Data.ChartData[i].Points.Length; j++)
                        {
                            // Only the first chart supplies the row number (column 1) and its X
                            // value (column 2). The columns of later charts line up with the first
                            // chart's rows by point index.
                            if (i == 0)
                            {
                                workSheet.Cells[j + CHART_ROW_SHIFT, i + 1] = j + 1;
                                workSheet.Cells[j + CHART_ROW_SHIFT, i + 2] = Math.Round(ActiveDocument.Data.ChartData[i].Points[j].X, 3);
                            }
                            workSheet.Cells[j + CHART_ROW_SHIFT, i + COLUMN_SHIFT] = Math.Round(ActiveDocument.Data.ChartData[i].Points[j].Y, 3);
                        }
                    }
                    // Alerts are off during SaveAs so that an existing file is replaced without a
                    // prompt, and are turned back on afterwards.
                    excelApp.DisplayAlerts = false;
                    workSheet.SaveAs(filePath);
                    excelApp.DisplayAlerts = true;
                    //// Делаем Excel видимым
                    excelApp.Visible = true;
                   
                    //// Освобождаем ресурсы, связанные с объектом Excel
                    Marshal.ReleaseComObject(workSheet);
                    // The workbook is left open and visible for the user. Only the references are
                    // released, not Excel itself.
                    Marshal.ReleaseComObject(excelApp);
                    // Set inside the worker, but read after ShowDialog returns, which happens only
                    // once the worker has hidden the window.
                    result = true;
                    // Hide has to run on the UI thread that owns the window, so it goes through
                    // the dispatcher.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tempWindow.Hide();
                    });
        
        
                }).ContinueWith(t =>
                {
                    // A failure (no Excel, a COM error) also hides the window, so ShowDialog
                    // returns, and the error is shown.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tempWindow.Hide();
                        ErrorMessage(Properties.Resources.DataParserErrorMessage, t.Exception.GetBaseException());
                    });
                }, TaskContinuationOptions.OnlyOnFaulted);
                // Blocks until the worker hides the window after saving or on failure.
                tempWindow.ShowDialog();
        
            }
            else
            {
                Cursor storedCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                
                // Row 0 is the header, ";T;" followed by each chart name and a semicolon. The
                // leading empty field sits over the row-number column.
                List<string> results = new List<string> { "" };
                results[0] = ";T;";
                foreach (ChartData ch in ActiveDocument.Data.ChartData)
                {
                    results[0] = results[0] + ch.ChartName + ";";
                }
                // Builds rows chart by chart. For two charts A and B with points (0,1) and (0,2),
                // it gives ";T;A;B;" and then "1;0.000;1.000;2.000;". Numbers use F3 with the
                // current culture's decimal separator.
                for (int j = 0; j < ActiveDocument.Data.ChartData.Count; j++)
                {
                    for (int i = 0; i < ActiveDocument.Data.ChartData[j].Points.Length; i++)
                    {
                        // Row i + 1 is created the first time any chart reaches point i, so the
                        // row count follows the longest chart.
                        if (results.Count - 1 == i)
                            results.Add("");
                        // As in the Excel branch, only the first chart writes the row number and
                        // the X value.
                        if (j == 0)
                        {
                            results[i + 1] = results[i + 1] + (i + 1) + ";";
                            results[i + 1] = results[i + 1] + ActiveDocument.Data.ChartData[j].Points[i].X.ToString("F3") + ";";
                        }
                        results[i + 1] = results[i + 1] + ActiveDocument.Data.ChartData[j].Points[i].Y.ToString("F3") + ";";
                        
                    }
                }
                // UTF-8 with its byte order mark, as the other CSV writers use, keeps Cyrillic chart
                // names.
                File.WriteAllLines(filePath, results, Encoding.UTF8);
        
                using (Process p = new Process())
                {
                    // Shell execution hands the quoted path to Excel so that paths with spaces
                    // open as one argument. The Process object is disposed right away, without
                    // waiting for Excel.
                    p.StartInfo = new ProcessStartInfo("excel.exe", $"\"{filePath}\"") { UseShellExecute = true };
                    p.Start();
                }
                
                result = true;
                Mouse.OverrideCursor = storedCursor;
        
            }
        
            
            return result;
        }

        /// <summary>
        /// Загружает файл осциллограммы либо проект
        /// </summary>
        /// <param name="filePath">Путь к файлу</param>
        /// <returns>Возвращает признак успешной загрузки файла или проекта</returns>
        public bool LoadFile(string filePath)
        {
            // Chooses by extension, ignoring case: a project file goes to LoadProject, and
            // anything else is parsed as CFG data. A blank or missing path returns false without a
            // message, because LoadDataFiles reports missing files itself.
            bool isSucceeded = false;

            if (!String.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
            {
                string fileExtension = Path.GetExtension(filePath);

                if (PROJECT_FILE_EXTENSION.Equals(fileExtension, StringComparison.InvariantCultureIgnoreCase))
                {
                    // LoadProject leaves read and XML errors to its caller.
                    try
                    {
                        isSucceeded = LoadProject(filePath);
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage(Properties.Resources.CfgParserErrorMessage, ex);
                    }
                }
                else
                {
                    FileDataModel fileData = null;

                    try
                    {
                        // A parse failure shows an error box and leaves fileData null, so the
                        // method returns false and no document is added.
                        fileData = CfgDataReader.LoadFromFile(filePath);
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage(Properties.Resources.CfgParserErrorMessage, ex);
                    }

                    if (fileData != null)
                    {
                        // The handlers are attached before the document is added, so events raised
                        // once it appears in FileViewModels already reach this model.
                        var fileViewModel = new FileViewModel(fileData, ParentWindow, mExtendedMode, mCopySource);
                        fileViewModel.ModelClosed += FileViewModel_ModelClosed;
                        fileViewModel.SignalChanged += FileViewModel_SignalChanged;
                        fileViewModel.SignalEditColor += FileViewModel_SignalEditColor;

                        FileViewModels.Add(fileViewModel);
                        isSucceeded = true;
                    }
                }
            }

            return isSucceeded;
        }

        /// <summary>
        /// Обрабатывает нажатие клавиши на главном окне
        /// </summary>
        /// <param name="key">Клавиша</param>
        /// <returns>Возвращает признак, что клавиша обработана</returns>
        public bool ProcessKey(Key key)
        {
            // Returns false when no document is active, so the window can handle the key itself.
            bool isHandled = false;

            var activeDocument = ActiveDocument;
            if (activeDocument != null)
            {
                // Keys that OxyPlot does not map come out as Unknown and are not passed to the
                // document.
                var oxyKey = key.Convert();
                isHandled = (oxyKey != OxyPlot.OxyKey.Unknown) && activeDocument.ProcessKey(oxyKey);
            }

            return isHandled;
        }
        
        /// <summary>
        /// Обрабатывает движение колёсика мыши
        /// </summary>
        public bool ProcessMouseWheel(MouseWheelEventArgs e, IInputElement relativeTo)
        {
            // Converts the wheel event to OxyPlot coordinates relative to the given element and
            // lets the active document handle it. Returns false when no document is active.
            bool isHandled = false;

            var activeDocument = ActiveDocument;
            if (activeDocument != null)
            {
                var oxyEvent = e.ToMouseWheelEventArgs(relativeTo);
                isHandled = activeDocument.ProcessMouseWheel(oxyEvent);
            }

            return isHandled;
        }

        /// <summary>
        /// Открывает диалоговое окно CalculatedSignal
        /// </summary>
        public void ShowCalculatedSignalDialog()
        {
            // Passes the shared UserFormulaList itself, so formulas the dialog keeps in it are
            // written by the next SaveProject. The dialog is modal, so this returns only after it
            // closes.
            var window = new AddCalculatedSignalDialog(ActiveDocument, UserFormulaList);
            window.ShowDialog();
        }
    }
}
