// Stands in for OxyPlot.Wpf.PngExporter (not served): renders a PlotModel to a PNG file.
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
	public class PngExporter
	{
		public static void Export(IPlotModel model, string fileName, int width, int height, OxyColor background)
		{
			var visual = new DrawingVisual();
			using (var dc = visual.RenderOpen())
			{
				if (background.IsVisible())
					dc.DrawRectangle(new SolidColorBrush(background.ToColor()), null, new Rect(0, 0, width, height));
				model.Update(true);
				model.Render(new WpfRenderContext(dc), width, height);
			}
			// The resolution is fixed at 96 dpi, whereas OxyPlot's exporter takes a resolution.
			var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(visual);
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			using (var stream = File.Create(fileName))
				encoder.Save(stream);
		}
	}
}
