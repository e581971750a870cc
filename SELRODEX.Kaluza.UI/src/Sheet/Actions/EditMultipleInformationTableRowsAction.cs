/*
 * Writes a batch of name and value pairs into the selected information tables. It treats the rows
 * this action wrote before as the last rows of each table, and inserts, overwrites or replaces
 * them depending on how many rows were written last time. Successive edits of one table can merge
 * through Coalesce, and a previous count of -1 marks the start of a new edit that must not merge
 * with earlier ones.
 */
namespace SELRODEX.Kaluza.UI.Sheet.Actions {
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Properties;
  using SELRODEX.Kaluza.Core;
  using SELRODEX.Kaluza.Model;

  [Serializable]
  public class EditMultipleInformationTableRowsAction : BaseAction {
    /// <summary>
    /// True only when the previous row count is -1. Coalesce then refuses to merge this action into
    /// an earlier one.
    /// </summary>
    private Boolean StartsNewInteraction;
    private IList<String> Names;
    private IList<String> Values;
    /// <summary>
    /// Number of rows written by the previous step of this edit. 0 or -1 means none, so the pairs
    /// are appended.
    /// </summary>
    private Int32 PreviousNumberOfRows;

    public EditMultipleInformationTableRowsAction(SheetItemSelection selection,
                                                  IList<String> names,
                                                  IList<String> values,
                                                  Int32 previousNumberOfRows)
      : base(selection) {
      // Names and values are paired by index, so the two lists must have the same length.
      if (names == null || values == null || names.Count != values.Count) {
        throw new InvalidOperationException("must specify names and values, and their numbers must be equal");
      }

      if (previousNumberOfRows < -1) {
        throw new ArgumentOutOfRangeException("previousNumberOfRows",
                                              "Must be greater than or equal to negative one");
      }

      if (previousNumberOfRows == -1) {
        this.StartsNewInteraction = true;
      }

      this.PreviousNumberOfRows = previousNumberOfRows;
      this.Names = names;
      this.Values = values;
    }

    public SheetItemSelection Selection {
      get { return (SheetItemSelection)base.Selection; }
    }

    public override String Description {
      get {
        return Resources.Sheet_EditMultipleInformationTableRowsActionDescription;
      }
    }

    protected override void Execute(IModel model) {
      this.ExecuteForInformation(model);
    }

    private void ExecuteForInformation(IModel model) {
      // Only information sheet items in the selection are edited. Other item types are filtered
      // out.
      foreach (InformationSheetItem item in this.Selection.GetSheetItems(model as AnalysisModel).OfType<InformationSheetItem>()) {
        // Covers both -1 and 0: nothing was written before, so every pair becomes a new row at the
        // end.
        if (this.PreviousNumberOfRows <= 0) {
          // Have to insert rows

          for (Int32 i = 0; i < this.Names.Count; i++) {
            item.AddRow(this.Names[i], this.Values[i]);
          }
        }
        else {
          // Earlier rows are addressed from the end of the table. For example, with 7 rows and 2
          // earlier rows, those rows are at indexes 5 and 6.
          Int32 rowCount = item.RowCount;

          if (this.Names.Count == 0) {
            // remove everything (we wrote these rows, we should remove them
            for (Int32 i = 0; i < this.PreviousNumberOfRows; i++) {
              // Removing the last row 'previous count' times strips exactly the rows written
              // earlier.
              item.RemoveAt(rowCount - 1);
              rowCount = item.RowCount;
            }
          }
          else if (this.PreviousNumberOfRows == this.Names.Count) {
            // replace in place
            for (Int32 i = 0; i < this.Names.Count; i++) {
              // This overwrites the trailing rows. With 5 rows and 2 pairs, indexes 3 and 4 get
              // pair 0 and pair 1. Column 0 holds the name and column 1 the value.
              item[rowCount - this.Names.Count + i][0] = this.Names[i];
              item[rowCount - this.Names.Count + i][1] = this.Values[i];
            }
          }
          else if (this.PreviousNumberOfRows == 1) {
            // set the first thing in place, append the rest
            item[rowCount - 1][0] = this.Names[0];
            // Here at least two pairs remain, because the equal-count and empty cases were handled
            // above. The single earlier row takes the first pair.
            item[rowCount - 1][1] = this.Values[0];

            for (Int32 i = 1; i < this.Names.Count; i++) {
              // Only the pairs after the first are appended.
              item.AddRow(this.Names[i], this.Values[i]);
            }
          }
          else {
            // delete whatever was placed before
            for (Int32 i = 0; i < this.PreviousNumberOfRows; i++) {
              // When the counts differ, the earlier rows are removed and all of the new pairs are
              // added back.
              item.RemoveAt(rowCount - 1);
              // Example: 3 earlier rows, 2 new pairs and 7 rows in all. Rows 6, 5 and 4 are
              // removed, leaving 4, and the two pairs then bring the table to 6.
              rowCount = item.RowCount;
            }

            // add every new pair
            for (Int32 i = 0; i < this.Names.Count; i++) {
              item.AddRow(this.Names[i], this.Values[i]);
            }
          }
        }
      }
    }

    public override Boolean Coalesce(IAction action) {
      EditMultipleInformationTableRowsAction action2 = action as EditMultipleInformationTableRowsAction;

      // Merging is allowed only when the other action targets the same selection and was not
      // created with a previous count of -1.
      return action2 != null && Selection.IsSameSelection(action2.Selection) && !action2.StartsNewInteraction;
    }
  }
}
