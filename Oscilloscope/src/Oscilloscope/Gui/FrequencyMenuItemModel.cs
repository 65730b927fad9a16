namespace Oscilloscope.Gui
{
	/// <summary>
	/// Класс для пункта контекстного меню "Добавить в хармоническую диаграмму"
	/// </summary>
	public class FrequencyMenuItemModel : ContextMenuItemModel
	{
		/// <summary>
		/// Applied to the parent file view model only while DisplayOnFrequencyChart is being set.
		/// The channel menu passes true.
		/// </summary>
		private readonly bool mDontProcessSelectedCharts = false;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="chartView"></param>
		/// <param name="dontProcessSelectedCharts"></param>
		/// <param name="header"></param>
		/// <param name="staysOpenOnClick"></param>
		public FrequencyMenuItemModel(ChartViewModel chartView, bool dontProcessSelectedCharts = false, string header = null, bool staysOpenOnClick = true)
			: base(chartView, header, true, staysOpenOnClick)
		{
			this.mDontProcessSelectedCharts = dontProcessSelectedCharts;
		}

		/// <summary>
		/// Получить флаг о том, что элемент контекстного меню отмечен
		/// </summary>
		/// <returns></returns>
		protected override bool GetIsChecked()
		{
			// Shown unchecked when there is no chart view.
			return this.ChartView?.DisplayOnFrequencyChart ?? false;
		}

		/// <summary>
		/// Установить флаг о том, что элемент контекстного меню отмечен
		/// </summary>
		/// <param name="val"></param>
		protected override void SetIsChecked(bool val)
		{
			if (this.ChartView != null)
			{
				// The flag holds only around this one assignment and is reset to false right
				// after. An exception from the setter would leave it set.
				this.ChartView.ParentFileViewModel.DontProcessSelectedCharts = this.mDontProcessSelectedCharts;
				this.ChartView.DisplayOnFrequencyChart = val;
				this.ChartView.ParentFileViewModel.DontProcessSelectedCharts = false;
			}
		}

		/// <summary>
		/// Получить имя свойства ChartView, соответствующего определяющему свойству IsChecked
		/// </summary>
		/// <returns></returns>
		protected override string GetIsCheckedPropertyName()
		{
			// Must name the same property that GetIsChecked and SetIsChecked use.
			return "DisplayOnFrequencyChart";
		}
	}
}
