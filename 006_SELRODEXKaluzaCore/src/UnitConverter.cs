namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Converts values between units.
    /// </summary>
    public static class UnitConverter
    {
        /// <summary>
        /// A value in thousandths as a fraction: 125 gives 0.125.
        /// </summary>
        public static double PermillToDouble(int value)
        {
            return value / 1000.0;
        }
    }
}
