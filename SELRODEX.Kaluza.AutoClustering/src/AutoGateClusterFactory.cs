/*
 * Creates an empty cluster object for the requested dimensionality: one dimension gives a
 * Cluster1D and two dimensions a Cluster2D. Any other enum value matches no case, so the method
 * returns null and callers must check for that.
 */
namespace SELRODEX.Kaluza.AutoClustering
{
    //***************************************************************************
    /// <summary>
    /// Description : AutoGateClusterFactory
    /// Status      : class
    /// Note        :
    /// </summary>
    //***************************************************************************
    public static class AutoGateClusterFactory
    {

        //=======================================================================
        public static ICluster CreateCluster(EnumClusterType clusterType)
        {
            ICluster cluster = null;
            switch (clusterType)
            {
                case EnumClusterType.OneDimension:
                    cluster = new Cluster1D();
                    break;
                case EnumClusterType.TwoDimension:
                    cluster = new Cluster2D();
                    break;
            }

            return cluster;
        }

    }
}
