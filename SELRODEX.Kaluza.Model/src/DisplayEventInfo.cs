/*
 * Holds one event type with its count and percentage as a serializable value whose equality
 * compares all three fields.
 */
using System;

namespace SELRODEX.Kaluza.Model {
    [Serializable]
    public class DisplayEventInfo {
        #region members
        private DisplayEventType _Type;
        private int _Count;
        private double _Percentage;
        #endregion

        #region construction
        public DisplayEventInfo() {
        }
        #endregion

        #region properties
        public DisplayEventType Type {
            get { return _Type; }
            set { _Type = value; }
        }

        public int Count {
            get { return _Count; }
            set { _Count = value; }
        }

        public double Percentage {
            get { return _Percentage; }
            set { _Percentage = value; }
        }
        #endregion

        #region operations
        public override bool Equals(object obj) {
            var compare = obj as DisplayEventInfo;

            // Anything that is null or not a DisplayEventInfo is unequal, and only then is the
            // typed overload called, which needs a non-null argument.
            return compare != null && Equals(compare);
        }

        public bool Equals(DisplayEventInfo other) {
            // Percentage is compared exactly, so values that differ only by rounding, such as 0.1
            // + 0.2 and 0.3, are unequal.
            return Equals(Type, other.Type) && Equals(Count, other.Count) && Equals(Percentage, other.Percentage);
        }
        #endregion
    }
}
