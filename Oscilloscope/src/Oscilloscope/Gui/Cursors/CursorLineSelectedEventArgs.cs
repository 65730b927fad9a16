/*
 * PlotCursor raises it with true on grab, false on release.
 */
using System;

namespace Oscilloscope.Gui.Cursors
{
    public sealed class CursorLineSelectedEventArgs : EventArgs
    {
        public bool IsSelected;
    }
}
