/*
 * Holds a pane's title and a visibility flag that starts true and raises a change notification
 * only when it actually changes.
 */
namespace Oscilloscope.Gui
{
    public class ToolViewModel : PaneViewModel
    {
        private bool _isVisible = true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="title"></param>
        public ToolViewModel(string title)
        {
            // ContentId is set to the same string as Title.
            Title = ContentId = title;
        }

        /// <summary>
        /// Checks if chart is currently visible
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Setting the same value again raises no IsVisible notification.
                if (_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }
    }
}
