/*
 * Pairs a display name with an integer value and an optional group number for list items; ToString
 * returns Name, so lists show the name.
 */
namespace Oscilloscope.Gui.CalculatedSignals
{
    public class NameGroup
    {
        public string Name { get; set; }
        public int Value { get; set; }
        public int Group { get; set; }

        /// <summary>
        /// Group keeps its default of 0 with this constructor.
        /// </summary>
        public NameGroup(string name, int value)
        {
            Name = name;
            Value = value;
        }

        public NameGroup(string name, int value, int group)
        {
            Name = name;
            Value = value;
            Group = group;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
