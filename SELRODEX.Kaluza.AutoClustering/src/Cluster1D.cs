/*
 * Clusters a one-dimensional histogram. SetData folds the channels into 128 bins and records their
 * total and maximum. DoCluster chooses a smoothing width, scales the bins to large integers,
 * smooths them and zeroes bins below a share of the maximum. It then labels each bin by climbing
 * to its higher neighbour, so every local peak becomes a cluster root and its slopes take the
 * root's ID; low-density clusters drop to ID 0 and centroids are computed. GetClusterAt maps a
 * channel position to a cluster, optionally the nearest one within a roaming range, and returns
 * its channel span. SetData, DoCluster and GetClusterAt must run in that order.
 */
namespace SELRODEX.Kaluza.AutoClustering
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Shapes;

    //***************************************************************************
    /// <summary>
    /// Description : Cluster_Base_1D
    /// Status      : class
    /// Note        :
    /// </summary>
    //***************************************************************************
    [Serializable]
    public partial class Cluster1D : ClusterBase
    {
        //-----------------------------------------------------------------------------
        // member variables
        //-----------------------------------------------------------------------------
        private Int32[] m_bins;                 // for (1D) cell
        private int m_step = 1;        //how many channels for one bin
        /// <summary>
        /// Channels per bin chosen by SetData; FindClusterAt divides positions by it and
        /// ClusterInfo multiplies bin indices by it to return channel positions.
        /// </summary>
        public int Step { get { return m_step; } }
        /// <summary>
        /// Sum of bins 1 to 126 from SetData; after DoCluster it holds the scaled value.
        /// </summary>
        public long EventsCount
        {
            get
            {
                return m_totalBinCount;
            }
        }
        /// <summary>
        /// Largest of bins 1 to 126, scaled along with the bins by DoCluster.
        /// </summary>
        public int MaxBinValue
        {
            get
            {
                return m_maxBinCount;
            }
        }
        public int BinSize
        {
            get
            {
                return m_binCount;
            }
        }
        private const int FIRST_INDEX = 0;
        /// <summary>
        /// Cluster ID per bin after DoCluster; 0 means the bin belongs to no surviving cluster.
        /// </summary>
        private short[] m_labels;

        public short[] Labels { get { return m_labels; } }
        /// <summary>
        /// The list index equals the cluster ID: entry 0 is a placeholder with ID 0, and later
        /// entries are added in ID order, so a label value can index the list directly. Removed
        /// clusters stay in place with ID 0.
        /// </summary>
        private List<ClusterInfo> m_clusters; 

        //-----------------------------------------------------------------------------
        // the other
        //-----------------------------------------------------------------------------
        private const int LABEL_UNASSIGNED = 0;
        /// <summary>
        /// These negative markers share the work-label array with parent bin indices, which run
        /// from 0 to 127, so they never collide with a real index.
        /// </summary>
        private const int REGION_UNASSIGNED = -1;    // binIndex of the root
        private const int ROOT_FLAG = -2;
        private const int REGION_NOT_FOUND = -3;
        private const int PEAK_FOUND = -4;     // 極大点が他在する
        /// <summary>
        /// Only the immediate left and right neighbours are compared when climbing towards a peak.
        /// </summary>
        private const int REGION_FIND_RADIUS = 1;   // 領域探索範囲の広さ
        private const int BINRESOLUTION = 128; // to define function set data 

        //================================================
        #region Clustering

        override public void SetData(Int32[] binsMap, Int32 dataSize)
        {
            /* sum up the bins from binsmap  */


            m_bins = new Int32[BINRESOLUTION];

            Array.Clear(m_bins, 0, BINRESOLUTION); //allocate m_bins
            //evaluate the step 
            //summing up events from binsmap to m_bin
            for (int t = 0; t < dataSize; ++t)
            {
                // Each bin sums dataSize / 128 channels, rounded up, e.g. 1024 channels give a step of 8;
                // the step is at least 1, so fewer than 128 channels use one channel per bin.
                m_step = Math.Max(1, (dataSize + BINRESOLUTION - 1) / BINRESOLUTION);
                // Channel t lands in bin t / step, and rounding the step up keeps the highest
                // channel at or below bin 127. Example: 1000 channels give a step of 8, so channel
                // 999 lands in bin 124.
                m_bins[t / m_step] = m_bins[t / m_step] + binsMap[t];

            }
            /* calculate total number of the event , max number of the events for one bin*/
            int maxOfBins = 0;
            long totalEvents = 0;
            for (int i = 0; i < BINRESOLUTION; i++)
            {
                // Bins 0 and 127 stay in m_bins but are left out of the total and the maximum, so
                // they take no part in the scaling factor or the thresholds built from those
                // counts.
                if (i == 0 || i == (BINRESOLUTION - 1))
                { //delete the head and tail of m_bins
                    continue;
                }
                if (maxOfBins < m_bins[i])
                {
                    maxOfBins = m_bins[i];
                }
                totalEvents += m_bins[i];

            }
            m_totalBinCount = totalEvents;
            m_maxBinCount = maxOfBins;

            m_binCount = BINRESOLUTION;

            // Each SetData restores the normal extent of 20 and turns roaming off, so callers must
            // set these after loading data.
            ExtentPercent = 20;
            RoamingPercent = 0;
        }//end of set data

        override public Point[] GetClusterAt(Rectangle rect) {
            throw new NotSupportedException();
        }

        //--------------------------------------------------------
        //DoClusterを実行する際に、binに入っている値が小さすぎると、
        //クラスターが見つからないからその対策として用いる
        //--------------------------------------------------------
        override public void DoCluster()
        {
            // An empty histogram is left unclustered and m_clusters keeps its earlier state, so
            // GetClusterAt uses the previous result or throws if there is none; the return also
            // avoids dividing by zero below.
            if (m_totalBinCount == 0)
            {
                return;
            }
            //----------------------------------
            // initialize the sagnificance level
            //----------------------------------
            UpdateSigma();

            //--------------------
            // clusterの度数を前もって大きくしておく
            //--------------------
            double setRatio = ((double)int.MaxValue / m_totalBinCount);
            // The factor is int.MaxValue divided by the total, rounded down to a power of ten.
            // Example: a total of 50,000 gives about 42,949.7, whose log10 is 4.63, so every bin
            // is multiplied by 10,000. The integer bins then carry much larger values into the
            // later steps.
            setRatio = Math.Pow(10, Math.Floor(Math.Log10(setRatio)));
            for (var k = 0; k < m_binCount; k++) 
            {
                m_bins[k] = (int)(m_bins[k] * setRatio); // binsの値は floatではなく　整数
            }
            m_maxBinCount = (int)(m_maxBinCount * setRatio);
            m_totalBinCount = (int)(m_totalBinCount * setRatio);
            //--------------------
            FindAllClusters();
        }//end of dofucluster

        //-------------------------------------------------------
        override public ICluster Clone()
        {
            // Only the bins and the two counts are copied; labels, clusters, step and the extent
            // and roaming settings start at their defaults. GetClusterAt on the copy therefore
            // throws ClusterNotFoundException until DoCluster runs on it.
            Cluster1D rlt = new Cluster1D();
            rlt.m_bins = (int[])m_bins.Clone();
            rlt.m_maxBinCount = this.m_maxBinCount;
            rlt.m_totalBinCount = this.m_totalBinCount;
            return rlt;
        }

        //------------------------------------------ cluster
        override public Point[] GetClusterAt(Point logicalPoint)
        {

            // After FindAllClusters the list holds at least the placeholder entry, so a missing or
            // empty list means clustering has not run.
            if (this.m_clusters == null || this.m_clusters.Count == 0)
            {
                throw new ClusterNotFoundException();
            }

            ClusterInfo clusterInfo = null;
            // With roaming off, only the bin under the point counts; otherwise a miss falls back
            // to the nearest centroid within the roaming range.
            if (this.RoamingPercent == 0)
            {
                clusterInfo = this.FindClusterAt(logicalPoint);
            }
            else
            {
                clusterInfo = this.FindClusterByRoaming(logicalPoint);
            }

            if (clusterInfo != null)
            {
                if (clusterInfo.ID == 0)
                {
                    throw new ClusterNotFoundException();
                }
                // The two returned points carry the cluster's first and last bin, converted to
                // channels, in their X values.
                return clusterInfo.GetPoints();
            }

            return null;

        }

        //------------------------------------
        private ClusterInfo FindClusterAt(Point paramPointWorld)
        {
            int hitClusterID = 0;
            // Example: X 100 with step 8 gives bin 12, and labels[12] selects the cluster entry. A
            // point beyond the last bin keeps ID 0 and is reported as not found.
            if (paramPointWorld.X / m_step < m_labels.Length)
            {
                int pointBinIndex = (int)(paramPointWorld.X / m_step);
                hitClusterID = m_labels[pointBinIndex];
            }

            // Labels are never renumbered, so the label value indexes m_clusters directly; ID 0
            // covers empty bins and removed clusters alike.
            ClusterInfo rlt = m_clusters[hitClusterID];
            if (rlt.ID == 0)
            {
                throw new ClusterNotFoundException();
            }
            return rlt;
        }

        //---------------------
        //ユーザからの入力で画面がRoamingされていた時の処理
        //---------------------

        //----------------------
        // clusterを「探して」roaming
        //-----------------------
        private ClusterInfo FindClusterByRoaming(Point paramPointWorld)
        {
            ClusterInfo record = null;

            try
            {
                // An exact hit wins; only a ClusterNotFoundException starts the nearest-centroid
                // search, which may throw the same exception itself.
                record = this.FindClusterAt(paramPointWorld);
            }
            catch (ClusterNotFoundException)
            {
                record = this.FindNearestCluster(paramPointWorld);
            }
            return record;
        }

        //----------------------------------------
        // 最も近い距離にあるclusterを探す
        //----------------------------------------
        private ClusterInfo FindNearestCluster(Point paramPointWorld)
        {

            // Distances are measured in bins, matching the bin-index centroids set by
            // CalculateClusterCenter.
            int pointBinIndex = (int)(paramPointWorld.X / m_step);
            double minDistance = double.MaxValue;
            ClusterInfo resultRecord = null;

            for (int i = 0; i < this.m_clusters.Count; i++)
            {
                ClusterInfo record = this.m_clusters[i];
                // The placeholder and removed clusters have ID 0 and are skipped.
                if (record.ID == 0)
                {
                    continue;
                }

                Point centerPoint = record.Centroid;
                double distance = Math.Abs(pointBinIndex - centerPoint.X);
                // The strict comparison keeps the lower-ID cluster on a tie.
                if (distance < minDistance)
                {
                    minDistance = distance;
                    resultRecord = record;
                }
            }

            if (resultRecord == null)
            {
                throw new ClusterNotFoundException();
            }

            // Example: RoamingPercent 10 gives 12.8 bins; a point in bin 30 whose nearest centroid
            // is at bin 40 is 10 bins away and accepted, while 13 bins away would be rejected.
            double roamingRange = (this.RoamingPercent / 100.0) * this.m_binCount;
            if (minDistance >= roamingRange)
            {
                throw new ClusterNotFoundException();
            }

            return resultRecord;
        }

        private void FindAllClusters()
        {
            m_clusters = new List<ClusterInfo>();

            // The smoothing width is the m_sigma chosen by UpdateSigma in DoCluster, so that call
            // must come first.
            Cluster1DSmoother smoother = new Cluster1DSmoother(m_sigma); //sigma smoothing based on
            smoother.Execute(m_bins);

            // 極小ビンの除去　★底の部分を除く
            // カットオフの効果と同様
            RemoveMinorBins();

            // クラスターをクラスターなしであることを示すID=0で先に登録しておく
            m_clusterCount = 0;
            // The placeholder at index 0 makes each later cluster's ID equal its list index;
            // m_clusterCount counts only real clusters.
            m_clusters.Add(new ClusterInfo(0, this));

            // Binへのラベルの割り当てとピーク領域発見
            LabelBins();

            // 小度数クラスターの除去
            RemoveMinorClusters();

            // 各クラスターの図心の計算
            CalculateClusterCenters();
        }

        //---------------------
        // 極小度数binの除去
        //---------------------
        private void RemoveMinorBins()
        {
            // The threshold uses the scaled maximum recorded before smoothing. Example: a maximum
            // of 1,000,000 and a ratio of 0.005 give 5,000. Smaller bins become 0, and FindRegion
            // never picks a zero neighbour, so climbing chains never cross such a bin.
            var threshold = m_minBinCountRatio * m_maxBinCount;

            for (var i = 0; i < m_binCount; i++)
            {
                if (m_bins[i] < threshold)
                {
                    m_bins[i] = 0;
                }
            }
        }

        // Binへのラベルの割り当て 

        /// <summary>
        /// Binへのラベルの割り当て
        /// </summary>
        private void LabelBins()
        {

            // FindAllRegions gives IDs only to root bins; CompressLabels then copies each root's
            // ID to the bins that lead to it.
            m_labels = new short[m_binCount];   // m_bins のサイズと同じ
            // Work array: each entry is a parent bin index pointing uphill, ROOT_FLAG for a peak,
            // or REGION_UNASSIGNED for an empty bin.
            int[] labels = new int[m_binCount]; // 各binに対して
            // root bin index かPEAK_FOUND がはいっている


            FindAllRegions(labels);

            CompressLabels(labels);
        }

        //-------------------
        // 各binにrootのラベルを割り当てる
        //-------------------
        private void CompressLabels(int[] labels)
        {

            for (var i = 0; i < m_binCount; i++)
            {
                var binIndex = i;
                var label = labels[binIndex];
                // Follows parent pointers up to the root. Forward pointers to bins labelled later
                // are already filled in, because FindAllRegions has finished.
                while ((label != REGION_UNASSIGNED)
                        && (label != ROOT_FLAG))
                {
                    binIndex = label;
                    label = labels[binIndex];
                }
                // Empty bins, whose label is REGION_UNASSIGNED, keep ID 0. Example: counts 3, 5, 4
                // in bins 1 to 3 make bin 2 a root with ID 1, bins 1 and 3 point to it, and all
                // three end with ID 1.
                if (label == ROOT_FLAG)
                {
                    m_labels[i] = m_labels[binIndex];
                }
            }
        }

        //--------------------------------------------
        // ■■Region部分の数えあげ■■
        //--------------------------------------------
        private void FindAllRegions(int[] labels)
        {
            var n = labels.GetLength(0);
            for (var i = 0; i < n; i++)
            {
                // Every bin starts unassigned, and bins with a zero count stay that way.
                labels[i] = REGION_UNASSIGNED;
            }
            var peerList = new Cluster1DPeerList();
            for (Int32 i = 0; i < m_binCount; i++)
            {
                var binCount = m_bins[i];
                if (binCount > 0)
                {
                    // FindRegion returns an uphill neighbour index, REGION_NOT_FOUND for a strict
                    // local maximum, or PEAK_FOUND when a neighbour ties, in which case it fills
                    // peerList for GetPeakRegion.
                    var regionIndex = FindRegion(i, binCount, peerList);
                    if (regionIndex < 0)
                    {
                        if (regionIndex == REGION_NOT_FOUND)
                        {
                            regionIndex = ROOT_FLAG;
                        }
                        else if (regionIndex == PEAK_FOUND)
                        {
                            regionIndex = this.GetPeakRegion(i, peerList, labels);
                        }
                        // GetPeakRegion can also return ROOT_FLAG, so both kinds of peak create a
                        // new cluster here.
                        if (regionIndex == ROOT_FLAG)
                        {
                            this.AddNewCluster(i);
                        }
                    }
                    // Stores either the parent bin index or ROOT_FLAG for this bin.
                    labels[i] = regionIndex;
                }
            }
        }

        //--------------------------------------
        // 隣のbinから所属する領域を探すメソッド
        //--------------------------------------
        private int FindRegion(int binIndex, int count, Cluster1DPeerList peerList)
        {
            int regionIndex = REGION_NOT_FOUND;
            int leftIndex = binIndex - REGION_FIND_RADIUS;
            // A missing neighbour counts as -1, below any positive bin, so an edge bin compares
            // against its one real neighbour.
            int leftCount = (leftIndex >= FIRST_INDEX) ? m_bins[leftIndex] : -1;
            int rightIndex = binIndex + REGION_FIND_RADIUS;
            int rightCount = (rightIndex < m_binCount) ? m_bins[rightIndex] : -1;

            // The higher neighbour is followed only if it is strictly higher than this bin, and an
            // equal one marks a plateau. Example: counts 3, 5, 4 for left, self and right give no
            // higher neighbour, so this bin becomes a root.
            if (leftCount > rightCount)
            {
                if (leftCount > count)
                {
                    regionIndex = leftIndex;
                }
                else if (leftCount == count)
                {
                    regionIndex = PEAK_FOUND;
                    peerList.AddPeer(leftIndex);
                }
            }
            else if (leftCount < rightCount)
            {
                if (rightCount > count)
                {
                    regionIndex = rightIndex;
                }
                else if (rightCount == count)
                {
                    regionIndex = PEAK_FOUND;
                    peerList.AddPeer(rightIndex);
                }
            }
            else if (leftCount == count)
            {
                // Both neighbours equal this bin, so it sits in a flat run and both become peers.
                regionIndex = PEAK_FOUND;
                peerList.AddPeer(leftIndex);
                peerList.AddPeer(rightIndex);
            }
            return regionIndex;
        }

        //--------------------------------------
        // 新しくclusterを作るメソッド
        //--------------------------------------
        private void AddNewCluster(int binIndex)
        {
            // IDs run 1, 2 and so on, in the order peaks are met from left to right.
            ++m_clusterCount;
            ClusterInfo clusterInformation = new ClusterInfo(m_clusterCount, this);
            m_clusters.Add(clusterInformation);
            m_labels[binIndex] = clusterInformation.ID;
        }

        //------------------------
        // 極大値をもとめるメソッド
        //------------------------
        private int GetPeakRegion(int binIndex, Cluster1DPeerList peerList, int[] labels)
        {
            int regionIndex = REGION_UNASSIGNED;

            int peers = peerList.NumPeers;
            for (int i = 0; i < peers; i++)
            {
                // If a peer's chain already reaches a root, this bin points at that root bin and
                // joins its cluster.
                var peerIndex = peerList.Peer[i];
                var label = labels[peerIndex];
                while ((label != REGION_UNASSIGNED)
                        && (label != ROOT_FLAG))
                {
                    peerIndex = label;
                    label = labels[peerIndex];
                }
                if (label == ROOT_FLAG)
                {
                    regionIndex = peerIndex;
                    break;
                }
            }

            // No peer is rooted yet, so the bin points forward to the first later peer, which is
            // labelled afterwards; with no such peer it becomes a root. Example: counts 5, 5 in
            // bins 7 and 8: bin 7 points to 8, and bin 8 finds that peer 7 leads to the unlabelled
            // bin 8 and has no later peer, so bin 8 becomes the root.
            if (regionIndex == REGION_UNASSIGNED)
            {
                Int32 peerIndex = REGION_UNASSIGNED;
                bool found = false;
                for (var i = 0; i < peers; i++)
                {
                    peerIndex = peerList.Peer[i];
                    if (peerIndex > binIndex)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    regionIndex = peerIndex;
                }
                else
                {
                    regionIndex = ROOT_FLAG;
                }
            }

            // Emptying the list here keeps the peers of one bin out of the next call.
            peerList.Reset();

            return regionIndex;
        }

        private void RemoveMinorClusters()
        {
            CalculateClusterDensities();
            // Example: a scaled total of 10,000,000 with 0.002 gives 20,000; clusters whose summed
            // bins fall below it get ID 0.
            double threshold = m_minClusterDensityThreshold * m_totalBinCount; //threshold
            short[] old_new_flags = new short[m_clusters.Count];
            bool clusterHasBeenRemoved = false;
            // j keeps the starting count, because m_clusterCount is decremented inside the loop.
            for (int j = m_clusterCount, i = 1; i <= j; ++i)
            {
                ClusterInfo cluster = m_clusters[i];
                var oldIndex = cluster.ID;

                if (cluster.Density < threshold)
                {
                    cluster.ID = 0;
                    --m_clusterCount;
                    clusterHasBeenRemoved = true;
                }
                // Maps each old ID to itself or to 0; surviving clusters are not renumbered, so
                // m_clusters stays indexed by ID.
                old_new_flags[oldIndex] = cluster.ID;

            }
            // The labels are rewritten only when something was removed, since otherwise the map is
            // the identity.
            if (clusterHasBeenRemoved)
            {
                for (var j = 0; j < m_binCount; j++)
                {
                    var oldIndex = m_labels[j];
                    m_labels[j] = old_new_flags[oldIndex];
                }
            }
        }

        private void CalculateClusterDensities()
        {
            // Indexed by cluster ID. This runs before any removal, so m_clusterCount still equals
            // the highest ID.
            var counts = new long[m_clusterCount + 1];
            for (int j = 0; j < m_binCount; j++)
            {
                int labelIndex = m_labels[j];
                if (labelIndex != 0)
                {
                    // Density sums the scaled bin counts as they stand after RemoveMinorBins.
                    counts[labelIndex] += m_bins[j];
                }
            }
            for (int j = 1; j <= m_clusterCount; ++j)
            {
                m_clusters[j].Density = counts[j];
            }
        }

        //--------------------
        // 各クラスターの図心の計算
        //--------------------
        private void CalculateClusterCenters()
        {
            int sumX = 0; int clusterSize = 0;
            for (int i = 1; i < m_clusters.Count; i++)
            {
                ClusterInfo clusterInfomation = m_clusters[i];
                // CalculateClusterCenter accumulates into these shared fields, so they must be
                // cleared before each cluster.
                m_sumX = 0;  //初期化
                m_clusterSize = 0; //初期化

                CalculateClusterCenter(clusterInfomation);

                sumX += m_sumX;
                clusterSize += this.m_clusterSize;

            }
        }
        private void CalculateClusterCenter(ClusterInfo clusterInfo)
        {
            int clusterID = clusterInfo.ID;
            // Removed clusters keep the default centroid (0, 0), which FindNearestCluster never
            // reads because it skips ID 0.
            if (clusterID == 0)
            {
                return;
            }

            for (int i = 0; i < m_binCount; i++)
            {   /*該当するcluster_idのbinlabel所属インデックスの探索*/
                if (m_labels[i] == clusterID)
                {
                    m_sumX += i;
                    m_clusterSize++;
                }
            }
            // Integer mean of the bin indices. Example: bins 10 to 14 sum to 60 over 5 bins,
            // giving X 12; Y is unused in one dimension.
            Point point = new Point(m_sumX / m_clusterSize, 0);
            clusterInfo.Centroid = point;
        }

        #endregion

    }
}
