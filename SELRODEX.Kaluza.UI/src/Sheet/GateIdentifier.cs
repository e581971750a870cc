/*
 * Identifies a gate by its data set index and name so it can serve as a dictionary key. The hash
 * is computed once in the constructor, and equality checks that cached hash before comparing the
 * index and the name.
 */
using System;
using System.Globalization;

using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet
{
	// Used as a key in dictionary so have Hashcode and IsEqual helpers
	struct GateIdentifier : IEquatable<GateIdentifier>
	{
		readonly int _DataSetIndex;
		readonly string _GateName;
		readonly int HashCode;

		public GateIdentifier(Gate gate)
		{
			_DataSetIndex = gate.DataSetRef.Index;               

			_GateName = gate.Name;

			// The hash is taken from the text "DS index: NAME" with the name upper-cased
			// invariantly, so index 2 with "cd4" or "CD4" hashes the same string.
			HashCode = String.Format(CultureInfo.InvariantCulture, "DS {0}: {1}", gate.DataSetRef.Index, gate.Name.ToUpper(CultureInfo.InvariantCulture)).GetHashCode();
		}

		public int DataSetIndex { get { return _DataSetIndex; } }

		public string GateName { get { return _GateName; } }

		public override bool Equals(object obj)
		{
			return (obj is GateIdentifier) && Equals((GateIdentifier) obj);
		}

		public bool Equals(GateIdentifier other)
		{
			// Comparing the cached hashes first rejects most unequal keys before the name
			// comparison runs.
			return (HashCode == other.HashCode) && (DataSetIndex == other.DataSetIndex) &&
				Gate.NameComparer.Equals(GateName, other.GateName);
		}

		/// <summary>Calculate hashcode once on construction</summary>
		public override int GetHashCode()
		{
			return HashCode;
		}

		public static bool operator !=(GateIdentifier left, GateIdentifier right) { return !left.Equals(right); }

		public static bool operator ==(GateIdentifier left, GateIdentifier right) { return left.Equals(right); }

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "DS {0}: {1}", DataSetIndex, GateName);
		}
	}
}
