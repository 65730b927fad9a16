using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Oscilloscope.Gui
{
	public class ViewModelBase : INotifyPropertyChanged
	{
		protected void RaisePropertyChanged(string propertyName)
		{
			// With no subscribers the event is null and nothing is raised.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
