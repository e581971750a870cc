namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Values shared across the program.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Names of the two parameters that an index sort classifier parameter is split into.
        /// </summary>
        public const string XSortIndex = "SortIndexX";
        public const string YSortIndex = "SortIndexY";

        /// <summary>
        /// Autofluorescence of a detector that has no value of its own.
        /// </summary>
        public const double DefaultAutofluorescenceValue = 0.0;

        /// <summary>
        /// The logical (display) coordinates of an axis run from 0 to 1024.
        /// </summary>
        public const double MinimumLogicalValue = 0.0;
        public const double MaximumLogicalValue = 1024.0;

        /// <summary>
        /// The range of a measurement that gives none of its own.
        /// </summary>
        public const double DefaultMeasurementRange = 1024.0;

        /// <summary>
        /// Decades of a logarithmic axis: 4 by default, kept between 1 and 7. With the default
        /// range and decades the axis starts at 1024 / 10^4 = 0.1024.
        /// </summary>
        public const double MinimumLogDecades = 1.0;
        public const double MaximumLogDecades = 7.0;
        public const double DefaultLogDecade = 4.0;
        public const double DefaultLogMin = DefaultMeasurementRange / 10000.0;

        /// <summary>
        /// Decades and width of a logicle axis by default.
        /// </summary>
        public const double DefaultLogicleDecade = 4.5;
        public const double DefaultLogicleWidth = 0.1;
    }
}
