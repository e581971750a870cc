/*
 * Upgrades protocols saved with a version below 200, once per protocol. Adapt marks the entry's
 * protocol as adapted. It re-initializes the Area measurement scale coefficients for that protocol
 * and for each child's protocol, then backs up their coefficients and range. Next it drops linked
 * gate constraints whose gates cannot share scales, and runs a visitor over every gate. Finally it
 * replaces quadrant gate constraints with the staggered gates that the visitor gathered.
 * AdaptForTimeAxis is a separate one-time step for composite entries; it visits the gates fed by a
 * child's data set.
 */
namespace SELRODEX.Kaluza.Model {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class VersionAdapterForKaluza15 {

        private readonly WorklistEntry _worklistEntry;
    
        public VersionAdapterForKaluza15( WorklistEntry entry ) {

            _worklistEntry = entry;
        }
        public bool Adapt() {
            // IsAdapted is set before any work, so a second call returns false without adapting
            // again.
            if (Protocol.Version < 200 && !Protocol.IsAdapted) {
                Protocol.IsAdapted = true;
                // Coefficients are updated before the backups, so the backed-up values are the
                // updated ones.
                UpdateMeasurementCoefficient( Protocol );
                Protocol.BackupOriginalCoefficients();
                Protocol.BackupOriginalRange();

                foreach( var link in Protocol.Owner.Children ) {
                    UpdateMeasurementCoefficient( link.Protocol );
                    link.Protocol.BackupOriginalCoefficients();
                    link.Protocol.BackupOriginalRange();
                }

                var visitor = new AdaptProtocalVisitor();
                RemoveNonCompatibleLink();
                foreach (Gate gate in Protocol.Gates.AllGates) {
                    gate.Accept( visitor );
                }
                ConvertQuadrantToStaggeredGate( _worklistEntry, visitor );
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing for the FACSCanto application type. Otherwise only the first Area
        /// measurement, if any, has its scale coefficients re-initialized.
        /// </summary>
        private static void UpdateMeasurementCoefficient( Protocol protocol ) {
            if (AnalysisModel.ApplicationType == ApplicationType.FACSCanto ) {
                return;
            }

            var measurement = protocol.Measurements.FirstOrDefault( a => a.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Area );

            if (measurement != null) {
                measurement.InitScaleCoefficients( false );
            }

        }

        private void RemoveNonCompatibleLink() {
            int i;
            int j;
            int k;
            int linkCount = Protocol.GateConstraints.Count;

            // Walks backwards by index, so removing the constraint at index i does not shift the
            // constraints still to be visited.
            for (i = linkCount - 1; i >= 0; i--) {
                GateConstraint gateConst = Protocol.GateConstraints.ToArray()[i];
                if (gateConst is LinkedGateConstraint) {
                    Gate[] gates = gateConst.Gates.ToArray();
                    Gate g = gates[0];
                    // The first gate's axis count sets how many axes are compared on every gate in
                    // the constraint.
                    int dimension = g.Axes.Count;
                    bool hasRadar = false;

                    foreach (var gate in gates) {
                        if (gate is RadarRectangularGate || gate is RadarEllipticalGate || gate is RadarPolygonalGate) {
                            hasRadar = true;
                        }
                        break;
                    }

                    // Constraints judged to hold radar gates skip both checks below and are kept.
                    if (!hasRadar) {
                        bool hasNullMeasurements = false;

                        foreach (var gate in gates) {
                            for (int d = 0; d < dimension; d++) {
                                if (gate.Axes[d].Measurement == null) {
                                    hasNullMeasurements = true;
                                    break;
                                }
                            }
                            if (hasNullMeasurements)
                                break;
                        }

                        // If any gate has an axis without a measurement, the whole constraint is
                        // removed.
                        if (hasNullMeasurements) {
                            Protocol.GateConstraints.Remove(gateConst);
                            continue;
                        }

                        // Example: if the first gate has scales (A, B) and another gate has (A,
                        // C), the sequences differ and the constraint is removed at that first
                        // mismatch.
                        List<SELRODEX.Kaluza.Core.Scale> scaleList = new List<SELRODEX.Kaluza.Core.Scale>();

                        for (k = 0; k < dimension; k++) {
                            scaleList.Add(g.Axes[k].Scale);
                        }
                        List<SELRODEX.Kaluza.Core.Scale> tempScaleList = new List<SELRODEX.Kaluza.Core.Scale>();
                        for (j = 1; j < gates.Length; j++) {
                            Gate gtemp = gates[j];
                            tempScaleList.Clear();

                            for (int l = 0; l < dimension; l++) {
                                tempScaleList.Add( gtemp.Axes[ l ].Scale );
                            }

                            if (!scaleList.SequenceEqual(tempScaleList)) {
                                Protocol.GateConstraints.Remove(gateConst);
                                break;
                            }
                        }
                    }
                }
            }
        }

        public bool AdaptForTimeAxis(WorklistEntry entryClild) {
            if (entryClild.Protocol.Version < 200 && !entryClild.Protocol.IsTimeAxisAdapted) {
                // Requires a composite container on this adapter's entry. Otherwise the child's
                // flag stays unset and false is returned, so a later call can still adapt it.
                if (_worklistEntry != null && _worklistEntry.ContainerType == ContainerType.Composite) {
                    entryClild.Protocol.IsTimeAxisAdapted = true;
                    var visitor = new AdaptTimeAxisVisitor();
                    foreach (Gate gate in Protocol.Gates.AllGates) {
                        // Only gates whose data set is, by reference, the child's data set are
                        // visited.
                        if (ReferenceEquals(gate.DataSetRef.DataSet, entryClild.DataSet)) {
                            gate.Accept(visitor);
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the protocol through the entry on each access.
        /// </summary>
        private Protocol Protocol { get {return _worklistEntry.Protocol;} }

        private void ConvertQuadrantToStaggeredGate( WorklistEntry entry, AdaptProtocalVisitor rvObject ) {
            // Quadrant constraints are collected first, because the loop below removes them from
            // the same collection.
            var quadrantConstraints = new List<QuadrantGateConstraint>();
            foreach (var constraint in entry.Protocol.GateConstraints) {
                if (constraint is QuadrantGateConstraint) {
                    quadrantConstraints.Add(constraint as QuadrantGateConstraint);
                }
            }

            foreach (var quadrant in quadrantConstraints) {
                quadrant.Accept(rvObject);
            }

            // The visitor's DcStaggered map, filled when the quadrant constraints accepted it,
            // pairs each quadrant constraint with its staggered replacement.
            foreach (var qe in rvObject.DcStaggered.Keys) {
                // Names are read before the replacement and assigned again afterwards, so the
                // staggered gates take over the quadrant gates' names.
                string originalNameLL = qe.LowerLeft.Name;
                string originalNameLR = qe.LowerRight.Name;
                string originalNameUL = qe.UpperLeft.Name;
                string originalNameUR = qe.UpperRight.Name;
                var se = rvObject.DcStaggered[qe];
                CopyGateProperty(qe.LowerLeft, se.LowerLeft);
                CopyGateProperty(qe.LowerRight, se.LowerRight);
                CopyGateProperty(qe.UpperLeft, se.UpperLeft);
                CopyGateProperty(qe.UpperRight, se.UpperRight);

                entry.Protocol.Gates.Replace(qe.LowerLeft, se.LowerLeft);
                entry.Protocol.Gates.Replace(qe.LowerRight, se.LowerRight);
                entry.Protocol.Gates.Replace(qe.UpperLeft, se.UpperLeft);
                entry.Protocol.Gates.Replace(qe.UpperRight, se.UpperRight);

                // After the four corner gates are replaced, the quadrant constraint's Gates and
                // the constraint itself are removed from the protocol.
                entry.Protocol.Gates.Remove(qe.Gates);
                entry.Protocol.GateConstraints.Remove(qe);

                se.LowerLeft.Name = originalNameLL;
                se.LowerRight.Name = originalNameLR;
                se.UpperLeft.Name = originalNameUL;
                se.UpperRight.Name = originalNameUR;
            }
        }

        /// <summary>
        /// Copies geometry, axes, bit field, coefficients, color, expression, statistics, input
        /// gate, offsets, zoom and center from the source to the destination. The CopyTo calls
        /// write into the destination's existing collections.
        /// </summary>
        static private void CopyGateProperty(Gate gSrc, Gate gDes)
        {
            gDes.Angle = gSrc.Angle;
            gSrc.Axes.CopyTo(gDes.Axes);
            gSrc.BitField.CopyTo(gDes.BitField);
            gSrc.Coefficients.CopyTo(gDes.Coefficients);
            gDes.Color = gSrc.Color;
            gDes.IsColorEnabled = gSrc.IsColorEnabled;
            gDes.ExpressionText = gSrc.ExpressionText;
            // Called after the expression text is copied. It asks the destination's owner to
            // invalidate the min terms for the source's data set.
            gDes.Owner.InvalidateMinTerms( gSrc.DataSetRef );
            gDes.GateStatistics = gSrc.GateStatistics;
            gDes.InputGate = gSrc.InputGate;
            gDes.LabelOffset = gSrc.LabelOffset;
            gDes.Offset = gSrc.Offset;

            gDes.Zoom = gSrc.Zoom;
            gDes.CenterX = gSrc.CenterX;
            gDes.CenterY = gSrc.CenterY;
        }
    }
}
