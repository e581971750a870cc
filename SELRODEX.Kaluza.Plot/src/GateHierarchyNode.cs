/*
 * Immutable pair of a gate index and its hierarchy level, both fixed at construction.
 */
namespace SELRODEX.Kaluza.Plot {
    internal class GateHierarchyNode {
        public GateHierarchyNode(int gateIndex, int level) {
            GateIndex = gateIndex;
            Level = level;
        }

        public int GateIndex { get; private set; }
        public int Level { get; private set; }
    }
}
