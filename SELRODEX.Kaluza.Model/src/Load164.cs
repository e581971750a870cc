/*
 * Reads autofluorescence values stored as a run of Autofluorescence elements and stores each one
 * divided by its column's range, replacing the reader that expects Value elements.
 */
using System;
using SELRODEX.Kaluza.Core;
using System.Globalization;

namespace SELRODEX.Kaluza.Model
{
    internal class Load164 : Load165
    {
        protected override void Autofluorescence(String tag, Object value)
        {
            ListmodeCompensation Value = (ListmodeCompensation)value;

            Struct(tag, delegate
            {
                Int32 Index = 0;

                while (Serializer.IsStartElement("Autofluorescence"))
                {
                    // Values are paired with columns by position, so 500 read for a column whose
                    // range is 1000 stores 0.5.
                    Value.Autofluorescence[Index] = double.Parse(StringX("Autofluorescence"), CultureInfo.InvariantCulture) / Value.Owner.Columns[Index].Range;
                    Index++;
                }
            });
        }
    }
}
