/*
 * Holds the neighbour bins that tie with the current bin's count while Cluster1D labels bins.
 * FindRegion adds one or two peers when it returns PEAK_FOUND, and GetPeakRegion reads them and
 * calls Reset, so the list covers one bin at a time.
 */
namespace SELRODEX.Kaluza.AutoClustering
{
    //***************************************************************************
    /// <summary>
    /// Description : Cluster1D_Data_Structure_PeerList
    /// Status      : class
    /// Note        :
    /// </summary>
    //***************************************************************************
    class Cluster1DPeerList {

        //===========================================================================
        // Fnction_Source  :Cluster1DPeerList
        //---------------------------------------------------------------------------
        public Cluster1DPeerList() {
            // Two slots suffice because a bin has only a left and a right neighbour.
            this.Peer = new int[MAX_NEIGHBORS];
            this.NumPeers = 0;
        }

        const int MAX_NEIGHBORS = 2;
        
        //===========================================================================
        // Fnction_Source  :Peer
        //---------------------------------------------------------------------------
        public int[] Peer { get; set; }
        
        //===========================================================================
        // Fnction_Source  :NumPeers
        //---------------------------------------------------------------------------
        public int NumPeers { get; set; }


        //===========================================================================
        // Fnction_Source  :AddPeer
        //---------------------------------------------------------------------------
        public void AddPeer( int binIndex ) {
            // At most two adds may happen between resets; a third would index past the array and
            // throw IndexOutOfRangeException.
            this.Peer[this.NumPeers] = binIndex;
            this.NumPeers += 1;
        }

        //===========================================================================
        // Fnction_Source  :Reset
        //---------------------------------------------------------------------------
        public void Reset() {
            // Only the count is cleared; old entries stay in Peer but are ignored, because readers
            // stop at NumPeers.
            this.NumPeers = 0;
        }
    }
}
