/*
 * Removes one radar plot axis, given by measurement and scale, from every radar plot among the
 * selected sheet items and from the axes of each gate visible on those plots. The constructor
 * keeps only the measurement's name and the scale. Execute then looks the measurement up again in
 * each plot's own protocol.
 */
namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using System;
    using System.Globalization;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Properties;

    [Serializable]
    public class DeleteRadarPlotAxisAction : BaseAction
    {
        /// <summary>
        /// Only the name is kept, so each plot resolves its own measurement object from its
        /// protocol's measurement list.
        /// </summary>
        private readonly string MeasurementName;
        private readonly SELRODEX.Kaluza.Core.Scale Scale;

        public SheetItemSelection Selection
        {
            get
            {
                return (SheetItemSelection)base.Selection;
            }
        }

        public DeleteRadarPlotAxisAction(SheetItemSelection selection, AxisSettings axis)
            : base(selection)
        {
            // An axis with no measurement is rejected as well, because its name is read on the
            // next lines.
            if (axis == null || axis.Measurement == null)
            {
                throw new InvalidOperationException("Must specify an axis");
            }

            this.MeasurementName = axis.Measurement.Name;
            this.Scale = axis.Scale;
        }

        public override string Description
        {
            get
            {
                // The measurement name fills the placeholder of the localized description.
                return string.Format(CultureInfo.CurrentCulture, Resources.Sheet_HideRadarAxisActionDescription, new object[] { this.MeasurementName });
            }
        }

        protected override void Execute(IModel model)
        {
            foreach (SheetItem item in this.Selection.GetSheetItems(model as AnalysisModel))
            {
                // Selected items that are not radar plots are skipped.
                RadarPlotSheetItem radarPlotItem = item as RadarPlotSheetItem;
                if (radarPlotItem != null)
                {
                    // The name is looked up in the protocol of this plot's data set, so plots from
                    // different protocols each get their own measurement.
                    Measurement measurement = radarPlotItem.DataSetRef.Protocol.Measurements[this.MeasurementName];
                    radarPlotItem.Axes.Remove(measurement, this.Scale);
                    // Visible gates carry their own axis lists, and the same measurement and scale
                    // are taken out of each one.
                    foreach (Gate gate in radarPlotItem.VisibleGates)
                    {
                        gate.Axes.Remove(measurement, this.Scale);
                    }
                }
            }
        }
    }
}
