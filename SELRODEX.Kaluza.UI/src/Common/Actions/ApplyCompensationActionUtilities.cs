/*
 * Copies detector compensation, meaning autofluorescence values and spillover cells, from one
 * worklist entry's protocol into destination entries picked by index from a worklist. Protocol
 * entries receive it directly, composite entries pass it to each child, and compensation entries
 * are rejected with a message. Problems from all destinations are gathered and thrown together as
 * one KaluzaException after the loop. By then, every destination that qualified has already been
 * changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    [Serializable]
    public static class ApplyCompensationActionUtilities
    {
        public static void ApplyCompensationInnerExecute(WorklistEntry source,
                                                         IEnumerable<WorklistEntry> worklist,
                                                         IEnumerable<int> destinationIndexes)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (worklist == null)
            {
                throw new ArgumentNullException("worklist");
            }
            if (destinationIndexes == null)
            {
                throw new ArgumentNullException("destinationIndexes");
            }

            List<KaluzaMessage> errorMessages = new List<KaluzaMessage>();
            foreach (int destinationIndex in destinationIndexes)
            {
                // ElementAt walks the sequence to each index. An index outside the worklist throws
                // ArgumentOutOfRangeException and is not collected as a message.
                WorklistEntry destination = worklist.ElementAt(destinationIndex);
                if (destination.IsProtocol())
                {
                    DoReplaceCompensation(source, destination, errorMessages);
                }
                else if (destination.IsCompensation())
                {
                    errorMessages.Add(CommonMessages.ApplyCompensationInvalidTargetError(destination.Protocol.Name));
                }
                else if (destination.IsComposite())
                {
                    // Children are passed on without checking their own entry type.
                    foreach (WorklistEntry child in destination.Children)
                    {
                        DoReplaceCompensation(source, child, errorMessages);
                    }
                }
                else
                {
                    // this cannot happen
                    throw new InvalidOperationException();
                }
            }
            // if there are ANY error messages, we don't want to execute
            // this action otherwise the user will have undo-ed something
            // they didn't mean to by clicking cancel
            if (errorMessages.Count > 0)
            {
                throw new KaluzaException(errorMessages);
            }
        }

        /// <summary>
        /// A destination qualifies only if every detector it compensates also exists in the source,
        /// with names compared by Detector.NameComparer, and at least two detectors are shared. For
        /// example, source {FL1, FL2, FL3} and destination {FL1, FL2} qualify, copying 2
        /// autofluorescence values and 4 spillover cells. Destination {FL1, FL9} fails both checks
        /// and adds two messages.
        /// </summary>
        private static void DoReplaceCompensation(WorklistEntry source, WorklistEntry destination, IList<KaluzaMessage> errorMessages)
        {
            Boolean disqualified = false;
            DetectorCompensation destinationCompensation = destination.Protocol.Compensation;
            DetectorCompensation sourceCompensation = source.Protocol.Compensation;
            HashSet<String> destinationNameHash =
              new HashSet<String>(destinationCompensation.CompensatedDetectorNames, Detector.NameComparer);
            HashSet<String> sourceNameHash =
              new HashSet<String>(sourceCompensation.CompensatedDetectorNames, Detector.NameComparer);

            // When the source display name has an error, the source falls back to its file name
            // without the directory. The destination display name is used as it is.
            String sourceDisplayName = source.DataSet.DisplayName;
            if (source.DataSet.DisplayNameError != null)
            {
                sourceDisplayName = Path.GetFileName(source.FileName);
            }

            // disqualify if any of the destination detectors are not present in the source
            if (!destinationNameHash.IsSubsetOf(sourceNameHash))
            {
                errorMessages.Add(CommonMessages.ApplyCompensationDisjointDetectorsError(sourceDisplayName,
                                                                                         destination.DataSet.DisplayName));
                disqualified = true;
            }

            // calculate matching detector names
            destinationNameHash.IntersectWith(sourceNameHash);
            // disqualify if less than 2 detectors match (will this ever happen? apparently yes)
            if (destinationNameHash.Count < 2)
            {
                errorMessages.Add(CommonMessages.ApplyCompensationNoMatchingColumnsError(sourceDisplayName,
                                                                                         destination.DataSet.DisplayName));
                disqualified = true;
            }

            // apply if we are still qualified
            if (!disqualified)
            {
                foreach (String detectorName in destinationNameHash)
                {
                    destinationCompensation.Autofluorescence[detectorName] = sourceCompensation.Autofluorescence[detectorName];
                    // The inner loop covers every ordered pair, diagonal included, so n shared
                    // detectors overwrite n by n spillover cells.
                    foreach (String detector2Name in destinationNameHash)
                    {
                        destinationCompensation.Spillover[detectorName, detector2Name]
                          = sourceCompensation.Spillover[detectorName, detector2Name];
                    }
                }
            }
        }
    }
}
