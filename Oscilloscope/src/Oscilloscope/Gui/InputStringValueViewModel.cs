namespace Oscilloscope.Gui
{
	/// <summary>
	/// ViewModel для указания имени/значения пользовательской команды
	/// </summary>
	public class InputStringValueViewModel : ViewModelBase
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="windowText"></param>
		/// <param name="labelText"></param>
		/// <param name="valueText"></param>
		public InputStringValueViewModel(string windowText, string labelText = null, string valueText = null)
		{
			// Fields are set directly, so construction raises no change notifications. The label
			// and value may be null.
			this.mWindowText = windowText;
			this.mLabelText = labelText;
			this.mValue = valueText;
		}

		private string mWindowText;
		/// <summary>
		/// Заголовок окна
		/// </summary>
		public string WindowText
		{
			get
			{
				return this.mWindowText;
			}
			set
			{
				// Notifies only on a real change. String != compares by value, so an equal new
				// string raises nothing.
				if (this.mWindowText != value)
				{
					this.mWindowText = value;
					RaisePropertyChanged("WindowText");
				}
			}
		}

		private string mLabelText;
		/// <summary>
		/// Надпись над полем ввода
		/// </summary>
		public string LabelText
		{
			get
			{
				return this.mLabelText;
			}
			set
			{
				if (this.mLabelText != value)
				{
					this.mLabelText = value;
					RaisePropertyChanged("LabelText");
				}
			}
		}

		private string mValue;
		/// <summary>
		/// Собственно значение
		/// </summary>
		public string Value
		{
			get
			{
				return this.mValue;
			}
			set
			{
				if (this.mValue != value)
				{
					this.mValue = value;
					RaisePropertyChanged("Value");
				}
			}
		}
	}
}
