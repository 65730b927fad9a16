using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Oscilloscope.Gui.Reports;
using Oscilloscope.Gui.ZoneParameters;
using OxyPlot.Wpf;
using SelbeNex.Controls;
using SelbeNex.Helpers;
using SelbeNex.ViewModels;
using SelbeNex.Windows;

namespace Oscilloscope.Gui
{
	/// <summary>
	/// The main window: the open records as documents, the tool panes and a menu entry for each job.
	/// </summary>
	public partial class MainWindow : Window
	{
		private readonly MainWindowModel mModel;
		private readonly ApplicationTextViewModel mAppText = new ApplicationTextViewModel();

		public MainWindow()
		{
			InitializeComponent();
			mModel = new MainWindowModel(this, dockingManager);
			DataContext = mModel;
		}

		/// <summary>
		/// Opens the record or project at the path as well.
		/// </summary>
		public MainWindow(string path) : this()
		{
			mModel.LoadDataFiles(new[] { path });
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			var app = Singleton.Instance;
			if (!app.IsCheckUpdate) return;
			var notifier = new UpdateNotifier(app.IsProVersion ? UpdateTarget.SelbeNexPro : UpdateTarget.SelbeNex, app.AppVersion, app.Settings.UpdateFolder);
			notifier.UpdateStatus += (s, args) =>
			{
				if (args is UpdateAvailableEventArgs update)
					notificationArea.Show(new NotificationAppUpdate(mAppText, update.Version.ToInstallerVersion(), update.InstallerPath));
			};
			notifier.CheckUpdate();
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Keys stay with an open menu.
			if (!(Keyboard.FocusedElement is MenuItem))
				e.Handled = mModel.ProcessKey(e.Key);
		}

		private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			e.Handled = mModel.ProcessMouseWheel(e, this);
		}

		/// <summary>
		/// The wheel over a tool pane goes to its model (the vector diagram zooms).
		/// </summary>
		private void ToolPlot_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			var view = (PlotView)sender;
			if (view.Model is SafePlotModel model)
			{
				var args = e.ToMouseWheelEventArgs(view);
				model.HandleMouseWheel(view, args);
				e.Handled = args.Handled;
			}
		}

		/// <summary>
		/// The vector diagram keeps its axes to the plot's height-to-width ratio.
		/// </summary>
		private void ToolPlot_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			((ToolChartViewModel)((FrameworkElement)sender).DataContext).SetRatio();
		}

		private void ToolPane_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			((ToolChartViewModel)((FrameworkElement)sender).DataContext).GridHeight = e.NewSize.Height;
		}

		private void Viewport_Loaded(object sender, RoutedEventArgs e)
		{
			var viewport = (FrameworkElement)sender;
			((FileViewModel)viewport.DataContext).mViewport = viewport;
		}

		/// <summary>
		/// The tabs share one document view, so the viewport passes to each document shown in it.
		/// </summary>
		private void Viewport_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue is FileViewModel document)
				document.mViewport = (FrameworkElement)sender;
		}

		private void TextPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			((ChartViewModel)((FrameworkElement)sender).DataContext).ParentFileViewModel.SetTextPanelMaxWidth(e.NewSize.Width);
		}

		/// <summary>
		/// A click selects the strip alone; with Ctrl it adds the strip to the selection or takes it out.
		/// </summary>
		private void TextPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var chart = (ChartViewModel)((FrameworkElement)sender).DataContext;
			chart.ParentFileViewModel.SelectChart(chart, (Keyboard.Modifiers & ModifierKeys.Control) == 0);
		}

		/// <summary>
		/// Runs the job on the active document, if there is one.
		/// </summary>
		private void WithDocument(Action<FileViewModel> job)
		{
			if (mModel.ActiveDocument != null)
				job(mModel.ActiveDocument);
		}

		private void ShowDialog(Window window, object dataContext)
		{
			window.DataContext = dataContext;
			window.Owner = this;
			window.ShowDialog();
		}

		private void Open_Click(object sender, RoutedEventArgs e) => mModel.OpenFile();

		private void SaveProject_Click(object sender, RoutedEventArgs e) => mModel.SaveProject();

		private void SaveProjectAs_Click(object sender, RoutedEventArgs e) => mModel.SaveProject(null, true);

		private void ExportData_Click(object sender, RoutedEventArgs e) =>
			WithDocument(d => ChartReporter.ExportCharts(this, null, d.Data.ChartData));

		private void ExportCharts_Click(object sender, RoutedEventArgs e) => WithDocument(d => d.ExportCharts());

		private void CloseDocument_Click(object sender, RoutedEventArgs e) => WithDocument(d => d.CloseCommand.Execute(null));

		private void DocumentProperties_Click(object sender, RoutedEventArgs e)
		{
			mModel.InitializeProperties();
			ShowDialog(new DocumentPropertiesWindow(), mModel.DocumentProperties);
			mModel.ApplyProperties();
		}

		private void YValueType_Click(object sender, RoutedEventArgs e) =>
			mModel.YValueType = int.Parse((string)((MenuItem)sender).Tag, CultureInfo.InvariantCulture);

		private void ToggleA1_Click(object sender, RoutedEventArgs e) => mModel.ToggleA1ValueVisible();

		private void ToggleRms_Click(object sender, RoutedEventArgs e) => mModel.ToggleRmsValueVisible();

		private void ResetXAxis_Click(object sender, RoutedEventArgs e) => WithDocument(d => d.ResetOscillogramXAxis());

		private void AddCalculatedSignal_Click(object sender, RoutedEventArgs e) => WithDocument(d => mModel.ShowCalculatedSignalDialog());

		private void AddCombinedSignal_Click(object sender, RoutedEventArgs e) => WithDocument(d => d.AddCombinedSignal());

		private void ReportFabt_Click(object sender, RoutedEventArgs e) => WithDocument(d => new FABTReport().ReportFABT(mAppText, d));

		private void AnalyzeStart_Click(object sender, RoutedEventArgs e) => WithDocument(d => d.AnalyzeOne());

		private void AnalyzePhi_Click(object sender, RoutedEventArgs e) => WithDocument(d => d.AnalyzePhi());

		/// <summary>
		/// The secondary setpoint is the primary over the ratio of the record's first current channel.
		/// </summary>
		private void PdrZone_Click(object sender, RoutedEventArgs e) => WithDocument(d => ShowDialog(new PDRZoneWindow(),
			new PDRZoneViewModel(d, d.ChartViews.FirstOrDefault(c => c.ChartOne.UnitType == Oscilloscope.Common.UnitType.Current)?.TransformationRatio ?? 1.0)));

		private void AngleZone_Click(object sender, RoutedEventArgs e) => WithDocument(d => ShowDialog(new AngleZoneWindow(), new AngleZoneViewModel(d)));

		private void Pr21Zone_Click(object sender, RoutedEventArgs e) => WithDocument(d => ShowDialog(new PR21_Window(), new PR21_ViewModel(d)));

		private void About_Click(object sender, RoutedEventArgs e)
		{
			var window = new AboutWindow();
			ShowDialog(window, new AboutWindowViewModel(window, mAppText));
		}
	}

	/// <summary>
	/// The first value less the second: the last left edge of the time scroll bar is the end less the shown length.
	/// </summary>
	public class DifferenceConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
			values[0] is double a && values[1] is double b ? a - b : DependencyProperty.UnsetValue;

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
			throw new NotSupportedException();
	}
}
