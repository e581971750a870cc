/*
 * Holds one gate read from a protocol. Callers assign raw text through the ...Text setters, and
 * each setter at once re-derives its parsed value, so the parsed properties always follow the last
 * text assigned. Name, Logic and Formula are trimmed copies of their text and read as "" until
 * text is set. Color is an integer parsed with Invariant.TryParse, or null. The four pairs are
 * independent, so the order of assignment does not matter.
 */
using System;
using System.Linq;
using System.Text;

namespace SELRODEX.Kaluza.Core.Protocol {
    public class CXPGate : IGate {

        #region [ Fields ]

        private int? _Color;
        private string _ColorText;
        private string _Logic;
        private string _LogicText;
        private string _Formula;
        private string _FormulaText;
        private string _Name;
        private string _NameText;

        #endregion

        #region [ Properties ]

        /// <summary>
        /// Null until ColorText is set to text that parses as an integer.
        /// </summary>
        public int? Color { get { return _Color; } }

        public string ColorText {
            get { return _ColorText; }
            set {
                _ColorText = value;
                UpdateColor();
            }
        }

        public string Formula {
            get { return _Formula ?? ""; }
        }

        public string FormulaText {
            get { return _FormulaText; }
            set {
                _FormulaText = value;
                UpdateFormula();
            }
        }

        public string Logic {
            get { return _Logic ?? ""; }
        }

        public string LogicText {
            get { return _LogicText; }
            set {
                _LogicText = value;
                UpdateLogic();
            }
        }

        public string Name {
            get { return _Name ?? ""; }
        }

        public string NameText {
            get { return _NameText; }
            set {
                _NameText = value;
                UpdateName();
            }
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Joins the trimmed name and logic with ": " when both are present, e.g. Name "G1" and
        /// Logic "A" give "G1: A". Either one alone is returned bare, and with neither the result
        /// is "empty".
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(_Name)) {
                sb.AppendFormat("{0}", _Name);
            }
            if (!String.IsNullOrEmpty(_Logic)) {
                if (sb.Length > 0) {
                    sb.Append(": ");
                }
                sb.Append(_Logic);
            }
            if (sb.Length <= 0) {
                sb.Append("empty");
            }
            return sb.ToString();
        }

        #region [ Support Methods ]

        /// <summary>
        /// Resets to null first, so text that fails to parse clears an earlier color instead of
        /// keeping it.
        /// </summary>
        private void UpdateColor() {
            _Color = null;
            int value;
            if (Invariant.TryParse(_ColorText ?? "", out value)) {
                _Color = value;
            }
        }

        private void UpdateFormula() {
            _Formula = null;
            if (_FormulaText != null) {
                _Formula = _FormulaText.Trim();
            }
        }

        private void UpdateLogic() {
            _Logic = null;
            if (_LogicText != null) {
                _Logic = _LogicText.Trim();
            }
        }

        private void UpdateName() {
            _Name = null;
            if (_NameText != null) {
                _Name = _NameText.Trim();
            }
        }

        #endregion

        #endregion
    }
}
