using System.Windows;

namespace SELRODEX.Kaluza.Compute
{
    public sealed class ComputeEngineConstants
    {
        private ComputeEngineConstants()
        {
        }

        /// <summary>
        /// The gate id that stands for no gate, so for all events.
        /// </summary>
        public const int Ungated = -1;

        /// <summary>
        /// The parameter index of an axis that reads no parameter.
        /// </summary>
        public const int NoParameter = -1;

        // Task queues: a higher priority runs first, and a wait runs after all other work.
        internal const int WaitTaskPriority = 0;
        internal const int PipelineTaskPriority = 1;
        internal const int NormalTaskPriority = 2;
        internal const int DeleteTaskPriority = 3;

        /// <summary>
        /// Milliseconds after which a queued task is starved and pulls lower queues into the
        /// running batch.
        /// </summary>
        internal const int TaskStarvationTime = 1000;

        /// <summary>
        /// Milliseconds that AppendData waits for a free slot before it fails.
        /// </summary>
        internal const int TaskExecutionTimeout = 60000;

        internal const int MaxPendingAppendData = 16;

        internal const int MaxAxisCount = 32;

        /// <summary>
        /// The logical units that every transformation maps to, the bin count of a histogram.
        /// </summary>
        internal const int LogicalRange = 1024;

        public const int MaxGetDataInGateEvents = 10000000;

        public const int DefaultGateColor = unchecked((int)0xFF808080);

        public const double DefaultUnitScale = 1.0;

        public const double DefaultAxisAngle = 0.0;

        public const double DefaultAxisRadius = 1.0;

        public const double DefaultAxisScale = 1.0;

        public static readonly Point DefaultAxisCenter = new Point(0, 0);

        public static readonly Vector DefaultAxisOffset = new Vector(0, 0);

        /// <summary>
        /// Values with nothing computed, for a host that has no result yet.
        /// </summary>
        public static readonly IComputeEngineStatisticsValues EmptyStatisticsValues = new ComputeEngineStatisticsValues();
    }
}
