using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The engine side of a plot's colouring: the algorithm the plot set, the gates the plot leaves
    /// out of its event colours, and the colour bands and contour background of a density plot.
    /// </summary>
    internal partial class ComputeEngineColorAlgorithm
    {
        private readonly List<int> _BandColors = new List<int>();
        private readonly List<float> _BandThresholds = new List<float>();
        private ComputeEngineColorAlgorithmType _Algorithm;
        private bool _AutoMode;
        private bool _ContourMode;
        private ComputeEngineContourBackground _Background = ComputeEngineContourBackground.Density;
        private int[] _ColorEventGates = new int[0];

        internal ComputeEngineColorAlgorithm(ComputeEnginePlot plot)
        {
            _Plot = plot;
            _SetColorAlgorithmTypeAction = a => plot.Change(() => _Algorithm = (ComputeEngineColorAlgorithmType)a[0]);
            _SetAutoModeAction = a => plot.Change(() => _AutoMode = (bool)a[0]);
            _SetContourModeAction = a => plot.Change(() => _ContourMode = (bool)a[0]);
            _SetBackgroundTypeAction = a => plot.Change(() => _Background = (ComputeEngineContourBackground)a[0]);
            _SetColorEventAction = a => plot.Change(() => _ColorEventGates = (bool)a[0] ? Take((int[])a[2], (int)a[1]) : new int[0]);
            _ColorBands = new ComputeEngineColorBandContainer(this);
        }

        /// <summary>
        /// How a dot or radar plot colours its events: White in one colour, the others by gate (a
        /// density plot always by its density bands).
        /// </summary>
        internal ComputeEngineColorAlgorithmType Algorithm
        {
            get { return _Algorithm; }
        }

        /// <summary>
        /// The gates whose events the plot does not colour: the disabled gates that the plots send
        /// with SetColorEvent.
        /// </summary>
        internal int[] ColorEventGates
        {
            get { return _ColorEventGates; }
        }

        internal void SetColorBandCountCore(object[] arguments)
        {
            _Plot.Change(() =>
            {
                int count = (int)arguments[0];
                while (_BandColors.Count > count)
                {
                    _BandColors.RemoveAt(_BandColors.Count - 1);
                    _BandThresholds.RemoveAt(_BandThresholds.Count - 1);
                }

                while (_BandColors.Count < count)
                {
                    _BandColors.Add(ComputeEngineConstants.DefaultGateColor);
                    _BandThresholds.Add(0);
                }
            });
        }

        internal void SetColorBandColorCore(object[] arguments)
        {
            _Plot.Change(() => _BandColors[(int)arguments[0]] = (int)arguments[1]);
        }

        internal void SetColorBandThresholdCore(object[] arguments)
        {
            _Plot.Change(() => _BandThresholds[(int)arguments[0]] = (float)arguments[1]);
        }

        /// <summary>
        /// Colours each pixel that holds events by its count in percent of the fullest pixel: it
        /// takes the last band whose lower bound that percent reaches. With no bands every such
        /// pixel takes the default colour. In contour mode the background decides: White leaves
        /// no event pixels, Special keeps the event pixels below the lowest contour level.
        /// </summary>
        internal void ApplyDensity(int[] counts, int[] pixels, int defaultColor)
        {
            int max = 0;
            foreach (var count in counts)
            {
                max = Math.Max(max, count);
            }

            for (int p = 0; p < counts.Length; p++)
            {
                if (counts[p] == 0)
                {
                    continue;
                }

                double percent = 100.0 * counts[p] / max;
                if (_ContourMode && _Background != ComputeEngineContourBackground.Density)
                {
                    bool outlier = _Background == ComputeEngineContourBackground.Special && (_BandColors.Count < 2 || percent < Threshold(1));
                    pixels[p] = outlier ? pixels[p] : 0;
                    continue;
                }

                int color = defaultColor;
                for (int band = 0; band < _BandColors.Count; band++)
                {
                    if (percent >= Threshold(band))
                    {
                        color = _BandColors[band];
                    }
                }

                pixels[p] = color;
            }
        }

        /// <summary>
        /// In contour mode, the lines where the pixel counts cross the lower bound of each band
        /// after the first (marching squares between pixel centres, in pixels); level n is the
        /// upper bound of band n. Otherwise no lines.
        /// </summary>
        internal unsafe IComputeEngineContourEdge[] Contours(int[] counts, int size)
        {
            var edges = new List<IComputeEngineContourEdge>();
            int max = Math.Max(1, counts.Max());
            for (int band = 1; _ContourMode && band < _BandColors.Count; band++)
            {
                double level = max * Threshold(band) / 100;
                for (int y = 0; y + 1 < size; y++)
                {
                    for (int x = 0; x + 1 < size; x++)
                    {
                        // corners clockwise from the top left, and the crossings on the top,
                        // right, bottom and left sides of the cell
                        int[] cx = { x, x + 1, x + 1, x }, cy = { y, y, y + 1, y + 1 };
                        var crossings = new List<Point>();
                        for (int side = 0; side < 4; side++)
                        {
                            int from = side == 3 ? 0 : side, to = side == 3 ? 3 : side + 1;
                            double a = counts[cy[from] * size + cx[from]], b = counts[cy[to] * size + cx[to]];
                            if ((a >= level) != (b >= level))
                            {
                                double t = (level - a) / (b - a);
                                crossings.Add(new Point(cx[from] + t * (cx[to] - cx[from]), cy[from] + t * (cy[to] - cy[from])));
                            }
                        }

                        // a saddle whose top left corner is inside joins top with left and right
                        // with bottom; otherwise the crossings pair up in order
                        bool saddle = crossings.Count == 4 && counts[y * size + x] >= level;
                        for (int i = 0; i + 1 < crossings.Count; i += 2)
                        {
                            Point p0 = crossings[saddle ? (i == 0 ? 0 : 1) : i], p1 = crossings[saddle ? (i == 0 ? 3 : 2) : i + 1];
                            var edge = new ComputeEngine.CEContourEdge { X0 = (float)p0.X, Y0 = (float)p0.Y, X1 = (float)p1.X, Y1 = (float)p1.Y, Level = band - 1 };
                            edges.Add(new ComputeEngineContourEdge(&edge));
                        }
                    }
                }
            }

            return edges.ToArray();
        }

        /// <summary>
        /// A band's lower bound in percent of the fullest pixel; in auto mode the bands split 0 to
        /// 100 evenly, else each band starts at the threshold of the band before it, as the plots
        /// set each band's upper bound.
        /// </summary>
        private double Threshold(int band)
        {
            return _AutoMode ? 100.0 * band / _BandColors.Count : band == 0 ? 0 : _BandThresholds[band - 1];
        }

        private static int[] Take(int[] values, int count)
        {
            var result = new int[Math.Min(Math.Max(count, 0), values.Length)];
            Array.Copy(values, result, result.Length);
            return result;
        }
    }
}
