using System;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Only the identity fields of subclasses are serialized; the analysis and presenter are
    /// dropped and must be restored by a Reconnect call before any located object is read.
    /// </summary>
    [Serializable]
    public class BaseModelSelection : ISelection, IEquatable<BaseModelSelection>
    {
        [NonSerialized]
        private Analysis _Analysis;

        [NonSerialized]
        private IPresenter _Presenter;

        /// <summary>
        /// Guards every accessor of located objects, because after deserialization the analysis is
        /// null until a Reconnect call sets it.
        /// </summary>
        protected void AssertObjectsLocated()
        {
            if (_Analysis == null)
                throw new InvalidOperationException("Selection not initialized with valid analysis reference.");
        }

        protected BaseModelSelection(Analysis analysis)
        {
            if (analysis == null)
                throw new ArgumentNullException("analysis");

            _Analysis = analysis;
        }

        /// <summary>
        /// The actual reference to original analysis that created the selection.
        /// </summary>
        public Analysis Analysis
        {
            get { return _Analysis; }
            // LocateObjects runs even when the same analysis is assigned again, so a reconnect
            // always rebuilds the cached target objects.
            private set
            {
                if (!object.ReferenceEquals(value, _Analysis))
                    _Analysis = value;

                LocateObjects();
            }
        }

        /// <summary>
        /// Indicates if the selection is representative of more than one object.
        /// </summary>
        public virtual bool IsMultipleSelection
        {
            // Subclasses override this from their own identity sets; a single-item selection gives
            // false.
            get { return false; }
        }

        /// <summary>
        /// Reconnects the selection to the specified model.
        /// </summary>
        /// <param name="model">The model to which the selection is reconnected to.</param>
        public void Reconnect(IModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            // Only an AnalysisModel can supply the analysis; any other model type is rejected
            // rather than ignored.
            AnalysisModel analysisModel = model as AnalysisModel;
            if (analysisModel == null)
                throw new ArgumentException("Not a supported model type.", "model");

            Reconnect(analysisModel);
        }

        /// <summary>
        /// Reconnects the selection to the specified model.
        /// </summary>
        /// <param name="model">The model to which the selection is reconnected.</param>
        public void Reconnect(AnalysisModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            Analysis = model.Analysis;
        }

        /// <summary>
        /// Reconnects the selection to the specified analysis.
        /// </summary>
        /// <param name="analysis">The analysis to which the selection is reconnected.</param>
        public void Reconnect(Analysis analysis)
        {
            if (analysis == null)
                throw new ArgumentNullException("analysis");

            Analysis = analysis;
        }

        /// <summary>
        /// Locates and initialized all of the target objects.
        /// </summary>
        protected virtual void LocateObjects()
        {
        }

        /// <summary>
        /// The presenter that was used to select the selection.
        /// </summary>
        public IPresenter Presenter
        {
            get { return _Presenter; }
            set { _Presenter = value; }
        }

        /// <summary>
        /// Highlights this selection, implies the selection has already been selected.
        /// </summary>
        public void Highlight()
        {
        }

        /// <summary>
        /// The interface object can be set so that special hints could be passed from client code into the selection.
        /// For instance, when selecting an artifact from a prov to just get the basic id of the target object.
        /// </summary>
        public object Hint
        {
            // Always null; no hint is ever carried.
            get { return null; }
        }

        public bool IsSameSelection(ISelection otherSelection)
        {
            BaseModelSelection cast = otherSelection as BaseModelSelection;
            return Equals(cast);
        }

        /// <summary>
        /// The base class compares by reference only; subclasses that define identity override
        /// this.
        /// </summary>
        public bool Equals(BaseModelSelection other)
        {
            if (other == null)
                return false;

            return object.Equals(this, other);
        }

        /// <summary>
        /// Falls back to a non-null check and reference equality, so two base selections are equal
        /// only when they are the same object.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as BaseModelSelection);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
