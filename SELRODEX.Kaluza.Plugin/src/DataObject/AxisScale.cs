/*
 * Axis scale kinds; coefficient maps here use Linear, Logarithmic and Logicle.
 */
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plugin.DataObject
{
    public enum AxisScale
    {
        Linear,
        Logarithmic,
        Unknown,
        Logicle
    }
}
