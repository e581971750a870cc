/*
 * Copies one child protocol of a composite worklist entry into the composite's own protocol,
 * binding the copies to the dataset reference found for that child's index. CopyChildProtocol runs
 * four visitor passes in a fixed order: gates, then gate constraints, then sheets with their
 * items, then sheet item constraints. Each later pass resolves references through a map filled by
 * an earlier one: ChildGateCopier keys copied gates by source gate name, and ChildSheetItemCopier
 * maps source node IDs to copied node IDs, so links can only be rebuilt once their members exist.
 * Gates that belong to a vertical, hinged, staggered or quadrant constraint are recreated together
 * with a newly named constraint the first time any member gate is visited. Finally
 * ClearCustParamProtocolContent is called on the child protocol.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// CopyChildProtocol is the entry point; it creates the nested visitors fresh for each call, so
    /// no copy state carries over from one call to the next.
    /// </summary>
    public static class CompositeProtocolUtilities
    {
        /// <summary>
        /// Creates an empty sheet of the same kind in the composite protocol under a name from
        /// MakeUniqueSheetName, so it cannot clash with sheets already there, and returns it for
        /// the caller to fill with items; plot and report sheets also take the child sheet's own
        /// settings through CopyTo.
        /// </summary>
        private static Model.Sheet CopyChildSheet(Model.Sheet childSheet, Protocol compositeProtocol)
        {
            // An empty child sheet produces no composite sheet; the caller checks for null and
            // skips item copying for it.
            if (childSheet.IsEmpty) return null;

            var childAsPlotSheet = childSheet as PlotSheet;
            var childAsReportSheet = childSheet as ReportSheet;
            var childAsComparedSheet = childSheet as ComparedSheet;
            // The casts are tested in the order plot, report, compared, and the first non-null one
            // decides the kind; any other sheet type throws InvalidOperationException.
            if (childAsPlotSheet != null)
            {
                var compositePlotSheet = compositeProtocol.Sheets.AddNewPlotSheet(
                    compositeProtocol.Sheets.MakeUniqueSheetName(SheetType.Plot));
                childAsPlotSheet.CopyTo(compositePlotSheet);
                return compositePlotSheet;
            }
            else if (childAsReportSheet != null)
            {
                var compositeReportSheet = compositeProtocol.Sheets.AddNewReportSheet(
                    compositeProtocol.Sheets.MakeUniqueSheetName(SheetType.Report));
                childAsReportSheet.CopyTo(compositeReportSheet);
                return compositeReportSheet;
            }
            else if (childAsComparedSheet != null)
            {
                // A compared sheet gets no CopyTo call; it is created with the child's LeftSheetId
                // and RightSheetId passed as they are, and its items are still copied afterwards
                // by the caller.
                var compositeComparedSheet = compositeProtocol.Sheets.AddNewComparedReportSheet(
                    compositeProtocol.Sheets.MakeUniqueSheetName(SheetType.ComparedReport),
                    childAsComparedSheet.LeftSheetId, childAsComparedSheet.RightSheetId);
                return compositeComparedSheet;
            }
            else throw new InvalidOperationException();
        }

        /// <summary>
        /// Copies the child at childIndex into compositeEntry.Protocol; childIndex must lie in
        /// 0..Children.Count-1, for example 0 to 2 for three children, or
        /// ArgumentOutOfRangeException is thrown. replaceCustomizedParameters is only forwarded to
        /// the final clearing call on the child protocol.
        /// </summary>
        public static void CopyChildProtocol(WorklistEntry compositeEntry, int childIndex , bool replaceCustomizedParameters = true)
        {
            if (compositeEntry == null) throw new ArgumentNullException("compositeEntry");
            if (childIndex < 0 || childIndex >= compositeEntry.Children.Count)
                throw new ArgumentOutOfRangeException("childIndex");

            var childEntry = compositeEntry.Children[childIndex];
            var childProtocol = childEntry.Protocol;
            var compositeProtocol = compositeEntry.Protocol;

            // The same childIndex selects the composite's dataset reference, and every copied gate
            // and data-bound sheet item is attached to it; if Find returns null, the
            // ChildGateCopier constructor throws ArgumentNullException before anything is added.
            var datasetRef = compositeProtocol.DataSetRefs.Find(childIndex);

            var childGateCopier = new ChildGateCopier(datasetRef);
            // This first pass creates every gate; input-gate links are set only afterwards because
            // a gate may be visited before the gate it takes input from, and FindCopiedGate throws
            // InvalidOperationException for a gate that has not been copied yet.
            foreach (var gate in childProtocol.Gates.AllGates) gate.Accept(childGateCopier);
            foreach (var gate in childProtocol.Gates.AllGates)
            {
                // For gates that have an input gate, the copy is pointed at the copied input gate
                // in the composite rather than at the child's gate.
                if (gate.InputGate != null)
                {
                    var copiedGate = childGateCopier.FindCopiedGate(gate);
                    var copiedInputGate = childGateCopier.FindCopiedGate(gate.InputGate);
                    copiedGate.InputGate = copiedInputGate;
                }
            }

            // Gate constraints run only after all gates exist, because the constraint copier
            // resolves every member gate through childGateCopier's name map.
            var childGateConstraintCopier = new ChildGateConstraintCopier(
              compositeProtocol, childGateCopier);
            foreach (var constraint in childProtocol.GateConstraints)
                constraint.Accept(childGateConstraintCopier);

            // One item copier serves all sheets, so its node-ID map covers every sheet; the sheet
            // item constraint pass below depends on that to link items that sit on different
            // sheets.
            var childSheetItemCopier = new ChildSheetItemCopier(datasetRef);
            foreach (var childSheet in childProtocol.Sheets)
            {
                var copiedSheet = CopyChildSheet(childSheet, compositeProtocol);
                if (copiedSheet != null)
                {
                    // Reset for each sheet because the master-page pass of a previous report sheet
                    // leaves it true.
                    childSheetItemCopier.AddToMasterPage = false;
                    childSheetItemCopier.DestinationSheet = copiedSheet;

                    foreach (var sheetItemNode in childSheet)
                        sheetItemNode.Item.Accept(childSheetItemCopier);

                    // Report sheets also carry master-page items; they are copied after the normal
                    // items with AddToMasterPage set, so AppendItem places them on the copied
                    // sheet's master page.
                    var childSheetAsReportSheet = childSheet as ReportSheet;
                    if (childSheetAsReportSheet!=null)
                    {
                        childSheetItemCopier.AddToMasterPage = true;
                        foreach (var sheetItemNode in childSheetAsReportSheet.MasterNodes)
                            sheetItemNode.Item.Accept(childSheetItemCopier);
                    }
                }
            }

            // Runs last because FindCopiedSheetItem can only resolve items the sheet pass has
            // already recorded.
            var childSheetItemConstraintCopier = new ChildSheetItemConstraintCopier(
              compositeProtocol, childSheetItemCopier);
            foreach (var constraint in childProtocol.SheetItemConstraints)
                constraint.Accept(childSheetItemConstraintCopier);

            // Runs on the child protocol, not the composite, once everything has been copied; the
            // first argument is fixed to false and the second is the caller's flag.
            childProtocol.ClearCustParamProtocolContent(false, replaceCustomizedParameters);

        }

        /// <summary>
        /// Visits child gates and adds a copy of each to the composite protocol on the given
        /// dataset reference, keeping the gate name. Plain gates are copied one by one; a gate that
        /// belongs to a vertical, hinged, staggered or quadrant constraint makes the copier build a
        /// new constraint of the same kind and copy all of its member gates at once.
        /// </summary>
        private class ChildGateCopier : IGateVisitor
        {
            private DataSetRef CompositeDataSet;
            private Protocol CompositeProtocol;
            /// <summary>
            /// Maps a child gate's name to its copy; Dictionary.Add throws ArgumentException if two
            /// child gates with the same name are copied, and the ContainsKey checks in the
            /// constraint branches rely on sibling gates being registered here.
            /// </summary>
            private Dictionary<string, Gate> CopiedGates;

            public ChildGateCopier(DataSetRef destinationDataSet)
            {
                if (destinationDataSet == null) throw new ArgumentNullException("destinationDataSet");
                this.CompositeDataSet = destinationDataSet;
                // The protocol that receives the gates is reached two owners up from the dataset
                // reference.
                this.CompositeProtocol = destinationDataSet.Owner.Owner;
                this.CopiedGates = new Dictionary<string, Gate>();
            }

            /// <summary>
            /// Lookup is by name, so it returns the copy of the child gate with that name; a gate
            /// that was never copied raises InvalidOperationException rather than returning null.
            /// </summary>
            public Gate FindCopiedGate(Gate childProtocolGate)
            {
                if (childProtocolGate == null) throw new ArgumentNullException("childProtocolGate");
                if (CopiedGates.ContainsKey(childProtocolGate.Name))
                    return CopiedGates[childProtocolGate.Name];
                throw new InvalidOperationException();
            }

            void IGateVisitor.Visit(BooleanGate gate)
            {
                var newGate = CompositeProtocol.Gates.AddBooleanGate(CompositeDataSet, gate.Name);
                CopyGate(gate, newGate);
            }
            void IGateVisitor.Visit(EllipticalGate gate)
            {
                var newGate = CompositeProtocol.Gates.AddEllipticalGate(CompositeDataSet, gate.Name);
                CopyGate(gate, newGate);
            }

            /// <summary>
            /// A linear gate without a vertical constraint is copied alone under its own name.
            /// </summary>
            void IGateVisitor.Visit(LinearGate gate)
            {
                if (gate.VerticalConstraint == null)
                {
                    var newGate = CompositeProtocol.Gates.AddLinearGate(CompositeDataSet, gate.Name);
                    CopyGate(gate, newGate);
                    return;
                }

                // The first member of a vertical constraint to be visited copies both Left and
                // Right; when the other member comes up, its name is already in CopiedGates and
                // nothing more happens, so the constraint is built only once.
                if (!CopiedGates.ContainsKey(gate.Name))
                {
                    var sourceConstraint = gate.VerticalConstraint;
                    // The new constraint gets its name from GateNames for the composite dataset,
                    // while the copied member gates keep their child names as keys through
                    // CopyGate.
                    var newGateName = GateNames.GetNewGateName(CompositeDataSet, sourceConstraint);
                    // The two zero arguments are passed as they stand; only XMin and XMax are
                    // taken from the source constraint.
                    var destinationConstraint = CompositeProtocol.GateConstraints.AddVerticalGateConstraint(
                      CompositeDataSet, newGateName, 0, 0, sourceConstraint.XMin, sourceConstraint.XMax);
                    CopyGate(sourceConstraint.Left, destinationConstraint.Left);
                    CopyGate(sourceConstraint.Right, destinationConstraint.Right);
                }
            }

            void IGateVisitor.Visit(PolygonalGate gate)
            {
                if (gate.HingedGateConstraint == null && gate.StaggeredGateConstraint == null)
                {
                    var newGate = CompositeProtocol.Gates.AddPolygonalGate(CompositeDataSet, gate.Name);
                    CopyGate(gate, newGate);
                    return;
                }

                // Same once-per-constraint rule as the vertical case: hinged takes priority when
                // both constraints are set, otherwise the staggered branch runs, and either way
                // all four corner gates are copied on the first visit.
                if (!CopiedGates.ContainsKey(gate.Name))
                {
                    HingedGateConstraint sourceConstraint = null;
                    GateName newGateName = default(GateName);
                    HingedGateConstraint destinationConstraint = null;
                    if (gate.HingedGateConstraint != null)
                    {
                        sourceConstraint = gate.HingedGateConstraint;
                        newGateName = GateNames.GetNewGateName(CompositeDataSet, sourceConstraint);
                        destinationConstraint = CompositeProtocol.GateConstraints.AddHingedGateConstraint(
                           CompositeDataSet, newGateName, 0, 0, 
                           sourceConstraint.MinX, sourceConstraint.MaxX, 
                           sourceConstraint.MinY, sourceConstraint.MaxY);
                        // Besides the range passed to the add call, the hinged constraint's
                        // content properties are copied over before its gates.
                        sourceConstraint.CopyContentPropertiesTo(destinationConstraint);
                        CopyGate(sourceConstraint.LowerLeft, destinationConstraint.LowerLeft);
                        CopyGate(sourceConstraint.LowerRight, destinationConstraint.LowerRight);
                        CopyGate(sourceConstraint.UpperLeft, destinationConstraint.UpperLeft);
                        CopyGate(sourceConstraint.UpperRight, destinationConstraint.UpperRight);
                    }
                    else
                    {
                        var sourceStaggeredConstraint = gate.StaggeredGateConstraint;
                        var newStaggeredGateName = GateNames.GetNewGateName(CompositeDataSet, sourceStaggeredConstraint);
                        var destinationStaggeredConstraint = CompositeProtocol.GateConstraints.AddStaggeredGateConstraint(
                           CompositeDataSet, newStaggeredGateName, 0, 0,
                           sourceStaggeredConstraint.MinX, sourceStaggeredConstraint.MaxX,
                           sourceStaggeredConstraint.MinY, sourceStaggeredConstraint.MaxY);
                        // The staggered constraint is created with the source ranges and then
                        // copied with CopyTo, before its four corner gates are copied.
                        sourceStaggeredConstraint.CopyTo(destinationStaggeredConstraint);
                        CopyGate(sourceStaggeredConstraint.LowerLeft, destinationStaggeredConstraint.LowerLeft);
                        CopyGate(sourceStaggeredConstraint.LowerRight, destinationStaggeredConstraint.LowerRight);
                        CopyGate(sourceStaggeredConstraint.UpperLeft, destinationStaggeredConstraint.UpperLeft);
                        CopyGate(sourceStaggeredConstraint.UpperRight, destinationStaggeredConstraint.UpperRight);
                    }
                }
            }

            void IGateVisitor.Visit(RadarEllipticalGate gate)
            {
                var newGate = CompositeProtocol.Gates.AddRadarEllipticalGate(CompositeDataSet, gate.Name);
                CopyGate(gate, newGate);
            }

            void IGateVisitor.Visit(RadarPolygonalGate gate)
            {
                var newGate = CompositeProtocol.Gates.AddRadarPolygonalGate(CompositeDataSet, gate.Name);
                CopyGate(gate, newGate);
            }

            void IGateVisitor.Visit(RadarRectangularGate gate)
            {
                var newGate = CompositeProtocol.Gates.AddRadarRectangularGate(CompositeDataSet, gate.Name);
                CopyGate(gate, newGate);
            }

                /// <summary>
                /// Rectangular gates in a quadrant constraint follow the vertical case: the first
                /// of the four corners to be visited creates a new quadrant constraint and copies
                /// all four, and the add call takes no range values from the source.
                /// </summary>
                void IGateVisitor.Visit(RectangularGate gate)
                {
                    if (gate.QuadrantGateConstraint == null)
                    {
                        var newGate = CompositeProtocol.Gates.AddRectangularGate(CompositeDataSet, gate.Name);
                        CopyGate(gate, newGate);
                        return;
                    }

                    if (!CopiedGates.ContainsKey(gate.Name))
                    {
                        var sourceConstraint = gate.QuadrantGateConstraint;
                        var newGateName = GateNames.GetNewGateName(CompositeDataSet, sourceConstraint);
                        var destinationConstraint = CompositeProtocol.GateConstraints.AddQuadrantGateConstraint(
                             CompositeDataSet, newGateName, 0, 0);
                        CopyGate(sourceConstraint.LowerLeft, destinationConstraint.LowerLeft);
                        CopyGate(sourceConstraint.LowerRight, destinationConstraint.LowerRight);
                        CopyGate(sourceConstraint.UpperLeft, destinationConstraint.UpperLeft);
                        CopyGate(sourceConstraint.UpperRight, destinationConstraint.UpperRight);
                    }
                }

                /// <summary>
                /// Every gate copy goes through here, so this is the only place that registers a
                /// gate in CopiedGates; the source name is the key, and the copy has its EngineID
                /// cleared instead of keeping the child's value.
                /// </summary>
                private void CopyGate(Gate source, Gate newGate)
                {
                    source.CopyTo(newGate, true);
                    newGate.EngineID = null;
                    CopiedGates.Add(source.Name, newGate);
                }
        }
        /// <summary>
        /// Rebuilds link constraints between gates that the gate copier has already copied.
        /// Vertical, hinged, staggered and quadrant constraints need nothing here because the gate
        /// copier recreated them together with their gates.
        /// </summary>
        private class ChildGateConstraintCopier : IGateConstraintVisitor
        {
            private Protocol DestinationProtocol;
            private ChildGateCopier GateCopier;

            public ChildGateConstraintCopier(Protocol destinationProtocol, ChildGateCopier gateCopier)
            {
                this.DestinationProtocol = destinationProtocol;
                this.GateCopier = gateCopier;
            }

            public void Visit(StaggeredGateConstraint constraint)
            {
            }
            public void Visit(HingedGateConstraint constraint)
            {
            }
            /// <summary>
            /// Needs at least two gates: the first two create the linked constraint and each
            /// further gate is linked onto it, all resolved to their composite copies.
            /// </summary>
            public void Visit(LinkedGateConstraint constraint)
            {
                var sourceGates = constraint.Gates.Take(2).ToArray();
                var addedConstraint = DestinationProtocol.GateConstraints.AddLinkedGateConstraint(
                  GateCopier.FindCopiedGate(sourceGates[0]),
                  GateCopier.FindCopiedGate(sourceGates[1]));

                foreach (var g in constraint.Gates.Skip(2))
                    addedConstraint.Link(GateCopier.FindCopiedGate(g));
            }

            /// <summary>
            /// Rebuilds a multi-quadrant link by finding, for each linked child constraint, the
            /// non-link constraint that owns the copy of that constraint's first gate.
            /// </summary>
            public void Visit(LinkMultiQuadrantGatesConstraint linkConstraint)
            {
                IList<GateConstraint> gateConstraints = linkConstraint.LinkGateConstraintList;

                
                List<GateConstraint> nonLinkGatecConstraints = new List<GateConstraint>();
                // Collects at most one destination constraint per source constraint: the first one
                // on the copied gate that is neither a link constraint nor already in the list, so
                // two source constraints that lead to the same destination constraint give only
                // one entry.
                foreach (GateConstraint gateConstraint in gateConstraints)
                {
                    var srcGate = gateConstraint.Gates.ToArray()[0];
                    var dstGate = GateCopier.FindCopiedGate(srcGate);
                    foreach (GateConstraint gc in dstGate.Constraints)
                    {
                        if (!(gc is LinkMultiQuadrantGatesConstraint ||
                              gc is LinkedGateConstraint ||
                              nonLinkGatecConstraints.Contains(gc)))
                        {
                            nonLinkGatecConstraints.Add(gc);
                            break;
                        }
                    }
                }//end of foreach
                // With fewer than two collected constraints there is nothing to link, so no
                // constraint is added.
                if(nonLinkGatecConstraints.Count >=2)
                {
                    // The flag becomes true as soon as one collected constraint has a runtime type
                    // different from the first; for example quadrant, quadrant, vertical gives
                    // true, and three quadrant constraints give false.
                    bool bNonLinkConstraintsSameType = false;
                    Type tempType = nonLinkGatecConstraints[0].GetType();
                    for (int i = 1; i < nonLinkGatecConstraints.Count; i++)
                    {
                        Type type1 = nonLinkGatecConstraints[i].GetType();
                        if (!type1.Equals(tempType))
                        {
                            bNonLinkConstraintsSameType = true;
                            break;
                        }
                    }

                    // The first two collected constraints and the flag create the link; the
                    // remaining ones are linked onto it in list order.
                    LinkMultiQuadrantGatesConstraint newLinkConstraint = DestinationProtocol.GateConstraints.
                                                                          AddLinkedGateQuadrantConstraint
                                                                            (nonLinkGatecConstraints[0],
                                                                             nonLinkGatecConstraints[1],
                                                                              bNonLinkConstraintsSameType);
                    for(int i =2;i<nonLinkGatecConstraints.Count;i++)
                    {
                        newLinkConstraint.Link(nonLinkGatecConstraints[i]);
                    }
                    

                }

                
            }
            /// <summary>
            /// Rebuilds a vertical-and-staggered link from its hash, where each key constraint maps
            /// to the constraints linked to it; every source constraint is translated to the
            /// non-link constraint that owns the copy of its first gate.
            /// </summary>
            public void Visit(LinkVerticalAndStaggeredGatesConstraint linkConstraint)
            {
                LinkConstraintHash<GateConstraint, IList<GateConstraint>> verticalAndQuadrantLinkHash =
                    linkConstraint.VerticalAndQuadrantLinkHash;
                // The first key in enumeration order is treated as the main constraint; the new
                // link is created from it and the first entry of its list, so that list must not
                // be empty.
                GateConstraint srcMainGateConstraint = verticalAndQuadrantLinkHash.Keys.ToArray()[0];

                GateConstraint key = srcMainGateConstraint;
                Gate dstMainGate = GateCopier.FindCopiedGate(key.Gates.ToArray()[0]);
                GateConstraint mainVertOrStaConstraint = dstMainGate.FindNonLinkGateConstraint();


                IList<GateConstraint> srcLinkedGateConstraintsToMain = verticalAndQuadrantLinkHash[key];
                List<GateConstraint> dstLinkedGateConstraintsToMain = new List<GateConstraint>();
                foreach (GateConstraint gc in srcLinkedGateConstraintsToMain)
                {
                    Gate dstGate = GateCopier.FindCopiedGate(gc.Gates.ToArray()[0]);
                    GateConstraint linkedVertOrStaConstraint = dstGate.FindNonLinkGateConstraint();
                    dstLinkedGateConstraintsToMain.Add(linkedVertOrStaConstraint);
                }

                // Created with the flag true; the result is cast to
                // LinkVerticalAndStaggeredGatesConstraint, and all later Link calls go through
                // that cast result.
                var newcstLinkMultiQuadrantGatesConstraint = DestinationProtocol.GateConstraints.
                                                             AddLinkedGateQuadrantConstraint(mainVertOrStaConstraint, 
                                                             dstLinkedGateConstraintsToMain[0], true);

                var newAddedLinkedConstraint =
                    newcstLinkMultiQuadrantGatesConstraint as LinkVerticalAndStaggeredGatesConstraint;

                if(dstLinkedGateConstraintsToMain.Count>1)
                {
                    for (int i = 1; i < dstLinkedGateConstraintsToMain.Count; i++)
                    {
                        // The other constraints linked to the main one are added pair by pair with
                        // the flag false, starting at index 1 because index 0 already went into
                        // the add call.
                        newAddedLinkedConstraint.Link(mainVertOrStaConstraint,
                                                      dstLinkedGateConstraintsToMain[i],
                                                      false);
                    }
                }

                // Every key from the second onward links its own translated constraint to each
                // translated constraint in its list; a key with an empty list adds nothing.
                for (int j = 1; j < verticalAndQuadrantLinkHash.Keys.Count; j++)
                {
                    GateConstraint srcTestGateConstraint = verticalAndQuadrantLinkHash.Keys.ToArray()[j];
                    IList<GateConstraint> srcLinkConstraintsToTestGConstraint =
                        linkConstraint.VerticalAndQuadrantLinkHash[srcTestGateConstraint];
                    Gate dstTestGate = GateCopier.FindCopiedGate(srcTestGateConstraint.Gates.ToArray()[0]);
                    GateConstraint dstTestGateConstraint = dstTestGate.FindNonLinkGateConstraint();


                    List<GateConstraint> dstLinkedGateList = new List<GateConstraint>();
                    foreach (GateConstraint gc in srcLinkConstraintsToTestGConstraint)
                    {
                        Gate destGate = GateCopier.FindCopiedGate(gc.Gates.ToArray()[0]);
                        GateConstraint linkedVertOrStaConstraint = destGate.FindNonLinkGateConstraint();
                        dstLinkedGateList.Add(linkedVertOrStaConstraint);
                    }

                    if (dstLinkedGateList.Count>0)
                    {
                        for (int i = 0; i < dstLinkedGateList.Count; i++)
                        {
                            newAddedLinkedConstraint.Link(dstTestGateConstraint,
                                                          dstLinkedGateList[i],
                                                          false);
                        }
                    }
                }//end of for

            }

            public void Visit(QuadrantGateConstraint constraint)
            {
            }
            public void Visit(VerticalGateConstraint constraint)
            {
            }

            
        }
        /// <summary>
        /// Appends a copy of each visited sheet item to DestinationSheet and records the source
        /// node ID against the copied node ID. The caller sets DestinationSheet and AddToMasterPage
        /// before visiting each sheet, and data-bound items are rebound to the composite dataset
        /// reference.
        /// </summary>
        private class ChildSheetItemCopier : ISheetItemVisitor
        {
            /// <summary>
            /// Maps the source item's owner node ID to the new node's ID and is shared across all
            /// sheets of one child copy; Add throws if the same node is visited twice.
            /// </summary>
            private Dictionary<int, int> CopiedNodes;
            private DataSetRef CompositeDataSet;
            private Protocol CompositeProtocol;

            public ChildSheetItemCopier(DataSetRef destinationDataSet)
            {
                if (destinationDataSet == null) throw new ArgumentNullException("destinationDataSet");
                this.CompositeDataSet = destinationDataSet;
                this.CompositeProtocol = destinationDataSet.Owner.Owner;
                this.CopiedNodes = new Dictionary<int, int>();
            }

            public bool AddToMasterPage { get; set; }
            public Model.Sheet DestinationSheet { get; set; }

            public SheetItem FindCopiedSheetItem(SheetItem originalSheetItem)
            {
                if (originalSheetItem == null) throw new ArgumentNullException("originalSheetItem");
                // The indexer throws KeyNotFoundException for items that were never copied, such
                // as QC items, which the visitor skips; the mapped ID is then resolved to a node
                // across all composite sheets.
                var id = CopiedNodes[originalSheetItem.Owner.ID];
                SheetItemNode node = CompositeProtocol.Sheets.FindNode(id);
                return node.Item;
            }

            /// <summary>
            /// Converted on every access; AppendItem treats a null result as a sheet that is not a
            /// report.
            /// </summary>
            private ReportSheet DestinationReport
            {
                get { return DestinationSheet.ConvertToReportSheet(); }
            }

            /// <summary>
            /// Master-page placement only applies to report sheets; with AddToMasterPage set on a
            /// non-report sheet the item still goes to DestinationSheet.Append.
            /// </summary>
            private SheetItemNode AppendItem(SheetItem item)
            {
                if (AddToMasterPage && DestinationReport != null) return DestinationReport.AppendMaster(item);
                else if (DestinationReport != null) return DestinationReport.Append(item);
                else return DestinationSheet.Append(item);
            }

            public void Visit(CorrelationSheetItem item)
            {
                var destinationNode = AppendItem(new CorrelationSheetItem());
                item.CopyTo((CorrelationSheetItem)destinationNode.Item);
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            public void Visit(DateTimeSheetItem item)
            {
                var destinationNode = AppendItem(new DateTimeSheetItem());
                item.CopyTo((DateTimeSheetItem)destinationNode.Item);
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            /// <summary>
            /// QC items are not copied and get no entry in CopiedNodes.
            /// </summary>
            public void Visit(QCSheetItem item) { }

            /// <summary>
            /// Data-bound plots are copied against the composite dataset reference and have the
            /// dataset name shown in their title; the cell cycle, radar, scatter, statistics and
            /// tree items below follow the same pattern.
            /// </summary>
            public void Visit(HistogramPlotSheetItem item)
            {
                var destinationNode = AppendItem(new HistogramPlotSheetItem());
                var destinationItem = destinationNode.Item as HistogramPlotSheetItem;
                item.CopyTo(destinationItem, CompositeDataSet);
                destinationItem.ShowDataSetNameInTitle = true;
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            public void Visit(CellCyclePlotSheetItem item)
            {
                var destinationNode = AppendItem(new CellCyclePlotSheetItem());
                var destinationItem = destinationNode.Item as CellCyclePlotSheetItem;
                item.CopyTo(destinationItem, CompositeDataSet);
                destinationItem.ShowDataSetNameInTitle = true;
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            public void Visit(ImageSheetItem item)
            {
                var destinationNode = AppendItem(new ImageSheetItem());
                item.CopyTo((ImageSheetItem)destinationNode.Item);
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            public void Visit(CytoSettingsSheetItem item)
            {
                var destinationNode = AppendItem(new CytoSettingsSheetItem());
                item.CopyTo((CytoSettingsSheetItem)destinationNode.Item, CompositeDataSet);
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            /// <summary>
            /// After the copy, the cells in columns 0 and 1 of each row go through RenumberDataSet
            /// from dataset 0 to the composite dataset's Index; other columns stay as copied.
            /// </summary>
            public void Visit(InformationSheetItem item)
            {
                var destinationNode = AppendItem(new InformationSheetItem());
                var destinationItem = destinationNode.Item as InformationSheetItem;
                item.CopyTo(destinationItem);
                foreach (var row in destinationItem)
                {
                    row[0] = destinationItem.InterpreterContext.RenumberDataSet(row[0], 0, CompositeDataSet.Index);
                    row[1] = destinationItem.InterpreterContext.RenumberDataSet(row[1], 0, CompositeDataSet.Index);
                }
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            /// <summary>
            /// Unlike the plain information item, every cell in every row and column is renumbered
            /// from dataset 0 to the composite dataset's Index.
            /// </summary>
            public void Visit(InformationExSheetItem item)
            {
                var destinationNode = AppendItem(new InformationExSheetItem());
                var destinationItem = destinationNode.Item as InformationExSheetItem;
                item.CopyTo(destinationItem);
                for (int row = 0; row < destinationItem.RowCount; row++)
                {
                    for (int col = 0; col < destinationItem.ColumnCount; col++)
                    {
                        var cellValue = destinationItem.GetCellValue(row, col);
                        var newValue = destinationItem.InterpreterContext.RenumberDataSet(cellValue, 0, CompositeDataSet.Index);
                        destinationItem.UpdateCellValue(row, col, newValue);
                    }
                }
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            /// <summary>
            /// Builds one dataset reference per overlay layer, in layer order: layers on dataset
            /// index 0 get the composite dataset reference and all others get null, and CopyTo
            /// receives this list; for three layers on indices 0, 1, 0 the list is composite, null,
            /// composite.
            /// </summary>
            public void Visit(OverlaySheetItem item)
            {
                var datasetRefs = new List<DataSetRef>(item.OverlayLayers.Count);
                for (int i = 0; i < item.OverlayLayers.Count; i++)
                    datasetRefs.Add(item.OverlayLayers[i].DataSetRef.Index == 0 ? CompositeDataSet : null);

                var destinationNode = AppendItem(new OverlaySheetItem());
                var destinationItem = destinationNode.Item as OverlaySheetItem;
                item.CopyTo(destinationItem, datasetRefs);
                // Each copied layer shows its dataset name in the title.
                foreach (var layer in destinationItem.OverlayLayers)
                    layer.ShowDataSetNameInTitle = true;
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            public void Visit(PageNumberSheetItem item)
            {
                var destinationNode = AppendItem(new PageNumberSheetItem());
                item.CopyTo((PageNumberSheetItem)destinationNode.Item);
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            public void Visit(RadarPlotSheetItem item)
            {
                var destinationNode = AppendItem(new RadarPlotSheetItem());
                var destinationItem = destinationNode.Item as RadarPlotSheetItem;
                item.CopyTo(destinationItem, CompositeDataSet);
                destinationItem.ShowDataSetNameInTitle = true;
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            public void Visit(ScatterPlotSheetItem item)
            {
                var destinationNode = AppendItem(new ScatterPlotSheetItem());
                var destinationItem = destinationNode.Item as ScatterPlotSheetItem;
                item.CopyTo(destinationItem, CompositeDataSet);
                destinationItem.ShowDataSetNameInTitle = true;
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            public void Visit(StatisticsSheetItem item)
            {
                var destinationNode = AppendItem(new StatisticsSheetItem());
                var destinationItem = destinationNode.Item as StatisticsSheetItem;
                item.CopyTo(destinationItem, CompositeDataSet);
                destinationItem.ShowDataSetNameInTitle = true;
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            public void Visit(TextSheetItem item)
            {
                var destinationNode = AppendItem(new TextSheetItem());
                item.CopyTo((TextSheetItem)destinationNode.Item);
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }

            public void Visit(TreePlotSheetItem item)
            {
                var destinationNode = AppendItem(new TreePlotSheetItem());
                var destinationItem = destinationNode.Item as TreePlotSheetItem;
                item.CopyTo(destinationItem, CompositeDataSet);
                destinationItem.ShowDataSetNameInTitle = true;
                CopiedNodes.Add(item.Owner.ID, destinationNode.ID);
            }
        }
        /// <summary>
        /// Rebuilds linked sheet item constraints between the copied items, in the same way that
        /// linked gate constraints are rebuilt between copied gates.
        /// </summary>
        private class ChildSheetItemConstraintCopier : ISheetItemConstraintVisitor
        {
            private Protocol DestinationProtocol;
            private ChildSheetItemCopier SheetItemCopier;

            public ChildSheetItemConstraintCopier(Protocol destinationProtocol, ChildSheetItemCopier sheetItemCopier)
            {
                this.DestinationProtocol = destinationProtocol;
                this.SheetItemCopier = sheetItemCopier;
            }

            /// <summary>
            /// Needs at least two items; each one is resolved through the item copier's node map,
            /// so every linked item must have been copied by the sheet pass.
            /// </summary>
            public void Visit(LinkedSheetItemConstraint constraint)
            {
                var sourceSheetItems = constraint.SheetItems.Take(2).ToArray();
                var addedSheetItemConstraint = DestinationProtocol.SheetItemConstraints.AddLinkedSheetItemConstraint(
                  SheetItemCopier.FindCopiedSheetItem(sourceSheetItems[0]),
                  SheetItemCopier.FindCopiedSheetItem(sourceSheetItems[1]));

                foreach (var s in constraint.SheetItems.Skip(2))
                    addedSheetItemConstraint.Link(SheetItemCopier.FindCopiedSheetItem(s));
            }
        }
    }
}
