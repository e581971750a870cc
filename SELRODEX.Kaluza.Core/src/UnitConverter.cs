namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Converts values between units: inches, millimetres, points and the device-independent
    /// units of the screen (1/96 inch).
    /// </summary>
    public static class UnitConverter
    {
        private const double UnitsPerInch = 96.0;
        private const double PointsPerInch = 72.0;
        private const double MillimetersPerInch = 25.4;

        public static double InchesToUnits(this double inches)
        {
            return inches * UnitsPerInch;
        }

        public static double InchesToUnitsScaled(this double inches, double scale)
        {
            return InchesToUnits(inches) * scale;
        }

        public static double UnitsToInches(this double units)
        {
            return units / UnitsPerInch;
        }

        public static double PointsToUnits(this double points)
        {
            return points * UnitsPerInch / PointsPerInch;
        }

        public static double InchesToMillimeters(double inches)
        {
            return inches * MillimetersPerInch;
        }

        public static double MillimetersToInches(double millimeters)
        {
            return millimeters / MillimetersPerInch;
        }

        public static double UnitsToMillimeters(double units)
        {
            return InchesToMillimeters(UnitsToInches(units));
        }

        /// <summary>
        /// A percentage as a fraction: 12.5 gives 0.125.
        /// </summary>
        public static double PercentToDouble(double percent)
        {
            return percent / 100.0;
        }

        /// <summary>
        /// A value in thousandths as a fraction: 125 gives 0.125.
        /// </summary>
        public static double PermillToDouble(int value)
        {
            return value / 1000.0;
        }
    }
}
