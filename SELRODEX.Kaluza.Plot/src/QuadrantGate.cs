using System.Collections.Generic;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Represents a gate acting as a logical quadrant within two gates.
    /// </summary>
    /// <remarks>
    /// Rectangle and Quad gates can naturally form quadrants for subevent
    /// gating. For example, a rectangle gate crossing another rectangle
    /// gate can naturally form four logical quadrants. Imagine a cross
    /// such as the letter X or +. In this example a logical quadrant is
    /// an area bounded within either two rectangles or two quads.
    /// </remarks>
    public abstract class QuadrantGate : ComputeEnginePlotGate
    {
        /// <summary>
        /// None is the default, and the note in the constructor ties it to the gate not being
        /// transferred.
        /// </summary>
        private Quadrant _Quadrant;
        private int _QuadrantId;
        private object _QuadrantTag;

        internal QuadrantGate(GateLayer layer)
            : base(layer)
        {
            // NOTE: The Quadrant of none means that it won't be transfered
            _Quadrant = Quadrant.None;
        }

        public abstract int QuadrantHandleIndex { get; }

        /// <summary>
        /// Gets or sets the quadrant represented by the gate.
        /// </summary>
        /// <remarks>
        /// This property is used in automated event counting.
        /// </remarks>
        public Quadrant Quadrant
        {
            get
            {
                return _Quadrant;
            }

            set
            {
                // Setting an equal value returns early so OnChanged is raised only on a real
                // change.
                if (_Quadrant == value)
                {
                    return;
                }

                _Quadrant = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets a numeric identifier associated with the gate.
        /// </summary>
        /// <remarks>
        /// The quadrant identifier is used to identify and pair any other
        /// quadrants in a gate pair. For example, given two gates gate1 and 
        /// gate2:
        /// 
        ///  gate1.QuadrantId = 1000 NW (region 10001)
        ///  gate1.QuadrantId = 1010 NE (region 10011)
        ///  gate2.QuadrantId = 1000 SW (region 10000)
        ///  gate2.QuadrantId = 1010 SE (region 10010)
        ///  
        /// In this example, regions 10001, 10011, 10000 and 10010 could
        /// be three-dimensionally represented in a stacking order so that
        /// 10001 appears at the top of the stack of regions, and 100010
        /// as the bottom of the stack of regions.
        /// </remarks>
        public int QuadrantId
        {
            get
            {
                return _QuadrantId;
            }

            set
            {
                if (_QuadrantId == value)
                {
                    return;
                }

                _QuadrantId = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets a tag associated with the computed quadrant.
        /// </summary>
        /// <remarks>
        /// The semantic for the quadrant tag differs slightly from
        /// the QuadrantId. For example, a set of quadrants could be
        /// logically ordered as follows:
        /// 
        ///  gate1.QuadrantTag = "L1N" (NW region)
        ///  gate1.QuadrantTag = "L1P" (NE region)
        ///  gate2.QuadrantId  = "L2N" (SE region)
        ///  gate2.QuadrantTag = "L2P" (SW region).
        ///  
        /// A block of experimental data gated based upon these four
        /// logical regions could apply the following logical gating
        /// logic:
        ///  Percentage being gated positive = ((L1P | L2P) - (L1N | L2N))
        /// </remarks>
        public object QuadrantTag
        {
            get
            {
                return _QuadrantTag;
            }

            set
            {
                // This compares references, so an equal but distinct object, such as a second
                // string with the same text, still raises OnChanged.
                if (_QuadrantTag == value)
                {
                    return;
                }

                _QuadrantTag = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets the gates in the layer that are part of the same quadrant.
        /// </summary>
        public IEnumerable<QuadrantGate> QuadrantGates
        {
            get
            {
                // The gate itself always comes first, even when it is not paired with anything.
                yield return this;

                // NOTE: A quadrant with a Id of 0 is the sentinal marking
                // the non-set quadrant. There is no viable automated path
                // of composing a quadrant with that quadrant.
                if (0 == QuadrantId)
                {
                    yield break;
                }

                // Layer.Gates is enumerated lazily, so changing the layer's gate list while this
                // sequence is read will affect the enumeration.
                foreach (PlotGate gate in Layer.Gates)
                {
                    if (object.ReferenceEquals(this, gate))
                    {
                        continue;
                    }

                    QuadrantGate quadrant = gate as QuadrantGate;
                    if (null == quadrant || QuadrantId != quadrant.QuadrantId)
                    {
                        continue;
                    }

                    yield return quadrant;
                }
            }
        }
    }
}
