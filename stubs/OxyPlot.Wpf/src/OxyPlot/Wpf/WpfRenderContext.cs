// Stands in for the renderer of OxyPlot.Wpf (not served): lines, polygons and text on a WPF DrawingContext.
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
	internal class WpfRenderContext : RenderContextBase
	{
		private readonly DrawingContext mDc;
		private int mClipCount;

		public WpfRenderContext(DrawingContext dc)
		{
			mDc = dc;
			RendersToScreen = true;
		}

		/// <summary>
		/// lineJoin and aliased are ignored in this stub; OxyPlot's WPF renderer applies them to
		/// the pen and the edge mode.
		/// </summary>
		public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
		{
			DrawFigure(points, false, OxyColors.Undefined, stroke, thickness, dashArray);
		}

		public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
		{
			DrawFigure(points, true, fill, stroke, thickness, dashArray);
		}

		/// <summary>
		/// maxSize is ignored, so text is not limited to it as in OxyPlot.
		/// </summary>
		public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate,
			HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
		{
			if (string.IsNullOrEmpty(text) || fill.IsInvisible()) return;
			var ft = Format(text, fontFamily, fontSize, fontWeight);
			ft.SetForegroundBrush(new SolidColorBrush(fill.ToColor()));
			double dx = halign == HorizontalAlignment.Center ? -ft.Width / 2 : halign == HorizontalAlignment.Right ? -ft.Width : 0;
			double dy = valign == VerticalAlignment.Middle ? -ft.Height / 2 : valign == VerticalAlignment.Bottom ? -ft.Height : 0;
			mDc.PushTransform(new RotateTransform(rotate, p.X, p.Y));
			mDc.DrawText(ft, new Point(p.X + dx, p.Y + dy));
			mDc.Pop();
		}

		public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
		{
			if (string.IsNullOrEmpty(text)) return OxySize.Empty;
			var ft = Format(text, fontFamily, fontSize, fontWeight);
			return new OxySize(ft.Width, ft.Height);
		}

		public override bool SetClip(OxyRect rect)
		{
			mDc.PushClip(new RectangleGeometry(new Rect(rect.Left, rect.Top, rect.Width, rect.Height)));
			mClipCount++;
			return true;
		}

		public override void ResetClip()
		{
			for (; mClipCount > 0; mClipCount--) mDc.Pop();
		}

		private void DrawFigure(IList<ScreenPoint> points, bool closed, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray)
		{
			if (points.Count < 2) return;
			var geometry = new StreamGeometry();
			using (var ctx = geometry.Open())
			{
				ctx.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
				for (int i = 1; i < points.Count; i++)
					ctx.LineTo(new Point(points[i].X, points[i].Y), true, false);
			}
			Pen pen = null;
			if (stroke.IsVisible() && thickness > 0)
			{
				pen = new Pen(new SolidColorBrush(stroke.ToColor()), thickness);
				if (dashArray != null) pen.DashStyle = new DashStyle(dashArray, 0);
			}
			mDc.DrawGeometry(fill.IsVisible() ? new SolidColorBrush(fill.ToColor()) : null, pen, geometry);
		}

		private static FormattedText Format(string text, string fontFamily, double fontSize, double fontWeight) =>
			new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
				new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, FontWeight.FromOpenTypeWeight((int)fontWeight), FontStretches.Normal),
				fontSize, Brushes.Black, 1.0);
	}
}
