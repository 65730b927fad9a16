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
        Removed = 2
    }

}
