// This file is here because the model and the UI assemblies are maintained
// as separate entities, and these methods are specific to the UI. Therefore
// it would be weird to have it in the model assembly, and this is the best
// place to put it.

using System;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Extension methods for <see cref="PlotColorMode"/>, <see cref="PlotGateStatistic"/>,
    /// <see cref="DensityImageMode"/>, and <see cref="Stretch"/>.
    /// </summary>
    public static class ModelTypeConversionExtensions
    {
        /// <summary>
        /// Gets the value of the <see cref="ImageSize"/>.
        /// </summary>
        /// <param name="size">The image size.</param>
        /// <returns>The value.</returns>
        /// <exception cref="NotSupportedException"><paramref name="size"/> was not a known <see cref="ImageSize"/>.</exception>
        public static int AsValue(this ImageSize size)
        {
            // Values are edge lengths in pixels; an unlisted enum value throws rather than
            // guessing.
            switch (size)
            {
                case ImageSize.Size128:
                    return 128;

                case ImageSize.Size256:
                    return 256;

                case ImageSize.Size512:
                    return 512;

                case ImageSize.Size1024:
                    return 1024;

                case ImageSize.Size2048:
                    return 2048;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the plot color mode that corresponds to the model color mode.
        /// </summary>
        /// <param name="mode">The model color mode.</param>
        /// <returns>The value.</returns>
        /// <exception cref="NotSupportedException"><paramref name="mode"/> was not a known <see cref="ColorMode"/>.</exception>
        public static PlotColorMode AsPlotColorMode(this ColorMode mode)
        {
            switch (mode)
            {
                case ColorMode.Solid:
                    return PlotColorMode.Solid;

                case ColorMode.Event:
                    return PlotColorMode.Event;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Converts the model sheet's type for plotting gate statistics into the
        /// type for the graph.
        /// </summary>
        /// <param name="stat">The sheet's statistics type.</param>
        /// <returns>The equivalent plot statistics type.</returns>
        public static PlotGateStatistic AsPlotGateStatistic(this GateStatistics stat)
        {
            // Direct cast, so the two enums must keep matching numeric values; a value with no
            // match passes through unchecked.
            return (PlotGateStatistic) stat;
        }

        /// <summary>
        /// Gets the density mode that corresponds to the model event display mode.
        /// </summary>
        /// <param name="display">The model event display mode.</param>
        /// <returns>The value.</returns>
        /// <exception cref="NotSupportedException"><paramref name="display"/> was not a known <see cref="EventDisplayMode"/>.</exception>
        public static DensityImageMode AsDensityImageMode(this EventDisplayMode display)
        {
            switch (display)
            {
                case EventDisplayMode.DotPlot:
                    return DensityImageMode.Outliers;

                case EventDisplayMode.ContourPlot:
                    return DensityImageMode.None;

                case EventDisplayMode.DensityPlot:
                    return DensityImageMode.Density;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the WPF stretch mode that corresponds to the model fit style.
        /// </summary>
        /// <param name="fit">The model fit style.</param>
        /// <returns>The value.</returns>
        /// <exception cref="NotSupportedException"><paramref name="fit"/> was not a known <see cref="FitStyle"/>.</exception>
        public static Stretch AsStretch(this FitStyle fit)
        {
            switch (fit)
            {
                case FitStyle.Fit:
                    // Fit stretches to fill without keeping aspect ratio; AspectFit keeps it.
                    return System.Windows.Media.Stretch.Fill;

                case FitStyle.AspectFit:
                    return System.Windows.Media.Stretch.Uniform;

                default:
                    throw new NotSupportedException();
            }
        }
    }
}
