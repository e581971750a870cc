/*
 * Records which summary statistics to show for an axis, one flag per statistic, packed into a
 * BitField. Equality, hashing and copying all work on that bit set alone. ToString lists the flags
 * that are set by short name, in a fixed order.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    public class ScaleStatistics : IEquatable<ScaleStatistics>
    {
        /// <summary>
        /// Ten distinct bits, from 0x01 to 0x200; ToString checks them in this ascending order, so
        /// MedianBin always comes last.
        /// </summary>
        const int SHOW_ARITHMETIC_MEAN = 0x01;
        const int SHOW_CV = 0x02;
        const int SHOW_GEOMETRIC_MEAN = 0x04;
        const int SHOW_HPCV = 0x08;
        const int SHOW_MAXIMUM = 0x10;
        const int SHOW_MEDIAN = 0x20;
        const int SHOW_MINIMUM = 0x40;
        const int SHOW_MODE = 0x80;
        const int SHOW_STD_DEV = 0x100;
        const int SHOW_MEDIAN_BIN = 0x200;

        readonly BitField _BitField;

        public bool ShowArithmeticMean
        {
            get { return _BitField.Get(SHOW_ARITHMETIC_MEAN); }
            set { _BitField.Set(SHOW_ARITHMETIC_MEAN, value); }
        }

        public bool ShowCV
        {
            get { return _BitField.Get(SHOW_CV); }
            set { _BitField.Set(SHOW_CV, value); }
        }

        public bool ShowGeometricMean
        {
            get { return _BitField.Get(SHOW_GEOMETRIC_MEAN); }
            set { _BitField.Set(SHOW_GEOMETRIC_MEAN, value); }
        }

        public bool ShowHPCV
        {
            get { return _BitField.Get(SHOW_HPCV); }
            set { _BitField.Set(SHOW_HPCV, value); }
        }

        public bool ShowMaximum
        {
            get { return _BitField.Get(SHOW_MAXIMUM); }
            set { _BitField.Set(SHOW_MAXIMUM, value); }
        }

        public bool ShowMedian
        {
            get { return _BitField.Get(SHOW_MEDIAN); }
            set { _BitField.Set(SHOW_MEDIAN, value); }
        }

        public bool ShowMedianBin
        {
            get { return _BitField.Get(SHOW_MEDIAN_BIN); }
            set { _BitField.Set(SHOW_MEDIAN_BIN, value); }
        }

        public bool ShowMinimum
        {
            get { return _BitField.Get(SHOW_MINIMUM); }
            set { _BitField.Set(SHOW_MINIMUM, value); }
        }

        public bool ShowMode
        {
            get { return _BitField.Get(SHOW_MODE); }
            set { _BitField.Set(SHOW_MODE, value); }
        }

        public bool ShowStdDev
        {
            get { return _BitField.Get(SHOW_STD_DEV); }
            set { _BitField.Set(SHOW_STD_DEV, value); }
        }

        /// <summary>
        /// After clearing, ToString returns "(none)".
        /// </summary>
        public void Clear()
        {
            _BitField.Clear();
        }

        public void CopyTo(ScaleStatistics other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Writes into the target's existing BitField rather than replacing it, since that
            // field is readonly.
            _BitField.CopyTo(other._BitField);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScaleStatistics);
        }

        public bool Equals(ScaleStatistics other)
        {
            // Equal exactly when both bit sets are equal; a null argument is never equal.
            return other != null && object.Equals(_BitField, other._BitField);
        }

        public override int GetHashCode()
        {
            return _BitField.GetHashCode();
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            // Appends a name only when its flag is set, with ", " between entries; with ShowCV and
            // ShowMode set the result is "CV, Mode".
            Action<bool, string> append = (b, s) =>
            {
                if (b)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(s);
                }
            };

            append(_BitField.Get(SHOW_ARITHMETIC_MEAN), "AMean");
            append(_BitField.Get(SHOW_CV), "CV");
            append(_BitField.Get(SHOW_GEOMETRIC_MEAN), "GMean");
            append(_BitField.Get(SHOW_HPCV), "HPCV");
            append(_BitField.Get(SHOW_MAXIMUM), "Max");
            append(_BitField.Get(SHOW_MEDIAN), "Median");
            append(_BitField.Get(SHOW_MINIMUM), "Min");
            append(_BitField.Get(SHOW_MODE), "Mode");
            append(_BitField.Get(SHOW_STD_DEV), "StdDev");
            append(_BitField.Get(SHOW_MEDIAN_BIN), "MedianBin");

            // An empty builder means no flag was set.
            if (sb.Length <= 0)
            {
                sb.Append("(none)");
            }

            return sb.ToString();
        }

        public ScaleStatistics()
        {
            // Created with no flags passed.
            _BitField = new BitField();
        }

        internal BitField BitField
        {
            [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes",
                Justification = "Interface members are internal")]
            get { return _BitField; }
        }
    }
}
