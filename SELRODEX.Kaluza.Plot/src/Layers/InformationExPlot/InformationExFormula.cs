/*
 * Evaluates one formula of an information plot. Prepare builds an Interpreter from the text and
 * the plot's context and engine. Evaluate runs it once and caches the result until Reset, and
 * returns the plot's NA value before Prepare. While preparing and evaluating, the engine's Formula
 * points at this object and is restored afterwards. Dispose clears the cache and releases the
 * interpreter.
 */
using System;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot.Layers.InformationExPlot
{
    public class InformationExFormula : PlotItem, IDisposable, IFormula
    {
        private readonly SELRODEX.Kaluza.Plot.InformationExPlot _Plot;
        private String                     _Text;
        private Interpreter                _Interpreter;
        private Object                     _Result;
        
        public InformationExFormula(SELRODEX.Kaluza.Plot.InformationExPlot plot, String text)
        {
            if (plot == null)
            {
                throw new ArgumentNullException("plot");
            }

            this._Plot = plot;
            this._Text = text;
        }

        public InformationPlotBase Plot
        {
            get 
            { 
                return this._Plot; 
            }
        }

        public String Text 
        {
            get 
            { 
                return this._Text; 
            }
            set 
            {
                // Changing the text only raises a change; the interpreter keeps the old text until
                // Prepare runs again.
                if (this._Text == value)
                {
                    return;
                }

                this._Text = value;
                this.OnChanged();        
            }
        }

        public void Clear()
        {
            if (this._Interpreter == null)
            {
                return;
            }

            this._Interpreter.Dispose();
            this._Interpreter = null;
        }

        public void Prepare()
        {
            // Any earlier interpreter is disposed first, so at most one is held.
            this.Clear();
            this._Interpreter = new Interpreter(this._Text, this.Plot.Context, this.Plot.Engine);
            this.WithEngineFormula(this._Interpreter.Prepare);
            // When the engine reports no resources, the cached result is dropped, so the next
            // Evaluate runs the interpreter again.
            if (!this.Plot.Engine.HasResources)
            {
                this.Reset();
            }
        }

        public Object Evaluate()
        {
            if (this._Interpreter == null)
            {
                return PlotConstants.NaValue; 
            }

            // Null marks no cached result, so an interpreter that returns null is run again on
            // each call.
            if (this._Result == null)
            {
                this.WithEngineFormula(() => this._Result = this._Interpreter.Evaluate());
            }
            
            return this._Result;
        }

        /// <summary>
        /// The finally block puts the previous formula back even when the action throws. Nested or
        /// failing evaluations therefore leave the engine as they found it.
        /// </summary>
        private void WithEngineFormula(Action action)
        {
            var oldFormula = this.Plot.Engine.Formula;
            try
            {
                this.Plot.Engine.Formula = this;
                action();
            }
            finally
            {
                this.Plot.Engine.Formula = oldFormula;
            }
        }

        public void Reset()
        {
            this._Result = null;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~InformationExFormula()
        {
            this.Dispose(false);
        }

        private void Dispose(Boolean disposing)
        {
            // On the finalizer path nothing is done, since the interpreter is a managed object
            // that may already be finalized.
            if (!disposing)
            {
                return;
            }

            this.Reset();
            this.Clear();
        }
    }
}
