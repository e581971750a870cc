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

        /// <summary>
        /// At most eight gates colour their events.
        /// </summary>
        public const int MaximumColorEnabledCount = 8;

        /// <summary>
        /// The default entry of the cytometer list, and the identifier formula of a data set (the
        /// default of the user options).
        /// </summary>
        public const string DefaultCytoName = "Default";
        public const string DataSetIdentifier = "=DATASETNAME()";

        // No caller shows the values below; they are chosen to fit what the callers do with them.

        /// <summary>
        /// World values are clamped to the range of a 32-bit unsigned FCS parameter, on either
        /// side of zero; the Astrios scale spans the same range.
        /// </summary>
        public const double MaximumParamenterValue = 4294967296.0;
        public const double MinimumParamenterValue = -MaximumParamenterValue;
        public const double MaximumAstriosValue = 4294967296.0;

        /// <summary>
        /// The lowest origin of a logarithmic axis, below one unit, and of a linear axis.
        /// </summary>
        public const double MinimumLogValue = 0.01;
        public const double MinimumLinearValue = 0.0;
        public const int DefaultLogMinFractionalDigits = 4;

        /// <summary>
        /// Decades of a logarithmic axis on the wider range of the Astrios.
        /// </summary>
        public const double DefaultLogDecadeForAstrios = 5.0;
        public const double MaximumLogDecadeForAstrios = 9.0;

        /// <summary>
        /// Limits and minimum of a logicle axis; the width is a fraction.
        /// </summary>
        public const double MinimumLogicleWidth = 0.0;
        public const double MaximumLogicleWidth = 1.0;
        public const double DefaultLogicleMin = 0.0;

        /// <summary>
        /// Cell cycle fit: peak windows that span the whole histogram, and G2 at twice G1.
        /// </summary>
        public const double G1Min = MinimumLogicalValue;
        public const double G1Max = MaximumLogicalValue;
        public const double G2Min = MinimumLogicalValue;
        public const double G2Max = MaximumLogicalValue;
        public const double G1G2Ratio = 2.0;

        /// <summary>
        /// Counts that lists and protocols keep to.
        /// </summary>
        public const int MaximumParameterCount = 64;
        public const int MaximumGateCount = 100;
        public const int MaxZoomMarkersCount = 10;
        public const int MaximumQCReportListCount = 100;
        public const int MaximumBatchInputListCount = 100;

        /// <summary>
        /// Protocol version given to a protocol imported from an old protocol file; below 200, so
        /// it counts as old.
        /// </summary>
        public const int VersionOfOldFCSFile = 100;
    }
}
