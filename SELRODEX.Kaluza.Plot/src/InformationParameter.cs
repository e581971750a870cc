using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Plot
{
   /// <summary>
   /// Represents a collection of data related to one information parameter value.
   /// </summary>
   public sealed class InformationParameter : PlotItem, IDisposable, IInfoParameter
   {
      /// <summary>
      /// Represents the description column index of the information parameter.
      /// </summary>
      public const int DescriptionColumnIndex = 0;

      /// <summary>
      /// Represents the value column index of the information parameter.
      /// </summary>
      public const int ValueColumnIndex = 1;

      readonly InformationPlot _Plot;
      readonly List<InformationFormula> _Columns;
      readonly IList<InformationFormula> _Formulas;


      /// <summary>
      /// Initializes a new empty instance of the <see cref="InformationParameter"/> class
      /// associated with the specified information plot.
      /// </summary>
      /// <param name="plot">An <see cref="InformationPlot">information plot</see> which owns the
      /// parameter.</param>
      public InformationParameter(InformationPlot plot)
              : this(plot, String.Empty, String.Empty)
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="InformationParameter"/> class
      /// associated with the specified information plot and with the specified description and
      /// value.
      /// </summary>
      /// <param name="plot">An <see cref="InformationPlot">information plot</see> which owns the
      /// parameter.</param>
      /// <param name="description">The information parameter description text.</param>
      /// <param name="value">The information parameter value text.</param>
      public InformationParameter(InformationPlot plot, string description, string value)
      {
         if (plot == null)
            throw new ArgumentNullException("plot");
         _Plot = plot;
         // Capacity 2 matches the two columns the constructor always adds: index 0 is the
         // description and index 1 is the value.
         _Columns = new List<InformationFormula>(2);
         // Callers get a read-only view of the same list, so columns added later through AddColumn
         // still show up in Formulas.
         _Formulas = _Columns.AsReadOnly();
         AddColumn(description);
         AddColumn(value);
      }

      // Finalizer and dispose-related values.

      ~InformationParameter()
      {
         Dispose(false);
      }

      void Dispose(bool disposing)
      {
         // During finalization the formulas may already have been finalized, so they are only
         // disposed on an explicit Dispose call.
         if (!disposing)
            return;
         foreach (InformationFormula formula in _Columns)
            formula.Dispose();
      }

      /// <summary>
      /// Gets the <see cref="InformationPlot">information plot</see> which owns the parameter.
      /// </summary>
      /// <value>An <see cref="InformationPlot"/> value.</value>
      public InformationPlotBase Plot
      {
         get { return _Plot; }
      }

      internal IList<InformationFormula> Formulas
      {
         get { return _Formulas; }
      }

      /// <summary>
      /// Gets or sets the description text.
      /// </summary>
      /// <value>A <see cref="String"/> value.</value>
      public string Description
      {
         get { return _Columns[DescriptionColumnIndex].Text; }
         set { UpdateFormulaText(DescriptionColumnIndex, value); }
      }



      /// <summary>
      /// Gets or sets the value text.
      /// </summary>
      /// <value>A <see cref="String"/> value.</value>
      public string Value
      {
         get { return _Columns[ValueColumnIndex].Text; }
         set { UpdateFormulaText(ValueColumnIndex, value); }
      }

      internal InformationFormula AddColumn(string text)
      {
         InformationFormula column = new InformationFormula(this, text);
         // The parameter relays each column's Changed event as its own, so listeners on the
         // parameter see edits made directly on a formula.
         column.Changed += ColumnChanged;
         _Columns.Add(column);
         return column;
      }

      internal void UpdateComputeEngineDefinitions()
      {
         // Each column builds a new interpreter and drops any cached result. This must run after
         // text changes, or Evaluate keeps using the old formula.
         foreach (InformationFormula column in _Columns)
            column.Prepare();
      }

      internal void DeleteComputeEngineDefinitions()
      {
         // Disposes the interpreters but keeps the text, so a later Prepare can rebuild them.
         foreach (InformationFormula column in _Columns)
            column.Clear();
      }

      /// <summary>
      /// Returns false when the text is unchanged, so callers can skip re-preparing the compute
      /// engine definitions and raising change notifications. Note that the column's own Text
      /// setter also raises Changed, which ColumnChanged forwards, so a real change notifies twice.
      /// </summary>
      internal bool UpdateFormulaText(int index, string text)
      {
         if (_Columns[index].Text == text)
            return false;
         _Columns[index].Text = text;
         OnChanged();
         return true;
      }

      void ColumnChanged(object sender, EventArgs e)
      {
         OnChanged(e);
      }

      // IDisposable implementation.

      /// <inheritdoc />
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}
