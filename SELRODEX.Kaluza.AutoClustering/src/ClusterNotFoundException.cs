/*
 * Thrown when a lookup or boundary trace yields no usable cluster.
 */
using System;


namespace SELRODEX.Kaluza.AutoClustering
{
    public class ClusterNotFoundException:Exception
    {
        public ClusterNotFoundException() : base( ) { }
    }
}
