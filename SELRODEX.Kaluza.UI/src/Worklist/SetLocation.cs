/*
 * Places the selected entries on worklist locations, starting at a target slot and moving up one
 * slot at a time, wrapping from the maximum back to 1. With push off, occupied slots are skipped;
 * with push on, the occupant is displaced and queued behind the selection. The worklist is then
 * reordered by location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Model.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
    [Serializable()]
    public class SetLocation : BaseAction
    {
        private int? TargetLocation;
        private bool Push;

        public SetLocation(WorklistModelSelection selection, int? targetLocation, bool push) : base(selection)
        {
            if (selection == null)
            {
                throw new ArgumentNullException(nameof(selection));
            }

            // A null target passes this check, because comparisons with null are false, and
            // placement then starts at slot 1.
            if (targetLocation <= 0 || targetLocation > SELRODEX.Kaluza.Model.Worklist.GetMaximumCount(0))
            {
                throw new ArgumentOutOfRangeException(nameof(targetLocation));
            }

            TargetLocation = targetLocation;
            Push = push;
        }

        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)base.Selection; }
        }

        public override string Description
        {
            get { return Resources.SetLocationActionDescription; }
        }

        public override bool ModifiesWorklistEntry
        {
            get { return false; }
        }

        public override bool SkipsProtocolSynchronization
        {
            get { return true; }
        }

        protected override void Execute(IModel model)
        {
            var analysisModel = (AnalysisModel)model;
            foreach (WorklistEntry entry in Selection.Entries)
            {
                // Selected entries are unplaced first, so they are not counted as occupants of
                // their own old slots.
                entry.Location = 0;
            }

            var pendingSelectedEntries = new Queue<WorklistEntry>(Selection.Entries);
            var existingEntriesOnLocations = new Dictionary<int, WorklistEntry>();
            foreach (WorklistEntry entry in analysisModel.Worklist)
            {
                // Location 0 means unplaced. Each occupied slot must belong to one entry, because
                // a repeated location makes Add throw.
                if (entry.Location >= 1)
                {
                    existingEntriesOnLocations.Add(entry.Location, entry);
                }
            }

            int newLocation = TargetLocation ?? 1;
            while (pendingSelectedEntries.Count > 0)
            {
                bool occupied = existingEntriesOnLocations.ContainsKey(newLocation);

                // Trace with push on, target 3, selection A then B, X at slot 3 and slots 4 and 5
                // free: X is unplaced and queued behind B, A takes 3, B takes 4, then X takes 5.
                if (occupied && Push)
                {
                    WorklistEntry entry = existingEntriesOnLocations[newLocation];
                    entry.Location = 0;
                    pendingSelectedEntries.Enqueue(entry);
                }

                if (!occupied || Push)
                {
                    WorklistEntry entry = pendingSelectedEntries.Dequeue();
                    entry.Location = newLocation;
                }

                newLocation = (newLocation < SELRODEX.Kaluza.Model.Worklist.GetMaximumCount(0)) ? (newLocation + 1) : 1;
            }

            // OrderBy is stable and sorts unplaced entries (location 0) first; the list passed on
            // gives each entry's current index in its new order.
            analysisModel.Worklist.Rearrange(analysisModel.Worklist.OrderBy(we => we.Location).Select(we => analysisModel.Worklist.IndexOf(we)).ToList());
        }
    }
}
