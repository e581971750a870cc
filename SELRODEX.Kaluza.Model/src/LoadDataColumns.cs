/*
 * Sets which columns of the selected data set are visible, based on a list of desired columns. The
 * constructor reduces the desired columns to one source data set index plus parallel lists of
 * source column indexes and sort types, so the action keeps plain values rather than column
 * objects. Execute walks every available column inside a batch update and marks it Visible or
 * Hidden by matching source index, column index and sort type against those lists. It also copies
 * the enabled flag to matching customized parameters, and finally updates the column engine and
 * invalidates compensation.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SELRODEX.Kaluza.Core;

    [Serializable]
    public class LoadDataColumns : BaseAction
    {
        /// <summary>
        /// Stays 0 when desiredColumns is empty; the column index list is then empty as well, so
        /// Execute hides every column.
        /// </summary>
        private int DesiredSourceDataSetIndex;
        private List<int> DesiredColumnIndexes;
        private List<SortIndexType> DesiredSortTypes;

        public LoadDataColumns(DataSetSelection selection, IEnumerable<DataColumn> desiredColumns)
            : base(selection)
        {
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }

            if (selection.IsMultipleSelection)
            {
                throw new ArgumentException("Multiple data sets should not be selected.", "selection");
            }

            if (desiredColumns == null)
            {
                throw new ArgumentNullException("desiredColumns");
            }

            // All desired columns must share one SourceDataSetIndex; after that check exactly one
            // distinct value remains for Single to return.
            if (desiredColumns.Count() > 0)
            {
                var sourceIndexes = desiredColumns.Select(c => c.SourceDataSetIndex).Distinct();
                if (sourceIndexes.Count() > 1)
                {
                    throw new ArgumentException("Columns must come from the fcs data set.", "desiredColumns");
                }

                DesiredSourceDataSetIndex = sourceIndexes.Single();
            }

            // These two lists are parallel: position i holds the source column index and the sort
            // type of the i-th desired column.
            DesiredColumnIndexes = new List<int>(desiredColumns.Select(e => e.SourceColumnIndex));
            DesiredSortTypes = new List<SortIndexType>(desiredColumns.Select(col => col.SortType));
        }

        public override string Description
        {
            get
            {
                return Properties.Resources.LoadDataColumnsActionDescription;
            }
        }

        public DataSetSelection Selection
        {
            get { return (DataSetSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            using (Selection.Entry.StartBatchUpdate(SyncReason.DataSetChanged))
            {
                foreach (var col in Selection.DataSet.Columns.AvailableParameters)
                {
                    if (col.SourceDataSetIndex == DesiredSourceDataSetIndex)
                    {
                        if (DesiredColumnIndexes.Contains(col.SourceColumnIndex))
                        {
                            // A column index can appear more than once with different sort types;
                            // index and last are its first and last positions in the list.
                            int index = DesiredColumnIndexes.ToList().FirstIndex(c => c == col.SourceColumnIndex);
                            int last = DesiredColumnIndexes.ToList().LastIndexOf(col.SourceColumnIndex);

                            // Example: column indexes [3, 5, 3] with sort types [X, Y, Z] give
                            // index 0 and last 2 for column 3, so a column 3 sorted as X or Z
                            // becomes Visible and any other sort type is Hidden; positions between
                            // the first and last are not compared.
                            if (index != last)
                            {
                                if (col.SortType == DesiredSortTypes[index])
                                {
                                    col.State = DataColumnState.Visible;
                                }
                                else if (col.SortType == DesiredSortTypes[last])
                                {
                                    col.State = DataColumnState.Visible;
                                }
                                else
                                {
                                    col.State = DataColumnState.Hidden;
                                }
                            }
                            else
                            {
                                // With a single occurrence, the sort type at that one position
                                // must match for the column to be shown.
                                if (col.SortType == DesiredSortTypes[index])
                                {
                                    col.State = DataColumnState.Visible;
                                }
                                else
                                {
                                    col.State = DataColumnState.Hidden;
                                }
                            }
                        }
                        else
                        {
                            col.State = DataColumnState.Hidden;
                        }
                    }
                    else
                    {
                        col.State = DataColumnState.Hidden;
                    }

                    // For customized columns, the protocol parameter of the same name takes the
                    // column's IsEnabled value; this happens after the column's State has been set
                    // in the same iteration.
                    if (col.ColumnType == DataColumnType.Customized && Selection.Entry.Protocol.CustomizedParameters.ContainsKey(col.Name))
                    {
                        Selection.Entry.Protocol.CustomizedParameters[col.Name].IsEnabled = col.IsEnabled;
                    }
                }

                // The engine update and the compensation invalidation run once, after all columns
                // are set and still inside the batch update.
                Selection.DataSet.Columns.UpdateEngine();
                Selection.DataSet.Owner.Protocol.Compensation.Invalidate();
            }
        }
    }
}
