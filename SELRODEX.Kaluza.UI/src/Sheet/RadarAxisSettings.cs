using System.Collections.Generic;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    ///   The axis settings for radar plot axis.
    /// </summary>
    public class RadarAxisSettings : AxisSettings
    {
        #region Static Fields

        /// <summary>
        ///   Defines a comparer that checks whether two axes represent the same measurement and scale combinations.
        ///   This is used to correctly set any axis coefficients before mapping the axis to the plot.
        /// </summary>
        private static readonly _RadarMeasurementNameAndScaleComparer _Comparer = new _RadarMeasurementNameAndScaleComparer();

        #endregion

        #region Properties

        /// <summary>
        ///   Gets a value indicating whether two radar plot axes represent the same scale measurement and scale.
        /// </summary>
        public static IEqualityComparer<RadarAxisSettings> MeasurementNameAndScaleComparer => _Comparer;

        #endregion

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref = "RadarAxisSettings" /> class.
        ///   Initializes the RadarAxisSettings with a radar plot axis model.
        /// </summary>
        /// <param name = "modelAxis">A radar plot axis model.</param>
        public RadarAxisSettings(RadarPlotAxis modelAxis)
            : base(modelAxis)
        {
            // Angle is nullable and is copied as is, so a null model angle stays null here and is
            // passed on unchanged to the plot axis when settings are applied.
            Angle = modelAxis.Angle;
            // IsAnimating only gates whether the presenter overwrites the plot axis angle; while
            // both sides animate in interactive mode the live angle is kept.
            IsAnimating = modelAxis.IsAnimating;
            Length = modelAxis.Length;
        }

        #endregion

        #region Other Properties

        /// <summary>
        ///   Gets the radian angle that the axis should be displayed at.
        /// </summary>
        public double? Angle { get; private set; }

        /// <summary>
        ///   Gets a value indicating whether the axis automatically has its angle assigned.
        /// </summary>
        public bool IsAnimating { get; private set; }

        /// <summary>
        ///   Gets the length of the radar plot axis.
        /// </summary>
        public double Length { get; private set; }

        #endregion

        #region Nested Types

        /// <summary>
        ///   A basic comparer for determining whether two axes represent the same measurement/scale combination.
        /// </summary>
        private class _RadarMeasurementNameAndScaleComparer : IEqualityComparer<RadarAxisSettings>
        {
            /// <summary>
            ///   Determines whether two <see cref = "RadarAxisSettings" /> represent
            ///   the same measurement name and scale.
            /// </summary>
            /// <param name = "x">The first axis.</param>
            /// <param name = "y">The second axis.</param>
            /// <returns><see langword = "true" /> if the axes have the same measurement name and scale.</returns>
            public bool Equals(RadarAxisSettings x, RadarAxisSettings y)
            {
                // Delegates to the base comparer so radar axes match by measurement name and scale
                // alone; Angle, IsAnimating and Length never affect equality.
                return AxisSettings.MeasurementNameAndScaleComparer.Equals(x, y);
            }

            /// <summary>
            ///   Returns the hash code for an axis.
            /// </summary>
            /// <param name = "obj">The axis.</param>
            /// <returns>The hash for the axis.</returns>
            public int GetHashCode(RadarAxisSettings obj)
            {
                // Must use the same base comparer as Equals so dictionaries keyed by this comparer
                // stay consistent; two axes differing only in angle or length hash alike.
                return AxisSettings.MeasurementNameAndScaleComparer.GetHashCode(obj);
            }
        }
        #endregion
    }
}
