/*
 * Wraps a CellCyclePeakMarker as a gate handle. It narrows the handle types and indices the base
 * constructors accept, and it exposes the marker under its own type.
 */
using System;
using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
    public class CellCyclePeakMarkerHandle : PlotGateHandle
    {
        public CellCyclePeakMarkerHandle(CellCyclePeakMarker gate, PlotElementHandleType handleType)
            : base(gate, handleType)
        {
        }

        public CellCyclePeakMarkerHandle(CellCyclePeakMarker gate, PlotElementHandleType handleType, int index)
            : base(gate, handleType, index)
        {
            if (PlotElementHandleType.Edge == handleType || PlotElementHandleType.Intersection == handleType)
                throw new ArgumentException("ZoomInMarkerHandle doesn't support the Edge or Intersection handle type", "handleType");

            // The base constructor has already required an indexed type and index >= 0. So only
            // Vertex, ScaleVertex or ScaleEdge with index 0 or 1 get through.
            if (index > 1)
                throw new ArgumentOutOfRangeException("index");
        }

        public new CellCyclePeakMarker Element => (CellCyclePeakMarker) base.Element;
    }
}
