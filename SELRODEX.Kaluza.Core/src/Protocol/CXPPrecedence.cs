/*
 * Holds one precedence entry from a protocol. Setting ColorText, NameText or PointerText stores
 * the raw string and at once re-derives Color, Name or Pointer. Color and Pointer are integers
 * parsed with Invariant.TryParse and become null when parsing fails. Name is the trimmed text and
 * reads as "" until set.
 */
using System;
using System.Linq;
using System.Text;

namespace SELRODEX.Kaluza.Core.Protocol {
    public class CXPPrecedence : IPrecedence {

        #region [ Fields ]

        private int? _Color;
        private string _ColorText;
        private string _Name;
        private string _NameText;
        private int? _Pointer;
        private string _PointerText;
        
        #endregion

        #region [ Properties ]

        public int? Color { get { return _Color; } }

        public string ColorText {
            get { return _ColorText; }
            set {
                _ColorText = value;
                UpdateColor();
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

        public int? Pointer { get { return _Pointer; } }

        public string PointerText {
            get { return _PointerText; }
            set {
                _PointerText = value;
                UpdatePointer();
            }
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Returns the trimmed name, or "empty" when no name was set or the name trims to nothing.
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(_Name)) {
                sb.AppendFormat("{0}", _Name);
            }
            if (sb.Length <= 0) {
                sb.Append("empty");
            }
            return sb.ToString();
        }

        #region [ Support Methods ]

        private void UpdateColor() {
            _Color = null;
            int value;
            if (Invariant.TryParse(_ColorText ?? "", out value)) {
                _Color = value;
            }
        }

        private void UpdateName() {
            _Name = null;
            if (_NameText != null) {
                _Name = _NameText.Trim();
            }
        }

        /// <summary>
        /// Resets to null first, so unparsable text clears an earlier pointer instead of keeping
        /// it.
        /// </summary>
        private void UpdatePointer() {
            _Pointer = null;
            int value;
            if (Invariant.TryParse(_PointerText ?? "", out value)) {
                _Pointer = value;
            }
        }

        #endregion

        #endregion
    }
}
