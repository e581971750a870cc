using System.Text.RegularExpressions;

namespace SELRODEX.Kaluza.Core {
	/// <summary>
	/// Maps a case-insensitive pattern on a raw short name to a normalized name, detector, signal
	/// and source.
	/// </summary>
	public class FcsRenamingRule {

		private string _Detector;
		private string _Name;
		private Regex _Regex;
		private SignalMeasurement _Signal;
		private SourceType _Source;

		public string Detector {
			get {
				return _Detector;
			}
		}

		public string Name {
			get {
				return _Name;
			}
		}

		public Regex Regex {
			get {
				return _Regex;
			}
		}

		public SignalMeasurement Signal {
			get {
				return _Signal;
			}
		}

		public SourceType Source {
			get {
				return _Source;
			}
		}

		public FcsRenamingRule(string pattern, string name, string detector, SignalMeasurement signal, SourceType source) {
			_Detector = detector;
			_Name = name;
			_Regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
			_Signal = signal;
			_Source = source;
		}

	}

	/// <summary>
	/// The result of a matched rule, copied into a parameter by ExecuteRules.
	/// </summary>
	public class FcsRenamingMatch {

		private string _Detector;
		private string _Name;
		private SignalMeasurement _Signal;
		private SourceType _Source;

		public string Detector {
			get {
				return _Detector;
			}
		}

		public string Name {
			get {
				return _Name;
			}
		}

		public SignalMeasurement Signal {
			get {
				return _Signal;
			}
		}

		public SourceType Source {
			get {
				return _Source;
			}
		}

		public FcsRenamingMatch(string name, string detector, SignalMeasurement signal, SourceType source) {
			_Detector = detector;
			_Name = name;
			_Signal = signal;
			_Source = source;
		}

	}

}
