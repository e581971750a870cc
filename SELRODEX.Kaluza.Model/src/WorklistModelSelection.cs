/*
 * Selects one or more worklist entries that share the same parent, in a form that can be rebuilt
 * after serialization. Only the entry GUIDs and the optional parent GUID are serialized. Reconnect
 * sets the analysis, and LocateObjects then finds the entries again, either among the parent's
 * children or in the top-level worklist. Derived selections build on the relocated Entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    [Serializable]
    public class WorklistModelSelection : BaseModelSelection, IEquatable<WorklistModelSelection>, IProtocolSelection
    {
        [NonSerialized]
        private List<WorklistEntry> _Entries;

        private HashSet<Guid> Guids;
        private Guid? ParentGuid;

        public WorklistEntry Entry
        {
            get
            {
                AssertObjectsLocated();

                return _Entries[0];
            }
        }

        public IEnumerable<WorklistEntry> Entries
        {
            get
            {
                AssertObjectsLocated();

                return _Entries;
            }
        }

        public override bool IsMultipleSelection
        {
            get { return (Guids.Count > 1); }
        }

        public WorklistModelSelection(WorklistEntry entry)
            : this(new WorklistEntry[] { entry })
        {
        }

        public WorklistModelSelection(IEnumerable<WorklistEntry> entries)
            : base(entries.First().Analysis)
        {
            // e.Owner.Owner must be the same reference for every entry. When it is null,
            // ParentGuid stays null and relocation searches the top-level worklist.
            WorklistEntry parentEntry = entries.First().Owner.Owner;
            if (!entries.All(e => ReferenceEquals(e.Owner.Owner, parentEntry)))
                throw new ArgumentException("child entries cannot be mixed from multiple parents.", "entries");

            if (parentEntry != null)
                ParentGuid = parentEntry.UniqueId;

            _Entries = new List<WorklistEntry>(entries);
            Guids = new HashSet<Guid>(_Entries.Select(e => e.UniqueId).Distinct());
        }

        public bool Equals(WorklistModelSelection other)
        {
            if (other == null)
                return false;

            // object.Equals treats two null parent GUIDs as equal. Entry order and duplicates do
            // not matter.
            return object.Equals(ParentGuid, other.ParentGuid) &&
                Guids.SetEquals(other.Guids);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as WorklistModelSelection);
        }

        public override int GetHashCode()
        {
            // Ignores ParentGuid. This still agrees with Equals, because equal selections have the
            // same GUID set.
            return Guids.Aggregate(0, (hash, guid) => hash ^ guid.GetHashCode());
        }


        protected override void LocateObjects()
        {
            base.LocateObjects();

            if (ParentGuid != null)
            {
                // Single throws if the parent GUID is no longer found in the top-level worklist,
                // or is found more than once.
                WorklistEntry parent = Analysis.Worklist.Single(e => e.UniqueId == ParentGuid);
                _Entries = new List<WorklistEntry>(parent.Children.Where(e => Guids.Contains(e.UniqueId)));
            }
            else
            {
                _Entries = new List<WorklistEntry>(Analysis.Worklist.Where(e => Guids.Contains(e.UniqueId)));
            }
        }

        public IEnumerable<Protocol> GetAssociatedProtocols(IModel model)
        {
            return Entries.Select(e => e.Protocol);
        }
    }
}
