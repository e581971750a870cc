/*
 * Loads one overlay layer. It appends a new layer to the collection and fills it from child
 * elements read in a fixed order. It then resolves the input gate and the measurement named by the
 * caller's strings. The gate lookup runs only after DataSetRef has been read, because Find is
 * keyed by that data set.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using System.Globalization;

namespace SELRODEX.Kaluza.Model
{
    internal class Load165 : Load166
    {
        protected override void OverlayLayer(String tag, OverlayLayerCollection value, String input, String transformation)
        {
            Protocol Protocol = value.Protocol;
            OverlayLayer Value = value.Add();
            Serializer.ReadStartElement(tag);
            Boolean("ClipHighLowChannels", Value);
            DataSetRef("DataSetRef", Value);
            ColorPattern FillColor = new ColorPattern();
            // FillColor keeps its data in attributes, so they are read while the reader still sits
            // on its start tag; ReadStartElement then moves past it.
            FillColor.Color = Int32.Parse(Serializer.GetAttribute("Color"), CultureInfo.InvariantCulture);
            FillColor.Pattern = (Pattern)Enum.Parse(typeof(Pattern), Serializer.GetAttribute("Pattern")); ;
            Serializer.ReadStartElement("FillColor");
            Value.FillColor = FillColor;
            Boolean("ShowDataSetNameInTitle", Value);
            Boolean("ShowInputGateNameInTitle", Value);
            Boolean("ShowTransformationDescriptionInTitle", Value);
            Boolean("ShowTransformationNameInTitle", Value);
            Boolean("ShowTransformationScaleInTitle", Value);
            Boolean("SmoothData", Value);
            Value.Title = FormattedFormula("Title");
            Boolean("UseCustomTitle", Value);
            Serializer.ReadEndElement();
            // A null input or transformation leaves the gate or the measurement unset, while a
            // gate name with no match aborts the load.
            if (input != null)
            {
                Value.InputGate = Protocol.Gates.Find(Value.DataSetRef, input);
                if (Value.InputGate == null) throw new NotSupportedException("cannot find input gate");
            }
            if (transformation != null)
            {
                String MeasurementName = LoadUtilities.FindMeasurementName(transformation);
                Scale Scale = LoadUtilities.FindMeasurementScale(transformation);
                Value.Scale = Scale;
                // The measurement named by the transformation is created in the data set's
                // protocol if it is missing, so the indexer lookup below can find it.
                if (!Value.DataSetRef.Protocol.Measurements.Contains(MeasurementName))
                {
                    Value.DataSetRef.Protocol.AddMeasurement(MeasurementName);
                }
                Value.Measurement = Value.DataSetRef.Protocol.Measurements[MeasurementName];
            }
        }
    }
}
