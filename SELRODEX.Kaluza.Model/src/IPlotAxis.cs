namespace SELRODEX.Kaluza.Model
{
    using SELRODEX.Kaluza.Core;

    /// <summary>
    /// A vertical or horizontal axis of a histogram or plot sheet item.
    /// </summary>
    public interface IPlotAxis
    {
        bool ComputeMaximum { get; set; }
        BitField BitField { get; }
        string Label { get; set; }
        double Maximum { get; set; }
        double Minimum { get; set; }
        SheetItem Owner { get; }
        bool ShowGrid { get; set; }
        bool ShowTicks { get; set; }
        bool ShowTransformationDescription { get; set; }
        bool ShowTransformationName { get; set; }
        bool ShowTransformationScale { get; set; }
        ScaleStatistics Statistics { get; }
        Measurement Measurement { get; set; }
        string MeasurementName { get; set; }
        Protocol MeasurementProtocol { get; }
        Core.Scale Scale { get; set; }
        bool UseCustomLabel { get; set; }

        /// <summary>
        /// Copies the settings of this axis to another axis.
        /// </summary>
        void CopyTo(IPlotAxis other);

        /// <summary>
        /// Converts the value from LOGICAL measurement units to WORLD coordinates.
        /// </summary>
        double LogicalToWorld(double logicalValue);

        /// <summary>
        /// Converts the value from WORLD coordinates to LOGICAL measurement units.
        /// </summary>
        double WorldToLogical(double worldValue);
    }
}
