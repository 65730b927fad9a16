/*
 * Makes a plot model that can be moved from one plot view to another and that forwards mouse wheel
 * input as an event. The interface method AttachPlotView is implemented again here and calls the
 * base class's private implementation, found once by reflection. When the model is already bound
 * to a different view, it detaches with null and then attaches the new view. HandleMouseWheel is
 * the entry point a view calls, and it raises MouseWheel with the model as sender.
 */
using System.Linq;
using System.Reflection;
using OxyPlot;

namespace Oscilloscope.Gui
{
    // Обертка, позволяющая подключать модель к другому представлению.
    public class SafePlotModel : PlotModel, IPlotModel
    {
        private static readonly System.Type BaseType = typeof (PlotModel);
        /// <summary>
        /// Picks the private, sealed instance method declared on PlotModel whose name ends with
        /// "AttachPlotView", which is the form its explicit IPlotModel implementation takes.
        /// </summary>
        private static readonly MethodInfo
            BaseAttachMethod =
                BaseType
                    .GetMethods(BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(methodInfo => methodInfo.IsFinal && methodInfo.IsPrivate)
                    .Where(methodInfo => methodInfo.Name.EndsWith("AttachPlotView"))
                    .FirstOrDefault();

        /// <summary>
        /// Listing IPlotModel again on this class sends interface calls to this method instead of
        /// the base implementation.
        /// </summary>
        void IPlotModel.AttachPlotView(IPlotView plotView)
        {
            // Passing null first clears the current view in the base, so the new view is attached
            // to a model that has no view.
            if (plotView != null && PlotView != null && !Equals(plotView, PlotView))
            {
                BaseAttachMethod.Invoke(this, new object[] { null });
                BaseAttachMethod.Invoke(this, new object[] { plotView });
                return;
            }
            // Covers a first attach, a detach with null and attaching the view already held.
            BaseAttachMethod.Invoke(this, new[] { plotView });
        }

        /// <summary>
        /// Колесо мыши над моделью; вызывается представлением через HandleMouseWheel.
        /// </summary>
        public event System.EventHandler<OxyMouseWheelEventArgs> MouseWheel;

        public void HandleMouseWheel(object sender, OxyMouseWheelEventArgs e)
        {
            // The model is passed as sender whatever sender the view supplied, and nothing happens
            // when there are no subscribers.
            MouseWheel?.Invoke(this, e);
        }
    }
}
