/*
 * Adds a radar plot axis for one measurement and scale to every radar plot in a selection, places
 * it at the midpoint of the widest free angle, and mirrors it on each visible gate. The action
 * keeps only the measurement name and scale, resolving the measurement for each radar plot at
 * execute time. FindDefaultAngle computes the placement from the existing axes before the new axis
 * is added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Permissions;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class AddRadarPlotAxisAction : BaseAction
    {
        /// <summary>
        /// Length given to every new plot axis and to each matching gate axis.
        /// </summary>
        private const double Default_Axis_Length = 900;

        private SheetItemSelection Selection;
        private string MeasurementName;
        private Scale Scale;

        /// <summary>
        /// Throws when there is no axis or no measurement, because the action is keyed by the
        /// measurement's name.
        /// </summary>
        public AddRadarPlotAxisAction(SheetItemSelection selection, AxisSettings axis)
        {
            if (axis == null || axis.Measurement == null)
                throw new InvalidOperationException("must specify an axis parameter");

            Selection = selection;
            MeasurementName = axis.Measurement.Name;
            Scale = axis.Scale;
        }

        public override string Description
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, Resources.Sheet_DisplayRadarPlotAxisActionDescription, MeasurementName);
            }
        }

        /// <summary>
        /// Items that are not radar plots are ignored; a missing measurement, or an existing axis
        /// with the same measurement and scale, throws.
        /// </summary>
        protected override void Execute(IModel model)
        {
            AnalysisModel analysis = model as AnalysisModel;
            foreach (SheetItem item in Selection.GetSheetItems(analysis))
            {
                RadarPlotSheetItem radar = item as RadarPlotSheetItem;
                if (radar != null)
                {
                    Measurement measurement = radar.DataSetRef.Protocol.Measurements[MeasurementName];
                    if (measurement == null)
                        throw new InvalidOperationException("Measurement does not exist");
                    if (radar.Axes.Find(measurement, Scale) != null)
                        throw new InvalidOperationException("Cannot insert a duplicate axis");

                    // The angle is computed before Add, so the new axis does not count as an
                    // existing one.
                    double angle = FindDefaultAngle(radar.Axes);
                    RadarPlotAxis radarAxis = radar.Axes.Add(measurement, Scale);
                    radarAxis.Angle = angle;
                    radarAxis.Length = Default_Axis_Length;
                    // Each visible gate gets a gate axis with the same measurement, scale, angle
                    // and length as the new plot axis.
                    foreach (Gate gate in radar.VisibleGates)
                    {
                        GateAxis axis = gate.Axes.Add();
                        axis.Measurement = measurement;
                        axis.Scale = Scale;
                        axis.Angle = angle;
                        axis.Length = Default_Axis_Length;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps an angle by whole turns, so -30 becomes 330 and 725 becomes 5.
        /// </summary>
        private static double NormalizeAngle(double initialAngle)
        {
            double angle = initialAngle;
            if (angle < 0)
                angle += (Math.Floor(Math.Abs(angle) / 360) + 1) * 360;
            else if (angle >= 360)
                angle -= Math.Floor(angle / 360) * 360;
            return angle;
        }

        /// <summary>
        /// No axes gives 0 and one axis gives its angle plus 90; otherwise the result is the
        /// midpoint of the widest gap between neighbouring angles.
        /// </summary>
        public static double FindDefaultAngle(RadarPlotAxisCollection existingAxes)
        {
            List<double> angles = existingAxes.ConvertAll(axis => NormalizeAngle(axis.Angle));
            double newAngle = 0;
            if (existingAxes.Count > 1)
            {
                angles.Sort();
                // Adding the first angle plus 360 closes the circle, so the gap from the last
                // angle back to the first is also checked; for example, 0 and 90 give gaps of 90
                // and 270, so the result is 225, and a tie keeps the earlier gap.
                angles.Add(angles[0] + 360);
                double largestGap = angles[1] - angles[0];
                newAngle = (angles[1] + angles[0]) / 2;

                for (int i = 1; i < angles.Count - 1; ++i)
                {
                    // find the gap between this angle and the next
                    double gap = angles[i + 1] - angles[i];
                    if (gap > largestGap)
                    {
                        largestGap = gap;
                        newAngle = (angles[i + 1] + angles[i]) / 2;
                    }
                }
            }
            else if (existingAxes.Count == 1)
            {
                newAngle = angles[0] + 90;
            }

            return NormalizeAngle(newAngle);
        }
    }
}
