using SELRODEX.Kaluza.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// Represents an ordered collection of annotations.
	/// </summary>
	public class AnnotationList : IEnumerable<Annotation>, IReadOnlyCollectionSource<Annotation>, IEquatable<AnnotationList>
	{
		/// <summary>
		/// Gets the number of annotations in this collection.
		/// </summary>
		public int Count
		{
			get { return _List.Count; }
		}

		/// <summary>
		/// Gets the annotation at the given index.
		/// </summary>
		/// <param name="index">
		/// An ordinal index from 0 to Count - 1.
		/// </param>
		/// <returns>
		/// The corresponding annotation.
		/// </returns>
		public Annotation this[int index]
		{
			get { return _List[index]; }
		}

		/// <summary>
		/// Returns the maximum number of annotations allowed in this collection. The value
		/// is set to <see cref="Kaluza.Model.Properties.Settings.MaximumAnnotationsPerPlot"/>.
		/// </summary>
		public static int MaximumCount
		{
			get { return _MaximumCount; }
		}

		/// <summary>
		/// Returns the owner of this collection.
		/// </summary>
		public IDefinesAnnotations Owner
		{
			get { return _Owner; }
		}

		/// <summary>
		/// Adds a new annotation to the end of this collection.
		/// </summary>
		/// <returns>
		/// A reference to the new annotation. It is the responsibility of the caller to
		/// populate its property values.
		/// </returns>
		/// <exception cref="KaluzaException">
		/// <see cref="CanAddAnnotation"/> returned a message.
		/// </exception>
		public Annotation Add()
		{
			// The cap is checked before entering the constrained action, so a full collection
			// throws without touching the owner.
			var message = CanAddAnnotation();
			if (message != null)
				throw new KaluzaException(message);
			// The new annotation is added to the list handed to the action, which Constrained
			// resolves through the owner's Annotations property, so the returned item is read back
			// from this list afterwards.
			Constrained(a =>
				{
					a._List.Add(new Annotation(a));
				});
			// Reading the last element relies on the add having gone to this same list; if the
			// owner's Annotations were a different instance, this would return the wrong item or
			// throw on an empty list.
			return _List[_List.Count - 1];
		}

		/// <summary>
		/// Returns a wrapper around this collection that has no mutating methods.
		/// </summary>
		public ReadOnlyCollection<Annotation> AsReadOnly()
		{
			return _List.AsReadOnly();
		}

		/// <summary>
		/// Decides whether a new annotation can be added to this collection or not.
		///</summary>
		///
		/// <returns>
		///
		/// A informational <see cref="KaluzaMessage"/> if <see cref="Kaluza.Model.AnnotationList"/>
		/// has maximum number of instances of <see cref="Annotation"/> within, otherwise returns null.
		///
		/// <see cref="Kaluza.Model.ModelMessages.TooManyAnnotations"/>
		///
		/// </returns>
		public KaluzaMessage CanAddAnnotation()
		{
			if (_List.Count >= _MaximumCount)
				return ModelMessages.TooManyAnnotations();
			return null;
		}

		/// <summary>
		/// Copies the current instance to another.
		/// </summary>
		/// <param name="other">
		/// The target instance to copy to.
		/// </param>
		public void CopyTo(AnnotationList other)
		{
			if (other == null)
				throw new ArgumentNullException("other");
			// Clearing first means copying onto a collection that already has items gives an exact
			// copy rather than an appended one.
			other.Clear();
			foreach (Annotation item in _List)
			{
				// Each copy goes through Add, so the target's maximum count applies; a source
				// larger than the cap throws partway through, leaving the target partly filled.
				item.CopyTo(other.Add());
			}
		}

		/// <summary>
		/// Removes all annotations from this collection.
		/// </summary>
		public void Clear()
		{
			Constrained(a =>
				{
					a._List.Clear();
				});
		}

		/// <summary>
		/// Determines whether this collection contains the specified annotation.
		/// </summary>
		/// <param name="item">
		/// The annotation to check.
		/// </param>
		/// <returns>
		/// True if the collection contains the annotation; reference equality is used to
		/// test equality.
		/// </returns>
		public bool Contains(Annotation item)
		{
			return IndexOf(item) >= 0;
		}

		/// <summary>
		/// Determines whether the specified instance is equal to this instance; the other
		/// instance must be non-null and have the same Count as this instance and for each
		/// index, the sequence of Annotations must be equal.
		/// </summary>
		/// <param name="obj">
		/// The obj.
		/// </param>
		/// <returns>
		/// True if the specified instance is equal to this instance; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			return Equals(obj as AnnotationList);
		}

		/// <summary>
		/// Determines whether the specified instance is equal to this instance; the other
		/// instance must be non-null and have the same Count as this instance and for each
		/// index, the sequence of Annotations must be equal.
		/// </summary>
		/// <param name="other">
		/// The other.
		/// </param>
		/// <returns>
		/// True if the specified instance is equal to this instance; otherwise, false.
		/// </returns>
		public bool Equals(AnnotationList other)
		{
			if (other == null)
				return false;
			// Equality is ordered and element by element, so the same annotations in a different
			// order are not equal.
			return _List.SequenceEqual(other);
		}

		/// <summary>
		/// Function to satisfy <see cref="IEnumerable{T}"/>.
		/// </summary>
		/// <returns>
		/// A reference to the read-only list's iterator struct.
		/// </returns>
		public IEnumerator<Annotation> GetEnumerator()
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
		/// the immutable annotation instances this collection refernces.
		/// </summary>
		/// <returns>
		/// A generally unique hash value.
		/// </returns>
		public override int GetHashCode()
		{
			// XOR ignores order, so lists that differ only in order share a hash code; this stays
			// consistent with Equals, since equal lists always hash alike. An empty list hashes to
			// 0.
			return _List.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode());
		}

		/// <summary>
		/// Gets the ordinal index of a given annotation.
		/// </summary>
		/// <param name="item">
		/// The annotation to look for; must not be null.
		/// </param>
		/// <returns>
		/// The index of item, or -1 if not found. Reference equality is used to determine
		/// whether the annotation is in the collection.
		/// </returns>
		public int IndexOf(Annotation item)
		{
			return _List.FirstIndex(a => a == item);
		}

		/// <summary>
		/// Removes a given annotation.
		/// </summary>
		/// <param name="item">
		/// The annotation to remove; if null or not found, returns false.
		/// </param>
		/// <returns>
		/// True if the annotation was removed; false otherwise.
		/// </returns>
		public bool Remove(Annotation item)
		{
			// Success is judged by the count dropping, because the removal happens inside the
			// delegate and its result is not returned.
			int oldCount = _List.Count;
			Constrained(a =>
				{
					a._List.Remove(item);
				});
			return _List.Count < oldCount;
		}

		/// <summary>
		/// Removes the annotation at the specified index.
		/// </summary>
		/// <param name="index">
		/// The index from 0 to <see cref="Count"/> - 1.
		/// </param>
		public void RemoveAt(int index)
		{
			Constrained(a =>
				{
					a._List.RemoveAt(index);
				});
		}

		/// <summary>
		/// Dumps the state of this instance to a string.
		/// </summary>
		/// <returns>
		/// The current state in a string.
		/// </returns>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("Count = ");
			builder.Append(_List.Count);
			return builder.ToString();
		}

		/// <value>
		/// The read-only owning instance passed to the constructor.
		/// </value>
		private IDefinesAnnotations _Owner;

		/// <value>
		/// The protected read/write list.
		/// </value>
		private List<Annotation> _List;

		/// <summary>
		/// The cap is read once, when the type is initialized, so a later change to the setting
		/// does not affect a running process.
		/// </summary>
		private static readonly int _MaximumCount = Properties.Settings.Default.MaximumAnnotationsPerPlot;

		/// <summary>
		/// Begins a constrained action on the owner, and invokes the specified action
		/// on the owner's annotation collection.
		/// </summary>
		/// <param name="action">
		/// The action.
		/// </param>
		internal void Constrained(Action<AnnotationList> action)
		{
			// The owner must be a SheetItem; any other IDefinesAnnotations makes this cast throw
			// InvalidCastException.
			SheetItem item = (SheetItem)_Owner;
			SheetItem.Constrained<SheetItem>(item, a =>
				{
					// The action receives the owner's Annotations collection rather than this
					// instance, so all mutation flows through whatever the owner currently
					// exposes.
					action(((IDefinesAnnotations)a).Annotations);
				});
		}

		/// <summary>
		/// Identifies the ordinal position of a given instance of annotation in this collection.
		/// </summary>
		/// <param name="annotation">
		/// The annotation to look for; compared by reference.
		/// </param>
		/// <returns>
		/// The index of the annotation, or -1 if not found.
		/// </returns>
		internal int FindInstance(Annotation annotation)
		{
			return _List.FindIndex(a => a == annotation);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AnnotationList"/> class.
		/// </summary>
		/// <param name="owner">
		/// The owner; see <see cref="_Owner"/>.
		/// </param>
		internal AnnotationList(IDefinesAnnotations owner)
		{
			_List = new List<Annotation>();
			_Owner = owner;
		}
	}
}
