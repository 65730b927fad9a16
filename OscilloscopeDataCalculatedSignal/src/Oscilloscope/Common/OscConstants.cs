using System;
using System.Collections.Generic;
using OxyPlot;

namespace Oscilloscope.Common
{
    public static class OscConstants
    {
        private static readonly Dictionary<string, UnitType> mUnitTypes = new Dictionary<string, UnitType>(StringComparer.OrdinalIgnoreCase)
        {
            { "В", UnitType.Voltage }, { "V", UnitType.Voltage },
            { "А", UnitType.Current }, { "A", UnitType.Current },
            { "Вт", UnitType.ActivePower }, { "W", UnitType.ActivePower },
            { "вар", UnitType.ReactivePower }, { "var", UnitType.ReactivePower },
            { "ВА", UnitType.ApparentPower }, { "VA", UnitType.ApparentPower },
            { "Ом", UnitType.Resistance }, { "Ohm", UnitType.Resistance }, { "Ω", UnitType.Resistance },
            { "Гц", UnitType.Frequency }, { "Hz", UnitType.Frequency },
            { "Гц/с", UnitType.FrequencyDerivative }, { "Hz/s", UnitType.FrequencyDerivative },
            { "°", UnitType.PlaneAngle }, { "град", UnitType.PlaneAngle }, { "deg", UnitType.PlaneAngle },
            { "°C", UnitType.Temperature }, { "°С", UnitType.Temperature },
            { "о.е.", UnitType.Relative }
        };

        private static readonly Dictionary<UnitType, string> mLocalUnits = new Dictionary<UnitType, string>
        {
            { UnitType.Voltage, "В" }, { UnitType.Current, "А" }, { UnitType.ActivePower, "Вт" },
            { UnitType.ReactivePower, "вар" }, { UnitType.ApparentPower, "ВА" }, { UnitType.Resistance, "Ом" },
            { UnitType.Frequency, "Гц" }, { UnitType.FrequencyDerivative, "Гц/с" }, { UnitType.PlaneAngle, "°" },
            { UnitType.Temperature, "°C" }, { UnitType.Relative, "о.е." }
        };

        // Longer prefixes first, so "мк" is not read as "м".
        private static readonly (string Prefix, int Pow)[] mPrefixes =
        {
            ("мк", -6), ("µ", -6), ("μ", -6), ("u", -6), ("м", -3), ("m", -3),
            ("к", 3), ("k", 3), ("K", 3), ("М", 6), ("M", 6), ("Г", 9), ("G", 9)
        };

        /// <summary>
        /// Physical quantity from a channel title: "U" for voltages, "I" for currents (leading digits
        /// skipped, so "3U0" is "U"), else empty.
        /// </summary>
        public static string GetPhysicalQuantity(string title)
        {
            string t = (title ?? string.Empty).TrimStart(' ', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            if (t.Length == 0)
                return string.Empty;
            switch (char.ToUpperInvariant(t[0]))
            {
                case 'U': return "U";
                case 'I': return "I";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The SI unit of a physical quantity; empty if unknown.
        /// </summary>
        public static string GetUnit(string physicalQuantity)
        {
            switch (physicalQuantity)
            {
                case "U": return mLocalUnits[UnitType.Voltage];
                case "I": return mLocalUnits[UnitType.Current];
                default: return string.Empty;
            }
        }

        public static UnitType GetUnitType(string unit) =>
            unit != null && mUnitTypes.TryGetValue(unit.Trim(), out var type) ? type : UnitType.Undefined;

        public static string GetLocalUnitByType(UnitType unitType) =>
            mLocalUnits.TryGetValue(unitType, out var unit) ? unit : string.Empty;

        /// <summary>
        /// Strips an SI prefix from a known unit ("кВ" becomes "В") and returns its power of ten (3);
        /// 0 and the unit unchanged when there is no prefix.
        /// </summary>
        public static int GetPowByPrefix(ref string unit)
        {
            string u = (unit ?? string.Empty).Trim();
            if (GetUnitType(u) != UnitType.Undefined)
                return 0;
            foreach (var (prefix, pow) in mPrefixes)
                if (u.StartsWith(prefix, StringComparison.Ordinal) && GetUnitType(u.Substring(prefix.Length)) != UnitType.Undefined)
                {
                    unit = u.Substring(prefix.Length);
                    return pow;
                }
            return 0;
        }

        /// <summary>
        /// Power of ten (0, 3, 6 or 9) of the kilo/mega/giga multiple that keeps |value| below 1000.
        /// </summary>
        private static int GetMultiplePow(double value)
        {
            double a = Math.Abs(value);
            if (double.IsNaN(a) || double.IsInfinity(a) || a < 1e3)
                return 0;
            return a < 1e6 ? 3 : a < 1e9 ? 6 : 9;
        }

        public static double GetMultipleValue(double value) => value / Math.Pow(10, GetMultiplePow(value));

        /// <summary>
        /// The unit with the prefix that GetMultipleValue applies ("В" and 12345 give "кВ"); Latin
        /// prefixes for a Latin unit.
        /// </summary>
        public static string GetMultipleUnit(double value, string unit)
        {
            int pow = GetMultiplePow(value);
            if (pow == 0)
                return unit;
            bool latin = false;
            foreach (char c in unit ?? string.Empty)
                if (c >= 'A' && c <= 'z')
                    latin = true;
                else if (c >= 'А' && c <= 'я')
                {
                    latin = false;
                    break;
                }
            string prefix = pow == 3 ? (latin ? "k" : "к") : pow == 6 ? (latin ? "M" : "М") : (latin ? "G" : "Г");
            return prefix + unit;
        }

        /// <summary>
        /// Scales value to a kilo/mega/giga multiple and writes the prefixed unit back.
        /// </summary>
        public static double GetMultipleUnit(double value, ref string unit)
        {
            unit = GetMultipleUnit(value, unit);
            return GetMultipleValue(value);
        }

        /// <summary>
        /// Phase from its name ("A", "BC", "N"...; Cyrillic А, В, С accepted); None if unknown.
        /// </summary>
        public static ElectricPhase TestPhase(string phaseName)
        {
            string p = (phaseName ?? string.Empty).Trim().ToUpperInvariant().Replace('А', 'A').Replace('В', 'B').Replace('С', 'C');
            switch (p)
            {
                case "A": return ElectricPhase.A;
                case "B": return ElectricPhase.B;
                case "C": return ElectricPhase.C;
                case "AB": return ElectricPhase.AB;
                case "BC": return ElectricPhase.BC;
                case "CA": return ElectricPhase.CA;
                case "N": return ElectricPhase.N;
                default: return ElectricPhase.None;
            }
        }

        /// <summary>
        /// Colour of a phase strip (A yellow, B green, C red); Transparent for no phase colour.
        /// </summary>
        public static OxyColor PhaseNameToPhaseColor(string phaseName)
        {
            switch (TestPhase(phaseName))
            {
                case ElectricPhase.A: return OxyColor.FromRgb(0xE6, 0xB8, 0x00);
                case ElectricPhase.B: return OxyColor.FromRgb(0x00, 0x99, 0x33);
                case ElectricPhase.C: return OxyColor.FromRgb(0xCC, 0x00, 0x00);
                default: return OxyColors.Transparent;
            }
        }
    }
}
