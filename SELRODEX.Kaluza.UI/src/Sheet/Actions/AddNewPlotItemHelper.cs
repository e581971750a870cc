/*
 * Creates new gates, gate constraints, overlay markers, cell-cycle peak selections and zoom-in
 * markers on a plot sheet from coordinates the caller supplies. Each single gate is added to
 * protocol.Gates under a name from GenerateNextName().Base, then its geometry is set, then its
 * coloring: with colorEnabled a new color comes from SetIsColorEnabledAction.GetNewGateColor and
 * enabling is left to CanEnableGate, otherwise coloring is switched off. Constraint builders add
 * through protocol.GateConstraints and switch coloring off on the gates they expose. Zoom-in
 * markers record the range shown before them, taken from the previous zoom marker or the axis
 * scale, alongside the new rounded range.
 */
using System;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
	/// <summary>
	/// Helper class encapsulating functionality used when adding a new sheet item to the current plot sheet
	/// </summary>
	public static class AddNewPlotItemHelper
	{
		/// <summary>
		/// Creates a new elliptical gate, with default settings
		/// </summary>
		public static EllipticalGate CreateEllipticalGate(Protocol protocol, DataSetRef dataSet, bool colorEnabled, double centerX, double centerY, double radiusX, double radiusY)
		{
			// The gate is added to the protocol's gate collection before its geometry is set, so
			// it is already part of the protocol while X, Y (center) and A, B (radii along x and
			// y) are filled in.
			EllipticalGate ellipticalGate = protocol.Gates.AddEllipticalGate(dataSet, protocol.Gates.GenerateNextName().Base);
			ellipticalGate.X = centerX;
			ellipticalGate.Y = centerY;
			ellipticalGate.A = radiusX;
			ellipticalGate.B = radiusY;
			if (colorEnabled)
			{
				// The color is assigned before CanEnableGate is asked, so that check sees the gate
				// with its new color; if it returns false the gate keeps the color but stays
				// disabled.
				ellipticalGate.Color = SetIsColorEnabledAction.GetNewGateColor(protocol);
				ellipticalGate.IsColorEnabled = SetIsColorEnabledAction.CanEnableGate(ellipticalGate);
			}
			else
			{
				ellipticalGate.IsColorEnabled = false;
			}
			return ellipticalGate;
		}

		/// <summary>
		/// Creates a new radar elliptical gate, with default settings
		/// </summary>
		public static RadarEllipticalGate CreateRadarEllipticalGate(Protocol protocol, DataSetRef dataSet, bool colorEnabled, double centerX, double centerY, double radiusX, double radiusY)
		{
			// Same sequence as the elliptical gate, only added through AddRadarEllipticalGate and
			// returning the radar type.
			RadarEllipticalGate radarEllipticalGate = protocol.Gates.AddRadarEllipticalGate(dataSet, protocol.Gates.GenerateNextName().Base);
			radarEllipticalGate.X = centerX;
			radarEllipticalGate.Y = centerY;
			radarEllipticalGate.A = radiusX;
			radarEllipticalGate.B = radiusY;
			if (colorEnabled)
			{
				radarEllipticalGate.Color = SetIsColorEnabledAction.GetNewGateColor(protocol);
				radarEllipticalGate.IsColorEnabled = SetIsColorEnabledAction.CanEnableGate(radarEllipticalGate);
			}
			else
			{
				radarEllipticalGate.IsColorEnabled = false;
			}
			return radarEllipticalGate;
		}

		/// <summary>
		/// Creates a new four linear gates (2 constraint pairs), with default settings
		/// </summary>
		public static HingedGateConstraint CreateHingedGates(Protocol protocol, DataSetRef dataSet, double centerX, double centerY, double xmin, double xmax, double ymin, double ymax)
		{
			// Geometry goes straight into AddHingedGateConstraint instead of being set afterwards,
			// and no name is generated here.
			HingedGateConstraint hingedGateConstraint = protocol.GateConstraints.AddHingedGateConstraint(dataSet, centerX, centerY, xmin, xmax, ymin, ymax);
			// There is no colorEnabled parameter: coloring is switched off on all four corner
			// gates whatever the caller wants.
			hingedGateConstraint.LowerLeft.IsColorEnabled = false;
			hingedGateConstraint.LowerRight.IsColorEnabled = false;
			hingedGateConstraint.UpperLeft.IsColorEnabled = false;
			hingedGateConstraint.UpperRight.IsColorEnabled = false;
			return hingedGateConstraint;
		}

		/// <summary>
		/// Creates a new four linear gates (2 constraint pairs), with default settings
		/// </summary>
		public static StaggeredGateConstraint CreateStaggeredGates(Protocol protocol, DataSetRef dataSet, double centerX, double centerY, double xmin, double xmax, double ymin, double ymax)
		{
			// Identical to CreateHingedGates except for the Add call, so both methods must be kept
			// in step when one changes.
			StaggeredGateConstraint staggeredGateConstraint = protocol.GateConstraints.AddStaggeredGateConstraint(dataSet, centerX, centerY, xmin, xmax, ymin, ymax);
			staggeredGateConstraint.LowerLeft.IsColorEnabled = false;
			staggeredGateConstraint.LowerRight.IsColorEnabled = false;
			staggeredGateConstraint.UpperLeft.IsColorEnabled = false;
			staggeredGateConstraint.UpperRight.IsColorEnabled = false;
			return staggeredGateConstraint;
		}

		/// <summary>
		/// Creates a new linear gate, with default settings
		/// </summary>
		public static LinearGate CreateLinearGate(Protocol protocol, DataSetRef dataSet, bool colorEnabled, double x0, double x1, double y)
		{
			// x0 and x1 are the two ends of the gate and y its single vertical position.
			LinearGate linearGate = protocol.Gates.AddLinearGate(dataSet, protocol.Gates.GenerateNextName().Base);
			linearGate.X0 = x0;
			linearGate.X1 = x1;
			linearGate.Y = y;
			if (colorEnabled)
			{
				linearGate.Color = SetIsColorEnabledAction.GetNewGateColor(protocol);
				linearGate.IsColorEnabled = SetIsColorEnabledAction.CanEnableGate(linearGate);
			}
			else
			{
				linearGate.IsColorEnabled = false;
			}
			return linearGate;
		}

		/// <summary>
		/// Creates a new linear overlay marker, with default settings
		/// </summary>
		public static OverlayMarker CreateOverlayMarker(OverlaySheetItem overlay, double x0, double x1, double y)
		{
			// The name comes from the overlay's own marker collection, not from the protocol's
			// gates, and markers get no color handling.
			OverlayMarker newOverlayMarker = overlay.Markers.Add(overlay.Markers.GenerateNextName());
			newOverlayMarker.X0 = x0;
			newOverlayMarker.X1 = x1;
			newOverlayMarker.Y = y;
			return newOverlayMarker;
		}

		/// <summary>
		/// Creates a new polygon gate, with default settings
		/// </summary>
		public static PolygonalGate CreatePolygonGate(Protocol protocol, DataSetRef dataSet, bool colorEnabled, double x, double y)
		{
			// The same point is added twice, so the polygon starts with two vertices at the click
			// position, unlike the freehand gate, which starts with one.
			PolygonalGate polygonalGate = protocol.Gates.AddPolygonalGate(dataSet, protocol.Gates.GenerateNextName().Base);
			polygonalGate.Points.Add(new PointM(x, y));
			polygonalGate.Points.Add(new PointM(x, y));
			if (colorEnabled)
			{
				polygonalGate.Color = SetIsColorEnabledAction.GetNewGateColor(protocol);
				polygonalGate.IsColorEnabled = SetIsColorEnabledAction.CanEnableGate(polygonalGate);
			}
			else
			{
				// Only reached when colorEnabled is false, so this assigns false, as the ellipse
				// and linear builders do explicitly.
				polygonalGate.IsColorEnabled = colorEnabled;
			}
			return polygonalGate;
		}

		/// <summary>
		/// Creates a new Radar polygon gate, with default settings
		/// </summary>
		public static RadarPolygonalGate CreateRadarPolygonGate(Protocol protocol, DataSetRef dataSet, bool colorEnabled, double x, double y)
		{
			RadarPolygonalGate radarPolygonalGate = protocol.Gates.AddRadarPolygonalGate(dataSet, protocol.Gates.GenerateNextName().Base);
			radarPolygonalGate.Points.Add(new PointM(x, y));
			radarPolygonalGate.Points.Add(new PointM(x, y));
			if (colorEnabled)
			{
				radarPolygonalGate.Color = SetIsColorEnabledAction.GetNewGateColor(protocol);
				radarPolygonalGate.IsColorEnabled = SetIsColorEnabledAction.CanEnableGate(radarPolygonalGate);
			}
			else
			{
				radarPolygonalGate.IsColorEnabled = colorEnabled;
			}
			return radarPolygonalGate;
		}

		/// <summary>
		/// Create a new freehand gate by adding a polygon gate with a single vertex
		/// </summary>
		public static PolygonalGate CreateFreehandGate(Protocol protocol, DataSetRef dataSet, bool colorEnabled, double x, double y)
		{
			// A freehand gate is a plain PolygonalGate; it differs from CreatePolygonGate only in
			// starting with one vertex and hiding its vertices.
			PolygonalGate freehandGate = protocol.Gates.AddPolygonalGate(dataSet, protocol.Gates.GenerateNextName().Base);
			PointM p = new PointM(x, y);
			freehandGate.Points.Add(p);
			// Vertex markers are hidden for freehand gates.
			freehandGate.ShowVertices = false;
			if (colorEnabled)
			{
				freehandGate.Color = SetIsColorEnabledAction.GetNewGateColor(protocol);
				freehandGate.IsColorEnabled = SetIsColorEnabledAction.CanEnableGate(freehandGate);
			}
			else
			{
				freehandGate.IsColorEnabled = colorEnabled;
			}
			return freehandGate;
		}

		/// <summary>
		/// Create a new radar freehand gate by adding a polygon gate with a single vertex
		/// </summary>
		public static RadarPolygonalGate CreateRadarFreehandGate(Protocol protocol, DataSetRef dataSet, bool colorEnabled, double x, double y)
		{
			// Radar counterpart of CreateFreehandGate, built on a RadarPolygonalGate.
			RadarPolygonalGate freehandGate = protocol.Gates.AddRadarPolygonalGate(dataSet, protocol.Gates.GenerateNextName().Base);
			PointM p = new PointM(x, y);
			freehandGate.Points.Add(p);
			freehandGate.ShowVertices = false;
			if (colorEnabled)
			{
				freehandGate.Color = SetIsColorEnabledAction.GetNewGateColor(protocol);
				freehandGate.IsColorEnabled = SetIsColorEnabledAction.CanEnableGate(freehandGate);
			}
			else
			{
				freehandGate.IsColorEnabled = colorEnabled;
			}
			return freehandGate;
		}

		/// <summary>
		/// Creates a new four linear gates (2 constraint pairs), with default settings
		/// </summary>
		public static QuadrantGateConstraint CreateQuadrantGates(Protocol protocol, DataSetRef dataSet, double centerX, double centerY)
		{
			// A quadrant constraint needs only the center point, unlike the hinged and staggered
			// ones, which also take x and y limits.
			QuadrantGateConstraint quadrantGateConstraint = protocol.GateConstraints.AddQuadrantGateConstraint(dataSet, centerX, centerY);
			quadrantGateConstraint.LowerLeft.IsColorEnabled = false;
			quadrantGateConstraint.LowerRight.IsColorEnabled = false;
			quadrantGateConstraint.UpperLeft.IsColorEnabled = false;
			quadrantGateConstraint.UpperRight.IsColorEnabled = false;
			return quadrantGateConstraint;
		}

		/// <summary>
		/// Creates a new two linear gates, with default settings
		/// </summary>
		public static VerticalGateConstraint CreateVerticalGates(Protocol protocol, DataSetRef dataSet, double centerX, double centerY, double xMin, double xMax)
		{
			// Yields two gates, Left and Right, split around the center within xMin..xMax; both
			// start with coloring off.
			VerticalGateConstraint verticalGateConstraint = protocol.GateConstraints.AddVerticalGateConstraint(dataSet, centerX, centerY, xMin, xMax);
			verticalGateConstraint.Left.IsColorEnabled = false;
			verticalGateConstraint.Right.IsColorEnabled = false;
			return verticalGateConstraint;
		}

		/// <summary>
		/// Creates a new rectangular gate, with default settings
		/// </summary>
		public static RectangularGate CreateRectangularGate(Protocol protocol, DataSetRef dataSet, bool colorEnabled, double x0, double y0, double x1, double y1)
		{
			// Parameters arrive as x0, y0, x1, y1 but are stored as corner pairs X0/X1 and Y0/Y1.
			RectangularGate rectangularGate = protocol.Gates.AddRectangularGate(dataSet, protocol.Gates.GenerateNextName().Base);
			rectangularGate.X0 = x0;
			rectangularGate.X1 = x1;
			rectangularGate.Y0 = y0;
			rectangularGate.Y1 = y1;
			if (colorEnabled)
			{
				rectangularGate.Color = SetIsColorEnabledAction.GetNewGateColor(protocol);
				rectangularGate.IsColorEnabled = SetIsColorEnabledAction.CanEnableGate(rectangularGate);
			}
			else
			{
				rectangularGate.IsColorEnabled = colorEnabled;
			}
			return rectangularGate;
		}

		/// <summary>
		/// Creates a new Radar rectangular gate, with default settings
		/// </summary>
		public static RadarRectangularGate CreateRadarRectangularGate(Protocol protocol, DataSetRef dataSet, bool colorEnabled, double x0, double y0, double x1, double y1)
		{
			// Radar counterpart of CreateRectangularGate with the same corner mapping.
			RadarRectangularGate radarRectangularGate = protocol.Gates.AddRadarRectangularGate(dataSet, protocol.Gates.GenerateNextName().Base);
			radarRectangularGate.X0 = x0;
			radarRectangularGate.X1 = x1;
			radarRectangularGate.Y0 = y0;
			radarRectangularGate.Y1 = y1;
			if (colorEnabled)
			{
				radarRectangularGate.Color = SetIsColorEnabledAction.GetNewGateColor(protocol);
				radarRectangularGate.IsColorEnabled = SetIsColorEnabledAction.CanEnableGate(radarRectangularGate);
			}
			else
			{
				radarRectangularGate.IsColorEnabled = colorEnabled;
			}
			return radarRectangularGate;
		}

		/// <summary>
		/// Select G1 Peak Marker
		/// </summary>
		public static CellCyclePeakEnum SelectG1Peak(SheetItem item, double x0, double x1, double y0)
		{
			// Any item that is not a CellCyclePlotSheetItem, including null, returns None and
			// nothing is changed.
			CellCyclePlotSheetItem cellCyclePlotItem = item as CellCyclePlotSheetItem;
			if (cellCyclePlotItem == null)
			{
				return CellCyclePeakEnum.None;
			}
			
			cellCyclePlotItem.G1Min = x0;
			cellCyclePlotItem.G1Max = x1;
			// PeakY is shared by both peaks, so whichever of SelectG1Peak or SelectG2Peak runs
			// last decides it.
			cellCyclePlotItem.PeakY = y0;
			cellCyclePlotItem.SelectPeak = CellCyclePeakEnum.G1Peak;

			// The result is read back from the property rather than returned as the constant.
			return cellCyclePlotItem.SelectPeak;
		}

		/// <summary>
		/// Select G2 Peak Marker
		/// </summary>
		public static CellCyclePeakEnum SelectG2Peak(SheetItem item, double x0, double x1, double y0)
		{
			// Mirrors SelectG1Peak but writes the G2 range.
			CellCyclePlotSheetItem cellCyclePlotItem = item as CellCyclePlotSheetItem;
			if (cellCyclePlotItem == null)
			{
				return CellCyclePeakEnum.None;
			}
			
			cellCyclePlotItem.G2Min = x0;
			cellCyclePlotItem.G2Max = x1;
			cellCyclePlotItem.PeakY = y0;
			cellCyclePlotItem.SelectPeak = CellCyclePeakEnum.G2Peak;

			return cellCyclePlotItem.SelectPeak;
		}

		/// <summary>
		/// Create a new Zoom in marker
		/// </summary>
		public static ZoomInMarker CreateZoomInMarker(SheetItem siPlotItem, double x0, double x1, double y0, double y1)
		{
			// Stays null for radar and overlay items; other unsupported item types return null
			// earlier.
			ZoomInMarker result = null;
			IPlotAxis axisX = null;
			IPlotAxis axisY = null;

			HistogramPlotSheetItem histogramPlotSheetItem = siPlotItem as HistogramPlotSheetItem;
			if (histogramPlotSheetItem != null)
			{
				axisX = histogramPlotSheetItem.Axis;

				double previousX0 = 0;
				double previousX1 = 0;

				// The range shown before this zoom comes from the last marker when it is a linear
				// one; otherwise from the axis scale limits, e.g. coefficients Min 0 and Max 1024
				// give PreviousX0 0 and PreviousX1 1024. With no measurement on the axis both stay
				// 0.
				var previousLinearMarker = histogramPlotSheetItem.ZoomMarkers.GetLastMarker() as LinearZoomInMarker;
				if (previousLinearMarker == null)
				{
					if (axisX.Measurement != null)
					{
						previousX0 = axisX.Measurement.ScaleCoefficients[axisX.Scale].Min;
						previousX1 = axisX.Measurement.ScaleCoefficients[axisX.Scale].Max;
					}
				}
				else
				{
					previousX0 = previousLinearMarker.WorldX0;
					previousX1 = previousLinearMarker.WorldX1;
				}

				// If the collection does not hand back a LinearZoomInMarker the method returns
				// null and no fields are set.
				LinearZoomInMarker newLinearMarker = histogramPlotSheetItem.ZoomMarkers.Create(ZoomInMarkerType.Linear) as LinearZoomInMarker;
				if (newLinearMarker == null)
					return null;

				newLinearMarker.SetXAxisInformation(axisX);
				newLinearMarker.SetMeasurementName(axisX.MeasurementName);
				newLinearMarker.PreviousX0 = previousX0;
				newLinearMarker.PreviousX1 = previousX1;
				// Math.Round rounds to the nearest whole number with ties to even, so 12.5 becomes
				// 12 and 13.5 becomes 14; Y is stored unrounded for histograms.
				newLinearMarker.X0 = Math.Round(x0);
				newLinearMarker.X1 = Math.Round(x1);
				newLinearMarker.Y = y0;

				result = newLinearMarker;
			}
			else 
			if (siPlotItem is RadarPlotSheetItem || siPlotItem is OverlaySheetItem)
			{
				result = null;
			}
			else
			{
				double previousX0 = 0;
				double previousX1 = 0;
				double previousY0 = 0;
				double previousY1 = 0;

				// Only scatter plots get a rectangle marker; any other item type returns null
				// here.
				ScatterPlotSheetItem scatterPlotSheetItem = siPlotItem as ScatterPlotSheetItem;
				if (scatterPlotSheetItem != null)
				{
					axisX = scatterPlotSheetItem.XAxis;
					axisY = scatterPlotSheetItem.YAxis;
				}
				else
				{
					return null;
				}

				// Each axis falls back to its own scale limits independently, so one axis without
				// a measurement keeps zeros while the other is filled.
				var previousRectangleMarker = siPlotItem.ZoomMarkers.GetLastMarker() as RectangleZoomInMarker;
				if (previousRectangleMarker == null)
				{
					if (axisX.Measurement != null)
					{
						previousX0 = axisX.Measurement.ScaleCoefficients[axisX.Scale].Min;
						previousX1 = axisX.Measurement.ScaleCoefficients[axisX.Scale].Max;
					}

					if (axisY.Measurement != null)
					{
						previousY0 = axisY.Measurement.ScaleCoefficients[axisY.Scale].Min;
						previousY1 = axisY.Measurement.ScaleCoefficients[axisY.Scale].Max;
					}
				}
				else
				{
					previousX0 = previousRectangleMarker.WorldX0;
					previousX1 = previousRectangleMarker.WorldX1;
					previousY0 = previousRectangleMarker.WorldY0;
					previousY1 = previousRectangleMarker.WorldY1;
				}

				// As in the histogram branch, a non-rectangle result returns null before any axis
				// information is set.
				RectangleZoomInMarker newRectangleMarker = siPlotItem.ZoomMarkers.Create(ZoomInMarkerType.Rectangle) as RectangleZoomInMarker;
				if (newRectangleMarker == null)
					return null;

				newRectangleMarker.SetXAxisInformation(axisX);
				newRectangleMarker.SetYAxisInformation(axisY);
				// The x and y measurement names are set separately so the marker knows both axes.
				newRectangleMarker.SetMeasurementName(axisX.MeasurementName);
				newRectangleMarker.SetYMeasurementName(axisY.MeasurementName);
				newRectangleMarker.PreviousX0 = previousX0;
				newRectangleMarker.PreviousX1 = previousX1;
				newRectangleMarker.PreviousY0 = previousY0;
				newRectangleMarker.PreviousY1 = previousY1;
				// All four corners are rounded to whole numbers with ties to even, unlike the
				// histogram branch, which leaves Y as given.
				newRectangleMarker.X0 = Math.Round(x0);
				newRectangleMarker.X1 = Math.Round(x1);
				newRectangleMarker.Y0 = Math.Round(y0);
				newRectangleMarker.Y1 = Math.Round(y1);

				result = newRectangleMarker; 
			}

			return result;
		}

	}
}
