using System.Collections.Generic;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// Which events lie in which gate, worked out once per gate for one computation on the
    /// engine thread. A gate that is being evaluated, or that does not exist, holds no events.
    /// </summary>
    internal sealed class ComputeEngineGating
    {
        private readonly IDictionary<int, ComputeEngineGate> _Gates;
        private readonly IList<float[]> _Events;
        private readonly Dictionary<int, bool[]> _Members = new Dictionary<int, bool[]>();

        internal ComputeEngineGating(IDictionary<int, ComputeEngineGate> gates, IList<float[]> events)
        {
            _Gates = gates;
            _Events = events;
        }

        internal IList<float[]> Events
        {
            get { return _Events; }
        }

        /// <summary>
        /// One flag per event; null for Ungated, which holds every event.
        /// </summary>
        internal bool[] this[int gateId]
        {
            get
            {
                if (gateId == ComputeEngineConstants.Ungated)
                {
                    return null;
                }

                bool[] members;
                if (_Members.TryGetValue(gateId, out members))
                {
                    return members ?? new bool[_Events.Count];
                }

                ComputeEngineGate gate;
                if (!_Gates.TryGetValue(gateId, out gate))
                {
                    return new bool[_Events.Count];
                }

                _Members[gateId] = null;
                members = gate.Evaluate(this);
                _Members[gateId] = members;
                return members;
            }
        }

        internal bool TryGetGate(int gateId, out ComputeEngineGate gate)
        {
            return _Gates.TryGetValue(gateId, out gate);
        }

        internal bool Contains(int gateId, int eventIndex)
        {
            var members = this[gateId];
            return members == null || members[eventIndex];
        }

        internal int Count(int gateId)
        {
            var members = this[gateId];
            if (members == null)
            {
                return _Events.Count;
            }

            int count = 0;
            foreach (var member in members)
            {
                if (member)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
