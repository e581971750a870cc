/*
 * Holds the user limits for peak placement: either no limits, a G2-to-G1 ratio, or min/max bin
 * ranges for each peak.
 */
using System;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    [Serializable]
    public class CellCycleConstraints
    {
        /// <summary>
        /// Index constants into the two-element range arrays: element 0 is the lower bound and
        /// element 1 the upper.
        /// </summary>
        private const int from = 0;
        private const int to = 1;
        private ConstraintsType type;
        private double[] G1Range = new double[2];
        private double[] G2Range = new double[2];
        private double ratio = 2;
        /// <summary>
        /// With no constraints, ratio stays at 2 and both ranges are zero.
        /// </summary>
        public CellCycleConstraints()
        {
            type = ConstraintsType.unconstraints;
        }
        /// <summary>
        /// Used for ratio mode; the ranges stay zero.
        /// </summary>
        public CellCycleConstraints(ConstraintsType ptype, double pratio)
        {
            type = ptype;
            ratio = pratio;
        }
        /// <summary>
        /// Bounds may be given in either order; CreateAnalysis sorts them before use.
        /// </summary>
        public CellCycleConstraints(ConstraintsType ptype, double g1min, double g1max, double g2min, double g2max)
        {
            type = ptype;
            G1Range[from] = g1min;
            G1Range[to] = g1max;
            G2Range[from] = g2min;
            G2Range[to] = g2max;
            ratio = 2;
        }
        public ConstraintsType Type { get { return type; } set { type = value; } }
        public double G1Min { get { return G1Range[from]; } set { G1Range[from] = value; } }
        public double G1Max { get { return G1Range[to]; } set { G1Range[to] = value; } }
        public double G2Min { get { return G2Range[from]; } set { G2Range[from] = value; } }
        public double G2Max { get { return G2Range[to]; } set { G2Range[to] = value; } }
        public double Ratio { get { return ratio; } set { ratio = value; } }

    }
}
