/*
 * Ties a checkable, stay-open menu item, labelled with the chart's channel name, to its
 * DisplayOnDiscreteChart flag. Naming that property lets the base class refresh the tick when the
 * flag changes elsewhere. With no chart, the item reads unchecked.
 */
namespace Oscilloscope.Gui
{
    /// <summary>
    /// Пункт списка дискретных сигналов векторной диаграммы.
    /// </summary>
    public class DiscreteMenuItemModel : ContextMenuItemModel
    {
        public DiscreteMenuItemModel(ChartViewModel chartView) : base(chartView, null, isCheckable: true, staysOpenOnClick: true)
        {
        }

        protected override bool GetIsChecked()
        {
            return ChartView?.DisplayOnDiscreteChart ?? false;
        }

        protected override void SetIsChecked(bool val)
        {
            if (ChartView != null)
            {
                ChartView.DisplayOnDiscreteChart = val;
            }
        }

        protected override string GetIsCheckedPropertyName()
        {
            return nameof(ChartView.DisplayOnDiscreteChart);
        }
    }
}
