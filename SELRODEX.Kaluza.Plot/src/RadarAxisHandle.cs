/*
 * Drag handle for a radar axis that adds no behavior of its own; it only retypes Element as
 * RadarAxis, so callers reach the axis without casting.
 */
#region Using Directives

using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

#endregion
#pragma warning disable 1591
namespace SELRODEX.Kaluza.Plot
{
    public class RadarAxisHandle : PlotElementHandle
    {
        public RadarAxisHandle(RadarAxis axis, PlotElementHandleType handleType)
            : base(axis, handleType)
        {
        }
        public new RadarAxis Element
        {
            get
            {
                return (RadarAxis)base.Element;
            }
        }
    }
}
#pragma warning restore 1591
