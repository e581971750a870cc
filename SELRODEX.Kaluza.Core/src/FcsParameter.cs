using System;
using System.IO;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// A skeleton class that abstracts the representation of an $PnX keyword
    /// </summary>
    internal class FcsParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FcsParameter"/> class
        /// </summary>
        /// <param name="block">The data block that holds all the keyword information from the FCS file</param>
        /// <param name="index">The zero-based index of the parameter to retrieve</param>
        public FcsParameter(FcsTextBlock block, int index)
        {
            // Parameter keywords are 1-based, so index 0 looks up "$P1N" and "$P1S".
            this.Name = FcsParameter.Query(block, index, "$", "N", "");
            this.Description = FcsParameter.Query(block, index, "$", "S", "");
            // The name falls back to the description, then to "Parameter n"; the description then
            // falls back to the name, so neither stays empty.
            if (string.IsNullOrEmpty(this.Name))
                this.Name = this.Description;
            if (string.IsNullOrEmpty(this.Name))
                this.Name = Invariant.Format("Parameter {0}", index + 1);
            if (string.IsNullOrEmpty(this.Description))
                this.Description = this.Name;
            // A missing $PnE defaults to "0,0", meaning a linear parameter; text that is present
            // but does not split into two numbers throws.
            string text = FcsParameter.Query(block, index, "$", "E", "0,0");
            string[] parts = text.Split(',');
            double decades;
            double @base;
            if (parts.Length != 2 || !Invariant.TryParse(parts[0], out decades) || !Invariant.TryParse(parts[1], out @base))
                throw new InvalidDataException("malformed amplification");
            this.Decades = decades;
            this.Base = @base;
            // A missing $PnR gives a range of 0, but text that is present and not numeric throws.
            string rangeText = FcsParameter.Query(block, index, "$", "R", "0.0");
            double range;
            if (!Invariant.TryParse(rangeText, out range))
                throw new InvalidDataException("malformed range");
            this.Range = range;
            // Unlike the range, bad voltage or gain text silently falls back to its default of 0
            // or 1.
            this.Voltage = FcsParameter.Query(block, index, "$", "V", 0.0);
            this.Gain = FcsParameter.Query(block, index, "$", "G", 1.0);
        }

        #region Public properties

        /// <summary>
        /// The parameter name inherited from the FCS file
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// The parameter description inherited from the FCS file
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// The number of decades of a log amplifier, inherited from $PnE, or zero
        /// </summary>
        public double Decades
        {
            get;
            set;
        }

        /// <summary>
        /// The base of a log amplifier, inherited from $PnE
        /// </summary>
        public double Base
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the parameter range, $PnR, in integer format, or zero
        /// </summary>
        public double Range
        {
            get;
            set;
        }

        public double Voltage
        {
            get;
            set;
        }

        public double Gain
        {
            get;
            set;
        }

        #endregion Public properties

        #region Private methods

        /// <summary>
        /// Returns the value of the key with the given [P prefix, index, prefix, P suffix]
        /// </summary>
        /// <param name="block">The TEXT/DATA block to query</param>
        /// <param name="index">The zero-based parameter index</param>
        /// <param name="prefix">The char immediately following the [P##] part</param>
        /// <param name="suffix">The char(s) immediately following the index</param>
        /// <param name="def">The value to return if the parameter does not exist</param>
        /// <returns>The value of the key at the given index or the default value</returns>
        /// <remarks>
        /// Example: Query(parameter1, 0, "$", "TYPE", "TYPE") would call
        /// Query("$P1TYPE", "TYPE'). Note that both 1-based and 0-based indices
        /// are passed; FCS uses 1-based parameter indices in its keys.
        /// </remarks>
        private static string Query(FcsTextBlock block, int index, string prefix, string suffix, string def)
        {
            string keyword = FcsParameter.Format(index, prefix, suffix);
            // The block supplies the default string when the keyword is absent.
            return block.Query(keyword, def);
        }

        /// <summary>
        /// Returns the value of the key as a floating point number value of the key with the given [P prefix, index, prefix, P suffix]
        /// </summary>
        /// <param name="block">The TEXT/DATA block to query</param>
        /// <param name="index">The zero-based parameter index</param>
        /// <param name="prefix">The char immediately following the [P##] part</param>
        /// <param name="suffix">The char(s) immediately following the index</param>
        /// <param name="def">The value to return if the parameter does not exist or cannot be interpreted</param>
        /// <returns>The value of the parameter at the given index, or the default value</returns>
        /// <remarks>
        /// Example: Query(parameter1, 0, "$", "TYPE", "TYPE") would call
        /// Query("$P1TYPE", "TYPE'). Note that both 1-based and 0-based indices
        /// are passed; FCS uses 1-based parameter indices in its keys.
        /// </remarks>
        private static double Query(FcsTextBlock block, int index, string prefix, string suffix, double def)
        {
            // An absent keyword yields an empty string, which fails to parse and so returns the
            // default.
            string text = FcsParameter.Query(block, index, prefix, suffix, "");
            double value;
            if (!Invariant.TryParse(text, out value))
                return def;
            return value;
        }

        /// <summary>
        /// Returns a composed string query from the given parameters
        /// </summary>
        /// <param name="index">The zero-based parameter index</param>
        /// <param name="prefix">The char immediately following the [P##] part</param>
        /// <param name="suffix">The char(s) immediately following the index</param>
        /// <returns>The constructed parameter query string</returns>
        public static string Format(int index, string prefix, string suffix)
        {
            // The bound keeps index + 1 from overflowing int when the key is built.
            if (index >= int.MaxValue - 1)
                throw new ArgumentOutOfRangeException("index");
            // For example, index 2 with prefix "$" and suffix "R" gives "$P3R".
            return Invariant.Format("{0}P{1}{2}", prefix, index + 1, suffix);
        }
        #endregion Private methods
    }
}
