using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The engine side of a plot's colouring: the gates a histogram draws in colour, and the
    /// colour bands of a density plot.
    /// </summary>
    internal partial class ComputeEngineColorAlgorithm
    {
        private readonly List<int> _BandColors = new List<int>();
        private readonly List<float> _BandThresholds = new List<float>();
        private bool _AutoMode;
        private int[] _ColorEventGates = new int[0];

        internal ComputeEngineColorAlgorithm(ComputeEnginePlot plot)
        {
            _Plot = plot;
            _SetColorAlgorithmTypeAction = a => plot.Change(() => { });
            _SetAutoModeAction = a => plot.Change(() => _AutoMode = (bool)a[0]);
            _SetContourModeAction = a => plot.Change(() => { });
            _SetBackgroundTypeAction = a => plot.Change(() => { });
            _SetColorEventAction = a => plot.Change(() => _ColorEventGates = (bool)a[0] ? Take((int[])a[2], (int)a[1]) : new int[0]);
            _ColorBands = new ComputeEngineColorBandContainer(this);
        }

        /// <summary>
        /// The gates whose events a histogram also counts apart, to draw them in their colour.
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
        /// takes the last band whose threshold that percent reaches. In auto mode the thresholds
        /// split 0 to 100 evenly. With no bands every such pixel takes the default colour.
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
                int color = defaultColor;
                for (int band = 0; band < _BandColors.Count; band++)
                {
                    double threshold = _AutoMode ? 100.0 * band / _BandColors.Count : _BandThresholds[band];
                    if (percent >= threshold)
                    {
                        color = _BandColors[band];
                    }
                }

                pixels[p] = color;
            }
        }

        private static int[] Take(int[] values, int count)
        {
            var result = new int[Math.Min(Math.Max(count, 0), values.Length)];
            Array.Copy(values, result, result.Length);
            return result;
        }
    }
}
