namespace SELRODEX.Kaluza.Plot
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Windows.Media;
   using SELRODEX.Kaluza.Core;
   using SELRODEX.Kaluza.Model;

   /// <summary>
   /// A correlation series.
   /// </summary>
   public sealed class CorrelationSeries
      : PlotItem, IDisposable
   {
      /// <summary>
      /// The parent correlation plot.
      /// </summary>
      private readonly CorrelationPlot _Plot;

      /// <summary>
      /// The collection of series parameters.
      /// </summary>
      private readonly List<CorrelationSeriesParameter> _Parameters;

      /// <summary>
      /// The backing field for the <see cref="Label"/> property.
      /// </summary>
      private string _Label;

      /// <summary>
      /// The backing field for the <see cref="Stroke"/> property.
      /// </summary>
      private Brush _Stroke;

      /// <summary>
      /// The backing field for the <see cref="StrokeThickness"/> property.
      /// </summary>
      private double _StrokeThickness;

      /// <summary>
      /// The backing field for the <see cref="Highlight"/> property.
      /// </summary>
      private bool _Highlight;

      /// <summary>
      /// The backing field for the <see cref="HighlightThickness"/> property.
      /// </summary>
      private double _HighlightThickness;

      /// <summary>
      /// The backing field for the <see cref="Pen"/> property.
      /// </summary>
      private Pen _Pen;

      /// <summary>
      /// Initializes a new instance of the <see cref="CorrelationSeries"/> class.
      /// </summary>
      /// <param name="plot">Correlation plot to which the series belongs.</param>
      internal CorrelationSeries(CorrelationPlot plot)
      {
         if (plot == null)
         {
            throw new ArgumentNullException("plot");
         }

         this._Plot = plot;

         this._Parameters = new List<CorrelationSeriesParameter>();

         // These setters raise Changed, but no handler is attached yet, since the plot subscribes
         // after construction.
         this.Stroke = PlotBrushes.DefaultLineStroke;
         this.StrokeThickness = PlotConstants.DefaultStrokeThickness;
         this.HighlightThickness = PlotConstants.DefaultHighlightThickness;
      }

      /// <summary>
      /// Finalizes an instance of the <see cref="CorrelationSeries"/> class.
      /// </summary>
      ~CorrelationSeries()
      {
         // Dispose(false) returns at once, so finalization never touches the parameters, which may
         // already be finalized.
         this.Dispose(false);     // Finalizer calls Dispose(false)
      }

      /// <summary>
      /// Gets the plot containing the series.
      /// </summary>
      public CorrelationPlot Plot
      {
         get { return this._Plot; }
      }

      /// <summary>
      /// Gets a collection of correlation series.
      /// </summary>
      public IList<CorrelationSeriesParameter> Parameters
      {
         get { return this._Parameters.AsReadOnly(); }
      }

      /// <summary>
      /// Gets or sets the label of the series used in the plot legend.
      /// </summary>
      public string Label
      {
         get
         {
            return this._Label;
         }

         set
         {
            // Setting the same label raises no Changed event.
            if (this._Label == value)
            {
               return;
            }

            this._Label = value;
            this.OnChanged();
         }
      }

      /// <summary>
      /// Gets or sets the stroke brush of the plot item.
      /// </summary>
      /// <remarks>
      /// The <see cref="Pen"/> used to stroke chart items derives from the <see cref="Stroke"/> property.
      /// </remarks>
      public Brush Stroke
      {
         get
         {
            return this._Stroke;
         }

         set
         {
            if (Equals(this._Stroke, value))
            {
               return;
            }

            this._Stroke = value;
            // Every property the pen depends on clears the cached pen, so the next Pen read
            // rebuilds it with the current brush and thickness.
            this._Pen = null;
            this.OnChanged();
         }
      }

      /// <summary>
      /// Gets or sets the stroke thickness of the plot item.
      /// </summary>
      /// <remarks>
      /// The <see cref="Pen"/> used to stroke chart items derives from the <see cref="StrokeThickness"/> property.
      /// </remarks>
      public double StrokeThickness
      {
         get
         {
            return this._StrokeThickness;
         }

         set
         {
            if (DoubleUtilities.AreClose(this._StrokeThickness, value))
            {
               return;
            }

            this._StrokeThickness = value;
            this._Pen = null;
            this.OnChanged();
         }
      }

      /// <summary>
      /// Gets or sets the boolean which indicates whether to highlight the series.
      /// </summary>
      public bool Highlight
      {
         get
         {
            return this._Highlight;
         }

         set
         {
            if (this._Highlight == value)
            {
               return;
            }

            this._Highlight = value;
            this._Pen = null;
            this.OnChanged();
         }
      }

      /// <summary>
      /// Gets or sets the thickness of the series highlight.
      /// </summary>
      public double HighlightThickness
      {
         get
         {
            return this._HighlightThickness;
         }

         set
         {
            if (DoubleUtilities.AreClose(this._HighlightThickness, value))
            {
               return;
            }

            this._HighlightThickness = value;
            this._Pen = null;
            this.OnChanged();
         }
      }

      /// <summary>
      /// Gets the series data.
      /// </summary>
      internal IList<object> Data
      {
         get
         {
            var values = new List<object>(this._Parameters.Count);
            foreach (var parameter in this._Parameters)
            {
               try
               {
                  // Reading a value can throw; a Kaluza exception gives NaN for that analysis so
                  // the rest of the series still plots, and any other exception is rethrown.
                  values.Add(parameter.Value);
               }
               catch (Exception e)
               {
                  var exception = KaluzaException.GetKaluzaExceptionFromGenericException(e);
                  if (exception == null)
                  {
                     throw;
                  }

                  values.Add(double.NaN);
               }
            }

            return values;
         }
      }

      /// <summary>
      /// Gets the pen used to stroke chart items.
      /// </summary>
      internal Pen Pen
      {
         get
         {
            if (this._Pen == null)
            {
               // A highlighted series is drawn with the highlight thickness in place of the stroke
               // thickness.
               var pen = new Pen(this.Stroke, this.Highlight ? this.HighlightThickness : this.StrokeThickness);
               if (pen.CanFreeze)
               {
                  pen.Freeze();
               }

               this._Pen = pen;
            }

            return this._Pen;
         }
      }

      /// <summary>
      /// Gets a value indicating whether the series has errors in it that cannot be drawn.
      /// </summary>
      public bool HasErrors
      {
         get
         {
            return this._Parameters.Any(parameter => parameter.HasErrors);
         }
      }

      /// <summary>
      /// Gets a collection of exceptions containing errors encountered during loading of the series.
      /// </summary>
      public IEnumerable<KaluzaException> Errors
      {
         get
         {
            PlotErrorContainer exceptions = null;

            foreach (var parameter in this._Parameters)
            {
               if (parameter.HasErrors)
               {
                  if (exceptions == null)
                  {
                     exceptions = new PlotErrorContainer();
                  }

                  exceptions.Add(parameter.Errors);
               }
            }

            if (exceptions == null)
            {
               return PlotErrorContainer.Empty;
            }

            return exceptions.Errors;
         }
      }

      /// <summary>
      /// Inserts a correlation series parameter into the collection at the specified position.
      /// </summary>
      /// <param name="index">Index of the series parameter in the collection to insert before.</param>
      internal void InsertSeriesParameter(int index)
      {
         var parameter = new CorrelationSeriesParameter(this);
         this._Parameters.Insert(index, parameter);

         // Parameter changes are forwarded as series changes, which the plot turns into legend and
         // redraw updates.
         parameter.Changed += this.CorrelationSeriesParameterChanged;

         this.OnChanged();
      }

      /// <summary>
      /// Deletes a correlation series parameter from the collection at the specified position.
      /// </summary>
      /// <param name="index">Index of the series parameter in the collection to remove.</param>
      internal void DeleteSeriesParameter(int index)
      {
         var parameter = this._Parameters[index];
         // The handler is detached before removal and disposal, so disposing the parameter cannot
         // raise a change on this series.
         parameter.Changed -= this.CorrelationSeriesParameterChanged;

         this._Parameters.RemoveAt(index);
         parameter.Dispose();

         this.OnChanged();
      }

      /// <summary>
      /// Checks if the data is valid.
      /// </summary>
      /// <param name="analyses">List of the correlation analyses.</param>
      /// <param name="correlationStatistic">Correlation statistic with which the data is being calculated.</param>
      /// <returns>List of messages indicating errors; otherwise, null.</returns>
      internal IEnumerable<KaluzaMessage> IsValid(IList<CorrelationAnalysis> analyses, CorrelationStatistic correlationStatistic)
      {
         List<KaluzaMessage> messages = null;

         // Parameters are indexed by analysis position, so this requires at least as many
         // parameters as analyses; AddCorrelationAnalysis and AddCorrelationSeries keep the counts
         // equal.
         for (int analysisIndex = 0; analysisIndex < analyses.Count; analysisIndex++)
         {
            var newMessages = this._Parameters[analysisIndex].IsValid(analyses[analysisIndex], correlationStatistic);
            if (newMessages != null)
            {
               if (messages == null)
               {
                  messages = new List<KaluzaMessage>();
               }

               messages.AddRange(newMessages);
            }
         }

         return messages;
      }

      /// <summary>
      /// Updates the models in the compute engine.
      /// </summary>
      internal bool UpdateComputeEngineDefinitions()
      {
         foreach (CorrelationSeriesParameter parameter in this._Parameters)
         {
            parameter.UpdateComputeEngineDefinitions();
         }

         // Always returns true; a failure in a parameter update is not reported through this
         // result.
         return true;
      }

      /// <summary>
      /// Deletes the models from the compute engine.
      /// </summary>
      internal void DeleteComputeEngineDefinitions()
      {
         foreach (CorrelationSeriesParameter parameter in this._Parameters)
         {
            parameter.DeleteComputeEngineDefinitions();
         }
      }

      /// <summary>
      /// Releases the unmanaged resources used by an instance of the <see cref="CorrelationSeries"/> class and optionally releases the managed resources.
      /// </summary>
      /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
      private void Dispose(bool disposing)
      {
         if (!disposing)
         {
            return;
         }

         foreach (var parameter in this._Parameters)
         {
            parameter.Dispose();
         }

         // Clearing after disposal means a second Dispose call finds no parameters and does
         // nothing.
         this._Parameters.Clear();
      }

      /// <summary>
      /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
      /// </summary>
      public void Dispose()
      {
         this.Dispose(true);

         // This object will be cleaned up by the Dispose method.
         // Therefore, you should call GC.SupressFinalize to
         // take this object off the finalization quque
         // and prevent finalization code for this object
         // from executing a second time.
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Called when a series parameter changes.
      /// </summary>
      /// <param name="sender">Event arguments.</param>
      /// <param name="e">Event arguments.</param>
      private void CorrelationSeriesParameterChanged(object sender, EventArgs e)
      {
         this.OnChanged(e);
      }
   }
}
