using System;
using System.Text;

namespace SELRODEX.Kaluza.Core {

	/// <summary>
	/// Represents a parameter (or a channel in FACSDIva). Note that a FCS
	/// 2.0 file may have multiple data sets which could each have parameters
	/// with the same name, but <see cref="DataSet"/> and <see cref="Position"/>
	/// are guaranteed to be unique.
	/// </summary>
	public sealed class FcsParameterData {

		private int? _Address;
		private string _AddressText;
		private string _AmplificationText;
		private int _Bits;
		private string _BitsText;
		private int _DataSet;
		private string _Description;
		private string _DescriptionText;
		private string _Detector;
		private string _GainText;
		private double _Gain;
		private bool _Hidden;
		private FcsParameterData _HighBits;
		private double _LogBase;
		private double _LogDecades;
		private string _Name;
		private string _NameText;
		private int _Position;
		private FcsParameterData _Promotion;
		private double _Range;
		private string _RangeText;
		private Scale _Scale;
		private SignalMeasurement _Signal;
		private SourceType _Source;
		private double _Voltage;
		private string _VoltageText;

		/// <summary>
		/// Gets the hardware address of the parameter, if available.
		/// </summary>
		public int? Address {
			get {
				return _Address;
			}
			internal set {
				_Address = value;
			}
		}

		/// <summary>
		/// Gets the text of the built-in hardware address keyword (<c>PADDRESS</c>), if available.
		/// </summary>
		public string AddressText {
			get {
				return _AddressText;
			}
			set {
				// Integer text is reformatted; unparsable text is kept as given and Address
				// becomes null.
				_AddressText = NormalizeInt(value);
				int text2Int;
				if (!Invariant.TryParse(_AddressText, out text2Int)) {
					_Address = null;
				} else {
					_Address = new int?(text2Int);
				}
			}
		}

		/// <summary>
		/// Gets the text of the standard amplification parameter keyword (<c>$PnE</c>).
		/// </summary>
		public string AmplificationText {
			get {
				return _AmplificationText;
			}
			set {
				// Expects "decades,base". For example, "4,10" gives 4 decades and a logarithmic
				// scale, while "0,0" gives a linear scale. Any other shape resets the scale to
				// Unknown and both values to 0.
				_AmplificationText = NormalizeAmplification(value);
				_LogBase = 0;
				_LogDecades = 0;
				_Scale = Scale.Unknown;
				if (!string.IsNullOrEmpty(_AmplificationText)) {
					var split = _AmplificationText.Split(',');
					if (split.Length == 2) {
						double decades;
						if (Invariant.TryParse(split[0], out decades)) {
							_LogDecades = decades;
							_Scale = (_LogDecades == 0) ? Scale.Linear : Scale.Logarithmic;
						}
						double @base;
						if (Invariant.TryParse(split[1], out @base)) {
							_LogBase = @base;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the number of bits used for a parameter value.
		/// </summary>
		public int Bits {
			get {
				return _Bits;
			}
		}

		/// <summary>
		/// Gets the text of the standard bits per parameter keyword (<c>$PnB</c>).
		/// </summary>
		public string BitsText {
			get {
				return _BitsText;
			}
			set {
				_BitsText = NormalizeInt(value);
				// An unparsable bit count yields 0, which PromoteParameter treats as below 20.
				if (!Invariant.TryParse(_BitsText, out _Bits)) {
					_Bits = 0;
				}
			}
		}

		/// <summary>
		/// Gets the zero-based data set index of the parameter
		/// (<see cref="FcsReader.DataSetIndex"/> to associate).
		/// </summary>
		public int DataSet {
			get {
				return _DataSet;
			}
		}

		/// <summary>
		/// Gets the normalized description of the parameter.
		/// </summary>
		public string Description {
			get {
				return _Description;
			}
			set {
				_Description = NormalizeString(value);
			}
		}

		/// <summary>
		/// Gets the text of the standard long name keyword (<c>$PnS</c>).
		/// </summary>
		public string DescriptionText {
			get {
				return _DescriptionText;
			}
			set {
				_DescriptionText = NormalizeString(value);
			}
		}

		/// <summary>
		/// Gets the name of the detector associated with the parameter.
		/// </summary>
		public string Detector {
			get {
				return _Detector;
			}
			set {
				_Detector = NormalizeString(value);
			}
		}

		/// <summary>
		/// Gets the converted gain of the parameter.
		/// </summary>
		public double Gain {
			get {
				return _Gain;
			}
			set {
				_Gain = value;
			}
		}

		/// <summary>
		/// Gets the text of the legacy gain keyword (<c>$PnG</c>).
		/// </summary>
		public string GainText {
			get {
				return _GainText;
			}
			set {
				// An unparsable or missing gain defaults to 1, not 0.
				_GainText = NormalizeDouble(value);
				if (!Invariant.TryParse(_GainText, out _Gain)) {
					_Gain = 1;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the parameter is hidden, and is therefore
		/// usually not useful in the application user interface.
		/// </summary>
		public bool Hidden {
			get {
				return _Hidden;
			}
			set {
				_Hidden = value;
			}
		}

		/// <summary>
		/// Gets the parameter containing the actual high bits in a logically partitioned parameter pair.
		/// </summary>
		public FcsParameterData HighBits {
			get {
				return _HighBits;
			}
			set {
				_HighBits = value;
			}
		}

		/// <summary>
		/// Gets the exponential logarithmic base for log-scaled parameters.
		/// </summary>
		public double LogBase {
			get {
				return _LogBase;
			}
		}

		/// <summary>
		/// Gets the decades of a logarithmic signal for log-scaled parameters.
		/// </summary>
		public double LogDecades {
			get {
				return _LogDecades;
			}
			set {
				// Setting decades also fixes the scale: 0 means linear, anything else logarithmic.
				_LogDecades = value;
				_Scale = (value == 0) ? Scale.Linear : Scale.Logarithmic;
			}
		}

		/// <summary>
		/// Gets the normalized long name of the parameter.
		/// </summary>
		public string Name {
			get {
				return _Name;
			}
			set {
				_Name = NormalizeString(value);
			}
		}

		/// <summary>
		/// Gets the text of the standard short name keyword (<c>$PnN</c>).
		/// </summary>
		public string NameText {
			get {
				return _NameText;
			}
			set {
				_NameText = NormalizeString(value);
			}
		}

		/// <summary>
		/// Gets the zero-based parameter index of the parameter in the list of parameters.
		/// </summary>
		public int Position {
			get {
				return _Position;
			}
		}

		/// <summary>
		/// Gets the parameter that was "promoted" from a corresponding combined parameter in a secondary dataset,
		/// or <see langword="null"/> if this parameter is a combined parameter.
		/// </summary>
		public FcsParameterData Promotion {
			get {
				return _Promotion;
			}
			set {
				_Promotion = value;
			}
		}

		/// <summary>
		/// Gets the converted range of the parameter.
		/// </summary>
		public double Range {
			get {
				return _Range;
			}
			set {
				_Range = value;
			}
		}

		/// <summary>
		/// Gets the text of the standard range keyword (<c>$PnR</c>).
		/// </summary>
		public string RangeText {
			get {
				return _RangeText;
			}
			set {
				_RangeText = NormalizeDouble(value);
				// An unparsable range yields 0, and a merged time channel then multiplies to 0.
				if (!Invariant.TryParse(_RangeText, out _Range)) {
					_Range = 0;
				}
			}
		}

		/// <summary>
		/// Gets the scale of the parameter.
		/// </summary>
		public Scale Scale {
			get {
				return _Scale;
			}
		}

		/// <summary>
		/// Gets the signal measurement kind of the parameter.
		/// </summary>
		public SignalMeasurement Signal {
			get {
				return _Signal;
			}
			set {
				_Signal = value;
			}
		}

		/// <summary>
		/// Gets the source of the parameter.
		/// </summary>
		public SourceType Source {
			get {
				return _Source;
			}
			set {
				_Source = value;
			}
		}

		/// <summary>
		/// Gets the converted voltage of the parameter.
		/// </summary>
		public double Voltage {
			get {
				return _Voltage;
			}
			set {
				_Voltage = value;
			}
		}

		/// <summary>
		/// Gets the text of the legacy voltage keyword (<c>$PnV</c>).
		/// </summary>
		public string VoltageText {
			get {
				return _VoltageText;
			}
			set {
				_VoltageText = NormalizeDouble(value);
				// An unparsable voltage yields 0.
				if (!Invariant.TryParse(_VoltageText, out _Voltage)) {
					_Voltage = 0;
				}
			}
		}

		/// <summary>
		/// Executes renaming rules on the parameter.
		/// </summary>
		/// <param name="hw">The hardware traits of the acquisition platform.</param>
		/// <param name="initialize">
		/// <see langword="true"/> to reset parameter values to the values in the hardware traits;
		/// otherwise, <see langword="false"/>.
		/// </param>
		/// <remarks>
		/// <para>This method executes the renaming rules, generating names and updating fields for operation.</para>
		/// <para>Setting <paramref name="initialize"/> to <see langword="true"/> resets the operational values for
		/// <see cref="Detector"/>, <see cref="Range"/>, <see cref="Scale"/>, <see cref="Signal"/>, and
		/// <see cref="Source"/> to the values provided by the hardware traits for the parameter,
		/// or the last obtained value if no value is available in the traits.</para>
		/// </remarks>
		public void ExecuteRules(IHardwareTraits hw, bool initialize) {
			// Runs only once per parameter: a name already set, for example by promotion, is kept.
			// Otherwise the name comes from $PnN, then $PnS, then "P", and a renaming rule may
			// then replace name, detector, signal and source.
			if (string.IsNullOrEmpty(_Name)) {
				if (!string.IsNullOrEmpty(_NameText)) {
					_NameText = NormalizeString(_NameText);
					_Name = _NameText;
				} else {
					_NameText = NormalizeString(_DescriptionText);
					if (string.IsNullOrEmpty(_NameText)) {
						_NameText = "P";
					}
					_Name = _NameText;
				}
				var match = FcsRenamingRules.Match(_NameText);
				if (match != null) {
					_Name = match.Name;
					_Detector = match.Detector;
					_Signal = match.Signal;
					_Source = match.Source;
				}
			}
			// A traits detector name wins over the rule's detector, even when initialize is false.
			var detector = hw.DetectorName(_Address, _DataSet, _Position);
			if (detector != null) {
				_Detector = detector;
			}
			if (string.IsNullOrEmpty(_Name)) {
				_Name = NormalizeString(_Detector);
			}
			if (string.IsNullOrEmpty(_Name)) {
				_Name = "P";
			}
			_Description = _DescriptionText;
			if (string.IsNullOrEmpty(_Description)) {
				_Description = _Name;
			}
			if (string.IsNullOrEmpty(_Detector)) {
				_Detector = _Name;
			}
			// When short and long names are equal, the description follows the generated name
			// rather than the raw text.
			if (_NameText == _DescriptionText) {
				_Description = _Name;
			}
			// The traits values replace the keyword values only where the traits return one.
			if (initialize) {
				var name = hw.DetectorName(_Address, _DataSet, _Position);
				if (name != null) {
					_Detector = name;
				}
				var range = hw.Range(_Address);
				if (range != null) {
					_Range = range.Value;
				}
				var scale = hw.Scale(_Address);
				if (scale != null) {
					_Scale = scale.Value;
				}
				var signal = hw.Signal(_Address);
				if (signal != null) {
					_Signal = signal.Value;
				}
				var source = hw.Source(_Address);
				if (source != null) {
					_Source = source.Value;
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FcsParameterData"/> class.
		/// </summary>
		/// <param name="index">The zero-based data set index of the parameter.</param>
		/// <param name="position">The zero-based index of the parameter in the list of parameters.</param>
		public FcsParameterData(int index, int position) {
			_DataSet = index;
			_Position = position;
			_Scale = Scale.Unknown;
			_Signal = SignalMeasurement.Unknown;
			_Source = SourceType.Unknown;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="FcsParameterData"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents the current <see cref="FcsParameterData"/>.
		/// </returns>
		public override string ToString() {
			var b = new StringBuilder();
			b.Append(_NameText ?? "(null)");
			b.Append(", ");
			b.Append("DataSet = ");
			b.Append(_DataSet);
			b.Append(", ");
			b.Append("Position = ");
			b.Append(_Position);
			return b.ToString();
		}

		private static string NormalizeAmplification(string text) {
			if (text == null) {
				return text;
			}
			var value = text.Split(',');
			if (value.Length != 2) {
				return text;
			}
			double decades;
			if (!Invariant.TryParse(value[0], out decades)) {
				return text;
			}
			double @base;
			if (!Invariant.TryParse(value[1], out @base)) {
				return text;
			}
			// The round-trip format keeps equal values with the same text, whatever the source
			// formatting.
			return Invariant.Format("{0:R},{1:R}", decades, @base);
		}

		private static string NormalizeDouble(string text) {
			double value;
			if (!Invariant.TryParse(text, out value)) {
				return text;
			}
			return Invariant.ToString(value);
		}

		private static string NormalizeInt(string text) {
			int value;
			if (!Invariant.TryParse(text, out value)) {
				return text;
			}
			return Invariant.ToString(value);
		}

		/// <summary>
		/// Null stays null; otherwise only surrounding whitespace is removed.
		/// </summary>
		private static string NormalizeString(string text) {
			if (text == null) {
				return text;
			}
			return text.Trim();
		}
	}

}
