/*
 * Holds one histogram's bin values, and optionally per-gate bin subsets, and turns raw integer
 * counts into display values. Load replaces the bins and Total, then optionally rescales to
 * percent of Total or to a fixed peak, and smooths with a centred moving mean. Maximum comes from
 * the bins inside the clip range. SetAxisScale uses Maximum to choose the value axis top. The Draw
 * methods build StreamGeometry outlines from the bins mapped through that axis, either whole, as a
 * slice between two pixel positions, as gate overlays, or offset for stacked overlays. Load the
 * main data before LoadGatesData, since gate percent scaling divides by Total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using System.Windows;
using System.Windows.Media;

using SELRODEX.MicroMvvm;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Compute;

namespace SELRODEX.Kaluza.Plot {
    public sealed class HistogramData {
        /// <summary>
        /// Main histogram bins, replaced wholesale by Load(int[]); Data exposes them read-only.
        /// </summary>
        private List<double> Bins = new List<double>();
        private bool _ClipChannels = true;
        private bool _Smooth = true;
        private int _FilterWidth = PlotConstants.DefaultMeanFilterWidth;
        private double _AxisScaleMargin = PlotConstants.DefaultScaleMargin;

        /// <summary>
        /// Loaded gate histograms, plus gates of the current layer keyed by engine id. DrawGates
        /// draws a gate whose id is in that dictionary as a slice of the main histogram instead of
        /// its own bins.
        /// </summary>
        private List<HistogramGateData> _GateDataList = new List<HistogramGateData>();
        private Dictionary<int, LinearPlotGate> _CurLayerGateList = new Dictionary<int, LinearPlotGate>();

        /// <summary>
        /// Gates without an EngineId are ignored. Dictionary.Add throws if the same EngineId is
        /// added twice before ClearCurLayerGateList.
        /// </summary>
        public void AddCurLayerGate(LinearPlotGate plotGate)
        {
            if (plotGate.EngineId != null)
            {
                _CurLayerGateList.Add(plotGate.EngineId.Value, plotGate);
            }
        }

        public void ClearCurLayerGateList()
        {
            _CurLayerGateList.Clear();
        }

        public IList<double> Data {
            get { return Bins.AsReadOnly(); }
        }

        /// <summary>
        /// Largest display bin value within the clip range, or a fixed constant in percent-of-max
        /// mode. A zero value makes SetAxisScale fall back to a default axis maximum.
        /// </summary>
        public double Maximum {
            get;
            private set;
        }

        /// <summary>
        /// Sum of the raw main-histogram counts; it is the divisor for percent scaling of both the
        /// main and the gate bins.
        /// </summary>
        public double Total {
            get;
            private set;
        }

        public IList<HistogramGateData> GateDataSet
        {
            get { return _GateDataList.AsReadOnly(); }
        }

        public bool IsPercentScale {
            get;
            set;
        }

        public bool IsPercentMaxScale {
            get;
            set;
        }

        public bool ClipChannels {
            get { return _ClipChannels; }
            set { _ClipChannels = value; }
        }

        public bool Smooth {
            get { return _Smooth; }
            set { _Smooth = value; }
        }

        /// <summary>
        /// Must be odd so the mean window has one centre bin and FilterWidth/2 neighbours on each
        /// side. For example, 5 averages bins i-2 through i+2. Zero, negative and even values
        /// throw.
        /// </summary>
        public int FilterWidth {
            get { return _FilterWidth; }
            set {
                if(value <= 0 || (value & 0x01) == 0) {
                    throw new ArgumentException("Filter width must be a positive odd integer!");
                }
                _FilterWidth = value;
            }
        }

        /// <summary>
        /// Values below 1 would put the axis top below the data peak, so they are rejected.
        /// </summary>
        public double AxisScaleMargin {
            get { return _AxisScaleMargin; }
            set {
                if(value < 1d) {
                    throw new ArgumentException("Axis margin must be greater than or equal to 1.0!");
                }
                _AxisScaleMargin = value;
            }
        }

        /// <summary>
        /// Mutli-color Histograms
        /// </summary>
        public ColorMode ColorMode
        {
            get;
            set;
        }

        /// <summary>
        /// Mutli-color Histograms
        /// </summary>
        public Byte Opacity
        {
            get;
            set;
        }


        /// <summary>
        /// A null array leaves the previous gate data untouched, while an empty array clears it.
        /// The gate list is rebuilt from scratch on each non-null call.
        /// </summary>
        public void LoadGatesData(int[][] rawGateData)
        {
            if (rawGateData != null)
            {
                _GateDataList.Clear();
                int gateCount = rawGateData.Length;

                if (rawGateData.Length > 0)
                {
                    // When percent scaling is on but no main data has set Total, Total becomes the
                    // largest per-gate sum of all elements after the first. Without this, the
                    // percent division would have no usable total.
                    if (IsPercentScale && (this.Total <= 0.0))
                    {
                        for (int iGate = 0; iGate < gateCount; iGate++)
                        {
                            double gateTotal = 0.0;
                            int[] gate = rawGateData[iGate];
                            int iCount = (gate != null) ? gate.Length - 1 : 0;
                            if (iCount > 0)
                            {
                                for (int i = 1; i <= iCount; i++)
                                {
                                    gateTotal += gate[i];
                                }
                            }
                            this.Total = Math.Max(this.Total, gateTotal);
                        }
                    }

                    for (int i = 0; i < gateCount; i++)
                    {
                        LoadGateData(rawGateData[i]);
                    }
                }
            }
        }


        /// <summary>
        /// Layout is two header values, passed as the first two HistogramGateData arguments,
        /// followed by bin counts from index 2. A null array, or one with fewer than two elements,
        /// adds nothing.
        /// </summary>
        public void LoadGateData(int[] rawData)
        {
            int count = (rawData != null) ? rawData.Length : 1;
            if (count > 1)
            {
                List<double> binData = Load(rawData, 2, count, false);
                HistogramGateData hgd = new HistogramGateData(rawData[0], rawData[1], binData, Opacity);
                _GateDataList.Add(hgd);
            }
        }

        /// <summary>
        /// Maximum is reset here rather than in the core Load. Gate loads therefore keep raising
        /// the Maximum left by the main data instead of replacing it.
        /// </summary>
        public void Load(int[] rawData)
        {
            this.Maximum = 0.0;
            int count = (rawData != null) ? rawData.Length : 0;
            if (count > 0)
            {
                Load(rawData, 0, count, true);
                
            }
        }

        /// <summary>
        /// iCount is an end index, not a length: bins are read from iStartIndex up to iCount-1.
        /// isInputGate true means the main histogram, which replaces Bins and recomputes Total;
        /// false builds a separate list for a gate and leaves Total as is.
        /// </summary>
        public List<double> Load(int[] rawData, int iStartIndex, int iCount, bool isInputGate)
        {
            List<double> tmpbins;
            if (isInputGate)
            {
                this.Bins = new List<double>(iCount);
                tmpbins = this.Bins;
                this.Total = 0.0;
            }
            else
            {
                tmpbins = new List<double>();
            }

            for (int i = iStartIndex; i < iCount; i++)
            {
                int val = rawData[i];
                tmpbins.Add((double)val);
                if (isInputGate)
                {
                    this.Total += val;
                }
            }

            // An all-zero main histogram stops here with Maximum 0. This skips percent division by
            // zero and lets SetAxisScale pick its default.
            if (isInputGate && DoubleUtilities.IsZero(this.Total))
            {
                this.Maximum = 0.0;
                return tmpbins;
            }

            // Each bin becomes its share of Total. For example, 25 counts out of a Total of 200
            // become 12.5.
            if(IsPercentScale) {
                for(int i = 0; i < tmpbins.Count; i++) {
                    tmpbins[i] = tmpbins[i] * 100d / this.Total;
                }
            }

            int firstIndex = 0;
            int lastIndex = tmpbins.Count;
            // With clipping, the first and last bins are excluded from the peak search, the
            // smoothing range and the Maximum. Edge channels often collect off-scale events and
            // would otherwise dominate the scale.
            if(ClipChannels) {
                firstIndex++;
                lastIndex--;
            }

            // Rescales so the largest non-clipped bin equals DefaultPercentMaxMaximumLimit, and
            // every bin, including clipped ones, is scaled by the same factor. The gateMax > 0
            // loop condition leaves all-zero data unchanged.
            if(IsPercentMaxScale) {
                double newMax = PlotConstants.DefaultPercentMaxMaximumLimit;
                double gateMax = 0d;
                for(int i = firstIndex; i < lastIndex; i++) {
                    double v = tmpbins[i];
                    if(gateMax < v) {
                        gateMax = v;
                    }
                }
                for(int i = 0; i < tmpbins.Count && gateMax > 0d; i++) {
                    tmpbins[i] = tmpbins[i] * (newMax / gateMax);
                }
            }

            if(Smooth) {
                // Assigning through the property resets the width to the default when the window
                // is wider than the data.
                if(FilterWidth > tmpbins.Count) {
                    FilterWidth = PlotConstants.DefaultMeanFilterWidth;
                }
				// make a copy of the data collection
                List<double> unsmoothedBins = new List<double>(tmpbins.Count);
                unsmoothedBins.AddRange(tmpbins);
                // Only bins whose full window lies inside the clip range are changed. For example,
                // with width 3, 10 bins and clipping on, bins 2 to 7 get (u[i-1]+u[i]+u[i+1])/3,
                // and bins 0, 1, 8 and 9 keep their values.
                for(int i = (firstIndex + FilterWidth / 2); i < (lastIndex - FilterWidth / 2); i++) {
                    double dSum = 0d;
                    for(int j = (i - FilterWidth / 2); j <= (i + FilterWidth / 2); j++) {
                        dSum += unsmoothedBins[j];
                    }
                    tmpbins[i] = dSum / (double)FilterWidth;
                }
            }

            // In percent-of-max mode the axis top is a fixed constant. Otherwise Maximum is the
            // largest bin from firstIndex to lastIndex-1, and it never drops below what was
            // already stored.
            if(IsPercentMaxScale) {
                this.Maximum = PlotConstants.DefaultPercentMaxScaleMaximum;
            } else {
                if(firstIndex < tmpbins.Count) {
                    this.Maximum = Math.Max(this.Maximum, tmpbins[firstIndex]);
                }
                for(int i = (firstIndex + 1); i < lastIndex; i++) {
                    double v = tmpbins[i];
                    if(this.Maximum < v) {
                        this.Maximum = v;
                    }
                }
            }

            return tmpbins;
        }

        /// <summary>
        /// Sets the value axis top from Maximum times AxisScaleMargin. It keeps the current top
        /// when the data already sits close enough below it, which avoids rescaling on small
        /// changes.
        /// </summary>
        public void SetAxisScale(ScaledAxis axis) {
            if(axis == null) {
                throw new ArgumentNullException("axis");
            }
            if(DoubleUtilities.IsZero(this.Maximum)) {
                axis.Line.WorldMax = Histogram.GetDefaultValueAxisMaximum(IsPercentScale);
                return;
            }
            // The axis is kept when Maximum lies in (WorldMax*(2-m)/m, WorldMax] and m <= 1.5. For
            // example, with m=1.2 and WorldMax=120 the threshold is 80: a Maximum of 90 keeps 120,
            // while 70 sets the top to 84.
            if(!double.IsNaN(axis.Line.WorldMax) && this.Maximum <= axis.Line.WorldMax && this.AxisScaleMargin <= 1.5d) {
                double keepAxisThreshold = axis.Line.WorldMax * (2d - this.AxisScaleMargin) / this.AxisScaleMargin;
                if(this.Maximum > keepAxisThreshold) {
                    return;
                }
            }
            double scaleMax = this.Maximum * this.AxisScaleMargin;
            // A percent axis is never set above 100, even when the margin would push it there.
            if(IsPercentScale && scaleMax > 100d) {
                scaleMax = 100d;
            }
            // display scale is controlled by 'ScaleMargin'
            axis.Line.WorldMax = scaleMax; // leave some room at the top
        }

        /// <summary>
        /// Draws each loaded gate as a filled outline over the plot area. In non-Solid mode the
        /// gate's own fill and pen override the arguments.
        /// </summary>
        public void DrawGates(DrawingContext dc, Brush brush, Pen pen, ScaledAxis axis, double width, double height)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            if (axis == null)
            {
                throw new ArgumentNullException("axis");
            }

            double w = width - 1d; // leave some room on right edge
            double h = height - 1d; // leave some room on bottom


            foreach (HistogramGateData gd in _GateDataList)
            {
                Brush drawingBrush = null;
                Pen drawingPen = null;

                // In Solid mode every gate uses the caller's brush and pen; otherwise each
                // gate's own colours take priority.
                if (this.ColorMode == ColorMode.Solid)
                {
                    drawingBrush = brush;
                    drawingPen = pen;
                }
                else
                {
                    //If the fill stroke is null default to the provided brush
                    if (gd.FillStroke == null)
                    {
                        drawingBrush = brush;
                    }
                    else
                    {
                        drawingBrush = gd.FillStroke;
                    }

                    //If the drawing pen is null default to the provided pen
                    if (gd.DrawingPen == null)
                    {
                        drawingPen = pen;
                    }
                    else
                    {
                        drawingPen = gd.DrawingPen;
                    }
                }

                // Pen thickness shifts points right and down, so the stroke is not clipped at the
                // top or left edge.
                double thickness = (drawingPen != null) ? drawingPen.Thickness : 0d;
                double halfThickness = 0.5d * thickness; // for WPF pixel offset

                StreamGeometry geom = new StreamGeometry();
                using (var ctx = geom.Open())
                {
                    // A gate belonging to the current layer is drawn by the slice Draw overload.
                    // That overload fills the main histogram between the gate's X0 and X1
                    // converted to display space, ordered left to right.
                    if (_CurLayerGateList.ContainsKey(gd.GateID))
                    {
                        LinearPlotGate plotGate = _CurLayerGateList[gd.GateID];
                        Point p1 = plotGate.Layer.LogicalToDisplay(new Point(plotGate.X0, plotGate.Y), true);
                        Point p2 = plotGate.Layer.LogicalToDisplay(new Point(plotGate.X1, plotGate.Y), true);
                        Draw(dc, drawingBrush, drawingPen, axis, width, height, Math.Min(p1.X, p2.X), Math.Max(p1.X, p2.X), (gd.DrawingPen == null));
                    }
                    else
                    {
                        // The outline starts below the baseline at the left, follows each bin,
                        // then drops below the baseline at the right. With isClosed true, the fill
                        // covers the area under the curve.
                        Point p0 = new Point(0d + halfThickness, h + 1d + thickness);
                        ctx.BeginFigure(p0, (drawingBrush != null), true);
                        IList<double> bins = gd.Data;
                        int count = gd.Data.Count;
                        IList<double> displayPositions = axis.WorldToDisplay(bins, false);
                        for (int i = 0; i < count; i++)
                        {
                            // Bins are spread evenly so the first sits at x=0 and the last at x=w.
                            // For example, 256 bins with w=510 puts bin i at 2*i.
                            p0.X = 0d + (i * (w - 0d) / (count - 1));
                            p0.Y = displayPositions[i];
                            if (p0.Y < 0d)
                            {
                                p0.Y = 0d;
                            }
                            else if (p0.Y > h)
                            {
                                p0.Y = h;
                            }
                            p0.X += halfThickness;
                            p0.Y += thickness;
                            ctx.LineTo(p0, true, true);
                        }

                        p0.X = w + halfThickness;
                        p0.Y = h + 1d + thickness;
                        ctx.LineTo(p0, true, true);
                    }
                }

                if (geom.CanFreeze)
                {
                    geom.Freeze();
                }
                // A gate with its own DrawingPen is drawn with fill only and no outline stroke.
                dc.DrawGeometry(drawingBrush, (gd.DrawingPen != null) ? null : drawingPen, geom);
            }
        }


        /// <summary>
        /// Fills the main histogram only between two pixel positions. The outline is stroked only
        /// when bInputGate is true.
        /// </summary>
        public void Draw(DrawingContext dc, Brush brush, Pen pen, ScaledAxis axis, double width, double height, double startPoint, double endPoint, bool bInputGate)
        {
            if(dc == null) {
                throw new ArgumentNullException("dc");
            }

            if(axis == null) {
                throw new ArgumentNullException("axis");
            }

            double thickness = (pen != null) ? pen.Thickness : 0d; // NOTE: DO NOT use 'MinStrokeTht'
            double halfThickness = 0.5d * thickness; // for WPF pixel offset

            double w = width - 1d; // leave some right/bottom room on right edge
            double h = height - 1d; // leave some right/bottom room on bottom

            StreamGeometry geom = new StreamGeometry();
            using(var ctx = geom.Open()) {
                IList<double> bins = Data;
                int count = bins.Count;
                IList<double> displayPositions = axis.WorldToDisplay(bins, false);

                // The pixel range is clamped to [0, w] before it is mapped to bins.
                startPoint = (startPoint < (double)0 ? 0 : startPoint);
                endPoint = (endPoint > w ? w : endPoint);

                // Pixels map back to bin indices by the inverse of the even spacing, truncated.
                // For example, with w=399 and 256 bins, x=100 gives 100*255/399 = 63.9, so bin 63.
                int iStart = (int)((startPoint - 0) * (count - 1) / (w - 0));
                int iEnd = (int)((endPoint - 0) * (count - 1) / (w - 0));
                iEnd = (iEnd > count - 1) ? (count - 1) : iEnd;

                
                // The figure starts on the baseline at iStart's x. It runs through bins iStart+1
                // to iEnd and returns to the baseline at iEnd's x, so the fill is bounded by the
                // gate edges.
                Point p0 = new Point(0d + (iStart * (w - 0d) / (count - 1)) + halfThickness, h + 1d + thickness);
                ctx.BeginFigure(p0, (brush != null), true);
                
                for(int i = iStart + 1; i <= iEnd; i++) {
                    p0.X = 0d + (i * (w - 0d) / (count - 1));
                    p0.Y = displayPositions[i];
                    if(p0.Y < 0d) {
                        p0.Y = 0d;
                    } else if(p0.Y > h) {
                        p0.Y = h;
                    }
                    p0.X += halfThickness;
                    p0.Y += thickness;
                    ctx.LineTo(p0, true, true);
                }


                p0.X = 0d + (iEnd * (w - 0d) / (count - 1)) + halfThickness;
                p0.Y = h + 1d + thickness;
                ctx.LineTo(p0, true, true);
            }
            if(geom.CanFreeze) {
                geom.Freeze();
            }
            dc.DrawGeometry(brush, bInputGate ? pen : null, geom);
        }

        
        /// <summary>
        /// Draws the whole main histogram as a closed outline. Curve points are clamped to [0, h],
        /// and the figure starts and ends below the baseline so the fill reaches the bottom edge.
        /// </summary>
        public void Draw(DrawingContext dc, Brush brush, Pen pen, ScaledAxis axis, double width, double height) {
            if(dc == null) {
                throw new ArgumentNullException("dc");
            }

            if(axis == null) {
                throw new ArgumentNullException("axis");
            }

            double thickness = (pen != null) ? pen.Thickness : 0d; // NOTE: DO NOT use 'MinStrokeTht'
            double halfThickness = 0.5d * thickness; // for WPF pixel offset

            double w = width - 1d; // leave some right/bottom room on right edge
            double h = height - 1d; // leave some right/bottom room on bottom

            StreamGeometry geom = new StreamGeometry();
            using(var ctx = geom.Open()) {
                Point p0 = new Point(0d + halfThickness, h + 1d + thickness);
                ctx.BeginFigure(p0, (brush != null), true);

                IList<double> bins = Data;
                int count = bins.Count;
                IList<double> displayPositions = axis.WorldToDisplay(bins, false);
                for(int i = 0; i < count; i++) {
                    p0.X = 0d + (i * (w - 0d) / (count - 1));
                    p0.Y = displayPositions[i];
                    if(p0.Y < 0d) {
                        p0.Y = 0d;
                    } else if(p0.Y > h) {
                        p0.Y = h;
                    }
                    p0.X += halfThickness;
                    // Unlike the gate drawing paths, curve points here move down by half the pen
                    // thickness rather than the full thickness.
                    p0.Y += halfThickness;
                    ctx.LineTo(p0, true, true);
                }

                p0.X = w + halfThickness;
                p0.Y = h + 1d + thickness;
                ctx.LineTo(p0, true, true);
            }
            if(geom.CanFreeze) {
                geom.Freeze();
            }
            dc.DrawGeometry(brush, pen, geom);
        }

        #region Overlay Histograms

        /// <summary>
        /// Draws one of several overlaid histograms; overlayLayerIndex says which layer this is and
        /// layerCount how many there are. Overlaid draws the plain curve. Stagger shifts and
        /// compresses each layer diagonally. Offset and HalfOffset squeeze each layer into its own
        /// horizontal band. The figure is left open, unlike the other Draw methods.
        /// </summary>
        public void DrawOverlay(DrawingContext dc, Brush brush, Pen pen, ScaledAxis axis, double width, double height, int overlayLayerIndex, int layerCount, OverlayHistogramType overlayHistogramType, double angledXOffsetSize, double angledYOffsetSize)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            if (axis == null)
            {
                throw new ArgumentNullException("axis");
            }

            double thickness = (pen != null) ? pen.Thickness : 0d;
            double halfThickness = 0.5d * thickness; // for WPF pixel offset

            double xShift = 0d; 
            double yShift = 0d;
            double w = width - 1d;
            double h = height - 1d;
            // Vertical compression factor for Stagger, which leaves room for layerCount steps of
            // angledYOffsetSize. For example, height 300, 3 layers and step 20 give 240/300 = 0.8.
            double xm = height - (angledYOffsetSize * layerCount);
            double x = xm / height;

            switch (overlayHistogramType)
            {
                // Each later layer moves right by index*angledXOffsetSize and up by
                // index*angledYOffsetSize. The plotted width shrinks by a fixed percentage so the
                // shifted layers still fit.
                case OverlayHistogramType.Stagger:
                    xShift = overlayLayerIndex * angledXOffsetSize;
                    yShift = overlayLayerIndex * angledYOffsetSize;
                    w = width * (1 - PlotConstants.DefaultOverlayAngledViewWidthPercentage); // leave some right room on right edge
                    break;
                case OverlayHistogramType.Offset:
                    // Offset splits the height into layerCount equal bands and gives layer k the
                    // band k, with its baseline at the band bottom. For example, height 300 and 3
                    // layers give layer 1 the band from 100 to 200.
                    h = ((height / layerCount) * (overlayLayerIndex + 1)) - 1.0;
                    break;
                case OverlayHistogramType.HalfOffset:
                    // HalfOffset uses layerCount+1 units, and each layer is two units tall, so
                    // neighbouring layers overlap by half. For example, height 400 and 3 layers
                    // give units of 100: layer 0 spans 0 to 200 and layer 1 spans 100 to 300.
                    h = ((height / (layerCount + 1)) * (overlayLayerIndex + 2)) - 1.0;
                    break;
                default:
                    break;
            }

            StreamGeometry geom = new StreamGeometry();
            using (var ctx = geom.Open())
            {
                Point p0 = new Point(0.0 + halfThickness + xShift, h + thickness - yShift);
                ctx.BeginFigure(p0, (brush != null), false);

                IList<double> bins = Data;
                int count = bins.Count;
                IList<double> displayPositions = axis.WorldToDisplay(bins, false);

                for (int i = 0; i < count; i++)
                {
                    p0.X = 0.0 + (i * (w - 0.0) / (count - 1)) + xShift;

                    double offset = 0.0;

                    switch (overlayHistogramType)
                    {
                        case OverlayHistogramType.Overlaid:
                            p0.Y = displayPositions[i];
                            break;
                        case OverlayHistogramType.Stagger:
                            // The first Stagger point is pinned to the compressed baseline rather
                            // than to bin 0's value. The curve then rises from the layer's base
                            // and is pushed down by (layerCount-index) steps.
                            if (i == 0)
                            {
                                p0.Y = (h * x) + (angledYOffsetSize * (layerCount - overlayLayerIndex));
                            }
                            else
                            {
                                p0.Y = (displayPositions[i] * x) + (angledYOffsetSize * (layerCount - overlayLayerIndex));
                            }
                            break;
                        case OverlayHistogramType.Offset:
                            // The display value is shrunk by layerCount and moved into the band.
                            // For example, height 300, 3 layers, layer 1 and a display value of
                            // 150 give 50 + 100 = 150.
                            offset = (height / layerCount) * overlayLayerIndex;
                            p0.Y = (displayPositions[i] / layerCount) + offset;
                            break;
                        case OverlayHistogramType.HalfOffset:
                            offset = (height / (layerCount + 1)) * overlayLayerIndex;
                            p0.Y = ((displayPositions[i] / (layerCount + 1)) * 2) + offset;
                            break;
                        default:
                            break;
                    }

                    p0.X += halfThickness;
                    p0.Y += halfThickness;

                    if (p0.X > width)
                    {
                        Console.Write(p0.X.ToString());
                    }

                    ctx.LineTo(p0, true, true);
                }

                p0.X = w + halfThickness + xShift;
                p0.Y = h + thickness - yShift;
                ctx.LineTo(p0, true, true);
            }

            if (geom.CanFreeze)
            {
                geom.Freeze();
            }
            dc.DrawGeometry(brush, pen, geom);
        }

        #endregion

    }

}
