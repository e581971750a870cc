/*
 * Describes read-only access to a plot loaded from an old protocol file: its kind, its axis
 * parameters and which labels they show, the gate and regions it displays, its stop settings and
 * its position. Nullable members hold values that the file may leave out.
 */
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Core.Protocol
{
    /// <summary>
    /// A plot of an old protocol file.
    /// </summary>
    public interface IPlot
    {
        int? Gate { get; }

        bool GateStatistics { get; }

        PlotType PlotType { get; }

        IEnumerable<int> Regions { get; }

        bool ShowXCustom { get; }

        bool ShowXDescription { get; }

        bool ShowXName { get; }

        bool ShowXScale { get; }

        bool ShowYCustom { get; }

        bool ShowYDescription { get; }

        bool ShowYName { get; }

        bool ShowYScale { get; }

        int? StopCount { get; }

        bool? UseAsStop { get; }

        string XCustomLabel { get; }

        int? XParameter { get; }

        /// <summary>
        /// The positions are not nullable, unlike the axis parameters, so every plot has one.
        /// </summary>
        int XPosition { get; }

        string YCustomLabel { get; }

        int? YParameter { get; }

        int YPosition { get; }
    }
}
