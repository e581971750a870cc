/*
 * Describes one Cluster1D cluster: its ID, summed density and centroid, plus a reference back to
 * the owning Cluster1D. GetPoints reads the owner's labels to find the cluster's first bin and the
 * end of the run that starts there. It caches both bin indices, with -1 meaning not yet computed,
 * and scales them by the owner's step into channel positions. Each FindAllClusters run builds new
 * ClusterInfo objects, so the caches start empty on every run.
 */
namespace SELRODEX.Kaluza.AutoClustering
{
    using System;
    using System.Windows;

    //***************************************************************************
    /// <summary>
    /// Description : Cluster1D_Data_Structure_ClusterInformation
    /// Status      : class
    /// Note        :
    /// </summary>
    //***************************************************************************
    [Serializable()]
    class ClusterInfo
    {
        long m_density;
        short m_iD;
        private int m_startBinIndex_X = -1;
        private int m_endBinIndex_X = -1;
        Point m_centroid;
        Cluster1D m_cluster1D;
        //=== prop section
        public long Density
        {
            get
            {
                return this.m_density;
            }
            set
            {
                this.m_density = value;
            }
        }
        public short ID
        {
            get
            {
                return this.m_iD;
            }
            set
            {
                this.m_iD = value;
            }
        }
        public Point Centroid
        {
            get
            {
                return m_centroid;
            }
            set
            {
                this.m_centroid = value;
            }
        }

        //Class_ClusterInformationの改変箇所	 
        //新規のconstructor
        public ClusterInfo(short id, Cluster1D cluster1DObject)
        {
            m_iD = id;
            m_cluster1D = cluster1DObject;
        }
        public Point[] GetPoints()
        {
            //Reimplemented for One Dimension clusterx

            int startIndex = this.GetStartBinIndex();
            int endIndex = this.GetEndBinIndex();
            // Start and end travel as X and Y of one Point before scaling.
            Point startPointIndex = new Point(startIndex, endIndex);
            Point[] rlt = new Point[2];
            // Example: bins 10 to 14 with step 8 give X values 80 and 112; Y stays 0 in both
            // points.
            rlt[0].X = startPointIndex.X * m_cluster1D.Step;//ystartstartがまだない
            rlt[1].X = startPointIndex.Y * m_cluster1D.Step; 

            return rlt;
        }

        //---------------------------------------
        // ★このループかなりの無駄がある
        //---------------------------------------
        int GetStartBinIndex()
        {
            if (m_startBinIndex_X == -1)
            {
                int numBins = m_cluster1D.BinSize; // もともとの構造体(Datast_Binfor2Dcell[]) 
                // array input parameter taht has already existed 
                short[] allLabels = m_cluster1D.Labels;
                // Stops at the first bin carrying this ID. If no bin does, the index stays -1 and
                // the scan repeats on every call.
                for (var binIndex = 0; binIndex < numBins; ++binIndex)
                {
                    if (allLabels[binIndex] == m_iD)
                    {
                        m_startBinIndex_X = binIndex;
                        break;
                    }
                }

            }
            return this.m_startBinIndex_X;
        }

        int GetEndBinIndex()
        {

            if (m_endBinIndex_X == -1)
            {
                int numBins = m_cluster1D.BinSize; // もともとの構造体(Datast_Binfor2Dcell) 
                // array input parameter taht has already existed 
                short[] allLabels = m_cluster1D.Labels;
                int StartBinIndex = GetStartBinIndex();
                // Scans right from the start until the label changes, so the end is the last bin
                // of the first contiguous run; a run that reaches the final bin ends at BinSize -
                // 1.
                for (var binIndex = StartBinIndex + 1; binIndex < numBins; ++binIndex)
                {
                    if (allLabels[binIndex] != m_iD)
                    {//startを基点に上位scan
                        m_endBinIndex_X = binIndex - 1;
                        break;
                    }
                }
                if (m_endBinIndex_X == -1)
                {
                    m_endBinIndex_X = numBins - 1;
                }
            }
            return this.m_endBinIndex_X;
        }
    }
}
