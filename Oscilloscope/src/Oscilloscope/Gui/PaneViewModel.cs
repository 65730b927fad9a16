using System.Windows.Media;

namespace Oscilloscope.Gui
{
	/// <summary>
	/// A document or tool pane of the dock: its title, layout id and icon.
	/// </summary>
	public class PaneViewModel : ViewModelBase
	{
		private string mTitle;
		private string mContentId;
		private ImageSource mIconSource;

		public string Title
		{
			get => mTitle;
			set => Set(ref mTitle, value);
		}

		public string ContentId
		{
			get => mContentId;
			set => Set(ref mContentId, value);
		}

		public ImageSource IconSource
		{
			get => mIconSource;
			protected set => Set(ref mIconSource, value);
		}
	}
}
