// Stand-in for the maker's CommonControls library: the unit system and length conversion.
using System.Collections.Generic;

namespace Bravevia.Laser.CommonControls
{
    public enum UnitSystem
    {
        MetricSystem,
        InchSystem
    }

    /// <summary>
    /// The unit system in use. Its length unit (the SLU) is mm in the metric system and the inch
    /// otherwise.
    /// </summary>
    public static class UnitService
    {
        private static readonly Dictionary<string, double> millimetresPerMetricUnit = new Dictionary<string, double> { { "mm", 1 }, { "cm", 10 }, { "m", 1000 } };

        public static UnitSystem UnitSystem { get; set; } = UnitSystem.MetricSystem;

        /// <summary>
        /// Converts a length in the system's length unit to the named metric unit.
        /// </summary>
        public static double MetricFromSLU(double value, string metricUnit)
        {
            return value * MillimetresPerSLU / millimetresPerMetricUnit[metricUnit];
        }

        /// <summary>
        /// Converts a length in the named metric unit to the system's length unit.
        /// </summary>
        public static double MetricToSLU(double value, string metricUnit)
        {
            return value * millimetresPerMetricUnit[metricUnit] / MillimetresPerSLU;
        }

        private static double MillimetresPerSLU => UnitSystem == UnitSystem.MetricSystem ? 1 : 25.4;
    }
}
