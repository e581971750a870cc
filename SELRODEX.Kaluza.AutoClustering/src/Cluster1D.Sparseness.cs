/*
 * Measures how widely the one-dimensional histogram is populated. It returns the fraction of bins
 * whose count reaches m_minBinCountRatio times the largest bin count, and the base class's
 * UpdateSigma uses that fraction to pick the default smoothing width.
 */
namespace SELRODEX.Kaluza.AutoClustering
{
    using System.Windows;

    //***************************************************************************
    /// <summary>
    /// Description : Cluster_Base_1D_FindAll
    /// Status      : class
    /// Note        :
    /// </summary>
    //***************************************************************************
    public partial class Cluster1D : ClusterBase
    {

        //===========================================================================
        // Fnction_Source  :GetSparseness
        //---------------------------------------------------------------------------
        override protected float GetSparseness()
        {
            var threshold = m_minBinCountRatio * m_maxBinCount;

            int count = 0;
            for (int i = 0; i < m_binCount; i++)
            {
                if (m_bins[i] >= threshold)
                {
                    ++count;
                }
            }
            // Example: a maximum of 1,000 and a ratio of 0.005 give a threshold of 5; if 32 of the
            // 128 bins reach it, the result is 0.25. The result never exceeds 1.
            return (float)count / m_binCount;
        }
    }
}
