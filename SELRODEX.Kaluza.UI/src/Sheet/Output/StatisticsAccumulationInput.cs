using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Xml.Serialization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    /// <summary>
    /// Holds tabular statistics as strings. Row 0 is the category row, and the prefix pairs are
    /// optional.
    /// </summary>
    public class StatisticsAccumulationInput
    {
        private string[,] Values;

        public StatisticsAccumulationInput(string[,] values, IList<KeyValuePair<string, string>> prefixes)
        {
            this.Values = values;
            this.Prefixes = prefixes;
        }

        /// <summary>Gets the number of rows in Values</summary>
        /// <value>A value of -1 indicates that there is no collection assigned to Values</value>
        public int DataRowCount
        {
            // Returns -1, not 0, when no table is assigned, so callers can tell a missing table
            // from an empty one.
            get { return this.Values != null ? this.Values.GetLength(0) : -1; }
        }
        public int DataColumnCount
        {
            get { return this.Values != null ? this.Values.GetLength(1) : -1; }
        }

        /// <summary>Gets a specific string value</summary>
        /// <param name="row">the row of the requested value</param>
        /// <param name="column">the column of the requested value</param>
        /// <remarks>Does not check for correct indications</remarks>
        public string GetDataValue(int row, int column)
        {
            return this.Values[row, column];
        }

        public bool HasData
        {
            get
            {
                // Data needs a category row plus at least one value row, and at least one column.
                if (this.Values == null)
                    return false;
                else if (this.DataRowCount < 2) // The first Row must be the category row
                    return false;
                else if (this.DataColumnCount < 1)
                    return false;
                return true;
            }
        }
        /// <summary>Allows the caller to quickly know if Prefixes is assigned</summary>
        public bool HasPrefix
        {
            get { return this.Prefixes != null; }
        }
        /// <summary>Gets the prefix pairs of the table.</summary>
        public IList<KeyValuePair<string, string>> Prefixes { get; private set; }
    }
}
