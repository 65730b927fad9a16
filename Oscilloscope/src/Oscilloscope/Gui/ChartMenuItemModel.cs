/*
 * Ties a checkable menu item to ChartViewModel.IsVisible. Naming that property lets the base class
 * refresh the tick when visibility changes elsewhere. Without a chart the item reads unchecked and
 * ignores clicks.
 */
namespace Oscilloscope.Gui
{
    /// <summary>
    /// Пункт "Показывать": флажок отражает видимость графика.
    /// </summary>
    public class ChartMenuItemModel : ContextMenuItemModel
    {
        public ChartMenuItemModel(ChartViewModel chartView, string header) : base(chartView, header, isCheckable: true)
        {
        }

        protected override bool GetIsChecked()
        {
            return ChartView?.IsVisible ?? false;
        }

        protected override void SetIsChecked(bool val)
        {
            if (ChartView != null)
            {
                ChartView.IsVisible = val;
            }
        }

        protected override string GetIsCheckedPropertyName()
        {
            return nameof(ChartView.IsVisible);
        }
    }
}
