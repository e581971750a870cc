using System;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// Stores key and value. Used to contain results from interpreting the cell contents of the InformationSheetItem
	/// </summary>
	public sealed class InformationSheetItemRowResult : IEquatable<InformationSheetItemRowResult>
	{
		public string Key
		{
			get { return _key; }
			set { _key = value; }
		}

		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public InformationSheetItemRowResult(string key, string val)
		{
			_key = key;
			_value = val;
		}

		/// <summary>
		/// Not null-safe: a null other, or a null key or value set through the properties, throws
		/// NullReferenceException.
		/// </summary>
		public bool Equals(InformationSheetItemRowResult other)
		{
			if (!_key.Equals(other._key))
				return false;
			if (!_value.Equals(other._value))
				return false;

			return true;
		}

		#region Private

		/// <summary>
		/// Starts empty so a row result made without a key still compares without a null check.
		/// </summary>
		private string _key = String.Empty;
		private string _value = String.Empty;

		#endregion Private
	}
}
