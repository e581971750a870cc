/*
 * Scale kinds for statistics, with the same member names as AxisScale.
 */
namespace SELRODEX.Kaluza.Plugin.DataObject
{
    public enum StatisticsScale
    {
        Linear,
        Logarithmic,
        Unknown,
        Logicle
    }
}
