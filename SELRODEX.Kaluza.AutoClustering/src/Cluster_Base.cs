/*
 * Shared base for the histogram clusterers. It holds the counts and tuning ratios that subclasses
 * fill in and read, and it declares the SetData, DoCluster, GetClusterAt and Clone steps they
 * implement. UpdateSigma turns the subclass's sparseness measure and ExtentPercent into the
 * smoothing width m_sigma. Sparseness picks a default width from a lookup table once per object,
 * and ExtentPercent then moves the width linearly between SIGMA_MIN, that default and SIGMA_MAX.
 */
namespace SELRODEX.Kaluza.AutoClustering
{
    using System;
    using System.Windows;
    using System.Windows.Shapes;

    //***************************************************************************
    /// <summary>
    /// Description : Cluster_Base
    /// Status      : class
    /// Note        :
    /// </summary>
    //***************************************************************************
    #region Class Cluster_Base
    [Serializable()]
    abstract public class ClusterBase : ICluster
    {
        /// <summary>
        /// These are the widths reached at ExtentPercent 0 and 100.
        /// </summary>
        protected const Single SIGMA_MIN = 0.6f;
        protected const Single SIGMA_MAX = 6.0f;

        //-----------------------------------------------------------------------------
        // member variables
        //-----------------------------------------------------------------------------
        protected int m_maxBinCount;	// 最大度数bin

        //-----------------------------------------------------------------------------
        // クラスター処理に用いるパラメータ
        //-----------------------------------------------------------------------------
        protected int m_binCount = 128;                         // bin数
        /// <summary>
        /// Bins below this share of the largest bin count as empty, both for sparseness and when
        /// Cluster1D zeroes minor bins.
        /// </summary>
        protected double m_minBinCountRatio = 0.005D;           // 最小度数bin判定基本値[0.005]
        /// <summary>
        /// Clusters whose summed counts fall below this share of the total are discarded.
        /// </summary>
        protected double m_minClusterDensityThreshold = 0.002D; // 最小クラスター濃度基本値[0.002]

        protected int m_lastBinIndex;
        protected short m_clusterCount;     //クラスターの数
        protected long m_totalBinCount;     //全binの度数の総和
        /// <summary>
        /// Scratch accumulators written by Cluster1D's centroid calculation and cleared before each
        /// cluster.
        /// </summary>
        protected int m_sumX;               //binインデックスの総和
        protected int m_sumY;               //binインデックスの総和　nouse
        protected int m_clusterSize;        //真のクラスターのbinの数

        /// <summary>
        /// This width is used until UpdateSigma replaces it.
        /// </summary>
        protected double m_sigma = 2D;
        //-----------------------------------------------------------------------------
        // デフォルトのクラスター計算パラメータ
        //-----------------------------------------------------------------------------
        private Single[] m_sparsenessArray = { 0.024F, 0.059F, 0.105F, 0.146F, 0.205F, 0.270F, 0.280F, 0.370F, 1.001F };
        /// <summary>
        /// Paired by index with the sparseness thresholds above. The last threshold exceeds any
        /// fraction up to 1, so a lookup always stops within the nine entries.
        /// </summary>
        private Single[] m_sigmaArray = { 0.950F, 1.320F, 1.900F, 2.000F, 2.300F, 2.900F, 2.300F, 2.900F, 1.700F };
        /// <summary>
        /// NaN marks the default width as not yet computed; once set it is kept for the object's
        /// lifetime, so later data does not change it.
        /// </summary>
        private Double m_defaultSigma = Double.NaN;
        /// <summary>
        /// -1 is accepted as the normal extent of 20.
        /// </summary>
        public Int32 ExtentPercent  /*gating energy : 100% ~ 0% */ { get; set; }
        public Int32 RoamingPercent { get; set; }
        private const Int32 NORMAL_EXTENT = 20;


        public abstract Point[] GetClusterAt(Point logicalPoint);
        public abstract Point[] GetClusterAt(Rectangle rect);
        abstract public void SetData(Int32[] binsMap, Int32 dataSize);
        abstract public void DoCluster();
        public Int32 GetBinCount()
        {
            return m_binCount;
        }
        abstract public ICluster Clone(); // コピー操作をする

        //--------------------------------
        // Function_Source :UpdateSigma
        //--------------------------------
        protected void UpdateSigma()
        {
            if (Double.IsNaN(m_defaultSigma))
            {
                var sparseness = this.GetSparseness();
                var index = 0;
                // Finds the first threshold above the sparseness. Example: 0.25 passes 0.024 up to
                // 0.205 and stops at 0.270, index 5, which gives a default width of 2.900.
                while (sparseness >= m_sparsenessArray[index])
                {
                    index++;
                }
                m_defaultSigma = m_sigmaArray[index];
            }

            if (ExtentPercent == -1)
            {
                ExtentPercent = NORMAL_EXTENT;
            }

            if ((ExtentPercent - NORMAL_EXTENT) == 0)
            {
                m_sigma = m_defaultSigma;
            }
            else if ((ExtentPercent - NORMAL_EXTENT) > 0)
            {
                // Above 20 the width rises linearly to SIGMA_MAX at 100. Example: a default of 2.0
                // and an extent of 60 give 2.0 + 40/80 × 4.0 = 4.0.
                m_sigma = m_defaultSigma + ((Convert.ToDouble(ExtentPercent - NORMAL_EXTENT)) / 80) * (SIGMA_MAX - m_defaultSigma);
            }
            else
            {
                // Below 20 the width falls linearly from the default at 20 to SIGMA_MIN at 0.
                // Example: a default of 2.0 and an extent of 10 give 0.6 + 0.5 × 1.4 = 1.3.
                m_sigma = SIGMA_MIN + Convert.ToDouble(ExtentPercent) / 20 * (m_defaultSigma - SIGMA_MIN);
            }

        }
        /// <summary>
        /// Subclasses return the fraction of occupied bins, which the table lookup expects to lie
        /// between 0 and 1.
        /// </summary>
        abstract protected float GetSparseness();
        //--------------------------------

    }
    #endregion
}
