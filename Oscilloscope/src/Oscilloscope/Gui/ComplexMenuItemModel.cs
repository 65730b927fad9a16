/*
 * Ties a checkable, stay-open menu item to a chart's DisplayOnComplexChart flag, and naming that
 * property lets the base class refresh the tick. While the flag is written, the document's
 * DontProcessSelectedCharts holds this item's choice. It is set back to false right after, so only
 * this change sees it.
 */
namespace Oscilloscope.Gui
{
    /// <summary>
    /// Пункт "Показывать на годографе".
    /// </summary>
    public class ComplexMenuItemModel : ContextMenuItemModel
    {
        private readonly bool mDontProcessSelectedCharts;

        public ComplexMenuItemModel(ChartViewModel chartView, bool dontProcessSelectedCharts = false, string header = null,
            bool staysOpenOnClick = true) : base(chartView, header, isCheckable: true, staysOpenOnClick: staysOpenOnClick)
        {
            mDontProcessSelectedCharts = dontProcessSelectedCharts;
        }

        protected override bool GetIsChecked()
        {
            return ChartView?.DisplayOnComplexChart ?? false;
        }

        protected override void SetIsChecked(bool val)
        {
            if (ChartView != null)
            {
                ChartView.ParentFileViewModel.DontProcessSelectedCharts = mDontProcessSelectedCharts;
                ChartView.DisplayOnComplexChart = val;
                ChartView.ParentFileViewModel.DontProcessSelectedCharts = false;
            }
        }

        protected override string GetIsCheckedPropertyName()
        {
            return nameof(ChartView.DisplayOnComplexChart);
        }
    }
}
