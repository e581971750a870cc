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
	/// refer to the groups of the pattern ($1). No rule table came with the program, so the
	/// list is empty and names stay as the file gives them.
	/// </summary>
	public static class FcsRenamingRules {

		private static readonly FcsRenamingRule[] _Rules = new FcsRenamingRule[0];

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
