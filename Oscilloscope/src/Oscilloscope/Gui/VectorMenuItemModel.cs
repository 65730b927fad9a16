/*
 * A checkable context-menu item that reads and toggles whether its chart is shown on the vector
 * chart. Setting the value changes DisplayOnVectorChart while the parent file view model's
 * DontProcessSelectedCharts flag holds the constructor's choice, then puts the flag back to false.
 */
namespace Oscilloscope.Gui
{
    public class VectorMenuItemModel : ContextMenuItemModel
    {
        private readonly bool mDontProcessSelectedCharts = false;

        public VectorMenuItemModel(ChartViewModel chartView, bool dontProcessSelectedCharts = false, string header = null,
            bool staysOpenOnClick = true) : base(chartView, header, isCheckable: true, staysOpenOnClick: staysOpenOnClick)
        {
            mDontProcessSelectedCharts = dontProcessSelectedCharts;
        }

        protected override bool GetIsChecked()
        {
            // With no chart attached, the item reads as unchecked.
            return ChartView?.DisplayOnVectorChart ?? false;
        }

        protected override void SetIsChecked(bool val)
        {
            if (ChartView != null)
            {
                // We do not want to set this property for all other charts, if we process more than one chart at the moment
                ChartView.ParentFileViewModel.DontProcessSelectedCharts = mDontProcessSelectedCharts;
                ChartView.DisplayOnVectorChart = val;
                // Resetting here limits the flag to this single assignment.
                ChartView.ParentFileViewModel.DontProcessSelectedCharts = false;
            }
        }

        protected override string GetIsCheckedPropertyName()
        {
            return nameof(ChartView.DisplayOnVectorChart);
        }
    }
}
