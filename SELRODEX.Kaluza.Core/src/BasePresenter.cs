using SELRODEX.Kaluza.Core.Properties;
using System;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Provides a base class for presenters.
    /// </summary>
    public abstract class BasePresenter : IPresenter
    {
        #region Internal State

        private IModel _Model;
        private IView _View;

        private ISelection _Selection;

        #endregion

        #region Object Model

        /// <summary>
        /// Gets the <see cref="IModel" /> associated with this presenter.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException">
        /// The presenter is not linked into a MVP triad.
        /// </exception>
        public virtual IModel Model
        {
            get
            {
                // Both model and view must be set; until Link succeeds, reading the model throws.
                if (!IsMVPLinked)
                    throw new InvalidOperationException("Presenter not linked in a MVP triad.");

                return _Model;
            }
        }

        /// <summary>
        /// Gets the <see cref="IView" /> associated with this presenter.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException">
        /// The presenter is not linked into a MVP triad.
        /// </exception>
        public virtual IView View
        {
            get
            {
                if (!IsMVPLinked)
                    throw new InvalidOperationException("Presenter not linked in a MVP triad.");

                return _View;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ISelection" /> associated with this presenter.
        /// </summary>
        public virtual ISelection Selection
        {
            get { return _Selection; }
            set { _Selection = value; }
        }

        #endregion

        #region Behaviors

        /// <summary>
        /// Associates a <see cref="IView" /> and a <see cref="IModel" /> with the presenter.
        /// </summary>
        /// <param name="model">
        /// The model to associate with the presenter.
        /// </param>
        /// <param name="view">
        /// The view to associate with the presenter.
        /// </param>
        public void Link(IModel model, IView view)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            if (view == null)
                throw new ArgumentNullException("view");

            // A presenter can be linked only once; it must be unlinked before it is linked again.
            if (IsMVPLinked)
                throw new InvalidOperationException("Presenter already linked in a MVP triad.");

            // Fields are assigned before OnLinked, so Linked handlers can already use Model and
            // View.
            _Model = model;
            _View = view;

            OnLinked(EventArgs.Empty);
        }

        /// <summary>
        /// Unlinks a <see cref="IView" /> and a <see cref="IModel" /> with the presenter.
        /// </summary>
        public void Unlink()
        {
            // Unlink does nothing on an unlinked presenter, so it is safe to call twice.
            if (IsMVPLinked)
            {
                // Raised before the fields are cleared, so Unlinked handlers can still reach Model
                // and View.
                OnUnlinked(EventArgs.Empty);

                _Model = null;
                _View = null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the presenter has been successfully initialized 
        /// and linked into a MVP triad.
        /// </summary>
        public bool IsMVPLinked
        {
            // Linked means both are set; Link assigns them together and Unlink clears them
            // together.
            get { return _Model != null && _View != null; }
        }

        /// <summary>
        /// Occurs after a presenter and view have been successfully linked.
        /// </summary>
        public event EventHandler<EventArgs> Linked;

        /// <summary>
        /// Occurs before a presenter and view are unlinked.
        /// </summary>
        public event EventHandler<EventArgs> Unlinked;

        #endregion

        #region Overridables

        /// <summary>
        /// Called when the presenter has been successfully linked into a MVP triad.
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected virtual void OnLinked(EventArgs e)
        {
            if (Linked != null)
                Linked(this, e);
        }

        /// <summary>
        /// Called after a presenter is about to be unlinked from a MVP triad.
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected virtual void OnUnlinked(EventArgs e)
        {
            if (Unlinked != null)
                Unlinked(this, e);
        }

        #endregion

        #region Life Cycle
        
        /// <summary>
        /// Initializes a new instance of <see cref="BasePresenter" />.
        /// </summary>
        protected BasePresenter()
        {}

        #endregion
    }
}
