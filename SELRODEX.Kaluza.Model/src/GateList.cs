/*
 * Keeps a protocol's gates grouped by data set and keeps the rest of the protocol in step when
 * gates are added, removed, renamed, moved, replaced or cloned. Every change goes through the
 * internal map and then clears references held by dependent gates, gate constraints, the gate
 * history, sheet items and the acquisition stop gate. Changes that affect gate results mark a data
 * set, or all of them, for a min-term refresh; the refresh itself waits until RefreshMinTerms is
 * called. Nested visitors do the per-type work of cloning gates and of removing or replacing one
 * gate in constraints and sheet items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model;

public sealed class GateList : IEquatable<GateList>
{
	/// <summary>
	/// Holds the gates per data set and their order within each data set; Equals and GetHashCode
	/// use only this map.
	/// </summary>
	private GateMap _Map;

	private Protocol _Owner;

	/// <summary>
	/// Collects min-term invalidations so that many edits lead to a single refresh.
	/// </summary>
	private MinTermManager _MinTermManager = new MinTermManager();

	public IEnumerable<Gate> AllGates => _Map.Gates;

	public Protocol Owner => _Owner;

	public BooleanGate AddBooleanGate(DataSetRef ds, string name)
	{
		return AddGate(ds, name, (GateList a, DataSetRef d, string v) => new BooleanGate(a, d, v));
	}

	public EllipticalGate AddEllipticalGate(DataSetRef ds, string name)
	{
		return AddGate(ds, name, (GateList a, DataSetRef d, string v) => new EllipticalGate(a, d, v));
	}

	public LinearGate AddLinearGate(DataSetRef ds, string name)
	{
		return AddGate(ds, name, (GateList a, DataSetRef d, string v) => new LinearGate(a, d, v));
	}

	public PolygonalGate AddPolygonalGate(DataSetRef ds, string name)
	{
		return AddGate(ds, name, (GateList a, DataSetRef d, string v) => new PolygonalGate(a, d, v));
	}

	public RadarEllipticalGate AddRadarEllipticalGate(DataSetRef ds, string name)
	{
		return AddGate(ds, name, (GateList a, DataSetRef d, string v) => new RadarEllipticalGate(a, d, v));
	}

	public RadarPolygonalGate AddRadarPolygonalGate(DataSetRef ds, string name)
	{
		return AddGate(ds, name, (GateList a, DataSetRef d, string v) => new RadarPolygonalGate(a, d, v));
	}

	public RadarRectangularGate AddRadarRectangularGate(DataSetRef ds, string name)
	{
		return AddGate(ds, name, (GateList a, DataSetRef d, string v) => new RadarRectangularGate(a, d, v));
	}

	public RectangularGate AddRectangularGate(DataSetRef ds, string name)
	{
		return AddGate(ds, name, (GateList a, DataSetRef d, string v) => new RectangularGate(a, d, v));
	}

	public void Clear()
	{
		// The gates are copied to a list first because Remove changes the map while it runs.
		Remove(_Map.Gates.ToList());
	}

	/// <summary>
	/// Builds one linear gate per segment of the data set, spanning that segment's lower and upper
	/// bound on the measurement's column. It returns an empty list when the measurement is invalid,
	/// the data set is not loaded, or no column has the measurement's name.
	/// </summary>
	public IEnumerable<LinearGate> CreateSegmentLinearGates(DataSetRef ds, Measurement measurement, Scale scale)
	{
		if (ds == null)
		{
			throw new ArgumentNullException("ds");
		}
		if (measurement == null)
		{
			throw new ArgumentNullException("measurement");
		}
		List<LinearGate> list = new List<LinearGate>();
		if (measurement.IsValid)
		{
			DataSet dataSet = ds.DataSet;
			if (dataSet != null)
			{
				int columnIndex = dataSet.Columns.IndexOfName(measurement.Name);
				if (columnIndex != -1)
				{
					DataColumn column = dataSet.Columns[columnIndex];
					foreach (ok<int, DataSegment> item in dataSet.Segments.Select((DataSegment a, int n) => new ok<int, DataSegment>(n, a)))
					{
						// Checked before the gate is added, so a failed call leaves no gate behind.
						if (DoubleUtilities.IsZero(column.MaximumValue))
						{
							throw new KaluzaException(ModelMessages.UnableToCreateSegmentGates());
						}
						// A segment without a name takes the display name of its owner's owner;
						// MakeUnique then adds " (2)", " (3)" and so on when that name is already
						// taken in the data set.
						string name = item.Segment.Name ?? item.Segment.Owner.Owner.DisplayName;
						LinearGate segmentGate = AddLinearGate(ds, MakeUnique(ds, name, name + " ({0})"));
						segmentGate.XMeasurement = measurement;
						segmentGate.XScale = scale;
						// Bounds are read at the column's engine index, which must have a value
						// here.
						segmentGate.X0 = item.Segment.GetLowerBound(column.EngineIndex.Value);
						segmentGate.X1 = item.Segment.GetUpperBound(column.EngineIndex.Value);
						list.Add(segmentGate);
					}
				}
			}
		}
		return list;
	}

	public bool Equals(GateList other)
	{
		if (other != null)
		{
			return _Map.Equals(other._Map);
		}
		return false;
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as GateList);
	}

	/// <summary>
	/// Finds a gate by name within a single data set; gates in other data sets with the same name
	/// are not matched.
	/// </summary>
	public Gate Find(DataSetRef ds, string name)
	{
		CheckDataSet(ds);
		if (name == null)
		{
			throw new ArgumentNullException("name");
		}
		return _Map.Find(ds, name);
	}

	/// <summary>
	/// Tries candidate bases in order, up to 32767 of them, and takes the first whose base name and
	/// every derived name are free: the four quadrant suffixes "--", "+-", "-+" and "++", the two
	/// sides "-" and "+", and the digits 0 to 4. It throws NotSupportedException when every
	/// candidate is taken.
	/// </summary>
	public GateName GenerateNextName()
	{
		HashSet<string> names = _Map.Names;
		for (int i = 0; i < 32767; i++)
		{
			GateName result = default(GateName);
			result.Base = Util.GenerateName(i);
			if (names.Contains(result.Base))
			{
				continue;
			}
			result.LowerLeft = result.Base + "--";
			if (!names.Contains(result.LowerLeft))
			{
				result.LowerRight = result.Base + "+-";
				if (!names.Contains(result.LowerRight))
				{
					result.UpperLeft = result.Base + "-+";
					if (!names.Contains(result.UpperLeft))
					{
						result.UpperRight = result.Base + "++";
						if (!names.Contains(result.UpperRight))
						{
							result.Left = result.Base + "-";
							if (!names.Contains(result.Left))
							{
								result.Right = result.Base + "+";
								if (!names.Contains(result.Right) && !names.Contains(result.Base + "0") && !names.Contains(result.Base + "1") && !names.Contains(result.Base + "2") && !names.Contains(result.Base + "3") && !names.Contains(result.Base + "4"))
								{
									return result;
								}
							}
						}
					}
				}
			}
		}
		throw new NotSupportedException("no gate names available");
	}

	/// <summary>
	/// Takes the naming pattern from the owner's settings. Unlike GenerateNextName it checks only
	/// the four corner names, so the base name itself may already be in use.
	/// </summary>
	public GateName GenerateNextQuadrantName()
	{
		QuaGateNameInfo quadrantGateName = Owner.CytInfoInstance.QuadrantGateName;
		HashSet<string> names = _Map.Names;
		for (int i = 0; i < 32767; i++)
		{
			GateName result = default(GateName);
			result.Base = Util.GenerateQuadrantName(i, quadrantGateName.BaseName, quadrantGateName.IncrementWay);
			result.LowerLeft = result.Base + quadrantGateName.LeftDownName;
			if (!names.Contains(result.LowerLeft))
			{
				result.LowerRight = result.Base + quadrantGateName.RightDownName;
				if (!names.Contains(result.LowerRight))
				{
					result.UpperLeft = result.Base + quadrantGateName.LeftUpName;
					if (!names.Contains(result.UpperLeft))
					{
						result.UpperRight = result.Base + quadrantGateName.RightUpName;
						if (!names.Contains(result.UpperRight))
						{
							return result;
						}
					}
				}
			}
		}
		throw new NotSupportedException("no gate names available");
	}

	public int GetCount(DataSetRef ds)
	{
		CheckDataSet(ds);
		return _Map.Find(ds).Count();
	}

	public Gate GetGateAt(DataSetRef ds, int index)
	{
		CheckDataSet(ds);
		// ElementAt throws when index is outside the data set's gates.
		return _Map.Find(ds).ElementAt(index);
	}

	public IEnumerable<Gate> GetGatesIn(DataSetRef ds)
	{
		CheckDataSet(ds);
		return _Map.Find(ds);
	}

	public override int GetHashCode()
	{
		return _Map.GetHashCode();
	}

	public int IndexOf(Gate gate)
	{
		if (gate == null)
		{
			throw new ArgumentNullException("gate");
		}
		// The position is counted within the gate's own data set, not across the whole list.
		return _Map.Find(gate.DataSetRef).FirstIndex((Gate a) => a == gate);
	}

	/// <summary>
	/// Moves the gates at the positions in from so that they form one block at position to, keeping
	/// their relative order, and returns where the block starts. For example, with [A,B,C,D,E],
	/// to=4 and from={1,2}: insertIndex = 4 - 2 = 2, the rest is [A,D,E], and the result is
	/// [A,D,B,C,E], returning 2.
	/// </summary>
	public int Move(DataSetRef ds, int to, IEnumerable<int> from)
	{
		CheckDataSet(ds);
		if (from == null)
		{
			throw new ArgumentNullException("from");
		}
		// to may equal the count, which puts the block at the end.
		if (to < 0 || to > GetCount(ds))
		{
			throw new ArgumentOutOfRangeException("to");
		}
		if (from.Any((int n) => n < 0 || n >= GetCount(ds)))
		{
			throw new ArgumentOutOfRangeException("from");
		}
		// Positions before to shift left once the moved gates are taken out, so the target index
		// is reduced by that number.
		int insertIndex = to - from.Count((int n) => n < to);
		List<Gate> list = _Map.Find(ds).ToList();
		// The data set's entry is emptied and refilled below so that the map takes on the new
		// order.
		_Map.Remove(ds);
		List<Gate> movedGates = new List<Gate>();
		// Taking the items from the highest index down keeps the lower indexes valid; the list is
		// then reversed to restore their original order.
		foreach (int item in from.OrderByDescending((int a) => a))
		{
			movedGates.Add(list[item]);
			list.RemoveAt(item);
		}
		movedGates.Reverse();
		list.InsertRange(insertIndex, movedGates);
		foreach (Gate gate in list)
		{
			_Map.Add(gate);
		}
		return insertIndex;
	}

	public void MoveToEnd(DataSetRef ds, int from)
	{
		CheckDataSet(ds);
		if (from < 0 || from >= GetCount(ds))
		{
			throw new ArgumentOutOfRangeException("from");
		}
		if (!_Map.MoveToEnd(ds, from))
		{
			throw new ArgumentException("data set does not belong to this protocol");
		}
	}

	/// <summary>
	/// Returns false when no gate with that name was removed; after a removal, min terms are
	/// invalidated and measurements no gate uses any more are dropped.
	/// </summary>
	public bool Remove(DataSetRef ds, string name)
	{
		CheckDataSet(ds);
		if (name == null)
		{
			throw new ArgumentNullException("name");
		}
		Gate gate = _Map.Find(ds, name);
		if (Remove(gate))
		{
			InvalidateMinTerms(ds);
			ds.Protocol.RemoveUnusedMeasurements();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Removes the given gates and returns how many were actually in the map. It then invalidates
	/// min terms and updates measurements once for each data set affected.
	/// </summary>
	public int Remove(IEnumerable<Gate> gates)
	{
		List<DataSetRef> list = new List<DataSetRef>();
		int removedCount = 0;
		List<Gate> remaining = gates.ToList();
		while (true)
		{
			// Each pass copies the selected gates into a batch before remaining is changed, so the
			// batch stays intact while the loop below works through it.
			List<Gate> list2 = new List<Gate>(remaining.Where((Gate g) => g.InputGate == null || remaining.Find((Gate i) => i.InputGate != null) != null));
			if (list2.Count <= 0)
			{
				break;
			}
			foreach (Gate gate in list2)
			{
				// Every gate whose name matches, under the gate name comparer, is dropped from
				// remaining; this is how the loop empties remaining and ends.
				remaining.RemoveAll((Gate t) => Gate.NameComparer.Equals(gate.Name, t.Name));
				// A gate that is no longer in the map returns false and is not counted again.
				if (Remove(gate))
				{
					if (!list.Contains(gate.DataSetRef))
					{
						list.Add(gate.DataSetRef);
					}
					removedCount++;
				}
			}
		}
		foreach (DataSetRef item in list)
		{
			InvalidateMinTerms(item);
			if (item.Protocol != null)
			{
				item.Protocol.RemoveUnusedMeasurements();
				item.Protocol.UpdateMeasurements();
			}
		}
		return removedCount;
	}

	public void Rename(DataSetRef ds, string oldName, string value)
	{
		CheckDataSet(ds);
		if (oldName == null)
		{
			throw new ArgumentNullException("oldName");
		}
		Gate gate = _Map.Find(ds, oldName);
		if (gate == null)
		{
			throw new ArgumentException("oldName does not exist in collection");
		}
		ChangeName(gate, value);
	}

	/// <summary>
	/// Points every reference to oldGate at newGate; oldGate itself stays in the map.
	/// </summary>
	public void Replace(Gate oldGate, Gate newGate)
	{
		ReplaceGateReferences(oldGate, newGate);
	}

	public override string ToString()
	{
		return Invariant.Format("Count = {0}", new object[1] { _Map.Count });
	}

	/// <summary>
	/// Names must be unique within a data set; a duplicate throws KaluzaException before the
	/// factory builds anything.
	/// </summary>
	private T AddGate<T>(DataSetRef ds, string name, Func<GateList, DataSetRef, string, T> create) where T : Gate
	{
		if (_Map.Find(ds, name) != null)
		{
			throw new KaluzaException(ModelMessages.GateAlreadyExistsInProtocol(name));
		}
		T gate = create(this, ds, name);
		_Map.Add(gate);
		InvalidateMinTerms(ds);
		return gate;
	}

	/// <summary>
	/// Moves a gate to another data set of this protocol. The set callback performs the actual
	/// change once the map has accepted it.
	/// </summary>
	internal void ChangeDataSetRef(Gate gate, DataSetRef value, Action<DataSetRef> set)
	{
		if (gate == null)
		{
			throw new ArgumentNullException("gate");
		}
		if (value == null)
		{
			throw new ArgumentNullException("value");
		}
		if (set == null)
		{
			throw new ArgumentNullException("set");
		}
		if (value.Owner.Owner != _Owner)
		{
			throw new ArgumentException("value does not belong to this protocol");
		}
		// The map turns the move down when the target data set already has a gate with this name.
		if (!_Map.BeforeDataSetRefChange(gate, value))
		{
			throw new ArgumentException("gate already exists in collection");
		}
		// The old data set is read before set runs, because gate.DataSetRef gives the new one
		// afterwards.
		DataSetRef dataSetRef = gate.DataSetRef;
		set(value);
		InvalidateMinTerms(dataSetRef);
		// Invalidating two different data sets makes the pending refresh cover every gate.
		InvalidateMinTerms(value);
		// The measurements named on the gate's axes are carried from the old data set's protocol
		// to the new one.
		Protocol.TransferMeasurements(dataSetRef.Protocol, gate.DataSetRef.Protocol, gate.Axes.Select((GateAxis a) => a.MeasurementName));
	}

	/// <summary>
	/// Validates the new name and lets the map accept it. Then every gate and every sheet item is
	/// told the old and new name for this data set so that they can update their references by
	/// name.
	/// </summary>
	internal void ChangeName(Gate gate, string value)
	{
		Exception ex = Gate.IsValidName(value);
		if (ex != null)
		{
			throw ex;
		}
		if (!_Map.BeforeGateNameChange(gate, value))
		{
			throw new ArgumentException("gate already exists in collection");
		}
		string name = gate.Name;
		foreach (Gate listGate in _Map.Gates)
		{
			listGate.GateNameChanged(gate.DataSetRef, name, value);
		}
		foreach (SheetItemNode item in _Owner.Sheets.SelectMany((Sheet a) => a))
		{
			item.Item.GateRenamed(gate.DataSetRef, name, value);
		}
	}

	private void CheckDataSet(DataSetRef ds)
	{
		if (ds == null)
		{
			throw new ArgumentNullException("ds");
		}
		// A data set counts as part of this list only if its owner's owner is this list's
		// protocol.
		if (_Owner != ds.Owner.Owner)
		{
			throw new ArgumentException("data set does not belong to this protocol");
		}
	}

	/// <summary>
	/// Clones every gate of source into target under the same names. Input gates are linked
	/// afterwards, by name within target, because an input gate might be cloned after a gate that
	/// uses it.
	/// </summary>
	internal void CloneDataSet(DataSetRef source, DataSetRef target)
	{
		List<Gate> list = _Map.Find(source).ToList();
		CloneGate visitor = new CloneGate(this, target);
		foreach (Gate item in list)
		{
			item.Accept(visitor);
		}
		foreach (Gate sourceGate in list.Where((Gate a) => a.InputGate != null))
		{
			Gate clonedGate = Find(target, sourceGate.Name);
			Gate clonedInputGate = Find(target, sourceGate.InputGate.Name);
			clonedGate.InputGate = clonedInputGate;
		}
	}

	/// <summary>
	/// Replaces everything in other with copies of this list's gates. Each copy goes into the data
	/// set with the same Index in other's protocol, because the visitor is given no data set.
	/// </summary>
	internal void CopyTo(GateList other)
	{
		if (other == null)
		{
			throw new ArgumentNullException("other");
		}
		other._Map.Clear();
		CloneGate visitor = new CloneGate(other, null);
		List<os<Gate, Gate>> list = _Map.Gates.Select(delegate(Gate gate)
		{
			gate.Accept(visitor);
			// visitor.Copy is read right after Accept, since the visitor only keeps the most
			// recent clone.
			return new os<Gate, Gate>(gate, visitor.Copy);
		}).ToList();
		// Input gates are linked in a second pass, once every clone exists in other, and are found
		// by data set index and name; a missing one throws.
		foreach (os<Gate, Gate> item in list.Where((os<Gate, Gate> a) => a.Source.InputGate != null))
		{
			DataSetRef dataSetRef = other.Owner.DataSetRefs.Find(item.Source.InputGate.DataSetRef.Index);
			Gate gate = other._Map.Find(dataSetRef, item.Source.InputGate.Name);
			if (gate == null)
			{
				throw new ArgumentException("cannot find input gate");
			}
			item.Target.InputGate = gate;
		}
		foreach (os<Gate, Gate> item in list)
		{
			// Each clone is moved to the end of its data set in the order of this list's gates.
			other.MoveToEnd(item.Target.DataSetRef, other.IndexOf(item.Target));
		}
		// Passing null marks every data set of other for refresh.
		other.InvalidateMinTerms(null);
	}

	internal GateList(Protocol owner)
	{
		if (owner == null)
		{
			throw new ArgumentNullException("owner");
		}
		_Map = new GateMap();
		_Owner = owner;
	}

	internal void InvalidateMinTerms(DataSetRef ds)
	{
		_MinTermManager.Invalidate(ds);
	}

	/// <summary>
	/// Returns first if it is free in ds; otherwise it formats next with 2, 3 and so on until a
	/// name is free. next must contain a {0} placeholder, or the loop never finds a new name.
	/// </summary>
	private string MakeUnique(DataSetRef ds, string first, string next)
	{
		int suffixNumber = 1;
		string text = first;
		while (_Map.Find(ds, text) != null)
		{
			text = Invariant.Format(next, new object[1] { ++suffixNumber });
		}
		return text;
	}

	internal void RefreshMinTerms()
	{
		_MinTermManager.Refresh(this);
	}

	/// <summary>
	/// Clears references to every gate of the data set, then drops its whole entry from the map;
	/// all data sets are marked for refresh.
	/// </summary>
	internal void Remove(DataSetRef ds)
	{
		foreach (Gate item in _Map.Find(ds))
		{
			RemoveGateReferences(item);
		}
		InvalidateMinTerms(null);
		_Map.Remove(ds);
	}

	/// <summary>
	/// References are cleared only when the map really held the gate.
	/// </summary>
	private bool Remove(Gate gate)
	{
		if (_Map.Remove(gate))
		{
			RemoveGateReferences(gate);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clears references to the gate on dependent gates' inputs, in constraints, in the gate
	/// history, in sheet items and in the acquisition stop gate.
	/// </summary>
	private void RemoveGateReferences(Gate gate)
	{
		foreach (Gate item in _Map.Gates.Where((Gate a) => a.InputGate == gate))
		{
			item.InputGate = null;
		}
		RemoveGateFromConstraints removeGateFromConstraints = new RemoveGateFromConstraints(gate);
		_Owner.GateConstraints.VisitAll(removeGateFromConstraints);
		// Constraints that the visitor marked for deletion are removed only after the visit, so
		// the collection is not changed while it is being traversed.
		_Owner.GateConstraints.Remove(removeGateFromConstraints.Delete);
		_Owner.GateHistory.Remove(gate);
		_Owner.Sheets.VisitAll(new RemoveGateFromSheetItems(gate));
		if (_Owner.AcquisitionSettings != null && _Owner.AcquisitionSettings.StopGate == gate)
		{
			_Owner.AcquisitionSettings.StopGate = null;
		}
	}

	/// <summary>
	/// Both indexes come from each gate's own data set, but the move is made in oldGate's data set,
	/// so the two gates are expected to share one.
	/// </summary>
	private void ReplaceGateReferences(Gate oldGate, Gate newGate)
	{
		int newIndex = IndexOf(newGate);
		int oldIndex = IndexOf(oldGate);
		// This puts newGate next to oldGate: just before it when newGate came later, just after it
		// when newGate came earlier. For example, [N,X,A] with N new and A old gives to=3,
		// insertIndex=2 and [X,A,N].
		Move(oldGate.DataSetRef, (newIndex >= oldIndex) ? oldIndex : (oldIndex + 1), new int[1] { newIndex });
		int historyIndex = oldGate.Protocol.GateHistory.FirstIndex((Gate g) => g == oldGate);
		if (historyIndex != -1)
		{
			oldGate.Protocol.GateHistory[historyIndex] = newGate;
		}
		foreach (Gate item in _Map.Gates.Where((Gate a) => a.InputGate == oldGate))
		{
			item.InputGate = newGate;
		}
		// Linked constraints are moved to newGate only when both gates are of the same type;
		// otherwise oldGate is just unlinked from them.
		if (oldGate.GetType() == newGate.GetType())
		{
			foreach (GateConstraint constraint in oldGate.Constraints.Where((GateConstraint c) => c is LinkedGateConstraint))
			{
				LinkedGateConstraint linkedConstraint = (LinkedGateConstraint)constraint;
				linkedConstraint.Unlink(oldGate);
				linkedConstraint.Link(newGate);
			}
		}
		else
		{
			RemoveGateFromConstraints removeGateFromConstraints = new RemoveGateFromConstraints(oldGate);
			GateConstraintCollection gateConstraints = _Owner.GateConstraints;
			GateConstraint[] linkedConstraints = gateConstraints.Where((GateConstraint c) => c is LinkedGateConstraint).ToArray();
			foreach (GateConstraint gateConstraint in linkedConstraints)
			{
				gateConstraint.Accept(removeGateFromConstraints);
			}
			_Owner.GateConstraints.Remove(removeGateFromConstraints.Delete);
		}
		_Owner.Sheets.VisitAll(new ReplaceGateFromSheetItems(oldGate, newGate));
		if (_Owner.AcquisitionSettings != null && _Owner.AcquisitionSettings.StopGate == oldGate)
		{
			_Owner.AcquisitionSettings.StopGate = newGate;
		}
	}

	/// <summary>
	/// Records what needs a min-term refresh: a single data set, or null for every gate, while
	/// _Pending is set.
	/// </summary>
	private class MinTermManager
	{
		private DataSetRef _DataSet;

		private bool _Pending;

		/// <summary>
		/// The first call while nothing is pending records ds. A later call with a different data
		/// set widens the scope to null, meaning all gates: Invalidate(A) then Invalidate(A) keeps
		/// A, but Invalidate(A) then Invalidate(B) refreshes everything.
		/// </summary>
		public void Invalidate(DataSetRef ds)
		{
			if (!_Pending)
			{
				_DataSet = ds;
				_Pending = true;
			}
			else if (ds != _DataSet)
			{
				_DataSet = null;
			}
		}

		/// <summary>
		/// Does nothing unless something is pending, then refreshes the gates in scope and clears
		/// the pending state.
		/// </summary>
		public void Refresh(GateList gates)
		{
			if (_Pending)
			{
				IEnumerable<Gate> enumerable = ((_DataSet != null) ? gates._Map.Find(_DataSet) : gates._Map.Gates);
				foreach (Gate item in enumerable)
				{
					item.RefreshMinTerms();
				}
				_Pending = false;
			}
		}
	}

	/// <summary>
	/// Adds a copy of each visited gate to _List through the matching Add method and keeps it in
	/// Copy.
	/// </summary>
	private class CloneGate : IGateVisitor
	{
		private Gate _Copy;

		private DataSetRef _DataSet;

		private GateList _List;

		public Gate Copy => _Copy;

		public CloneGate(GateList list, DataSetRef ds)
		{
			_DataSet = ds;
			_List = list;
		}

		public void Visit(BooleanGate gate)
		{
			Clone(gate, _List.AddBooleanGate, (BooleanGate a, BooleanGate b) => a.CopyTo(b, copyAxisMeasurements: true));
		}

		public void Visit(EllipticalGate gate)
		{
			Clone(gate, _List.AddEllipticalGate, (EllipticalGate a, EllipticalGate b) => a.CopyTo(b, copyAxisMeasurements: true));
		}

		public void Visit(LinearGate gate)
		{
			Clone(gate, _List.AddLinearGate, (LinearGate a, LinearGate b) => a.CopyTo(b, copyAxisMeasurements: true));
		}

		public void Visit(PolygonalGate gate)
		{
			Clone(gate, _List.AddPolygonalGate, (PolygonalGate a, PolygonalGate b) => a.CopyTo(b, copyAxisMeasurements: true));
		}

		public void Visit(RadarEllipticalGate gate)
		{
			Clone(gate, _List.AddRadarEllipticalGate, (RadarEllipticalGate a, RadarEllipticalGate b) => a.CopyTo(b, copyAxisMeasurements: true));
		}

		public void Visit(RadarPolygonalGate gate)
		{
			Clone(gate, _List.AddRadarPolygonalGate, (RadarPolygonalGate a, RadarPolygonalGate b) => a.CopyTo(b, copyAxisMeasurements: true));
		}

		public void Visit(RadarRectangularGate gate)
		{
			Clone(gate, _List.AddRadarRectangularGate, (RadarRectangularGate a, RadarRectangularGate b) => a.CopyTo(b, copyAxisMeasurements: true));
		}

		public void Visit(RectangularGate gate)
		{
			Clone(gate, _List.AddRectangularGate, (RectangularGate a, RectangularGate b) => a.CopyTo(b, copyAxisMeasurements: true));
		}

		private void Clone<T>(T gate, Func<DataSetRef, string, T> add, Action<T, T> copy) where T : Gate
		{
			// With no fixed data set, the clone goes into the data set in _List's protocol that
			// has the same Index as the source gate's data set.
			DataSetRef dataSet = _DataSet ?? _List._Owner.DataSetRefs.Find(gate.DataSetRef.Index);
			T clone = add(dataSet, gate.Name);
			copy(gate, clone);
			_Copy = clone;
		}
	}

	/// <summary>
	/// Hinged, quadrant, staggered and vertical constraints that contain the gate are collected in
	/// Delete, each only once; linked constraints only unlink it and are kept.
	/// </summary>
	private class RemoveGateFromConstraints : IGateConstraintVisitor
	{
		private Gate _Gate;

		public IEnumerable<GateConstraint> Delete => _Delete;

		private HashSet<GateConstraint> _Delete = new HashSet<GateConstraint>();

		public RemoveGateFromConstraints(Gate gate)
		{
			_Gate = gate;
		}

		public void Visit(HingedGateConstraint constraint)
		{
			if (constraint.Gates.Any((Gate a) => a == _Gate))
			{
				_Delete.Add(constraint);
			}
		}

		public void Visit(LinkedGateConstraint constraint)
		{
			constraint.Unlink(_Gate);
		}

		public void Visit(QuadrantGateConstraint constraint)
		{
			if (constraint.Gates.Any((Gate a) => a == _Gate))
			{
				_Delete.Add(constraint);
			}
		}

		public void Visit(StaggeredGateConstraint constraint)
		{
			if (constraint.Gates.Any((Gate a) => a == _Gate))
			{
				_Delete.Add(constraint);
			}
		}

		public void Visit(VerticalGateConstraint constraint)
		{
			if (constraint.Gates.Any((Gate a) => a == _Gate))
			{
				_Delete.Add(constraint);
			}
		}

		public void Visit(LinkMultiQuadrantGatesConstraint constraint)
		{
			constraint.Unlink(_Gate);
		}

		public void Visit(LinkVerticalAndStaggeredGatesConstraint linkConstraint)
		{
			linkConstraint.Unlink(_Gate);
		}
	}

	/// <summary>
	/// Sheet items without gate references are left unchanged; the others drop the gate as input
	/// and from their gate lists.
	/// </summary>
	private class RemoveGateFromSheetItems : ISheetItemVisitor
	{
		private Gate _Gate;

		public RemoveGateFromSheetItems(Gate gate)
		{
			_Gate = gate;
		}

		public void Visit(CorrelationSheetItem item)
		{
		}

		public void Visit(DateTimeSheetItem item)
		{
		}

		public void Visit(HistogramPlotSheetItem item)
		{
			if (item.InputGate == _Gate)
			{
				item.InputGate = null;
			}
			item.VisibleGates.Remove(_Gate);
		}

		public void Visit(ImageSheetItem item)
		{
		}

		public void Visit(InformationSheetItem item)
		{
		}

		public void Visit(InformationExSheetItem item)
		{
		}

		public void Visit(CytoSettingsSheetItem item)
		{
		}

		public void Visit(QCSheetItem item)
		{
		}

		public void Visit(OverlaySheetItem item)
		{
			foreach (OverlayLayer overlayLayer in item.OverlayLayers)
			{
				if (overlayLayer.InputGate == _Gate)
				{
					overlayLayer.InputGate = null;
				}
			}
		}

		public void Visit(PageNumberSheetItem item)
		{
		}

		public void Visit(RadarPlotSheetItem item)
		{
			if (item.InputGate == _Gate)
			{
				item.InputGate = null;
			}
			item.VisibleGates.Remove(_Gate);
		}

		public void Visit(ScatterPlotSheetItem item)
		{
			if (item.InputGate == _Gate)
			{
				item.InputGate = null;
			}
			item.VisibleGates.Remove(_Gate);
		}

		public void Visit(StatisticsSheetItem item)
		{
			item.Gates.Remove(_Gate);
		}

		public void Visit(TextSheetItem item)
		{
		}

		public void Visit(TreePlotSheetItem item)
		{
			if (item.InputGate == _Gate)
			{
				item.InputGate = null;
			}
			item.BranchGates.Remove(_Gate);
			item.LeafGates.Remove(_Gate);
		}

		public void Visit(CellCyclePlotSheetItem item)
		{
			if (item.InputGate == _Gate)
			{
				item.InputGate = null;
			}
		}
	}

	/// <summary>
	/// Where oldGate was among an item's visible gates, newGate also takes over oldGate's input
	/// gate and the scale and measurement of its axes: one axis for histograms, two for scatter and
	/// radar plots.
	/// </summary>
	private class ReplaceGateFromSheetItems : ISheetItemVisitor
	{
		private Gate _oldGate;

		private Gate _newGate;

		public ReplaceGateFromSheetItems(Gate oldGate, Gate newGate)
		{
			_oldGate = oldGate;
			_newGate = newGate;
		}

		public void Visit(CorrelationSheetItem item)
		{
		}

		public void Visit(DateTimeSheetItem item)
		{
		}

		public void Visit(QCSheetItem item)
		{
		}

		public void Visit(HistogramPlotSheetItem item)
		{
			if (item.InputGate == _oldGate)
			{
				item.InputGate = _newGate;
			}
			int index = item.VisibleGates.IndexOf(_oldGate);
			if (index > -1)
			{
				item.VisibleGates[index] = _newGate;
				_newGate.InputGate = _oldGate.InputGate;
				_newGate.Axes[0].Scale = _oldGate.Axes[0].Scale;
				_newGate.Axes[0].Measurement = _oldGate.Axes[0].Measurement;
			}
		}

		public void Visit(ImageSheetItem item)
		{
		}

		public void Visit(CytoSettingsSheetItem item)
		{
		}

		public void Visit(InformationSheetItem item)
		{
		}

		public void Visit(InformationExSheetItem item)
		{
		}

		public void Visit(OverlaySheetItem item)
		{
			foreach (OverlayLayer overlayLayer in item.OverlayLayers)
			{
				if (overlayLayer.InputGate == _oldGate)
				{
					overlayLayer.InputGate = _newGate;
				}
			}
		}

		public void Visit(PageNumberSheetItem item)
		{
		}

		public void Visit(RadarPlotSheetItem item)
		{
			if (item.InputGate == _oldGate)
			{
				item.InputGate = _newGate;
			}
			int index = item.VisibleGates.IndexOf(_oldGate);
			if (index > -1)
			{
				item.VisibleGates[index] = _newGate;
				_newGate.InputGate = _oldGate.InputGate;
				_newGate.Axes[0].Scale = _oldGate.Axes[0].Scale;
				_newGate.Axes[0].Measurement = _oldGate.Axes[0].Measurement;
				_newGate.Axes[1].Scale = _oldGate.Axes[1].Scale;
				_newGate.Axes[1].Measurement = _oldGate.Axes[1].Measurement;
			}
		}

		public void Visit(ScatterPlotSheetItem item)
		{
			if (item.InputGate == _oldGate)
			{
				item.InputGate = _newGate;
			}
			int index = item.VisibleGates.IndexOf(_oldGate);
			if (index > -1)
			{
				item.VisibleGates[index] = _newGate;
				_newGate.InputGate = _oldGate.InputGate;
				_newGate.Axes[0].Scale = _oldGate.Axes[0].Scale;
				_newGate.Axes[0].Measurement = _oldGate.Axes[0].Measurement;
				_newGate.Axes[1].Scale = _oldGate.Axes[1].Scale;
				_newGate.Axes[1].Measurement = _oldGate.Axes[1].Measurement;
			}
		}

		public void Visit(StatisticsSheetItem item)
		{
			int index = item.Gates.IndexOf(_oldGate);
			if (index > -1)
			{
				item.Gates[index] = _newGate;
			}
		}

		public void Visit(TextSheetItem item)
		{
		}

		public void Visit(TreePlotSheetItem item)
		{
			if (item.InputGate == _oldGate)
			{
				item.InputGate = _newGate;
			}
			int index = item.BranchGates.IndexOf(_oldGate);
			if (index > -1)
			{
				item.BranchGates[index] = _newGate;
			}
			index = item.LeafGates.IndexOf(_oldGate);
			if (index > -1)
			{
				item.LeafGates[index] = _newGate;
			}
		}

		public void Visit(CellCyclePlotSheetItem item)
		{
			if (item.InputGate == _oldGate)
			{
				item.InputGate = _newGate;
			}
		}
	}
}
