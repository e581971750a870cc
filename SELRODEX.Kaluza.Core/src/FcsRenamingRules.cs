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

	/// <summary>
	/// The renaming rules for FCS parameter names, tried in order; the first rule whose pattern
	/// matches a name gives its new name, detector, signal and source. Name and detector may
	/// refer to the groups of the pattern ($1). Scatter, fluorescence, time and ratio parameters
	/// keep their name and get their source; a signal suffix (-A, -H, -W) gives the signal, and
	/// the name without it is the detector, FSC and SSC signals being on the scatter detectors FS
	/// and SS. A name no rule matches stays as the file gives it.
	/// </summary>
	public static class FcsRenamingRules {

		private static readonly FcsRenamingRule[] _Rules = new FcsRenamingRule[] {
			new FcsRenamingRule(@"^(FS|SS)C?-A$", "$0", "$1", SignalMeasurement.Area, SourceType.Scatter),
			new FcsRenamingRule(@"^(FS|SS)C?-H$", "$0", "$1", SignalMeasurement.Height, SourceType.Scatter),
			new FcsRenamingRule(@"^(FS|SS)C?-W$", "$0", "$1", SignalMeasurement.Width, SourceType.Scatter),
			new FcsRenamingRule(@"^(FS|SS)C?( Lin| Log)?$", "$0", "$1", SignalMeasurement.Unknown, SourceType.Scatter),
			new FcsRenamingRule(@"^(FL\d+)-A$", "$0", "$1", SignalMeasurement.Area, SourceType.Fluorescence),
			new FcsRenamingRule(@"^(FL\d+)-H$", "$0", "$1", SignalMeasurement.Height, SourceType.Fluorescence),
			new FcsRenamingRule(@"^(FL\d+)-W$", "$0", "$1", SignalMeasurement.Width, SourceType.Fluorescence),
			new FcsRenamingRule(@"^(FL\d+)( Lin| Log)?$", "$0", "$1", SignalMeasurement.Unknown, SourceType.Fluorescence),
			new FcsRenamingRule(@"^Time( MSW| LSW)?$", "$0", "Time", SignalMeasurement.Time, SourceType.Time),
			new FcsRenamingRule(@"^Ratio$", "$0", "$0", SignalMeasurement.Unknown, SourceType.Ratio),
		};

		public static FcsRenamingMatch Match(string name) {
			foreach (var rule in _Rules) {
				var match = rule.Regex.Match(name);
				if (match.Success) {
					return new FcsRenamingMatch(match.Result(rule.Name), match.Result(rule.Detector), rule.Signal, rule.Source);
				}
			}
			return null;
		}

	}

}
