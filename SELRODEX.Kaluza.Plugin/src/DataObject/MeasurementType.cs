/*
 * Measurement kinds; core measurement types are converted here by member name.
 */
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plugin.DataObject
{
    public enum MeasurementType
    {
        Area,
        Height,
        Width,
        Unknown,
        Time,
        Customized
    }
}
