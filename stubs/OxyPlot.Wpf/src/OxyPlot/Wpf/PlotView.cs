// Stands in for OxyPlot.Wpf.PlotView (not served): draws a PlotModel with a small WPF renderer and hands it the mouse.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
	public class PlotView : FrameworkElement, IPlotView
	{
		public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView),
			new PropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged((PlotModel)e.OldValue)));

		private OxyRect? mZoomRectangle;

		public PlotModel Model
		{
			get => (PlotModel)GetValue(ModelProperty);
			set => SetValue(ModelProperty, value);
		}

		public PlotModel ActualModel => Model;
		Model IView.ActualModel => Model;
		/// <summary>
		/// Gives null, while OxyPlot's PlotView falls back to a default PlotController when none is
		/// set; the mouse handlers below therefore pass input straight to the model.
		/// </summary>
		public IController ActualController => null;
		public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

		private void OnModelChanged(PlotModel oldModel)
		{
			if (oldModel != null && ReferenceEquals(oldModel.PlotView, this))
				((IPlotModel)oldModel).AttachPlotView(null);
			if (Model != null)
				((IPlotModel)Model).AttachPlotView(this);
			InvalidatePlot(true);
		}

		public void InvalidatePlot(bool updateData = true)
		{
			if (!CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() => InvalidatePlot(updateData)));
				return;
			}
			if (Model == null) return;
			((IPlotModel)Model).Update(updateData);
			InvalidateVisual();
		}

		protected override void OnRender(DrawingContext dc)
		{
			// Transparent ground, as the real view has, so the whole area takes the mouse and the context menu.
			dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
			if (Model == null || ActualWidth <= 0 || ActualHeight <= 0) return;
			((IPlotModel)Model).Render(new WpfRenderContext(dc), ActualWidth, ActualHeight);
			if (mZoomRectangle.HasValue)
			{
				var r = mZoomRectangle.Value;
				dc.DrawRectangle(null, new Pen(Brushes.Gray, 1), new Rect(r.Left, r.Top, r.Width, r.Height));
			}
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Handled || Model == null) return;
			var args = e.ToMouseDownEventArgs(this);
			// The model's MouseDown handlers take the model as the sender.
			Model.HandleMouseDown(Model, args);
			if (args.Handled) CaptureMouse();
			e.Handled = args.Handled;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Handled || Model == null) return;
			var args = e.ToMouseEventArgs(this);
			Model.HandleMouseMove(this, args);
			e.Handled = args.Handled;
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			ReleaseMouseCapture();
			if (e.Handled || Model == null) return;
			var args = e.ToMouseEventArgs(this);
			Model.HandleMouseUp(this, args);
			e.Handled = args.Handled;
		}

		/// <summary>
		/// Every non-default cursor type becomes SizeAll, where OxyPlot picks its own cursor for
		/// panning and for each kind of zoom.
		/// </summary>
		public void SetCursorType(CursorType cursorType) => Cursor = cursorType == CursorType.Default ? null : Cursors.SizeAll;
		public void ShowZoomRectangle(OxyRect rectangle) { mZoomRectangle = rectangle; InvalidateVisual(); }
		public void HideZoomRectangle() { mZoomRectangle = null; InvalidateVisual(); }
		/// <summary>
		/// Shows only the tracker text as a tooltip, not OxyPlot's tracker control.
		/// </summary>
		public void ShowTracker(TrackerHitResult trackerHitResult) => ToolTip = trackerHitResult?.Text;
		public void HideTracker() => ToolTip = null;
		public void SetClipboardText(string text) => Clipboard.SetText(text);
	}
}
