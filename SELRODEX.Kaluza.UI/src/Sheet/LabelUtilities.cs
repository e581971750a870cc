/*
 * Builds label text for plot axes and overlay layers. The public overloads decide which parts to
 * show (name, description, scale, and sometimes the measurement type) and pass the strings to a
 * private builder that joins them. Overlay layer titles pick a resource format string based on the
 * layer's data set and input gate flags, then fill it with those names and with axis labels from
 * GenerateOverlayAxisLabel. A custom label or title set on the axis or layer bypasses all of this.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Builds axis and overlay layer labels.
    /// </summary>
    internal static class LabelUtilities
    {
        public static string GenerateLabel(this AxisSettings axis, bool showName, bool showDescription, bool showScale)
        {
            // This overload never uses the axis's custom label.
            return GenerateLabel(axis, false, showName, showDescription, showScale);
        }

        public static string GenerateLabel(this AxisSettings axis, bool useCustomLabel, bool showName, bool showDescription, bool showScale)
        {
            if (useCustomLabel)
            {
                // The custom label is returned as it is, even if empty, and the measurement is not
                // checked.
                return axis.CustomLabel;
            }

            if (axis.Measurement == null)
            {
                // With no measurement, every display flag is ignored.
                return string.Empty;
            }

            // An invalid axis shows its name instead of its description
            if (!axis.IsValid && showDescription)
            {
                showDescription = false;
                showName = true;
            }

            // Another measurement type shares the description: show the measurement type as well
            bool showMeasurement = false;
            // The check runs only when the description is shown without the name, because the name
            // would already tell the measurements apart. The axis's own measurement never matches,
            // since its type equals itself. Example: two protocol measurements share the
            // description "Alpha" but differ in type, so the label becomes "Alpha <type> <scale>".
            if (showDescription && !showName &&
                axis.Measurement.Protocol.Measurements.Any(m =>
                    string.Equals(m.Description, axis.Measurement.Description) &&
                    !(m.MeasurementType == axis.Measurement.MeasurementType)))
            {
                showMeasurement = true;
            }

            return GenerateLabel(showName, showDescription, showScale, showMeasurement,
                axis.Measurement.Name,
                axis.Measurement.Description,
                ScaleDescriptionExtension.Description(axis.Scale),
                SignalMeasurementDescriptionExtension.Description(axis.Measurement.MeasurementType));
        }

        /// <summary>
        /// The layer's flags decide the label parts. The axis argument supplies the measurement
        /// that is named.
        /// </summary>
        public static string GenerateOverlayAxisLabel(this AxisSettings axis, OverlayLayer layer, bool isY = false)
        {
            if (layer.UseCustomTitle)
            {
                if (isY)
                {
                    return layer.TitleY;
                }

                return layer.Title;
            }

            Measurement measurement = null;
            if (isY)
            {
                measurement = layer.MeasurementY;
            }
            else
            {
                measurement = layer.Measurement;
            }

            // Only the layer's measurement for the requested axis is tested. The label itself
            // comes from the axis argument.
            if (measurement == null)
            {
                return Resources.Sheet_UndefinedLayer;
            }

            // The layer's flags are passed here, so the axis's custom-label path is never taken
            // from this method.
            return GenerateLabel(axis, layer.ShowTransformationNameInTitle, layer.ShowTransformationDescriptionInTitle, layer.ShowTransformationScaleInTitle);
        }

        public static string GenerateLayerTitle(OverlayLayer layer)
        {
            string title = "";
            // Only bivariate layers get a Y axis label. For every other type the Y placeholder is
            // filled with an empty string.
            if (layer.OverlayGraphicType == OverlayGraphicType.Bivariate)
            {
                title = GenerateLayerTitle(layer, new AxisSettings(layer.Measurement, layer.Scale), new AxisSettings(layer.MeasurementY, layer.ScaleY));
            }
            else
            {
                title = GenerateLayerTitle(layer, new AxisSettings(layer.Measurement, layer.Scale), null);
            }

            return title;
        }

        public static string GenerateLayerTitle(OverlayLayer layer, AxisSettings axis, AxisSettings axisY = null)
        {
            DataSet dataSet = layer.DataSetRef.DataSet;
            // A missing data set gives null, which string.Format renders as empty text.
            string dataSetName = dataSet != null ? dataSet.DisplayName : null;
            string inputGateName = layer.InputGate != null ? layer.InputGate.Name : Resources.Sheet_Ungated;
            string axisLabel = GenerateOverlayAxisLabel(axis, layer, false);
            string axisYLabel = string.Empty;
            if (axisY != null)
            {
                axisYLabel = GenerateOverlayAxisLabel(axisY, layer, true);
            }

            string format;
            // All four values are always passed, and the chosen format decides which placeholders
            // appear in the title.
            if (layer.ShowDataSetNameInTitle && layer.ShowInputGateNameInTitle)
            {
                format = Resources.Sheet_OverlayLayerLabel_AllComponents;
            }
            else if (layer.ShowDataSetNameInTitle)
            {
                format = Resources.Sheet_OverlayLayerLabel_DataSetAndTitle;
            }
            else if (layer.ShowInputGateNameInTitle)
            {
                format = Resources.Sheet_OverlayLayerLabel_InputGateAndTitleWithY;
            }
            else
            {
                format = Resources.Sheet_OverlayLayerLabel_TitleOnly;
            }

            return string.Format(CultureInfo.CurrentCulture, format, dataSetName, inputGateName, axisLabel, axisYLabel);
        }

        public static string GenerateLabel(this CompositeAxisSettings settings, bool showName, bool showDescription, bool showScale)
        {
            string description = settings.Description;

            // Do not repeat a description equal to the name
            if (showName && showDescription && string.Equals(settings.Measurement, description, StringComparison.Ordinal))
            {
                showDescription = false;
            }

            // Dropping an empty description avoids a doubled space between the name and the scale.
            if (showDescription && string.IsNullOrEmpty(description))
            {
                showDescription = false;
            }

            // The measurement-type part is never shown for composite axes.
            return GenerateLabel(showName, showDescription, showScale, false, settings.Measurement, description, ScaleDescriptionExtension.Description(settings.Scale), "");
        }

        /// <summary>
        /// Parts are added in the order name, description, measurement, scale, and every part
        /// except the scale is followed by a space. TrimEnd removes the trailing space when the
        /// scale is omitted. Example: name "FL1" with scale "Log" gives "FL1 Log", and the same
        /// name without the scale gives "FL1".
        /// </summary>
        private static string GenerateLabel(bool showName, bool showDescription, bool showScale, bool showMeasurement, string name, string description, string scale, string measurement)
        {
            StringBuilder label = new StringBuilder();

            if (showName)
            {
                label.Append(name);
                label.Append(" ");
            }

            if (showDescription)
            {
                label.Append(description);
                label.Append(" ");
            }

            if (showMeasurement)
            {
                label.Append(measurement);
                label.Append(" ");
            }

            if (showScale)
            {
                label.Append(scale);
            }

            return label.ToString().TrimEnd();
        }
    }
}
