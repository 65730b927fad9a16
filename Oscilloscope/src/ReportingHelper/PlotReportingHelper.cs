using System;
using System.IO;
using System.Runtime.CompilerServices;
using OxyPlot;
using OxyPlot.Wpf;

namespace ReportingHelper
{
	public static class PlotReportingHelper
	{
		/// <summary>
		/// The Word report writer of the data library renders its plots through this method.
		/// </summary>
		[ModuleInitializer]
		internal static void Initialize()
		{
			WordDocumentReporter.PlotToPng = PlotToPng;
		}

		/// <summary>
		/// Renders the plot on a white background to a temporary PNG file and returns its path; the
		/// caller deletes the file.
		/// </summary>
		public static string PlotToPng(PlotModel model, int width, int height)
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
			PngExporter.Export(model, path, width, height, OxyColors.White);
			// A model shown in a view is laid out again at the view's size, so its mouse mapping
			// is not left at the picture's.
			model.InvalidatePlot(false);
			return path;
		}
	}
}
