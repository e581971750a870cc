namespace SELRODEX.Kaluza.Model
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Text;

	/// <summary>
	/// The collection of color bands associated with a scatter plot.
	/// </summary>
	public class ColorBandList :
		System.Collections.Generic.IEnumerable<ColorBand>,
		System.Collections.IEnumerable,
		IReadOnlyCollectionSource<ColorBand>,
		System.IEquatable<ColorBandList>
	{
		/// <summary>
		/// Backing store for the bands. Every mutation goes through Constrained so that a list
		/// owned by a scatter plot is only changed while holding its owner's exclusive access.
		/// </summary>
		private List<ColorBand> _List;

		/// <summary>
		/// The scatter plot to which this list of color bands is owned.
		/// </summary>
		private ScatterPlotSheetItem _Owner;

		/// <summary>
		/// Constructs a new collection of color bands that are not (yet) owned by a scatter plot.
		/// </summary>
		public ColorBandList()
			: this(null)
		{ }

		/// <summary>
		/// Gets the number of items currently in this collection.
		/// </summary>
		public int Count
		{
			get
			{
				return _List.Count;
			}
		}

		/// <summary>
		/// Gets or sets the item at a given index.
		/// </summary>
		/// <param name="index">
		/// The index of the item to be fetched or stored.
		/// </param>
		public ColorBand this[int index]
		{
			get
			{
				return _List[index];
			}
			set
			{
				// The index is checked by the list, not here, so an index outside 0..Count-1
				// throws ArgumentOutOfRangeException.
				this.Constrained(a => a._List[index] = value);
			}
		}

		/// <summary>
		/// Adds a color band to this collection.
		/// </summary>
		/// <param name="item">
		/// The color band to be added to this collection.
		/// </param>
		public void Add(ColorBand item)
		{
			this.Constrained(a => a._List.Add(item));
		}

		/// <summary>
		/// Gets a read-only version of this collection that shares the same
		/// internal data.
		/// </summary>
		/// <returns>
		/// A read-only version of this collection.
		/// </returns>
		public ReadOnlyCollection<ColorBand> AsReadOnly()
		{
			// The wrapper shares the backing list, so later changes made through this collection
			// show through it.
			return _List.AsReadOnly();
		}

		/// <summary>
		/// Clears the contents of this collection.
		/// </summary>
		public void Clear()
		{
			this.Constrained(a => a._List.Clear());
		}

		/// <summary>
		/// Copies the contents of this collection to another collection, overwriting
		/// the contents of the other collection entirely.
		/// </summary>
		/// <param name="other">
		/// The other collection into which to copy the contents of this collection.
		/// </param>
		public void CopyTo(ColorBandList other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			// Only the target is constrained; this list is read without taking its own owner's
			// access.
			other.Constrained(a =>
			{
				a._List.Clear();
				// The bands are copied by reference, so both lists then hold the same ColorBand
				// instances.
				a._List.AddRange(this._List);
			});
		}

		/// <summary>
		/// Determines whether this object is equal to another.
		/// </summary>
		/// <param name="obj">
		/// The other object.
		/// </param>
		/// <returns>
		/// True if the other object is a color band list, and if all of its
		/// color bands are equal to the corresponding color bands of this one; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			return this.Equals(obj as ColorBandList);
		}

		/// <summary>
		/// Determines whether this object is equal to another color band list.
		/// </summary>
		/// <param name="other">
		/// The other color band list.
		/// </param>
		/// <returns>
		/// True if all its color bands are equal to the corresponding color bands of this one;
		/// otherwise, false.
		/// </returns>
		public bool Equals(ColorBandList other)
		{
			if (other == null)
			{
				return false;
			}

			// Order matters: the same bands in a different order make the lists unequal.
			return this._List.SequenceEqual(other._List);
		}

		/// <summary>
		/// Gets an enumerator for this collection.
		/// </summary>
		/// <returns>
		/// An enumerator for this collection.
		/// </returns>
		public IEnumerator<ColorBand> GetEnumerator()
		{
			return _List.GetEnumerator();
		}

		/// <summary>
		/// Gets an enumerator for this collection.
		/// </summary>
		/// <returns>
		/// An enumerator for this collection.
		/// </returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Gets a hash code for this object.
		/// </summary>
		/// <returns>
		/// A hash code for this object.
		/// </returns>
		public override int GetHashCode()
		{
			// XOR ignores order and cancels pairs, so two equal bands together add nothing to the
			// hash. An empty list hashes to 0.
			return _List.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode());
		}

		/// <summary>
		/// Gets a string representation of this object.
		/// </summary>
		/// <returns>
		/// A string representation of this object.
		/// </returns>
		public override string ToString()
		{
			StringBuilder b = new StringBuilder();
			b.Append("Count = ");
			b.Append(_List.Count);
			return b.ToString();
		}

		/// <summary>
		/// Constructs a color band list that is owned by a scatter plot.
		/// </summary>
		/// <param name="owner">
		/// The owner of the list.
		/// </param>
		internal ColorBandList(ScatterPlotSheetItem owner)
		{
			_List = new List<ColorBand>();
			_Owner = owner;
		}

		/// <summary>
		/// Calls the action on this object after this thread has become the exclusive owner of this
		/// object (or of its owner, if it has one).
		/// </summary>
		/// <param name="action">
		/// The action to call.
		/// </param>
		internal void Constrained(Action<ColorBandList> action)
		{
			if ((_Owner != null))
			{
				// The owner's constraint is taken instead of a separate lock for the list, so band
				// changes are serialized with every other change to the plot.
				SheetItem.Constrained(_Owner, a => action(a.ColorBands));
			}
			else
			{
				action(this);
			}
		}
	}
}
