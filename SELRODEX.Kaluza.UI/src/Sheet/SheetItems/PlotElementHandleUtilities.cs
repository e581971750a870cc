/*
 * Finds the plot element that shows a given model item on a plot sheet item view and wraps it in a
 * handle the caller can track. Each lookup searches a collection on the view's gate layer for an
 * element whose Tag matches the model object, and returns null when none matches. Gates,
 * annotations, marker gates and lines are matched by reference, zoom markers with Equals, and the
 * cell cycle peak marker by comparing its tag to a peak value. Most lookups return a Vertex handle
 * with a fixed index when the definition point is tracked and a Center handle otherwise, while
 * zoom markers always get a Vertex handle. Gates go through a private visitor that picks the
 * handle from the model gate's concrete type and its constraints.
 */
using System;
using System.Windows;
using SELRODEX.Kaluza.UI.Common.Actions;
using KM = SELRODEX.Kaluza.Model;
using KP = SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.Plot.Elements;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    static class PlotElementHandleUtilities
    {
        #region Methods

        /// <summary>
        /// Gets the <see cref="SELRODEX.Kaluza.Plot.PlotGateHandle"/> for the corresponding <see cref="SELRODEX.Kaluza.Model.Gate"/>.
        /// </summary>
        /// <param name="view">The <see cref="PlotSheetItemView"/>.</param>
        /// <param name="modelGate">The model gate.</param>
        /// <param name="trackDefinitionPoint">if set to <c>true</c> [track definition point].</param>
        /// <returns>The <see cref="SELRODEX.Kaluza.Plot.PlotGateHandle"/>, or null if the corresponding <see cref="SELRODEX.Kaluza.Plot.PlotGate"/> cannot be found.</returns>
        public static KP.PlotElementHandle GetPlotGateHandle(this PlotSheetItemView view, KM.Gate modelGate, bool trackDefinitionPoint)
        {
            // The visitor's GetPlotGate serves as an existence check before dispatch, so Accept
            // only runs when a tagged plot gate exists, and the Visit overload then finds the same
            // plot gate again.
            var visitor = new CreatePlotGateHandleVisitor(view, trackDefinitionPoint);
            if (visitor.GetPlotGate(modelGate) == null)
            {
                return null;
            }

            // Accept calls the Visit overload for the gate's concrete type, which stores the
            // handle in Result; a BooleanGate makes Visit throw InvalidOperationException, and a
            // quadrant-constrained rectangular gate whose Quadrant matches no case leaves Result
            // null.
            modelGate.Accept(visitor);
            return visitor.Result;
        }

        /// <summary>
        /// Gets the <see cref="SELRODEX.Kaluza.Plot.PlotElementHandle"/> corresponding to the <see cref="SELRODEX.Kaluza.Model.OverlayMarker"/>.
        /// </summary>
        /// <param name="view">The <see cref="PlotSheetItemView"/>.</param>
        /// <param name="modelMarker">The model marker.</param>
        /// <returns>The <see cref="SELRODEX.Kaluza.Plot.PlotElementHandle"/> or null if it cannot be found.</returns>
        public static KP.PlotElementHandle GetPlotMarkerHandle(this PlotSheetItemView view, KM.OverlayMarker modelMarker, bool trackDefinitionPoint)
        {
            // Linear scan of the gate layer in which the first gate whose Tag is the same object
            // as the model marker wins, so the cost grows with the number of gates.
            foreach (KP.PlotGate gate in view.PlotDisplay.PlotSurface.GateLayer.Gates)
            {
                if (object.ReferenceEquals(modelMarker, gate.Tag))
                {
                    // Marker gates share the Gates collection with the other plot gates, so the
                    // match is narrowed to a MarkerGate here.
                    KP.MarkerGate marker = gate as KP.MarkerGate;

                    if (trackDefinitionPoint)
                    {
                        // Tracking the definition point selects vertex 1 of the marker; otherwise
                        // the whole marker is moved through its center handle.
                        return new KP.MarkerGateHandle(marker, KP.PlotElementHandleType.Vertex, 1);                        
                    }

                    return new KP.MarkerGateHandle(marker, KP.PlotElementHandleType.Center);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the <see cref="SELRODEX.Kaluza.Plot.PlotElementHandle"/> corresponding to the <see cref="SELRODEX.Kaluza.Plot.PlotAnnotation"/>.
        /// </summary>
        /// <param name="view">The <see cref="PlotSheetItemView"/>.</param>
        /// <param name="modelAnnotation">The model annotation.</param>
        /// <returns>The <see cref="SELRODEX.Kaluza.Plot.PlotElementHandle"/> or null if it cannot be found.</returns>
        public static KP.PlotElementHandle GetPlotAnnotationHandle(this PlotSheetItemView view, KM.Annotation modelAnnotation, bool trackDefinitionPoint)
        {
            // Annotations live in their own collection on the gate layer and are matched by
            // reference to the model annotation.
            foreach (KP.PlotAnnotation plotAnnotation in view.PlotDisplay.PlotSurface.GateLayer.Annotations)
            {
                if (object.ReferenceEquals(plotAnnotation.Tag, modelAnnotation))
                {
                    if (trackDefinitionPoint)
                    {
                        // Vertex index 3 is used when the definition point is tracked, and Center
                        // otherwise.
                        return new KP.PlotAnnotationHandle(plotAnnotation, KP.PlotElementHandleType.Vertex, 3);
                    }

                    return new KP.PlotAnnotationHandle(plotAnnotation, KP.PlotElementHandleType.Center);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the <see cref="SELRODEX.Kaluza.Plot.PlotElementHandle"/> corresponding to the <see cref="SELRODEX.Kaluza.Plot.PlotZoomInMarker"/>.
        /// </summary>
        /// <param name="view">The <see cref="PlotSheetItemView"/>.</param>
        /// <param name="modelMarker">The model zoom marker.</param>
        /// <returns>The <see cref="SELRODEX.Kaluza.Plot.PlotElementHandle"/> or null if it cannot be found.</returns>
        public static KP.PlotElementHandle GetPlotZoomMarkerHandle(this PlotSheetItemView view, KM.ZoomInMarker modelMarker)
        {
            // Unlike the other lookups, the match uses Equals on the tag, so the model marker's
            // Equals decides what counts as the same marker; there is no trackDefinitionPoint
            // choice and the result is always a vertex handle.
            foreach (KP.PlotZoomInMarker plotMarker in view.PlotDisplay.PlotSurface.GateLayer.ZoomInMarkers)
            {
                if (plotMarker.Tag.Equals(modelMarker))
                {
                    // Rectangular zoom markers get a RectZoomInMarkerHandle on vertex 3, and any
                    // other zoom marker gets a generic ZoomInMarkerHandle on vertex 1.
                    if (plotMarker is KP.PlotRectZoomInMarker)
                    {
                        return new KP.RectZoomInMarkerHandle(plotMarker as KP.PlotRectZoomInMarker, KP.PlotElementHandleType.Vertex, 3);                        
                    }

                    return new KP.ZoomInMarkerHandle(plotMarker, KP.PlotElementHandleType.Vertex, 1);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the <see cref="SELRODEX.Kaluza.Plot.PlotElementHandle"/> corresponding to the <see cref="SELRODEX.Kaluza.Plot.Elements.PlotLine"/>.
        /// </summary>
        /// <param name="view">The <see cref="PlotSheetItemView"/>.</param>
        /// <param name="modelLine">The model line.</param>
        /// <returns>The <see cref="SELRODEX.Kaluza.Plot.PlotElementHandle"/> or null if it cannot be found.</returns>
        public static KP.PlotElementHandle GetPlotLineHandle(this PlotSheetItemView view, KM.LineItem modelLine, bool trackDefinitionPoint)
        {
            // Lines are matched by reference like gates and annotations, with vertex 1 when
            // tracking the definition point and the center otherwise.
            foreach (PlotLine plotLine in view.PlotDisplay.PlotSurface.GateLayer.Lines)
            {
                if (object.ReferenceEquals(plotLine.Tag, modelLine))
                {
                    if (trackDefinitionPoint)
                    {
                        return new KP.PlotLineShapeHandle(plotLine, KP.PlotElementHandleType.Vertex, 1);
                    }

                    return new KP.PlotLineShapeHandle(plotLine, KP.PlotElementHandleType.Center);
                }
            }

            return null;
        }

        /// <summary>
        /// There is no search here: the layer exposes a single cell cycle peak marker, and a handle
        /// is returned only when its Tag, cast to CellCyclePeakEnum, equals the requested peak;
        /// otherwise null.
        /// </summary>
        public static KP.PlotElementHandle GetCellCyclePeakSelectHandle(this PlotSheetItemView view, KM.CellCyclePeakEnum peak, bool trackDefinitionPoint)
        {
            KP.CellCyclePeakMarker peakMarker = view.PlotDisplay.PlotSurface.GateLayer.CellCyclePeakMarker;
            if ((KM.CellCyclePeakEnum) peakMarker.Tag == peak)
            {
                if (trackDefinitionPoint)
                {
                    return new KP.CellCyclePeakMarkerHandle(peakMarker, KP.PlotElementHandleType.Vertex, 1);
                }

                return new KP.CellCyclePeakMarkerHandle(peakMarker, KP.PlotElementHandleType.Center);
            }

            return null;
        }

        #endregion

        #region CreatePlotGateHandleVisitor

        /// <summary>
        /// Visitor over model gate types that builds the handle for the plot gate tagged with the
        /// visited model gate; one instance serves one lookup, since Result is only assigned by
        /// Visit and never reset.
        /// </summary>
        private class CreatePlotGateHandleVisitor : KM.IGateVisitor
        {
            #region Constants

            /// <summary>
            /// Default vertex indices used when the item definition is tracked and no constraint
            /// fixes the handle: 3 for elliptical and rectangular gates, 1 for linear gates.
            /// </summary>
            private const int Default_Elliptical_Vertex = 3;
            private const int Default_Linear_Vertex = 1;
            private const int Default_Rectangle_Vertex = 3;

            #endregion

            #region Properties

            /// <summary>
            /// Null until a Visit overload assigns it.
            /// </summary>
            public KP.PlotElementHandle Result { get; private set; }

            #endregion

            #region Fields

            /// <summary>
            /// Copied from the caller's trackDefinitionPoint; true selects a vertex handle instead
            /// of a center handle wherever no constraint takes precedence.
            /// </summary>
            private bool ForItemDefinition;

            private PlotSheetItemView View;
            #endregion

            #region Constructor

            internal CreatePlotGateHandleVisitor(PlotSheetItemView view, bool forItemDefinition)
            {
                this.View = view;
                this.ForItemDefinition = forItemDefinition;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Returns null when no plot gate is tagged with this model gate.
            /// </summary>
            internal KP.PlotGate GetPlotGate(KM.Gate modelGate)
            {
                // Same reference match on Tag as the public lookups; each Visit overload calls
                // this again and casts the result with as to the plot gate class it expects.
                foreach (KP.PlotGate gate in this.View.PlotDisplay.PlotSurface.GateLayer.Gates)
                {
                    if (object.ReferenceEquals(gate.Tag, modelGate))
                    {
                        return gate;
                    }
                }

                return null;
            }

            public void Visit(KM.BooleanGate gate)
            {
                // Boolean gates have no handle to build, so once a tagged plot gate is found for
                // one, GetPlotGateHandle throws InvalidOperationException.
                throw new InvalidOperationException();
            }

            public void Visit(KM.EllipticalGate gate)
            {
                KP.EllipsePlotGate ellipse = this.GetPlotGate(gate) as KP.EllipsePlotGate;

                if (this.ForItemDefinition)
                {
                    this.Result = new KP.EllipsePlotGateHandle(ellipse, KP.PlotElementHandleType.Vertex, Default_Elliptical_Vertex);
                }
                else
                {
                    this.Result = new KP.EllipsePlotGateHandle(ellipse, KP.PlotElementHandleType.Center);
                }
            }

            public void Visit(KM.LinearGate gate)
            {
                KP.LinearPlotGate linearGate = this.GetPlotGate(gate) as KP.LinearPlotGate;

                // A vertical constraint takes precedence over the definition flag: the vertex
                // index comes from the plot gate's segment through
                // LinearGateVisual.GetVerticalIndex, whether or not the definition is tracked.
                if (gate.VerticalConstraint != null)
                {
                    int index = KP.LinearGateVisual.GetVerticalIndex(linearGate.Segment);
                    this.Result = new KP.LinearPlotGateHandle(linearGate, KP.PlotElementHandleType.Vertex, index);
                }
                else if (this.ForItemDefinition)
                {
                    this.Result = new KP.LinearPlotGateHandle(linearGate, KP.PlotElementHandleType.Vertex, Default_Linear_Vertex);
                }
                else
                {
                    this.Result = new KP.LinearPlotGateHandle(linearGate, KP.PlotElementHandleType.Center);
                }
            }

            public void Visit(KM.PolygonalGate gate)
            {
                KP.PolygonPlotGate polygon = this.GetPlotGate(gate) as KP.PolygonPlotGate;

                // Hinged and staggered constraints both produce an Intersection handle at the
                // polygon's QuadrantHandleIndex, ahead of the definition flag.
                if (gate.HingedGateConstraint != null)
                {
                    this.Result = new KP.PolygonPlotGateHandle(polygon, KP.PlotElementHandleType.Intersection, polygon.QuadrantHandleIndex);
                }
                else if (gate.StaggeredGateConstraint != null)
                {
                    this.Result = new KP.PolygonPlotGateHandle(polygon, KP.PlotElementHandleType.Intersection, polygon.QuadrantHandleIndex);
                }
                else if(this.ForItemDefinition)
                {
                    // While the definition is tracked, the last vertex is used; for a gate with 5
                    // points the index is 4.
                    this.Result = new KP.PolygonPlotGateHandle(polygon, KP.PlotElementHandleType.Vertex, gate.Points.Count - 1);
                }
                else
                {
                    this.Result = new KP.PolygonPlotGateHandle(polygon, KP.PlotElementHandleType.Center);
                }
            }

            /// <summary>
            /// Same handle choice as EllipticalGate, since both map to an EllipsePlotGate.
            /// </summary>
            public void Visit(KM.RadarEllipticalGate gate)
            {
                KP.EllipsePlotGate ellipse = this.GetPlotGate(gate) as KP.EllipsePlotGate;

                if (this.ForItemDefinition)
                {
                    this.Result = new KP.EllipsePlotGateHandle(ellipse, KP.PlotElementHandleType.Vertex, Default_Elliptical_Vertex);
                }
                else
                {
                    this.Result = new KP.EllipsePlotGateHandle(ellipse, KP.PlotElementHandleType.Center);
                }
            }

            public void Visit(KM.RadarPolygonalGate gate)
            {
                KP.PolygonPlotGate polygon = this.GetPlotGate(gate) as KP.PolygonPlotGate;

                // Radar polygons skip the constraint checks and use the same last-vertex rule as
                // PolygonalGate.
                if (this.ForItemDefinition)
                {
                    this.Result = new KP.PolygonPlotGateHandle(polygon, KP.PlotElementHandleType.Vertex, gate.Points.Count - 1);
                }
                else
                {
                    this.Result = new KP.PolygonPlotGateHandle(polygon, KP.PlotElementHandleType.Center);
                }
            }

            public void Visit(KM.RadarRectangularGate gate)
            {
                KP.RectanglePlotGate rectangle = this.GetPlotGate(gate) as KP.RectanglePlotGate;

                // Radar rectangles skip the constraint checks and follow the plain
                // definition-or-center rule.
                if (this.ForItemDefinition)
                {
                    this.Result = new KP.RectanglePlotGateHandle(rectangle, KP.PlotElementHandleType.Vertex, Default_Rectangle_Vertex);
                }
                else
                {
                    this.Result = new KP.RectanglePlotGateHandle(rectangle, KP.PlotElementHandleType.Center);
                }
            }

            public void Visit(KM.RectangularGate gate)
            {
                KP.RectanglePlotGate rectangle = this.GetPlotGate(gate) as KP.RectanglePlotGate;

                // A quadrant constraint always yields a vertex handle whose index depends on the
                // plot rectangle's quadrant, even when the definition point is not tracked.
                if (gate.QuadrantGateConstraint != null)
                {
                    // Mapping: TopLeft gives 2, BottomLeft 1, BottomRight 3 and TopRight 0; a
                    // Quadrant value outside these four leaves Result null.
                    switch (rectangle.Quadrant)
                    {
                        case KP.Quadrant.TopLeft:
                            this.Result = new KP.RectanglePlotGateHandle(rectangle, KP.PlotElementHandleType.Vertex, 2);
                            break;

                        case KP.Quadrant.BottomLeft:
                            this.Result = new KP.RectanglePlotGateHandle(rectangle, KP.PlotElementHandleType.Vertex, 1);
                            break;

                        case KP.Quadrant.BottomRight:
                            this.Result = new KP.RectanglePlotGateHandle(rectangle, KP.PlotElementHandleType.Vertex, 3);
                            break;

                        case KP.Quadrant.TopRight:
                            this.Result = new KP.RectanglePlotGateHandle(rectangle, KP.PlotElementHandleType.Vertex, 0);
                            break;
                    }
                }
                else if (this.ForItemDefinition)
                {
                    this.Result = new KP.RectanglePlotGateHandle(rectangle, KP.PlotElementHandleType.Vertex, Default_Rectangle_Vertex);
                }
                else
                {
                    this.Result = new KP.RectanglePlotGateHandle(rectangle, KP.PlotElementHandleType.Center);
                }
            }

            #endregion
        }

        #endregion
    }
}
