using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Defines static members related to linked compensation.
  /// </summary>
  public static class LinkedCompensation
  {
    /// <summary>
    /// Determines whether all detectors compensated in the protocol of the first
    /// entry in the worklist are identical to those compensated in the protocol of the
    /// remaining entries.
    /// </summary>
    /// <param name="worklist">The <see cref="Worklist"/> from which protocols are taken.</param>
    /// <returns><see langword="true"/> if all detectors compensated in the protocol of the first
    /// entry in the worklist are identical to those compensated in the protocol of the
    /// remaining entries; otherwise <see langword="false"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="worklist"/> is <see langword="null"/>.</exception>
    public static bool CanLink(Worklist worklist)
    {
      if (worklist == null)
        throw new ArgumentNullException("worklist");

      // Cannot link if less than 2 entries.
      if (worklist.Count < 2)
        return false;

      // Construct set of compensated detectors of first entry.
      var entrySet = new HashSet<string>
        (worklist[0].Protocol.Compensation.CompensatedDetectorNames,
        Detector.NameComparer);

      // Iterate over other entries.
      for (int i = 1; i < worklist.Count; ++i)
        {
          // Cannot link if compensated detector sets are different.
          if (!entrySet.SetEquals(worklist[i].Protocol.Compensation.CompensatedDetectorNames))
            return false;
        }

      // This condition has not been violated.
      return true;
    }

    /// <summary>
    /// Forces the worklist's link flag off once its entries no longer compensate the same detector
    /// set. The flag is only ever cleared here, never set. Does nothing while updates are
    /// suspended, even for a null worklist.
    /// </summary>
    public static void CheckLink(Worklist source)
    {
      // Return if link updates are suspended.
      if (LinkedCompensation.SuspendLinkUpdates)
        return;

      // Check arguments.
      if (source == null)
        throw new ArgumentNullException("source");

      // Suspend linking if the source is no longer linkable.
      source.LinkCompensation = source.LinkCompensation && CanLink(source);
    }

    /// <summary>
    /// Checks the worklist that owns the entry; the entry's own compensation is not inspected.
    /// </summary>
    public static void CheckLink(WorklistEntry source)
    {
      // Check arguments.
      if (source == null)
        throw new ArgumentNullException("source");

      CheckLink(source.Owner);
    }

    /// <summary>
    /// Copies the source entry's whole compensation into every other entry of its worklist and
    /// marks them modified, but only while the worklist stays linked.
    /// </summary>
    public static void Update(WorklistEntry source)
    {
      // Return if link updates are suspended.
      if (LinkedCompensation.SuspendLinkUpdates)
        return;

      // Check arguments.
      if (source == null)
        throw new ArgumentNullException("source");

      // Retrieve owner.
      var worklist = source.Owner;
      // The link check must come before the copy; otherwise compensation could be copied across
      // entries whose detector sets no longer match.
      CheckLink(worklist);

      // Update entries if link flag is set.
      if (worklist.LinkCompensation)
      {
        // Iterate over worklist entries.
        foreach (var target in worklist)
        {
          // Update target entry from source entry, skipping source entry.
          if (!ReferenceEquals(source, target))
          {
            // Replace compensation definition with definition in source entry.
            target.Protocol.Compensation.CopyCore(source.Protocol.Compensation);

            // Flag target entry as modified.
            target.IsModified = true;
          }
        }
      }
    }

    /// <summary>
    /// Same as the entry overload, but it starts from a compensation object and climbs through its
    /// protocol to reach the owning entry and worklist.
    /// </summary>
    public static void Update(DetectorCompensation source)
    {
      // Return if link updates are suspended.
      if (LinkedCompensation.SuspendLinkUpdates)
        return;

      // Check arguments.
      if (source == null)
        throw new ArgumentNullException("source");

      // Retrieve owner.
      var sourceEntry = source.Protocol.Owner;
      // Needs the compensation to be attached to a protocol that has an owner entry inside a
      // worklist; a detached compensation gives a null worklist here.
      var worklist = sourceEntry.Owner;
      CheckLink(worklist);

      // Update entries if link flag is set.
      if (worklist.LinkCompensation)
      {
        // Iterate over worklist entries.
        foreach (var target in worklist)
        {
          // Update target entry from source entry, skipping source entry.
          if (!ReferenceEquals(sourceEntry, target))
          {
            // Replace compensation definition with definition in source entry.
            target.Protocol.Compensation.CopyCore(source);

            // Flag target entry as modified.
            target.IsModified = true;
          }
        }
      }
    }

    /// <summary>
    /// Copies the compensation definition of the first existing worklist entry
    /// to every other entry in the worklist.
    /// </summary>
    /// <param name="newEntries">The entries newly added to the worklist.</param>
    /// <exception cref="ArgumentNullException"><paramref name="newEntries"/> is <see langword="null"/>.</exception>
    public static void AddNewEntries(IEnumerable<WorklistEntry> newEntries)
    {
      // Return if link updates are suspended.
      if (LinkedCompensation.SuspendLinkUpdates)
        return;

      // Check arguments.
      if (newEntries == null)
        throw new ArgumentNullException("newEntries");

      // Select the non-new entries.
      var owner = newEntries.First().Owner;
      // Compares by reference, so entries that are merely equal to a new entry still count as
      // existing ones.
      var remainder = owner.Except(newEntries, new ReferenceComparer<WorklistEntry>());

      // Get the first non-new entry.
      // If there is no non-new entry, get the first new entry.
      var firstEntry = remainder.FirstOrDefault();
      // When every entry in the worklist is new, the first new entry becomes the source of the
      // compensation.
      if (firstEntry == null)
        firstEntry = newEntries.First();

      // Perform normal update on the first entry.
      Update(firstEntry);
    }

    /// <summary>
    /// Wraps one entry in an array so it goes through the batch path. The batch call reads its
    /// first element, so a null entry fails there and not with an argument check.
    /// </summary>
    public static void AddNewEntry(WorklistEntry entry)
    {
      AddNewEntries(new[] { entry });
    }

    /// <summary>
    /// Suspends link updates;
    /// </summary>
    /// <remarks>
    /// <para>Returns an object to be disposed when updates should be resumed.</para>
    /// </remarks>
    /// <returns>An object to be disposed to resume link updates, or <see langword="null"/>
    /// if link updates were already suspended.</returns>
    public static IDisposable Suspend()
    {
      // If already suspended.
      if (LinkedCompensation.SuspendLinkUpdates)
        // Just exit.
        return null;

      // Otherwise flag suspended.
      LinkedCompensation.SuspendLinkUpdates = true;
      // Disposing this scope clears the flag. Nested calls get null, so only the outermost caller
      // resumes updates.
      return new SuspendedLinkScope();
    }

    /// <summary>
    /// Static, so one suspension pauses linking for every worklist in the process.
    /// </summary>
    private static bool SuspendLinkUpdates;

    #region Nested Types

    private sealed class SuspendedLinkScope : IDisposable
    {
      public void Dispose()
      {
        LinkedCompensation.SuspendLinkUpdates = false;
      }
    }

    #endregion Nested Types
  }
}
