using System.Collections.Generic;

namespace SELRODEX.Kaluza.Core.Protocol
{
    /// <summary>
    /// A region of an old protocol file.
    /// </summary>
    public interface IRegion
    {
        double LabelX { get; }

        double LabelY { get; }

        string Name { get; }

        IEnumerable<Point> Points { get; }

        int? QuadrantID { get; }

        RegionType RegionType { get; }

        int? XParameter { get; }

        int? YParameter { get; }
    }
}
