/*
 * Keeps the ordered line annotations of a sheet item that defines lines, capped at a count read
 * from settings. Add, Clear, Remove and RemoveAt run through Constrained, which casts the owner to
 * SheetItem and applies the change to the Lines of the item SheetItem.Constrained supplies;
 * LineItem routes its own edits along the same path. IndexOf and FindInstance match by reference,
 * while Equals and Remove rely on LineItem value equality.
 */
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
	public class LineItemList : System.Collections.Generic.IEnumerable<LineItem>, System.Collections.IEnumerable, IReadOnlyCollectionSource<LineItem>, System.IEquatable<LineItemList>
	{
		public int Count
		{
			get { return this._List.Count; }
		}

		public LineItem this[int index]
		{
			get
			{
				return this._List[index];
			}
		}

		public static int MaximumCount
		{
			get
			{
				return _MaximumCount;
			}
		}

		public IDefinesLines Owner
		{
			get
			{
				return _Owner;
			}
		}

		/// <summary>
		/// Throws KaluzaException carrying the CanAddLine message when the list is full; otherwise
		/// adds an item owned by the list passed to Constrained and returns the last entry of this
		/// list.
		/// </summary>
		public SELRODEX.Kaluza.Model.LineItem Add(LineItemType lineStyle = LineItemType.BasicLine)
		{
			var reason = CanAddLine();
			if (reason != null)
			{
				throw new SELRODEX.Kaluza.Core.KaluzaException(reason);
			}

			Constrained(a =>
			{
				a._List.Add(new LineItem(a, lineStyle));
			});
			return this._List[this._List.Count - 1];
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<SELRODEX.Kaluza.Model.LineItem> AsReadOnly()
		{
			return this._List.AsReadOnly();
		}

		/// <summary>
		/// Returns null while another line fits, or the too-many-lines message once Count reaches
		/// MaximumCount.
		/// </summary>
		public Kaluza.Core.KaluzaMessage CanAddLine()
		{
			if (this._List.Count >= _MaximumCount)
			{
				return ModelMessages.TooManyLines();
			}
			return null;
		}

		public void CopyTo(LineItemList other)
		{
			if (other == null)
			{
				throw new System.ArgumentNullException("other");
			}
			// other is emptied first; each item is then recreated there with its LineType and has
			// its remaining values copied, which keeps the order.
			other.Clear();
			foreach (var item in this._List)
			{
				item.CopyTo(other.Add(item.LineType));
			}
		}

		public void Clear()
		{
			Constrained(a =>
			{
				a._List.Clear();
			});
		}

		public bool Contains(SELRODEX.Kaluza.Model.LineItem item)
		{
			return this.IndexOf(item) >= 0;
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as LineItemList);
		}

		public bool Equals(LineItemList other)
		{
			if (other == null)
			{
				return false;
			}
			// The comparison is order-sensitive and uses LineItem.Equals; the XOR hash ignores
			// order, which still agrees with Equals because equal sequences give equal hashes.
			return System.Linq.Enumerable.SequenceEqual(this._List, other);
		}

		public System.Collections.Generic.IEnumerator<LineItem> GetEnumerator()
		{
			return this._List.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public override int GetHashCode()
		{
			return this._List.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode());
		}

		public int IndexOf(LineItem item)
		{
			var list = this._List;
			// Uses ==, so Contains reports only this very instance, not a value-equal copy.
			return list.FirstIndex(a => a == item);
		}

		public bool Remove(SELRODEX.Kaluza.Model.LineItem item)
		{
			var count = this._List.Count;
			Constrained(a =>
			{
				// List.Remove uses LineItem.Equals, so the first value-equal item is removed; the
				// result is whether this list's count dropped.
				a._List.Remove(item);
			});
			return this._List.Count < count;
		}

		public void RemoveAt(int index)
		{
			Constrained(a =>
			{
				a._List.RemoveAt(index);
			});
		}

		public override string ToString()
		{
			var builder = new System.Text.StringBuilder();
			builder.Append("Count = ");
			builder.Append(this._List.Count);
			return builder.ToString();
		}

		internal LineItemList(IDefinesLines owner)
		{
			this._List = new System.Collections.Generic.List<SELRODEX.Kaluza.Model.LineItem>();
			this._Owner = owner;
		}

		internal void Constrained(System.Action<LineItemList> action)
		{
			// Throws InvalidCastException if the owner is not a SheetItem.
			var owner = (SheetItem)this._Owner;
			SheetItem.Constrained(owner, a =>
			{
				action(((IDefinesLines)a).Lines);
			});
		}

		internal int FindInstance(LineItem LineSheetItem)
		{
			return this._List.FindIndex(a => a == LineSheetItem);
		}

		/// <summary>
		/// Read once from application settings when the type is first used.
		/// </summary>
		private static readonly int _MaximumCount = Properties.Settings.Default.MaximumAnnotationsPerPlot;
		private System.Collections.Generic.List<SELRODEX.Kaluza.Model.LineItem> _List;
		private IDefinesLines _Owner;
	}
}
