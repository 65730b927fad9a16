/*
 * Keeps one vertical cursor line per chart and a shared X snapped to the samples of the first
 * chart. CreateCursor must run before SetX has lines to move. SetX and mouse release snap X and
 * raise CursorXPropertyChanged. Dragging instead raises the raw position with IsMoving set and
 * leaves X unchanged, so listeners move the lines, for example through MoveCursor. Grab and
 * release raise CursorLineSelected, which SelectCursor can answer by highlighting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using Oscilloscope.Common;

namespace Oscilloscope.Gui.Cursors
{
    /// <summary>
    /// Курсор (визир): вертикальная линия на каждом графике документа. Линию можно перетаскивать
    /// мышью; после отпускания курсор встаёт на ближайший отсчёт первого графика.
    /// </summary>
    public class PlotCursor
    {
        /// <summary>
        /// Lines this cursor created. MoveCursor and SelectCursor touch only annotations in this
        /// list, so other annotations on the same plot stay as they are.
        /// </summary>
        private readonly List<LineAnnotation> mLines = new List<LineAnnotation>();
        /// <summary>
        /// Chart whose samples X snaps to: the first chart of the latest list passed in.
        /// </summary>
        private ChartViewModel mChartZero;

        /// <summary>
        /// X-координата курсора; NaN, пока курсор не установлен.
        /// </summary>
        public double X { get; private set; } = double.NaN;

        /// <summary>
        /// Индекс ближайшего отсчёта; меньше 0, пока курсор не установлен.
        /// </summary>
        public int ClosestPointIndex { get; private set; } = -1;

        public bool IsVisible => !double.IsNaN(X);

        public double CursorThickness { get; set; } = 1;

        public event EventHandler<CursorXPropertyChangedEventArgs> CursorXPropertyChanged;
        public event EventHandler<CursorLineSelectedEventArgs> CursorLineSelected;

        /// <summary>
        /// Убрать курсор со всех графиков.
        /// </summary>
        public void ResetCursor()
        {
            RemoveLines();
            X = double.NaN;
            ClosestPointIndex = -1;
        }

        /// <summary>
        /// Создать линии курсора на графиках (прежние линии убираются).
        /// </summary>
        public void CreateCursor(ChartViewModel[] charts, OxyColor color, bool isSecondCursor = false)
        {
            // Old lines go first, so a rebuild leaves no duplicate lines on the plots.
            RemoveLines();
            mChartZero = charts.FirstOrDefault();
            foreach (var chart in charts)
            {
                // A cursor not yet placed draws its line at 0 while X stays NaN, so IsVisible
                // stays false until X is set.
                var line = new LineAnnotation
                {
                    Type = LineAnnotationType.Vertical,
                    Color = color,
                    StrokeThickness = CursorThickness,
                    LineStyle = isSecondCursor ? LineStyle.Dash : LineStyle.Solid,
                    X = double.IsNaN(X) ? 0 : X
                };
                line.MouseDown += Line_MouseDown;
                line.MouseMove += Line_MouseMove;
                line.MouseUp += Line_MouseUp;
                mLines.Add(line);
                chart.Model.Annotations.Add(line);
            }
        }

        /// <summary>
        /// Установить курсор на отсчёт, ближайший к x.
        /// </summary>
        public void SetX(double x, ChartViewModel[] charts, bool notify = true)
        {
            // The reference chart is replaced on every call, so snapping follows the first chart
            // of the latest list.
            mChartZero = charts.FirstOrDefault();
            SetClosest(x);
            foreach (var line in mLines)
            {
                // Every line gets the snapped X rather than the raw x; InvalidatePlot(false)
                // redraws without updating data.
                line.X = X;
                line.PlotModel?.InvalidatePlot(false);
            }
            if (notify)
            {
                CursorXPropertyChanged?.Invoke(this, new CursorXPropertyChangedEventArgs { NewValue = X });
            }
        }

        /// <summary>
        /// Передвинуть линию курсора на одном графике.
        /// </summary>
        public void MoveCursor(PlotModel model, double x)
        {
            if (model == null)
            {
                return;
            }
            // Only this cursor's lines on that plot move. X and ClosestPointIndex keep their
            // values, so a drag preview doesn't change the snapped position.
            foreach (var line in model.Annotations.OfType<LineAnnotation>().Where(mLines.Contains))
            {
                line.X = x;
            }
            model.InvalidatePlot(false);
        }

        /// <summary>
        /// Выделить (утолщить) линию курсора на одном графике.
        /// </summary>
        public void SelectCursor(PlotModel model, bool isSelected)
        {
            if (model == null)
            {
                return;
            }
            foreach (var line in model.Annotations.OfType<LineAnnotation>().Where(mLines.Contains))
            {
                // Selected lines are drawn at twice the thickness, for example 2 for the default
                // of 1.
                line.StrokeThickness = isSelected ? CursorThickness * 2 : CursorThickness;
            }
            model.InvalidatePlot(false);
        }

        /// <summary>
        /// X ближайшего к x отсчёта графика, если snap; иначе x.
        /// </summary>
        public static double CorrectX(ChartViewModel chart, double x, bool snap)
        {
            var points = chart?.ChartOne?.Points;
            // Without snap, a chart or samples, x comes back as given.
            if (!snap || points == null || points.Length == 0)
            {
                return x;
            }
            return points[OscMath.GetClosestPointIndex(points, x)].X;
        }

        private void SetClosest(double x)
        {
            var points = mChartZero?.ChartOne?.Points;
            ClosestPointIndex = OscMath.GetClosestPointIndex(points, x);
            // A negative index leaves X at the raw x.
            X = ClosestPointIndex >= 0 ? points[ClosestPointIndex].X : x;
        }

        private void RemoveLines()
        {
            foreach (var line in mLines)
            {
                // Lines no longer on a plot are skipped, and the list is emptied either way.
                line.PlotModel?.Annotations.Remove(line);
            }
            mLines.Clear();
        }

        private void Line_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
            // Only a plain left press grabs the line; other buttons and Alt presses pass on to the
            // plot.
            if (e.ChangedButton != OxyMouseButton.Left || e.IsAltDown)
            {
                return;
            }
            // Handling the press makes OxyPlot send the following moves and the release to this
            // line.
            e.Handled = true;
            CursorLineSelected?.Invoke(this, new CursorLineSelectedEventArgs { IsSelected = true });
        }

        private void Line_MouseMove(object sender, OxyMouseEventArgs e)
        {
            // The screen position becomes a data X on the line's own axes. Listeners get this raw
            // value with IsMoving, and X is left alone.
            var x = ((LineAnnotation)sender).InverseTransform(e.Position).X;
            e.Handled = true;
            CursorXPropertyChanged?.Invoke(this, new CursorXPropertyChangedEventArgs { NewValue = x, IsMoving = true });
        }

        private void Line_MouseUp(object sender, OxyMouseEventArgs e)
        {
            // On release X snaps through the reference chart. The deselect event fires before the
            // final position is raised.
            SetClosest(((LineAnnotation)sender).InverseTransform(e.Position).X);
            e.Handled = true;
            CursorLineSelected?.Invoke(this, new CursorLineSelectedEventArgs { IsSelected = false });
            CursorXPropertyChanged?.Invoke(this, new CursorXPropertyChangedEventArgs { NewValue = X });
        }
    }
}
