using System;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Contains extension methods for <see cref="WorklistEntry"/>.
    /// </summary>
    public static class WorklistEntryExtensionMethods
    {
        /// <summary>
        /// Finds the index of the data set and its child.
        /// </summary>
        /// <param name="entry">The worklist entry.</param>
        /// <param name="dataSet">The data set to look for.</param>
        /// <returns>The index of the data set and its child.</returns>
        /// <exception cref="ArgumentException">If the data set couldn't be found</exception>
        public static int IndexOfDataSet(this WorklistEntry entry, DataSet dataSet)
        {
            // Child data sets are searched first, giving their position among the children.
            if (entry.Children.Count > 0)
            {
                for (int i = 0; i < entry.Children.Count; i++)
                {
                    if (entry.Children[i].DataSet == dataSet)
                        return i;
                }
            }

            // If the entry has only one data set, then that is it
            if (entry.DataSet == dataSet)
                return 0;

            // Thrown when neither a child nor the entry holds the data set, so callers get no
            // sentinel index.
            throw new ArgumentException("Data Set not found.", "dataSet");
        }
    }
}
