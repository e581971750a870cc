using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// An object representing a single row of an <see cref="InformationSheetItem" /> with a constant number of columns.
	/// </summary>
	public sealed class InformationSheetItemRow : System.IEquatable<InformationSheetItemRow>
	{
		#region Public

		/// <summary>
		/// The row value at the given column.
		/// </summary>
		public string this[int index]
		{
			// Index is a column number; the list length is fixed at construction, so an index
			// outside it throws rather than adding a column.
			get { return this._List[index]; }
			set { this._List[index] = value; }
		}

		#endregion Public

		#region IEquatable<InformationSheetItemRow>

		/// <summary>
		///Compares the specified <see cref="InformationSheetItemRow"/> object.
		/// </summary>
		public bool Equals(InformationSheetItemRow other)
		{
			if (other == null)
			{
				return false;
			}

			// Order matters: rows with the same values in different columns are not equal.
			return Enumerable.SequenceEqual(this._List, other._List);
		}

		/// <summary>
		///Compares the specified <see cref="object"/>.
		/// </summary>
		public override bool Equals(object obj)
		{
			return Equals(obj as InformationSheetItemRow);
		}

		/// <summary>
		/// Gets the hashcode
		/// </summary>
		public override int GetHashCode()
		{
			// XOR ignores column order, so rows that differ only by order share a hash; that is
			// allowed because Equals still tells them apart.
			return _List.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode());
		}

		#endregion IEquatable<InformationSheetItemRow>

		#region Internal

		/// <summary>
		/// Constructs an <see cref="InformationSheetItemRow" /> from the given row values.
		/// </summary>
		internal InformationSheetItemRow(params string[] values)
		{
			// The values are copied into a new list, so later changes to the caller's array do not
			// reach the row.
			this._List = new List<string>(values);
		}

		/// <summary>
		/// Constructs an <see cref="InformationSheetItemRow" /> from the values of <paramref name="other" />.
		/// </summary>
		internal InformationSheetItemRow(InformationSheetItemRow other)
		{
			// Copies the values, so editing one row never changes the other.
			this._List = new List<string>(other._List);
		}

		#endregion Internal

		#region Private

		/// <summary>
		/// The row values.
		/// </summary>
		private System.Collections.Generic.List<string> _List;

		#endregion Private
	}
}
