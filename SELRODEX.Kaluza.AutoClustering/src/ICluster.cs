/*
 * Clusterer contract: load a square bin map with SetData, run DoCluster, then query a cluster
 * polygon by point or rectangle.
 */
using System.Windows;
using System.Windows.Shapes;

namespace SELRODEX.Kaluza.AutoClustering
{
    public interface ICluster
    {
        int ExtentPercent { get; set; }

        int RoamingPercent { get; set; }

        Point[] GetClusterAt(Point logicalPoint);
        Point[] GetClusterAt(Rectangle rect);

        void SetData(int[] binsMap, int dataSize);
        void DoCluster();
        ICluster Clone();
    }
}
