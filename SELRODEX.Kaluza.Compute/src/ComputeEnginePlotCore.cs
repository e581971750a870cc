using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The engine side of a plot: the tasks its setters queue, and GetDataCore, which bins the
    /// events of the plot's base gate along its axes.
    /// </summary>
    internal unsafe partial class ComputeEnginePlot
    {
        private int _Size;
        private int _CoreBaseGate = ComputeEngineConstants.Ungated;
        private int[] _TreeGates = new int[0];
        private int? _UngatedEventColor;
        private int _DisplayType, _DisplayCount;
        private double _DisplayPercentage;

        /// <summary>
        /// Applies a change on the engine thread and marks the plot for an update. Nothing happens
        /// once the plot is deleted.
        /// </summary>
        internal override void Change(Action change)
        {
            if (_Core != null)
            {
                change();
                SetUpdateRequired();
            }
        }

        private void CreatePlotCore(object[] arguments)
        {
            _Core = (ComputeEngine.ICEPlot*)Marshal.AllocHGlobal(sizeof(ComputeEngine.ICEPlot));
            _Size = (int)arguments[0];
            AddAxisStates();
        }

        private void DeletePlotCore(object[] arguments)
        {
            if (_Core != null)
            {
                Marshal.FreeHGlobal((IntPtr)_Core);
                _Core = null;
            }
        }

        private void SetBaseGateCore(object[] arguments)
        {
            Change(() => _CoreBaseGate = (int)arguments[0]);
        }

        private void SetPlotSizeCore(object[] arguments)
        {
            Change(() => _Size = (int)arguments[0]);
        }

        private void SetTreeGatesCore(object[] arguments)
        {
            Change(() => _TreeGates = (int[])arguments[0]);
        }

        private void SetCustomizedUngatedEventColorCore(object[] arguments)
        {
            Change(() => _UngatedEventColor = unchecked((int)(uint)arguments[0]));
        }

        private void SetEventDisplayInfoCore(object[] arguments)
        {
            Change(() =>
            {
                _DisplayType = (int)arguments[0];
                _DisplayCount = (int)arguments[1];
                _DisplayPercentage = (double)arguments[2];
            });
        }

        /// <summary>
        /// Computes the plot over the events of its base gate and posts the result to
        /// GetDataCompleted: a histogram's bins (and the bins of its base gate and of its coloured
        /// gates), a tree plot's count per combination of its gates (the first gate the highest
        /// bit, a set bit inside), or a two-parameter plot's pixels and pixel counts.
        /// </summary>
        private void GetDataCore(object[] arguments)
        {
            if (_Core == null)
            {
                return;
            }

            var gating = _Protocol.CreateGating();
            var events = gating.Events;
            int size = _Size;
            int[] data, height = null;
            int[][] gateData = null;
            IComputeEngineContourEdge[] edges = null;
            var colorGates = _ColorAlgorithm == null ? new ComputeEngineGate[0] : ColorGates(gating);
            switch (_PlotType)
            {
                case ComputeEnginePlotType.Histogram:
                    data = CountBins(gating, _CoreBaseGate);
                    // a gated histogram draws its base gate's bins; the coloured gates follow,
                    // the first in precedence last, so that it is drawn on top
                    var ids = colorGates.Select(g => g.Id).Reverse();
                    gateData = (_CoreBaseGate == ComputeEngineConstants.Ungated ? ids : new[] { _CoreBaseGate }.Concat(ids)).Select(id =>
                    {
                        var bins = CountBins(gating, id);
                        var gate = new int[bins.Length + 2];
                        gate[0] = id;
                        ComputeEngineGate coloured;
                        gate[1] = gating.TryGetGate(id, out coloured) ? coloured.CoreColor : _Protocol.DefaultEventColor;
                        bins.CopyTo(gate, 2);
                        return gate;
                    }).ToArray();
                    break;
                case ComputeEnginePlotType.TreePlot:
                    data = new int[1 << _TreeGates.Length];
                    for (int i = 0; i < events.Count; i++)
                    {
                        if (gating.Contains(_CoreBaseGate, i))
                        {
                            data[_TreeGates.Aggregate(0, (bin, id) => bin * 2 + (gating.Contains(id, i) ? 1 : 0))]++;
                        }
                    }

                    break;
                default:
                    height = new int[size * size];
                    data = new int[size * size];
                    var drawn = Enumerable.Range(0, events.Count).Where(i => gating.Contains(_CoreBaseGate, i)).ToArray();
                    var rareGates = _Protocol.CoreGates.Where(g => g.Value.RareEventExtendSize > 0).ToArray();
                    var rareEvents = new List<KeyValuePair<int, int>>();
                    foreach (int i in drawn.Take(DisplayedEventCount(drawn.Length)))
                    {
                        // a radar projection is in image pixels, y up; rows run from the top
                        int x, row;
                        if (_PlotType == ComputeEnginePlotType.RadarPlot)
                        {
                            Point point = Project(events[i]);
                            x = Pixel(point.X, size);
                            row = Pixel(size - point.Y, size);
                        }
                        else
                        {
                            x = Bin(_AxisStates[0].ToLogical(events[i]), size);
                            int y = Bin(_AxisStates[1].ToLogical(events[i]), size);
                            row = y < 0 ? -1 : size - 1 - y;
                        }

                        if (x >= 0 && row >= 0)
                        {
                            int pixel = row * size + x;
                            height[pixel]++;
                            data[pixel] = EventColor(colorGates, gating, i);
                            int extend = rareGates.Where(g => gating.Contains(g.Key, i)).Select(g => g.Value.RareEventExtendSize).DefaultIfEmpty().Max();
                            if (extend > 0)
                            {
                                rareEvents.Add(new KeyValuePair<int, int>(pixel, extend));
                            }
                        }
                    }

                    if (_PlotType == ComputeEnginePlotType.DensityPlot)
                    {
                        _ColorAlgorithm.ApplyDensity(height, data, _Protocol.DefaultEventColor);
                        edges = _ColorAlgorithm.Contours(height, size);
                    }

                    ExtendRareEvents(data, rareEvents, size);

                    break;
            }

            var e = new ComputeEngineGetDataCompletedEventArgs(data, height, gateData, edges, size);
            ComputeEngineHostDispatcher.BeginInvoke(DispatcherPriority.Normal, _GetDataCompletedAction, e);
            _Protocol.ResetUpdateRequired();
        }

        private int[] CountBins(ComputeEngineGating gating, int gateId)
        {
            var bins = new int[_Size];
            for (int i = 0; i < gating.Events.Count; i++)
            {
                int bin = Bin(_AxisStates[0].ToLogical(gating.Events[i]), _Size);
                if (bin >= 0 && gating.Contains(_CoreBaseGate, i) && gating.Contains(gateId, i))
                {
                    bins[bin]++;
                }
            }

            return bins;
        }

        /// <summary>
        /// The bin of a logical value among size bins; values off the scale go to the first or
        /// last bin, and NaN to none (-1).
        /// </summary>
        internal static int Bin(double logical, int size)
        {
            if (double.IsNaN(logical))
            {
                return -1;
            }

            double bin = Math.Floor(logical * size / ComputeEngineConstants.LogicalRange);
            return (int)Math.Min(Math.Max(bin, 0), size - 1);
        }

        /// <summary>
        /// The pixel of a position in pixels, or -1 off the image (and for NaN).
        /// </summary>
        private static int Pixel(double position, int size)
        {
            return position >= 0 && position < size ? (int)position : -1;
        }

        /// <summary>
        /// How many of its events a two-parameter plot draws: the first count for the model's
        /// fixed-number display type (1), the first percentage percent for its percentage type
        /// (2), all for All (0).
        /// </summary>
        private int DisplayedEventCount(int total)
        {
            switch (_DisplayType)
            {
                case 1: return _DisplayCount;
                case 2: return (int)Math.Round(total * _DisplayPercentage / 100);
                default: return total;
            }
        }

        /// <summary>
        /// Gives the pixels within the extend size of each rare event's pixel (pixel, extend size)
        /// that pixel's colour, after all events are drawn, so that rare events stay visible.
        /// </summary>
        private static void ExtendRareEvents(int[] pixels, IList<KeyValuePair<int, int>> rareEvents, int size)
        {
            var colors = (int[])pixels.Clone();
            foreach (var rare in rareEvents)
            {
                int row = rare.Key / size, column = rare.Key % size, extend = rare.Value;
                for (int y = Math.Max(row - extend, 0); y <= Math.Min(row + extend, size - 1); y++)
                {
                    for (int x = Math.Max(column - extend, 0); x <= Math.Min(column + extend, size - 1); x++)
                    {
                        pixels[y * size + x] = colors[rare.Key];
                    }
                }
            }
        }

        /// <summary>
        /// The gates of the protocol's colour precedence, in its order, that colour the plot's
        /// events: those with colour precedence on, less the gates the plot disabled.
        /// </summary>
        private ComputeEngineGate[] ColorGates(ComputeEngineGating gating)
        {
            var gates = new List<ComputeEngineGate>();
            foreach (var id in _Protocol.ColorPrecedence)
            {
                ComputeEngineGate gate;
                if (gating.TryGetGate(id, out gate) && gate.PrecedenceColor.HasValue && Array.IndexOf(_ColorAlgorithm.ColorEventGates, id) < 0)
                {
                    gates.Add(gate);
                }
            }

            return gates.ToArray();
        }

        /// <summary>
        /// The plot's ungated colour when it has one: an Ungated2D plot, a 2D overlay's layer,
        /// draws every event in its layer's colour. Else the colour of the first of the colour
        /// gates that holds the event (none in the solid colour mode, White), else the protocol's
        /// default event colour.
        /// </summary>
        private int EventColor(ComputeEngineGate[] colorGates, ComputeEngineGating gating, int eventIndex)
        {
            if (_UngatedEventColor.HasValue)
            {
                return _UngatedEventColor.Value;
            }

            foreach (var gate in colorGates)
            {
                if (_ColorAlgorithm.Algorithm != ComputeEngineColorAlgorithmType.White && gating.Contains(gate.Id, eventIndex))
                {
                    return gate.PrecedenceColor.Value;
                }
            }

            return _Protocol.DefaultEventColor;
        }
    }
}
