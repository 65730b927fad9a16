using System;
using Oscilloscope.Data;

namespace Oscilloscope.Gui
{
    /// <summary>
    /// The explicit values keep each member's number fixed if members are reordered or the value is
    /// stored as an integer.
    /// </summary>
    public enum SignalChangeType
    {
        Changed = 0,
        Added = 1,
        Removed = 2,
        /// <summary>
        /// The values at the cursor changed (a cursor moved): readouts and tool panes are redrawn.
        /// </summary>
        SignalConverted = 3
    }

    public class SignalChangedEventArgs : EventArgs
    {
        public SignalChangedEventArgs(SignalChangeType changeType, ChartViewModel chart = null, string propertyName = null)
        {
            ChangeType = changeType;
            Chart = chart;
            PropertyName = propertyName;
        }

        public SignalChangeType ChangeType { get; }
        public ChartViewModel Chart { get; }
        public string PropertyName { get; }
    }
}
