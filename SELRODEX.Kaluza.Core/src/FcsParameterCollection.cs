using System;
using SELRODEX.Kaluza.Core.Protocol;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SELRODEX.Kaluza.Core {

	/// <summary>
	/// A read-only collection of parameters/channels/detectors in an FCS file.
	/// </summary>
	public sealed class FcsParameterCollection : IEnumerable<FcsParameterData> {

		private string _Denominator;
		/// <summary>
		/// Created once per load from the detected platform; GenerateNames, LoadRatio and
		/// PromoteParameter all read it, so it must be set before any of them runs.
		/// </summary>
		private IHardwareTraits _HardwareTraits;
		private string _Numerator;
		private FcsParameterData[] _Parameters;
		/// <summary>
		/// Holds one array per data set loaded from a file, with index 0 as the first data set. It
		/// stays empty for ProtocolReader input because Add does not touch it, so the data-set
		/// branches in promotion and hiding are skipped for that input.
		/// </summary>
		private List<FcsParameterData[]> _ParametersByDataSet;

		/// <summary>
		/// Gets the number of parameters in the collection.
		/// </summary>
		public int Count {
			get {
				return _Parameters.Length;
			}
		}

		/// <summary>
		/// Gets the denominator of the ratio parameter, or null if there is none.
		/// </summary>
		public string Denominator {
			get {
				return _Denominator;
			}
		}

		/// <summary>
		/// Gets the numerator of the ratio parameter, or null if there is none.
		/// </summary>
		public string Numerator {
			get {
				return _Numerator;
			}
		}

		/// <summary>
		/// Gets the <see cref="FcsParameterData"/> at the specified index.
		/// </summary>
		/// <param name="index">The parameter index.</param>
		/// <returns>The parameter data.</returns>
		public FcsParameterData this[int index] {
			get {
				return _Parameters[index];
			}
		}

		/// <summary>
		/// Appends a data-set-0 parameter whose Position is the given index, copying the array each
		/// time. A null description falls back to the name.
		/// </summary>
		public FcsParameterData Add(int index, string name, string description) {
			if (description == null) {
				description = name;
			}
			var parameter = new FcsParameterData(0, index);
			parameter.NameText = name;
			parameter.DescriptionText = description;
			var parameters = _Parameters.ToList();
			parameters.Add(parameter);
			_Parameters = parameters.ToArray();
			return parameter;
		}

		/// <summary>
		/// Wraps the current array; a later Add replaces _Parameters, so a wrapper taken earlier
		/// does not see the new parameter.
		/// </summary>
		public ReadOnlyCollection<FcsParameterData> AsReadOnly() {
			return Array.AsReadOnly(_Parameters);
		}

		public FcsParameterCollection(string path) {
			_Parameters = new FcsParameterData[0];
			_ParametersByDataSet = new List<FcsParameterData[]>();
			LoadKeywords(path);
			// Passes false so range, scale, signal and source parsed from the keywords are kept;
			// the ProtocolReader constructor passes true so the hardware traits override them.
			GenerateNames(false);
			// Promotion matches on the Name, Detector, Scale and Signal that GenerateNames has
			// just filled in.
			PromoteParameters();
			HideParameters();
			// must come after hiding parameters to make names
			// unique only for the visible ones
			MakeNamesUnique();
		}

		public FcsParameterCollection(ProtocolReader reader) {
			_Parameters = new FcsParameterData[0];
			_ParametersByDataSet = new List<FcsParameterData[]>();
			LoadKeywords(reader);
			GenerateNames(true);
			PromoteParameters();
			HideParameters();
			// must come after hiding parameters to make names
			// unique only for the visible ones
			MakeNamesUnique();
		}

		/// <summary>
		/// Gets an enumerator for the collection.
		/// </summary>
		/// <returns>A collection enumerator.</returns>
		public IEnumerator<FcsParameterData> GetEnumerator() {
			// Enumerates a snapshot list of the array as it is when enumeration starts.
			return _Parameters.ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		private void GenerateNames(bool initialize) {
			foreach (var p in _Parameters) {
				p.ExecuteRules(_HardwareTraits, initialize);
			}
		}

		private void HideParameters() {
			// With two or more data sets, every data-set-0 parameter is hidden. A non-time
			// data-set-1 parameter stays visible only if some data-set-0 parameter was promoted to
			// it. Afterwards, any parameter that has a Promotion is hidden, whatever its data set.
			if (_ParametersByDataSet.Count > 1) {
				foreach (var parameter in _ParametersByDataSet[0]) {
					parameter.Hidden = true;
				}
				foreach (var parameter in _ParametersByDataSet[1].Where(p => p.Source != SourceType.Time)) {
					var data = _ParametersByDataSet[0];
					if (data.All(p => p.Promotion != parameter)) {
						parameter.Hidden = true;
					}
				}
			}
			foreach (var p in _Parameters.Where(p => p.Promotion != null)) {
				p.Hidden = true;
			}
		}

		private static void HideParameterByName(FcsParameterData[] data, string name) {
			// Only the first parameter with a matching description is hidden; a negative index
			// leaves everything unchanged.
			var index = data.FirstIndex(p0 => p0.DescriptionText == name);
			if (index >= 0) {
				data[index].Hidden = true;
			}
		}

		private void LoadParameters(ProtocolReader reader) {
			// Entry 0 of reader.Parameters is skipped, and each parameter keeps its reader index i
			// as its Position, so positions here start at 1. Each optional value is copied only
			// when the reader has it.
			for (int i = 1; i < reader.Parameters.Count; i++) {
				var readerParameter = reader.Parameters[i];
				var parameter = Add(i, readerParameter.Name, readerParameter.Description);
				if (readerParameter.Address != null) {
					parameter.Address = readerParameter.Address.Value;
				}
				if (readerParameter.Decades != null) {
					parameter.LogDecades = readerParameter.Decades.Value;
				}
				if (readerParameter.Gain != null) {
					parameter.Gain = readerParameter.Gain.Value;
				}
				if (readerParameter.Range != null) {
					parameter.Range = readerParameter.Range.Value;
				}
				if (readerParameter.Voltage != null) {
					parameter.Voltage = readerParameter.Voltage.Value;
				}
			}
		}

		private void LoadKeywords(ProtocolReader reader) {
			var platform = reader.TargetHardware;
			_HardwareTraits = HardwareTraits.Create(platform);
			LoadParameters(reader);
		}

		/// <summary>
		/// Detects the platform in stages. CRS Prototype is checked from $CYT on the first data
		/// set, but only when a second data set and the protocol offset keyword exist. FC500 and
		/// Gallios are checked after moving to the second data set. XL and Summit are checked last,
		/// on whichever data set the reader is on by then.
		/// </summary>
		private void LoadKeywords(string path) {
			var platform = HardwarePlatform.Unknown;
			using (var reader = new FcsReader(path)) {
				LoadParameters(0, reader);
				string numerator = null;
				// The ratio keywords are read before MoveNextDataSet is called; a missing keyword
				// leaves null, which LoadRatio rejects.
				if (!reader.TryGetKeywordValue("@RATIONUMERATORMUX", out numerator)) {
					numerator = null;
				}
				string denominator = null;
				if (!reader.TryGetKeywordValue("@RATIODENOMINATORMUX", out denominator)) {
					denominator = null;
				}
				if (reader.HasNextDataSet && reader.ContainsKeyword("@Acquisition Protocol Offset")) {
					string cytometer;
					if (reader.TryGetKeywordValue("$CYT", out cytometer) && (cytometer == "CRS PROTOTYPE")) {
						platform = HardwarePlatform.CRSPrototype;
					}
					reader.MoveNextDataSet();
					LoadParameters(1, reader);
					if (platform == HardwarePlatform.Unknown) {
						// FC500 needs both the TESTFILE keyword and exactly 8 parameters in the
						// second data set; otherwise @TESTFILE alone selects Gallios.
						if (reader.ContainsKeyword("TESTFILE") && (reader.ParameterCount == 8)) {
							platform = HardwarePlatform.FC500;
						} else if (reader.ContainsKeyword("@TESTFILE")) {
							platform = HardwarePlatform.Gallios;
						}
					}
				}
				if (platform == HardwarePlatform.Unknown) {
					if (reader.ContainsKeyword("XLVER")) {
						platform = HardwarePlatform.XL;
					} else {
						string listmode;
						if (reader.TryGetKeywordValue("$SYS", out listmode) && Invariant.StartsWith(listmode, "Summit ", true)) {
							platform = HardwarePlatform.Summit;
						}
					}
				}
				// LoadRatio resolves detector names through the traits, so it must come after this
				// line.
				_HardwareTraits = HardwareTraits.Create(platform);
				LoadRatio(numerator, denominator);
			}
		}

		private void LoadParameters(int index, FcsReader reader) {
			// load parameters
			var count = reader.ParameterCount;
			var parameters = new List<FcsParameterData>();
			for (int i = 0; i < count; i++) {
				parameters.Add(new FcsParameterData(index, i));
			}
			// load keywords
			foreach (var pair in reader.Keywords) {
				int i = -1;
				string text = null;
				if (ParseParameterKeyword(pair.Key, out i, out text)) if ((i >= 0) && (i < count)) {
					var parameter = parameters[i];
					switch (text) {
						case "@PADDRESS": parameter.AddressText = pair.Value; break;
						case "@PGAIN": parameter.GainText = pair.Value; break;
						case "$PE": parameter.AmplificationText = pair.Value; break;
						case "$PB": parameter.BitsText = pair.Value; break;
						case "$PS": parameter.DescriptionText = pair.Value; break;
						case "$PG": parameter.GainText = pair.Value; break;
						case "PGAIN": parameter.GainText = pair.Value; break;
						case "$PN": parameter.NameText = pair.Value; break;
						case "$PR": parameter.RangeText = pair.Value; break;
						case "$PV": parameter.VoltageText = pair.Value; break;
					}
				}
			}
			// Time MSW/LSW fixup.
			MergeParametersByName(parameters.ToArray(), "Time", "Time MSW", "Time LSW");
			// ToArray copies only the references, so setting Hidden on the copy changes the
			// parameters held in the list; MergeParametersByName relies on the same fact.
			HideParameterByName(parameters.ToArray(), "Event Count");
			HideParameterByName(parameters.ToArray(), "Computed Time");
			// Takes the list itself rather than a copy because it may append a parameter to it.
			SplitParameterByName(parameters, "Sort Classifier",
				Constants.XSortIndex, Constants.YSortIndex);
			// set parameters
			_Parameters = _Parameters.Union(parameters).ToArray();
			_ParametersByDataSet.Add(parameters.ToArray());
		}

		private void SplitParameterByName(List<FcsParameterData> data,
			string indexSortingName, string indexSortingXName, string indexSortingYName) {
			// Renames the "Sort Classifier" parameter to the X name and appends a Y parameter
			// copied from its keyword text. Both end up with the same DataSet and Position.
			var index = data.FirstIndex(predicate => predicate.DescriptionText == indexSortingName);
			if (index < 0) {
				return;
			}
			var xParameter = data[index];
			var yParameter = new FcsParameterData(xParameter.DataSet, xParameter.Position);
			yParameter.AddressText = xParameter.AddressText;
			yParameter.GainText = xParameter.GainText;
			yParameter.AmplificationText = xParameter.AmplificationText;
			yParameter.BitsText = xParameter.BitsText;
			yParameter.DescriptionText = indexSortingYName;
			yParameter.GainText = xParameter.GainText;
			yParameter.NameText = indexSortingYName;
			yParameter.RangeText = xParameter.RangeText;
			yParameter.VoltageText = xParameter.VoltageText;
			xParameter.DescriptionText = indexSortingXName;
			xParameter.NameText = indexSortingXName;
			data.Add(yParameter);
		}

		/// <summary>
		/// Both keywords must parse as integers and both must map to detector names; otherwise
		/// neither field is set, so Numerator and Denominator are either both null or both set. A
		/// null keyword fails int.TryParse.
		/// </summary>
		private void LoadRatio(string numerator, string denominator) {
			var numeratorIndex = 0;
			if (!int.TryParse(numerator, out numeratorIndex)) {
				return;
			}
			var denominatorIndex = 0;
			if (!int.TryParse(denominator, out denominatorIndex)) {
				return;
			}
			var numeratorName = _HardwareTraits.DetectorName(numeratorIndex);
			if (numeratorName == null) {
				return;
			}
			var denominatorName = _HardwareTraits.DetectorName(denominatorIndex);
			if (denominatorName == null) {
				return;
			}
			_Numerator = numeratorName;
			_Denominator = denominatorName;
		}

		private void MakeNamesUnique() {
			// Guarantee a unique name for each parameter.
			var dict = new Dictionary<string, int>();
			// Visible parameters come first and then go in Position order, so they keep their
			// plain names and later duplicates get suffixes. For example, three parameters named
			// FL1 become "FL1", "FL1 (2)" and "FL1 (3)". The count is kept under the original
			// name.
			foreach (var p in _Parameters.OrderBy(a => a.Hidden ? 1 : 0).ThenBy(a => a.Position)) {
				var count = 1;
				var name = p.Name;
				if (dict.ContainsKey(name)) {
					count = dict[name] + 1;
					p.Name = Invariant.Format("{0} ({1})", p.Name, count);
				}
				dict[name] = count;
			}
		}

		/// <summary>
		/// Acts only when both halves are found. The LSW half takes the merged description, links
		/// the MSW half as HighBits and gets the product of both ranges capped at 2^32; for
		/// example, 65536 × 65536 gives exactly the cap. The MSW half is hidden.
		/// </summary>
		private static void MergeParametersByName(FcsParameterData[] data, string name, string name1, string name2) {
			var mswIndex = data.FirstIndex(p => p.DescriptionText == name1);
			var lswIndex = data.FirstIndex(p => p.DescriptionText == name2);
			if ((mswIndex >= 0) && (lswIndex >= 0)) {
				data[lswIndex].DescriptionText = name;
				data[lswIndex].HighBits = data[mswIndex];
				data[lswIndex].Range = Math.Min(4.294967296E+9, data[lswIndex].Range * data[mswIndex].Range);
				data[mswIndex].Hidden = true;
			}
		}

		private static bool ParseParameterKeyword(string keyword, out int index, out string text) {
			index = 0;
			text = null;
			var i = 0;
			var k = keyword.Length;
			var sb = new System.Text.StringBuilder();
			while (i < k) {
				var c = keyword[i];
				if (char.IsDigit(c)) {
					break;
				}
				// A third non-digit character before any digit rejects the keyword; for example,
				// "$CYT" fails at 'Y'.
				if (sb.Length >= 2) {
					return false;
				}
				i++;
				sb.Append(char.ToUpper(c, System.Globalization.CultureInfo.InvariantCulture));
			}
			var name = sb.ToString();
			// keyword type must be one of '$P' or '@P' or 'P'
			if ((name != "@P") && (name != "$P") && (name != "P")) {
				return false;
			}
			while (i < k) {
				var c = keyword[i];
				if (!char.IsDigit(c)) {
					break;
				}
				i++;
				index *= 10;
				index += c - '0';
			}
			// numerical index must be greater than zero
			if (index <= 0) {
				return false;
			}
			// keyword indices are 1-based (FCS3 standard)
			index -= 1;
			while (i < k) {
				var c = keyword[i];
				if (char.IsDigit(c)) {
					break;
				}
				i++;
				sb.Append(char.ToUpper(c, System.Globalization.CultureInfo.InvariantCulture));
			}
			text = sb.ToString().TrimEnd();
			return true;
		}

		/// <summary>
		/// Finds the parameters this one replaces. With exactly two data sets, a data-set-1
		/// parameter matches data-set-0 parameters by address, else by detector, else by name when
		/// it has no detector. The first criterion that applies is used even if it matches nothing,
		/// because ToArray never returns null. Otherwise, a linear 20-bit-or-wider parameter, a log
		/// parameter under 20 bits, or on Summit a linear scatter parameter matches same-detector,
		/// same-signal parameters with the other scale.
		/// </summary>
		private void PromoteParameter(FcsParameterData parameter) {
			FcsParameterData[] data = null;
			var address = parameter.Address;
			var dataset = parameter.DataSet;
			var detector = parameter.Detector;
			var name = parameter.Name;
			var scale = parameter.Scale;
			var signal = parameter.Signal;
			var source = parameter.Source;
			// LowBits/HighBits
			if (_ParametersByDataSet.Count == 2) {
				if (dataset == 1) {
					if ((data == null) && (address != null)) {
						data = _ParametersByDataSet[0].Where(p => (p.Address != null) && GalliosAddresses.AddressComparer.Equals(p.Address.Value, address.Value)).ToArray();
					}
					if ((data == null) && (detector != null)) {
						data = _ParametersByDataSet[0].Where(p => p.Detector == detector).ToArray();
					}
					if ((data == null) && (detector == null)) {
						data = _ParametersByDataSet[0].Where(p => p.Name == name).ToArray();
					}
				}
			} else if ((data == null) && (detector != null)) {
				if ((source == SourceType.Scatter) && (_HardwareTraits.Generator == HardwarePlatform.Summit)) {
					if (scale == Scale.Linear) {
						data = _Parameters.Where(p => (p.Detector == detector) && (p.Signal == signal) && (p.Scale != Scale.Linear)).ToArray();
					}
				} else if ((scale == Scale.Linear) && (parameter.Bits >= 20)) {
					data = _Parameters.Where(p => (p.Detector == detector) && (p.Signal == signal) && (p.Scale != Scale.Linear)).ToArray();
				} else if ((scale == Scale.Logarithmic) && (parameter.Bits < 20)) {
					data = _Parameters.Where(p => (p.Detector == detector) && (p.Signal == signal) && (p.Scale != Scale.Logarithmic)).ToArray();
				}
			}
			if (data != null) {
				// Each match gets this parameter as its Promotion, and this parameter copies the
				// match's name, voltage, gain and, except on Summit, its description with " Lin"
				// or " Log" removed. With several matches, the last one's values stay.
				foreach (var p in data) {
					p.Promotion = parameter;
					parameter.Name = p.Name;
					parameter.VoltageText = p.VoltageText;
					parameter.Voltage = p.Voltage;
					parameter.GainText = p.GainText;
					parameter.Gain = p.Gain;
					if (_HardwareTraits.Generator != HardwarePlatform.Summit) {
						parameter.Description = Invariant.LopSuffix(p.Description, true, new[] { " Lin", " Log" });
					}
				}
			}
		}

		private void PromoteParameters() {
			foreach (var p in _Parameters) {
				PromoteParameter(p);
			}
		}

	}

}
