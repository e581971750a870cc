/*
 * Collects linear bin indices of equal-valued neighbours in a fixed 64-slot array; Reset only
 * zeroes the count, so old entries remain but are ignored.
 */
namespace SELRODEX.Kaluza.AutoClustering
{
    public class Cluster2DPeerList
    {
        private const int MAX_NEIGHBORS = 64;
        public int[] Peer { get; set; }
        public int NumPeers { get; set; }

        public Cluster2DPeerList()
        {
            Peer = new int[MAX_NEIGHBORS];
            NumPeers = 0;
        }

        public void AddPeer(int index)
        {
            Peer[NumPeers] = index;
            NumPeers += 1;
        }

        public void Reset()
        {
            NumPeers = 0;
        }
    }
}
