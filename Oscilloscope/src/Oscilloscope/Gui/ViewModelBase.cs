using System.Collections.Generic;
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

		/// <summary>
		/// Assigns and raises the change only when the value differs; returns whether it did.
		/// </summary>
		protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return false;
			field = value;
			RaisePropertyChanged(propertyName);
			return true;
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
