/*
 * Event data holding a new value, NaN until set, and a moving flag.
 */
using System;

namespace Oscilloscope.Gui.Cursors
{
    public sealed class CursorXPropertyChangedEventArgs : EventArgs
    {
        public double NewValue = Double.NaN;
        public bool IsMoving = false;
    }
}
