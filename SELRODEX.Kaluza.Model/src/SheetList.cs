using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Represents a list of analysis sheets.
    /// </summary>
    public sealed class SheetList :
        IEnumerable<Sheet>,
        IEquatable<SheetList>
    {
        /// <summary>
        /// Gets all of the sheet item nodes that exist in contained sheets.
        /// </summary>
        public IEnumerable<SheetItemNode> AllNodes
        {
            get
            {
                // Regular nodes of every sheet come first, then the master nodes of report sheets.
                // Enumerating a sheet does not yield its master nodes, so they are appended
                // separately.
                return
                    _List
                        .SelectMany(a => a)
                        .Concat(
                            _List
                                .OfType<ReportSheet>()
                                .SelectMany(a => a.MasterNodes));
            }
        }

        /// <summary>
        /// Gets the analysis that owns this sheet list.
        /// </summary>
        public Analysis Analysis
        {
            get { return _Analysis; }
        }

        /// <summary>
        /// Gets the number of sheets contained in this list.
        /// </summary>
        public int Count
        {
            get { return _List.Count; }
        }

        /// <summary>
        /// Gets the maximum number of sheets that this list can contain,
        /// as determined by the current runtime configuration.
        /// </summary>
        public static int MaximumSheetCount
        {
            get
            {
                return AnalysisModel.ApplicationStrategy.MaximumSheetCount;
            }
        }

        /// <summary>
        /// Gets or sets the currently selected sheet.
        /// </summary>
        public Sheet SelectedSheet
        {
            get { return _SelectedSheet; }

            set
            {
                // Contains goes through IndexOf, which throws ArgumentNullException for null. This
                // setter therefore never clears the selection; only RemoveAt and Clear do.
                if (!Contains(value))
                {
                    throw new ArgumentException(
                        "value does not belong to this collection");
                }

                _SelectedSheet = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="Sheet"/> at the specified index in the list.
        /// </summary>
        /// <param name="index">The zero-based index of the sheet to get.</param>
        /// <returns>The <see cref="Sheet"/> at the specified index.</returns>
        public Sheet this[int index]
        {
            get { return _List[index]; }
        }

        /// <summary>
        /// Adds a new plot sheet to the end of the sheet list.
        /// </summary>
        /// <param name="name">The name of the sheet to add.</param>
        /// <returns>The added sheet.</returns>
        public PlotSheet AddNewPlotSheet(string name)
        {
            CheckCanAddSheet(name);
            return AddNewPlotSheet(NewID(), name);
        }

        /// <summary>
        /// Adds a new report sheet to the end of the sheet list.
        /// </summary>
        /// <param name="name">The name of the sheet to add.</param>
        /// <returns>The added sheet.</returns>
        public ReportSheet AddNewReportSheet(string name)
        {
            CheckCanAddSheet(name);
            return AddNewReportSheet(NewID(), name);
        }

        /// <summary>
        /// Adds a new comparison sheet to the end of the sheet list.
        /// </summary>
        /// <param name="name">The name of the sheet to add.</param>
        /// <param name="leftSheetId">The id of the left sheet.</param>
        /// <param name="rightSheetId">The id of the right sheet.</param>
        /// <returns>The added sheet.</returns>
        public ComparedSheet AddNewComparedReportSheet(string name, int leftSheetId, int rightSheetId)
        {
            CheckCanAddSheet(name);
            return AddNewComparedReportSheet(NewID(), name, leftSheetId, rightSheetId);
        }

        /// <summary>
        /// Determines whether a new sheet of the specified name can be added
        /// to this list. If the sheet can be added the return value is null,
        /// otherwise an error message is returned.
        /// </summary>
        /// <param name="name">The name of the sheet to add.</param>
        /// <returns>null if the sheet can be added; otherwise, an error message.</returns>
        public KaluzaMessage CanAddSheet(string name)
        {
            // The count limit is checked before the name, so a full list reports TooManySheets
            // even when the name is also taken.
            if (_List.Count >= MaximumSheetCount)
            {
                return ModelMessages.TooManySheets();
            }

            // Duplicate detection uses Sheet.NameComparer through IndexOfName, the same rule that
            // ContainsName and Remove use.
            if (IndexOfName(name) >= 0)
            {
                return ModelMessages.SheetAlreadyExists(name);
            }

            return null;
        }

        /// <summary>
        /// Removes all sheets from the sheet list.
        /// </summary>
        public void Clear()
        {
            // Goes from the end so the remaining indices stay valid while the list shrinks. Each
            // RemoveAt also removes nodes, prunes measurements and moves the selection.
            for (int i = _List.Count - 1; i >= 0; i--)
            {
                RemoveAt(i);
            }
        }

        /// <summary>
        /// Determines whether the specified sheet exists in the sheet list.
        /// </summary>
        /// <param name="sheet">The sheet to locate in the list.</param>
        /// <returns>
        /// true if the sheet is found in the sheet list; otherwise, false.
        /// </returns>
        public bool Contains(Sheet sheet)
        {
            return (IndexOf(sheet) >= 0);
        }

        /// <summary>
        /// Determines whether a sheet of the specified name exists in the sheet list.
        /// </summary>
        /// <param name="name">The name of the sheet find.</param>
        /// <returns>
        /// true if a sheet of the specified name was found; otherwise, false.
        /// </returns>
        public bool ContainsName(string name)
        {
            return (IndexOfName(name) >= 0);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/>
        /// instances are considered equal.
        /// </summary>
        /// <param name="obj">
        /// The object to compare with this sheet list.
        /// </param>
        /// <returns>
        /// true if the sheet lists are the same; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            SheetList list = obj as SheetList;
            return Equals(list);
        }

        /// <summary>
        /// Determines whether the specified <see cref="SheetList"/>
        /// instances are considered equal.
        /// </summary>
        /// <param name="other">The other sheet list to compare.</param>
        /// <returns>
        /// true if the sheet lists are the same; otherwise, false.
        /// </returns>
        public bool Equals(SheetList other)
        {
            if (other == null)
            {
                return false;
            }

            // Selected sheets are compared by name, with no selection treated as an empty name.
            // Sheets are compared pairwise in list order, so the same sheets in a different order
            // are not equal.
            return
                Object.Equals(
                    _SelectedSheet == null
                        ? String.Empty
                        : _SelectedSheet.Name,
                    other._SelectedSheet == null
                        ? String.Empty
                        : other._SelectedSheet.Name) &&
                _List.SequenceEqual(other);
        }

        /// <summary>
        /// Determines whether the content of the sheets are equal.
        /// </summary>
        /// <param name="other">The other sheet list to compare.</param>
        /// <returns>
        /// true if the content of the sheets are considered equal; otherwise, false.
        /// </returns>
        public bool PartialEquals(SheetList other)
        {
            if (other == null)
            {
                return false;
            }

            // Unlike Equals, the selected sheet is ignored here; only the sheets and their order
            // count.
            return _List.SequenceEqual(other);
        }

        /// <summary>
        /// Locates a sheet item node in this sheet list.
        /// </summary>
        /// <param name="id">The unique identifier of the node being located.</param>
        /// <returns>A <see cref="SheetItemNode"/> instance representing the
        /// node with the specified identifier; or null if the node is not
        /// found in the sheet list.</returns>
        public SheetItemNode FindNode(int id)
        {
            foreach (Sheet sheet in _List)
            {
                SheetItemNode node = sheet.FindNode(id);

                if (node != null)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Locates a sheet in this sheet list by its unique identifier.
        /// </summary>
        /// <param name="id">The unique identifier of the sheet being located.</param>
        /// <returns>A <see cref="Sheet"/> instance representing the
        /// sheet with the specified identifier; or null if the sheet is not
        /// found in the sheet list.</returns>
        public Sheet FindSheet(int id)
        {
            return _List.FirstOrDefault(sheet => sheet.ID == id);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the list.
        /// </summary>
        /// <returns>
        /// A <see cref="IEnumerator&lt;Sheet&gt;"/> for the sheet list.
        /// </returns>
        public IEnumerator<Sheet> GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        /// <summary>
        /// Returns a non-generic enumerator that iterates through the list.
        /// </summary>
        /// <returns>
        /// A <see cref="IEnumerator"/> for the sheet list.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Serves as a hash function for this sheet list.
        /// </summary>
        /// <returns>
        /// A hash code for the list.
        /// </returns>
        public override int GetHashCode()
        {
            // The selected name gets an "S" prefix before hashing. Sheet hashes are combined with
            // XOR, which ignores order, so lists that Equals tells apart by order still hash
            // alike. That is allowed, because equal lists always hash equally.
            return
                (_SelectedSheet == null
                    ? 0
                    : String.Concat("S", _SelectedSheet.Name).GetHashCode()) ^
                (_List.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode()));
        }

        /// <summary>
        /// Gets the zero based index of the specified sheet.
        /// </summary>
        /// <param name="sheet">The sheet whose index is sought.</param>
        /// <returns>The index of the specified sheet or -1 if the specified
        /// sheet cannot be found.</returns>
        public int IndexOf(Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            // Matches with ==, so a sheet is found only when this list holds that reference or
            // Sheet's == operator accepts it.
            return _List.FindIndex(s => (s == sheet));
        }

        /// <summary>
        /// Gets the zero based index of a sheet with the specified name.
        /// </summary>
        /// <param name="name">The name of the sheet whose index is sought.</param>
        /// <returns>The index of the sheet with the specified name or -1 if
        /// no sheet could be found with the specified name.</returns>
        public int IndexOfName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            return
                _List.FindIndex(sheet => Sheet.NameComparer.Equals(sheet.Name, name));
        }

        /// <summary>
        /// Moves the specified sheet to the specified index.
        /// </summary>
        /// <param name="index">The index to move the specified sheet towards.</param>
        /// <param name="sheet">The sheet to move.</param>
        public void Move(int index, Sheet sheet)
        {
            // The index is the sheet's final position, because the sheet is taken out before it is
            // put back. For example, with A,B,C, Move(2, A) gives B,C,A. The selection is not
            // changed.
            if (index < 0)
            {
                throw new ArgumentException("index too small");
            }

            if (index >= _List.Count)
            {
                throw new ArgumentException("index too large");
            }

            int oldIndex = IndexOf(sheet);

            if (oldIndex < 0)
            {
                throw new ArgumentException(
                    "sheet does not belong to this collection");
            }

            // Removing then inserting keeps Count unchanged, so any index that passed the range
            // checks is valid for the Insert.
            _List.RemoveAt(oldIndex);
            _List.Insert(index, sheet);
        }

        /// <summary>
        /// Generates a new ID for sheets, nodes, constraints, and conditions.
        /// </summary>
        /// <returns>
        /// The generated ID.
        /// </returns>
        internal int NewID()
        {
            // Pre-increment, so the first ID handed out is one more than the stored counter. One
            // counter serves sheets, nodes, constraints and conditions, so none of them share an
            // ID.
            return ++_NextID;
        }

        /// <summary>
        /// Removes the sheet with the specified name.
        /// </summary>
        /// <param name="name">The name of the sheet to remove.</param>
        /// <returns>
        /// false if no sheet with the specified name is found; otherwise,
        /// true, if the named sheet was found and successfully removed.
        /// </returns>
        public bool Remove(string name)
        {
            int index = IndexOfName(name);

            if (index >= 0)
            {
                RemoveAt(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the sheet at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the sheet to remove.</param>
        public void RemoveAt(int index)
        {
            // Compared sheets skip node removal and gate cleanup; only plot and report sheets have
            // their nodes removed here.
            Sheet sheet = _List[index];
            ComparedSheet comparedSheet = sheet as ComparedSheet;

            if (comparedSheet == null)
            {
                foreach (SheetItemNode node in sheet)
                {
                    // Pruning is deferred (false) so that measurements are pruned once, after the
                    // sheet has left the list.
                    RemoveNode(node, false);
                }

                ReportSheet reportSheet = sheet as ReportSheet;

                if (reportSheet != null)
                {
                    // Master nodes are not part of the sheet's normal enumeration, so they need
                    // their own pass.
                    foreach (SheetItemNode node in reportSheet.MasterNodes)
                    {
                        RemoveNode(node, false);
                    }
                }
            }

            bool wasSelected = (sheet == _SelectedSheet);

            _List.RemoveAt(index);
            // This runs after the sheet leaves the list, so the removed sheet's items no longer
            // count as users of a measurement.
            _Owner.RemoveUnusedMeasurements();

            // The selection moves to the sheet that slid into the removed index, or to the new
            // last sheet. For example, removing the selected sheet at index 2 of 3 selects index
            // 1.
            if (wasSelected)
            {
                if (_List.Count <= 0)
                {
                    _SelectedSheet = null;
                }
                else
                {
                    if (index >= _List.Count)
                    {
                        _SelectedSheet = _List[_List.Count - 1];
                    }
                    else
                    {
                        _SelectedSheet = _List[index];
                    }
                }
            }
        }

        /// <summary>
        /// Removes the specified node from whichever sheet it belongs to.
        /// </summary>
        /// <param name="node">The node to be removed.</param>
        /// <param name="pruneMeasurements">
        /// true to remove any unused measurements after removing the node or
        /// false to skip that step beyond any possible modifications made to
        /// linked constraints.
        /// </param>
        public bool RemoveNode(SheetItemNode node, bool pruneMeasurements)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // A node from another sheet list is left untouched and false is returned.
            if (node.Sheet.SheetList != this)
            {
                return false;
            }

            IDefinesGates definesGates = node.Item as IDefinesGates;
            // This must be worked out before the unlink loop, because that loop strips the linked
            // constraints this test looks for.
            bool isChild =
                node.Item.Constraints.OfType<LinkedSheetItemConstraint>().Any();
            List<Gate> gates = new List<Gate>();

            // Only items that are not linked children give up their visible gates. The gates are
            // collected now, before unlinking and removal change the item.
            if (!isChild && definesGates != null)
            {
                gates.AddRange(definesGates.VisibleGates);
            }

            // Constraints is queried again on every pass instead of being enumerated once, because
            // Unlink changes that collection while the loop runs.
            for (; ; )
            {
                LinkedSheetItemConstraint constraint =
                    node.Item.Constraints
                        .OfType<LinkedSheetItemConstraint>()
                        .FirstOrDefault();

                if (constraint == null)
                {
                    break;
                }

                constraint.Unlink(node.Item);
            }

            node.Sheet.RemoveNode(node);
            // Gates are removed from the protocol only after the node has left its sheet.
            _Owner.Gates.Remove(gates);

            if (pruneMeasurements)
            {
                _Owner.RemoveUnusedMeasurements();
            }

            return true;
        }

        /// <summary>
        /// Removes the sheet item node with the specified identifier from
        /// whichever sheet it belongs to.
        /// </summary>
        /// <param name="id">The unique identifier of the node to remove.</param>
        /// <param name="pruneMeasurements">
        /// true to remove any unused measurements after removing the node or
        /// false to skip that step beyond any possible modifications made to
        /// linked constraints.
        /// </param>
        public bool RemoveNodeByID(int id, bool pruneMeasurements)
        {
            SheetItemNode node = FindNode(id);

            if (node == null)
            {
                return false;
            }

            return RemoveNode(node, pruneMeasurements);
        }

        /// <summary>
        /// Causes the specified sheet visitor to visit all sheets
        /// in the sheet list.
        /// </summary>
        /// <param name="visitor">The visitor to be visited.</param>
        public void VisitAll(ISheetVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            // The count is taken once, so sheets added by a visitor are not visited.
            for (int c = _List.Count, i = 0; i < c; i++)
            {
                _List[i].Accept(visitor);
            }
        }

        /// <summary>
        /// Causes the specified sheet item visitor to visit all sheets
        /// in the sheet list and all the items in each sheet.
        /// </summary>
        /// <param name="visitor">The visitor to be visited.</param>
        public void VisitAll(ISheetItemVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            // The count is taken once here as well; each sheet then walks its own items.
            for (int c = _List.Count, i = 0; i < c; i++)
            {
                _List[i].VisitAll(visitor);
            }
        }

        /// <summary>
        /// Creates and adds a plot sheet to the end of the sheet list.
        /// </summary>
        /// <param name="id">
        /// The unique identifier of the plot sheet.
        /// </param>
        /// <param name="name">
        /// The name of the plot sheet.
        /// </param>
        internal PlotSheet AddNewPlotSheet(int id, string name)
        {
            PlotSheet sheet = new PlotSheet(this, id, name);
            _List.Add(sheet);

            // The first sheet added to an empty list becomes the selection; later adds leave the
            // selection alone.
            if (_SelectedSheet == null)
            {
                _SelectedSheet = sheet;
            }

            return sheet;
        }

        /// <summary>
        ///  Creates and adds a report sheet to the end of the sheet list.
        /// </summary>
        /// <param name="id">
        /// The unique identifier of the report sheet.
        /// </param>
        /// <param name="name">
        /// The name of the report sheet.
        /// </param>
        internal ReportSheet AddNewReportSheet(int id, string name)
        {
            ReportSheet sheet = new ReportSheet(this, id, name);
            _List.Add(sheet);

            if (_SelectedSheet == null)
            {
                _SelectedSheet = sheet;
            }

            return sheet;
        }

        /// <summary>
        ///  Creates and adds a compared report sheet to the end of the sheet list.
        /// </summary>
        /// <param name="id">
        /// The unique identifier of the report sheet.
        /// </param>
        /// <param name="name">
        /// The name of the report sheet.
        /// </param>
        /// <param name="leftSheetId">The id of the left sheet.</param>
        /// <param name="rightSheetId">The id of the right sheet.</param>
        internal ComparedSheet AddNewComparedReportSheet(int id, string name, int leftSheetId, int rightSheetId)
        {
            ComparedSheet sheet = new ComparedSheet(this, id, name, leftSheetId, rightSheetId);
            _List.Add(sheet);

            if (_SelectedSheet == null)
            {
                _SelectedSheet = sheet;
            }

            return sheet;
        }

        /// <summary>
        /// Throws an exception if a new sheet of the specified name can't be
        /// added to this list for some reason.
        /// </summary>
        /// <param name="name">The name of the sheet to add.</param>
        private void CheckCanAddSheet(string name)
        {
            KaluzaMessage msg = CanAddSheet(name);

            if (msg != null)
            {
                throw new KaluzaException(msg);
            }
        }

        //--------------------------------------------------
        // CONSTRUCTOR
        //--------------------------------------------------

        /// <summary>
        /// Creates a new empty sheet list owned by the specified protocol.
        /// </summary>
        /// <param name="owner">The protocol that will own this list.</param>
        internal SheetList(Protocol owner)
        {
            _Analysis = owner.Analysis;
            _List = new List<Sheet>();
            _Owner = owner;
        }

        /// <summary>
        /// Creates a sheet list by cloning the contents of another list
        /// and adding all sheets to the specified protocol.
        /// </summary>
        /// <param name="owner">The protocol that will own the copy.</param>
        /// <param name="other">The sheet list to clone.</param>
        /// <param name="remainLJPlotSheet">Indicate whether the LJ plot should remain.</param>
        internal SheetList(Protocol owner, SheetList other, bool remainLJPlotSheet)
            : this(owner)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // The copy keeps every sheet and node ID. New nodes are given the same item objects as
            // the source nodes, so the items themselves are shared between the two lists.
            foreach (Sheet item in other)
            {
                PlotSheet ps = item as PlotSheet;
                if (ps != null)
                {
                    // QC plot sheets are dropped unless remainLJPlotSheet is true. Any selection
                    // or reference to such a sheet then has nothing to resolve to.
                    if (ps.IsQCPlotSheet && !remainLJPlotSheet)
                    {
                        continue;
                    }

                    PlotSheet p = new PlotSheet(this, item.ID, item.Name);
                    p.GroupingMode = ps.GroupingMode;
                    p.ScrollPosition = ps.ScrollPosition;
                    p.Zoom = ps.Zoom;
                    p.IsQCPlotSheet = ps.IsQCPlotSheet;
                    p.IsQCTemplatePlotSheet = ps.IsQCTemplatePlotSheet;
                    _List.Add(p);

                    for (SheetItemNode node = item.FirstNode;
                        node != null; node = node.NextNode)
                    {
                        SheetItemNode newNode =
                            new SheetItemNode(p, node.ID, node.Item);
                        p.AppendNode(newNode);
                    }

                    if (ps.AnchorPoint != null)
                    {
                        // The anchor is found again by ID among the new nodes, so it points into
                        // the copy rather than the source.
                        p.AnchorPoint = p.FindNode(ps.AnchorPoint.ID);
                    }

                    if (ps.MaximizedNode != null)
                    {
                        p.MaximizedNode = p.FindNode(ps.MaximizedNode.ID);
                    }
                }

                ReportSheet rs = item as ReportSheet;
                if (rs != null)
                {
                    ReportSheet r = new ReportSheet(this, item.ID, item.Name);
                    r.BottomMargin = rs.BottomMargin;

                    // Master nodes are copied before the page settings and regular nodes; FindNode
                    // for the anchor then looks among the new nodes.
                    for (SheetItemNode node = rs.FirstMasterNode;
                        node != null; node = node.NextNode)
                    {
                        SheetItemNode newNode =
                            new SheetItemNode(r, node.ID, node.Item);
                        r.AppendMasterNode(newNode);
                    }

                    r.LeftMargin = rs.LeftMargin;
                    r.PageOrientation = rs.PageOrientation;
                    r.PageSize = rs.PageSize;
                    r.RightMargin = rs.RightMargin;
                    r.ShowGrid = rs.ShowGrid;
                    r.ScrollPosition = rs.ScrollPosition;
                    r.TopMargin = rs.TopMargin;
                    r.Zoom = rs.Zoom;
                    r.IsQCPlotSheet = rs.IsQCPlotSheet;
                    r.IsQCTemplatePlotSheet = rs.IsQCTemplatePlotSheet;
                    _List.Add(r);

                    for (SheetItemNode node = item.FirstNode;
                        node != null; node = node.NextNode)
                    {
                        SheetItemNode newNode =
                            new SheetItemNode(r, node.ID, node.Item);
                        r.AppendNode(newNode);
                    }

                    if (rs.AnchorPoint != null)
                    {
                        r.AnchorPoint = r.FindNode(rs.AnchorPoint.ID);
                    }
                }

                ComparedSheet cr = item as ComparedSheet;
                if (cr != null)
                {
                    ComparedSheet r = new ComparedSheet(this, item.ID, item.Name, cr.LeftSheetId, cr.RightSheetId);
                    r.ActiveSheetIndex = cr.ActiveSheetIndex;
                    // The report sheets are taken as the source sheet holds them; nothing else of
                    // the compared sheet's content is copied.
                    r.ReportSheets = cr.ReportSheets;

                    _List.Add(r);
                }
            }

            if (other.SelectedSheet != null)
            {
                // The selection is found by ID. It ends up null when the source selected a QC plot
                // sheet that was skipped.
                _SelectedSheet = FindSheet(other.SelectedSheet.ID);
            }

            // The counter carries on from the source so that IDs issued later never collide with
            // the copied ones.
            _NextID = other._NextID;
        }

        internal void AddExsitedQCSheetReference(IEnumerable<Sheet> addedQCSheet)
        {
            // The given sheet instances are added as they are, not rebuilt for this list.
            // Selection and counter are not updated.
            _List.AddRange(addedQCSheet);
        }

        internal void AddExsitedQCSheet(IEnumerable<Sheet> addedQCSheet, int NextID)
        {
            foreach (Sheet item in addedQCSheet)
            {
                // Only QC plot sheets are rebuilt; other sheets in the sequence are ignored.
                if (item.IsQCPlotSheet)
                {
                    PlotSheet ps = item as PlotSheet;

                    if (ps != null)
                    {
                        PlotSheet p = new PlotSheet(this, item.ID, item.Name);
                        p.GroupingMode = ps.GroupingMode;
                        p.ScrollPosition = ps.ScrollPosition;
                        p.Zoom = ps.Zoom;
                        p.IsQCPlotSheet = ps.IsQCPlotSheet;
                        p.IsQCTemplatePlotSheet = ps.IsQCTemplatePlotSheet;
                        _List.Add(p);

                        for (SheetItemNode node = item.FirstNode;
                            node != null; node = node.NextNode)
                        {
                            SheetItemNode newNode =
                                new SheetItemNode(p, node.ID, node.Item);
                            p.AppendNode(newNode);
                        }

                        if (ps.AnchorPoint != null)
                        {
                            p.AnchorPoint = p.FindNode(ps.AnchorPoint.ID);
                        }

                        if (ps.MaximizedNode != null)
                        {
                            p.MaximizedNode = p.FindNode(ps.MaximizedNode.ID);
                        }
                    }
                }
            }

            // The counter is set to the given value, not the larger of the two. A value below IDs
            // already in use would make NewID hand out those IDs again.
            _NextID = NextID;
        }

        //--------------------------------------------------
        // STRUCTURE
        //--------------------------------------------------

        private Analysis _Analysis;
        private List<Sheet> _List;
        internal Protocol _Owner;
        private Sheet _SelectedSheet;
        internal int _NextID;
    }
}
