using System;
using System.Text;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Encapsulates the various population statistics that the <see cref="SheetItem"/> can be configured to show and provides
    /// a mechanism for testing the values of <see cref="SheetItem"/> objects that contain these data.
    /// </summary>
    public class PopulationStatistics : IEquatable<PopulationStatistics>
    {
        /// <summary>
        /// Flag values are distinct powers of two so each selects one bit; a new statistic must
        /// take 32.
        /// </summary>
        private const int SHOW_COUNT = 1;
        private const int SHOW_PERCENT_GATED = 2;
        private const int SHOW_PERCENT_TOTAL = 4;
        private const int SHOW_GPARENTPERCENT_GATED = 8;        
        private const int SHOW_ABSCNT = 16;
        private readonly BitField _BitField;

        /// <summary>
        /// Initializes a new instance of the <see cref="PopulationStatistics" /> class.
        /// </summary>
        public PopulationStatistics()
        {
            // A new instance has every bit clear, so no statistic is shown until one is turned on.
            _BitField = new BitField();
        }

        // public
        /// <summary>
        /// Gets or sets a value indicating whether the event count should be displayed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the event count should be displayed; otherwise, <c>false</c>.
        /// </value>
        public bool ShowCount
        {
            get { return _BitField.Get(SHOW_COUNT); }
            set { _BitField.Set(SHOW_COUNT, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the event %Gated should be displayed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the event %Gated should be displayed; otherwise, <c>false</c>.
        /// </value>
        public bool ShowPercentGated
        {
            get { return _BitField.Get(SHOW_PERCENT_GATED); }
            set { _BitField.Set(SHOW_PERCENT_GATED, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the event %Gparent should be displayed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the event %Gparent should be displayed; otherwise, <c>false</c>.
        /// </value>
        public bool ShowGparentPercentGated
        {
            get { return _BitField.Get(SHOW_GPARENTPERCENT_GATED); }
            set { _BitField.Set(SHOW_GPARENTPERCENT_GATED, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the event %Total should be displayed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the event %Total should be displayed; otherwise, <c>false</c>.
        /// </value>
        public bool ShowPercentTotal
        {
            get { return _BitField.Get(SHOW_PERCENT_TOTAL); }
            set { _BitField.Set(SHOW_PERCENT_TOTAL, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the event AbsCnt should be displayed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the absolute count should be displayed; otherwise, <c>false</c>.
        /// </value>
        public bool ShowAbsCnt
        {
            get { return _BitField.Get(SHOW_ABSCNT); }
            set { _BitField.Set(SHOW_ABSCNT, value); }
        }

        /// <summary>
        /// Clears all the settings.
        /// </summary>
        public void Clear()
        {
            // Turns every statistic off at once.
            _BitField.Clear();
        }

        /// <summary>
        /// Copies the object to <paramref name="other"/>.
        /// </summary>
        /// <param name="other">The item to receive the copy.</param>
        /// <exception cref="ArgumentNullException">other</exception>
        public void CopyTo(PopulationStatistics other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // Copies into the target's existing bit field, so the target keeps its own instance.
            _BitField.CopyTo(other._BitField);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as PopulationStatistics);
        }

        /// <summary>
        /// Performs the test for equality with a <see cref="PopulationStatistics"/>
        /// </summary>
        /// <param name="other">Specifies the item to test for equality.</param>
        /// <returns><b>true</b> if the objects are interchangeable; otherwise, <b>false</b>.</returns>
        public bool Equals(PopulationStatistics other)
        {
            // Two instances are equal when exactly the same statistics are turned on.
            return other != null && Object.Equals(_BitField, other._BitField);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            return _BitField.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Appends a name only when its flag is on, putting ", " before every name but the
            // first; for example Count and %Total give "Count, %Total".
            Action<bool, string> append = (b, s) => { if (b) { if (sb.Length > 0) { sb.Append(", "); } sb.Append(s); } };
            append(_BitField.Get(SHOW_COUNT), "Count");
            append(_BitField.Get(SHOW_PERCENT_GATED), "%Gated");
            append(_BitField.Get(SHOW_PERCENT_TOTAL), "%Total");
            append(_BitField.Get(SHOW_GPARENTPERCENT_GATED), "%GrandParentGated");            
            append(_BitField.Get(SHOW_ABSCNT), "Abs Cnt");
            // With no flag on the text is "(none)" instead of an empty string.
            if (sb.Length <= 0) sb.Append("(none)");
            return sb.ToString();
        }

        internal BitField BitField { get { return _BitField; } }
    }
}
