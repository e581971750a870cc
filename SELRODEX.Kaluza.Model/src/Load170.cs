/*
 * Reads data columns and autofluorescence values. Column fills a DataColumn from child elements in
 * a fixed order, partly through helpers given the item and partly through setters fed by
 * value-returning reads. Autofluorescence reads a run of Value elements and scales each one by its
 * column's range.
 */
using System;
using SELRODEX.Kaluza.Core;
using System.Globalization;

namespace SELRODEX.Kaluza.Model
{
    internal class Load170 : Load171
    {
        protected override void Column(String tag, Object user, CollectionItem item)
        {
            DataColumn Value = (DataColumn)item.Value;
            String("Description", item.Value);
            String("Detector", item.Value);
            Value.SetGain(Double("Gain"));
            // bool.Parse accepts True or False in any letter case and throws on any other text; a
            // shown compensation maps to Normal and a hidden one to Withdrawn.
            Boolean IsCompensationShown = bool.Parse(StringX("IsCompensationShown"));
            Value.State = IsCompensationShown ? DataColumnState.Normal : DataColumnState.Withdrawn;
            Value.SetLogBase(Double("LogBase"));
            Value.SetLogDecades(Double("LogDecades"));
            Value.SetMaximumValue(Double("MaximumValue"));
            Value.SetOriginalName(StringX("OriginalName"));
            Value.SetRange(Double("Range"));
            Value.SetScale(Scale("Scale"));
            Enumeration("SignalMeasurement", item.Value);
            // Only one source index is stored, at slot 0.
            Value.SetSourceIndexes(0, Int("SourceColumnIndex"));
            Enumeration("SourceType", item.Value);
            Value.SetVoltage(Double("Voltage"));
        }

        protected override void Autofluorescence(String tag, Object value)
        {
            ListmodeCompensation Value = (ListmodeCompensation)value;

            Struct(tag, delegate
            {
                Int32 Index = 0;

                while (Serializer.IsStartElement("Value"))
                {
                    // The nth Value element is divided by the nth column's Range, so element order
                    // must follow column order; for example, 20 with a range of 200 stores 0.1.
                    Value.Autofluorescence[Index] = double.Parse(StringX("Value"), CultureInfo.InvariantCulture) / Value.Owner.Columns[Index].Range;
                    Index++;
                }
            });
        }
    }
}
