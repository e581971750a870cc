/*
 * Selects one or more protocols through the worklist entries that own them. The protocol list is
 * not serialized. After reconnection, it is rebuilt from each relocated entry's Protocol, and
 * Protocol then returns the first of these.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    [Serializable]
    public class ProtocolSelection : WorklistModelSelection
    {
        [NonSerialized]
        private List<Protocol> _Protocols;

        public Protocol Protocol
        {
            get
            {
                AssertObjectsLocated();
                return _Protocols.First();
            }
        }

        public IEnumerable<Protocol> Protocols
        {
            get
            {
                AssertObjectsLocated();
                return _Protocols;
            }
        }

        public ProtocolSelection(Protocol protocol)
            : this(new Protocol[] { protocol })
        {
        }

        public ProtocolSelection(IEnumerable<Protocol> protocols)
            : base(protocols.Select(p => p.Owner))
        {
            // The input must contain no null items and at least one protocol.
            if (protocols.Any(p => (p == null)))
                throw new ArgumentException("Protocols cannot contain a null reference.", "protocols");

            if (!protocols.Any())
                throw new ArgumentException("One or more protocol must be specified.", "protocols");

            _Protocols = new List<Protocol>(protocols);
        }

        protected override void LocateObjects()
        {
            base.LocateObjects();

            // Subclasses depend on this list being rebuilt before they run their own lookups by
            // name.
            _Protocols = new List<Protocol>(Entries.Select(e => e.Protocol));
        }
    }
}
