using SELRODEX.Kaluza.Core.Properties;
using System;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Provides a base class for Actions, which change the Models and can be undone and redone.
    /// </summary>
    [Serializable]
    public abstract class BaseAction : IAction, IDisposable
    {
        #region Internal State

        /// <summary>
        /// Null when the action was built with the parameterless constructor; callers of Selection
        /// must allow for that.
        /// </summary>
        private ISelection _Selection;
        /// <summary>
        /// Set once by Dispose and never cleared; every guarded member checks it through
        /// IsDisposed.
        /// </summary>
        private bool       Disposed;

        #endregion

        #region Abstract Members

        /// <summary>
        /// Gets the description of the action.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This value can be used by models and user interfaces to provide user-friendly 
        /// descriptions about what this action does.
        /// </para>
        /// <para>
        /// The description should be a string that is applicable as human-readable 
        /// sentence following words such as "Redo" or "Undo". To emphasize sentence beginnings,
        /// the first letter in this text should be capitalized, unless the sentence begins 
        /// with a lower-case-only term.
        /// </para>
        /// </remarks>
        public abstract string Description { get; }

        /// <summary>
        /// Performs the action.
        /// </summary>
        /// <param name="model">
        /// The model on which to perform the action.
        /// </param>
        protected abstract void Execute(IModel model);

        #endregion

        #region Life Cycle

        /// <summary>
        /// Initializes a new instance of <see cref="BaseAction"/>.
        /// </summary>
        protected BaseAction()
            : this(null)
        {}

        /// <summary>
        /// Initializes a new instance of <see cref="BaseAction"/> using 
        /// the specified selection.
        /// </summary>
        /// <param name="selection">
        /// The selection with which this action is associated.
        /// </param>
        protected BaseAction(ISelection selection)
        {
            _Selection = selection;
        }

        /// <summary>
        /// Releases the resources owned by the action.
        /// </summary>
        ~BaseAction()
        {
            // Runs only when Dispose was never called, because Dispose suppresses finalization.
            Dispose(false);
        }

        #endregion

        #region Object Model

        /// <summary>
        /// Gets the selection associated with this action.
        /// </summary>
        public virtual ISelection Selection
        {
            get
            {
                // Reading the selection after disposal throws rather than returning a stale
                // reference.
                if (IsDisposed)
                    throw new ObjectDisposedException("BaseAction");

                return _Selection;
            }
        }

        #endregion

        #region Behaviors

        /// <summary>
        /// Performs the action.
        /// </summary>
        /// <param name="model">
        /// The model on which to perform the action.
        /// </param>
        /// <remarks>
        /// This method is the template method that performs the activity tracing and calls the
        /// abstract <see cref="Execute" /> method, which child classes must override.
        /// </remarks>
        public void Perform(IModel model)
        {
            // Checked before the model argument, so a disposed action reports disposal even when
            // the model is null.
            if (IsDisposed)
                throw new ObjectDisposedException("BaseAction");

            if (model == null)
                throw new ArgumentNullException("model");

            // Execute runs inside a named activity scope so that the log entry below belongs to
            // it.
            Activity.WithActivity("Action", delegate
            {
                try
                {
                    // An exception from Execute still reaches the finally block and is logged
                    // before it propagates.
                    this.Execute(model);
                }
                finally
                {
                    // Logged in finally so that failed and canceled runs are recorded too.
                    // IsCanceled is read after Execute, so a cancel set during Execute shows in
                    // the log.
                    Activity.LogAction(this.GetType().Name, this.Description, this.IsCanceled);
                }
            });
        }

        /// <summary>
        /// Coalesces adjacent actions when possible.
        /// </summary>
        /// <param name="action">
        /// The action to be coalesced with this one. After the call, if coalesced, that
        /// action is no longer valid and any references to it should be cleared.
        /// </param>
        /// <returns>
        /// <see langword="true" /> to indicate that the action was coalesced or 
        /// <see langword="false"/> otherwise.
        /// </returns>
        public virtual bool Coalesce(IAction action)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("BaseAction");

            // The base never merges, so each action stays a separate undo entry unless a subclass
            // overrides this.
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the action can be undone.
        /// </summary>
        public virtual bool CanUndo
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException("BaseAction");

                // Undoable by default; an override returning false makes the model keep the action
                // as the transient action instead of pushing it on the undo stack.
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the action was or should be canceled.
        /// </summary>
        public bool IsCanceled { get; set; }

        /// <summary>
        /// Gets a value indicating whether the action modifies a worklist entry.
        /// </summary>
        public virtual bool ModifiesWorklistEntry
        {
            // Unlike CompoundAction, a single action reports a worklist change by default.
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the ModifyWorklistEntry operation should
        /// ignore the selection of this action.
        /// </summary>
        public virtual bool ModifyWorklistEntryIgnoresActionSelection
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the action should be excluded from
        /// communications with server-side protocols.
        /// </summary>
        public virtual bool SkipsProtocolSynchronization
        {
            get { return false; }
        }

        #endregion

        #region Dispose Behavior

        /// <summary>
        /// Releases the resources owned by the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Once disposed explicitly, the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources owned by the object.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true" /> if releasing managed and unmanaged resources, 
        /// or <see langword="false" /> if releasing unmanaged resources only.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The base owns nothing else to release; overrides should call this so IsDisposed
            // becomes true.
            Disposed = true;
        }

        /// <summary>
        /// Gets a value indicating whether the object has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return Disposed; }
        }

        #endregion
    }
}
