namespace SELRODEX.Kaluza.Core
{
	/// <summary>
	/// A single compensation value between two parameters.
	/// </summary>
	public class FcsCompensationTriple
	{
		/// <summary>
		/// The three values are set once by the constructor and exposed read-only, so a triple
		/// never changes after it is built.
		/// </summary>
		int _From;
		int _To;
		double _Value;

		/// <summary>
		/// Gets the source parameter index.
		/// </summary>
		public int From
		{
			get
			{
				return _From;
			}
		}

		/// <summary>
		/// Gets the target parameter index.
		/// </summary>
		public int To
		{
			get
			{
				return _To;
			}
		}

		/// <summary>
		/// Gets the compensation value.
		/// </summary>
		public double Value
		{
			get
			{
				return _Value;
			}
		}

		/// <summary>
		/// Initializes a new compensation triple.
		/// </summary>
		/// <param name="from">Source parameter index.</param>
		/// <param name="to">Target parameter index.</param>
		/// <param name="value">Compensation value.</param>
		public FcsCompensationTriple( int from, int to, double value )
		{
			// No range check is made here; the indices come as parsed from a $DFC key and may be
			// any int.
			_From = from;
			_To = to;
			_Value = value;
		}
	}
}
