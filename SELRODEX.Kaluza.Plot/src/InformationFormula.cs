using System;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
   /// <summary>
   /// Represents a formula which defines an editable plot value.
   /// </summary>
   sealed class InformationFormula : PlotItem, IDisposable, IFormula
   {
      readonly IInfoParameter _Parameter;

      string _Text;
      Interpreter _Interpreter;
      object _Result;

      /// <summary>
      /// Initializes a new instance of the <see cref="InformationFormula"/> class
      /// from the specified information plot parameter and formula text.
      /// </summary>
      /// <param name="parameter">An <see cref="InformationParameter">information plot parameter</see>.</param>
      /// <param name="text">The formula text.</param>
      public InformationFormula(IInfoParameter parameter, string text)
      {
         if (parameter == null)
            throw new ArgumentNullException("parameter");
         _Parameter = parameter;
         _Text = text;
      }

      /// <summary>
      /// Gets the <see cref="InformationParameter">information plot parameter</see> which owns the
      /// information plot formula.
      /// </summary>
      /// <value>An <see cref="InformationParameter"/> value.</value>
      public IInfoParameter Parameter
      {
         get { return _Parameter; }
      }

      /// <summary>
      /// Gets the <see cref="InformationPlot">information plot</see> which owns the information
      /// plot formula.
      /// </summary>
      /// <value>An <see cref="InformationPlot"/> value.</value>
      public InformationPlotBase Plot
      {
         get { return _Parameter.Plot; }
      }

      /// <summary>
      /// Gets or sets the text associated with the data plot formula.
      /// </summary>
      /// <value>A <see cref="String"/> value.</value>
      public string Text
      {
         get { return _Text; }

         set
         {
            if (_Text == value)
               return;
            _Text = value;
            OnChanged();
         }
      }

      public void Clear()
      {
         if (_Interpreter == null)
            return;
         _Interpreter.Dispose();
         _Interpreter = null;
      }

      public void Prepare()
      {
         Clear();
         _Interpreter = new Interpreter(_Text, _Parameter.Plot.Context, _Parameter.Plot.Engine);
         WithEngineFormula(() => _Interpreter.Prepare());
         if (!_Parameter.Plot.Engine.HasResources)
            Reset();
      }

      public object Evaluate()
      {
         if (_Interpreter == null)
            return PlotConstants.NaValue;
         if (_Result == null)
            WithEngineFormula(() => _Result = _Interpreter.Evaluate());
         return _Result;
      }

      void WithEngineFormula(Action action)
      {
         IFormula previousFormula = _Parameter.Plot.Engine.Formula;
         try
         {
            _Parameter.Plot.Engine.Formula = this;
            action();
         }
         finally
         {
            _Parameter.Plot.Engine.Formula = previousFormula;
         }
      }

      public void Reset()
      {
         _Result = null;
      }

      // Dispose-related values.

      /// <inheritdoc />
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      ~InformationFormula()
      {
         Dispose(false);
      }

      void Dispose(bool disposing)
      {
         if (!disposing)
            return;
         Reset();
         Clear();
      }
   }
}
