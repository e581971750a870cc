using SELRODEX.Kaluza.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// Represents an ordered collection of gates that is owned by a the specific protocol object
	/// (usually a plot). Gate instances can be shared across plots, but not across
	/// protocol instances.
	/// </summary>
	/// <typeparam name="T">
	/// The protocol item type.
	/// </typeparam>
	internal sealed class PlotGateList<T> : IPlotGateList, IEquatable<PlotGateList<T>> where T : SheetItem
	{
		/// <summary>
		/// Gets a count of the number of gates in the collection.
		/// </summary>
		public int Count
		{
			get { return _List.Count; }
		}

		/// <summary>
		/// Gets the indexed gate in the collection.
		/// </summary>
		/// <param name="index">
		/// An ordinal index in the range 0 to Count - 1.
		/// </param>
		/// <returns>
		/// The indexed gate.
		/// </returns>
		public Gate this[int index]
		{
			get
			{
				return _List[index];
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				// The protocol check comes before the duplicate check, so a foreign gate reports
				// ownership rather than duplication.
				if (!Protocol.OwnsGate(value))
					throw new ArgumentException("value does not belong to the same protocol as this collection");
				int index2 = IndexOf(value);
				// Assigning a gate to the slot it already holds is allowed; placing it at any
				// other index would create a duplicate.
				if (index2 >= 0 && index2 != index)
					throw new ArgumentException("value already belongs to this collection");
				Constrained(a =>
					{
						// Unlike Add, the setter does not consult the _CanAdd delegate, so type
						// restrictions apply only when adding.
						a._List[index] = value;
					});
			}
		}

		/// <summary>
		/// Gets the owner of this collection; <see cref="PlotGateList{T}"/> instances are not
		/// shared, but are constructed in situ based on the specific provider function typed
		/// on SheetItem and the constructor's func for valid gate types.
		/// </summary>
		public SheetItem Owner
		{
			get { return _Owner; }
		}

		/// <summary>
		/// Gets the containing protocol of this item, and its gates. A gate may only be added
		/// to the same protocol that owns all the dependent gates.
		/// </summary>
		public Protocol Protocol
		{
			get { return _Owner.Protocol; }
		}

		/// <summary>
		/// Adds a given gate to the end of this collection. The other gate must belong to the
		/// same <see cref="Kaluza.Model.Protocol"/> as this collection and not already be in it.
		/// </summary>
		/// <param name="item">
		/// The gate to add.
		/// </param>
		/// <exception cref="ArgumentException">
		/// The gate belongs to a different protocol.
		/// </exception>
		/// <exception cref="KaluzaException">
		/// <see cref="CanAdd"/> returned a message.
		/// </exception>
		public void Add(Gate item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			if (!Protocol.OwnsGate(item))
				throw new ArgumentException("item does not belong to the same protocol as this collection");
			KaluzaMessage message = CanAdd(item);
			if (message != null)
				throw new KaluzaException(message);
			Constrained(a =>
				{
					a._List.Add(item);
				});
		}

		/// <summary>
		/// Returns a wrapper around this collection that has no mutating methods.
		/// </summary>
		public ReadOnlyCollection<Gate> AsReadOnly()
		{
			return _List.AsReadOnly();
		}

		/// <summary>
		/// Decides whether a new gate can be added to this collection or not.
		///</summary>
		///
		/// <returns>
		///
		/// A <see cref="KaluzaMessage"/> if the gate is already in this collection or is
		/// rejected by the delegate passed to the constructor, otherwise null.
		///
		/// </returns>
		public KaluzaMessage CanAdd(Gate gate)
		{
			// Contains runs before _CanAdd and calls gate.Name, so passing null here throws.
			if (Contains(gate))
				return ModelMessages.GateAlreadyExistsInCollection(gate.Name);
			return _CanAdd(gate);
		}

		/// <summary>
		/// Removes all gates from this collection.
		/// </summary>
		public void Clear()
		{
			Constrained(a =>
				{
					a._List.Clear();
				});
		}

		/// <summary>
		/// Determines whether this collection contains the specified gate.
		/// </summary>
		/// <param name="item">
		/// The gate to check.
		/// </param>
		/// <returns>
		/// True if the collection contains the gate; reference equality is used to
		/// test equality.
		/// </returns>
		public bool Contains(Gate item)
		{
			return IndexOf(item) >= 0;
		}

		/// <summary>
		/// Determines whether the specified instance is equal to this instance; the other
		/// instance must be non-null and have an equal sequence of gates.
		/// </summary>
		/// <param name="other">
		/// The other.
		/// </param>
		/// <returns>
		/// True if the specified instance is equal to this instance; otherwise, false.
		/// </returns>
		public bool Equals(IPlotGateList other)
		{
			if (other == null)
				return false;
			// Ordered comparison against any IPlotGateList, so lists of different owner types can
			// compare equal.
			return this.SequenceEqual(other);
		}

		/// <summary>
		/// Determines whether the specified instance is equal to this instance; the other
		/// instance must be non-null and have the same count with all equal gates.
		/// </summary>
		/// <param name="obj">
		/// The obj.
		/// </param>
		/// <returns>
		/// True if the specified instance is equal to this instance; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			return Equals(obj as IPlotGateList);
		}

		/// <summary>
		/// Determines whether the specified instance is equal to this instance; the other
		/// instance must be non-null and have an equal sequence of gates.
		/// </summary>
		/// <param name="other">
		/// The other.
		/// </param>
		/// <returns>
		/// True if the specified instance is equal to this instance; otherwise, false.
		/// </returns>
		public bool Equals(PlotGateList<T> other)
		{
			return Equals((IPlotGateList)other);
		}

		/// <summary>
		/// Finds a gate in this collection by its name.
		/// </summary>
		/// <param name="name">
		/// The name to look for; may not be null.
		/// </param>
		/// <returns>
		/// A reference to the gate instance that has the given name in the collection,
		/// if found; otherwise, null.
		/// </returns>
		public Gate Find(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			// Name matching uses Gate.NameComparer, and the first match in list order is returned.
			return _List.Find(g => Gate.NameComparer.Equals(name, g.Name));
		}

		/// <summary>
		/// Function to satisfy <see cref="IEnumerable{T}"/>.
		/// </summary>
		/// <returns>
		/// A reference to the read-only list's iterator struct.
		/// </returns>
		public IEnumerator<Gate> GetEnumerator()
		{
			return _List.GetEnumerator();
		}

		/// <summary>
		/// Function to satisfy <see cref="IEnumerable{T}"/>.
		/// </summary>
		/// <returns>
		/// A reference to the read-only list's iterator struct.
		/// </returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Generates a reasonably unique hashcode from the GetHashCode implementations of
		/// the immutable gate instances this collection refernces.
		/// </summary>
		/// <returns>
		/// A generally unique hash value.
		/// </returns>
		public override int GetHashCode()
		{
			// XOR ignores order and gives 0 for an empty list, but stays consistent with the
			// ordered Equals.
			return _List.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode());
		}

		/// <summary>
		/// Gets the ordinal index of a given gate.
		/// </summary>
		/// <param name="item">
		/// The gate to look for; must not be null.
		/// </param>
		/// <returns>
		/// The index of item, or -1 if not found. Reference equality is used to determine
		/// whether the gate is in the collection.
		/// </returns>
		public int IndexOf(Gate item)
		{
			return _List.FirstIndex(g => g == item);
		}

		/// <summary>
		/// Removes a given gate.
		/// </summary>
		/// <param name="item">
		/// The gate to remove; if null or not found, returns false.
		/// </param>
		/// <returns>
		/// True if the gate was removed; false otherwise.
		/// </returns>
		public bool Remove(Gate item)
		{
			int oldCount = _List.Count;
			Constrained(a =>
				{
					a._List.Remove(item);
				});
			// Removal is detected by the count dropping; a null or absent gate leaves the count
			// unchanged and returns false.
			return _List.Count < oldCount;
		}

		/// <summary>
		/// Dumps the state of this collection to a human-readable (mostly) string.
		/// </summary>
		/// <returns>
		/// The current state in a string.
		/// </returns>
		public override string ToString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append("Count = ");
			builder.Append(_List.Count);
			return builder.ToString();
		}

		/// <summary>
		/// Visits every gate of this instance with the specified visitor.
		/// </summary>
		/// <param name="visitor">
		/// The visitor.
		/// </param>
		public void VisitAll(IGateVisitor visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");
			foreach (Gate gate in _List)
			{
				// Gates are visited in list order; a visitor that changes this list during the
				// walk breaks the enumeration.
				gate.Accept(visitor);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PlotGateList&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="owner">
		/// The owner.
		/// </param>
		/// <param name="property">
		/// The property accessor function.
		/// </param>
		/// <param name="func">
		/// The delegate that decides whether a gate may be added.
		/// </param>
		internal PlotGateList(T owner, System.Func<T, PlotGateList<T>> property, Func<Gate, KaluzaMessage> func)
		{
			_CanAdd = func;
			_List = new List<Gate>();
			_Owner = owner;
			_Property = property;
		}

		/// <summary>
		/// Begins a constrained action on the owner, and invokes the specified action
		/// on the owner's collection returned by the property accessor.
		/// </summary>
		/// <param name="action">
		/// The action.
		/// </param>
		internal void Constrained(Action<PlotGateList<T>> action)
		{
			SheetItem.Constrained<T>(_Owner, a =>
				{
					// The property accessor picks which of the owner's gate lists is mutated, so
					// an owner holding several PlotGateList<T> instances stays correct only if
					// _Property returns this same instance.
					action(_Property(a));
				});
		}

		/// <summary>
		/// A delegate that provides a decision of whether a gate is valid to add to this
		/// instance.
		/// </summary>
		private Func<Gate, KaluzaMessage> _CanAdd;

		/// <summary>
		/// The protected, read/write backing store of collection instance itself.
		/// </summary>
		private List<Gate> _List;

		/// <summary>
		/// The read-only item this collection is contained within.
		/// </summary>
		private T _Owner;

		/// <summary>
		/// A delegate that returns this collection of gates from the given owner.
		/// </summary>
		internal Func<T, PlotGateList<T>> _Property;
	}
}
