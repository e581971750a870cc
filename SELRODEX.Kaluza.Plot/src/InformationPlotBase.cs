/*
 * Abstract tabular plot that owns a statistics interpreter engine and keeps compute-engine
 * definitions in step with its visibility. It subscribes to the current compute engine's
 * Synchronize event when constructed and unsubscribes on a managed dispose. A Synchronize signal
 * and a Visible change run the same check. When the plot is exported, or visible both to the
 * compute engine and in the user interface, definitions are refreshed and all measures
 * invalidated; otherwise the definitions are deleted. Formulas are evaluated at once into
 * FormulaResult values formatted against StatisticsPlot.
 */
using System;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot {
    /// <summary>資訊類型圖抽象基底類別。</summary>
    public abstract class InformationPlotBase : TabularPlot {
        #region Construction
        protected InformationPlotBase() {
            Engine = new StatisticsInterpreterEngine();
            // When no compute engine exists at construction, no subscription is made, and this
            // plot then gets no Synchronize updates.
            if (KaluzaComputeEngine.Current != null)
                KaluzaComputeEngine.Current.Synchronize += ComputeEngineSynchronize;
        }

        /// <summary>資源釋放的實作。</summary>
        /// <param name="disposing">值為 true 則表示同時釋放受控與不受控資源。</param>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            // Unsubscribing happens only on the managed path; the base dispose has already run by
            // this point.
            if (!disposing)
                return;
            if (KaluzaComputeEngine.Current != null)
                KaluzaComputeEngine.Current.Synchronize -= ComputeEngineSynchronize;
        }

        /// <summary>當 Visible 屬性改變時所觸發的事件。</summary>
        /// <param name="e">事件參數。</param>
        protected override void OnVisibleChanged(EventArgs e) {
            base.OnVisibleChanged(e);
            // Same condition as in ComputeEngineSynchronize: export always refreshes, and
            // otherwise both visibility flags must be true.
            if (IsExport || (IsComputeEngineVisible && IsUserInterfaceVisible)) {
                UpdateComputeEngineDefinitions();
                InvalidateAllMeasures();
            }
            else
                DeleteComputeEngineDefinitions();
        }
        #endregion

        #region Properties
        internal StatisticsInterpreterEngine Engine { get; set; }

        public abstract InterpreterContext Context { get; set; }

        internal FormulaResult EvaluateFormula(IFormula formula) {
            // Evaluation runs at once on the caller's thread; a null or InterpreterError result
            // becomes an error FormulaResult.
            return new FormulaResult(StatisticsPlot, formula.Evaluate());
        }

        private void ComputeEngineSynchronize(object sender, EventArgs e) {
            if (IsExport || (IsComputeEngineVisible && IsUserInterfaceVisible)) {
                UpdateComputeEngineDefinitions();
                InvalidateAllMeasures();
            }
            else
                DeleteComputeEngineDefinitions();
        }
        #endregion
    }
}
