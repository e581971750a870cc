/*
 * Forwards an AnalysisModel's Changed and AfterChanged events to a replaceable
 * ComputeEngineNotifier. The constructor subscribes to both events, and events that arrive while
 * no notifier is set are dropped. Dispose unsubscribes and clears both references, so the model's
 * events no longer reference this proxy.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common
{
    public class ComputeEngineNotifierProxy : IDisposable
    {
        public ComputeEngineNotifierProxy(AnalysisModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            this.Model = model;
            this.Model.Changed += this.ModelChanged;
            this.Model.AfterChanged += this.ModelAfterChanged;
        }

        /// <summary>
        /// Can be assigned or swapped at any time; the handlers read it on each event.
        /// </summary>
        public ComputeEngineNotifier Notifier { get; set; }

        private AnalysisModel Model { get; set; }

        private void ModelChanged(object sender, ModelChangedEventArgs e)
        {
            if (this.Notifier != null)
            {
                this.Notifier.HandleModelChanged(sender, e);
            }
        }

        private void ModelAfterChanged(object sender, EventArgs e)
        {
            if (this.Notifier != null)
            {
                this.Notifier.HandleModelAfterChanged(sender, e);
            }
        }

        /// <summary>
        /// Passes false, so the finalizer never touches the model; the handlers are removed only by
        /// an explicit Dispose call.
        /// </summary>
        ~ComputeEngineNotifierProxy()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // A repeated Dispose finds Model already null and skips unsubscribing.
                if (this.Model != null)
                {
                    this.Model.Changed -= this.ModelChanged;
                    this.Model.AfterChanged -= this.ModelAfterChanged;
                }
                this.Model = null;
                this.Notifier = null;
            }
        }
    }
}
