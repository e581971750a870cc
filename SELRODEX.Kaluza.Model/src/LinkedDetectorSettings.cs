/*
 * Keeps detector gain and voltage, plus the discriminator detector name and value, in step across
 * the entries of a worklist whose LinkSettings flag is on. A detector is linkable when its source
 * type is not Time and at least one of its measurements is valid. CanLink requires at least two
 * entries whose protocols have equal sets of linkable detector names. CheckLink can clear
 * LinkSettings but never sets it, and Update copies settings from one entry to the others. One
 * static flag, set by Suspend and cleared by disposing the returned scope, makes every public
 * entry point return early. This also keeps Update from re-entering through the Detector Gain and
 * Voltage setters.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;

#endregion

namespace SELRODEX.Kaluza.Model
{
    public static class LinkedDetectorSettings
    {
        #region Properties and Fields

        /// <summary>
        /// Static, so one suspension affects every worklist at once.
        /// </summary>
        static bool SuspendLinkUpdates = false;

        /// <summary>
        /// Lazily evaluated, so the filter runs again each time the result is enumerated.
        /// </summary>
        static IEnumerable<Detector> LinkableDetectors(Protocol protocol)
        {
            return protocol.Detectors.Where(d =>
                d.SourceType != SourceType.Time &&
                d.Measurements.Any(m => m.IsValid)
                );
        }

        #endregion

        #region Methods

        public static bool CanLink(Worklist worklist)
        {
            // Not enough worklist entries.
            if (worklist.Count < 2)
            {
                return false;
            }

            // Names are compared with Detector.NameComparer, and SetEquals ignores order. For
            // example, {FL1,FL2} and {FL2,FL1} link, but adding an entry with only {FL1} makes the
            // result false.
            var current = new HashSet<string>(
                LinkableDetectors(worklist[0].Protocol).Select(d => d.Name),
                Detector.NameComparer);

            for (var i = 1; i < worklist.Count; i++)
            {
                var next = LinkableDetectors(worklist[i].Protocol).Select(d => d.Name);

                if (current.SetEquals(next) == false)
                {
                    return false;
                }
            }

            return true;
        }

        public static void CheckLink(Worklist source)
        {
            if (SuspendLinkUpdates)
            {
                return;
            }

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }            

            // The AND means this can only turn linking off, for instance after a rename or a
            // source type change drops a detector.
            source.LinkSettings = (source.LinkSettings && CanLink(source));     
        }

        public static void CheckLink(WorklistEntry source)
        {
            if (SuspendLinkUpdates)
            {
                return;
            }

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Delegates to the worklist-level check through the entry's owner.
            CheckLink(source.Owner);
        }

        public static void Update(WorklistEntry source)
        {
            if (SuspendLinkUpdates)
            {
                return;
            }

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Runs before Suspend, because CheckLink returns early while suspended.
            CheckLink(source);

            // While suspended, setting Gain or Voltage on other entries' detectors calls back into
            // Update, and those calls return immediately instead of cascading.
            using (Suspend())
            {                
                // Nothing is propagated when linking is off or the source protocol has no
                // acquisition settings.
                if (source.Owner.LinkSettings && source.Protocol.AcquisitionSettings != null)
                {
                    // Get discriminator settings.

                    var discriminatorName = source.Protocol.AcquisitionSettings.DiscriminatorDetectorName;
                    var discriminatorValue = source.Protocol.AcquisitionSettings.DiscriminatorValue;

                    // Get detector settings.

                    var settings = new Dictionary<string, DetectorSettings>(Detector.NameComparer);

                    foreach (var detector in LinkableDetectors(source.Protocol))
                    {
                        settings.Add(detector.Name, new DetectorSettings(detector));
                    }

                    // Update worklist entries.

                    foreach (var entry in source.Owner)
                    {
                        // Skips the source entry itself, comparing by reference.
                        if (! object.ReferenceEquals(entry, source))
                        {
                            entry.Protocol.AcquisitionSettings.DiscriminatorDetectorName = discriminatorName;
                            entry.Protocol.AcquisitionSettings.DiscriminatorValue = discriminatorValue;
                            // Each target entry is marked modified, whether or not any of its
                            // values changed.
                            entry.IsModified = true;

                            foreach (var name in settings.Keys)
                            {
                                // Looks up target detectors by the source's linkable names.
                                // CanLink, checked above, ensured these name sets match.
                                var detector = entry.Protocol.Detectors[name];
                                settings[name].Update(detector);
                            }                            
                        }
                    }
                }
            }
        }

        public static void AddNewEntries(IEnumerable<WorklistEntry> newEntries)
        {
            if (SuspendLinkUpdates)
            {
                return;
            }

            if (newEntries == null)
            {
                throw new ArgumentNullException("newEntries");
            }
                        
            // Takes the worklist from the owner of the first new entry. An empty sequence makes
            // First throw.
            var worklist = newEntries.First().Owner;
            // Reference comparison, so only the very objects passed in are excluded.
            var oldEntries = worklist.Except(newEntries, new ReferenceComparer<WorklistEntry>());

            // Find a suitable source entry for propagating to the new entries.
            // Pre-existing entries have priority over new entries (actually, duplicate entries in newEntries won't be allowed anyway).
            // This will ensure there are no conflicts when a new entry is added.
            // Once the worklist contains only new entries, or in the generic case where there are no pre-existing entries, we favour the earliest
            // entries in the worklist, because this is more likely to yield a sensible result.
            WorklistEntry sourceEntry;
            var firstOldEntryOrDefault = oldEntries.FirstOrDefault();
            if (firstOldEntryOrDefault != null)
            {
                sourceEntry = firstOldEntryOrDefault;
            }
            else
            {
                sourceEntry = newEntries.First();
            }

            // Propagates from the chosen entry to every other entry, including all the new ones.
            Update(sourceEntry);
        }

        public static void AddNewEntry(WorklistEntry entry)
        {
            AddNewEntries(new WorklistEntry[1] { entry });
        }

        /// <summary>
        /// A nested call returns null, and a using block on null does nothing. So only the
        /// outermost scope clears the flag.
        /// </summary>
        public static IDisposable Suspend()
        {
            if (SuspendLinkUpdates)
            {
                return null;
            }
            else
            {
                SuspendLinkUpdates = true;
                return new SuspendedLinkScope();
            }
        }

        #endregion

        #region Classes

        sealed class SuspendedLinkScope : IDisposable
        {
            public void Dispose()
            {
                // Clears the flag unconditionally, ending suspension for all callers.
                SuspendLinkUpdates = false;
            }
        }

        /// <summary>
        /// Snapshots gain and voltage when constructed, so later changes to the source detector do
        /// not alter what is written to targets.
        /// </summary>
        class DetectorSettings
        {
            public DetectorSettings(Detector source)
            {
                Voltage = source.Voltage;
                Gain = source.Gain;
            }

            public int Voltage
            {
                get;
                private set;
            }

            public decimal Gain
            {
                get;
                private set;
            }

            public void Update(Detector target)
            {
                // Writes gain before voltage.
                target.Gain = Gain;
                target.Voltage = Voltage;
            }
        }

        #endregion
    }
}
